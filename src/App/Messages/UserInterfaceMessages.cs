/*
 * Four messages, all addressed by channel and drive node through BaseDriveConnectionMessage. Three
 * carry no data of their own, so a subscriber tells them apart only by their type.
 * UpdateUserInterfaceMessage adds a single flag.
 */
using Dravevio.NextGenAP.Core.Messages;

namespace Dravevio.NextGenAP.App.Messages
{
    public class DisableUserInterfaceMessage : BaseDriveConnectionMessage
	{
        public DisableUserInterfaceMessage(int channel, int driveNode) : base(channel, driveNode)
        {
        }
	}

    public class EnableUserInterfaceMessage : BaseDriveConnectionMessage
    {
        public EnableUserInterfaceMessage(int channel, int driveNode) : base(channel, driveNode)
        {
        }
    }

    public class SaveToFileMessage : BaseDriveConnectionMessage
    {
        public SaveToFileMessage(int channel, int driveNode) : base(channel, driveNode)
        {
        }
    }
    public class UpdateUserInterfaceMessage : BaseDriveConnectionMessage
    {
        public UpdateUserInterfaceMessage(int channel, int driveNode, bool isEditOrDemoMode) : base(channel, driveNode)
        {
            // The flag is set by the constructor and stays writable afterwards, so a subscriber
            // should read it when it handles the message.
            IsEditOrDemoMode = isEditOrDemoMode;
        }
        public bool IsEditOrDemoMode
        {
            set;
            get;
        }
    }
}
