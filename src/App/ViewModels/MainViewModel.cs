/*
 * Acts as the main view model: the constructor builds the block, program and metadata file paths,
 * commands, empty element collections and a default note document. It then subscribes handlers to
 * application-wide messages and sets up a cancellable background worker for value updates.
 * Handlers drop messages meant for another channel or drive node, rebuild the state-transition
 * outputs from state XML, refresh available items after a diagram loads, and recompute the
 * block-count indicator. Subscriptions stay active until UnsubscribeMessages runs, and Dispose
 * detaches and cancels the worker.
 */
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Enums;
using Dravevio.NextGenAP.Controls.Helpers;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Core;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Core.Lib;
using Core.Lib.Interface;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ProgramMetadata = Dravevio.NextGenAP.App.Models.ProgramMetadata;
using DriveAccessibility = Core.Lib.BaseClass.DriveAccessibility;

namespace Dravevio.NextGenAP.App.ViewModels
{
    using System.Windows.Documents;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        public MainViewModel(SequenceHost sequenceHost)
            : base()
        {
            // All three paths sit under the program directory; the program and metadata files
            // share the base name Program and differ only by their extension constants.
            blockFileName = Constants.ProgramDirName + "/Blocks.bdf";
            programFileName = Constants.ProgramDirName + "/Program" + Constants.ProgramFileExtension;
            metadataFileName = Constants.ProgramDirName + "/Program" + Constants.ProgramMetadataFileExtension;

            driveAccessibility = DriveAccessibility.Unlocked;

            // The assembly is registered with the resource registry before any localized string is
            // read further down.
            ResourceRegistry.RegisterAssembly(typeof(MainViewModel).Assembly);

            // Commands are set up before the AvailableBlocks handler, which calls
            // PrintCommand.RaiseCanExecuteChanged whenever blocks are added or removed, so print
            // availability follows the block list.
            InitializeCommands();

            AvailableBlocks = new ObservableCollection<GroupedElementViewModel>(){ };
            AvailableBlocks.CollectionChanged += (s, e) => PrintCommand.RaiseCanExecuteChanged();

            this.SequenceHost = sequenceHost;
            AttachSequenceHost(SequenceHost);

            this.DriveSettings = new DriveSettings();
            this.DriveSettings.IsDefault = true;

            driveProgramMetadata = new ProgramMetadata();

            // Each loader gets an empty sequence, so the input, output and state lists start empty
            // through their normal load path.
            LoadInputElements(Enumerable.Empty<BaseBlockIoElement>());
            LoadOutputElements(Enumerable.Empty<BaseDiagramOutputElement>());
            LoadStateElements(Enumerable.Empty<SequenceStateElement>());

            AvailableStateTransitionOutputs = new ObservableCollection<GroupedElementViewModel<BaseDiagramOutputElement>>() { };

            // The selected-element document starts as a single paragraph holding the localized
            // NoteDocumentText.
            Paragraph paragraph = new Paragraph();
            string noteText = LocalizationProvider.GetString("NoteDocumentText");
            paragraph.Inlines.Add(noteText);
            SelectedElementDocument = new FlowDocument(paragraph);

            // Each handler subscribed here has a matching Unsubscribe call in UnsubscribeMessages;
            // the two lists must be kept in step when a subscription is added or removed.
            Messager.Instance.Subscribe<SelectedElementDocumentChangedMessage>(UpdateSelectedElementDocumentEventHandler);
            Messager.Instance.Subscribe<FetchDraggedElementMessage>(HandleFetchDraggedElementMessage);
            Messager.Instance.Subscribe<FetchDiagramOutputFromShelfMessage>(HandleFetchBlockViewModelFromShelfMessage);
            Messager.Instance.Subscribe<UpdateBlockCountIndicatorMessage>(UpdateBlockCountMessageAction);
            Messager.Instance.Subscribe<SequenceStatesChangedMessage>(SequenceStatesChangedMessageAction);
            Messager.Instance.Subscribe<IsMaximizedChangedMessage>(SetIsMaximizedOnUpdateMessage);
            Messager.Instance.Subscribe<DeleteSequenceStateRequestMessage>(DeleteSequenceStateRequest);
            Messager.Instance.Subscribe<ValueUpdatesMessage>(OnValueUpdates);
            Messager.Instance.Subscribe<DiagramLoadFinishedMessage>(DiagramLoadFinishedMessageAction);

            InitializeSettings();

            WorkMode = ApWorkMode.Unknown;

            UpdateBlockCountDescription();

            // DoWork runs OnValueUpdatesDoWork off the calling thread and completion goes to
            // UpdateConstantBlockValues_RunWorkerCompleted; cancellation support is needed because
            // Dispose calls CancelAsync, which throws InvalidOperationException without it.
            backgroundWorker = new BackgroundWorker();

            backgroundWorker.DoWork += OnValueUpdatesDoWork;
            backgroundWorker.RunWorkerCompleted += UpdateConstantBlockValues_RunWorkerCompleted;
            backgroundWorker.WorkerSupportsCancellation = true;

            // Runs last so the indicator reflects the block limit and the active host as they
            // stand at construction.
            UpdateBlockCountVisibilityAndColor();
        }

