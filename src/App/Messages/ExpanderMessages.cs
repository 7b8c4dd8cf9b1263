/*
 * Two messages, each addressed by channel and drive node through BaseDriveConnectionMessage and
 * each carrying one group name. The output message names an output group and the input message
 * names an input group.
 */
using Dravevio.NextGenAP.Core.Messages;

namespace Dravevio.NextGenAP.App.Messages
{
    public class ExpandOutputExpanderMessage : BaseDriveConnectionMessage
    {
        public ExpandOutputExpanderMessage(int channel, int driveNode, string outputGroupName) : base(channel, driveNode)
        {
            // The name is stored as given, null included, and the setter can replace it after
            // construction.
            OutputGroupName = outputGroupName;
        }
        public string OutputGroupName
        {
            get;
            set;
        }
    }
    public class ExpandInputExpanderMessage : BaseDriveConnectionMessage
    {
        public ExpandInputExpanderMessage(int channel, int driveNode, string inputGroupName) : base(channel, driveNode)
        {
            InputGroupName = inputGroupName;
        }
        public string InputGroupName
        {
            get;
            set;
        }
    }
}
