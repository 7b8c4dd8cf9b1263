namespace Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider
{
    #region

    using System;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Dravevio.NextGenAP.Controls.Hosts;
    using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider.ProgramEntities.ProgramSection;

    #endregion

    /// <summary>
    ///     Writes the program of a sequence host as a program binary (the format <see cref="ProgramBinaryParser" /> reads).
    /// </summary>
    public class ProgramBinaryGenerator
    {
        private readonly uint fileVersion;
        private readonly uint sourceId;
        private readonly uint programVersion;

        /// <summary>
        ///     Initializes a new instance.
        /// </summary>
        /// <param name="fileVersion">The file format version.</param>
        /// <param name="sourceId">The id of the block source.</param>
        /// <param name="maxSize">The drive's program memory; the caller compares it with <see cref="Size" />.</param>
        /// <param name="programVersion">The program version (the AP engine version the program needs).</param>
        public ProgramBinaryGenerator(uint fileVersion, uint sourceId, uint maxSize, uint programVersion)
        {
            this.fileVersion = fileVersion;
            this.sourceId = sourceId;
            this.programVersion = programVersion;
        }

        /// <summary>
        ///     Gets the size in bytes of the last generated binary.
        /// </summary>
        public uint Size { get; private set; }

        /// <summary>
        ///     Generates the binary of the program in the host for the drive.
        /// </summary>
        public byte[] Generate(SequenceHost host)
        {
            var program = ProgramSectionBuilder.Build(host, out var constants, out var parameters);
            return this.Write(program, constants, parameters);
        }

        /// <summary>
        ///     Generates the binary of the program in the host for a program file (the same bytes as <see cref="Generate" />).
        /// </summary>
        public byte[] GenerateSequenceBinaryFormat(SequenceHost host)
        {
            return this.Generate(host);
        }

        /// <summary>
        ///     Writes the sections as a program binary.
        /// </summary>
        public byte[] Write(ProgramSection program, ConstantSection constants, ParameterSection parameters)
        {
            var payload = new MemoryStream();
            WriteSection(payload, 1, BinaryHelper.ToXml(constants));
            WriteSection(payload, 2, BinaryHelper.ToXml(parameters));
            WriteSection(payload, 3, BinaryHelper.ToXml(program));
            var body = payload.ToArray();

            var header = Encoding.ASCII.GetBytes("NGAP")
                .Concat(BitConverter.GetBytes(this.fileVersion))
                .Concat(BitConverter.GetBytes(this.programVersion))
                .Concat(BitConverter.GetBytes(this.sourceId))
                .Concat(BitConverter.GetBytes((uint)body.Length))
                .Concat(BitConverter.GetBytes(BinaryHelper.Checksum(this.programVersion, body)));
            var result = header.Concat(body).ToArray();
            this.Size = (uint)result.Length;
            return result;
        }

        private static void WriteSection(Stream stream, ushort id, byte[] data)
        {
            stream.Write(BitConverter.GetBytes(id), 0, 2);
            stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            stream.Write(data, 0, data.Length);
        }
    }
}
