using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.Models.DropInfos;
using Dravevio.Tools.Common.Messaging;

namespace Dravevio.NextGenAP.Controls.Hosts
{
    /// <summary>A link from a block output (in the sequence: from a state) to a block input pin, a diagram output or a state.</summary>
    public class Connection
    {
        public Connection(BaseElement source, BaseElement target, int targetPin = -1)
        {
            Source = source;
            Target = target;
            TargetPin = targetPin;
        }

        /// <summary>Gets the block whose output is linked (in the sequence: the state that switches).</summary>
        public BaseElement Source { get; }

        /// <summary>Gets the linked block, diagram output or state.</summary>
        public BaseElement Target { get; }

        /// <summary>Gets the input pin index when Target is a block, else -1.</summary>
        public int TargetPin { get; }
    }

    /// <summary>Base of the hosts: a list of elements that the user selects, drags, drops and deletes.</summary>
    public abstract class BaseHost : ListBox
    {
        #region Fields

        private static readonly RoutedCommand DeleteCommand = new RoutedCommand("Delete", typeof(BaseHost));

        private static ItemsControl paletteDragSource;

        private static Point paletteDragStart;

        private readonly KeyBinding deleteKeyBinding;

        private bool isMaximized;

        private SolidColorBrush onlineModeBackgroundBrush;

        private BaseElement pressedElement;

        private Point pressedPoint;

        private Vector pressedOffset;

        #endregion

        static BaseHost()
        {
            EventManager.RegisterClassHandler(typeof(ItemsControl), PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnPaletteMouseDown));
            EventManager.RegisterClassHandler(typeof(ItemsControl), PreviewMouseMoveEvent, new MouseEventHandler(OnPaletteMouseMove));
            EventManager.RegisterClassHandler(typeof(ItemsControl), DropEvent, new DragEventHandler(OnPaletteDrop));
            Messager.Instance.Subscribe<DraggedElementFetchedMessage>(OnDraggedElementFetched);
            Messager.Instance.Subscribe<BlockOutputDroppedToDiagramOutputShelfMessage>(OnBlockOutputDroppedToShelf);
            Messager.Instance.Subscribe<DeleteSequenceStateResultMessage>(OnDeleteSequenceStateResult);
        }

        protected BaseHost()
        {
            deleteKeyBinding = new KeyBinding(DeleteCommand, Key.Delete, ModifierKeys.None);
            InputBindings.Add(deleteKeyBinding);
            CommandBindings.Add(new CommandBinding(DeleteCommand, (sender, e) => DeleteSelected()));
            AllowDrop = true;
        }

        #region Properties

        /// <summary>Gets the id that messages about the host carry.</summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>Gets or sets the drive channel used in the host's messages (-1 = any).</summary>
        public int Channel { get; set; } = -1;

        /// <summary>Gets or sets the drive node used in the host's messages (-1 = any).</summary>
        public int DriveNode { get; set; } = -1;

        /// <summary>Gets or sets a value indicating whether the host area is maximized (a double click on the background toggles it).</summary>
        public bool IsMaximized
        {
            get { return isMaximized; }
            set
            {
                if (isMaximized == value)
                {
                    return;
                }

                isMaximized = value;

                if (DataContext is SequenceHostViewModel viewModel)
                {
                    UpperAreaViewModel.SetIsMaximized(viewModel.UpperAreaViewModel, value);
                }

                Messager.Instance.Publish(new IsMaximizedChangedMessage(AddressHost.Channel, AddressHost.DriveNode, value));
            }
        }

        /// <summary>Gets or sets the background used in online and run mode.</summary>
        public SolidColorBrush OnlineModeBackgroundBrush
        {
            get { return onlineModeBackgroundBrush; }
            set { onlineModeBackgroundBrush = value; Background = value; }
        }

        /// <summary>Gets the host whose Channel, DriveNode and Id the messages carry.</summary>
        internal virtual BaseHost AddressHost => this;

        #endregion

        #region Methods

        /// <summary>Removes the Delete key from the delete command.</summary>
        public void ClearInputGesturesFromDeleteCommand() => InputBindings.Remove(deleteKeyBinding);

        /// <summary>Gives the Delete key back to the delete command.</summary>
        public void AddInputGesturesToDeleteCommand()
        {
            if (!InputBindings.Contains(deleteKeyBinding))
            {
                InputBindings.Add(deleteKeyBinding);
            }
        }

        /// <summary>Scales the host so that its content fits the visible area of its scroll viewer (never above 100 %).</summary>
        public void ZoomToFit()
        {
            var viewer = this.GetParent<ScrollViewer>();
            LayoutTransform = Transform.Identity;
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double width = viewer?.ViewportWidth ?? ActualWidth;
            double height = viewer?.ViewportHeight ?? ActualHeight;
            double scale = Math.Min(1, Math.Min(width / DesiredSize.Width, height / DesiredSize.Height));

            if (scale > 0 && scale < 1)
            {
                LayoutTransform = new ScaleTransform(scale, scale);
            }
        }