        #endregion

        public override void Dispose()
        {
            // Handlers are detached first so a run still in progress does not report back to this
            // instance; CancelAsync only sets CancellationPending, leaving DoWork to notice it.
            if (backgroundWorker != null)
            {
                backgroundWorker.DoWork -= OnValueUpdatesDoWork;
                backgroundWorker.RunWorkerCompleted -= UpdateConstantBlockValues_RunWorkerCompleted;
                backgroundWorker.CancelAsync();
            }
            backgroundWorker = null;

            base.Dispose();
        }

        /// <summary>
        /// Not called by Dispose, so callers must run it themselves to stop this instance receiving
        /// messages.
        /// </summary>
        public void UnsubscribeMessages()
        {
            Messager.Instance.Unsubscribe<SelectedElementDocumentChangedMessage>(UpdateSelectedElementDocumentEventHandler);
            Messager.Instance.Unsubscribe<FetchDraggedElementMessage>(HandleFetchDraggedElementMessage);
            Messager.Instance.Unsubscribe<FetchDiagramOutputFromShelfMessage>(HandleFetchBlockViewModelFromShelfMessage);
            Messager.Instance.Unsubscribe<UpdateBlockCountIndicatorMessage>(UpdateBlockCountMessageAction);
            Messager.Instance.Unsubscribe<SequenceStatesChangedMessage>(SequenceStatesChangedMessageAction);
            Messager.Instance.Unsubscribe<IsMaximizedChangedMessage>(SetIsMaximizedOnUpdateMessage);
            Messager.Instance.Unsubscribe<DeleteSequenceStateRequestMessage>(DeleteSequenceStateRequest);
            Messager.Instance.Unsubscribe<ValueUpdatesMessage>(OnValueUpdates);
            Messager.Instance.Unsubscribe<DiagramLoadFinishedMessage>(DiagramLoadFinishedMessageAction);
            Messager.Instance.Unsubscribe<SequenceHostContextChangedMessage>(OnSequenceHostContextChanged);
            Unsubscribe();
        }

        #region Private Methods

        /// <summary>
        /// Unlike the other handlers, this one does not check channel or drive node.
        /// </summary>
        private void DiagramLoadFinishedMessageAction(DiagramLoadFinishedMessage messageObject)
        {
            UpdateAvailableItems();
        }

        #region MessengerService related methods

