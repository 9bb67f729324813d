using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Npgsql;

using VELLERO.CommunicationGrid.xdb.Logic;

namespace VELLERO.CommunicationGrid.xdb.Data {
    /// <summary>
    /// Grid file: UTF-8 text with tab separated fields; line 1 holds the column names, every
    /// further non-empty line is one record
    /// </summary>
    internal class Grid {

        Configuration conf;
        string[] sColumns = new string[0];
        List<string[]> lRecords = new List<string[]>();
        bool bEmpty;
        string sErrorText = "";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conf">Configuration: input file, table and connection string</param>
        public Grid(Configuration conf) {
            this.conf = conf;
        }

        /// <summary>
        /// Read: reads the grid file
        /// </summary>
        /// <returns>False if the file holds no record (IsEmpty), a record has another number of
        /// fields than line 1, or the file cannot be read; ErrorText tells which</returns>
        public bool Read() {
            string[] sLines;
            string[] sFields;

            try {
                sLines = File.ReadAllLines(conf.Input, Encoding.UTF8);
            } catch (Exception e) {
                sErrorText = string.Format(LocalMsgText.err_xdb_grid_not_readable, conf.Input, e.Message);
                return false;
            }

            if (sLines.Length > 0) {
                sColumns = sLines[0].Split('\t');
            }
            for (int i = 1; i < sLines.Length; i++) {
                if (sLines[i].Length == 0) {
                    continue;
                }
                sFields = sLines[i].Split('\t');
                if (sFields.Length != sColumns.Length) {
                    sErrorText = string.Format(LocalMsgText.err_xdb_grid_field_count, conf.Input, i + 1, sFields.Length, sColumns.Length);
                    return false;
                }
                lRecords.Add(sFields);
            }

            if (lRecords.Count == 0) {
                bEmpty = true;
                sErrorText = string.Format(LocalMsgText.err_xdb_grid_no_record, conf.Input);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Write: loads all records into the table with one COPY; a database error throws
        /// </summary>
        public void Write() {
            using (NpgsqlConnection conn = new NpgsqlConnection(conf.Connect)) {
                conn.Open();
                // Only the table and column names go into the SQL text; the values go through
                // COPY's data stream, and PostgreSQL converts them to the column types.
                using (TextWriter writer = conn.BeginTextImport("COPY " + conf.Table + " (" + string.Join(", ", sColumns) + ") FROM STDIN")) {
                    foreach (string[] sRecord in lRecords) {
                        for (int i = 0; i < sRecord.Length; i++) {
                            if (i > 0) {
                                writer.Write('\t');
                            }
                            // An empty field loads as NULL (\N). Tabs and line ends cannot stand in
                            // a field, so COPY's escape character, the backslash, is all that is
                            // escaped.
                            writer.Write(sRecord[i].Length == 0 ? "\\N" : sRecord[i].Replace("\\", "\\\\"));
                        }
                        writer.Write('\n');
                    }
                }
            }
        }

        /// <summary>
        /// IsEmpty: the grid file holds no record
        /// </summary>
        public bool IsEmpty {
            get {
                return bEmpty;
            }
        }

        /// <summary>
        /// ErrorText - error message of Read
        /// </summary>
        public string ErrorText {
            get {
                return sErrorText;
            }
        }
    }
}
