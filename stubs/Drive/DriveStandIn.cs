// Stand-in for the drive (and the shell's drive connection): it answers the drive requests on the messenger
// with the result codes the app's handlers read, keeps an engine state, a stored program, its protection, writing lock
// and parameters, computes a running program's values, and ships a block library.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Lib.BaseClass;
using Dravevio.NextGenAP.Controls.Io.ElementFactories;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider.ProgramEntities.ProgramSection;
using Dravevio.NextGenAP.Core.Messages.APEngineStatus;
using Dravevio.NextGenAP.Core.Messages.BlockConnections;
using Dravevio.NextGenAP.Core.Messages.BlockDefinitionFile;
using Dravevio.NextGenAP.Core.Messages.DriveConnection;
using Dravevio.NextGenAP.Core.Messages.Parameters;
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

        private readonly BlockLibrary library;

        private SynchronizationContext context;

        /// <summary>The stored program as it was when running started.</summary>
        private ProgramBinaryParser running;

        /// <summary>The index of the active sequence state.</summary>
        private ushort activeState;

        private bool isProtected;

        private DriveAccessibility accessibility = DriveAccessibility.Unlocked;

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

            library = BlockLibrary.Parse(BlockFile);
        }

        #endregion

        #region Properties

        public int Channel { get; } = 0;

        public int DriveNode { get; } = 1;

        /// <summary>The engine state (2 edit, 4 stopped, 8 running); the engine status answers 16 (access denied) while protected.</summary>
        public ushort EngineState { get; private set; } = StateStopped;

        /// <summary>The stored program file (empty at first).</summary>
        public byte[] Program { get; private set; } = new byte[0];

        /// <summary>The block definition file the drive ships (BlockLibrary.xml).</summary>
        public byte[] BlockFile { get; }

        /// <summary>
        /// The protection of the AP program, announced with ApProgramProtectionChangedMessage; while set, unlock answers 2,
        /// the program read error 8 and the engine status 16.
        /// </summary>
        public bool IsProtected
        {
            get { return isProtected; }
            set
            {
                isProtected = value;
                Reply(new ApProgramProtectionChangedMessage(Channel, DriveNode, value ? ApProgramProtectionStatus.Protected : ApProgramProtectionStatus.Unprotected));
            }
        }

        /// <summary>The access the drive grants for writing, announced with DriveWritingLockMessage.</summary>
        public DriveAccessibility Accessibility
        {
            get { return accessibility; }
            set
            {
                accessibility = value;
                Reply(new DriveWritingLockMessage(Channel, DriveNode, value));
            }
        }

        /// <summary>The drive parameters (boolean or numeric) with their values.</summary>
        public Dictionary<DriveParameter, double> Parameters { get; } = new Dictionary<DriveParameter, double>
        {
            [new DriveParameter { Name = "Start enable", ParameterType = typeof(bool), BindingName = "20.01" }] = 1,
            [new DriveParameter { Name = "Brake open", ParameterType = typeof(bool), BindingName = "20.02" }] = 0,
            [new DriveParameter { Name = "Speed limit", ParameterType = typeof(double), BindingName = "30.01" }] = 1500,
            [new DriveParameter { Name = "Torque limit", ParameterType = typeof(double), BindingName = "30.02" }] = 80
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
            Reply(new DriveConnectedMessage(Channel, DriveNode, 1, "Drive stand-in", 100, library.Version,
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

        /// <summary>The stored program; error 8 and none while protected.</summary>
        private void OnProgramRead(ProgramFileReadingRequestMessage m)
        {
            Reply(new ProgramFileReadMessage(m.Channel, m.DriveNode, IsProtected ? 8 : 0, IsProtected ? null : Program));
        }

        private void OnEngineStatus(EngineStatusMessage m)
        {
            Reply(new EngineStatusResultMessage(m.Channel, m.DriveNode, new List<ushort> { IsProtected ? StateAccessDenied : EngineState, 0 }));
        }

        /// <summary>0 and edit mode; a running program stops.</summary>
        private void OnRequestEditMode(RequestEditModeMessage m)
        {
            EngineState = StateEdit;
            Reply(new RequestEditModeResultMessage(m.Channel, m.DriveNode, new List<ushort> { 0 }));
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

        /// <summary>0 and running from the program's first sequence state; 3 (file not found) with no program stored.</summary>
        private void OnRequestRunningMode(RequestRunningModeMessage m)
        {
            byte code = (byte)(Program.Length == 0 ? 3 : 0);
            if (code == 0)
            {
                EngineState = StateRunning;
                running = new ProgramBinaryParser();
                running.InitializeProgramBinary(new MemoryStream(Program));
                activeState = running.ProgramSection.SequenceStateContainers.FirstOrDefault()?.SequenceStateIndex ?? 0;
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

        /// <summary>While running, the input values (pin type 0) or the output (pin type 1) of each requested block of the program.</summary>
        private void OnBlockIoValueRequest(BlockIoValueRequestMessage m)
        {
            var pins = new Dictionary<uint, List<double?>>();
            foreach (var block in EngineState == StateRunning ? Blocks.Where(b => m.BlockIds.Contains(b.BlockId)) : new BlockContainer[0])
            {
                pins[block.BlockId] = m.PinType == 0 ? InputValues(block, new HashSet<uint>()) : new List<double?> { OutputValue(block, new HashSet<uint>()) };
            }

            Reply(new BlockIoValueResultMessage(m.Channel, m.DriveNode, m.PinType, m.BlockIds, pins));
        }

        /// <summary>
        /// The active state; while running, it then moves to the target of a transition of the active state whose linked
        /// block output is true (the next request sees it).
        /// </summary>
        private void OnActiveSequenceStateRequest(ActiveSequenceStateRequestMessage m)
        {
            Reply(new ActiveSequenceStateResultMessage(m.Channel, m.DriveNode, new List<ushort> { activeState }));
            if (EngineState == StateRunning)
            {
                var state = running.ProgramSection.SequenceStateContainers.FirstOrDefault(s => s.SequenceStateIndex == activeState);
                var transition = state?.BlockContainers.SelectMany(b => b.Links.Where(l => l.TargetState != 0 && OutputValue(b, new HashSet<uint>()) != 0)).FirstOrDefault();
                activeState = transition?.TargetState ?? activeState;
            }
        }

        #endregion

        #region Running program

        /// <summary>The blocks of the running program: the base blocks and those of every sequence state.</summary>
        private IEnumerable<BlockContainer> Blocks => running.ProgramSection.BlockContainers.Concat(running.ProgramSection.SequenceStateContainers.SelectMany(s => s.BlockContainers));

        /// <summary>
        /// What feeds each input pin of the block (none for a block not in BlockLibrary.xml): the output of the block linked
        /// to it, a constant, a parameter's value, else 0 (a system input).
        /// </summary>
        private List<double?> InputValues(BlockContainer block, ISet<uint> path)
        {
            var pins = library.Blocks.FirstOrDefault(b => b.Name == block.Template)?.Inputs ?? new List<IoDefinition>();
            return pins.Select((definition, pin) =>
            {
                var source = Blocks.FirstOrDefault(b => b.Links.Any(l => l.Output == null && l.TargetState == 0 && l.TargetBlockId == block.BlockId && l.TargetPin == pin));
                var input = block.Inputs.FirstOrDefault(i => i.Pin == pin);
                return (double?)(source != null ? OutputValue(source, path)
                    : input?.Constant >= 0 ? running.ConstantSection.Constants[input.Constant]
                    : input?.Parameter >= 0 ? Parameters.FirstOrDefault(p => p.Key.Name == running.ParameterSection.Parameters[input.Parameter]).Value : 0);
            }).ToList();
        }

        /// <summary>The output of the blocks of BlockLibrary.xml (booleans as 1/0); a block met again on its own feedback path gives 0.</summary>
        private double OutputValue(BlockContainer block, ISet<uint> path)
        {
            if (!path.Add(block.BlockId))
            {
                return 0;
            }

            var values = InputValues(block, path).Select(v => v.Value).ToList();
            path.Remove(block.BlockId);
            switch (block.Template)
            {
                case "AND":
                    return values.All(v => v != 0) ? 1 : 0;
                case "NOT":
                    return values[0] == 0 ? 1 : 0;
                case "ADD":
                    return values.Sum();
                case "GT":
                    return values[0] > values[1] ? 1 : 0;
                default:
                    return 0;
            }
        }

        #endregion
    }
}
