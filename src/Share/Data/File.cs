namespace VELLERO.CommunicationGrid.Share.Data {
    /// <summary>
    /// File system access
    /// </summary>
    public static class File {

        /// <summary>
        /// Exists: true if the file is there
        /// </summary>
        /// <param name="sPath">file name</param>
        public static bool Exists(string sPath) {
            return System.IO.File.Exists(sPath);
        }
    }
}
