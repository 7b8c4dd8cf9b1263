using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.Models.DropInfos;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.Tools.Common.Messaging;

namespace Dravevio.NextGenAP.Controls.Hosts
{
    /// <summary>
    /// The sequence: the base state (Order 0, not listed) and the states 1..n in a row, one of them active.
    /// Enumerating the host gives the states 1..n.
    /// </summary>
    public class SequenceHost : BaseHost, IEnumerable
    {
        #region Fields

        public static readonly DependencyProperty ActiveSequenceStateProperty = DependencyProperty.Register(
            nameof(ActiveSequenceState), typeof(SequenceStateElement), typeof(SequenceHost), new PropertyMetadata(null, OnActiveSequenceStateChanged));

        public static readonly DependencyProperty BaseProgramSequenceStateProperty = DependencyProperty.Register(
            nameof(BaseProgramSequenceState), typeof(SequenceStateElement), typeof(SequenceHost), new PropertyMetadata(null, OnBaseProgramSequenceStateChanged));

        private bool restoring;

        #endregion

        public SequenceHost()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
            // The items are only Elements, so the base state is never shown in the row.
            ItemsSource = Elements;
            MinHeight = 60;
            Elements.CollectionChanged += OnElementsChanged;
            BaseProgramSequenceState = new SequenceStateElement("BaseState");
            DataContext = new SequenceHostViewModel(this);
            Loaded += OnLoaded;

            // The first host created becomes the active host; later hosts do not replace it.
            if (HostLocator.Instance.GetActiveHost() == null)
            {
                HostLocator.Instance.SetActiveHost(this);
            }
        }

        #region Properties

        /// <summary>Gets the states 1..n in their order (the base state is not listed).</summary>
        public ObservableCollection<SequenceStateElement> Elements { get; } = new ObservableCollection<SequenceStateElement>();

        /// <summary>Gets the transitions: from the state whose diagram holds a transition output to its target state.</summary>
        public ObservableCollection<Connection> Connections { get; } = new ObservableCollection<Connection>();

        /// <summary>Gets or sets the state whose diagram is edited or shown.</summary>
        public SequenceStateElement ActiveSequenceState
        {
            get { return (SequenceStateElement)GetValue(ActiveSequenceStateProperty); }
            set { SetValue(ActiveSequenceStateProperty, value); }
        }

        /// <summary>Gets or sets the base (logic) program state, Order 0; there always is one.</summary>
        public SequenceStateElement BaseProgramSequenceState
        {
            get { return (SequenceStateElement)GetValue(BaseProgramSequenceStateProperty); }
            set { SetValue(BaseProgramSequenceStateProperty, value); }
        }

        /// <summary>Gets the base state (same as BaseProgramSequenceState).</summary>
        public SequenceStateElement BaseState => BaseProgramSequenceState;

        /// <summary>Gets or sets the base state (same as BaseProgramSequenceState).</summary>
        public SequenceStateElement SequenceStateGroup
        {
            get { return BaseProgramSequenceState; }
            set { BaseProgramSequenceState = value; }
        }

        /// <summary>Gets the states 1..n (same as GetSequenceStates()).</summary>
        public IEnumerable<SequenceStateElement> SequenceStates => Elements;

        /// <summary>Gets or sets a value indicating whether ZoomToFit runs when the host is loaded.</summary>
        public bool ZoomToFitOnLoad { get; set; }

        /// <summary>Gets or sets a value indicating whether the value updates start (ValueUpdatesMessage) when the active state's diagram has loaded.</summary>
        public bool StartValueUpdatesWhenActiveStateLoaded { get; set; }

        #endregion

        #region Methods

        /// <summary>Sets the active state.</summary>
        public void SetActiveState(SequenceStateElement state) => ActiveSequenceState = state;

        /// <summary>Gets the base state, whose diagram holds the logic program.</summary>
        public SequenceStateElement GetActiveLogicProgram() => BaseProgramSequenceState;

        /// <summary>Gets the states 1..n in their order.</summary>
        public IEnumerable<SequenceStateElement> GetSequenceStates() => Elements;

        /// <summary>Gets the states 1..n (same as GetSequenceStates()).</summary>
        public IEnumerable<SequenceStateElement> GetChildrenSequenceElements() => Elements;

        public IEnumerator GetEnumerator() => Elements.GetEnumerator();

