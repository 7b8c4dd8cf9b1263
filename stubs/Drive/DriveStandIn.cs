// Stand-in for the drive (and the shell's drive connection): it answers the drive requests on the messenger
// with the result codes the app's handlers read, keeps an engine state and a stored program, and ships a block library.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Core.Lib.BaseClass;
using Dravevio.NextGenAP.Controls.Io.ElementFactories;
using Dravevio.NextGenAP.Core.Messages.APEngineStatus;
using Dravevio.NextGenAP.Core.Messages.BlockConnections;
using Dravevio.NextGenAP.Core.Messages.BlockDefinitionFile;
using Dravevio.NextGenAP.Core.Messages.DriveConnection;
using Dravevio.NextGenAP.Core.Messages.ProgramFile;
using Dravevio.Tools.Common.Messaging;

namespace Dravevio.Stubs.Drive
{
    /// <summary>
    /// A drive on channel 0, node 1: connects on Start and answers each request asynchronously, echoing Channel and DriveNode.
    /// </summary>
    public class DriveStandIn
    {
        #region Constants

        /// <summary>Engine states as EngineStatusResult reports them.</summary>
        public const ushort StateEdit = 2, StateStopped = 4, StateRunning = 8, StateAccessDenied = 16;

        #endregion

        #region Fields

        private readonly Messager messager = Messager.Instance;

        private SynchronizationContext context;

        #endregion

        #region Constructor

        public DriveStandIn()
        {
            using (var stream = typeof(DriveStandIn).Assembly.GetManifestResourceStream(typeof(DriveStandIn), "BlockLibrary.xml"))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                BlockFile = copy.ToArray();
            }
        }

        #endregion

        #region Properties

        public int Channel { get; } = 0;

        public int DriveNode { get; } = 1;

        /// <summary>The engine state (2 edit, 4 stopped, 8 running, 16 access denied).</summary>
        public ushort EngineState { get; private set; } = StateStopped;

        /// <summary>The stored program file (empty at first).</summary>
        public byte[] Program { get; private set; } = new byte[0];

        /// <summary>The block definition file the drive ships (BlockLibrary.xml).</summary>
        public byte[] BlockFile { get; }

        /// <summary>When set, UnlockPassword answers 2 (protected).</summary>
        public bool IsProtected { get; set; }

        /// <summary>The index of the active sequence state.</summary>
        public ushort ActiveSequenceState { get; set; }

        /// <summary>The values the drive holds, per pin type (0 inputs, 1 outputs) and block id.</summary>
        public Dictionary<uint, Dictionary<uint, List<double?>>> Values { get; } = new Dictionary<uint, Dictionary<uint, List<double?>>>
        {
            [0] = new Dictionary<uint, List<double?>>(),
            [1] = new Dictionary<uint, List<double?>>()
        };

        #endregion

        #region Start and stop

        /// <summary>
        /// Subscribes to the requests and announces the drive (DriveConnectedMessage).
        /// </summary>
        public void Start()
        {
            context = SynchronizationContext.Current;
            messager.Subscribe<BlockDefinitionFileReadingRequestMessage>(OnBlockFileRequest);
            messager.Subscribe<UnlockPasswordMessage>(OnUnlockPassword);
            messager.Subscribe<ProgramFileReadingRequestMessage>(OnProgramRead);
            messager.Subscribe<EngineStatusMessage>(OnEngineStatus);
            messager.Subscribe<RequestEditModeMessage>(OnRequestEditMode);
            messager.Subscribe<ProgramFileWritingRequestMessage>(OnProgramWrite);
            messager.Subscribe<EndEditModeMessage>(OnEndEditMode);
            messager.Subscribe<RequestRunningModeMessage>(OnRequestRunningMode);
            messager.Subscribe<EraseProgramMessage>(OnEraseProgram);
            messager.Subscribe<BlockIoValueRequestMessage>(OnBlockIoValueRequest);
            messager.Subscribe<ActiveSequenceStateRequestMessage>(OnActiveSequenceStateRequest);
            var properties = new DriveProperties { LoadingPackageVersion = "1.0", ProductFamily = "Stand-in" };
            Reply(new DriveConnectedMessage(Channel, DriveNode, 1, "Drive stand-in", 100, BlockLibrary.Parse(BlockFile).Version,
                "SN-0001", false, 1, properties));
        }

