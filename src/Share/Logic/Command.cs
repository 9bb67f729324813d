using System;
using System.Collections.Generic;
using System.Reflection;

namespace VELLERO.CommunicationGrid.Share.Logic {
    /// <summary>
    /// Command line parameters, names matched without regard to case
    /// </summary>
    public class Command {

        const string PAR_CONFIG  = "-config";
        const string PAR_INPUT   = "-input";
        const string PAR_LOGFILE = "-logfile";
        const string PAR_ENCRYPT = "-encrypt";
        const string PAR_VERBOSE = "-verbose";
        const string PAR_HELP    = "-help";

        /// <summary>
        /// Known parameters; the first VALUE_COUNT of them take a value
        /// </summary>
        static readonly string[] aParameters = { PAR_CONFIG, PAR_INPUT, PAR_LOGFILE, PAR_ENCRYPT, PAR_VERBOSE, PAR_HELP };
        const int VALUE_COUNT = 4;

        const string HELP_TEXT =
            "Usage: xdb -config FILE [-input FILE] [-logfile FILE] [-verbose]\n" +
            "       xdb -encrypt TEXT\n" +
            "       xdb -help\n\n" +
            "  -config FILE    XML configuration: connection string, input file, table\n" +
            "  -input FILE     grid file to load, instead of the one in the configuration\n" +
            "  -logfile FILE   append the steps and errors to this file\n" +
            "  -verbose        show the steps on the console\n" +
            "  -encrypt TEXT   print TEXT encrypted, for the user and password attributes\n" +
            "  -help           show this text";

        enum cmd_error_enum {
            cNo_Error = 0,
            cUnknown_Parameter = 1,
            cMissing_Value = 2,
            cNo_Parameter = 3,
            cMissing_Config = 4
        }

        cmd_error_enum eError;
        bool bError;
        string sErrorPart = "";

        /// <summary>
        /// Parameter names (lower case) and their values ("" for a flag), in the order given
        /// </summary>
        List<string> lParameter = new List<string>();
        List<string> lValue = new List<string>();

        /// <summary>
        /// Constructor parses the command line; it never throws. Parsing goes on after the first
        /// error, which is the one kept, so a -help given anywhere is still seen.
        /// </summary>
        /// <param name="args">Command line parameters</param>
        public Command(string[] args) {
            int iIndex;
            string sPar;
            string sValue;

            for (int i = 0; i < args.Length; i++) {
                sPar = args[i].ToLower();
                iIndex = Array.IndexOf(aParameters, sPar);
                if (iIndex < 0) {
                    setError(sPar.StartsWith("-") ? cmd_error_enum.cUnknown_Parameter : cmd_error_enum.cNo_Parameter, args[i]);
                    continue;
                }
                sValue = "";
                if (iIndex < VALUE_COUNT) {
                    // a parameter name in the place of the value means the value was left out
                    if (i + 1 >= args.Length || Array.IndexOf(aParameters, args[i + 1].ToLower()) >= 0) {
                        setError(cmd_error_enum.cMissing_Value, args[i]);
                        continue;
                    }
                    sValue = args[++i];
                }
                lParameter.Add(sPar);
                lValue.Add(sValue);
            }
            if (!IsHelp && !IsEncrypt && !lParameter.Contains(PAR_CONFIG)) {
                setError(cmd_error_enum.cMissing_Config, PAR_CONFIG);
            }
        }

        private void setError(cmd_error_enum eNewError, string sPart) {
            if (!bError) {
                bError = true;
                eError = eNewError;
                sErrorPart = sPart;
            }
        }

        /// <summary>
        /// Value of the last parameter of that name, "" if it was not given
        /// </summary>
        private string valueOf(string sName) {
            int i = lParameter.LastIndexOf(sName);
            return i < 0 ? "" : lValue[i];
        }

        /// <summary>
        /// IsError: parameters not correct
        /// </summary>
        public bool IsError {
            get {
                return bError;
            }
        }

        /// <summary>
        /// ErrorText - error message naming the offending word
        /// </summary>
        public string ErrorText {
            get {
                switch (eError) {
                    case cmd_error_enum.cUnknown_Parameter:
                        return string.Format("Unknown parameter '{0}', see -help", sErrorPart);
                    case cmd_error_enum.cMissing_Value:
                        return string.Format("Parameter '{0}' needs a value, see -help", sErrorPart);
                    case cmd_error_enum.cNo_Parameter:
                        return string.Format("'{0}' is no parameter, see -help", sErrorPart);
                    case cmd_error_enum.cMissing_Config:
                        return string.Format("Parameter '{0}' is missing, see -help", sErrorPart);
                    default:
                        return "";
                }
            }
        }

        public bool IsHelp {
            get {
                return lParameter.Contains(PAR_HELP);
            }
        }

        /// <summary>
        /// HelpText: usage with every parameter
        /// </summary>
        public string HelpText {
            get {
                return HELP_TEXT;
            }
        }

        public bool IsEncrypt {
            get {
                return lParameter.Contains(PAR_ENCRYPT);
            }
        }

        /// <summary>
        /// EncryptText: text to be encrypted
        /// </summary>
        public string EncryptText {
            get {
                return valueOf(PAR_ENCRYPT);
            }
        }

        public bool IsLogfile {
            get {
                return lParameter.Contains(PAR_LOGFILE);
            }
        }

        /// <summary>
        /// Logfile: log file name, "" when not given
        /// </summary>
        public string Logfile {
            get {
                return valueOf(PAR_LOGFILE);
            }
        }

        public bool IsVerbose {
            get {
                return lParameter.Contains(PAR_VERBOSE);
            }
        }

        public bool IsInput {
            get {
                return lParameter.Contains(PAR_INPUT);
            }
        }

        /// <summary>
        /// Input: grid file given on the command line
        /// </summary>
        public string Input {
            get {
                return valueOf(PAR_INPUT);
            }
        }

        /// <summary>
        /// Config: configuration file name
        /// </summary>
        public string Config {
            get {
                return valueOf(PAR_CONFIG);
            }
        }

        /// <summary>
        /// IsParameter: true if any parameter was given
        /// </summary>
        public bool IsParameter() {
            return lParameter.Count > 0;
        }

        public int ParameterCount {
            get {
                return lParameter.Count;
            }
        }

        /// <summary>
        /// Parameter: name of the i-th parameter, counted from 1
        /// </summary>
        public string Parameter(int i) {
            return lParameter[i - 1];
        }

        /// <summary>
        /// Value: value of the i-th parameter, counted from 1; "" for a flag
        /// </summary>
        public string Value(int i) {
            return lValue[i - 1];
        }

        public string AssemblyName {
            get {
                return Assembly.GetEntryAssembly().GetName().Name;
            }
        }

        public string AssemblyVersion {
            get {
                return Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyCopyright {
            get {
                return Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright;
            }
        }

        /// <summary>
        /// AssemblyNameVersion: name and version, as in "xdb v1.0.0.0"
        /// </summary>
        public string AssemblyNameVersion {
            get {
                return AssemblyName + " v" + AssemblyVersion;
            }
        }
    }
}
