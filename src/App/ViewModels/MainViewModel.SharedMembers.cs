/*
 * Fields, command checks and helpers that the other parts of the main view model share. The
 * CanExecute methods combine the drive's connection state, its writing lock and WorkMode to enable
 * or disable commands. Several methods refresh the user interface after they change state, such as
 * setting the writing lock, entering the error state or recounting blocks. Cleanup must run before
 * the view model is dropped, because it removes the handlers held by the UndoRedoManager
 * singleton. The program-file helpers decide which zip entries count as program binaries or
 * metadata.
 */
using System;
using System.Globalization;
using System.Linq;
using Dravevio.NextGenAP.Controls;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Core.Models;
using Ionic.Zip;
using Microsoft.Practices.Prism.Commands;
using DriveAccessibility = Core.Lib.BaseClass.DriveAccessibility;

namespace Dravevio.NextGenAP.App.ViewModels
{
    /// <summary>
    /// Main view model: the fields and helpers that the other parts share.
    /// </summary>
    public partial class MainViewModel
    {
        #region Fields

        private SequenceStateElement activeState;
        private DelegateCommand undoCommand;
        private DelegateCommand redoCommand;
        /// <summary>
        /// Read by the download check and by the block counter's description; while it is true,
        /// download stays disabled.
        /// </summary>
        private bool isBlockCountExceeded;
        /// <summary>
        /// A limit of zero selects the calculation-error text, whatever isBlockCountExceeded says.
        /// </summary>
        private uint blockLimit;
        private uint availableDriveMemorySize;
        private uint blockSourceId;
        private byte[] blockFileContent;
        private readonly string metadataFileName;
        private bool upperAreaWasMaximized;
        private string blockCountDescription;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the description of the block count shown in the block counter's tool tip.
        /// </summary>
        public string BlockCountDescription
        {
            get => blockCountDescription;
            // Raises PropertyChanged on every assignment, even when the text is unchanged.
            private set
            {
                blockCountDescription = value;
                OnPropertyChanged(nameof(BlockCountDescription));
            }
        }

        /// <summary>
        /// Sets the accessibility that the drive reports for writing.
        /// </summary>
        private DriveAccessibility LockDriveAccessibility
        {
            // Write-only. It stores the value, then runs DriveAccessibilityChanged and
            // RefreshUserInterface in that order, so the refresh already sees the new
            // accessibility.
            set
            {
                driveAccessibility = value;
                DriveAccessibilityChanged();
                RefreshUserInterface();
            }
        }

        #endregion

        #region Initialization

        private void InitializeSettings()
        {
            // Channel and node start at -1. Both versions take the first supported engine version,
            // which is 1 with the current table.
            DriveSettings.Channel = -1;
            DriveSettings.DriveNode = -1;
            DriveSettings.ProgramVersion = Constants.SupportedApEngineVersions[0];
            DriveSettings.ApEngineVersion = Constants.SupportedApEngineVersions[0];
            InitializeNotifications();
        }

        private void AttachSequenceHost(SequenceHost sequenceHost)
        {
            sequenceHost.Loaded += (sender, e) =>
            {
                // WPF can raise Loaded more than once, for example each time the host is added to
                // the tree again. This check runs OnSequenceHostLoaded only while there is no base
                // state.
                if (BaseState == null)
                {
                    OnSequenceHostLoaded(sequenceHost);
                }
            };
            // These lambdas are never removed, so the host keeps the view model alive for as long
            // as the host lives.
            sequenceHost.SelectionChanged += (sender, e) => OnActiveHostChanged();
        }

        private void InitializeBaseState(SequenceStateElement state)
        {
            state.SequenceHost = SequenceHost;
            // Order 0 marks the base state; sequence states use 1 to n.
            state.Order = 0;
        }

        private void InitializeSequenceState(SequenceStateElement state)
        {
            state.SequenceHost = SequenceHost;
        }

        private void UpgradeSequence(SequenceStateElement state, SequenceHost sequenceHost)
        {
            // Unlike InitializeSequenceState, this uses the host passed in rather than the
            // SequenceHost property.
            state.SequenceHost = sequenceHost;
        }

        public override void Cleanup()
        {
            // Handlers are removed before base.Cleanup runs. Otherwise the UndoRedoManager
            // singleton would keep the view model alive and keep calling it.
            UnsubscribeMessages();
            DetachUndoRedoEventListener();
            base.Cleanup();
        }

        private void DetachUndoRedoEventListener()
        {
            UndoRedoManager.Instance.UndoStackChanged -= UndoOnChanged;
            UndoRedoManager.Instance.RedoStackChanged -= RedoOnChanged;
            UndoRedoManager.Instance.HistoryCleared -= HandleSequenceHostContextChanged;
        }

        #endregion

        #region Command states

        private bool CanUndo()
        {
            return UndoRedoManager.Instance.CanUndo;
        }

        private bool CanRedo()
        {
            return UndoRedoManager.Instance.CanRedo;
        }

        private bool CanOpenDiagramBinary(string fileName)
        {
            // Opening is blocked only during Upload, Download and Running, so Unknown and
            // Disconnected still allow it.
            return WorkMode != ApWorkMode.Upload && WorkMode != ApWorkMode.Download && WorkMode != ApWorkMode.Running;
        }

        private bool StartEditingCommand_CanExecute()
        {
            // Needs an active drive work mode that can write, a writable drive, a known and
            // connected WorkMode, and a mode other than EditMode.
            return IsDriveWorkModeActive() && CanWriteToDrive() && driveAccessibility.IsWritable() && IsWorkModeValid() && WorkMode != ApWorkMode.EditMode;
        }

