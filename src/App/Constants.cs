namespace Dravevio.NextGenAP.App
{
    /// <summary>
    /// Names and versions that opening, importing and saving program files agree on.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Directory of a saved program file (.zip/.iomz) that holds the blocks, the program and its metadata.
        /// </summary>
        public const string ProgramDirName = "Programs";

        /// <summary>
        /// Extension of the program binary entry.
        /// </summary>
        public const string ProgramFileExtension = ".nrg";

        /// <summary>
        /// Extension of the program metadata entry.
        /// </summary>
        public const string ProgramMetadataFileExtension = ".xml";

        /// <summary>
        /// AP engine versions (byte 0 major, byte 1 minor) whose programs this editor opens.
        /// </summary>
        public static readonly uint[] SupportedApEngineVersions = { 1 };
    }
}
