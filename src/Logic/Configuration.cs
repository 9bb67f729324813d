/*
 * Reads an XML configuration file into connection, input and table settings for a bulk-load run,
 * recording the first problem it finds instead of throwing for content errors. The constructor
 * takes the input file from the command line when one is given, then walks every element,
 * accepting only the known tags and their listed attributes and stopping at the first unknown one.
 * It then substitutes decrypted user and password values into the connection string and runs
 * validate. Callers must check IsError and ErrorText before using Connect, Input or Table, since
 * those may be empty or only partly filled.
 */
using System;
using System.Xml;

using VELLERO.CommunicationGrid.xdb.Data;
using VELLERO.CommunicationGrid.Share.Logic;

namespace VELLERO.CommunicationGrid.xdb.Logic {
    /// <summary>
    /// Configuration parameters read from the xml configuration file
    /// </summary>
    internal class Configuration {

        /// <summary>
        /// Element and attribute names read from the file are lowercased before they are compared
        /// with these lowercase constants, so "ConnectionString" or "CONNECT" match as well.
        /// </summary>
        const string TAG_CONFIG  = "configuration";
        const string TAG_CONNECT = "connectionstring";   // connect
        const string TAG_INPUT   = "input";              // name
        const string TAG_TABLE   = "table";              // name
        
        const string ATT_CONNECT = "connect";
        const string ATT_USER    = "user";
        const string ATT_PASSWORD= "password";
        const string ATT_NAME    = "name";
        
        /// <summary>
        /// Only one error is kept, because each detection sets it and returns at once. The value
        /// therefore reflects the first failure, and cNo_Error, the default, makes ErrorText return
        /// an empty string.
        /// </summary>
        enum conf_error_enum {
            cNo_Error = 0,
            cMissing_Connection = 1,
            cMissing_Input = 2,
            cInput_Not_Found = 3,
            cMissing_Table = 4,
            cInvalid_Tag = 5,
            cInvalid_Attribute = 6,
            cInvalid_Password = 7,
            cInvalid_User = 8
        }
        
        conf_error_enum eError;
        bool bError;
        /// <summary>
        /// Holds the offending names for the message. Index 0 is the tag for cInvalid_Tag, or the
        /// attribute for cInvalid_Attribute, with index 1 then holding its tag; the other two slots
        /// are never written here.
        /// </summary>
        string[] sErrorPart = new string[4];
        
        enum tag_enum {
            tConnect,
            tInput,
            tTable,
            tUnknown
        }

        /// <summary>
        /// Set at each element start so that the attribute loop sends each attribute to the right
        /// field.
        /// </summary>
        tag_enum eCurrentTag = tag_enum.tUnknown;
        
        /// <summary>
        /// A flag becomes true only when its attribute had a non-blank value after trimming, and
        /// nothing here resets it. A later repeated element with a blank value therefore empties
        /// the string but leaves the flag true: connect="x" followed by a second connectionstring
        /// with connect=" " gives sConnect "" with bConnect true.
        /// </summary>
        bool bConnect;
        bool bPassword;
        bool bUser;
        bool bInput;
        bool bTable;

        string sConnect  = "";
        string sPassword = "";
        string sUser     = "";
        string sInput    = "";
        string sTable    = "";
        
