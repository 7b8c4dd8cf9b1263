/*
 * Drives the program edit-and-download cycle with a drive over the shared messenger: each handler
 * first drops messages whose channel and drive node fail IsCorrectDevice, then reacts and often
 * publishes the next request. Reading a program opens its buffer and then asks for the engine
 * status, whose reply sets WorkMode and refreshes the UI. The edit button publishes
 * RequestEditModeMessage, whose result either enters edit mode or shows an error. Saving builds a
 * program binary and publishes a write request, and a successful write reply publishes
 * EndEditModeMessage.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.Controls;
using Dravevio.NextGenAP.Controls.Io;
using ProgramBinaryProvider = Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
using Dravevio.NextGenAP.Core.Messages.APEngineStatus;
using Dravevio.NextGenAP.Core.Messages.ProgramFile;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.NextGenAP.Core.Resources;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.Interface;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        #region Task Processing

        private void handleProgramReading(ProgramFileReadMessage programReadMessage)
        {
            if (!IsCorrectDevice(programReadMessage.Channel, programReadMessage.DriveNode))
            {
                return;
            }

            // Error code 8 clears the loaded program and returns early, so the status request at
            // the end of this method is skipped. Instead it publishes a local status result.
            if (programReadMessage.ErrorCode == 8)
            {
                clearProgram();
                var accessMessage = Resources.MessageReading;
                Logger.Instance.Log(accessMessage);
                MessageBox.Show(accessMessage, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                // The list starts with AP_STATE_ACCESS_DENIED because handleEngineStatusResult
                // reads only the first entry.
                Messager.Instance.Publish(new EngineStatusResultMessage(programReadMessage.Channel, programReadMessage.DriveNode, new List<ushort> { DriveConnectionHelper.AP_STATE_ACCESS_DENIED, DriveConnectionHelper.AP_STATE_NONE }));
                return;
            }

            // Any other nonzero code only shows and logs an error. The status request below still
            // runs.
            if (programReadMessage.ErrorCode != 0)
            {
                var error = Resources.MessageErrorInProgramReading;
                Logger.Instance.Log(error);
                MessageBox.Show(error, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (programReadMessage.Buffer == null || programReadMessage.Buffer.Length == 0)
            {
                var message = Resources.MessageNoAPFileFound;
                Logger.Instance.Log(message);
                MessageBox.Show(message, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                InitializeAndOpenBinaryFileStream(programReadMessage.Buffer);
            }

            // Runs after every outcome except error code 8, so WorkMode is re-read from the drive
            // after each program read.
            Messager.Instance.Publish(new EngineStatusMessage(DriveSettings.Channel, DriveSettings.DriveId)); // Read current status.
        }

        private void handleEngineStatusResult(EngineStatusResultMessage message)
        {
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            // An empty or missing result cannot be mapped to a state, so the mode is forced to
            // Unknown and the UI is refreshed before returning.
            if (message.Result == null || message.Result.Count == 0)
            {
                Logger.Instance.Log("erong 9034845732178459");
                var statusText = Resources.MessageEngineStatusUnknown;
                Logger.Instance.Log(statusText);
                MessageBox.Show(statusText, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                WorkMode = ApWorkMode.Unknown;
                RefreshUserInterface();
                return;
            }

            // Only the first result entry is used. GetBytes splits it in the platform's byte
            // order, so on a little-endian machine 0x0102 gives value[0] = 0x02. That single byte
            // is matched against the AP_STATE constants.
            var value = BitConverter.GetBytes(message.Result[0]);
            if (value.Length < 2)
            {
                return;
            }

            switch ((ushort)value[0])
            {
                case DriveConnectionHelper.AP_STATE_EDIT:
                    WorkMode = ApWorkMode.EditMode;
                    break;
                case DriveConnectionHelper.AP_STATE_RUNNING:
                    WorkMode = ApWorkMode.Running;
                    // Only the running state starts value updates. The other states just set
                    // WorkMode.
                    StartValueUpdates();
                    break;
                case DriveConnectionHelper.AP_STATE_EDIT_DONE:
                    WorkMode = ApWorkMode.Stopped;
                    break;
                case DriveConnectionHelper.AP_STATE_ACCESS_DENIED:
                    WorkMode = ApWorkMode.Locked;
                    break;
                default:
                    WorkMode = ApWorkMode.Unknown;
                    break;
            }

            RefreshUserInterface();
        }

        private void editButtonTask()
        {
            string message = Resources.MessageWillEdit;
            // An undoable history means there are local changes, so the confirmation uses the
            // "modified" text instead.
            if (UndoRedoManager.Instance.CanUndo)
            {
                message = Resources.MessageWillEditModified;
            }

            if (MessageBoxResult.Yes == MessageBox.Show(message, Resources.MessageTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
            {
                // Edit mode is not entered here. It is set only when handleRequestEditModeResult
                // receives result 0.
                Messager.Instance.Publish(new RequestEditModeMessage(DriveSettings.Channel, DriveSettings.DriveId));
            }
        }

        private void handleRequestEditModeResult(RequestEditModeResultMessage message)
        {
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            if (message.Result == null || message.Result.Count == 0)
            {
                MessageBox.Show(Resources.MessageErrorCodeUnknown, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Only result 0 is success. Codes 2, 22, 41 and 40 each show their own resource
            // message, and every other code shows the generic edit-failed text.
            switch (message.Result[0])
            {
                case 0:
                    WorkMode = ApWorkMode.EditMode;
                    RefreshUserInterface();
                    // Restores the maximized sequence output area after the mode change and UI
                    // refresh.
                    if (upperAreaWasMaximized)
                    {
                        MaximizeSequenceOutputAreaFromHost();
                    }

                    break;
                case 2:
                    MessageBox.Show(Resources.MessageEditNotAllowed, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case 22:
                    MessageBox.Show(Resources.MessageDriveDetected, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case 41:
                    MessageBox.Show(Resources.MessageNoDrive, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case 40:
                    MessageBox.Show(Resources.MessageErrorImportBaseState, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                default:
                    MessageBox.Show(Resources.MessageEditModeFailed, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
            }
        }

        private void saveButtonTask()
        {
            // Changes on the base state and the selected sequence state are applied before the
            // confirmation. They stay applied even if the user answers No.
            BaseState.State.ApplyChanges();
            if (SelectedSequenceState != null)
            {
                SelectedSequenceState.State.ApplyChanges();
            }

            // Without undoable changes the download goes ahead with no prompt.
            if (UndoRedoManager.Instance.CanUndo)
            {
                if (MessageBox.Show(Resources.MessageDownloadData, Resources.MessageTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // The whole binary is generated before its size is checked against the available drive
            // memory.
            var generator = new ProgramBinaryProvider.ProgramBinaryGenerator(1u, DriveSettings.DriveType, availableDriveMemorySize, DriveSettings.ApVersion);
            byte[] data = generator.Generate(SequenceHost);
            // Example: with availableDriveMemorySize 4096 and Size 5000, the message is formatted
            // with 4096 and 5000 and nothing is written.
            if (generator.Size > availableDriveMemorySize)
            {
                var message = string.Format(Resources.MessageParameterSetTooBig, availableDriveMemorySize, generator.Size);
                MessageBox.Show(message, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The write result comes back as ProgramFileWrittenMessage and is handled by
            // handleProgramFileWritten.
            Messager.Instance.Publish(new ProgramFileWritingRequestMessage(DriveSettings.Channel, DriveSettings.DriveId, DriveSettings.DriveId, DriveSettings.ApFileId, data));
        }

        private void handleProgramFileWritten(ProgramFileWrittenMessage message)
        {
            if (IsCorrectDevice(message.Channel, message.DriveNode))
            {
                // On a failed write, edit mode is not ended, so the drive stays in its current
                // mode.
                if (message.ErrorCode != 0)
                {
                    MessageBox.Show(Resources.MessageWriteProgramFailed, Resources.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Ending edit mode is only requested after a write that reports error code 0.
                Messager.Instance.Publish(new EndEditModeMessage(DriveSettings.Channel, DriveSettings.DriveId));
            }
        }

        #endregion
    }
}
