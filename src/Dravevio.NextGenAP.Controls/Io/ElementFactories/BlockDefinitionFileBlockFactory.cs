namespace Dravevio.NextGenAP.Controls.Io.ElementFactories
{
    #region

    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Threading;

    using Dravevio.NextGenAP.Controls.Abstract;
    using Dravevio.NextGenAP.Controls.BlockElements;
    using Dravevio.NextGenAP.Controls.Enums;
    using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
    using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.BooleanIoElements;
    using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.DoubleIoElements;
    using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
    using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.NumericDiagramOutputs;
    using Dravevio.NextGenAP.Controls.SequenceElements;

    #endregion

    /// <summary>
    ///     Reads a block definition file (<see cref="BlockLibrary" />) and creates the palette elements from it.
    /// </summary>
    public class BlockDefinitionFileBlockFactory
    {
        private byte[] source;

        private uint deviceProfile = uint.MaxValue;

        #region Properties

        /// <summary>
        ///     Gets the parsed block library.
        /// </summary>
        public BlockLibrary Info { get; private set; }

        /// <summary>
        ///     Gets or sets the control group the blocks are opened for.
        /// </summary>
        public uint OpenControlGroupId { get; set; }

        /// <summary>
        ///     Gets or sets the AP engine version of the drive.
        /// </summary>
        public uint ApEngineVersion { get; set; }

        /// <summary>
        ///     Gets the number of lines of the block definition source.
        /// </summary>
        public uint ProgramSourceLineCounter { get; private set; }

        /// <summary>
        ///     Gets a value indicating whether the blocks came from data (drive, program file) rather than from a file.
        /// </summary>
        public bool UseDataDictionaryWithoutFile { get; private set; }

        /// <summary>
        ///     Gets the block library version (byte 0 major, byte 1 minor).
        /// </summary>
        public uint BlockLibraryVersion => this.Info.Version;

        /// <summary>
        ///     Gets a value indicating whether the drive runs sequence states.
        /// </summary>
        public bool SequenceProgrammingSupported => this.Info.SequenceProgrammingSupported;

        /// <summary>
        ///     Gets the program memory of the drive in bytes.
        /// </summary>
        public uint AvailableDriveMemorySize => this.Info.AvailableDriveMemorySize;

        /// <summary>
        ///     Gets the largest number of blocks in a program.
        /// </summary>
        public uint BlockLimit => this.Info.BlockLimit;

        #endregion

        #region Reading

        /// <summary>
        ///     Sets the option bits of the drive: blocks that need other options are not offered.
        /// </summary>
        public void SetDeviceProfile(uint options)
        {
            this.deviceProfile = options;
        }

        /// <summary>
        ///     Reads a block definition file, or the blocks entry of a program file (.zip/.iomz); returns the block bytes.
        /// </summary>
        public byte[] ReadSourceCodeFromFile(string path)
        {
            this.Load(BlockLibrary.ReadSource(path), false);
            return this.source;
        }

        /// <summary>
        ///     Reads the blocks stored in a program file; returns them.
        /// </summary>
        public byte[] ReadProgramSourceCode(byte[] data)
        {
            this.Load(data, true);
            return this.source;
        }

        /// <summary>
        ///     Reads the blocks stored in a program file.
        /// </summary>
        public void InitializeFromPgzFile(byte[] data)
        {
            this.Load(data, true);
        }

        /// <summary>
        ///     Reads the blocks read from the drive; returns them to keep with saved programs.
        /// </summary>
        public byte[] GenerateProgramBackup(byte[] data)
        {
            return this.ReadProgramSourceCode(data);
        }

        /// <summary>
        ///     Reads a block definition file.
        /// </summary>
        public BlockLibrary ParseBlockFile(string path)
        {
            this.ReadSourceCodeFromFile(path);
            return this.Info;
        }

        /// <summary>
        ///     Reads block definitions from data.
        /// </summary>
        public BlockLibrary ParseBlockFile(byte[] data)
        {
            this.Load(data, true);
            return this.Info;
        }

        /// <summary>
        ///     Reads block definitions from data for their version (<see cref="BlockLibraryVersion" />).
        /// </summary>
        public void ParseBlockFileVersion(byte[] data)
        {
            this.Load(data, true);
        }

        /// <summary>
        ///     Calculates the checksum (CRC-32) of the block definitions.
        /// </summary>
        public uint CalculateChecksum()
        {
            return BinaryHelper.Crc32(this.Info.Version, this.source);
        }

        private void Load(byte[] data, bool withoutFile)
        {
            this.Info = BlockLibrary.Parse(data);
            this.source = data;
            this.UseDataDictionaryWithoutFile = withoutFile;
            this.ProgramSourceLineCounter = (uint)data.Count(b => b == '\n') + 1;
        }

        #endregion

        #region Elements

        /// <summary>
        ///     Creates the palette blocks the device profile allows on the dispatcher's thread.
        /// </summary>
        public IEnumerable<BlockElement> GetBlocks(Dispatcher dispatcher)
        {
            var definitions = this.Info.Blocks.Where(definition => (definition.Options & this.deviceProfile) == definition.Options);
            return dispatcher.Invoke(() => definitions.Select(definition =>
            {
                var block = Describe(new BlockElement(), definition);
                definition.Inputs.ForEach(pin => block.AddInputPin(CreateInput(pin)));
                block.OutputPlaceholder = CreateInput(definition.Output);
                return block;
            }).ToList());
        }

        /// <summary>
        ///     Creates the palette system inputs on the dispatcher's thread.
        /// </summary>
        public IEnumerable<BaseBlockIoElement> GetInputs(Dispatcher dispatcher)
        {
            return dispatcher.Invoke(() => this.Info.Inputs.Select(CreateInput).ToList());
        }

        /// <summary>
        ///     Creates the palette system outputs on the dispatcher's thread.
        /// </summary>
        public IEnumerable<BaseDiagramOutputElement> GetOutputs(Dispatcher dispatcher)
        {
            return dispatcher.Invoke(() => this.Info.Outputs.Select(definition => Describe(
                definition.Type == PinType.Boolean
                    ? definition.Kind == IoKind.Parameter ? new ParameterBooleanDiagramOutput() : new BooleanDiagramOutput()
                    : definition.Kind == IoKind.Parameter ? new ParameterNumericDiagramOutput() : (BaseDiagramOutputElement)new NumericDiagramOutput(),
                definition)).ToList());
        }

        /// <summary>
        ///     Creates the palette states on the dispatcher's thread.
        /// </summary>
        public IEnumerable<SequenceStateElement> GetStates(Dispatcher dispatcher)
        {
            return dispatcher.Invoke(() => this.Info.States.Select(definition => Describe(new SequenceStateElement(definition.Name), definition)).ToList());
        }

        /// <summary>
        ///     Creates the state transition outputs of the palette states on the dispatcher's thread.
        /// </summary>
        public IEnumerable<BaseDiagramOutputElement> GetStateTransitions(Dispatcher dispatcher)
        {
            var states = this.GetStates(dispatcher);
            return dispatcher.Invoke(() => states.Select(state => (BaseDiagramOutputElement)state.StateTransitionDiagramOutput).ToList());
        }

        private static BaseBlockIoElement CreateInput(IoDefinition definition)
        {
            var boolean = definition.Type == PinType.Boolean;
            switch (definition.Kind)
            {
                case IoKind.Constant:
                    return Describe(boolean ? new ConstantBooleanIoElement() : (BaseBlockIoElement)new ConstantNumericIoElement(), definition);
                case IoKind.Parameter:
                    return Describe(boolean ? new ParameterBooleanIoElement() : (BaseBlockIoElement)new ParameterNumericIoElement(), definition);
                default:
                    return Describe(boolean ? new BooleanIoElement() : (BaseBlockIoElement)new NumericIoElement(), definition);
            }
        }

        // No 'where T : BaseElement': a constraint on a WPF type would load WPF with the factory (tests read files without it).
        private static T Describe<T>(T item, IoDefinition definition)
        {
            var element = (BaseElement)(object)item;
            element.DisplayName = definition.Name;
            element.GroupName = definition.Group;
            element.GroupOrder = definition.GroupOrder;
            element.OrderInGroup = definition.OrderInGroup;
            if (element is BaseIoElement io)
            {
                io.Visibility = definition.Visible ? IoElementVisibility.Visible : IoElementVisibility.Hidden;
            }

            return item;
        }

        #endregion
    }
}
