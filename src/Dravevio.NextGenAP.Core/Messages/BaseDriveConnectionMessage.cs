namespace Dravevio.NextGenAP.Core.Messages
{
    /// <summary>
    /// Base of the messages that concern one drive, addressed by channel and drive node.
    /// </summary>
    public class BaseDriveConnectionMessage
    {
        public BaseDriveConnectionMessage(int channel, int driveNode)
        {
            Channel = channel;
            DriveNode = driveNode;
        }

        public int Channel { get; set; }

        public int DriveNode { get; set; }
    }
}
