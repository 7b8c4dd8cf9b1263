using Dravevio.NextGenAP.Apis.StaticApi;
using Dravevio.NextGenAP.App.DriveApi;
using Dravevio.NextGenAP.App.Infrastructures.Models;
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
using Dravevio.NextGenAP.Core.Messages.DiagnosticSession;
using Dravevio.NextGenAP.Core.Messages.DriveConnection;
using Dravevio.NextGenAP.Core.Messages.Parameters;
using Dravevio.NextGenAP.Core.Messages.ProgramFile;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.NextGenAP.Core.Sttic;
using Dravevio.NextGenAP.Core.Workers;
using Core.Lib.Data;
using Core.Lib.DataModel;
using Core.Lib.Helper;
using Core.Lib.Interface;
using Core.Lib.Models;
using Core.Lib.Printing.ContentBase;
using Core.Lib.Resource;
using Core.Lib.Resource.Manager;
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
        internal void Unsubscribe()
        {
            Messager.Unsubscribe<DriveConnectedMessage>(OnDriveConnectedMessage);
            Messager.Unsubscribe<DriveDisconnectedMessage>(OnDriveDisconnectedMessage);
            Messager.Unsubscribe<UnsupportedDriveMessage>(OnUnsupportedDriveMessage);
            Messager.Unsubscribe<ProgramFileReadMessage>(OnProgramFileReadMessage);
            Messager.Unsubscribe<ProgramFileWrittenMessage>(OnProgramFileWrittenMessage);
            Messager.Unsubscribe<BlockDefinitionFileReadMessage>(OnBlockDefinitionFileReadMessage);
            Messager.Unsubscribe<UnlockPasswordResultMessage>(OnUnlockPasswordResultMessage);
            Messager.Unsubscribe<EngineStatusResultMessage>(OnEngineStatusResultMessage);
            Messager.Unsubscribe<RequestEditModeResultMessage>(OnRequestEditModeResultMessage);
            Messager.Unsubscribe<EndEditModeResultMessage>(OnEndEditModeResultMessage);
            Messager.Unsubscribe<RequestRunningModeResultMessage>(OnRequestRunningModeResultMessage);
            Messager.Unsubscribe<EraseProgramResultMessage>(OnEraseProgramResultMessage);
            Messager.Unsubscribe<BlockIoValueResultMessage>(OnBlockIoValueResultMessage);
            Messager.Unsubscribe<ActiveSequenceStateResultMessage>(OnActiveSequenceStateResultMessage);
            Messager.Unsubscribe<ParameterSelectionRequestMessage>(OnParameterSelectionRequestMessage);
            Messager.Unsubscribe<DriveParameterSelectedMessage>(OnDriveParameterSelectedMessage);
            Messager.Unsubscribe<ApProgramProtectionChangedMessage>(OnApProgramProtectionChangedMessage);
            Messager.Unsubscribe<DriveWritingLockMessage>(OnDriveWritingLockMessage);
        }

        private void OnDriveConnectedMessage(DriveConnectedMessage c)
        {
            if (!IsCorrectDevice(c.Channel, c.DriveNode))
                return;

            WorkMode = ApWorkMode.Offline;
            this.DriveSettings.DriveType = c.DriveType;
            this.DriveSettings.Channel = c.Channel;
            this.DriveSettings.DriveNode = c.DriveNode;
            this.DriveSettings.IsConnected = true;
            this.DriveSettings.DriveName = c.DriveName;
            this.DriveSettings.FirmwareVersion = c.FirmwareVersion;
            this.DriveSettings.BlockLibVersion = c.BlockLibVersion.GetValueOrDefault();

            SequenceHost.Channel = c.Channel;
            SequenceHost.DriveNode = c.DriveNode;

            pAYOVQi1kB.SerialNumber = c.SerialNumber;
            pAYOVQi1kB.FirmwareVersion = c.FirmwareVersion.ToString("");
            pAYOVQi1kB.BlockLibVersion = c.BlockLibVersion.GetValueOrDefault().ToString("");
            pAYOVQi1kB.FileVersion = 1.ToString("");
            pAYOVQi1kB.DriveName = c.DriveName;

            if (DriveSettings.IsVirtualDrive)
            {
                WorkMode = ApWorkMode.Editor;
            }

            StopBackgroundWorkerForValueUpdates();
            ClearAllActiveBlocks();

            if (DriveSettings.IsVirtualDrive)
            {
                string diagramPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "");
                if (File.Exists(diagramPath))
                {
                    OpenDiagramBinaryCommand.Execute(diagramPath);
                }
            }
            else
            {
                Messager.Publish(new BlockDefinitionFileReadingRequestMessage(DriveSettings.Channel,DriveSettings.DriveNode, this.DriveSettings.DriveId, this.DriveSettings.ApBlockFileId));
            }

            RefreshCommandStates();
        }

        private void ClearAllActiveBlocks()
        {
            foreach (SequenceStateElement element in SequenceHost.OfType<SequenceStateElement>().ToList())
            {
                element.AttachedBlock.IsActive = false;
                element.IsMarkedForDelete = true;
            }
        }

        private void OnDriveDisconnectedMessage(DriveDisconnectedMessage c)
        {
            if (!this.IsCorrectDevice(c.Channel, c.DriveNode))
            {
                return;
            }

            this.DriveSettings.IsConnected = false;

            StopBackgroundWorkerForValueUpdates();

            if (WorkMode == ApWorkMode.Editor)
            {
                WorkMode = ApWorkMode.EditorDisconnected;
            }
            else
            {
                WorkMode = ApWorkMode.Disconnected;
            }

            RefreshCommandStates();

            if (WorkMode == ApWorkMode.EditorDisconnected)
            {
                MessageBoxResult result = MessageBox.Show(DriveDetailsService.LocalizationProvider.GetLocalizedString(this, "ap_drive_connection_lost"),
                        DriveDetailsService.LocalizationProvider.GetLocalizedString(this, "alert"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    Messager.Publish(new SaveToFileMessage(this.DriveSettings.Channel, this.DriveSettings.DriveNode));
                }
            }
        }

        private void OnUnsupportedDriveMessage(UnsupportedDriveMessage c)
        {

        }

        private void OnBlockDefinitionFileReadMessage(BlockDefinitionFileReadMessage c)
        {

            if (!IsCorrectDevice(c.Channel, c.DriveNode))
                return;
            this.ImportBlocksFromDriveCommand.Execute(c.Buffer);
        }

        private void OnUnlockPasswordResultMessage(UnlockPasswordResultMessage c)
        {
            if (!this.IsCorrectDevice(c.Channel, c.DriveNode))
                return;

            if (c.Result == null || c.Result.Count() == 0)
            {
                SetErrorState();
                MessageBox.Show(DriveDetailsService.LocalizationProvider.GetLocalizedString(this, ""), DriveDetailsService.LocalizationProvider.GetLocalizedString(this, "alert"), MessageBoxButton.OK, MessageBoxImage.Error);
                Messager.Publish(new UnsupportedDriveMessage(c.Channel, c.DriveNode));

                return;
            }

            if (c.Result[0] == 0)
            {
                Messager.Publish(new ProgramFileReadingRequestMessage(this.DriveSettings.Channel,
                    this.DriveSettings.DriveNode, this.DriveSettings.DriveId, this.DriveSettings.ApFileId));
                return;
            }

            if (c.Result[0] == 2)
            {
                MessageBox.Show(DriveDetailsService.LocalizationProvider.GetLocalizedString(this, "ap_offline_Protected_message"), DriveDetailsService.LocalizationProvider.GetLocalizedString(this, "alert"), MessageBoxButton.OK, MessageBoxImage.Error);
                Messager.Publish(new ProgramFileReadingRequestMessage(this.DriveSettings.Channel,
                    this.DriveSettings.DriveNode, this.DriveSettings.DriveId, this.DriveSettings.ApFileId));
            }
            else
            {
                MessageBox.Show(DriveDetailsService.LocalizationProvider.GetLocalizedString(this, "ap_offline_ReadOnly_message"), DriveDetailsService.LocalizationProvider.GetLocalizedString(this, "alert"), MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        public bool IsCorrectDevice(int channel, int driveNode)
        {
            if (DriveSettings.Channel == -1 && DriveSettings.DriveNode == -1)
                return true;

            return channel == DriveSettings.Channel && driveNode == DriveSettings.DriveNode;
        }

    }
}
