/*
 * Holds everything one block-file import produced: blocks, system inputs and outputs, sequence
 * states and state transition outputs, plus whether the block library supports sequence
 * programming.
 */
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Io.ElementFactories;
using Dravevio.NextGenAP.Controls.SequenceElements;
using System.Collections.Generic;

namespace Dravevio.NextGenAP.App.Models
{
	public class BlockFileImportResult
	{
		#region Properties

		public IEnumerable<BlockElement> Blocks { get; set; }
		public IEnumerable<BaseBlockIoElement> SystemInputs { get; set; }
		public IEnumerable<BaseDiagramOutputElement> SystemOutputs { get; set; }
		public IEnumerable<SequenceStateElement> States { get; set; }
		public IEnumerable<BaseDiagramOutputElement> StateTransitionOutputs { get; set; }
		public bool SequenceProgrammingSupported { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Copies only the sequence-programming flag from the library; the element collections are
		/// filled through their own setters. A null library throws when its flag is read.
		/// </summary>
		public void SetInfoFromImportResult(BlockLibrary info)
		{
			SequenceProgrammingSupported = info.SequenceProgrammingSupported;
		}

		#endregion
	}
}