        /// <summary>
        /// Re-checks the links of the diagrams (all, or the given state's) and rebuilds the transitions;
        /// reports given connections that no longer join two states of the host with PathCalculationFailedMessage.
        /// </summary>
        public void RefreshConnections(IEnumerable<Connection> connections, SequenceStateElement state, bool zoomToFit)
        {
            // Copy first: Refresh passes Connections itself, which RefreshTransitions clears, so
            // without the copy the check below would only see the rebuilt list.
            List<Connection> given = connections?.ToList() ?? new List<Connection>();

            foreach (DiagramHost diagram in state == null ? GetAllDiagrams() : new[] { state.DiagramHost })
            {
                diagram.RefreshConnections();
            }

            RefreshTransitions();
            List<SequenceStateElement> states = GetAllStates().ToList();

            // A given connection counts as failed when either end is no longer the base state or a
            // listed state.
            if (given.Any(c => !states.Contains(c.Source) || !states.Contains(c.Target)))
            {
                Messager.Instance.Publish(new PathCalculationFailedMessage(Channel, DriveNode, this));
            }

            if (zoomToFit)
            {
                ZoomToFit();
            }
        }

        /// <summary>Redraws the states, the diagrams and their elements.</summary>
        public void Refresh()
        {
            foreach (SequenceStateElement state in GetAllStates())
            {
                state.InvalidateVisual();
                state.DiagramHost.InvalidateMeasure();
                state.DiagramHost.GetAllElements().ToList().ForEach(element => element.InvalidateVisual());
            }

            RefreshConnections(Connections, null, false);
        }

        /// <summary>Redraws the host (same as Refresh()).</summary>
        public void RefreshView() => Refresh();

        /// <summary>Measures the host and its diagrams anew with the given size.</summary>
        public void UpdateDisplayMetrics(Size size)
        {
            Measure(size);

            foreach (DiagramHost diagram in GetAllDiagrams())
            {
                diagram.InvalidateMeasure();
            }
        }

        /// <summary>Sets each state as the parent state of the transition outputs in its diagram.</summary>
        public void UpdateParentStateForStOutputs(List<SequenceStateElement> states)
        {
            foreach (SequenceStateElement state in states)
            {
                foreach (StateTransitionDiagramOutput output in state.DiagramHost.GetAllDiagramOutputElements().OfType<StateTransitionDiagramOutput>())
                {
                    output.ParentState = state;
                }
            }

            RefreshTransitions();
        }

        /// <summary>
        /// A null base state is skipped, so callers never see null.
        /// </summary>
        internal IEnumerable<SequenceStateElement> GetAllStates() => new[] { BaseProgramSequenceState }.Concat(Elements).Where(state => state != null);

        internal IEnumerable<DiagramHost> GetAllDiagrams() => GetAllStates().Select(state => state.DiagramHost);

        /// <summary>Rebuilds the transitions from the transition outputs of the diagrams.</summary>
        internal void RefreshTransitions()
        {
            List<SequenceStateElement> states = GetAllStates().ToList();
            // Connections is rebuilt from scratch. An output whose target is not one of the host's
            // states draws no connection.
            Connections.Clear();

            foreach (SequenceStateElement state in states)
            {
                foreach (StateTransitionDiagramOutput output in state.DiagramHost.GetAllDiagramOutputElements().OfType<StateTransitionDiagramOutput>())
                {
                    output.InvalidateVisual();

                    if (states.Contains(output.TargetState))
                    {
                        Connections.Add(new Connection(state, output.TargetState));
                    }
                }

                state.InvalidateVisual();
            }
        }

        /// <summary>Removes a state (undoable) and reports the change.</summary>
        internal void RemoveState(SequenceStateElement state)
        {
            if (!Elements.Contains(state))
            {
                return;
            }

            // The state's Order is read before the removal renumbers the rest.
            Edit("Delete " + state.DisplayName, state.Order, () => Elements.Remove(state));

            // The active state falls back to the base state, so the shown diagram never belongs to
            // a removed state.
            if (ActiveSequenceState == state)
            {
                ActiveSequenceState = BaseProgramSequenceState;
            }
        }

        /// <summary>Takes a snapshot of the list of states and of the diagram of the state with the given order; returns the action that restores it.</summary>
        internal Action CaptureState(int order)
        {
            List<SequenceStateElement> states = Elements.ToList();
            // Order 0 means the base state. An order that no state has gives null, and then only
            // the list is restored.
            SequenceStateElement state = order == 0 ? BaseProgramSequenceState : states.FirstOrDefault(s => s.Order == order);
            Action restoreDiagram = state?.DiagramHost.Capture();

            return () =>
            {
                // The list is rebuilt only when it differs, which avoids a needless Reset,
                // renumbering and transition rebuild.
                if (!Elements.SequenceEqual(states))
                {
                    // Tells OnElementsChanged that this Clear is a restore, so the undo history it
                    // belongs to is kept.
                    restoring = true;
                    Elements.Clear();
                    states.ForEach(Elements.Add);
                    restoring = false;
                }

                // The active state may be one the restore dropped; if so, it falls back to the
                // base state.
                if (ActiveSequenceState != null && ActiveSequenceState != BaseProgramSequenceState && !Elements.Contains(ActiveSequenceState))
                {
                    ActiveSequenceState = BaseProgramSequenceState;
                }

                restoreDiagram?.Invoke();
                PublishChanges();
            };
        }

