using System.Collections.Generic;

namespace Dravevio.NextGenAP.Core.Messages.APEngineStatus
{
    #region Requests

    /// <summary>
    /// Asks the drive to unlock the AP program with a password (null: no password).
    /// </summary>
    public class UnlockPasswordMessage : BaseDriveConnectionMessage
    {
        public UnlockPasswordMessage(int channel, int driveNode, string password)
            : base(channel, driveNode)
        {
            Password = password;
        }

        public string Password { get; }
    }

    /// <summary>
    /// Asks the drive for the AP engine status.
    /// </summary>
    public class EngineStatusMessage : BaseDriveConnectionMessage
    {
        public EngineStatusMessage(int channel, int driveNode)
            : base(channel, driveNode)
        {
        }
    }

    /// <summary>
    /// Asks the AP engine to enter the edit mode.
    /// </summary>
    public class RequestEditModeMessage : BaseDriveConnectionMessage
    {
        public RequestEditModeMessage(int channel, int driveNode)
            : base(channel, driveNode)
        {
        }
    }

    /// <summary>
    /// Asks the AP engine to leave the edit mode.
    /// </summary>
    public class EndEditModeMessage : BaseDriveConnectionMessage
    {
        public EndEditModeMessage(int channel, int driveNode)
            : base(channel, driveNode)
        {
        }
    }

    /// <summary>
    /// Asks the AP engine to run the program.
    /// </summary>
    public class RequestRunningModeMessage : BaseDriveConnectionMessage
    {
        public RequestRunningModeMessage(int channel, int driveNode)
            : base(channel, driveNode)
        {
        }
    }

    /// <summary>
    /// Asks the drive to erase the AP program.
    /// </summary>
    public class EraseProgramMessage : BaseDriveConnectionMessage
    {
        public EraseProgramMessage(int channel, int driveNode)
            : base(channel, driveNode)
        {
        }
    }

    /// <summary>
    /// Asks the AP engine for the index of the active sequence state.
    /// </summary>
    public class ActiveSequenceStateRequestMessage : BaseDriveConnectionMessage
    {
        public ActiveSequenceStateRequestMessage(int channel, int driveNode)
            : base(channel, driveNode)
        {
        }
    }

    #endregion

    #region Results

    /// <summary>
    /// Result of UnlockPasswordMessage: Result[0] is the code (0 unlocked, 2 protected, else read-only).
    /// </summary>
    public class UnlockPasswordResultMessage : BaseDriveConnectionMessage
    {
        public UnlockPasswordResultMessage(int channel, int driveNode, List<ushort> result)
            : base(channel, driveNode)
        {
            Result = result;
        }

        public List<ushort> Result { get; }
    }

    /// <summary>
    /// Result of EngineStatusMessage: the low byte of Result[0] is the engine state.
    /// </summary>
    public class EngineStatusResultMessage : BaseDriveConnectionMessage
    {
        public EngineStatusResultMessage(int channel, int driveNode, List<ushort> result)
            : base(channel, driveNode)
        {
            Result = result;
        }

        public List<ushort> Result { get; }
    }

    /// <summary>
    /// Result of RequestEditModeMessage: Result[0] is the code (0 = edit mode).
    /// </summary>
    public class RequestEditModeResultMessage : BaseDriveConnectionMessage
    {
        public RequestEditModeResultMessage(int channel, int driveNode, List<ushort> result)
            : base(channel, driveNode)
        {
            Result = result;
        }

        public List<ushort> Result { get; }
    }

    /// <summary>
    /// Result of EndEditModeMessage: Result[0] is the code (0 = stopped).
    /// </summary>
    public class EndEditModeResultMessage : BaseDriveConnectionMessage
    {
        public EndEditModeResultMessage(int channel, int driveNode, byte[] result)
            : base(channel, driveNode)
        {
            Result = result;
        }

        public byte[] Result { get; }
    }

    /// <summary>
    /// Result of RequestRunningModeMessage: Result[0] is the code (0 = running).
    /// </summary>
    public class RequestRunningModeResultMessage : BaseDriveConnectionMessage
    {
        public RequestRunningModeResultMessage(int channel, int driveNode, byte[] result)
            : base(channel, driveNode)
        {
            Result = result;
        }

        public byte[] Result { get; }
    }

    /// <summary>
    /// Result of EraseProgramMessage: Result[0] is the code (0 = erased).
    /// </summary>
    public class EraseProgramResultMessage : BaseDriveConnectionMessage
    {
        public EraseProgramResultMessage(int channel, int driveNode, byte[] result)
            : base(channel, driveNode)
        {
            Result = result;
        }

        public byte[] Result { get; }
    }

    /// <summary>
    /// Result of ActiveSequenceStateRequestMessage: Result[0] is the active sequence state index.
    /// </summary>
    public class ActiveSequenceStateResultMessage : BaseDriveConnectionMessage
    {
        public ActiveSequenceStateResultMessage(int channel, int driveNode, List<ushort> result)
            : base(channel, driveNode)
        {
            Result = result;
        }

        public List<ushort> Result { get; }
    }

    #endregion

    #region Notifications

    /// <summary>
    /// Protection of the AP program on the drive.
    /// </summary>
    public enum ApProgramProtectionStatus
    {
        Protected,
        Unprotected
    }

    /// <summary>
    /// The drive tells that the protection of its AP program changed.
    /// </summary>
    public class ApProgramProtectionChangedMessage : BaseDriveConnectionMessage
    {
        public ApProgramProtectionChangedMessage(int channel, int driveNode, ApProgramProtectionStatus status)
            : base(channel, driveNode)
        {
            Status = status;
        }

        public ApProgramProtectionStatus Status { get; }
    }

    #endregion
}
