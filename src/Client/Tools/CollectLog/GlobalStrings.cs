/*
 * Fixed progress texts for each phase of the collection, plus the message shown when the selected
 * folder is missing.
 */
namespace SC.Client.Tools.CollectLog
{
    /// <summary>
    /// Texts that FrmProgress shows for each phase of the collection.
    /// </summary>
    internal static class GlobalStrings
    {
        public const string CreateDumpFile_Message = "Creating the dump file...";
        public const string MoveClientInformationLogs_Message = "Collecting client information and logs...";
        /// <summary>
        /// The only constant here without the _Message suffix.
        /// </summary>
        public const string MoveMBAELogs = "Collecting Anti-Exploit logs...";
        public const string CompressingClientInformationLogs_Message = "Compressing client information and logs...";
        /// <summary>
        /// An error text rather than a phase.
        /// </summary>
        public const string CouldNotFindPath_Message = "Could not find the selected folder.";
    }
}
