using System;
using System.IO;
using System.Linq;
using System.Text;

using Dravevio.NextGenAP.App;
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.Controls.Io.ElementFactories;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
using Dravevio.NextGenAP.Core.Models.FileHandling.Zip;

using Ionic.Zip;

using Xunit;

namespace NextGenAP.Tests
{
    /// <summary>
    /// The program file: the binary the generator writes and the parser reads, and the zip that save and open agree on.
    /// </summary>
    public class ProgramFileTests
    {
        [Theory]
        [InlineData(0x0001u)]
        [InlineData(0x0102u)]
        public void ParserReadsBackWhatGeneratorWrote(uint version)
        {
            var parser = new ProgramBinaryParser();
            parser.InitializeProgramBinary(new MemoryStream(TestFiles.ProgramBinary(version)));

            Assert.Equal(1u, parser.HeaderSection.FileVersion);
            Assert.Equal(version, parser.HeaderSection.ProgramVersion);
            Assert.Equal(0xC0FFEEu, parser.HeaderSection.SourceId);
            var block = Assert.Single(parser.ProgramSection.BlockContainers);
            Assert.Equal(("AND", 1u, 10d, 20d), (block.Template, block.BlockId, block.X, block.Y));
            Assert.Equal(new[] { "DI1", "Constant" }, block.Inputs.Select(i => i.Name));
            Assert.Equal(2.5, parser.ConstantSection.Constants[block.Inputs[1].Constant]);
            Assert.Equal(-1, block.Inputs[0].Constant);
            Assert.Equal((2u, 1), (block.Links[0].TargetBlockId, block.Links[0].TargetPin));
            Assert.Equal("20.01", parser.ParameterSection.Parameters[block.Links[1].Parameter]);
            Assert.Equal(new[] { "Idle:1", "Run:2" }, parser.ProgramSection.SequenceStateContainers.Select(s => s.Name + ":" + s.SequenceStateIndex));
            Assert.Equal(2, parser.ProgramSection.SequenceStateContainers[0].BlockContainers[0].Links[0].TargetState);

            // The rule of LoadProgram: major > 1 checks CalculateChecksum(version), else CalculateChecksum().
            var checksum = version.GetMajorVersion() > 1 ? parser.CalculateChecksum(version) : parser.CalculateChecksum();
            Assert.Equal(parser.Checksum, checksum);
        }

        [Theory]
        [InlineData("damaged", 0x0001u)]
        [InlineData("damaged", 0x0102u)]
        [InlineData("foreign", 0x0001u)]
        [InlineData("truncated", 0x0001u)]
        [InlineData("header only", 0x0001u)]
        public void DamagedForeignOrTruncatedBinaryIsRefused(string fault, uint version)
        {
            var data = TestFiles.ProgramBinary(version);
            switch (fault)
            {
                case "damaged":
                    // 2.5 -> 3.5: the XML stays valid, only the checksum tells.
                    var at = Encoding.ASCII.GetString(data).IndexOf(">2.5<", StringComparison.Ordinal) + 1;
                    data[at]++;
                    break;
                case "foreign":
                    data = File.ReadAllBytes(TestFiles.BlockLibraryPath);
                    break;
                case "truncated":
                    data = data.Take(data.Length - 8).ToArray();
                    break;
                default:
                    data = data.Take(10).ToArray();
                    break;
            }

            Assert.Throws<InvalidDataException>(() => new ProgramBinaryParser().InitializeFromPgzFile(new MemoryStream(data)));
        }

        [Theory]
        [InlineData(0x00000001u, true)]
        [InlineData(0x00050001u, true)]
        [InlineData(0x00000101u, false)]
        [InlineData(0x00000002u, false)]
        public void OpenRefusesUnsupportedEngineVersion(uint version, bool supported)
        {
            var parser = new ProgramBinaryParser();
            parser.InitializeFromPgzFile(new MemoryStream(TestFiles.ProgramBinary(version)));

            Assert.Equal(supported, BinaryHelper.IsVersionSupported(Constants.SupportedApEngineVersions, parser.NeededApEngineVersion));
        }

        [Fact]
        public void VersionHoldsMajorInByte0AndMinorInByte1()
        {
            Assert.Equal(2, 0x12340302u.GetMajorVersion());
            Assert.Equal(3, BinaryHelper.GetMinor(0x12340302u));
        }

        [Fact]
        public void SavedProgramFileImportsWithItsBlocksProgramAndMetadata()
        {
            var blocks = File.ReadAllBytes(TestFiles.BlockLibraryPath);
            var metadata = new ProgramMetadata { DriveName = "Drive 1", APEngineVersion = "1.0" };
            metadata.PGZVersionInformation.VersionDeprecationDate = "2030-01-01";
            var path = TestFiles.SaveProgramFile(blocks, TestFiles.ProgramBinary(1), metadata.ToXmlString());

            // As ImportBlockDefinitionAndProgramFile picks the entries.
            using (var zip = ZipFile.Read(path))
            {
                Assert.All(zip.Entries, e => Assert.Equal(Constants.ProgramDirName, e.GetZipEntryDirectory()));
                var blocksEntry = zip.Entries.FirstOrDefault(e => e.FileName.StartsWith($"{Constants.ProgramDirName}/"));
                var programEntry = zip.Entries.FirstOrDefault(e => e.FileName.StartsWith($"{Constants.ProgramDirName}/") && e.FileName.EndsWith(Constants.ProgramFileExtension));
                var metadataEntry = zip.Entries.FirstOrDefault(e => e.FileName.StartsWith($"{Constants.ProgramDirName}/") && e.FileName.EndsWith(Constants.ProgramMetadataFileExtension));

                var loaded = ProgramMetadata.Load(new StreamReader(new MemoryStream(TestFiles.Extract(metadataEntry))).ReadToEnd());
                Assert.Equal(metadata, loaded);
                Assert.Equal("2030-01-01", loaded.PGZVersionInformation.VersionDeprecationDate);

                var parser = new ProgramBinaryParser();
                parser.InitializeFromPgzFile(new MemoryStream(TestFiles.Extract(programEntry)));
                Assert.True(BinaryHelper.IsVersionSupported(Constants.SupportedApEngineVersions, parser.NeededApEngineVersion));
                Assert.Equal("AND", parser.ProgramSection.BlockContainers[0].Template);

                var factory = new BlockDefinitionFileBlockFactory();
                factory.InitializeFromPgzFile(TestFiles.Extract(blocksEntry));
                Assert.Equal(64u, factory.BlockLimit);
                Assert.True(factory.UseDataDictionaryWithoutFile);
            }
        }

        [Theory]
        [InlineData("Programs/Old/Program.nrg", "Programs/Old")]
        [InlineData("Program.nrg", "")]
        public void ZipEntryDirectoryIsTheNameBeforeTheLastSlash(string name, string directory)
        {
            Assert.Equal(directory, new ZipFile().AddEntry(name, new byte[1]).GetZipEntryDirectory());
        }
    }
}
