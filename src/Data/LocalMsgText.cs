/*
 * Format strings for xdb's error messages, filled in by string.Format with the placeholders in
 * order; Grid.Read fills the three grid texts, so any change to their braces must match the
 * arguments it passes.
 */
namespace VELLERO.CommunicationGrid.xdb.Data {
    /// <summary>
    /// Error messages of xdb
    /// </summary>
    internal static class LocalMsgText {

        // Configuration
        internal const string err_xdb_missing_connection_string = "Configuration: the connection string is missing (connectionstring connect=\"...\")";
        internal const string err_xdb_missing_input_file        = "Configuration: no input file given (input name=\"...\" or -input)";
        /// <summary>
        /// {0} is the input file name that was looked for.
        /// </summary>
        internal const string err_xdb_input_file_not_exist      = "Configuration: the input file '{0}' does not exist";
        internal const string err_xdb_missing_table_name        = "Configuration: the table name is missing (table name=\"...\")";
        internal const string err_xdb_invalid_xml_tag           = "Configuration: invalid tag <{0}>";
        /// <summary>
        /// {0} is the attribute and {1} the tag it stands in.
        /// </summary>
        internal const string err_xdb_invalid_xml_attribute     = "Configuration: invalid attribute '{0}' in tag <{1}>";
        internal const string err_xdb_invalid_password          = "Configuration: the password cannot be decrypted";
        internal const string err_xdb_invalid_user              = "Configuration: the user cannot be decrypted";

        // Grid: {0} is the grid file
        internal const string err_xdb_grid_no_record            = "Grid file '{0}' holds no record";
        internal const string err_xdb_grid_field_count          = "Grid file '{0}', line {1}: {2} fields, but line 1 names {3} columns";
        /// <summary>
        /// {1} is the message of the exception that File.ReadAllLines threw.
        /// </summary>
        internal const string err_xdb_grid_not_readable         = "Grid file '{0}' cannot be read: {1}";
    }
}
