/*
 * Holds the key strings under which the view's texts are found in the resource file; each
 * constant's value must equal an entry name there, and only the value counts at run time, not the
 * constant's name.
 */
namespace Dravevio.NextGenAP.App.Localization
{
    /// <summary>
    /// Keys of the texts that MainView shows; the English texts are in Texts.resx.
    /// </summary>
    public static class Resources
    {
        public const string MODULE_NAME = "ModuleName";
        public const string RUN_PROGRAM = "RunProgram";
        public const string RESTORE_FILE = "RestoreFile";
        public const string DOWNLOAD_FILE = "DownloadFile";
        public const string EDIT_FILE = "EditFile";
        public const string TOOLBAR = "Toolbar";
        public const string UNDO_CHANGE = "UndoChange";
        public const string UNDO = "Undo";
        public const string REDO_CHANGE = "RedoChange";
        public const string REDO = "Redo";
        /// <summary>
        /// The constant name differs from its value; code refers to OPNE_FILE, while the resource
        /// entry must be named OpenFile.
        /// </summary>
        public const string OPNE_FILE = "OpenFile";
        public const string SAVE_FILE = "SaveFile";
        public const string IMPORT_BLOCKS = "ImportBlocks";
        public const string STATES = "States";
        /// <summary>
        /// Likewise, BASSE_PROGRAM stands for the BaseProgram entry.
        /// </summary>
        public const string BASSE_PROGRAM = "BaseProgram";
        public const string FUNCTION_PROGRAM = "FunctionProgram";
        public const string STATE_OUTPUTS = "StateOutputs";
        public const string OUTPUTS = "Outputs";
        public const string INSPECTOR = "Inspector";
        public const string SAVE_ONLY_POSSIBLE_NO_EMERGENCY = "SaveOnlyPossibleNoEmergency";
        public const string MSGBOX_ERROR_CONNECT_PATH_FAILED = "MsgBoxErrorConnectPathFailed";
    }
}
