/*
 * Makes the block elements of the base state's diagram and of each sequence state's diagram
 * adjustable again when the active host changes, then, if sequence programming is supported,
 * detaches each state's transition output from its parent state.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Dravevio.NextGenAP.App.Converters;
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.IOElements;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider.ProgramEntities.ProgramSection;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Core.Factories;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.BaseClass;
using Core.Lib.Interface;
using Microsoft.Practices.Prism.Commands;
using Ionic.Zip;
using Dravevio.NextGenAP.Core.Converters;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        private void OnActiveHostChanged()
        {
            // The base state or its diagram host may be absent; the base pass is then skipped and
            // only the sequence states are handled.
            if (BaseState != null && BaseState.DiagramHost != null)
            {
                var BaseStateBlockElements = BaseState.DiagramHost.GetBlockElements();

                SetElementsAdjustability(true, BaseStateBlockElements);
            }

            // ToList builds the list once so the loop below and the later ForEach walk the same
            // set of states.
            var StateElements = SequenceHost.GetSequenceStates().ToList();

            foreach (var StateElement in StateElements)
            {
                // States without a diagram host have no block elements to adjust and are skipped.
                if (StateElement.DiagramHost == null)
                {
                    continue;
                }

                var ChildBlockElements = StateElement.DiagramHost.GetBlockElements();

                SetElementsAdjustability(true, ChildBlockElements);
            }

            if (SequenceProgrammingSupported)
            {
                // This covers the whole list, including states skipped above for lacking a diagram
                // host.
                StateElements.ForEach(s => s.StateTransitionDiagramOutput.ParentState = null);
            }
        }
    }
}