        /// <summary>Multiplies the zoom of the host.</summary>
        internal void Zoom(double factor)
        {
            double scale = (LayoutTransform as ScaleTransform)?.ScaleX ?? 1;
            scale = Math.Max(0.1, Math.Min(4, scale * factor));
            LayoutTransform = new ScaleTransform(scale, scale);
        }

        /// <summary>Finds the element a visual belongs to (the innermost one), or null.</summary>
        internal static BaseElement FindElement(DependencyObject source)
        {
            while (source != null && !(source is BaseElement) && !(source is BaseHost))
            {
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            }

            return source as BaseElement;
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is UIElement;

        /// <summary>Deletes the selected element.</summary>
        protected abstract void DeleteSelected();

        /// <summary>Selects an element of the host, or nothing.</summary>
        protected abstract void Select(BaseElement element);

        /// <summary>Returns the element a drag that starts on the given element carries.</summary>
        protected virtual BaseElement GetDraggedElement(BaseElement pressed) => pressed;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            pressedElement = FindElement(e.OriginalSource as DependencyObject);
            pressedPoint = e.GetPosition(this);
            Select(pressedElement);

            if (pressedElement == null)
            {
                if (e.ClickCount == 2)
                {
                    IsMaximized = !IsMaximized;
                }

                Focus();
                return;
            }

            pressedOffset = (Vector)e.GetPosition(pressedElement);

            if (pressedElement.Focusable)
            {
                pressedElement.Focus();
            }
            else
            {
                Focus();
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (pressedElement == null || e.LeftButton != MouseButtonState.Pressed)
            {
                pressedElement = null;
                return;
            }

            if (IsBelowDragDistance(e.GetPosition(this) - pressedPoint))
            {
                return;
            }

            BaseElement dragged = GetDraggedElement(pressedElement);
            Vector offset = dragged == pressedElement ? pressedOffset : new Vector();
            pressedElement = null;
            DragDrop.DoDragDrop(this, CreateDataObject(dragged, offset), DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
        }

        /// <summary>Tells whether the mouse moved less than the system's drag distance in both directions.</summary>
        private static bool IsBelowDragDistance(Vector distance)
        {
            return Math.Abs(distance.X) < SystemParameters.MinimumHorizontalDragDistance &&
                   Math.Abs(distance.Y) < SystemParameters.MinimumVerticalDragDistance;
        }

        private static DataObject CreateDataObject(BaseElement element, Vector offset)
        {
            BaseElementDropInfo info = element is BaseIoElement ? new IoElementDropInfo(element) : new BaseElementDropInfo(element);
            info.Offset = offset;
            return new DataObject(typeof(BaseElementDropInfo), info);
        }

        #endregion

        #region Palette drag and drop

        private static void OnPaletteMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender.GetType() == typeof(ItemsControl))
            {
                paletteDragSource = (ItemsControl)sender;
                paletteDragStart = e.GetPosition(paletteDragSource);
            }
        }

        private static void OnPaletteMouseMove(object sender, MouseEventArgs e)
        {
            if (sender != paletteDragSource)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                paletteDragSource = null;
                return;
            }

            if (IsBelowDragDistance(e.GetPosition(paletteDragSource) - paletteDragStart))
            {
                return;
            }

            ItemsControl source = paletteDragSource;
            paletteDragSource = null;
            BaseHost host = HostLocator.Instance.GetActiveHost();
            Messager.Instance.Publish(new FetchDraggedElementMessage(host?.Channel ?? -1, host?.DriveNode ?? -1, source, paletteDragStart, e));
        }

        private static void OnDraggedElementFetched(DraggedElementFetchedMessage message)
        {
            if (message.Element != null && message.ItemsControl != null && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragDrop.DoDragDrop(message.ItemsControl, CreateDataObject(message.Element, new Vector()), DragDropEffects.Copy);
            }
        }

        private static void OnPaletteDrop(object sender, DragEventArgs e)
        {
            if (sender.GetType() == typeof(ItemsControl) &&
                e.Data.GetData(typeof(BaseElementDropInfo)) is IoElementDropInfo info &&
                info.Element is BaseBlockIoElement output && output.Block?.OutputPlaceholder == output && output.Block.Host != null)
            {
                BaseHost host = output.Block.Host.AddressHost;
                Messager.Instance.Publish(new FetchDiagramOutputFromShelfMessage(host.Channel, host.DriveNode, (ItemsControl)sender, output, e.GetPosition((IInputElement)sender)));
            }
        }

        private static void OnBlockOutputDroppedToShelf(BlockOutputDroppedToDiagramOutputShelfMessage message)
        {
            if (message.DroppedElement is BaseBlockIoElement output && output.Block?.Host != null && message.DiagramOutput != null)
            {
                output.Block.Host.LinkToOutput(output.Block, message.DiagramOutput);
            }
        }

        private static void OnDeleteSequenceStateResult(DeleteSequenceStateResultMessage message)
        {
            if (message.Result && message.SequenceState?.SequenceHost != null)
            {
                message.SequenceState.SequenceHost.RemoveState(message.SequenceState);
            }
        }

        #endregion
    }
}
