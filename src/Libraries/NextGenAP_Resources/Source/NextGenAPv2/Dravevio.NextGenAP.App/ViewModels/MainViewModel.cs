using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Dravevio.NextGenAP.App.Application.Io;
using Dravevio.NextGenAP.App.Constants;
using Dravevio.NextGenAP.App.Converters;
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.AppCommon.Messages;
using Dravevio.NextGenAP.AutoUpdateUtils.Messages;
using Dravevio.NextGenAP.Resources;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.BlockElements.Base;
using Dravevio.NextGenAP.Controls.BlockElements.BooleanBlockElements.Basic;
using Dravevio.NextGenAP.Controls.BlockElements.StringBlockElements;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.Interfaces;
using Dravevio.NextGenAP.Controls.IOElements;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider.ProgramEntities.ProgramSection;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.PartialSequenceElements;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Controls.StatementHelpers;
using Dravevio.NextGenAP.Controls.StatementHelpers.Validation;
using Dravevio.NextGenAP.Controls.UndoRedo.MultiSelectCommands;
using Dravevio.NextGenAP.Core.BaseClasses;
using Dravevio.NextGenAP.Core.Factories;
using Dravevio.NextGenAP.Core.Helpers;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.NextGenAP.SequenceDiagram.Pages;
using Dravevio.NextGenAP.Core.Models.EventArgs;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.BaseClass;
using Core.Lib.Factories;
using Core.Lib.Interface;
using Core.Lib.Message;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;
using Ionic.Zip;
using Dravevio.NextGenAP.Core.Converters;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        private void OnActiveHostChanged()
        {
            if (BaseState != null && BaseState.DiagramHost != null)
            {
                var BaseStateBlockElements = BaseState.DiagramHost.GetBlockElements();

                OnBlockElementsChangedHandler(true, BaseStateBlockElements);
            }

            var StateElements = SequenceHost.GetSequenceStates().ToList();

            foreach (var StateElement in StateElements)
            {
                if (StateElement.DiagramHost == null)
                {
                    continue;
                }

                var ChildBlockElements = StateElement.DiagramHost.GetBlockElements();

                OnBlockElementsChangedHandler(true, ChildBlockElements);
            }

            if (SequenceProgrammingSupported)
            {
                StateElements.ForEach(s => s.StateTransitionDiagramOutput.ParentState = null);
            }
        }
    }
}