        private void SequenceStatesChangedMessageAction(SequenceStatesChangedMessage messageObject)
        {
            // Messages for another channel or drive node are ignored, so the view model only
            // reacts to its own device.
            if (!IsCorrectDevice(messageObject.Channel, messageObject.DriveNode))
            {
                return;
            }

            List<StateTransitionDiagramOutput> stateTransitions = new List<StateTransitionDiagramOutput>();

            // An existing collection is cleared rather than replaced, keeping bindings to it; it
            // is created only when null.
            if (AvailableStateTransitionOutputs != null)
            {
                AvailableStateTransitionOutputs.Clear();
            }
            else
            {
                AvailableStateTransitionOutputs = new ObservableCollection<GroupedElementViewModel<BaseDiagramOutputElement>>();
            }

            // Each state's XML is parsed into a new StateTransitionDiagramOutput, so three states
            // in the message give three outputs that fully replace the earlier list.
            foreach (var state in messageObject.States)
            {
                StateTransitionDiagramOutput stateTransition = new StateTransitionDiagramOutput();

                stateTransition.ExecuteXml(state);

                stateTransitions.Add(stateTransition);
            }
            
            // Outputs are wrapped as view models and added only after every state has been parsed.
            AvailableStateTransitionOutputs.AddRange(stateTransitions.Select(output => ConvertToViewModel(output)));
        }

        private void UpdateBlockCountMessageAction(UpdateBlockCountIndicatorMessage message)
        {
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }
            UpdateBlockCountVisibilityAndColor();
        }

        /// <summary>
        /// Resets the indicator to hidden and not exceeded, then, for a positive limit, totals the
        /// blocks in the active logic program's diagram and in each sequence state's diagram and
        /// compares the total with the limit.
        /// </summary>
        private void UpdateBlockCountVisibilityAndColor()
        {

            Brush newBrush;

            isBlockCountExceeded = false;
            BlockCountIndicatorVisibility = Visibility.Hidden;

            // A limit of zero or below means no limit: the indicator stays hidden and the count,
            // maximum and color keep their earlier values.
            if (blockLimit <= 0)
            {
                return;
            }

            newBrush = System.Windows.Application.Current.FindResource("SolidColorBrush.LangFrom") as Brush;
            BlockCountIndicatorVisibility = Visibility.Visible;

            var sequenceHost = (SequenceHost)HostLocator.Instance.GetActiveHost();
            // Without an active host the indicator is left visible but its count, maximum and
            // color are not refreshed.
            if (sequenceHost == null)
            {
                return;
            }

            int blockCount = 0;

            if (sequenceHost.GetActiveLogicProgram() != null && sequenceHost.GetActiveLogicProgram().HostRef != null)
            {
                var blockElementsFromDiagram = ((DiagramHost)sequenceHost.GetActiveLogicProgram().HostRef).GetBlockElements();
                blockCount += blockElementsFromDiagram.Count();
            }

            // States without a HostRef contribute nothing; for example 30 blocks in the logic
            // program plus states holding 15 and 10 give 55.
            foreach (SequenceStateElement sequenceState in sequenceHost.GetChildrenSequenceElements().OfType<SequenceStateElement>().ToList())
            {
                if (sequenceState.HostRef != null)
                {
                    var blockElementCountInSequenceState = ((DiagramHost)sequenceState.HostRef).GetBlockElements();
                    blockCount += blockElementCountInSequenceState.Count();
                }
            }

            CurrentBlockCount = blockCount;
            MaxBlockCount = (int)blockLimit;

            // The check is strictly greater: with a limit of 50, a count of 50 keeps the resource
            // brush, while 55 switches to the computed color and sets isBlockCountExceeded.
            if (CurrentBlockCount > (int)blockLimit)
            {
                newBrush = new SolidColorBrush(BlockCountColorLogic.GetTextColorLightCore());
                isBlockCountExceeded = true;
            }

            // Count properties are raised before the new color is assigned, and the description is
            // updated last.
            RaiseBlockCountPropertiesChanged();

            CurrentBlockCountColor = newBrush;

            UpdateBlockCountDescription();
        }

        #endregion MessengerService related methods

        #endregion
    }
}