        /// <summary>
        /// Constructor reads the xml configuration file
        /// </summary>
        /// <param name="cmd">Command line parameters</param>
        public Configuration(Command cmd) {
            // sTmpTag keeps the element name as written in the file, not lowercased, so error
            // messages show its original spelling.
            string sTmpTag = "";
            string sTmpAtt = "";
            XmlTextReader myReader = null;
            Encryption encrypt;
            
            try {
                // A command-line input takes precedence, because with bInput already true the name
                // attribute of any input element is ignored below.
                if (cmd.IsInput) {
                    sInput = cmd.Input;
                    bInput = true;
                } else {
                    bInput = false;
                }

            
                myReader = new XmlTextReader(cmd.Config);
                // With no resolver, the reader does not fetch external DTDs or entities that the
                // file references.
                myReader.XmlResolver = null;

                while (myReader.Read()) {
                    switch (myReader.NodeType) {
                        case XmlNodeType.Element:
                            sTmpTag = myReader.Name;
                            switch (sTmpTag.ToLower()) {
                                // The continue applies to the outer read loop, so any attributes
                                // on the root configuration element are skipped without being
                                // checked.
                                case TAG_CONFIG:
                                    // no action required
                                    continue;
                                case TAG_CONNECT:
                                    eCurrentTag = tag_enum.tConnect;
                                    break;
                                case TAG_TABLE:
                                    eCurrentTag = tag_enum.tTable;
                                    break;
                                case TAG_INPUT:
                                    eCurrentTag = tag_enum.tInput;
                                    break;
                                // Any other element, nested or not, stops parsing, and the
                                // constructor returns without decrypting or validating, which
                                // leaves IsError true.
                                default:
                                    eCurrentTag = tag_enum.tUnknown;
                                    bError = true;
                                    eError = conf_error_enum.cInvalid_Tag;
                                    sErrorPart[0] = sTmpTag;
                                    return;
                            }
                            // Values come only from attributes on the element node, so element
                            // text content is never used.
                            while (myReader.MoveToNextAttribute()) {
                                sTmpAtt = myReader.Name.ToLower();
                                switch (eCurrentTag) {
                                    case tag_enum.tConnect:
                                        switch (sTmpAtt) {
                                            case ATT_CONNECT:
                                                sConnect = myReader.Value.Trim();
                                                if (sConnect.Length != 0) {
                                                    bConnect = true;
                                                }
                                                break;
                                            case ATT_PASSWORD:
                                                sPassword = myReader.Value.Trim();
                                                if (sPassword.Length != 0) {
                                                    bPassword = true;
                                                }
                                                break;
                                            case ATT_USER:
                                                sUser = myReader.Value.Trim();
                                                if (sUser.Length != 0) {
                                                    bUser = true;
                                                }
                                                break;
                                            // An unknown attribute on a known tag ends parsing in
                                            // the same way and records both the attribute name and
                                            // the tag name.
                                            default:
                                                bError = true;
                                                eError = conf_error_enum.cInvalid_Attribute;
                                                sErrorPart[0] = sTmpAtt;
                                                sErrorPart[1] = sTmpTag;
                                                return;
                                        }
                                        break;
                                    case tag_enum.tTable:
                                        switch (sTmpAtt) {
                                            case ATT_NAME:
                                                sTable = myReader.Value.Trim();
                                                if (sTable.Length != 0) {
                                                    bTable = true;
                                                }
                                                break;
                                            default:
                                                bError = true;
                                                eError = conf_error_enum.cInvalid_Attribute;
                                                sErrorPart[0] = sTmpAtt;
                                                sErrorPart[1] = sTmpTag;
                                                return;
                                        }
                                        break;
                                    case tag_enum.tInput:
                                        switch (sTmpAtt) {
                                            case ATT_NAME:
                                                // An empty name here leaves bInput false, so a later
                                                // input element can still supply the file.
                                                if (!bInput) {       // no input via parameter ('-input')
                                                    sInput = myReader.Value.Trim();
                                                    if (sInput.Length != 0) {
                                                        bInput = true;
                                                    }
                                                }
                                                break;
                                            default:
                                                bError = true;
                                                eError = conf_error_enum.cInvalid_Attribute;
                                                sErrorPart[0] = sTmpAtt;
                                                sErrorPart[1] = sTmpTag;
                                                return;
                                        }
                                        break;
                                }
                            } // end of while
                            break;
                        case XmlNodeType.EndElement:
                            sTmpTag = myReader.Name;
                            break;
                        case XmlNodeType.Attribute:
                            // no action required, handled in XmlNodeType.Element
                            break;
                        case XmlNodeType.Text:
                            // no action required, handled in XmlNodeType.Element
                            break;
                        case XmlNodeType.CDATA:
                            break;
                    }
                }
            } 
            catch (Exception e) {
                // Any read failure, such as a missing file or malformed XML, is rethrown as a
                // plain Exception that carries only the message. The finally block still closes
                // the reader in every case.
                throw new Exception(e.Message);
            }
            finally {
                if (myReader != null) {
                    myReader.Close();
                }
            }
            
            // decrypt password and user
            encrypt = new Encryption();
            
            // A placeholder is replaced only when its attribute was non-blank, so a connection
            // string containing "{password}" with no password attribute keeps the literal text.
            // Any exception from Decrypt is recorded as cInvalid_Password, and the constructor
            // returns before validate.
            try {
                if (bPassword) {
                    sConnect = sConnect.Replace("{password}", encrypt.Decrypt(sPassword));
                }
            } catch {
                bError = true;
                eError = conf_error_enum.cInvalid_Password;
                return;
            }
            
            // Uses the same scheme for "{user}" and is reached only after the password step
            // succeeded.
            try {
                if (bUser) {
                    sConnect = sConnect.Replace("{user}", encrypt.Decrypt(sUser));
                }
            } catch {
                bError = true;
                eError = conf_error_enum.cInvalid_User;
                return;
            }
            
            // validate runs only when parsing and decryption produced no error, so an earlier
            // error is never overwritten.
            validate();
        }
        
