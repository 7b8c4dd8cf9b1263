/*
 * Immutable messages about one drive's connection, each addressed by the channel and drive node
 * inherited from BaseDriveConnectionMessage: a connection with the drive's identity and versions,
 * a disconnection, an unsupported drive, and a change of write access. The properties declared
 * here are set once in the constructors and have no setters; Channel and DriveNode stay settable
 * on the base.
 */
using Core.Lib.BaseClass;

namespace Dravevio.NextGenAP.Core.Messages.DriveConnection
{
    /// <summary>
    /// A drive connected: its identity and versions.
    /// </summary>
    public class DriveConnectedMessage : BaseDriveConnectionMessage
    {
        public DriveConnectedMessage(int channel, int driveNode, uint driveType, string driveName, uint firmwareVersion, uint? blockLibVersion,
            string serialNumber, bool isDemo, uint apEngineVersion, DriveProperties driveProperties)
            : base(channel, driveNode)
        {
            DriveType = driveType;
            DriveName = driveName;
            FirmwareVersion = firmwareVersion;
            BlockLibVersion = blockLibVersion;
            SerialNumber = serialNumber;
            IsDemo = isDemo;
            ApEngineVersion = apEngineVersion;
            DriveProperties = driveProperties;
        }

        public uint DriveType { get; }

        public string DriveName { get; }

        public uint FirmwareVersion { get; }

        /// <summary>
        /// Unlike FirmwareVersion and ApEngineVersion, this is nullable, so a connection can be
        /// reported without a block library version, and readers must handle null.
        /// </summary>
        public uint? BlockLibVersion { get; }

        public string SerialNumber { get; }

        public bool IsDemo { get; }

        public uint ApEngineVersion { get; }

        public DriveProperties DriveProperties { get; }
    }

    /// <summary>
    /// A drive disconnected.
    /// </summary>
    public class DriveDisconnectedMessage : BaseDriveConnectionMessage
    {
        public DriveDisconnectedMessage(int channel, int driveNode)
            : base(channel, driveNode)
        {
        }
    }

    /// <summary>
    /// The connected drive is not supported by the AP editor.
    /// </summary>
    public class UnsupportedDriveMessage : BaseDriveConnectionMessage
    {
        public UnsupportedDriveMessage(int channel, int driveNode)
            : base(channel, driveNode)
        {
        }
    }

    /// <summary>
    /// The access that the drive grants for writing changed.
    /// </summary>
    public class DriveWritingLockMessage : BaseDriveConnectionMessage
    {
        public DriveWritingLockMessage(int channel, int driveNode, DriveAccessibility accessibility)
            : base(channel, driveNode)
        {
            Accessibility = accessibility;
        }

        /// <summary>
        /// Only the new access is carried, not the previous one, so a receiver learns just the
        /// latest state.
        /// </summary>
        public DriveAccessibility Accessibility { get; }
    }
}
