/*
 * Reads the sample block library through BlockDefinitionFileBlockFactory, as a plain file or
 * packed in a zip, and checks the bytes it returns and the limits, versions, blocks and I/O it
 * parses from them. The zip is read only when its block file lies under Programs.
 */
using System;
using System.IO;
using System.Linq;

using Dravevio.NextGenAP.Controls.Io.ElementFactories;

using Ionic.Zip;

using Xunit;

namespace NextGenAP.Tests
{
    /// <summary>
    /// The block definition file: what the factory reads from the drive's block library, from a file or a program file.
    /// </summary>
    public class BlockFileTests
    {
        [Fact]
        public void FactoryReadsLimitsVersionsAndBlocksOfTheBlockLibrary()
        {
            var factory = new BlockDefinitionFileBlockFactory();
            var source = factory.ReadSourceCodeFromFile(TestFiles.BlockLibraryPath);

            // The source comes back byte for byte; the values checked below are the factory's
            // state after this call.
            Assert.Equal(File.ReadAllBytes(TestFiles.BlockLibraryPath), source);
            Assert.False(factory.UseDataDictionaryWithoutFile);
            Assert.Equal((65536u, 64u, 0x0201u), (factory.AvailableDriveMemorySize, factory.BlockLimit, factory.BlockLibraryVersion));
            Assert.True(factory.SequenceProgrammingSupported);

            var info = factory.Info;
            Assert.Equal(new[] { "AND", "NOT", "ADD", "GT" }, info.Blocks.Select(b => b.Name));
            // Index 3 relies on Blocks keeping the file's order, as the assertion above shows.
            var gt = info.Blocks[3];
            Assert.Equal(("Comparison", 3, PinType.Boolean), (gt.Group, gt.GroupOrder, gt.Type));
            Assert.Equal(new[] { PinType.Numeric, PinType.Numeric }, gt.Inputs.Select(i => i.Type));
            Assert.Equal("OUT", gt.Output.Name);
            Assert.Equal(new[] { IoKind.Plain, IoKind.Plain, IoKind.Plain, IoKind.Constant, IoKind.Constant, IoKind.Parameter, IoKind.Plain }, info.Inputs.Select(i => i.Kind));
            Assert.False(info.Inputs.Single(i => i.Name == "Diagnostics").Visible);
            Assert.Equal(new[] { "DO1", "Speed reference", "Parameter" }, info.Outputs.Select(o => o.Name));
            Assert.Equal(new[] { "Idle", "Run" }, info.States.Select(s => s.Name));
        }

        [Theory]
        [InlineData("Programs", true)]
        [InlineData("Other", false)]
        public void ProgramFileGivesItsBlocksEntry(string directory, bool hasBlocks)
        {
            var blocks = File.ReadAllBytes(TestFiles.BlockLibraryPath);
            // A new GUID name gives each theory case its own file.
            var path = Path.Combine(AppContext.BaseDirectory, Guid.NewGuid() + ".zip");
            using (var zip = new ZipFile())
            {
                // Only the entry's directory differs between the cases; the content is the same
                // block library.
                zip.AddEntry(directory + "/Blocks.bdf", blocks);
                zip.Save(path);
            }

            var factory = new BlockDefinitionFileBlockFactory();

            if (hasBlocks)
            {
                Assert.Equal(blocks, factory.ReadSourceCodeFromFile(path));
                // The limit is read from the zip entry, so going through the archive gives the
                // same value as the plain file.
                Assert.Equal(64u, factory.BlockLimit);
            }
            else
            {
                // The same bytes under Other are not taken as the block file, so the whole file is
                // refused.
                Assert.Throws<InvalidDataException>(() => factory.ReadSourceCodeFromFile(path));
            }
        }
    }
}
