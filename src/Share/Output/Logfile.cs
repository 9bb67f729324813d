using System;
using System.IO;

namespace VELLERO.CommunicationGrid.Share.Output {
    /// <summary>
    /// Log file: each entry is appended as one line with date and time, type and text
    /// </summary>
    public class Logfile {

        public enum logtype_enum {
            NOTICE,
            ERROR
        }

        string sPath;

        /// <summary>
        /// Constructor only keeps the file name, which may be empty when no log file was given
        /// </summary>
        /// <param name="sPath">log file name</param>
        public Logfile(string sPath) {
            this.sPath = sPath;
        }

        /// <summary>
        /// LogToFile: appends one line
        /// </summary>
        /// <param name="sText">text to log</param>
        /// <param name="eType">NOTICE or ERROR</param>
        public void LogToFile(string sText, logtype_enum eType) {
            File.AppendAllText(sPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + eType + " " + sText + Environment.NewLine);
        }
    }
}
