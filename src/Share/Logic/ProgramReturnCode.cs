namespace VELLERO.CommunicationGrid.Share.Logic {
    /// <summary>
    /// Exit code of the program, for schedulers: the last error set, or NO_ERROR
    /// </summary>
    public static class ProgramReturnCode {

        public enum program_return_codes_enum {
            NO_ERROR = 0,
            PARAMETER_ERROR = 1,
            INIT_ERROR = 2,
            NO_RECORD = 3,
            PROGRAM_ERROR = 4
        }

        static program_return_codes_enum eError = program_return_codes_enum.NO_ERROR;

        /// <summary>
        /// Error: sets the exit code
        /// </summary>
        public static program_return_codes_enum Error {
            set {
                eError = value;
            }
        }

        /// <summary>
        /// ReturnCode: the exit code as a number
        /// </summary>
        public static int ReturnCode {
            get {
                return (int)eError;
            }
        }
    }
}
