namespace Dravevio.NextGenAP.Controls.Io.ElementFactories
{
    #region

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    using Ionic.Zip;

    #endregion

    /// <summary>
    ///     The kind of value a pin or io element carries.
    /// </summary>
    public enum PinType
    {
        /// <summary>A boolean value.</summary>
        Boolean,

        /// <summary>A numeric value.</summary>
        Numeric
    }

    /// <summary>
    ///     The kind of a system input or output.
    /// </summary>
    public enum IoKind
    {
        /// <summary>A plain system input or output.</summary>
        Plain,

        /// <summary>A constant the user sets (inputs only).</summary>
        Constant,

        /// <summary>An element the user binds to a drive parameter.</summary>
        Parameter
    }

    /// <summary>
    ///     A block definition file: the drive's block library with its limits, blocks, system inputs and outputs and states.
    /// </summary>
    [XmlRoot("BlockLibrary")]
    public class BlockLibrary
    {
        /// <summary>
        ///     Gets or sets the library version as "major.minor".
        /// </summary>
        [XmlAttribute("Version")]
        public string VersionText { get; set; } = "1.0";

        /// <summary>
        ///     Gets the library version (byte 0 major, byte 1 minor).
        /// </summary>
        [XmlIgnore]
        public uint Version
        {
            get
            {
                var parts = this.VersionText.Split('.');
                return byte.Parse(parts[0]) | (parts.Length > 1 ? (uint)byte.Parse(parts[1]) << 8 : 0);
            }
        }

        /// <summary>
        ///     Gets or sets the program memory of the drive in bytes.
        /// </summary>
        [XmlAttribute]
        public uint AvailableDriveMemorySize { get; set; }

        /// <summary>
        ///     Gets or sets the largest number of blocks in a program.
        /// </summary>
        [XmlAttribute]
        public uint BlockLimit { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the drive runs sequence states.
        /// </summary>
        [XmlAttribute]
        public bool SequenceProgrammingSupported { get; set; }

        /// <summary>
        ///     Gets or sets the blocks.
        /// </summary>
        [XmlArrayItem("Block")]
        public List<BlockDefinition> Blocks { get; set; } = new List<BlockDefinition>();

        /// <summary>
        ///     Gets or sets the system inputs.
        /// </summary>
        [XmlArrayItem("Input")]
        public List<IoDefinition> Inputs { get; set; } = new List<IoDefinition>();

        /// <summary>
        ///     Gets or sets the system outputs (diagram outputs).
        /// </summary>
        [XmlArrayItem("Output")]
        public List<IoDefinition> Outputs { get; set; } = new List<IoDefinition>();

        /// <summary>
        ///     Gets or sets the states; each also gives a state transition output.
        /// </summary>
        [XmlArrayItem("State")]
        public List<IoDefinition> States { get; set; } = new List<IoDefinition>();

        /// <summary>
        ///     Parses a block definition file.
        /// </summary>
        public static BlockLibrary Parse(byte[] data)
        {
            return (BlockLibrary)new XmlSerializer(typeof(BlockLibrary)).Deserialize(new MemoryStream(data));
        }

        /// <summary>
        ///     Reads the bytes of a block definition file; from a program file (.zip/.iomz) it takes the blocks entry
        ///     (the first entry under "Programs/").
        /// </summary>
        public static byte[] ReadSource(string path)
        {
            var data = File.ReadAllBytes(path);
            if (data.Length < 4 || BitConverter.ToUInt32(data, 0) != 0x04034B50)
            {
                return data;
            }

            using (var zip = ZipFile.Read(path))
            using (var stream = new MemoryStream())
            {
                var entry = zip.Entries.FirstOrDefault(e => e.FileName.StartsWith("Programs/") && !e.IsDirectory)
                            ?? throw new InvalidDataException("No block definition file in " + path);
                entry.Extract(stream);
                return stream.ToArray();
            }
        }
    }

    /// <summary>
    ///     A pin, a system input or output, or a state of the block library.
    /// </summary>
    public class IoDefinition
    {
        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the value type.
        /// </summary>
        [XmlAttribute]
        public PinType Type { get; set; }

        /// <summary>
        ///     Gets or sets the palette group.
        /// </summary>
        [XmlAttribute]
        public string Group { get; set; }

        /// <summary>
        ///     Gets or sets the order of the group.
        /// </summary>
        [XmlAttribute]
        public int GroupOrder { get; set; }

        /// <summary>
        ///     Gets or sets the order in the group.
        /// </summary>
        [XmlAttribute]
        public int OrderInGroup { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the element shows in the palette.
        /// </summary>
        [XmlAttribute]
        public bool Visible { get; set; } = true;

        /// <summary>
        ///     Gets or sets the kind of a system input or output.
        /// </summary>
        [XmlAttribute]
        public IoKind Kind { get; set; }
    }

    /// <summary>
    ///     A block of the library with its input pins and output pin.
    /// </summary>
    public class BlockDefinition : IoDefinition
    {
        /// <summary>
        ///     Gets or sets the input pins.
        /// </summary>
        [XmlElement("Input")]
        public List<IoDefinition> Inputs { get; set; } = new List<IoDefinition>();

        /// <summary>
        ///     Gets or sets the drive option bits the block needs (0 = none).
        /// </summary>
        [XmlAttribute]
        public uint Options { get; set; }

        /// <summary>
        ///     Gets or sets the output pin.
        /// </summary>
        public IoDefinition Output { get; set; }
    }
}
