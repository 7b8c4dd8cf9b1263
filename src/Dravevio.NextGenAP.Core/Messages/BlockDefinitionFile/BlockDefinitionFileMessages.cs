namespace Dravevio.NextGenAP.Core.Messages.BlockDefinitionFile
{
    /// <summary>
    /// Asks the drive for its block definition file (its block library).
    /// </summary>
    public class BlockDefinitionFileReadingRequestMessage : BaseDriveConnectionMessage
    {
        public BlockDefinitionFileReadingRequestMessage(int channel, int driveNode, int driveId, uint fileId)
            : base(channel, driveNode)
        {
            DriveId = driveId;
            FileId = fileId;
        }

        public int DriveId { get; }

        public uint FileId { get; }
    }

    /// <summary>
    /// The block definition file read from the drive.
    /// </summary>
    public class BlockDefinitionFileReadMessage : BaseDriveConnectionMessage
    {
        public BlockDefinitionFileReadMessage(int channel, int driveNode, byte[] buffer)
            : base(channel, driveNode)
        {
            Buffer = buffer;
        }

        public byte[] Buffer { get; }
    }
}
