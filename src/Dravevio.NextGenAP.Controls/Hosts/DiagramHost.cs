/*
 * Hosts one function-block diagram as an items control whose panel, DiagramCanvas, places the
 * elements at their positions and draws the links. Elements holds the blocks and diagram outputs,
 * and Connections holds links from a block output to a block input pin or to a diagram output;
 * changes to either collection trigger a redraw. Drops, deletes and links go through Edit, which
 * saves an undo snapshot, runs the change, and then calls OnEdited to publish the change messages
 * and refresh the inspector. Capture returns a closure that restores elements, positions, pin
 * contents and links. DiagramCanvas registers itself as Canvas during its measure pass, so Redraw
 * and drops do nothing before the first layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Hosts.CustomAdorners;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.Models.DropInfos;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.Tools.Common.Messaging;

namespace Dravevio.NextGenAP.Controls.Hosts
{
    /// <summary>
    /// A function-block diagram: blocks and diagram outputs at their positions, IO elements in the block pins,
    /// and links from block outputs to block inputs or diagram outputs.
    /// </summary>
    public class DiagramHost : BaseHost
    {
        #region Fields

        /// <summary>
        /// Element shown as selected and in the inspector, or null when the diagram itself is
        /// shown; it is changed only through Select.
        /// </summary>
        private BaseElement selectedElement;

        /// <summary>
        /// Created and added on Loaded, removed and set to null on Unloaded, so the host gets at
        /// most one button row per load.
        /// </summary>
        private CanvasButtonsAdorner buttonsAdorner;

        #endregion

        public DiagramHost(SequenceStateElement state)
        {
            State = state;
            // The canvas finds this host through GetItemsOwner, so it can read Connections and
            // register itself as Canvas.
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(DiagramCanvas)));
            ItemsSource = Elements;
            // Keeps each element's Host and the links in step with the collection.
            Elements.CollectionChanged += OnElementsChanged;
            Connections.CollectionChanged += (sender, e) => Redraw();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #region Properties

        /// <summary>Gets the state the diagram belongs to, or null.</summary>
        public SequenceStateElement State { get; }

        /// <summary>Gets the blocks and diagram outputs of the diagram.</summary>
        public ObservableCollection<BaseElement> Elements { get; } = new ObservableCollection<BaseElement>();

        /// <summary>Gets the links of the diagram.</summary>
        public ObservableCollection<Connection> Connections { get; } = new ObservableCollection<Connection>();

        internal DiagramCanvas Canvas { get; set; }

        /// <summary>
        /// Messages are addressed to the sequence host that owns the state; a diagram without a
        /// state or without a sequence host addresses itself.
        /// </summary>
        internal override BaseHost AddressHost => (BaseHost)State?.SequenceHost ?? this;

        #endregion

        #region Queries

        public IEnumerable<BlockElement> GetBlockElements() => Elements.OfType<BlockElement>();

        public IEnumerable<BaseDiagramOutputElement> GetAllDiagramOutputElements() => Elements.OfType<BaseDiagramOutputElement>();

        /// <summary>Gets the IO elements put into the block pins.</summary>
        public IEnumerable<BaseBlockIoElement> GetAllInputs() => GetBlockElements().SelectMany(block => block.InputPlaceholders).Where(input => input.IoElement != null);

        /// <summary>Gets the elements of the diagram together with the pins of its blocks and what sits in them.</summary>
        internal IEnumerable<BaseElement> GetAllElements()
        {
            // Output placeholders may be null, hence the filter; ToList returns a snapshot, so
            // callers may change the collections while going through the result.
            return Elements.Concat(GetBlockElements().SelectMany(block => block.InputPlaceholders.Concat(new[] { block.OutputPlaceholder })))
                .Where(element => element != null).ToList();
        }

        /// <summary>Returns a parentless picture of the diagram, for printing.</summary>
        public UIElement GetPrintHostCopy()
        {
            // A diagram that was never laid out (ActualWidth 0) is measured without limits and
            // arranged at its desired size so there is something to render.
            if (ActualWidth <= 0)
            {
                Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Arrange(new Rect(DesiredSize));
                UpdateLayout();
            }

            // Sizes are rounded up and kept at least 1 because the bitmap needs whole, positive
            // pixel counts; for example, 300.2 × 0 becomes 301 × 1.
            var size = new Size(Math.Max(1, Math.Ceiling(ActualWidth)), Math.Max(1, Math.Ceiling(ActualHeight)));
            var visual = new DrawingVisual();

            using (DrawingContext drawingContext = visual.RenderOpen())
            {
                drawingContext.DrawRectangle(new VisualBrush(this), null, new Rect(size));
            }

            // At 96 dpi one device-independent unit is one pixel, so the image has the diagram's
            // on-screen size.
            var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            // The image holds only the rendered bitmap, so it has no parent and can be put into a
            // print document; Stretch.None keeps its pixel size.
            return new Image { Source = bitmap, Width = size.Width, Height = size.Height, Stretch = Stretch.None };
        }

        /// <summary>Publishes the inspector document of the selected element (or of the diagram).</summary>
        public void UpdateElementInspector()
        {
            BaseElement element = selectedElement;
            var lines = new List<string>();

            if (element == null)
            {
                // With nothing selected, the document summarizes the diagram instead.
                lines.Add("Blocks: " + GetBlockElements().Count() + ", outputs: " + GetAllDiagramOutputElements().Count() + ", links: " + Connections.Count);
            }
            else
            {
                lines.Add(element.GetType().Name + (string.IsNullOrEmpty(element.GroupName) ? string.Empty : ", " + element.GroupName));

                if (element is BlockElement block)
                {
                    lines.Add("Block id: " + block.BlockId);
                    // Each line pairs a pin with its source: the IO element in the placeholder at
                    // the same index, otherwise the source of a link into that pin, otherwise "-".
                    // Example: pin 1 linked from a block named B1 gives "<pin name> ← B1".
                    lines.AddRange(block.InputPins.Select((pin, i) => pin.DisplayName + " \u2190 " + (block.InputPlaceholders[i].IoElement?.DisplayName ??
                        Connections.FirstOrDefault(c => c.Target == block && c.TargetPin == i)?.Source.DisplayName ?? "-")));
                }
            }

            // The heading is the selected element's name or, with nothing selected, the state's
            // name.
            var paragraph = new Paragraph(new Bold(new Run(element?.DisplayName ?? State?.DisplayName)));
            lines.ForEach(line => paragraph.Inlines.AddRange(new Inline[] { new LineBreak(), new Run(line) }));
            Messager.Instance.Publish(new SelectedElementDocumentChangedMessage(AddressHost.Id.ToString(), new FlowDocument(paragraph)));
        }

        #endregion

        #region Editing

        /// <summary>Drops the links whose ends are no longer in the diagram and reports them with PathCalculationFailedMessage.</summary>
        internal void RefreshConnections()
        {
            // Collected first, since removing items while enumerating Connections would throw.
            List<Connection> broken = Connections.Where(c => !IsValid(c)).ToList();
            broken.ForEach(c => Connections.Remove(c));

            if (broken.Count > 0)
            {
                // One message is published, however many links were dropped.
                Messager.Instance.Publish(new PathCalculationFailedMessage(AddressHost.Channel, AddressHost.DriveNode, this));
            }

            Redraw();
        }

        /// <summary>Adds a copy of the diagram output next to the block (or reuses the same output in the diagram) and links the block output to it.</summary>
        internal void LinkToOutput(BlockElement block, BaseDiagramOutputElement output)
        {
            // An output that does not fit the block output is ignored, and no undo entry is saved.
            if (!output.IsValidForBlockOutput(block.OutputPlaceholder))
            {
                return;
            }

            Edit("Link output", () =>
            {
                // An output already in this diagram is used as is; one from elsewhere is matched
                // by type and name to an output already here. Only if none matches is a copy added
                // 40 units right of the block's right edge: a block at (100, 50) with width 80
                // gives (220, 50).
                BaseDiagramOutputElement target = output.Host == this ? output : GetAllDiagramOutputElements()
                    .FirstOrDefault(o => o.GetType() == output.GetType() && o.DisplayName == output.DisplayName);
                target = target ?? (BaseDiagramOutputElement)AddCopy(output, block.Position + new Vector(block.ActualWidth + 40, 0));
                // Pin -1 marks a link to a diagram output rather than to a block pin.
                Connect(block, target, -1);
            });
        }

        /// <summary>Saves an undo snapshot of the state, applies the change and reports it.</summary>
        internal void Edit(string description, Action change)
        {
            // The snapshot is saved before the change so that undo returns to the state before it;
            // without a state the order passed is 0.
            UndoRedoManager.Instance.SaveStateToUndoStack(description, State?.Order ?? 0, 0);
            change();
            // Runs even when the change altered nothing.
            OnEdited();
        }

        /// <summary>Reports a change of the diagram.</summary>
        internal void OnEdited()
        {
            // The block count message goes to the channel and drive node of the owning sequence
            // host, or of this diagram when it has none.
            BaseHost address = AddressHost;
            State?.SequenceHost?.RefreshTransitions();
            Messager.Instance.Publish(new SequenceHostContextChangedMessage());
            Messager.Instance.Publish(new UpdateBlockCountIndicatorMessage(address.Channel, address.DriveNode));
            Messager.Instance.Publish(new DiagramOutputListChangedMessage());
            UpdateElementInspector();
        }

        /// <summary>Takes a snapshot of the diagram and returns the action that restores it.</summary>
        internal Action Capture()
        {
            // Keeps references to the same element objects; positions are copied apart because the
            // elements may be moved after the snapshot.
            List<BaseElement> elements = Elements.ToList();
            List<Point> positions = elements.Select(element => element.Position).ToList();
            // Each block's placeholders are saved by pin index so the closure can put them back
            // into the same pins.
            Dictionary<BlockElement, BaseBlockIoElement[]> inputs = elements.OfType<BlockElement>().ToDictionary(block => block, block => block.InputPlaceholders.ToArray());
            List<Connection> connections = Connections.ToList();

            return () =>
            {
                // Selection is cleared first so that no element stays flagged as selected across
                // the restore.
                Select(null);
                // Clear raises Reset, which makes OnElementsChanged empty Connections; the saved
                // links are added again at the end.
                Elements.Clear();

                for (int i = 0; i < elements.Count; i++)
                {
                    // The position is set back before the element is re-added, and adding sets its
                    // Host to this diagram again.
                    elements[i].Position = positions[i];
                    Elements.Add(elements[i]);
                }

                foreach (KeyValuePair<BlockElement, BaseBlockIoElement[]> block in inputs)
                {
                    for (int i = 0; i < block.Value.Length; i++)
                    {
                        // A saved placeholder whose IoElement is null is passed as null, which
                        // leaves that pin empty.
                        block.Key.SetInput(i, block.Value[i].IoElement == null ? null : block.Value[i]);
                    }
                }

                // Links are added last, after both of their ends are back in Elements.
                connections.ForEach(Connections.Add);
            };
        }

        /// <summary>
        /// Before the canvas has been measured, Canvas is null and nothing is redrawn.
        /// </summary>
        internal void Redraw() => Canvas?.InvalidateVisual();

        /// <summary>
        /// Clears the flag on the old element, sets it on the new one and refreshes the inspector;
        /// null shows the diagram itself.
        /// </summary>
        protected override void Select(BaseElement element)
        {
            if (selectedElement != null)
            {
                selectedElement.IsSelected = false;
            }

            selectedElement = element;

            if (element != null)
            {
                element.IsSelected = true;
            }

            UpdateElementInspector();
        }

        protected override BaseElement GetDraggedElement(BaseElement pressed)
        {
            // An empty input pin drags its block.
            return pressed is BaseBlockIoElement pin && pin.IoElement == null ? pin.Block ?? pressed : pressed;
        }

        protected override void DeleteSelected()
        {
            BaseElement element = selectedElement;

            if (element is BaseBlockIoElement io && io.Block != null)
            {
                BlockElement block = io.Block;
                // Position of the pin among the inputs; it is -1 for the output placeholder, which
                // the first branch handles without it.
                int index = block.InputPlaceholders.ToList().IndexOf(io);

                if (io == block.OutputPlaceholder)
                {
                    // Deleting a block output removes every link that starts at that block.
                    Edit("Remove links", () => RemoveConnections(c => c.Source == block));
                }
                else if (io.IoElement != null)
                {
                    Edit("Remove " + io.DisplayName, () => block.RemoveInput(io));
                }
                else
                {
                    // An empty input pin deletes the link into that pin instead.
                    Edit("Remove link", () => RemoveConnections(c => c.Target == block && c.TargetPin == index));
                }
            }
            else if (element != null && Elements.Contains(element))
            {
                // Removing the element makes OnElementsChanged drop its links and clear its Host.
                Edit("Delete " + element.DisplayName, () => Elements.Remove(element));
            }

            // The selection is cleared even when nothing was deleted.
            Select(null);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var info = e.Data.GetData(typeof(BaseElementDropInfo)) as BaseElementDropInfo;
            BaseElement element = info?.Element;

            // States, empty drops and drops before the canvas exists are ignored.
            if (element == null || element is SequenceStateElement || Canvas == null)
            {
                return;
            }

            Point point = e.GetPosition(Canvas);
            BaseElement target = FindElement(Canvas.InputHitTest(point) as DependencyObject);
            // A drop onto a pin counts as a drop onto the pin's block.
            BlockElement targetBlock = target as BlockElement ?? (target as BaseBlockIoElement)?.Block;
            // The pin index comes from the pointer position relative to the block; it is -1 when
            // there is no block or no pin there.
            int pin = targetBlock?.GetInputIndexAt(e.GetPosition(targetBlock)) ?? -1;
            var io = element as BaseBlockIoElement;
            // The drop is marked handled even when none of the branches below changes anything.
            e.Handled = true;

            if (io?.Block != null && io == io.Block.OutputPlaceholder)
            {
                // A block output: link it to the pin or output under the pointer.
                if (io.Block.Host == this && targetBlock != null && targetBlock != io.Block && pin >= 0 && targetBlock.InputPins[pin].DataType == io.DataType)
                {
                    // Links only a block of this diagram to another block whose pin has the same
                    // data type as the output.
                    Edit("Link", () => Connect(io.Block, targetBlock, pin));
                }
                else if (io.Block.Host == this && target is BaseDiagramOutputElement output && output.IsValidForBlockOutput(io))
                {
                    Edit("Link", () => Connect(io.Block, output, -1));
                }
            }
            else if (io != null)
            {
                // An input: put it (a copy from the palette) into the pin under the pointer.
                BaseBlockIoElement input = io.Block?.Host == this ? io : (BaseBlockIoElement)io.Clone();

                // The pin's data type must match; the link into that pin is removed first because
                // a pin holds either a link or an IO element.
                if (targetBlock != null && pin >= 0 && targetBlock.InputPins[pin].DataType == io.DataType)
                {
                    Edit("Put " + io.DisplayName, () =>
                    {
                        RemoveConnections(c => c.Target == targetBlock && c.TargetPin == pin);
                        targetBlock.SetInput(pin, input);
                    });
                }
            }
            else if (element.Host == this)
            {
                // The grab offset keeps the element where it was grabbed: grabbed 10, 5 from its
                // corner and dropped at (200, 120), it moves to (190, 115).
                Edit("Move " + element.DisplayName, () => element.Position = point - info.Offset);
            }
            else if (element is BlockElement || element is BaseDiagramOutputElement)
            {
                // Blocks and outputs from elsewhere are added as copies, and each copy is
                // selected.
                Edit("Add " + element.DisplayName, () => Select(AddCopy(element, point - info.Offset)));
            }
        }

        private BaseElement AddCopy(BaseElement template, Point position)
        {
            BaseElement copy = template.Clone();
            // Coordinates are clamped to 0 so a copy never lands left of or above the canvas
            // origin.
            copy.Position = new Point(Math.Max(0, position.X), Math.Max(0, position.Y));

            if (copy is BlockElement block)
            {
                // BlockIds are counted across all diagrams of the sequence host, or only this one
                // when there is none.
                IEnumerable<DiagramHost> diagrams = State?.SequenceHost?.GetAllDiagrams() ?? new[] { this };
                // The new id is the largest id plus 1: ids 3 and 7 give 8, and no blocks give 1.
                block.BlockId = diagrams.SelectMany(d => d.GetBlockElements()).Select(b => b.BlockId).DefaultIfEmpty(0u).Max() + 1;
            }

            // The template, not the copy, gets the state here; the copy gets it when Add runs
            // OnElementsChanged, if State is set.
            if (template is StateTransitionDiagramOutput transition)
            {
                // The palette output remembers the state that uses it.
                transition.ParentState = State;
            }

            Elements.Add(copy);
            return copy;
        }

        private void Connect(BlockElement source, BaseElement target, int pin)
        {
            // A target pin takes one link: the old link into the same target and pin is dropped.
            // Outputs always use pin -1, so an output keeps at most one incoming link.
            RemoveConnections(c => c.Target == target && c.TargetPin == pin);

            if (target is BlockElement block)
            {
                // The pin's IO element is cleared because a linked pin cannot hold one too.
                block.SetInput(pin, null);
            }

            Connections.Add(new Connection(source, target, pin));
        }

        /// <summary>
        /// ToList first so that removing does not change Connections while it is being enumerated.
        /// </summary>
        private void RemoveConnections(Func<Connection, bool> predicate) => Connections.Where(predicate).ToList().ForEach(c => Connections.Remove(c));

        private bool IsValid(Connection connection)
        {
            // Example: on a block with 3 input pins, a link into pin 3 is invalid, and so is one
            // into pin -1; pin -1 is valid only for a diagram output target.
            return connection.Source is BlockElement && Elements.Contains(connection.Source) && Elements.Contains(connection.Target) &&
                   (connection.Target is BlockElement block ? connection.TargetPin >= 0 && connection.TargetPin < block.InputPins.Count : connection.Target is BaseDiagramOutputElement);
        }

        private void OnElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A Reset carries no OldItems, so the links are cleared all at once here.
                Connections.Clear();
            }

            // Removed elements lose their Host and every link that starts or ends at them.
            foreach (BaseElement element in e.OldItems ?? new BaseElement[0])
            {
                element.Host = null;
                RemoveConnections(c => c.Source == element || c.Target == element);
            }

            foreach (BaseElement element in e.NewItems ?? new BaseElement[0])
            {
                element.Host = this;

                // Transition outputs added to a diagram with a state take that state as their
                // parent.
                if (element is StateTransitionDiagramOutput transition && State != null)
                {
                    transition.ParentState = State;
                }
            }

            Redraw();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var layer = AdornerLayer.GetAdornerLayer(this);

            // The layer is null when no adorner decorator lies above the host; then no buttons are
            // shown.
            if (layer != null && buttonsAdorner == null)
            {
                buttonsAdorner = new CanvasButtonsAdorner(this);
                layer.Add(buttonsAdorner);
            }

            SequenceHost sequenceHost = State?.SequenceHost;

            if (sequenceHost == null)
            {
                // A diagram without a sequence host publishes nothing more.
                return;
            }

            Messager.Instance.Publish(new DiagramLoadFinishedMessage());

            // One-shot flag: value updates start when the active state's diagram has loaded, and
            // the flag is reset so this happens only once.
            if (sequenceHost.StartValueUpdatesWhenActiveStateLoaded && sequenceHost.ActiveSequenceState == State)
            {
                sequenceHost.StartValueUpdatesWhenActiveStateLoaded = false;
                Messager.Instance.Publish(new ValueUpdatesMessage(sequenceHost.Channel, sequenceHost.DriveNode, true));
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (buttonsAdorner != null)
            {
                // Removed here so that the next Loaded adds a fresh adorner.
                AdornerLayer.GetAdornerLayer(this)?.Remove(buttonsAdorner);
                buttonsAdorner = null;
            }
        }

        #endregion
    }

    /// <summary>The panel of a diagram: places the elements at their positions and draws the links.</summary>
    internal class DiagramCanvas : Canvas
    {
        private static readonly Pen LinkPen = new Pen(Brushes.Black, 1.5);

        public DiagramCanvas()
        {
            // A transparent background, unlike none, is hit-testable, so clicks and drops on empty
            // canvas areas reach the host.
            Background = Brushes.Transparent;
            MinWidth = 400;
            MinHeight = 200;
        }

        private DiagramHost Host => ItemsControl.GetItemsOwner(this) as DiagramHost;

        protected override Size MeasureOverride(Size constraint)
        {
            // The base pass measures the children without limits; their desired sizes are used
            // below.
            base.MeasureOverride(constraint);
            DiagramHost host = Host;

            if (host != null)
            {
                // This is where the host learns its canvas, so Redraw and OnDrop work only after
                // the first measure.
                host.Canvas = this;
            }

            double width = 0, height = 0;

            foreach (UIElement child in InternalChildren)
            {
                // Children that are not diagram elements count as sitting at the origin.
                Point position = (child as BaseElement)?.Position ?? new Point();
                width = Math.Max(width, position.X + child.DesiredSize.Width);
                height = Math.Max(height, position.Y + child.DesiredSize.Height);
            }

            // The extent is the furthest child edge plus a 40-unit margin: a child at (300, 100)
            // sized 80 × 40 gives 420 × 180, which MinHeight raises to 420 × 200.
            return new Size(width + 40, height + 40);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            DiagramHost host = Host;

            if (host == null)
            {
                return;
            }

            foreach (Connection connection in host.Connections)
            {
                // Links without a block source or without a target are skipped.
                if (!(connection.Source is BlockElement source) || connection.Target == null)
                {
                    continue;
                }

                Point start = source.Position + (Vector)source.OutputAnchor;
                // A block target ends at the anchor of the linked pin; a diagram output ends at
                // the middle of its left edge.
                Point end = connection.Target is BlockElement target
                    ? target.Position + (Vector)target.GetInputAnchor(connection.TargetPin)
                    : connection.Target.Position + new Vector(0, connection.Target.ActualHeight / 2);
                // The vertical segment sits halfway between the ends, but at least 10 right of the
                // start: start.X 100 and end.X 300 give 200, while 100 and 60 give 110.
                double middle = start.X + Math.Max(10, (end.X - start.X) / 2);
                var figure = new PathFigure { StartPoint = start };
                // Three segments: horizontal from the output, vertical to the target's height,
                // then horizontal into the target.
                figure.Segments.Add(new PolyLineSegment(new[] { new Point(middle, start.Y), new Point(middle, end.Y), end }, true));
                drawingContext.DrawGeometry(null, LinkPen, new PathGeometry(new[] { figure }));
            }
        }
    }
}
