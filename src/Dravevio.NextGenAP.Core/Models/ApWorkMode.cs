namespace Dravevio.NextGenAP.Core.Models
{
    /// <summary>
    /// Work mode of the AP editor and of the drive's AP engine.
    /// </summary>
    public enum ApWorkMode
    {
        Unknown,
        Offline,
        Online,
        Editor,
        EditorDisconnected,
        Disconnected,
        Upload,
        Download,
        Engineering,
        Startup,
        Commissioning,
        Stopped,
        Running,
        Editing,
        EditMode,
        Edit,
        Demo,
        Locked,
        Diagnostic,
        Simulation,
        NoDrive
    }
}
