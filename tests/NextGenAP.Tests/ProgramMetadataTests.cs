/*
 * Builds program metadata, writes it with ToXmlString, loads it back with Load and compares, then
 * loads XML written without PGZVersionInformation.
 */
using System;

using Dravevio.NextGenAP.App.Models;

using Xunit;

namespace NextGenAP.Tests
{
    /// <summary>
    /// The metadata saved with a program: XML round trip and the version information import reads.
    /// </summary>
    public class ProgramMetadataTests
    {
        /// <summary>
        /// Built anew on each call, so two samples are separate instances; the drive name holds a
        /// non-ASCII character, which the round trip has to keep.
        /// </summary>
        private static ProgramMetadata Sample()
        {
            var metadata = new ProgramMetadata { Version = "2.6", APEngineVersion = "1.0", SerialNumber = "S123", DriveName = "Pumpe Süd", IsDemoMode = true };
            metadata.DriveProperties.ProductFamily = "ACS";
            metadata.PGZVersionInformation.VersionDeprecationDate = "2030-01-01";
            metadata.PGZVersionInformation.AssemblyBuildDate = new DateTime(2024, 5, 6);
            return metadata;
        }

        [Fact]
        public void LoadReadsBackWhatToXmlStringWrote()
        {
            var loaded = ProgramMetadata.Load(Sample().ToXmlString());

            // Any property that Load drops or that is written differently after loading changes
            // the XML and fails here.
            Assert.Equal(Sample().ToXmlString(), loaded.ToXmlString());
            Assert.Equal(("Pumpe Süd", true, "ACS"), (loaded.DriveName, loaded.IsDemoMode, loaded.DriveProperties.ProductFamily));
            Assert.Equal(("2030-01-01", new DateTime(2024, 5, 6)), (loaded.PGZVersionInformation.VersionDeprecationDate, loaded.PGZVersionInformation.AssemblyBuildDate));
        }

        [Fact]
        public void MetadataWithoutVersionInformationLoadsWithAnEmptyOne()
        {
            // Import reads PGZVersionInformation of every loaded file, also of files saved before it existed.
            var loaded = ProgramMetadata.Load("<?xml version=\"1.0\"?><ProgramMetadata><DriveName>Pump 1</DriveName></ProgramMetadata>");

            Assert.Equal("Pump 1", loaded.DriveName);
            Assert.Null(loaded.PGZVersionInformation.VersionDeprecationDate);
            // A missing string and a missing date read as their defaults, and
            // PGZVersionInformation itself is not null, since these lines dereference it.
            Assert.Equal(default, loaded.PGZVersionInformation.AssemblyBuildDate);
        }
    }
}
