/*
 * Wires the main view model's undo/redo commands to the shared UndoRedoManager and subscribes it
 * to drive, program and engine messages from the Messager. After an undo or redo, the code
 * reselects the sequence state named by the manager's state number, or falls back to the base
 * state. It then republishes the host's states, signals a diagram output change and refreshes the
 * host's connections. Drive-specific handlers act only on messages whose channel and node pass
 * IsCorrectDevice.
 */
namespace Dravevio.NextGenAP.App.ViewModels
{
    using Dravevio.NextGenAP.Controls;
    using Dravevio.NextGenAP.Controls.Abstract;
    using Dravevio.NextGenAP.Controls.Hosts;
    using Dravevio.NextGenAP.Controls.Messages;
    using Dravevio.NextGenAP.Controls.Messages.AppMessages;
    using Dravevio.NextGenAP.Controls.SequenceElements;
    using Dravevio.NextGenAP.Core.Messages;
    using Dravevio.NextGenAP.Core.Messages.APEngineStatus;
    using Dravevio.NextGenAP.Core.Messages.BlockConnections;
    using Dravevio.NextGenAP.Core.Messages.BlockDefinitionFile;
    using Dravevio.NextGenAP.Core.Messages.DriveConnection;
    using Dravevio.NextGenAP.Core.Messages.Parameters;
    using Dravevio.NextGenAP.Core.Messages.ProgramFile;
    using Dravevio.NextGenAP.Core.Models;
    using Dravevio.Tools.Common.Messaging;
    using Microsoft.Practices.Prism.Commands;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Threading;
    using global::Core.Lib.BaseClass;
    using global::Core.Lib.Interface;

    /// <summary>
    /// Main application ViewModel.
    /// </summary>
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        /// <summary>
        /// Settable only from inside this class; its Channel and Node address the engine status
        /// request that follows an unprotect in online mode.
        /// </summary>
        public DriveSettings DriveSettings
        {
            get { return driveSettings; }
            private set { driveSettings = value; }
        }

        /// <summary>
        /// Must run before the commands are bound, since it creates UndoCommand and RedoCommand
        /// with CanUndo and CanRedo as their enable predicates. A cleared history is routed to the
        /// same handler as a sequence host context change.
        /// </summary>
        private void InitializeEditCommands()
        {
            UndoCommand = new DelegateCommand(Undo, CanUndo);
            RedoCommand = new DelegateCommand(Redo, CanRedo);
            UndoRedoManager.Instance.UndoStackChanged += UndoOnChanged;
            UndoRedoManager.Instance.RedoStackChanged += RedoOnChanged;
            UndoRedoManager.Instance.HistoryCleared += HandleSequenceHostContextChanged;
            Messager.Subscribe<SequenceHostContextChangedMessage>(OnSequenceHostContextChanged);
        }

        private void Redo()
        {
            if (SequenceHost == null)
                return;

            // The state number is read before Redo runs, because the redo itself changes what the
            // manager reports next.
            int stateNumber = UndoRedoManager.Instance.RedoStateNumber;
            // The counts of states before and after are compared so the program expander is opened
            // only when the redo added or removed a state.
            int stateCountBefore = SequenceHost.Elements.OfType<SequenceStateElement>().ToList().Count;
            UndoRedoManager.Instance.Redo();

            var states = SequenceHost.Elements.OfType<SequenceStateElement>().ToList();
            // The state number is 1-based. For example, stateNumber 3 with four states selects
            // states[2]. A number of 0, or one larger than the state count, selects the base state
            // instead.
            if (stateNumber > 0 && states.Count >= stateNumber)
                SelectedSequenceState = states[stateNumber - 1];
            else
                BaseState = SequenceHost.BaseState;

            int stateCountAfter = SequenceHost.Elements.OfType<SequenceStateElement>().ToList().Count;
            if (stateCountBefore != stateCountAfter)
                SequenceProgramExpanderIsExpanded = true;

            PublishSequenceChanges();
        }

        private void Undo()
        {
            if (SequenceHost == null)
                return;

            // Captured before Undo for the same reason as in Redo. Unlike Redo, undo does not
            // touch the expander.
            int stateNumber = UndoRedoManager.Instance.UndoStateNumber;
            UndoRedoManager.Instance.Undo();

            var states = SequenceHost.Elements.OfType<SequenceStateElement>().ToList();
            if (stateNumber > 0 && states.Count >= stateNumber)
                SelectedSequenceState = states[stateNumber - 1];
            else
                BaseState = SequenceHost.BaseState;

            PublishSequenceChanges();
        }

