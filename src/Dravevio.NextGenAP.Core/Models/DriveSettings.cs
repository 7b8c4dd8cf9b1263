namespace Dravevio.NextGenAP.Core.Models
{
    /// <summary>
    /// The drive the editor works with: address, identity, versions and state.
    /// Channel and DriveNode -1 mean "any drive" until a drive connects.
    /// </summary>
    public class DriveSettings
    {
        #region Address

        public int Channel { get; set; } = -1;

        public int DriveNode { get; set; } = -1;

        /// <summary>
        /// Same as DriveNode.
        /// </summary>
        public int Node => DriveNode;

        /// <summary>
        /// Same as DriveNode.
        /// </summary>
        public int DriveId => DriveNode;

        #endregion

        #region Identity and versions

        public string DriveName { get; set; }

        public uint DriveType { get; set; }

        public uint FirmwareVersion { get; set; }

        public uint BlockLibVersion { get; set; }

        public uint ApEngineVersion { get; set; }

        /// <summary>
        /// AP program version the drive supports (byte 0 = major, byte 1 = minor).
        /// </summary>
        public uint ProgramVersion { get; set; }

        /// <summary>
        /// Same as ProgramVersion.
        /// </summary>
        public uint ApVersion => ProgramVersion;

        public uint DriveCreationDate { get; set; }

        public uint ControlGroup { get; set; }

        /// <summary>
        /// Device profile options for the block definition file.
        /// </summary>
        public uint Options { get; set; }

        /// <summary>
        /// Id of the AP program file on the drive.
        /// </summary>
        public uint ApFileId { get; set; }

        /// <summary>
        /// Id of the block definition file on the drive.
        /// </summary>
        public uint ApBlockFileId { get; set; }

        #endregion

        #region State

        public bool IsConnected { get; set; }

        /// <summary>
        /// Connected to a drive.
        /// </summary>
        public bool IsOnline => IsConnected;

        public bool IsOffline => !IsConnected;

        public bool IsVirtualDrive { get; set; }

        /// <summary>
        /// Same as IsVirtualDrive.
        /// </summary>
        public bool IsVirtualized => IsVirtualDrive;

        public bool StandaloneApp { get; set; }

        public bool BlocksLoaded { get; set; }

        public bool IsDefault { get; set; }

        public bool ShowLoggingHintOnProgressFinished { get; set; }

        #endregion
    }
}
