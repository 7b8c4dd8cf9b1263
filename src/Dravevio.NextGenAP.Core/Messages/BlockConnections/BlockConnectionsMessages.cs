using System.Collections.Generic;

namespace Dravevio.NextGenAP.Core.Messages.BlockConnections
{
    /// <summary>
    /// Asks the drive for the pin values of blocks (PinType 0 = inputs, 1 = outputs).
    /// </summary>
    public class BlockIoValueRequestMessage : BaseDriveConnectionMessage
    {
        public BlockIoValueRequestMessage(int channel, int driveNode, uint pinType, uint[] blockIds)
            : base(channel, driveNode)
        {
            PinType = pinType;
            BlockIds = blockIds;
        }

        public uint PinType { get; }

        public uint[] BlockIds { get; }
    }

    /// <summary>
    /// Pin values of blocks: per block id the values of its pins of PinType, in order.
    /// </summary>
    public class BlockIoValueResultMessage : BaseDriveConnectionMessage
    {
        public BlockIoValueResultMessage(int channel, int driveNode, uint pinType, uint[] blockIds, Dictionary<uint, List<double?>> pins)
            : base(channel, driveNode)
        {
            PinType = pinType;
            BlockIds = blockIds;
            Pins = pins;
        }

        public uint PinType { get; }

        public uint[] BlockIds { get; }

        public Dictionary<uint, List<double?>> Pins { get; }
    }
}
