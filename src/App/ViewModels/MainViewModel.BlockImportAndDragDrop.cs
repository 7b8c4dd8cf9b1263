/*
 * Imports a block definition file and packages its parsed content, manages the four drive commands
 * and their refresh, resolves drag-and-drop targets by hit testing, and saves and restores the
 * sequence host's maximized upper area. Importing hands the raw bytes to a
 * BlockDefinitionFileBlockFactory, keeps its backup content, checksum, memory size and block limit
 * in view-model fields, and copies blocks, system inputs and outputs, states and transitions into
 * a BlockFileImportResult. Drag-and-drop messages are dropped unless their channel and drive node
 * match this device; the rest are answered by publishing a follow-up message.
 * UnMaximizeSequenceOutputAreaFromHost records the prior state that
 * MaximizeSequenceOutputAreaFromHost later reads, so it has to run first.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dravevio.NextGenAP.App.Messages;
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.App.Views;
using Dravevio.NextGenAP.Controls;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.Io;
using Dravevio.NextGenAP.Controls.Io.ElementFactories;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Core;
using Dravevio.NextGenAP.Core.Interfaces;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Microsoft.Practices.Prism.Commands;
using Core.Lib.Interface;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        /// <summary>
        /// Compares only the first four characters of both strings, so "ABCD-1" against "ABCD9"
        /// gives true, while any null, empty or shorter-than-four input gives false.
        /// </summary>
        private bool CheckPrefixSignature(string src, string expectedPrefix)
        {
            if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(expectedPrefix))
            {
                return false;
            }

            if (src.Length >= 4 && expectedPrefix.Length >= 4)
            {
                var prefix = src.Substring(0, 4);
                var signature = expectedPrefix.Substring(0, 4);

                return prefix == signature;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the factory throws, after hiding progress, logging the exception and
        /// showing a localized error box; in that case the logging hint flag is left as it was.
        /// </summary>
        private BlockFileImportResult ImportBlocks(byte[] data)
        {
            BlockFileImportResult result;
            var bdFactory = new BlockDefinitionFileBlockFactory();
            // The device profile is set before parsing so the factory works against the current
            // drive options.
            bdFactory.SetDeviceProfile(this.DriveSettings.Options);

            try
            {
                this.blockFileContent = bdFactory.GenerateProgramBackup(data);
                // The checksum is taken only after the backup content has been generated, and is
                // kept as the source id of the imported blocks.
                this.blockSourceId = bdFactory.CalculateChecksum();
            }
            catch (Exception ex)
            {
                this.HideProgress();
                var title = LocalizationManager.Instance.GetString(this, "Error");
                Logger.Instance.Error(ex.ToString(), title);
                MessageBox.Show(LocalizationManager.Instance.GetString(this, "SC_OpenZip_PopupMessage_Error"), title, MessageBoxButton.OK, MessageBoxImage.Hand);

                return null;
            }

            result = ParseParsedProgram(bdFactory);

            // The logging hint is shown when progress finishes only if the import produced at
            // least one block; an empty import clears it.
            if (result != null && result.Blocks.Any())
            {
                this.DriveSettings.ShowLoggingHintOnProgressFinished = true;
            }
            else
            {
                this.DriveSettings.ShowLoggingHintOnProgressFinished = false;
            }

            return result;
        }

        /// <summary>
        /// Every collection is requested with the application dispatcher, and the factory's memory
        /// size and block limit are copied into view-model fields as a side effect before the
        /// result object is built.
        /// </summary>
        private BlockFileImportResult ParseParsedProgram(BlockDefinitionFileBlockFactory bdFactory)
        {
            var blocks = bdFactory.GetBlocks(Application.Current.Dispatcher);
            var inputs = bdFactory.GetInputs(Application.Current.Dispatcher);
            var outputs = bdFactory.GetOutputs(Application.Current.Dispatcher);
            var states = bdFactory.GetStates(Application.Current.Dispatcher);
            var transitionOutputs = bdFactory.GetStateTransitions(Application.Current.Dispatcher);
            this.availableDriveMemorySize = bdFactory.AvailableDriveMemorySize;
            this.blockLimit = bdFactory.BlockLimit;

            var bdFactoryParsedProgram = new BlockFileImportResult
            {
                Blocks = blocks,
                SystemInputs = inputs,
                SystemOutputs = outputs,
                States = states,
                StateTransitionOutputs = transitionOutputs
            };

            // Import metadata is copied from the factory's Info after the collections are
            // assigned.
            bdFactoryParsedProgram.SetInfoFromImportResult(bdFactory.Info);
            return bdFactoryParsedProgram;
        }

        /// <summary>
        /// Must run before RefreshUserInterface, which calls RaiseCanExecuteChanged on each of
        /// these commands.
        /// </summary>
        private void InitializeViewCommands()
        {
            this.StartEditingCommand = new DelegateCommand(this.editButtonTask, this.StartEditingCommand_CanExecute);
            this.DownloadToDriveCommand = new DelegateCommand(this.saveButtonTask, this.StartDownloadCommand_CanExecute);
            this.StartProgramCommand = new DelegateCommand(this.RequestRunningMode, this.StartProgramCommand_CanExecute);
            this.EraseProgramCommand = new DelegateCommand(this.EraseProgram, this.BtnEraseProgramCanExecute);
        }

        private bool CanWriteToDrive()
        {
            // Writing needs a connected drive and is refused in diagnostic mode even when
            // connected.
            return this.DriveSettings.IsConnected && this.WorkMode != ApWorkMode.Diagnostic;
        }

        private bool IsDriveWorkModeActive()
        {
            // False only in Simulation and NoDrive modes; every other work mode counts as working
            // with a drive.
            return this.WorkMode != ApWorkMode.Simulation && this.WorkMode != ApWorkMode.NoDrive;
        }

        private void RefreshUserInterface()
        {
            this.StartEditingCommand.RaiseCanExecuteChanged();
            this.DownloadToDriveCommand.RaiseCanExecuteChanged();
            this.StartProgramCommand.RaiseCanExecuteChanged();
            this.EraseProgramCommand.RaiseCanExecuteChanged();
            this.UndoCommand.RaiseCanExecuteChanged();
            this.RedoCommand.RaiseCanExecuteChanged();

            // The published flag is true for Offline, Online and EditMode and false for any other
            // mode, such as Diagnostic or Simulation.
            if (this.WorkMode == ApWorkMode.Offline || this.WorkMode == ApWorkMode.Online || this.WorkMode == ApWorkMode.EditMode)
            {
                this.Messager.Publish(new UpdateUserInterfaceMessage(this.DriveSettings.Channel, this.DriveSettings.DriveNode, true));
            }
            else
            {
                this.Messager.Publish(new UpdateUserInterfaceMessage(this.DriveSettings.Channel, this.DriveSettings.DriveNode, false));
            }
        }

        /// <summary>
        /// Returns the diagram output under the mouse only when it differs from the dropped
        /// element; the out view model can still be non-null while the method returns null, for
        /// example when an output is dropped onto itself.
        /// </summary>
        public BaseDiagramOutputElement GetDiagramOutput(ItemsControl outputItemsControl, BaseIoElement droppedOutput, Point mousePosition, out DiagramOutputElementViewModel targetViewModel)
        {
            BaseDiagramOutputElement targetDiagramOutput = null;

            if (outputItemsControl != null && droppedOutput != null)
            {
                targetViewModel = this.GetItemsControlViewModelByMousePosition(outputItemsControl, mousePosition) as DiagramOutputElementViewModel;
            }
            else
            {
                targetViewModel = null;
            }

            if (targetViewModel == null)
            {
                return null;
            }

            targetDiagramOutput = targetViewModel.Get() as BaseDiagramOutputElement;

            if (targetDiagramOutput == null)
            {
                return null;
            }

            if (targetDiagramOutput != droppedOutput)
            {
                return targetDiagramOutput;
            }

            return null;
        }

        /// <summary>
        /// The point is passed straight to HitTest, which reads it in the items control's own
        /// coordinate space.
        /// </summary>
        private GroupedElementViewModel GetItemsControlViewModelByMousePosition(ItemsControl itemsControl, Point screen)
        {
            var hitTestResult = VisualTreeHelper.HitTest(itemsControl, screen);
            if (hitTestResult == null)
            {
                return null;
            }

            // A hit on a Grid uses the Grid's data context directly.
            var gridHit = hitTestResult.VisualHit as Grid;
            if (gridHit != null)
            {
                return gridHit.DataContext as GroupedElementViewModel;
            }

            // A hit on text inside an item is mapped up to its nearest Grid, whose data context
            // holds the element view model.
            var visualHit = hitTestResult.VisualHit as TextBlock;
            if (visualHit != null)
            {
                var firstVisualParent = visualHit.GetParent<Grid>();
                if (firstVisualParent == null)
                {
                    return null;
                }

                return firstVisualParent.DataContext as GroupedElementViewModel;
            }

            // Any other visual that is not a diagram output element yields null.
            var diagramOutputHit = hitTestResult.VisualHit as BaseDiagramOutputElement;
            if (diagramOutputHit == null)
            {
                return null;
            }

            // A diagram output hit is matched by reference against each item's wrapped element, so
            // a linear scan finds the view model that owns it; no match gives null.
            foreach (var item in itemsControl.Items)
            {
                var dOut = item as DiagramOutputElementViewModel;
                if (dOut == null)
                {
                    continue;
                }

                if (dOut.Get() == diagramOutputHit)
                {
                    return dOut;
                }
            }

            return null;
        }

        private void HandleFetchBlockViewModelFromShelfMessage(FetchDiagramOutputFromShelfMessage message)
        {
            // Messages for another channel or drive node are ignored, since several device views
            // can share the messenger.
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            // The out view model is discarded; only a distinct target output leads to the dropped
            // message.
            var diagramOutput = this.GetDiagramOutput(message.ItemsControl, message.DroppedElement, message.MousePosition, out _);
            if (diagramOutput == null)
            {
                return;
            }

            this.Messager.Publish(new BlockOutputDroppedToDiagramOutputShelfMessage(message.DroppedElement, diagramOutput, message.MousePosition));
        }

        private void HandleFetchDraggedElementMessage(FetchDraggedElementMessage message)
        {
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            // The drag start point, not the current mouse position, picks the element being
            // dragged.
            GroupedElementViewModel groupedElement = this.GetItemsControlViewModelByMousePosition(message.ItemsControl, message.DraggingStartingPoint);
            if (groupedElement == null)
            {
                return;
            }

            this.Messager.Publish(new DraggedElementFetchedMessage(message.ItemsControl, message.MouseEventArgs, (BaseElement)groupedElement.Get()));
        }

        private void SetIsMaximizedOnUpdateMessage(IsMaximizedChangedMessage message)
        {
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            // Only the maximized flag of the matching device is updated.
            this.IsMaximized = message.IsMaximized;
        }

        private void UnMaximizeSequenceOutputAreaFromHost()
        {
            if (this.SequenceHost?.DataContext == null)
            {
                return;
            }

            var upperAreaViewModel = ((SequenceHostViewModel)this.SequenceHost.DataContext).UpperAreaViewModel;
            if (upperAreaViewModel == null)
            {
                return;
            }

            // The current state is stored before being cleared so the later maximize call restores
            // only what was maximized here.
            this.upperAreaWasMaximized = UpperAreaViewModel.GetIsMaximized(upperAreaViewModel);
            UpperAreaViewModel.SetIsMaximized(upperAreaViewModel, false);
        }

        private void MaximizeSequenceOutputAreaFromHost()
        {
            if (this.SequenceHost?.DataContext == null)
            {
                return;
            }

            var upperAreaViewModel = ((SequenceHostViewModel)this.SequenceHost.DataContext).UpperAreaViewModel;
            // Does nothing unless the upper area was maximized when it was last un-maximized; the
            // stored flag is not reset here.
            if (upperAreaViewModel == null || !this.upperAreaWasMaximized)
            {
                return;
            }

            UpperAreaViewModel.SetIsMaximized(upperAreaViewModel, true);
        }
    }
}
