/*
 * Writes a small program with ProgramBinaryGenerator, through TestFiles, and reads it back with
 * ProgramBinaryParser, checking header, blocks, links, constants, parameters and states. One
 * changed constant shows parsing still succeeds while the checksum no longer matches, and a block
 * library is refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;

using Xunit;

namespace NextGenAP.Tests
{
    /// <summary>
    /// The program binary: what the generator writes the parser reads back; damaged and foreign binaries.
    /// </summary>
    public class ProgramFileTests
    {
        /// <summary>
        /// The parser takes a stream, so the bytes are wrapped in a MemoryStream and nothing is
        /// written to disk.
        /// </summary>
        private static ProgramBinaryParser Read(byte[] data)
        {
            var parser = new ProgramBinaryParser();
            parser.InitializeFromPgzFile(new MemoryStream(data));
            return parser;
        }

        [Fact]
        public void ParserReadsBackWhatGeneratorWrote()
        {
            var parser = Read(TestFiles.ProgramBinary(0x0102));

            // File version and source id are the generator's first two arguments; the needed
            // engine version is the program version passed to it.
            Assert.Equal((1u, 0x0102u, 0xC0FFEEu), (parser.HeaderSection.FileVersion, parser.NeededApEngineVersion, parser.HeaderSection.SourceId));
            var block = Assert.Single(parser.ProgramSection.BlockContainers);
            Assert.Equal(("AND", 1u, 10d, 20d), (block.Template, block.BlockId, block.X, block.Y));
            Assert.Equal(new[] { "DI1", "Constant" }, block.Inputs.Select(i => i.Name));
            // Inputs point into ConstantSection by index, here 0 for 2.5; an input without a
            // constant reads -1.
            Assert.Equal(2.5, parser.ConstantSection.Constants[block.Inputs[1].Constant]);
            Assert.Equal(-1, block.Inputs[0].Constant);
            Assert.Equal((2u, 1), (block.Links[0].TargetBlockId, block.Links[0].TargetPin));
            // A link to a parameter output holds an index into ParameterSection.
            Assert.Equal("20.01", parser.ParameterSection.Parameters[block.Links[1].Parameter]);
            Assert.Equal(new[] { "Idle:1", "Run:2" }, parser.ProgramSection.SequenceStateContainers.Select(s => s.Name + ":" + s.SequenceStateIndex));
            Assert.Equal(2, parser.ProgramSection.SequenceStateContainers[0].BlockContainers[0].Links[0].TargetState);
        }

        [Theory]
        [InlineData(0x0001u, false)]
        [InlineData(0x0102u, true)]
        public void DamagedBinaryIsReadButItsChecksumNoLongerMatches(uint version, bool crc)
        {
            // Version 0x0001 is checked with the checksum overload taking no argument, 0x0102 with
            // the one taking the version.
            uint Calculate(ProgramBinaryParser parser) => crc ? parser.CalculateChecksum(version) : parser.CalculateChecksum();
            // Encoding.ASCII gives one char per byte, so an index found in the decoded text is
            // also the byte index in data.
            var data = TestFiles.ProgramBinary(version);
            var intact = Read(data);

            // 2.5 -> 3.5: the XML stays valid, only the checksum tells (LoadProgram compares it).
            data[Encoding.ASCII.GetString(data).IndexOf(">2.5<", StringComparison.Ordinal) + 1]++;
            var damaged = Read(data);

            Assert.Equal(intact.Checksum, Calculate(intact));
            Assert.Equal(3.5, damaged.ConstantSection.Constants[0]);
            // Only content changed, so recomputing over it no longer gives the checksum stored in
            // the damaged binary.
            Assert.NotEqual(damaged.Checksum, Calculate(damaged));
        }

        [Fact]
        public void ForeignFileIsRefused()
        {
            Assert.Throws<InvalidDataException>(() => Read(File.ReadAllBytes(TestFiles.BlockLibraryPath)));
        }
    }
}
