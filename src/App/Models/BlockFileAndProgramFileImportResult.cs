/*
 * Extends a block-file import result with program-file details: the parser that was used, metadata
 * and drive-support flags, version values and a source line count.
 */
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
using Dravevio.NextGenAP.Controls.SequenceElements;
using System.Collections.Generic;

namespace Dravevio.NextGenAP.App.Models
{
	public class BlockFileAndProgramFileImportResult : BlockFileImportResult
	{
		#region Properties

		/// <summary>
		/// Defaults to true, as IsDriveTypeSupported does, so both report success unless the
		/// importer clears them.
		/// </summary>
		public bool MetadataMatched { get; set; } = true;
		public ProgramBinaryParser ProgramFileParser { get; set; }
		public uint BlockFileVersion { get; set; }
		public bool IsDriveTypeSupported { get; set; } = true;
		/// <summary>
		/// Read through the parser, and 0 whenever ProgramFileParser is null.
		/// </summary>
		public uint NeededApEngineVersion => ProgramFileParser?.NeededApEngineVersion ?? 0;
		public uint ProgramSourceLineCounter { get; set; }
		public bool UseDataDictionaryWithoutFile { get; set; }
		public bool IsVersionDeprecated { get; set; }

		#endregion
	}
}