        /// <summary>
        /// Unsubscribes from the requests and announces the disconnection (DriveDisconnectedMessage).
        /// </summary>
        public void Stop()
        {
            messager.Unsubscribe<BlockDefinitionFileReadingRequestMessage>(OnBlockFileRequest);
            messager.Unsubscribe<UnlockPasswordMessage>(OnUnlockPassword);
            messager.Unsubscribe<ProgramFileReadingRequestMessage>(OnProgramRead);
            messager.Unsubscribe<EngineStatusMessage>(OnEngineStatus);
            messager.Unsubscribe<RequestEditModeMessage>(OnRequestEditMode);
            messager.Unsubscribe<ProgramFileWritingRequestMessage>(OnProgramWrite);
            messager.Unsubscribe<EndEditModeMessage>(OnEndEditMode);
            messager.Unsubscribe<RequestRunningModeMessage>(OnRequestRunningMode);
            messager.Unsubscribe<EraseProgramMessage>(OnEraseProgram);
            messager.Unsubscribe<BlockIoValueRequestMessage>(OnBlockIoValueRequest);
            messager.Unsubscribe<ActiveSequenceStateRequestMessage>(OnActiveSequenceStateRequest);
            Reply(new DriveDisconnectedMessage(Channel, DriveNode));
        }

        /// <summary>
        /// Publishes a reply later: posted to the context Start ran on, or from a task when there is none.
        /// </summary>
        private void Reply<T>(T message)
        {
            if (context != null)
            {
                context.Post(state => messager.Publish(message), null);
            }
            else
            {
                Task.Run(() => messager.Publish(message));
            }
        }

        #endregion

        #region Request handlers

        private void OnBlockFileRequest(BlockDefinitionFileReadingRequestMessage m)
        {
            Reply(new BlockDefinitionFileReadMessage(m.Channel, m.DriveNode, BlockFile));
        }

        private void OnUnlockPassword(UnlockPasswordMessage m)
        {
            Reply(new UnlockPasswordResultMessage(m.Channel, m.DriveNode, new List<ushort> { (ushort)(IsProtected ? 2 : 0) }));
        }

        private void OnProgramRead(ProgramFileReadingRequestMessage m)
        {
            Reply(new ProgramFileReadMessage(m.Channel, m.DriveNode, 0, Program));
        }

        private void OnEngineStatus(EngineStatusMessage m)
        {
            Reply(new EngineStatusResultMessage(m.Channel, m.DriveNode, new List<ushort> { EngineState, 0 }));
        }

        /// <summary>0 and edit mode; 2 (edit not allowed) while running.</summary>
        private void OnRequestEditMode(RequestEditModeMessage m)
        {
            ushort code = (ushort)(EngineState == StateRunning ? 2 : 0);
            if (code == 0)
            {
                EngineState = StateEdit;
            }

            Reply(new RequestEditModeResultMessage(m.Channel, m.DriveNode, new List<ushort> { code }));
        }

        /// <summary>0 and the data stored; 1 when not in edit mode.</summary>
        private void OnProgramWrite(ProgramFileWritingRequestMessage m)
        {
            int code = EngineState == StateEdit ? 0 : 1;
            if (code == 0)
            {
                Program = m.Data ?? new byte[0];
            }

            Reply(new ProgramFileWrittenMessage(m.Channel, m.DriveNode, code));
        }

        /// <summary>0 and stopped; 1 when not in edit mode.</summary>
        private void OnEndEditMode(EndEditModeMessage m)
        {
            byte code = (byte)(EngineState == StateEdit ? 0 : 1);
            if (code == 0)
            {
                EngineState = StateStopped;
            }

            Reply(new EndEditModeResultMessage(m.Channel, m.DriveNode, new[] { code }));
        }

        /// <summary>0 and running; 3 (file not found) with no program stored.</summary>
        private void OnRequestRunningMode(RequestRunningModeMessage m)
        {
            byte code = (byte)(Program.Length == 0 ? 3 : 0);
            if (code == 0)
            {
                EngineState = StateRunning;
            }

            Reply(new RequestRunningModeResultMessage(m.Channel, m.DriveNode, new[] { code }));
        }

        /// <summary>0 and the program emptied; 1 while running.</summary>
        private void OnEraseProgram(EraseProgramMessage m)
        {
            byte code = (byte)(EngineState == StateRunning ? 1 : 0);
            if (code == 0)
            {
                Program = new byte[0];
            }

            Reply(new EraseProgramResultMessage(m.Channel, m.DriveNode, new[] { code }));
        }

        /// <summary>The held values of every requested block; a block with none gets no input values and an output of 0.0.</summary>
        private void OnBlockIoValueRequest(BlockIoValueRequestMessage m)
        {
            var pins = new Dictionary<uint, List<double?>>();
            Values.TryGetValue(m.PinType, out var held);
            foreach (uint id in m.BlockIds)
            {
                pins[id] = held != null && held.TryGetValue(id, out var list) ? new List<double?>(list) : new List<double?>(m.PinType == 0 ? new double?[0] : new double?[] { 0.0 });
            }

            Reply(new BlockIoValueResultMessage(m.Channel, m.DriveNode, m.PinType, m.BlockIds, pins));
        }

        private void OnActiveSequenceStateRequest(ActiveSequenceStateRequestMessage m)
        {
            Reply(new ActiveSequenceStateResultMessage(m.Channel, m.DriveNode, new List<ushort> { ActiveSequenceState }));
        }

        #endregion
    }
}
