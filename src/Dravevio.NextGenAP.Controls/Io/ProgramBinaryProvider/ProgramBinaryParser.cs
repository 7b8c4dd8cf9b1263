namespace Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider
{
    #region

    using System;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider.ProgramEntities.ProgramSection;

    #endregion

    /// <summary>
    ///     The header of a program binary.
    /// </summary>
    public class HeaderSection
    {
        /// <summary>
        ///     Gets the file format version.
        /// </summary>
        public uint FileVersion { get; internal set; }

        /// <summary>
        ///     Gets the program version (= the AP engine version the program needs).
        /// </summary>
        public uint ProgramVersion { get; internal set; }

        /// <summary>
        ///     Gets the id of the block source the program was made with.
        /// </summary>
        public uint SourceId { get; internal set; }
    }

    /// <summary>
    ///     Reads a program binary: "NGAP", u32 file version, u32 program version, u32 source id,
    ///     u32 payload size, u32 checksum, then the sections ([u16 id][u32 length][XML]: 1 constants, 2 parameters, 3 program).
    /// </summary>
    public class ProgramBinaryParser
    {
        /// <summary>
        ///     The length of the header.
        /// </summary>
        internal const int HeaderLength = 24;

        private byte[] payload;

        /// <summary>
        ///     Gets the header.
        /// </summary>
        public HeaderSection HeaderSection { get; private set; }

        /// <summary>
        ///     Gets the checksum stored in the file.
        /// </summary>
        public uint Checksum { get; private set; }

        /// <summary>
        ///     Gets the AP engine version the program needs (byte 0 major, byte 1 minor).
        /// </summary>
        public uint NeededApEngineVersion => this.HeaderSection.ProgramVersion;

        /// <summary>
        ///     Gets the constant section.
        /// </summary>
        public ConstantSection ConstantSection { get; private set; }

        /// <summary>
        ///     Gets the parameter section.
        /// </summary>
        public ParameterSection ParameterSection { get; private set; }

        /// <summary>
        ///     Gets the program section.
        /// </summary>
        public ProgramSection ProgramSection { get; private set; }

        /// <summary>
        ///     Calculates the checksum of major version 1 (byte sum of the payload).
        /// </summary>
        public uint CalculateChecksum()
        {
            return BinaryHelper.Sum(this.payload);
        }

        /// <summary>
        ///     Calculates the checksum of major versions above 1 (CRC-32 of version and payload).
        /// </summary>
        public uint CalculateChecksum(uint version)
        {
            return BinaryHelper.Crc32(version, this.payload);
        }

        /// <summary>
        ///     Reads a program binary stored in a program file (.zip/.iomz).
        /// </summary>
        public void InitializeFromPgzFile(Stream stream)
        {
            this.InitializeProgramBinary(stream);
        }

        /// <summary>
        ///     Reads a program binary; throws <see cref="InvalidDataException" /> on a foreign or truncated file.
        ///     The checksum is read, not compared: the caller compares it with <see cref="CalculateChecksum()" />.
        /// </summary>
        public void InitializeProgramBinary(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            var bytes = data.ToArray();
            if (bytes.Length < HeaderLength || Encoding.ASCII.GetString(bytes, 0, 4) != "NGAP"
                || BitConverter.ToUInt32(bytes, 16) != bytes.Length - HeaderLength)
            {
                throw new InvalidDataException("Not a program binary.");
            }

            this.HeaderSection = new HeaderSection
            {
                FileVersion = BitConverter.ToUInt32(bytes, 4),
                ProgramVersion = BitConverter.ToUInt32(bytes, 8),
                SourceId = BitConverter.ToUInt32(bytes, 12)
            };
            this.Checksum = BitConverter.ToUInt32(bytes, 20);
            this.payload = bytes.Skip(HeaderLength).ToArray();

            for (int position = HeaderLength; position < bytes.Length;)
            {
                var id = BitConverter.ToUInt16(bytes, position);
                var length = BitConverter.ToInt32(bytes, position + 2);
                var section = new MemoryStream(bytes, position + 6, length);
                switch (id)
                {
                    case 1:
                        this.ConstantSection = BinaryHelper.FromXml<ConstantSection>(section);
                        break;
                    case 2:
                        this.ParameterSection = BinaryHelper.FromXml<ParameterSection>(section);
                        break;
                    case 3:
                        this.ProgramSection = BinaryHelper.FromXml<ProgramSection>(section);
                        break;
                }

                position += 6 + length;
            }

            if (this.ConstantSection == null || this.ParameterSection == null || this.ProgramSection == null)
            {
                throw new InvalidDataException("Program binary without its sections.");
            }
        }
    }
}
