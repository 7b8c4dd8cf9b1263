/*
 * Partial of the main view model that holds its backing state and the bindable properties for
 * block counts, tooltips, expanders, printing and the work mode. Each property setter stores the
 * new value and then raises a change notification, so bound views re-read it. Setting WorkMode
 * also refreshes the sequence host, re-queries whether OpenDiagramBinaryCommand can run, and
 * publishes a message that disables or enables the user interface for the drive's channel and
 * node. The two expander properties share one field, so exactly one of them reads as expanded at
 * any time.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Dravevio.NextGenAP.App.Messages;
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.App.ViewModels.Printing;
using Dravevio.NextGenAP.App.Views.Printing;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Core.Factories;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.BaseClass;
using Core.Lib.Interface;
using Ionic.Zip;
using Microsoft.Practices.Prism.Commands;

namespace Dravevio.NextGenAP.App.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        private uint programChecksum;
        private uint programSize;
        private uint programVersion;
        private bool printingMode;
        private FlowDocument selectedElementDocument;
        /// <summary>
        /// Marked volatile so a read on any thread sees the latest stored mode rather than a cached
        /// one. This covers only the single field access. The setter's notify-then-update sequence
        /// is not made atomic by it.
        /// </summary>
        private volatile ApWorkMode workMode;
        private bool sequenceProgrammingSupported;
        private bool isMaximized;
        private bool isDownloading;
        private byte[] programBinary;
        private uint driveProgramChecksum;
        private string downloadButtonToolTip;
        private int currentBlockCount;
        private int maxBlockCount;
        private bool isProgramRunning;
        private Brush currentBlockBrush;
        private Visibility blockCountIndicatorVisibility;
        private bool baseProgramExpanderIsExpanded;
        private readonly string tempFolderPath;
        private readonly string blockFileName;
        private readonly string programFileName;
        private PrintSettingsControl printSettingsControl;
        private PrintingScale printingScale;
        private PrintSettingsViewModel printSettingsViewModel;
        private SequenceStateElement initialState;
        private SequenceStateElement selectedState;
        private DelegateCommand printCommand;
        private DelegateCommand cancelCommand;
        private SequenceHost sequenceHost;
        private DriveSettings driveSettings;
        private ProgramMetadata programMetadata;
        private ProgramMetadata driveProgramMetadata;
        private BackgroundWorker backgroundWorker;
        private BaseIoElement selectedIoElement;
        private DriveAccessibility driveAccessibility;

        /// <summary>
        /// Has no field of its own and raises no change notification. It reads and writes
        /// DriveSettings directly, so DriveSettings must be assigned before this property is
        /// touched.
        /// </summary>
        public bool StandaloneApp { get => DriveSettings.StandaloneApp; set => DriveSettings.StandaloneApp = value; }

        public ObservableCollection<GroupedElementViewModel> AvailableBlocks { get; set; }

        public ObservableCollection<GroupedElementViewModel<BaseBlockIoElement>> AvailableInputs { get; set; }


        public ObservableCollection<GroupedElementViewModel<BaseDiagramOutputElement>> AvailableOutputs { get; set; }


        public ObservableCollection<GroupedElementViewModel<SequenceStateElement>> AvailableStates { get; set; }

        public ObservableCollection<GroupedElementViewModel<BaseDiagramOutputElement>>
            AvailableStateTransitionOutputs { get; set; }




        public AsyncCommandWithParameterAndResult<string, BlockFileImportResult> ImportBlocksCommand { get; set; }
        public AsyncCommandWithParameterAndResult<string, BlockFileAndProgramFileImportResult>
            ImportBlocksAndProgramFromZipCommand { get; set; }
        
        /// <summary>
        /// Yields the same result type as ImportBlocksCommand. The only difference is its
        /// parameter, which is a byte array rather than a string.
        /// </summary>
        public AsyncCommandWithParameterAndResult<byte[], BlockFileImportResult>
            ImportBlocksFromDriveCommand { get; set; }

        public DelegateCommand<string> SaveToZipCommand { get; set; }
        public DelegateCommand<string> OpenDiagramBinaryCommand { get; set; }
        public DelegateCommand StartEditingCommand { get; set; }
        public DelegateCommand DownloadToDriveCommand { get; set; }
        public DelegateCommand StartProgramCommand { get; set; }
        public DelegateCommand EraseProgramCommand { get; set; }

        /// <summary>
        /// Like the other simple setters here, this one raises the notification on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public Brush CurrentBlockCountColor
        {
            get => currentBlockBrush;
            set
            {
                currentBlockBrush = value;
                OnPropertyChanged(nameof(CurrentBlockCountColor));
            }
        }

        public int CurrentBlockCount
        {
            get => currentBlockCount;
            set
            {
                currentBlockCount = value;
                OnPropertyChanged(nameof(CurrentBlockCount));
            }
        }

        public int MaxBlockCount
        {
            get => maxBlockCount;
            set
            {
                maxBlockCount = value;
                OnPropertyChanged(nameof(MaxBlockCount));
            }
        }

        public string DownloadButtonToolTip
        {
            get => downloadButtonToolTip;
            set
            {
                downloadButtonToolTip = value;
                OnPropertyChanged(nameof(DownloadButtonToolTip));
            }
        }

        public Visibility BlockCountIndicatorVisibility
        {
            get => blockCountIndicatorVisibility;
            set
            {
                blockCountIndicatorVisibility = value;
                OnPropertyChanged(nameof(BlockCountIndicatorVisibility));
            }
        }

        public FlowDocument SelectedElementDocument
        {
            get => selectedElementDocument;
            set
            {
                selectedElementDocument = value;
                OnPropertyChanged(nameof(SelectedElementDocument));
            }
        }

        public bool PrintingMode
        {
            get => printingMode;
            set
            {
                printingMode = value;
                OnPropertyChanged(nameof(PrintingMode));
            }
        }

        /// <summary>
        /// The WorkMode notification is raised before UpdateWorkModeState runs. Listeners therefore
        /// already see the new mode when the host refresh and the enable or disable message happen.
        /// </summary>
        public ApWorkMode WorkMode
        {
            get => workMode;
            set
            {
                workMode = value;
                OnPropertyChanged(nameof(WorkMode));
                UpdateWorkModeState();
            }
        }

        /// <summary>
        /// Applies the current mode to dependent parts. It refreshes the host, has the open-binary
        /// command's CanExecute evaluated again, and publishes exactly one UI message addressed by
        /// the drive's channel and node.
        /// </summary>
        private void UpdateWorkModeState()
        {
            // The null-conditional call skips the refresh when no host is assigned yet, such as
            // when the mode is set during construction.
            SequenceHost?.Refresh();

            // This may also run before the command exists, so the call is null-guarded. Raising
            // the event makes bound controls ask CanExecute again under the new mode.
            OpenDiagramBinaryCommand?.RaiseCanExecuteChanged();

            // Reads WorkMode rather than the parameter-less field, which goes through the same
            // volatile field the setter just wrote.
            switch (WorkMode)
            {
                // Upload and Download share one branch: both publish DisableUserInterfaceMessage.
                // Any other mode falls to the default branch and publishes
                // EnableUserInterfaceMessage, so even a repeated assignment of the same mode
                // republishes its message.
                case ApWorkMode.Upload:
                case ApWorkMode.Download:
                    {
                        Messager.Instance.Publish(new DisableUserInterfaceMessage(DriveSettings.Channel, DriveSettings.DriveNode));
                        break;
                    }
                default:
                    {
                        Messager.Instance.Publish(new EnableUserInterfaceMessage(DriveSettings.Channel, DriveSettings.DriveNode));
                        break;
                    }
            }
        }

        public bool SequenceProgrammingSupported
        {
            get => sequenceProgrammingSupported;
            set
            {
                sequenceProgrammingSupported = value;
                OnPropertyChanged(nameof(SequenceProgrammingSupported));
            }
        }

        public bool IsMaximized
        {
            get => isMaximized;
            set
            {
                isMaximized = value;
                OnPropertyChanged(nameof(IsMaximized));
            }
        }

        /// <summary>
        /// Backs both expander properties through one field.
        /// </summary>
        public bool BaseProgramExpanderIsExpanded
        {
            get => baseProgramExpanderIsExpanded;
            set
            {
                baseProgramExpanderIsExpanded = value;
                OnPropertyChanged(nameof(BaseProgramExpanderIsExpanded));
                // SequenceProgramExpanderIsExpanded is derived from this field, so its
                // notification is raised here too. Without it, the sequence expander's binding
                // would not update when the base expander changes.
                OnPropertyChanged(nameof(SequenceProgramExpanderIsExpanded));
            }
        }

        public bool SequenceProgramExpanderIsExpanded
        {
            // Always the inverse of the base expander, so the two are never expanded or collapsed
            // together. For example, setting this to true stores false in the base field, and both
            // notifications fire from the base setter.
            get => !BaseProgramExpanderIsExpanded;
            set => BaseProgramExpanderIsExpanded = !value;
        }
    }
}
