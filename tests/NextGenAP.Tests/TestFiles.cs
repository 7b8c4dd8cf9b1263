using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider.ProgramEntities.ProgramSection;

namespace NextGenAP.Tests
{
    /// <summary>
    /// Test data: the drive's sample block library and a small program.
    /// </summary>
    internal static class TestFiles
    {
        /// <summary>The drive's block library sample (stubs/Drive/BlockLibrary.xml).</summary>
        public static readonly string BlockLibraryPath = Path.Combine(AppContext.BaseDirectory, "BlockLibrary.xml");

        /// <summary>
        /// The module initializer runs before any test, so the code page is registered before the
        /// first zip is read or written. Without the provider, .NET cannot supply IBM437.
        /// </summary>
        [ModuleInitializer]
        internal static void RegisterCodePages()
        {
            // DotNetZip encodes entry names with IBM437.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// A program of a base-state AND block (a system input, a constant and a link to another block and to a
        /// parameter output) and two states, the first with a block that switches to the second.
        /// </summary>
        public static byte[] ProgramBinary(uint programVersion)
        {
            var program = new ProgramSection
            {
                BlockContainers =
                {
                    new BlockContainer
                    {
                        // Constant = 0 indexes the constants below and reads back as 2.5. The link
                        // to block 2 reaches a block that lives in state "Idle".
                        BlockId = 1, Template = "AND", X = 10, Y = 20,
                        Inputs = { new InputContainer { Pin = 0, Name = "DI1" }, new InputContainer { Pin = 1, Name = "Constant", Constant = 0 } },
                        Links = { new LinkContainer { TargetBlockId = 2, TargetPin = 1 }, new LinkContainer { Output = "Parameter", Parameter = 0, X = 300, Y = 40 } }
                    }
                },
                SequenceStateContainers =
                {
                    new SequenceStateContainer
                    {
                        // State indexes start at 1 here, so TargetState 2 names "Run".
                        Name = "Idle", SequenceStateIndex = 1,
                        BlockContainers = { new BlockContainer { BlockId = 2, Template = "GT", Links = { new LinkContainer { Output = "Run", TargetState = 2 } } } }
                    },
                    new SequenceStateContainer { Name = "Run", SequenceStateIndex = 2 }
                }
            };
            var constants = new ConstantSection { Constants = { 2.5, 1 } };
            var parameters = new ParameterSection { Parameters = { "20.01" } };
            return new ProgramBinaryGenerator(1, 0xC0FFEE, 16384, programVersion).Write(program, constants, parameters);
        }
    }
}
