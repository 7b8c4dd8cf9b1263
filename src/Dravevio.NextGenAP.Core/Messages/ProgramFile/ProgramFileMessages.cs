namespace Dravevio.NextGenAP.Core.Messages.ProgramFile
{
    /// <summary>
    /// Asks the drive for its AP program file.
    /// </summary>
    public class ProgramFileReadingRequestMessage : BaseDriveConnectionMessage
    {
        public ProgramFileReadingRequestMessage(int channel, int driveNode, int driveId, uint fileId)
            : base(channel, driveNode)
        {
            DriveId = driveId;
            FileId = fileId;
        }

        public int DriveId { get; }

        public uint FileId { get; }
    }

    /// <summary>
    /// Asks the drive to store the AP program file.
    /// </summary>
    public class ProgramFileWritingRequestMessage : BaseDriveConnectionMessage
    {
        public ProgramFileWritingRequestMessage(int channel, int driveNode, int driveId, uint fileId, byte[] data)
            : base(channel, driveNode)
        {
            DriveId = driveId;
            FileId = fileId;
            Data = data;
        }

        public int DriveId { get; }

        public uint FileId { get; }

        public byte[] Data { get; }
    }

    /// <summary>
    /// The AP program file read from the drive (ErrorCode 0 = read; an empty Buffer = no program).
    /// </summary>
    public class ProgramFileReadMessage : BaseDriveConnectionMessage
    {
        public ProgramFileReadMessage(int channel, int driveNode, int errorCode, byte[] buffer)
            : base(channel, driveNode)
        {
            ErrorCode = errorCode;
            Buffer = buffer;
        }

        public int ErrorCode { get; }

        public byte[] Buffer { get; }
    }

    /// <summary>
    /// Result of ProgramFileWritingRequestMessage (ErrorCode 0 = written).
    /// </summary>
    public class ProgramFileWrittenMessage : BaseDriveConnectionMessage
    {
        public ProgramFileWrittenMessage(int channel, int driveNode, int errorCode)
            : base(channel, driveNode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
