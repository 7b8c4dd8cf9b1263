namespace Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider.ProgramEntities.ProgramSection
{
    #region

    using System.Collections.Generic;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    ///     The program section: the base state's blocks and the sequence states.
    /// </summary>
    public class ProgramSection
    {
        /// <summary>
        ///     Gets or sets the blocks of the base state.
        /// </summary>
        public List<BlockContainer> BlockContainers { get; set; } = new List<BlockContainer>();

        /// <summary>
        ///     Gets or sets the sequence states in their order.
        /// </summary>
        public List<SequenceStateContainer> SequenceStateContainers { get; set; } = new List<SequenceStateContainer>();
    }

    /// <summary>
    ///     A sequence state with its diagram.
    /// </summary>
    public class SequenceStateContainer
    {
        /// <summary>
        ///     Gets or sets the state name (the palette state it was made from).
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the drive's index of the state.
        /// </summary>
        [XmlAttribute]
        public ushort SequenceStateIndex { get; set; }

        /// <summary>
        ///     Gets or sets the blocks of the state's diagram.
        /// </summary>
        public List<BlockContainer> BlockContainers { get; set; } = new List<BlockContainer>();
    }

    /// <summary>
    ///     A block placed in a diagram.
    /// </summary>
    public class BlockContainer
    {
        /// <summary>
        ///     Gets or sets the drive block id.
        /// </summary>
        [XmlAttribute]
        public uint BlockId { get; set; }

        /// <summary>
        ///     Gets or sets the name of the palette block it was made from.
        /// </summary>
        [XmlAttribute]
        public string Template { get; set; }

        /// <summary>
        ///     Gets or sets the horizontal position.
        /// </summary>
        [XmlAttribute]
        public double X { get; set; }

        /// <summary>
        ///     Gets or sets the vertical position.
        /// </summary>
        [XmlAttribute]
        public double Y { get; set; }

        /// <summary>
        ///     Gets or sets what sits in the input placeholders.
        /// </summary>
        [XmlElement("Input")]
        public List<InputContainer> Inputs { get; set; } = new List<InputContainer>();

        /// <summary>
        ///     Gets or sets where the block output leads.
        /// </summary>
        [XmlElement("Link")]
        public List<LinkContainer> Links { get; set; } = new List<LinkContainer>();
    }

    /// <summary>
    ///     The content of an input placeholder: a system input by name or a constant.
    /// </summary>
    public class InputContainer
    {
        /// <summary>
        ///     Gets or sets the placeholder index.
        /// </summary>
        [XmlAttribute]
        public int Pin { get; set; }

        /// <summary>
        ///     Gets or sets the name of the palette input it was made from.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the index of its value in the constant section, or -1.
        /// </summary>
        [XmlAttribute]
        public int Constant { get; set; } = -1;

        /// <summary>
        ///     Gets or sets the index of its drive parameter in the parameter section, or -1.
        /// </summary>
        [XmlAttribute]
        public int Parameter { get; set; } = -1;
    }

    /// <summary>
    ///     A link of a block output to another block's input or to a diagram output (with the output's data).
    /// </summary>
    public class LinkContainer
    {
        /// <summary>
        ///     Gets or sets the target block id (for a link to a block).
        /// </summary>
        [XmlAttribute]
        public uint TargetBlockId { get; set; }

        /// <summary>
        ///     Gets or sets the target placeholder index (for a link to a block).
        /// </summary>
        [XmlAttribute]
        public int TargetPin { get; set; }

        /// <summary>
        ///     Gets or sets the name of the palette output, or null.
        /// </summary>
        [XmlAttribute]
        public string Output { get; set; }

        /// <summary>
        ///     Gets or sets the index of the state a state transition output switches to, or 0.
        /// </summary>
        [XmlAttribute]
        public ushort TargetState { get; set; }

        /// <summary>
        ///     Gets or sets the index of the output's drive parameter in the parameter section, or -1.
        /// </summary>
        [XmlAttribute]
        public int Parameter { get; set; } = -1;

        /// <summary>
        ///     Gets or sets the horizontal position of the output.
        /// </summary>
        [XmlAttribute]
        public double X { get; set; }

        /// <summary>
        ///     Gets or sets the vertical position of the output.
        /// </summary>
        [XmlAttribute]
        public double Y { get; set; }
    }

    /// <summary>
    ///     The constant section: the values of the constants in the placeholders (1/0 for booleans).
    /// </summary>
    public class ConstantSection
    {
        /// <summary>
        ///     Gets or sets the values; placeholders refer to them by index.
        /// </summary>
        [XmlElement("Constant")]
        public List<double> Constants { get; set; } = new List<double>();
    }

    /// <summary>
    ///     The parameter section: the drive parameters the program's parameter elements are bound to.
    /// </summary>
    public class ParameterSection
    {
        /// <summary>
        ///     Gets or sets the parameter names; parameter elements refer to them by index.
        /// </summary>
        [XmlElement("Parameter")]
        public List<string> Parameters { get; set; } = new List<string>();
    }
}
