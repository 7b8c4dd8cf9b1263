using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Dravevio.NextGenAP.Controls;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.BooleanIoElements;
using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.DoubleIoElements;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.NumericDiagramOutputs;
using Dravevio.NextGenAP.Controls.Messages;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Core.Models;
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel.Composition;
using Dravevio.NextGenAP.Core.Messages.Parameters;
using Ionic.Zip;
using Dravevio.NextGenAP.Core.Models.FileHandling.Zip;
using Dravevio.NextGenAP.Core.Messages;
using Core.Lib.Interface;
using Core.Lib.BaseClass;
using System.ComponentModel.Design;
using Dravevio.Tools.Common.Messaging;
using Dravevio.Tools.Common.Localization;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        #region Private Methods

        /// <summary>
        /// Publish parameter choosed to the ParameterSelectionWindowRequestMessage to open the parameter/signal/constant selection window
        /// </summary>
        /// <param name="message">
        /// Message holding the BaseIoElement type input element which sent the message
        /// </param>
        private void OpenSelectionWindow(ParameterSelectionRequestMessage message)
        {
            // While offline, the selection window is never requested and only the error dialog is
            // shown.
            if (DriveSettings.IsOffline)
            {
                MessageBox.Show(LocalizationManager.Instance.GetString(this, "TXTMsg_NoDoCountAvailable"), LocalizationManager.Instance.GetString(this, "TxtMessageBox"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The cast throws InvalidCastException for a sender that is not a BaseIoElement. The
            // element is kept in a field because the result comes back later in a separate
            // message.
            selectedIoElement = (BaseIoElement)message.Sender;
            Type type = selectedIoElement.GetType();
            Type dataType = selectedIoElement.DataType;
            string specifiedParameterName = string.Empty;

            // Every occurrence of "VariableInput" is removed, e.g. "VariableInputSpeed" becomes
            // "Speed". A null or empty value leaves the name empty, and a non-string value throws
            // on the cast.
            if (!string.IsNullOrEmpty((string)message.Value))
            {
                if (((string)message.Value).Contains("VariableInput"))
                {
                    specifiedParameterName = ((string)message.Value).Replace("VariableInput", string.Empty);
                }
                else
                {
                    specifiedParameterName = (string)message.Value;
                }
            }

            // Types are matched exactly, so subclasses do not match. Any unlisted type publishes
            // no request. The second flag is true only for diagram outputs, the third only for the
            // boolean IO element.
            if (type == typeof(ParameterBooleanIoElement))
            {
                Messager.Publish(new ParameterSelectionWindowRequestMessage(DriveSettings.Channel, DriveSettings.DriveNode, false, true, dataType, specifiedParameterName));
            }
            else if (type == typeof(ParameterNumericIoElement))
            {
                Messager.Publish(new ParameterSelectionWindowRequestMessage(DriveSettings.Channel, DriveSettings.DriveNode, false, false, dataType, specifiedParameterName));
            }
            else if (type == typeof(ParameterBooleanDiagramOutput) ||
                     type == typeof(ParameterNumericDiagramOutput))
            {
                Messager.Publish(new ParameterSelectionWindowRequestMessage(DriveSettings.Channel, DriveSettings.DriveNode, true, false, dataType, specifiedParameterName));
            }
        }

        /// <summary>
        /// Handle the published parameter selection window result message
        /// </summary>
        /// <param name="message">
        /// DriveParameterSelectedMessage type message which contains information about the parameter
        /// selected using the parameter selection window
        /// </param>
        private void HandleSelectedParameter(DriveParameterSelectedMessage message)
        {
            // Results meant for another channel or drive node are dropped, as are results without
            // a parameter.
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            if (message.Parameter == null)
            {
                return;
            }

            // ConstantBit maps to ParameterBitPointer and Constant maps to ParameterPointer. Every
            // other drive parameter type maps to Parameter. The value is sent as an int.
            ParameterType type = ParameterType.Parameter;

            if (message.ParameterType == DriveParameterType.ConstantBit)
            {
                type = ParameterType.ParameterBitPointer;
            }
            else if (message.ParameterType == DriveParameterType.Constant)
            {
                type = ParameterType.ParameterPointer;
            }

            // This uses the element stored by the most recent selection request. If several
            // requests were made before a result arrives, the last sender receives it.
            Messager.Publish(new ParameterSelectedMessage(selectedIoElement, message.Parameter.Name, message.Parameter.ParameterType, message.Parameter.BindingName, message.Bit, (int)type));
        }

        /// <summary>
        /// Enables/Disables save as zip command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleChangeInZipFolderComboBoxItems(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the folder list re-evaluates whether saving to zip is allowed.
            SaveToZipCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Method for enable and disable Redo and Undo buttons appropriately
        /// </summary>
        /// <param name="message">
        /// SequenceHostContextChangedMessage type message object
        /// </param>
        private void HandleSequenceHostContextChanged(SequenceHostContextChangedMessage message)
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Converts a diagram output element into a ViewModel
        /// </summary>
        /// <param name="output">
        /// Model of the diagram output element
        /// </param>
        /// <returns>
        /// Returns a new DiagramOutputElementViewModel
        /// </returns>
        private DiagramOutputElementViewModel ConvertToViewModel(StateTransitionDiagramOutput output)
        {
            return new DiagramOutputElementViewModel(output, SequenceHost);
        }

        /// <summary>
        /// Validation method for checking whether is there any available block(s) in the Block Library
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>
        /// Boolean value as the validation result
        /// </returns>
        private bool CanGetRandomBlockExecute(string parameter)
        {
            // The parameter is not consulted. The command is enabled only while the library holds
            // at least one block.
            return AvailableBlocks.Any();
        }

        /// <summary>
        /// Validation method whether save as zip command is executable or not
        /// </summary>
        /// <param name="path"></param>
        /// <returns>
        /// Boolean value as the validation result
        /// </returns>
        private bool CanSaveToZipExecute(string path)
        {
            // The path argument is not consulted. Only the work mode decides, and only Engineering
            // and Startup allow saving.
            return WorkMode == ApWorkMode.Engineering || WorkMode == ApWorkMode.Startup;
        }

        /// <summary>
        /// Validation method for export zipentries based on their directories
        /// </summary>
        /// <param name="entry">
        /// Element in zip file
        /// </param>
        /// <returns>
        /// Boolean value of validation
        /// </returns>
        private bool ExportZipEntriesSelector(ZipEntry entry)
        {
            // This is an exact match. ExportZipSubEntriesSelector is the prefix variant that also
            // takes nested entries.
            return ZipEntryExtensions.GetZipEntryDirectory(entry).Equals(blockFileName);
        }

        /// <summary>
        /// Validation method for import block zipentries based on their directories
        /// </summary>
        /// <param name="entry">
        /// Element in zip file
        /// </param>
        /// <returns>
        /// Boolean value of validation
        /// </returns>
        private bool ImportBlockZipEntriesSelector(ZipEntry entry)
        {
            // This is an exact match on the program file name. ImportBlockZipSubEntriesSelector is
            // the prefix variant.
            return ZipEntryExtensions.GetZipEntryDirectory(entry).Equals(programFileName);
        }

        /// <summary>
        /// Validation method for import state zipentries based on their directories
        /// </summary>
        /// <param name="entry">
        /// Element in zip file
        /// </param>
        /// <returns>
        /// Boolean value of validation
        /// </returns>
        private bool ImportStateZipEntriesSelector(ZipEntry entry)
        {
            // This is a prefix match, so any entry whose directory starts with the metadata file
            // name is selected.
            return ZipEntryExtensions.GetZipEntryDirectory(entry).StartsWith(metadataFileName);
        }

        /// <summary>
        /// Validation method for export zipentries based on the start of their directories
        /// </summary>
        /// <param name="entry">
        /// Element in zip file
        /// </param>
        /// <returns>
        /// Boolean value of validation
        /// </returns>
        private bool ExportZipSubEntriesSelector(ZipEntry entry)
        {
            // This is a prefix match, so it selects the block entry itself and everything nested
            // beneath it.
            return ZipEntryExtensions.GetZipEntryDirectory(entry).StartsWith(blockFileName);
        }

        /// <summary>
        /// Validation method for import block zipentries based on the start of their directories
        /// </summary>
        /// <param name="entry">
        /// Element in zip file
        /// </param>
        /// <returns>
        /// Boolean value of validation
        /// </returns>
        private bool ImportBlockZipSubEntriesSelector(ZipEntry entry)
        {
            // This is a prefix match on the program file name and includes nested entries.
            return ZipEntryExtensions.GetZipEntryDirectory(entry).StartsWith(programFileName);
        }

        /// <summary>
        /// Upgrade the Sequence of blocks
        /// </summary>
        /// <param name="state">
        /// SequenceStateElement type state element
        /// </param>
        private void UpgradeSequence(SequenceStateElement state)
        {
            UpgradeSequence(state, SequenceHost);
        }

        /// <summary>
        /// Swap the Sequence of blocks
        /// </summary>
        /// <param name="state">
        /// SequenceStateElement type state element
        /// </param>
        private void SwapSequence(SequenceStateElement state)
        {
            UpgradeSequence(state, SequenceHost);
        }

        /// <summary>
        /// Create a new StateElementViewModel for External Actions
        /// </summary>
        /// <param name="state">
        /// External SequenceStateElement
        /// </param>
        /// <returns>
        /// Returns a créated StateElementViewModel
        /// </returns>
        private StateElementViewModel ConvertToViewModel(SequenceStateElement state)
        {
            return new StateElementViewModel(state, SequenceHost);
        }

        /// <summary>
        /// Create a new BlockElementViewModel for Technology blocks
        /// </summary>
        /// <param name="block">
        /// External BlockElement
        /// </param>
        /// <returns>
        /// Returns a created BlockElementViewModel
        /// </returns>
        private BlockElementViewModel ToBlockElementViewModel(BlockElement block)
        {
            return new BlockElementViewModel(block, SequenceHost);
        }

        /// <summary>
        /// Create a new BlockElementViewModel for Technology blocks
        /// </summary>
        /// <param name="block">
        /// External BlockElement
        /// </param>
        /// <returns>
        /// Returns a created BlockElementViewModel
        /// </returns>
        private BlockElementViewModel ToHandlerBlockElementViewModel(BlockElement block)
        {
            return new BlockElementViewModel(block, SequenceHost);
        }

        /// <summary>
        /// Create a new DiagramOutputElementViewModel for LastTransitionTime
        /// </summary>
        /// <param name="output">
        /// External StateTransitionDiagramOutput
        /// </param>
        /// <returns>
        /// Returns a créated DiagramOutputElementViewModel
        /// </returns>
        private DiagramOutputElementViewModel ToLastTransitionViewModel(StateTransitionDiagramOutput output)
        {
            return new DiagramOutputElementViewModel(output, SequenceHost);
        }

        /// <summary>
        /// Create a new DiagramOutputElementViewModel for External Ios
        /// </summary>
        /// <param name="output">
        /// External BaseDiagramOutputElement
        /// </param>
        /// <returns>
        /// Returns a créated DiagramOutputElementViewModel
        /// </returns>
        private DiagramOutputElementViewModel ToViewModel(BaseDiagramOutputElement output)
        {
            return new DiagramOutputElementViewModel(output, SequenceHost);
        }

        /// <summary>
        /// Create a new BlockInputElementViewModel for Function Block element
        /// </summary>
        /// <param name="input">
        /// External BaseBlockIoElement
        /// </param>
        /// <returns>
        /// Returns a created BlockInputElementViewModel
        /// </returns>
        private BlockInputElementViewModel ToViewModel(BaseBlockIoElement input)
        {
            return new BlockInputElementViewModel(input, SequenceHost);
        }

        /// <summary>
        /// Validation method for refreshing the IOs after a compare operation
        /// </summary>
        /// <returns>
        /// Boolean value of refreshment command
        /// </returns>
        private bool CanRefreshIosAfterCompare()
        {
            // Refreshing is unavailable in the Engineering work mode. It also requires a loaded
            // sequence and a valid work mode.
            return IsSequenceLoaded() && WorkMode != ApWorkMode.Engineering && IsWorkModeValid();
        }

        /// <summary>
        /// Enables/Disables commissioning command for the available work modes
        /// </summary>
        /// <returns>
        /// Boolean value of the commissioning command validation
        /// </returns>
        private bool CanDoCommissioning()
        {
            // Besides the Engineering work mode, commissioning also requires the block count not
            // to be exceeded and the drive to be accessible.
            return IsSequenceLoaded() && WorkMode == ApWorkMode.Engineering && IsWorkModeValid() && !isBlockCountExceeded && driveAccessibility.IsAccessible;
        }

        /// <summary>
        /// Enables/Disables leave commissioning command for the available work modes
        /// </summary>
        /// <returns>
        /// Boolean value of the leave commissioning command validation
        /// </returns>
        private bool CanLeaveCommissioning()
        {
            // Leaving is possible only from the Commissioning work mode and only while the drive
            // is accessible.
            return IsSequenceLoaded() && WorkMode == ApWorkMode.Commissioning && IsWorkModeValid() && driveAccessibility.IsAccessible;
        }

        /// <summary>
        /// Enables/Disables feedback command for the available work modes
        /// </summary>
        /// <returns>
        /// Boolean value of the feedback command validation
        /// </returns>
        private bool CanFeedback()
        {
            return IsSequenceLoaded() && WorkMode == ApWorkMode.Engineering && IsWorkModeValid() && driveAccessibility.IsAccessible;
        }

        /// <summary>
        /// Refreshes the IOs after a compare operation
        /// </summary>
        private void DoRefreshIosAfterCompare()
        {
            //unselect selected sequence
            DeselectAllSequences();
            // unselect selected element
            UnselectAllElements();
        }

        /// <summary>
        /// Validation method for unlock safety command
        /// </summary>
        /// <returns>
        /// Boolean value of unlock safety command
        /// </returns>
        private bool CanDoUnlockSafety()
        {
            // Enabled only while at least one sequence is locked, and only in the Engineering or
            // Startup work mode.
            return SequenceSafety.Instance.LockedCount > 0 && (WorkMode == ApWorkMode.Engineering || WorkMode == ApWorkMode.Startup);
        }

        /// <summary>
        /// Validation method for lock safety command
        /// </summary>
        /// <returns>
        /// Boolean value of lock safety command
        /// </returns>
        private bool CanDoLockSafety()
        {
            // Enabled only while at least one sequence is unlocked, and only in the Engineering or
            // Startup work mode.
            return SequenceSafety.Instance.UnlockedCount > 0 && (WorkMode == ApWorkMode.Engineering || WorkMode == ApWorkMode.Startup);
        }

        /// <summary>
        /// Handles the Undo command Validator
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UndoOnChanged(object sender, EventArgs e)
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Handles the redo command validator
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RedoOnChanged(object sender, EventArgs e)
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Refreshes the undo and redo commands
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleSequenceHostContextChanged(object sender, EventArgs e)
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Refreshes the undo and redo commands
        /// </summary>
        /// <param name="message"></param>
        private void OnSequenceHostContextChanged(SequenceHostContextChangedMessage message)
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Updates the block elements of the base state and of every sequence state
        /// </summary>
        private void UpdateAllBlockElements()
        {
            // The base state is skipped when it is missing or has no diagram host.
            if (BaseState != null && BaseState.DiagramHost != null)
            {
                IEnumerable<BlockElement> baseBlocks = BaseState.DiagramHost.GetBlockElements();
                // Every block receives false. The same call is applied to each sequence state
                // below.
                SetElementsAdjustability(false, baseBlocks);
            }

            foreach (SequenceStateElement state in SequenceHost.GetSequenceStates())
            {
                // States without a diagram host are skipped rather than treated as an error.
                if (state.DiagramHost == null)
                {
                    continue;
                }

                IEnumerable<BlockElement> blocks = state.DiagramHost.GetBlockElements();
                SetElementsAdjustability(false, blocks);
            }
        }

        #endregion
    }
}
