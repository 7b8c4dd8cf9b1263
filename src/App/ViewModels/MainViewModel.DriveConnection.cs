/*
 * Connects the main view model to drive events published over Messager, keeping only those for the
 * selected channel and drive node. A connect message copies the drive's identity into
 * DriveSettings, SequenceHost and the program metadata. It then stops value polling and flags the
 * current state elements for deletion. Next it either opens a local diagram for a virtual drive or
 * requests the block definition file, whose reply goes to ImportBlocksFromDriveCommand. The
 * unlock-password result decides whether the program file is requested. A disconnect moves
 * WorkMode to a disconnected state and offers to save editor work.
 */
using Dravevio.NextGenAP.App.Messages;
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.Messages;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Core.Converters;
using Dravevio.NextGenAP.Core.Factories;
using Dravevio.NextGenAP.Core.Messages;
using Dravevio.NextGenAP.Core.Messages.APEngineStatus;
using Dravevio.NextGenAP.Core.Messages.BlockConnections;
using Dravevio.NextGenAP.Core.Messages.BlockDefinitionFile;
using Dravevio.NextGenAP.Core.Messages.DriveConnection;
using Dravevio.NextGenAP.Core.Messages.Parameters;
using Dravevio.NextGenAP.Core.Messages.ProgramFile;
using Dravevio.NextGenAP.Core.Models;
using Core.Lib.Interface;
using Ionic.Zip;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class MainViewModel : ProgressViewModel
    {
        /// <summary>
        /// Detaches every handler from Messager using the same method groups they were subscribed
        /// with; until this runs the handlers stay registered and keep receiving messages.
        /// </summary>
        internal void Unsubscribe()
        {
            Messager.Unsubscribe<DriveConnectedMessage>(OnDriveConnectedMessage);
            Messager.Unsubscribe<DriveDisconnectedMessage>(OnDriveDisconnectedMessage);
            Messager.Unsubscribe<UnsupportedDriveMessage>(OnUnsupportedDriveMessage);
            Messager.Unsubscribe<ProgramFileReadMessage>(handleProgramReading);
            Messager.Unsubscribe<ProgramFileWrittenMessage>(handleProgramFileWritten);
            Messager.Unsubscribe<BlockDefinitionFileReadMessage>(OnBlockDefinitionFileReadMessage);
            Messager.Unsubscribe<UnlockPasswordResultMessage>(OnUnlockPasswordResultMessage);
            Messager.Unsubscribe<EngineStatusResultMessage>(handleEngineStatusResult);
            Messager.Unsubscribe<RequestEditModeResultMessage>(handleRequestEditModeResult);
            Messager.Unsubscribe<EndEditModeResultMessage>(OnEndEditModeResult);
            Messager.Unsubscribe<RequestRunningModeResultMessage>(OnRequestRunningModeResult);
            Messager.Unsubscribe<EraseProgramResultMessage>(OnEraseProgramResult);
            Messager.Unsubscribe<BlockIoValueResultMessage>(OnProgramOutputsUpdatedGuarded);
            Messager.Unsubscribe<ActiveSequenceStateResultMessage>(OnActiveSequenceStateGuarded);
            Messager.Unsubscribe<ParameterSelectionRequestMessage>(OpenSelectionWindow);
            Messager.Unsubscribe<DriveParameterSelectedMessage>(HandleSelectedParameter);
            Messager.Unsubscribe<ApProgramProtectionChangedMessage>(ApProgramProtectionChanged);
            Messager.Unsubscribe<DriveWritingLockMessage>(DriveWritingLock);
        }

        private void OnDriveConnectedMessage(DriveConnectedMessage message)
        {
            // While no device is selected (both -1), any drive is accepted, and the assignments
            // below then make it the selected one.
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
                return;

            // Offline is the default mode after connecting; a virtual drive switches to Editor
            // just below.
            WorkMode = ApWorkMode.Offline;
            this.DriveSettings.DriveType = message.DriveType;
            this.DriveSettings.Channel = message.Channel;
            this.DriveSettings.DriveNode = message.DriveNode;
            this.DriveSettings.IsConnected = true;
            this.DriveSettings.DriveName = message.DriveName;
            this.DriveSettings.FirmwareVersion = message.FirmwareVersion;
            // A missing block library version becomes the type's default value, both here and in
            // the metadata string.
            this.DriveSettings.BlockLibVersion = message.BlockLibVersion.GetValueOrDefault();
            this.DriveSettings.ApEngineVersion = message.ApEngineVersion;

            // SequenceHost gets the same address so its own requests target the connected drive.
            SequenceHost.Channel = message.Channel;
            SequenceHost.DriveNode = message.DriveNode;

            driveProgramMetadata.SerialNumber = message.SerialNumber;
            driveProgramMetadata.FirmwareVersion = message.FirmwareVersion.ToString("");
            driveProgramMetadata.BlockLibVersion = message.BlockLibVersion.GetValueOrDefault().ToString("");
            driveProgramMetadata.FileVersion = 1.ToString("");
            driveProgramMetadata.DriveName = message.DriveName;

            if (DriveSettings.IsVirtualDrive)
            {
                WorkMode = ApWorkMode.Editor;
            }

            // Value polling is stopped and old state elements are flagged before the new drive's
            // data is loaded.
            StopBackgroundWorkerForValueUpdates();
            ClearAllActiveBlocks();

            if (DriveSettings.IsVirtualDrive)
            {
                string diagramPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "");
                // The diagram is opened only if the file exists; otherwise the virtual drive
                // starts with nothing loaded.
                if (File.Exists(diagramPath))
                {
                    OpenDiagramBinaryCommand.Execute(diagramPath);
                }
            }
            else
            {
                // The reply arrives as a BlockDefinitionFileReadMessage and is handled by
                // OnBlockDefinitionFileReadMessage.
                Messager.Publish(new BlockDefinitionFileReadingRequestMessage(DriveSettings.Channel,DriveSettings.DriveNode, this.DriveSettings.DriveId, this.DriveSettings.ApBlockFileId));
            }

            RefreshUserInterface();
        }

        private void ClearAllActiveBlocks()
        {
            // ToList takes a snapshot, so the loop goes over a fixed set of the host's state
            // elements. Each element is deactivated and flagged for deletion rather than removed
            // here.
            foreach (SequenceStateElement element in SequenceHost.OfType<SequenceStateElement>().ToList())
            {
                element.AttachedBlock.IsActive = false;
                element.IsMarkedForDelete = true;
            }
        }

        private void OnDriveDisconnectedMessage(DriveDisconnectedMessage message)
        {
            if (!this.IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            this.DriveSettings.IsConnected = false;

            StopBackgroundWorkerForValueUpdates();

            // Only an editing session maps to EditorDisconnected; every other mode, including
            // Offline, becomes Disconnected.
            if (WorkMode == ApWorkMode.Editor)
            {
                WorkMode = ApWorkMode.EditorDisconnected;
            }
            else
            {
                WorkMode = ApWorkMode.Disconnected;
            }

            // The UI is refreshed before the modal prompt, so it already shows the disconnected
            // state while the dialog blocks.
            RefreshUserInterface();

            if (WorkMode == ApWorkMode.EditorDisconnected)
            {
                // Only editor sessions are asked to save. Yes publishes SaveToFileMessage for the
                // drive's channel and node, and No discards nothing.
                MessageBoxResult result = MessageBox.Show(LocalizationProvider.GetString("ap_drive_connection_lost"),
                        LocalizationProvider.GetString("alert"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    Messager.Publish(new SaveToFileMessage(this.DriveSettings.Channel, this.DriveSettings.DriveNode));
                }
            }
        }

        private void OnUnsupportedDriveMessage(UnsupportedDriveMessage message)
        {

        }

        private void OnBlockDefinitionFileReadMessage(BlockDefinitionFileReadMessage message)
        {

            if (!IsCorrectDevice(message.Channel, message.DriveNode))
                return;
            // The raw buffer read from the drive is handed to the import command unchanged.
            this.ImportBlocksFromDriveCommand.Execute(message.Buffer);
        }

        private void OnUnlockPasswordResultMessage(UnlockPasswordResultMessage message)
        {
            if (!this.IsCorrectDevice(message.Channel, message.DriveNode))
                return;

            // A null or empty result is treated as an error: the error state is set and the drive
            // is reported as unsupported.
            if (message.Result == null || message.Result.Count() == 0)
            {
                SetErrorState();
                MessageBox.Show(LocalizationProvider.GetString(""), LocalizationProvider.GetString("alert"), MessageBoxButton.OK, MessageBoxImage.Error);
                Messager.Publish(new UnsupportedDriveMessage(message.Channel, message.DriveNode));

                return;
            }

            // The first byte of the result decides the path. A 0 requests the program file
            // straight away.
            if (message.Result[0] == 0)
            {
                Messager.Publish(new ProgramFileReadingRequestMessage(this.DriveSettings.Channel,
                    this.DriveSettings.DriveNode, this.DriveSettings.DriveId, this.DriveSettings.ApFileId));
                return;
            }

            // A 2 shows the protected message and still reads the program. Any other value, for
            // example 1, shows only the read-only message and reads nothing.
            if (message.Result[0] == 2)
            {
                MessageBox.Show(LocalizationProvider.GetString("ap_offline_Protected_message"), LocalizationProvider.GetString("alert"), MessageBoxButton.OK, MessageBoxImage.Error);
                Messager.Publish(new ProgramFileReadingRequestMessage(this.DriveSettings.Channel,
                    this.DriveSettings.DriveNode, this.DriveSettings.DriveId, this.DriveSettings.ApFileId));
            }
            else
            {
                MessageBox.Show(LocalizationProvider.GetString("ap_offline_ReadOnly_message"), LocalizationProvider.GetString("alert"), MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Example: with the selected drive on channel 0, node 3, a message for (0, 3) returns true
        /// and one for (1, 3) returns false. With both settings at -1, every message returns true.
        /// </summary>
        public bool IsCorrectDevice(int channel, int driveNode)
        {
            if (DriveSettings.Channel == -1 && DriveSettings.DriveNode == -1)
                return true;

            return channel == DriveSettings.Channel && driveNode == DriveSettings.DriveNode;
        }

    }
}
