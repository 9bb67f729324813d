namespace VELLERO.CommunicationGrid.Share.Output {
    /// <summary>
    /// Texts of the steps, shown on the console and written to the log file
    /// </summary>
    public class Message {

        /// <summary>
        /// StartOfProgram: {0} name and version
        /// </summary>
        public string StartOfProgram {
            get {
                return "{0} started";
            }
        }

        /// <summary>
        /// ListParameter: {0} parameter, {1} value
        /// </summary>
        public string ListParameter {
            get {
                return "Parameter {0} {1}";
            }
        }

        /// <summary>
        /// Bulkloading: {0} table, {1} input file
        /// </summary>
        public string Bulkloading {
            get {
                return "Bulk loading table '{0}' from '{1}'";
            }
        }

        /// <summary>
        /// ReadGrid: the grid file is read
        /// </summary>
        public string ReadGrid {
            get {
                return "Reading the grid file";
            }
        }

        /// <summary>
        /// WriteGrid: the records are loaded into the table
        /// </summary>
        public string WriteGrid {
            get {
                return "Writing the records to the table";
            }
        }

        /// <summary>
        /// EndOfProgram: {0} name and version
        /// </summary>
        public string EndOfProgram {
            get {
                return "{0} ended";
            }
        }
    }
}
