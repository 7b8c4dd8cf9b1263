/*
 * Supplies fixed English texts for the AP engine and program dialogs as static properties. Each
 * property returns a string literal, so every read gives the same text, unlike
 * ProgressViewModel.Translate, which looks keys up in LocalizationManager. Only
 * MessageParameterSetTooBig takes format arguments.
 */
namespace Dravevio.NextGenAP.Core.Resources
{
    /// <summary>
    /// Texts of the AP engine and program file dialogs.
    /// </summary>
    public static class Resources
    {
        public static string MessageTitle => "NextGenAP";

        public static string MessageReading => "Access to the AP program on the drive is denied.";

        /// <summary>
        /// Reports a failed read, while MessageReading reports denied access and
        /// MessageNoAPFileFound reports a drive without a program.
        /// </summary>
        public static string MessageErrorInProgramReading => "The AP program could not be read from the drive.";

        public static string MessageNoAPFileFound => "The drive holds no AP program.";

        public static string MessageEngineStatusUnknown => "The state of the AP engine is unknown.";

        public static string MessageWillEdit => "The AP program on the drive stops while it is edited. Continue?";

        /// <summary>
        /// Variant of MessageWillEdit for a program with unsaved changes; both end in a question
        /// for the user to confirm.
        /// </summary>
        public static string MessageWillEditModified => "The program has unsaved changes, and the AP program on the drive stops while it is edited. Continue?";

        public static string MessageErrorCodeUnknown => "The drive answered without a result code.";

        public static string MessageEditNotAllowed => "The drive does not allow editing the AP program.";

        public static string MessageDriveDetected => "Access to the drive could not be obtained.";

        public static string MessageNoDrive => "Adaptive programming is disabled on the drive.";

        public static string MessageErrorImportBaseState => "Editing is locked on the drive.";

        public static string MessageEditModeFailed => "The AP engine could not enter the edit mode.";

        public static string MessageDownloadData => "Download the changed program to the drive?";

        /// <summary>
        /// Arguments: {0} the drive's maximum program size, {1} the program size (bytes).
        /// </summary>
        public static string MessageParameterSetTooBig => "The program needs {1} bytes, but the drive holds at most {0} bytes.";

        /// <summary>
        /// Write-side counterpart of MessageErrorInProgramReading.
        /// </summary>
        public static string MessageWriteProgramFailed => "The AP program could not be written to the drive.";
    }
}