        /// <summary>
        /// IsError: parameters not correct
        /// </summary>
        /// <value>True, if initialisation error</value>
        public bool IsError {
            get{
                return bError;
            }
        }
        
        /// <summary>
        /// ErrorText - error message
        /// </summary>
        /// <value>message</value>
        public string ErrorText {
            get {
                // Maps the stored error code to a localized message. Format arguments come from
                // sErrorPart or, for a missing input file, from the current Input value.
                switch (eError) {
                    case conf_error_enum.cMissing_Connection:
                        return LocalMsgText.err_xdb_missing_connection_string;
                    case conf_error_enum.cMissing_Input:
                        return LocalMsgText.err_xdb_missing_input_file;
                    case conf_error_enum.cInput_Not_Found:
                        return string.Format(LocalMsgText.err_xdb_input_file_not_exist, Input);
                    case conf_error_enum.cMissing_Table:
                        return LocalMsgText.err_xdb_missing_table_name;
                    case conf_error_enum.cInvalid_Tag:
                        return string.Format(LocalMsgText.err_xdb_invalid_xml_tag, sErrorPart[0]);
                    case conf_error_enum.cInvalid_Attribute:
                        return string.Format(LocalMsgText.err_xdb_invalid_xml_attribute, sErrorPart[0], sErrorPart[1]);
                    case conf_error_enum.cInvalid_Password:
                        return LocalMsgText.err_xdb_invalid_password;
                    case conf_error_enum.cInvalid_User:
                        return LocalMsgText.err_xdb_invalid_user;
                    // Covers cNo_Error, the state when no problem was recorded.
                    default:
                        return "";
                }
            }
        }
        
        /// <summary>
        /// IsConnect
        /// </summary>
        /// <value>True: connect string was read by constructor</value>
        public bool IsConnect {
            get {
                return bConnect;
            }
        }
        
        /// <summary>
        /// Connect - connection string for DB access
        /// </summary>
        /// <value>DB connection string</value>
        public string Connect {
            get {
                return sConnect;
            }
        }

        /// <summary>
        /// IsInput: file to be imported by bulkloader
        /// </summary>
        /// <value>True: input file was given</value>
        public bool IsInput {
            get {
                return bInput;
            }
        }
        
        /// <summary>
        /// Input: file name
        /// </summary>
        /// <value>file to be imported</value>
        public string Input {
            get {
                return sInput;
            }
        }

        /// <summary>
        /// IsTable: Table to be filled by bulkloader
        /// </summary>
        /// <value>True: Table name was given</value>
        public bool IsTable {
            get {
                return bTable;
            }
        }

        /// <summary>
        /// Table: Table name
        /// </summary>
        /// <value>Table to be filled</value>
        public string Table {
            get {
                return sTable;
            }
        }
        
        /// <summary>
        /// Validation of configuration parameters
        /// </summary>
        private void validate() {
            // The checks run in a fixed order (connection, input given, input file found, table)
            // and stop at the first failure. A configuration missing both the connection and the
            // table therefore reports only the connection.
            if (!IsConnect) {
                bError = true;
                eError = conf_error_enum.cMissing_Connection;
                return;
            }
            if (!IsInput) {
                bError = true;
                eError = conf_error_enum.cMissing_Input;
                return;
            }
            // The file lookup runs only once an input name is known, from either the command line
            // or the configuration.
            if (IsInput && !Share.Data.File.Exists(sInput)) {
                bError = true;
                eError = conf_error_enum.cInput_Not_Found;
                return;
            }
            if (!IsTable) {
                bError = true;
                eError = conf_error_enum.cMissing_Table;
                return;
            }
        }
    }
}