        private bool StartDownloadCommand_CanExecute()
        {
            // Same drive checks as editing, but only inside EditMode and only while the block
            // count is within the limit.
            return IsDriveWorkModeActive() && CanWriteToDrive() && driveAccessibility.IsWritable() && !isBlockCountExceeded && WorkMode == ApWorkMode.EditMode;
        }

        private bool StartProgramCommand_CanExecute()
        {
            // Unlike editing, download and erase, this does not check the drive's writing lock; it
            // only needs the Stopped mode.
            return IsDriveWorkModeActive() && CanWriteToDrive() && WorkMode == ApWorkMode.Stopped;
        }

        private bool BtnEraseProgramCanExecute()
        {
            // Erasing is allowed only in Stopped or EditMode.
            return IsDriveWorkModeActive() && CanWriteToDrive() && driveAccessibility.IsWritable() && (WorkMode == ApWorkMode.Stopped || WorkMode == ApWorkMode.EditMode);
        }

        private bool IsSequenceLoaded()
        {
            return SequenceHost != null && BaseState != null;
        }

        private bool IsWorkModeValid()
        {
            return WorkMode != ApWorkMode.Unknown && WorkMode != ApWorkMode.Disconnected;
        }

        private void SetErrorState()
        {
            // Unknown makes IsWorkModeValid false, which disables editing. Value updates stop
            // before the refresh, so the refresh no longer sees running updates.
            WorkMode = ApWorkMode.Unknown;
            StopBackgroundWorkerForValueUpdates();
            RefreshUserInterface();
        }

        #endregion

        #region Diagram

        private void DeselectAllSequences()
        {
            SequenceHost.UnselectAll();
            ClearAllHighlightedSteps();
        }

        private void UnselectAllElements()
        {
            // The base state is scanned along with the sequence states. The filter drops a null
            // BaseState and any state without a diagram.
            foreach (SequenceStateElement state in SequenceHost.GetSequenceStates().Concat(new[] { BaseState }).Where(s => s?.DiagramHost != null))
            {
                foreach (BaseElement element in state.DiagramHost.Elements.OfType<BaseElement>())
                {
                    element.IsSelected = false;
                }
            }
        }

        private void UpdateAvailableItems()
        {
            Messager.Publish(new DiagramOutputListChangedMessage());
            UpdateBlockCountVisibilityAndColor();
        }

        private void clearProgram()
        {
            // BaseState and its diagram may be null here, but SequenceHost must be set.
            // UpdateAvailableItems then publishes the output list change and refreshes the block
            // counter.
            BaseState?.DiagramHost?.Elements.Clear();
            SequenceHost.Elements.Clear();
            AvailableStateTransitionOutputs.Clear();
            UpdateAvailableItems();
        }

        private void EmitFileOpenedEvent()
        {
            Messager.Publish(new DiagramLoadFinishedMessage());
        }

        private uint[] GetBlockIdsForValueUpdates()
        {
            var diagramHost = ActiveSequenceState?.DiagramHost;
            // Gives an empty array when there is no active state or it has no diagram, so callers
            // never get null.
            return diagramHost == null ? new uint[0] : diagramHost.GetBlockElements().Select(block => block.BlockId).ToArray();
        }

        #endregion

        #region Block count

        private void UpdateBlockCountDescription()
        {
            // The key is chosen in order: a zero limit gives BlockCountCalculationError, then an
            // exceeded count gives BlockCountExceeded, and anything else gives
            // BlockCountNotExceeded. The download command is then re-evaluated because its check
            // depends on the count.
            BlockCountDescription = LocalizationProvider.GetString(blockLimit == 0 ? "BlockCountCalculationError" : isBlockCountExceeded ? "BlockCountExceeded" : "BlockCountNotExceeded");
            DownloadToDriveCommand?.RaiseCanExecuteChanged();
        }

        private void RaiseBlockCountPropertiesChanged()
        {
            OnPropertyChanged(nameof(CurrentBlockCount));
            OnPropertyChanged(nameof(MaxBlockCount));
            OnPropertyChanged(nameof(BlockCountIndicatorVisibility));
        }

        #endregion

        #region Program files

        private bool IsUnsupportedEntry(ZipEntry entry)
        {
            // Only files under the Programs/ folder are accepted, and the match is case-sensitive.
            // Programs/a.nrg passes; programs/a.nrg, Other/a.nrg and directory entries do not.
            return entry.IsDirectory || !entry.FileName.StartsWith(Constants.ProgramDirName + "/");
        }

        private bool IsProgramFileEntry(ZipEntry entry)
        {
            // Programs/a.nrg and Programs/a.xml count as program files; Programs/a.txt does not.
            return !IsUnsupportedEntry(entry) && (entry.FileName.EndsWith(Constants.ProgramFileExtension) || entry.FileName.EndsWith(Constants.ProgramMetadataFileExtension));
        }

        private bool IsSameOrNewerDeprecationDate(string applicationDate, string programDate)
        {
            // A null or empty program date passes without parsing. Otherwise both dates are parsed
            // with the invariant culture, and an unparseable one throws FormatException. The
            // result is true when the application date is the same as or later than the program
            // date.
            return string.IsNullOrEmpty(programDate) || DateTime.Parse(applicationDate, CultureInfo.InvariantCulture) >= DateTime.Parse(programDate, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
