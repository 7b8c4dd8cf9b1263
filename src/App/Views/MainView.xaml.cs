/*
 * Hosts the program editor: a WPF user control that MEF exports as a non-shared IView. It builds
 * its MainViewModel around the SequenceHost declared in XAML and sets grouping and sorting on the
 * input, output, block and state-output lists. It then listens to messenger messages, each
 * filtered to this view's device by channel and drive node. The user's open, save and import
 * actions pass through file dialogs into view-model commands. Drive accessibility decides the Run
 * and Restore tooltips. The two stored group names decide which group expanders open as they load.
 * DisposeView, reached through IView.Dispose or IDisposable, removes the handlers and releases the
 * view model.
 */
using Dravevio.NextGenAP.App.Messages;
using Dravevio.NextGenAP.App.ViewModels;
using Dravevio.NextGenAP.Controls;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.Hosts.CustomAdorners;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.NumericDiagramOutputs;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.Models.DropInfos;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Core.Messages.DriveConnection;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.BaseClass;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.Localization;
using Core.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using LocalizationKeys = Dravevio.NextGenAP.App.Localization.Resources;

namespace Dravevio.NextGenAP.App.Views
{
    [Export(typeof(IView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MainView : UserControl, IView, IMainView, IDisposable
    {
        #region Fields

        /// <summary>
        /// Backing field for HasFocus; only a true assignment has side effects on the shared host
        /// helpers.
        /// </summary>
        private bool hasFocus;

        /// <summary>
        /// Still holds the previous value while ActivityChanged is decided, because the setter
        /// assigns it only after raising the event.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// Created in the constructor around SequenceHost, then set as DataContext. DisposeView
        /// cleans it up and sets it to null.
        /// </summary>
        private MainViewModel _mainViewModel;

        /// <summary>
        /// Group name from the latest ExpandInputExpanderMessage for this device. It stays set
        /// until the next such message and is read each time an input group expander loads.
        /// </summary>
        private string inputExpanderNameForInitialScrolling;

        /// <summary>
        /// Group name from the latest ExpandOutputExpanderMessage for this device. It is read each
        /// time an output group expander loads.
        /// </summary>
        private string outputExpanderNameForInitialScrolling;

        /// <summary>
        /// Accessibility last reported by a DriveWritingLockMessage for this device, starting as
        /// Unlocked. UpdateControl casts it to bool: true shows the localized tooltips on Run and
        /// Restore, false shows its Description text instead.
        /// </summary>
        private DriveAccessibility _driveAccessibility;

        #endregion

        #region Events 

        /// <summary>
        /// Raised from the IsActive setter on the dispatcher thread, and only when the assigned
        /// value differs from the stored one.
        /// </summary>
        public event EventHandler<ContentActiveEventArgs> ActivityChanged;

        #endregion


        #region Properties 

        /// <summary>
        /// Reading this property is the disposal call: the getter runs DisposeView and returns
        /// null. Any value assigned to it is discarded.
        /// </summary>
        Func<object> IView.Dispose
        {
            get
            {
                DisposeView();
                return null;
            }

            set
            {
            }
        }

        /// <summary>
        /// Forwards to the control's own DataContext. Assigning through the interface replaces the
        /// binding source and the object the button handlers cast to MainViewModel, but
        /// _mainViewModel keeps its old reference.
        /// </summary>
        object IView.DataContext
        {
            get
            {
                return DataContext;
            }

            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Setting true points the shared sequence-host and diagram-host helpers at this view.
        /// Setting false only stores the flag, so the helpers keep the hosts set last.
        /// </summary>
        public bool HasFocus
        {
            get
            {
                return hasFocus;
            }

            set
            {
                hasFocus = value;

                if (!value)
                {
                    return;
                }

                // Registers this view's sequence host before choosing a diagram host, so both
                // helpers refer to the same view.
                SequenceHostHelper.Resolve().SetHost(SequenceHost);

                // The active sequence state's diagram host wins. The base program's diagram host
                // is used only when no state is active. With neither, the diagram helper is left
                // unchanged.
                if (SequenceHost.ActiveSequenceState != null)
                {
                    DiagramHostHelper.Resolve().SetHost(SequenceHost.ActiveSequenceState.DiagramHost);
                }
                else if (SequenceHost.BaseProgramSequenceState != null)
                {
                    DiagramHostHelper.Resolve().SetHost(SequenceHost.BaseProgramSequenceState.DiagramHost);
                }
            }
        }

        /// <summary>
        /// Get if the mainview has been activated
        /// </summary>
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            // The event is raised before isActive is written, so handlers still see the old
            // IsActive value through the getter.
            set
            {
                // Only invoke event when the value set to this property changes.
                Action raiseActivityChanged = () =>
                {
                    // Compares against the old field value. Example: with isActive false,
                    // assigning true fires the event with IsActive true, and assigning true again
                    // fires nothing.
                    if (ActivityChanged != null && isActive != value)
                    {
                        ActivityChanged.Invoke(this, new ContentActiveEventArgs { IsActive = value });
                    }
                };

                // Off the UI thread, Dispatcher.Invoke blocks until the lambda has run there.
                // Subscribers therefore always run on the UI thread, and the event is raised
                // before isActive changes.
                if (Dispatcher.CheckAccess())
                {
                    raiseActivityChanged();
                }
                else
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, raiseActivityChanged);
                }

                isActive = value;
            }
        }

        /// <summary>
        /// Get module name
        /// </summary>
        public string ModuleName
        {
            // Looked up from the localization manager on every read, so it follows the current
            // language; the setter ignores values.
            get
            {
                return LocalizationManager.Instance[LocalizationKeys.MODULE_NAME];
            }
            set
            {
            }
        }

        public Func<object> ReconnectDataSource { get; set; }

        #endregion

        /// <summary>
        /// The order matters: InitializeComponent creates the named elements, including
        /// SequenceHost, which the view model, the list setup and UpdateControl all use.
        /// </summary>
        public MainView()
        {
            // Set before UpdateControl so the first pass gives Run and Restore their localized
            // tooltips.
            _driveAccessibility = DriveAccessibility.Unlocked;

            InitializeComponent();

            _mainViewModel = new MainViewModel(SequenceHost);
            DataContext = _mainViewModel;

            // Returns without change if no localization provider exists yet; language changes are
            // only followed once Loaded has subscribed.
            UpdateControl();

            // Items are grouped by their Group property, then sorted by DisplayName and, only for
            // equal display names, by OrderInGroup. Example: "B" with order 1 and "A" with order 2
            // list as A then B.
            if (InputsItemsControl.Items.GroupDescriptions != null)
            {
                InputsItemsControl.Items.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
            }
            InputsItemsControl.Items.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            InputsItemsControl.Items.SortDescriptions.Add(new SortDescription("OrderInGroup", ListSortDirection.Ascending));

            if (OutputItemsControl.Items.GroupDescriptions != null)
            {
                OutputItemsControl.Items.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
            }
            OutputItemsControl.Items.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            OutputItemsControl.Items.SortDescriptions.Add(new SortDescription("OrderInGroup", ListSortDirection.Ascending));

            if (BlockItemsControl.Items.GroupDescriptions != null)
            {
                BlockItemsControl.Items.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
            }
            BlockItemsControl.Items.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            BlockItemsControl.Items.SortDescriptions.Add(new SortDescription("OrderInGroup", ListSortDirection.Ascending));

            if (StateTransitionOutputItemsControl.Items.GroupDescriptions != null)
            {
                StateTransitionOutputItemsControl.Items.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
            }
            StateTransitionOutputItemsControl.Items.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            StateTransitionOutputItemsControl.Items.SortDescriptions.Add(new SortDescription("OrderInGroup", ListSortDirection.Ascending));

            // Returns at once if the output list has no ItemsSource yet; later messages and
            // selection changes run it again.
            FillOutputData();

            // Nine subscriptions are made here and removed together in TearDown.
            // DiagramOutputListChangedMessage is also dropped on Unloaded and re-added on Loaded.
            Messager.Instance.Subscribe<DiagramOutputListChangedMessage>(ActionDiagramOutputListChanged);
            Messager.Instance.Subscribe<EnableUserInterfaceMessage>(ActionEnableUserInterface);
            Messager.Instance.Subscribe<DisableUserInterfaceMessage>(ActionDisableUserInterface);
            Messager.Instance.Subscribe<UpdateUserInterfaceMessage>(ActionUpdateUserInterface);
            Messager.Instance.Subscribe<SaveToFileMessage>(ActionSaveToFile);
            Messager.Instance.Subscribe<PathCalculationFailedMessage>(ActionPathCalculationFailed);
            Messager.Instance.Subscribe<ExpandInputExpanderMessage>(ActionExpandInputExpander);
            Messager.Instance.Subscribe<ExpandOutputExpanderMessage>(ActionExpandOutputExpander);
            Messager.Instance.Subscribe<DriveWritingLockMessage>(ActionDriveWritingLock);

            // Drop is wired to the leave handler, so the hover highlight is cleared whether the
            // dragged element leaves the output list or is dropped on it.
            OutputItemsControl.DragEnter += ItemsControlOnDragEnter;
            OutputItemsControl.DragLeave += ItemsControlOnDragLeave;
            OutputItemsControl.Drop += ItemsControlOnDragLeave;

            // The Loaded and Unloaded handlers attach and detach the language subscription and the
            // output-list message as the view enters and leaves the visual tree.
            Loaded += MainView_Loaded;
            Unloaded += MainView_OnUnloaded;
        }

        /// <summary>
        /// Provides the underlying visuals for this control as a <see cref="UserControl"/>.
        /// Use this option to set WPF specific properties such as DataContext.
        /// </summary>
        /// <returns>The visual representing this control.</returns>
        public UserControl ToUserControl()
        {
            // Returns the instance itself, so the host sets WPF properties on this control
            // directly.
            return this;
        }

        /// <summary>
        /// Both disposal routes, this one and the IView.Dispose getter, end in DisposeView.
        /// </summary>
        void IDisposable.Dispose()
        {
            DisposeView();
        }

        /// <summary>
        /// Releases event handlers, message subscriptions and the view model.
        /// </summary>
        private void DisposeView()
        {
            // Detaches the same three drag handlers the constructor attached, including the leave
            // handler registered for Drop.
            if (OutputItemsControl != null)
            {
                OutputItemsControl.DragEnter -= ItemsControlOnDragEnter;
                OutputItemsControl.DragLeave -= ItemsControlOnDragLeave;
                OutputItemsControl.Drop -= ItemsControlOnDragLeave;
            }

            Loaded -= MainView_Loaded;
            Unloaded -= MainView_OnUnloaded;

            // Mirrors the Unloaded handler in case the view is disposed while still loaded.
            if (InstanceContainer.Localization != null)
            {
                InstanceContainer.Localization.LanguageChanging -= LangaugeChanged;
            }

            // Runs while _mainViewModel is still set, because TearDown asks the view model to
            // unsubscribe its own messages.
            TearDown();

            // The view model is cleaned up, its value-update worker is stopped, and only then is
            // it disposed.
            if (_mainViewModel != null)
            {
                _mainViewModel.Cleanup();
                _mainViewModel.StopBackgroundWorkerForValueUpdates();
                _mainViewModel.Dispose();
            }

            // A second DisposeView call finds null here and skips the view-model block, though it
            // still removes handlers and subscriptions again.
            _mainViewModel = null;
        }

        /// <summary>
        /// Removes exactly the nine messenger subscriptions the constructor made, then the view
        /// model's own.
        /// </summary>
        private void TearDown()
        {
            Messager.Instance.Unsubscribe<DiagramOutputListChangedMessage>(ActionDiagramOutputListChanged);
            Messager.Instance.Unsubscribe<EnableUserInterfaceMessage>(ActionEnableUserInterface);
            Messager.Instance.Unsubscribe<DisableUserInterfaceMessage>(ActionDisableUserInterface);
            Messager.Instance.Unsubscribe<UpdateUserInterfaceMessage>(ActionUpdateUserInterface);
            Messager.Instance.Unsubscribe<SaveToFileMessage>(ActionSaveToFile);
            Messager.Instance.Unsubscribe<PathCalculationFailedMessage>(ActionPathCalculationFailed);
            Messager.Instance.Unsubscribe<ExpandInputExpanderMessage>(ActionExpandInputExpander);
            Messager.Instance.Unsubscribe<ExpandOutputExpanderMessage>(ActionExpandOutputExpander);
            Messager.Instance.Unsubscribe<DriveWritingLockMessage>(ActionDriveWritingLock);

            _mainViewModel?.UnsubscribeMessages();
        }

        /// <summary>
        /// Attached to LanguageChanging on Loaded; re-applies every localized text and tooltip.
        /// </summary>
        private void LangaugeChanged(object sender, LanguageChangedEventArgs e)
        {
            UpdateControl();
        }

        /// <summary>
        /// Update tooltips, texts and headers of the controls.
        /// </summary>
        private void UpdateControl()
        {
            // Rewrites every caption and tooltip from the current language; does nothing while no
            // provider is available.
            LocalizationProvider localization = InstanceContainer.Localization;

            if (localization == null)
            {
                return;
            }

            // Run and Restore tooltips depend on the drive lock; all other texts below are set the
            // same way in either case.
            if ((bool)_driveAccessibility)
            {
                RunProgramButton.ToolTip = localization.GetTranslation(this, LocalizationKeys.RUN_PROGRAM);
                RestoreButton.ToolTip = localization.GetTranslation(this, LocalizationKeys.RESTORE_FILE);
            }
            else
            {
                RunProgramButton.ToolTip = _driveAccessibility.Description;
                RestoreButton.ToolTip = _driveAccessibility.Description;
            }

            // Some entries are looked up by literal key strings, the rest by LocalizationKeys
            // constants.
            InDriveTab.Content = localization.GetTranslation(this, "Drive");
            DownloadButtonTextBlock.Text = localization.GetTranslation(this, LocalizationKeys.DOWNLOAD_FILE);
            EditButtonTextBlock.Text = localization.GetTranslation(this, LocalizationKeys.EDIT_FILE);
            OnPcTab.Content = localization.GetTranslation(this, "OnPC");
            ToolbarExpander.Header = localization.GetTranslation(this, LocalizationKeys.TOOLBAR);
            UndoButton.ToolTip = localization.GetTranslation(this, LocalizationKeys.UNDO_CHANGE);
            UndoButtonTextBlock.Text = localization.GetTranslation(this, LocalizationKeys.UNDO);
            RedoButton.ToolTip = localization.GetTranslation(this, LocalizationKeys.REDO_CHANGE);
            RedoButtonTextBlock.Text = localization.GetTranslation(this, LocalizationKeys.REDO);
            OpenButton.ToolTip = localization.GetTranslation(this, LocalizationKeys.OPNE_FILE);
            OpenButtonTextBlock.Text = localization.GetTranslation(this, LocalizationKeys.OPNE_FILE);
            SaveButton.ToolTip = localization.GetTranslation(this, LocalizationKeys.SAVE_FILE);
            SaveButtonTextBlock.Text = localization.GetTranslation(this, LocalizationKeys.SAVE_FILE);
            RunProgramButtonTextBlock.Text = localization.GetTranslation(this, LocalizationKeys.RUN_PROGRAM);
            RestoreButtonTextBlock.Text = localization.GetTranslation(this, LocalizationKeys.RESTORE_FILE);
            ImportBlocksButton.ToolTip = localization.GetTranslation(this, LocalizationKeys.IMPORT_BLOCKS);
            ImportBlocksButtonTextBlock.Text = localization.GetTranslation(this, LocalizationKeys.IMPORT_BLOCKS);
            SequenceStateExpander.Header = localization.GetTranslation(this, LocalizationKeys.STATES);
            BlockExpander.Header = localization.GetTranslation(this, "Blocks");
            InputExpander.Header = localization.GetTranslation(this, "Inputs");
            BaseProgramExpander.Header = localization.GetTranslation(this, LocalizationKeys.BASSE_PROGRAM);
            SequenceProgramExpander.Header = localization.GetTranslation(this, LocalizationKeys.FUNCTION_PROGRAM);
            StateOutputExpander.Header = localization.GetTranslation(this, LocalizationKeys.STATE_OUTPUTS);
            OutputExpander.Header = localization.GetTranslation(this, LocalizationKeys.OUTPUTS);
            InspectorExpander.Header = localization.GetTranslation(this, LocalizationKeys.INSPECTOR);
        }

        /// <summary>
        /// Updates the used status of the outputs listed in the output expanders.
        /// </summary>
        private void FillOutputData()
        {
            // Recomputes IsUsed for the listed outputs. A base-program pass comes first; a
            // sequence pass may then mark transition outputs used. Nothing happens while the
            // output list has no items source.
            if (OutputItemsControl.ItemsSource == null)
            {
                return;
            }

            // Collects outputs from both the output list and the state-transition list so one pass
            // updates all of them.
            var outputs = new List<DiagramOutputElementViewModel>();

            foreach (var item in OutputItemsControl.ItemsSource)
            {
                if (item is DiagramOutputElementViewModel output)
                {
                    // Parameter outputs are left out, so this method never changes their IsUsed
                    // flag.
                    var elementType = output.Element.GetType();

                    if (elementType == typeof(ParameterBooleanDiagramOutput) ||
                        elementType == typeof(ParameterNumericDiagramOutput))
                    {
                        continue;
                    }

                    outputs.Add(output);
                }
            }

            // The state-transition list is optional; its outputs are added without type filtering.
            if (StateTransitionOutputItemsControl?.ItemsSource != null)
            {
                foreach (var item in StateTransitionOutputItemsControl.ItemsSource)
                {
                    if (item is DiagramOutputElementViewModel output)
                    {
                        outputs.Add(output);
                    }
                }
            }

            // Without a base program diagram, every collected output is unused and the sequence
            // pass is skipped.
            if (BaseProgramDiagramHostHolder.Content == null)
            {
                outputs.ForEach(x => x.IsUsed = false);
                return;
            }

            // Outputs existing in the base program diagram are used.
            var usedOutputs = ((DiagramHost)BaseProgramDiagramHostHolder.Content).GetAllDiagramOutputElements().ToList();
            // Matching is by DisplayName, not by object. Example: if the diagram holds an output
            // named "X", every listed output named "X" becomes used, even a different instance.
            outputs.ForEach(x => x.IsUsed = usedOutputs.Any(o => o.DisplayName == x.DisplayName));

            // Without an active sequence state, the base-program result stands as is.
            if (SequenceHost == null || SequenceHost.ActiveSequenceState == null)
            {
                return;
            }

            var activeState = SequenceHost.ActiveSequenceState;

            foreach (var output in outputs)
            {
                // Only state-transition outputs can be promoted here; other outputs keep the
                // base-program result.
                var transitionOutput = output.Element as StateTransitionDiagramOutput;
                if (transitionOutput == null)
                {
                    continue;
                }

                // Within a sequence only the transitions of the active state count.
                if (activeState.Order > 0 && !transitionOutput.ParentState.Equals(activeState))
                {
                    continue;
                }

                // Only ever sets true, never resets. Example: with an active state of Order 2, a
                // transition owned by another state keeps its base-program flag; with an active
                // state of Order 0, every transition output becomes used.
                output.IsUsed = true;
            }
        }

        /// <summary>
        /// Shows the import blocks button.
        /// </summary>
        public void ShowImportBlocksButton()
        {
            // Besides showing the button, flags the view model as running standalone.
            ImportBlocksButton.Visibility = Visibility.Visible;
            _mainViewModel.StandaloneApp = true;
        }

        /// <summary>
        /// Asks the user and saves the program to a file when in edit or demo mode.
        /// </summary>
        public void SaveFile()
        {
            // Outside edit and demo mode the call does nothing. Otherwise the user must confirm a
            // warning box, and any answer but No opens the save dialog.
            if (_mainViewModel.WorkMode != ApWorkMode.Edit && _mainViewModel.WorkMode != ApWorkMode.Demo)
            {
                return;
            }

            if (MessageBox.Show(LocalizationManager.Instance[this, LocalizationKeys.SAVE_ONLY_POSSIBLE_NO_EMERGENCY], LocalizationManager.Instance[this, LocalizationKeys.MODULE_NAME],
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.No)
            {
                AskForSave();
            }
        }

        private void AskForSave()
        {
            // The short date depends on the current culture. Characters not allowed in file names,
            // such as '/', become '_'.
            var currentDate = new StringBuilder(DateTime.Now.ToShortDateString());
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                currentDate.Replace(invalidChar, '_');
            }

            // The drive name is used as the default file name when it is not null, even if empty.
            // Otherwise a dated name is built, and every '.' and ' ' in it becomes '-'.
            var fileName = _mainViewModel.DriveSettings.DriveName;
            if (fileName == null)
            {
                fileName = string.Format("FuctionProgram_{0}", currentDate).Replace(".", "-").Replace(" ", "-");
            }

            // Offers the same .zip and .iomz filters as the open dialog, with .zip as the default
            // extension.
            var saveDialog = new SaveFileDialog
            {
                DefaultExt = ".zip",
                Filter = "APwork Files|*.zip|APpro Files|*.iomz|All Files|*.*",
                FileName = fileName
            };

            // Display the save dialog box
            bool? result = saveDialog.ShowDialog(Application.Current.MainWindow);

            // Only an explicit OK continues; Cancel or a null result leaves the program unsaved.
            // The chosen path then goes to the save command of the current DataContext.
            if (result != true)
            {
                return;
            }

            ((MainViewModel)DataContext).SaveToZipCommand.Execute(saveDialog.FileName);
        }

        #region Event Handling 

        /// <summary>
        /// Highlights the output the dragged element is over.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ItemsControlOnDragEnter(object sender, DragEventArgs e)
        {
            // Reacts only to drag data stored as BaseElementDropInfo that is an IoElementDropInfo
            // carrying a BaseIoElement.
            if (e.Data.GetData(typeof(BaseElementDropInfo)) is IoElementDropInfo elementDropInfo &&
                elementDropInfo.Element is BaseIoElement ioElement)
            {
                var dropOnPoint = e.GetPosition(OutputItemsControl);

                // The pointer position, relative to the output list, lets the view model find the
                // output under the pointer. Both the return value and the out value must be
                // non-null before the output is highlighted.
                if (_mainViewModel.GetDiagramOutput(OutputItemsControl, ioElement, dropOnPoint, out DiagramOutputElementViewModel diagramOutput) != null &&
                    diagramOutput != null)
                {
                    diagramOutput.IsHovered = true;
                }
            }
        }

        /// <summary>
        /// Handles removing the hover flag when the element leaves or is dropped.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ItemsControlOnDragLeave(object sender, DragEventArgs e)
        {
            // Clears the hover flag on every listed output first, so no highlight remains even if
            // the pointer has moved between outputs.
            if (e.Data.GetData(typeof(BaseElementDropInfo)) is IoElementDropInfo elementDropInfo &&
                elementDropInfo.Element is BaseIoElement ioElement)
            {
                var dropOnPoint = e.GetPosition(OutputItemsControl);

                foreach (var item in OutputItemsControl.Items.OfType<DiagramOutputElementViewModel>())
                {
                    item.IsHovered = false;
                }

                if (_mainViewModel.GetDiagramOutput(OutputItemsControl, ioElement, dropOnPoint, out DiagramOutputElementViewModel diagramOutput) != null &&
                    diagramOutput != null)
                {
                    diagramOutput.IsHovered = false;
                }
            }
        }

        /// <summary>
        /// Handles the Loaded event of the MainView control.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            // The language subscription is added here and removed on Unloaded, so each load/unload
            // cycle adds and removes one handler.
            if (InstanceContainer.Localization != null)
            {
                InstanceContainer.Localization.LanguageChanging += LangaugeChanged;
            }

            // Removing before re-adding keeps the constructor's subscription and each later Loaded
            // from stacking registrations of the same handler.
            Messager.Instance.Unsubscribe<DiagramOutputListChangedMessage>(ActionDiagramOutputListChanged);
            Messager.Instance.Subscribe<DiagramOutputListChangedMessage>(ActionDiagramOutputListChanged);
        }

        /// <summary>
        /// Handles the Unloaded event of the MainView control.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MainView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Only this message and the language handler are dropped when unloaded; the other
            // messenger subscriptions remain until DisposeView.
            Messager.Instance.Unsubscribe<DiagramOutputListChangedMessage>(ActionDiagramOutputListChanged);

            if (InstanceContainer.Localization != null)
            {
                InstanceContainer.Localization.LanguageChanging -= LangaugeChanged;
            }
        }