        protected override void Select(BaseElement element) => SelectedItem = element as SequenceStateElement;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (SelectedItem is SequenceStateElement state)
            {
                ActiveSequenceState = state;
            }
        }

        protected override void DeleteSelected()
        {
            if (SelectedItem is SequenceStateElement state)
            {
                // Deleting only sends a request; the removal itself happens where the message is
                // handled.
                Messager.Instance.Publish(new DeleteSequenceStateRequestMessage(Channel, DriveNode, state));
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            // The base state cannot be dropped into the row.
            if (!(e.Data.GetData(typeof(BaseElementDropInfo)) is BaseElementDropInfo info) ||
                !(info.Element is SequenceStateElement state) || state == BaseProgramSequenceState)
            {
                return;
            }

            // Insert before the first state whose middle is right of the pointer.
            double x = e.GetPosition(this).X;
            // Counts the visible states whose middle lies left of the pointer. For example, with
            // middles at 50, 150 and 250 and the pointer at 200, the index is 2, so the drop lands
            // before the third state.
            int index = Elements.Count(s => s.IsVisible && s.TranslatePoint(new Point(s.ActualWidth / 2, 0), this).X < x);
            int oldIndex = Elements.IndexOf(state);
            // The drop is marked handled even when it ends up changing nothing.
            e.Handled = true;

            // A state that is not listed comes from outside, so a clone is inserted and the
            // dragged element stays unchanged; its Order will be index + 1.
            if (oldIndex < 0)
            {
                Edit("Add " + state.DisplayName, index + 1, () => Elements.Insert(index, (SequenceStateElement)state.Clone()));
            }
            else if (index != oldIndex && index != oldIndex + 1)
            {
                // Removing at oldIndex shifts later items left by one. For example, with oldIndex
                // 0 and index 3, the move targets 2. An index of oldIndex or oldIndex + 1 means
                // the state was dropped beside itself, so nothing moves.
                int newIndex = index > oldIndex ? index - 1 : index;
                Edit("Move " + state.DisplayName, state.Order, () => Elements.Move(oldIndex, newIndex));
            }
        }

        private static void OnActiveSequenceStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (SequenceHost)d;
            var state = (SequenceStateElement)e.NewValue;
            // The base state is not listed, so making it active clears the selection instead of
            // selecting it.
            host.SelectedItem = state != null && host.Elements.Contains(state) ? state : null;

            // Only the active host passes its diagram on; other hosts change their active state
            // without affecting what is shown.
            if (state != null && HostLocator.Instance.GetActiveHost() == host)
            {
                DiagramHostHelper.Resolve().SetHost(state.DiagramHost);
            }
        }

        private static void OnBaseProgramSequenceStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (SequenceHost)d;

            // The base state is always Order 0 and index 0, whatever it carried before.
            if (e.NewValue is SequenceStateElement state)
            {
                state.SequenceHost = host;
                state.Order = 0;
                state.SequenceStateIndex = 0;
            }

            // If the old base state was active, the new one becomes active in its place.
            if (host.ActiveSequenceState == e.OldValue && e.OldValue != null)
            {
                host.ActiveSequenceState = (SequenceStateElement)e.NewValue;
            }

            host.RefreshTransitions();
        }

        private void Edit(string description, int order, Action change)
        {
            // The undo snapshot is saved before the change, so undo returns to the list as it was.
            UndoRedoManager.Instance.SaveStateToUndoStack(description, order, 0);
            change();
            PublishChanges();
        }

        private void PublishChanges()
        {
            Messager.Instance.Publish(new SequenceStatesChangedMessage(Channel, DriveNode, Elements.ToList()));
            Messager.Instance.Publish(new DiagramOutputListChangedMessage());
            Messager.Instance.Publish(new SequenceHostContextChangedMessage());
            Messager.Instance.Publish(new UpdateBlockCountIndicatorMessage(Channel, DriveNode));
        }

        private void OnElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any other Reset of the list makes the undo history invalid, so it is discarded.
            if (e.Action == NotifyCollectionChangedAction.Reset && !restoring)
            {
                UndoRedoManager.Instance.Clear();
            }

            // Renumbers after every change so that listed states are always 1..n in list order,
            // while the base state keeps 0.
            for (int i = 0; i < Elements.Count; i++)
            {
                Elements[i].SequenceHost = this;
                Elements[i].Order = i + 1;
                Elements[i].SequenceStateIndex = (ushort)(i + 1);
            }

            // Transitions to a state that is no longer listed are dropped here.
            RefreshTransitions();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (ZoomToFitOnLoad)
            {
                // Cleared first so that only the first Loaded zooms.
                ZoomToFitOnLoad = false;
                ZoomToFit();
            }
        }

        #endregion
    }
}