        /// <summary>
        /// Dereferences SequenceHost without a check, so callers must already have excluded null,
        /// as Undo and Redo do.
        /// </summary>
        private void PublishSequenceChanges()
        {
            List<SequenceStateElement> sequenceStates = SequenceHost.GetSequenceStates().ToList();
            Messager.Publish(new SequenceStatesChangedMessage(SequenceHost.Channel, SequenceHost.DriveNode, sequenceStates));
            Messager.Publish(new DiagramOutputListChangedMessage());
            // Runs after both messages are published and re-applies the host's current connection
            // list to itself.
            SequenceHost.RefreshConnections(SequenceHost.Connections, null, false);
        }

        /// <summary>
        /// Registers one handler per message type. Every one listed here stays subscribed, as this
        /// code never unsubscribes.
        /// </summary>
        private void InitializeNotifications()
        {
            Messager.Subscribe<DriveParameterSelectedMessage>(HandleSelectedParameter);
            Messager.Subscribe<ProgramFileReadMessage>(handleProgramReading);
            Messager.Subscribe<EngineStatusResultMessage>(handleEngineStatusResult);
            Messager.Subscribe<ParameterSelectionRequestMessage>(OpenSelectionWindow);
            Messager.Subscribe<RequestRunningModeResultMessage>(OnRequestRunningModeResult);
            Messager.Subscribe<ProgramFileWrittenMessage>(handleProgramFileWritten);
            Messager.Subscribe<ApProgramProtectionChangedMessage>(ApProgramProtectionChanged);
            Messager.Subscribe<UnlockPasswordResultMessage>(OnUnlockPasswordResultMessage);
            Messager.Subscribe<BlockIoValueResultMessage>(OnProgramOutputsUpdatedGuarded);
            Messager.Subscribe<Core.Messages.DriveConnection.DriveWritingLockMessage>(DriveWritingLock);
            Messager.Subscribe<Core.Messages.APEngineStatus.RequestEditModeResultMessage>(handleRequestEditModeResult);
            Messager.Subscribe<UnsupportedDriveMessage>(OnUnsupportedDriveMessage);
            Messager.Subscribe<DriveConnectedMessage>(OnDriveConnectedMessage);
            Messager.Subscribe<Core.Messages.APEngineStatus.EndEditModeResultMessage>(OnEndEditModeResult);
            Messager.Subscribe<EraseProgramResultMessage>(OnEraseProgramResult);
            Messager.Subscribe<DriveDisconnectedMessage>(OnDriveDisconnectedMessage);
            Messager.Subscribe<BlockDefinitionFileReadMessage>(OnBlockDefinitionFileReadMessage);
            Messager.Subscribe<ActiveSequenceStateResultMessage>(OnActiveSequenceStateGuarded);
        }

        private void DriveWritingLock(Core.Messages.DriveConnection.DriveWritingLockMessage message)
        {
            // Messages for any other channel or node are ignored. The lock flag is set
            // synchronously at Normal priority through the dispatcher of the thread delivering the
            // message.
            if (IsCorrectDevice(message.Channel, message.DriveNode))
                Dispatcher.CurrentDispatcher.Invoke(() => LockDriveAccessibility = message.Accessibility, DispatcherPriority.Normal);
        }

        private void ApProgramProtectionChanged(ApProgramProtectionChangedMessage message)
        {
            if (IsCorrectDevice(message.Channel, message.DriveNode))
            {
                // In offline mode, only a change to Protected matters. It is answered locally with
                // an engine status result listing the access-denied and none states, as if the
                // engine had reported them.
                if (WorkMode == ApWorkMode.Offline)
                {
                    if (message.Status == ApProgramProtectionStatus.Protected)
                    {
                        Messager.Publish(new EngineStatusResultMessage(message.Channel, message.DriveNode, new List<ushort>() { DriveConnectionHelper.AP_STATE_ACCESS_DENIED, DriveConnectionHelper.AP_STATE_NONE }));
                    }
                }
                else if (message.Status == ApProgramProtectionStatus.Unprotected)
                {
                    Messager.Publish(new EngineStatusMessage(this.DriveSettings.Channel, this.DriveSettings.Node));
                }
            }
        }
    }
}