        /// <summary>
        /// React to changes of the diagram outputs.
        /// </summary>
        /// <param name="message">The message.</param>
        private void ActionDiagramOutputListChanged(DiagramOutputListChangedMessage message)
        {
            // A changed output list can change which outputs the diagrams use, so the flags are
            // recomputed.
            FillOutputData();
        }

        /// <summary>
        /// React to changes of the selected sequence state.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void SequenceHost_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Which state is active decides which transition outputs count as used, so the flags
            // are recomputed.
            FillOutputData();
        }

        /// <summary>
        /// Handles the action of the "DriveWritingLockMessage"
        /// </summary>
        /// <param name="message">Event message.</param>
        private void ActionDriveWritingLock(DriveWritingLockMessage message)
        {
            // Messages from other devices are ignored; IsCorrectDevice compares the message's
            // channel and drive node with this view's.
            if (!_mainViewModel.IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            // The new accessibility is stored first. UpdateControl touches controls, so it runs
            // through ThreadUtil.ExecuteInUiThread at Normal priority.
            _driveAccessibility = message.Accessibility;
            ThreadUtil.ExecuteInUiThread(UpdateControl, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Shows a single-file open dialog owned by the main window and passes the chosen path to
        /// the view model's open command.
        /// </summary>
        private void OpenButton_OnClick(object sender, RoutedEventArgs e)
        {
            #region Open dialog

            var openDialog = new OpenFileDialog
            {
                DefaultExt = ".zip",
                Filter = "APwork Files|*.zip|APpro Files|*.iomz|All Files|*.*",
                Multiselect = false
            };

            bool? result = openDialog.ShowDialog(Application.Current.MainWindow);

            // Only an explicit OK continues; a cancelled dialog leaves the current program
            // untouched.
            if (result != true)
            {
                return;
            }

            #endregion

            ((MainViewModel)DataContext).OpenDiagramBinaryCommand.Execute(openDialog.FileName);
        }

        private void SaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Unlike SaveFile, the toolbar button checks neither the work mode nor asks for
            // confirmation first.
            AskForSave();
        }

        /// <summary>
        /// Handles the click of the ImportBlocksButton control.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnImportingBlocks(object sender, RoutedEventArgs e)
        {
            // Offers only the .zip and .iomz filters, with no "all files" entry or default
            // extension. The dialog is shown without an owner window.
            var openDialog = new OpenFileDialog
            {
                Filter = "APwork Files|*.zip|APpro Files|*.iomz"
            };

            #region Open dialog

            bool? result = openDialog.ShowDialog();

            // Only an explicit OK continues. The chosen path then goes to the import command of
            // the current DataContext.
            if (result != true)
            {
                return;
            }

            #endregion

            ((MainViewModel)DataContext).ImportBlocksCommand.Execute(openDialog.FileName);
        }

        /// <summary>
        /// Scroll the ScrollViewer horizontally using the mouse scrolling wheel.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void BlockScrollViewer_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Turns vertical wheel input into horizontal scrolling of the block list.
            var scrollViewer = sender as ScrollViewer;

            if (scrollViewer == null)
            {
                return;
            }

            // A positive Delta scrolls three lines left; zero or negative scrolls three lines
            // right.
            if (e.Delta > 0)
            {
                scrollViewer.LineLeft();
                scrollViewer.LineLeft();
                scrollViewer.LineLeft();
            }
            else
            {
                scrollViewer.LineRight();
                scrollViewer.LineRight();
                scrollViewer.LineRight();
            }

            // No further propagation for this event.
            e.Handled = true;
        }

        /// <summary>
        /// Sets the base state when the base program expander is expanded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void BaseProgramExpander_OnExpanded(object sender, RoutedEventArgs e)
        {
            // Makes the base program's sequence state the view model's base state whenever its
            // expander opens.
            if (_mainViewModel == null || _mainViewModel.SequenceHost == null)
            {
                return;
            }

            _mainViewModel.BaseState = _mainViewModel.SequenceHost.BaseProgramSequenceState;
        }

        /// <summary>
        /// Selects the first sequence state when the sequence program expander is expanded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void SequenceProgramExpander_OnExpanded(object sender, RoutedEventArgs e)
        {
            if (_mainViewModel == null || _mainViewModel.SequenceHost == null)
            {
                return;
            }

            // Selects the first SequenceStateElement among the host's items, or null when the host
            // has none.
            _mainViewModel.SelectedSequenceState = _mainViewModel.SequenceHost.Items.OfType<SequenceStateElement>().FirstOrDefault();
        }

        /// <summary>
        /// Handles the SizeChanged event of the MainView control.
        /// Remeasures the sequence host and the diagram hosts of all states.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MainView_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Remeasures the sequence host, the base program diagram host and every state's
            // diagram host, then redraws the active state, so all follow the new size.
            if (_mainViewModel.SequenceHost == null)
            {
                return;
            }

            _mainViewModel.SequenceHost.InvalidateMeasure();

            var baseProgramState = _mainViewModel.SequenceHost.BaseProgramSequenceState;
            if (baseProgramState != null && baseProgramState.DiagramHost != null)
            {
                baseProgramState.DiagramHost.InvalidateMeasure();
            }

            foreach (var state in _mainViewModel.SequenceHost.GetSequenceStates())
            {
                state.DiagramHost?.InvalidateMeasure();
            }

            _mainViewModel.ActiveSequenceState?.InvalidateVisual();
        }

        /// <summary>
        /// Handles the SizeChanged event of the SequenceHost control.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void SequenceHost_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the active state is redrawn; diagram hosts are not remeasured on this event.
            _mainViewModel.ActiveSequenceState?.InvalidateVisual();
        }

        /// <summary>
        /// Refreshes the canvas buttons of the scrolled diagram host.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void DiagramHostScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Acts only when the scroll viewer's content is a ContentPresenter holding a
            // DiagramHost; the canvas-button adorner of that host is refreshed on every scroll
            // change.
            var scrollViewer = sender as ScrollViewer;
            var contentPresenter = scrollViewer?.Content as ContentPresenter;

            if (contentPresenter?.Content is DiagramHost diagramHost)
            {
                CanvasButtonsAdorner.Refresh(diagramHost);
            }
        }

        private void BaseProgramDiagramHostScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The base program's scroll viewer uses the same refresh path as the sequence
            // diagrams.
            DiagramHostScrollViewer_OnScrollChanged(sender, e);
        }

        /// <summary>
        /// Re-enables the same six containers that ActionDisableUserInterface disables; toolbar
        /// buttons are not touched.
        /// </summary>
        private void ActionEnableUserInterface(EnableUserInterfaceMessage message)
        {
            if (!_mainViewModel.IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            InputsItemsControl.IsEnabled = true;
            OutputItemsControl.IsEnabled = true;
            StateTransitionOutputItemsControl.IsEnabled = true;
            BlockItemsControl.IsEnabled = true;
            BaseProgramDiagramHostHolder.IsEnabled = true;
            SequenceProgramDiagramHostHolder.IsEnabled = true;
        }

        /// <summary>
        /// Disables the four item lists and both diagram holders for this device; toolbar buttons
        /// keep their state.
        /// </summary>
        private void ActionDisableUserInterface(DisableUserInterfaceMessage message)
        {
            if (!_mainViewModel.IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            InputsItemsControl.IsEnabled = false;
            OutputItemsControl.IsEnabled = false;
            StateTransitionOutputItemsControl.IsEnabled = false;
            BlockItemsControl.IsEnabled = false;
            BaseProgramDiagramHostHolder.IsEnabled = false;
            SequenceProgramDiagramHostHolder.IsEnabled = false;
        }

        /// <summary>
        /// Goes straight to the save dialog, without the work-mode check and confirmation of
        /// SaveFile.
        /// </summary>
        private void ActionSaveToFile(SaveToFileMessage message)
        {
            if (!_mainViewModel.IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            AskForSave();
        }

        /// <summary>
        /// Informs the user when a connection path could not be calculated in one of the diagrams.
        /// </summary>
        /// <param name="message">Event message.</param>
        private void ActionPathCalculationFailed(PathCalculationFailedMessage message)
        {
            // Checks the sequence states first, then the base program. At most one message box
            // appears, and only when the failing host belongs to this view.
            if (message == null || SequenceHost == null)
            {
                return;
            }

            if (!_mainViewModel.IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            foreach (var state in SequenceHost.GetSequenceStates())
            {
                // Uses Equals against the message's host; the first matching state shows the box
                // and ends the search.
                if (state.DiagramHost != null && message.ConnectionHost != null && state.DiagramHost.Equals(message.ConnectionHost))
                {
                    MessageBox.Show(LocalizationManager.Instance[this, LocalizationKeys.MSGBOX_ERROR_CONNECT_PATH_FAILED]);
                    return;
                }
            }

            // Reached only when no sequence state owns the failing host.
            var baseProgramState = SequenceHost.BaseProgramSequenceState;
            if (baseProgramState == null || baseProgramState.DiagramHost == null || message.ConnectionHost == null)
            {
                return;
            }

            if (baseProgramState.DiagramHost.Equals(message.ConnectionHost))
            {
                MessageBox.Show(LocalizationManager.Instance[this, LocalizationKeys.MSGBOX_ERROR_CONNECT_PATH_FAILED]);
            }
        }

        /// <summary>
        /// Shows the buttons matching the current work mode.
        /// </summary>
        /// <param name="message">Event message.</param>
        private void ActionUpdateUserInterface(UpdateUserInterfaceMessage message)
        {
            // Edit and demo mode show the editing buttons and hide Run. Any other mode shows only
            // Run and Save, so Save is visible in both cases.
            if (!_mainViewModel.IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            if (message.IsEditOrDemoMode)
            {
                UndoButton.Visibility = Visibility.Visible;
                RedoButton.Visibility = Visibility.Visible;
                OpenButton.Visibility = Visibility.Visible;
                SaveButton.Visibility = Visibility.Visible;
                RestoreButton.Visibility = Visibility.Visible;
                RunProgramButton.Visibility = Visibility.Collapsed;
                return;
            }

            RunProgramButton.Visibility = Visibility.Visible;
            SaveButton.Visibility = Visibility.Visible;
            UndoButton.Visibility = Visibility.Collapsed;
            RedoButton.Visibility = Visibility.Collapsed;
            OpenButton.Visibility = Visibility.Collapsed;
            RestoreButton.Visibility = Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Collapses all input group expanders except the one that was expanded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void InputExpander_OnExpanded(object sender, RoutedEventArgs e)
        {
            // Expanded is a routed event, so this acts only when its Source is an ItemsControl.
            // The OriginalSource is the group expander that just opened.
            if (!(e.Source is ItemsControl))
            {
                return;
            }

            // Every Expander below the input expander in the visual tree is visited; a null result
            // means there is nothing to collapse.
            var allExpanders = InputExpander.GetAllVisualChildrenOfType<Expander>();

            if (allExpanders == null)
            {
                return;
            }

            // Process expanders to mutual excluding.
            foreach (Expander expander in allExpanders)
            {
                // Expander equality is by reference, so only the one just opened stays open.
                // Example: with groups A, B and C and A open, opening B collapses A and C.
                if (!expander.Equals(e.OriginalSource))
                {
                    expander.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Collapses all output group expanders except the one that was expanded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OutputExpander_OnExpanded(object sender, RoutedEventArgs e)
        {
            // Acts only when the Expanded event's Source is an ItemsControl; the OriginalSource is
            // the output group expander that opened.
            if (!(e.Source is ItemsControl))
            {
                return;
            }

            // Every Expander below the output expander in the visual tree is visited; a null
            // result means there is nothing to collapse.
            var allExpanders = OutputExpander.GetAllVisualChildrenOfType<Expander>();

            if (allExpanders == null)
            {
                return;
            }

            // Process expanders to mutual excluding.
            foreach (Expander expander in allExpanders)
            {
                // By reference equality, only the output group just opened stays open, and all
                // others collapse.
                if (!expander.Equals(e.OriginalSource))
                {
                    expander.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Handles the react of "ExpandInputExpanderMessage" message.
        /// </summary>
        /// <param name="message">Event message.</param>
        private void ActionExpandInputExpander(ExpandInputExpanderMessage message)
        {
            // Stores the requested group name before scrolling, so input group expanders that load
            // afterwards can read it.
            if (!_mainViewModel.IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            inputExpanderNameForInitialScrolling = message.InputGroupName;
            // Scrolls the input list to its start.
            InputScrollViewer.ScrollToHome();
        }

        /// <summary>
        /// Handles the react of "ExpandOutputExpanderMessage" message.
        /// </summary>
        /// <param name="message">Event message.</param>
        private void ActionExpandOutputExpander(ExpandOutputExpanderMessage message)
        {
            if (!_mainViewModel.IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            // Stores the requested output group name before scrolling, so output group expanders
            // that load afterwards can read it.
            outputExpanderNameForInitialScrolling = message.OutputGroupName;
            // Scrolls the output list to its start.
            OutputScrollViewer.ScrollToHome();
        }

        /// <summary>
        /// Expands only the input group requested for initial scrolling.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void InputGroupExpander_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs each time an input group expander loads, overwriting its expanded state.
            var expander = sender as Expander;

            if (expander == null)
            {
                return;
            }

            // Opens the expander only when a name is stored and equals its Header. Example: with
            // "X" stored, the group headed "X" opens and all others load collapsed; with no name,
            // every group loads collapsed.
            expander.IsExpanded = !string.IsNullOrEmpty(inputExpanderNameForInitialScrolling) &&
                                  expander.Header.Equals(inputExpanderNameForInitialScrolling);
        }

        /// <summary>
        /// Expands only the output group requested for initial scrolling.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OutputGroupExpander_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs each time an output group expander loads, overwriting its expanded state.
            var expander = sender as Expander;

            if (expander == null)
            {
                return;
            }

            // Opens the output group whose Header equals the stored name; with a null or empty
            // name, every output group loads collapsed.
            expander.IsExpanded = !string.IsNullOrEmpty(outputExpanderNameForInitialScrolling) &&
                                  expander.Header.Equals(outputExpanderNameForInitialScrolling);
        }
    }
}
