using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Core.Messages;

namespace Dravevio.NextGenAP.Controls.Messages.AppMessages
{
    #region Editing

    /// <summary>The diagram outputs changed: the output lists update their "used" marks.</summary>
    public class DiagramOutputListChangedMessage
    {
    }

    /// <summary>The sequence states were added, removed or reordered.</summary>
    public class SequenceStatesChangedMessage : BaseDriveConnectionMessage
    {
        public SequenceStatesChangedMessage(int channel, int driveNode, List<SequenceStateElement> states)
            : base(channel, driveNode)
        {
            States = states;
        }

        public List<SequenceStateElement> States { get; }
    }

    /// <summary>The content of a sequence host was edited, undone or redone.</summary>
    public class SequenceHostContextChangedMessage
    {
    }

    /// <summary>The inspector document of the selected element changed; Id is the id of the sequence host.</summary>
    public class SelectedElementDocumentChangedMessage
    {
        public SelectedElementDocumentChangedMessage(string id, FlowDocument document)
        {
            Id = id;
            Document = document;
        }

        public string Id { get; }

        public FlowDocument Document { get; }
    }

    /// <summary>The number of blocks may have changed.</summary>
    public class UpdateBlockCountIndicatorMessage : BaseDriveConnectionMessage
    {
        public UpdateBlockCountIndicatorMessage(int channel, int driveNode)
            : base(channel, driveNode)
        {
        }
    }

    /// <summary>A diagram finished loading.</summary>
    public class DiagramLoadFinishedMessage
    {
    }

    /// <summary>A connection could not be routed in ConnectionHost.</summary>
    public class PathCalculationFailedMessage : BaseDriveConnectionMessage
    {
        public PathCalculationFailedMessage(int channel, int driveNode, BaseHost connectionHost)
            : base(channel, driveNode)
        {
            ConnectionHost = connectionHost;
        }

        public BaseHost ConnectionHost { get; }
    }

    #endregion

    #region Drag and drop

    /// <summary>A drag starts in a palette list: the view model finds the element at DraggingStartingPoint.</summary>
    public class FetchDraggedElementMessage : BaseDriveConnectionMessage
    {
        public FetchDraggedElementMessage(int channel, int driveNode, ItemsControl itemsControl, Point draggingStartingPoint, MouseEventArgs mouseEventArgs)
            : base(channel, driveNode)
        {
            ItemsControl = itemsControl;
            DraggingStartingPoint = draggingStartingPoint;
            MouseEventArgs = mouseEventArgs;
        }

        public ItemsControl ItemsControl { get; }

        public Point DraggingStartingPoint { get; }

        public MouseEventArgs MouseEventArgs { get; }
    }

    /// <summary>The view model's answer to FetchDraggedElementMessage: the element to drag.</summary>
    public class DraggedElementFetchedMessage
    {
        public DraggedElementFetchedMessage(ItemsControl itemsControl, MouseEventArgs mouseEventArgs, BaseElement element)
        {
            ItemsControl = itemsControl;
            MouseEventArgs = mouseEventArgs;
            Element = element;
        }

        public ItemsControl ItemsControl { get; }

        public MouseEventArgs MouseEventArgs { get; }

        public BaseElement Element { get; }
    }

    /// <summary>A block output was dropped on a palette list: the view model finds the diagram output at MousePosition.</summary>
    public class FetchDiagramOutputFromShelfMessage : BaseDriveConnectionMessage
    {
        public FetchDiagramOutputFromShelfMessage(int channel, int driveNode, ItemsControl itemsControl, BaseIoElement droppedElement, Point mousePosition)
            : base(channel, driveNode)
        {
            ItemsControl = itemsControl;
            DroppedElement = droppedElement;
            MousePosition = mousePosition;
        }

        public ItemsControl ItemsControl { get; }

        public BaseIoElement DroppedElement { get; }

        public Point MousePosition { get; }
    }

    /// <summary>The view model's answer to FetchDiagramOutputFromShelfMessage: link DroppedElement to DiagramOutput.</summary>
    public class BlockOutputDroppedToDiagramOutputShelfMessage
    {
        public BlockOutputDroppedToDiagramOutputShelfMessage(BaseIoElement droppedElement, BaseDiagramOutputElement diagramOutput, Point mousePosition)
        {
            DroppedElement = droppedElement;
            DiagramOutput = diagramOutput;
            MousePosition = mousePosition;
        }

        public BaseIoElement DroppedElement { get; }

        public BaseDiagramOutputElement DiagramOutput { get; }

        public Point MousePosition { get; }
    }

    #endregion

    #region Sequence host

    /// <summary>The host area was maximized or restored.</summary>
    public class IsMaximizedChangedMessage : BaseDriveConnectionMessage
    {
        public IsMaximizedChangedMessage(int channel, int driveNode, bool isMaximized)
            : base(channel, driveNode)
        {
            IsMaximized = isMaximized;
        }

        public bool IsMaximized { get; }
    }

    /// <summary>The user wants to delete a state: the view model asks and answers with DeleteSequenceStateResultMessage.</summary>
    public class DeleteSequenceStateRequestMessage : BaseDriveConnectionMessage
    {
        public DeleteSequenceStateRequestMessage(int channel, int driveNode, SequenceStateElement sequenceState)
            : base(channel, driveNode)
        {
            SequenceState = sequenceState;
        }

        public SequenceStateElement SequenceState { get; }

        /// <summary>Gets the state to delete (same as SequenceState).</summary>
        public SequenceStateElement SelectedSequenceState => SequenceState;
    }

    /// <summary>The answer to DeleteSequenceStateRequestMessage; the state is removed when Result is true.</summary>
    public class DeleteSequenceStateResultMessage
    {
        public DeleteSequenceStateResultMessage(SequenceStateElement sequenceState, bool result)
        {
            SequenceState = sequenceState;
            Result = result;
        }

        public SequenceStateElement SequenceState { get; }

        public bool Result { get; }
    }

    /// <summary>Starts (Enabled) or stops the value updates.</summary>
    public class ValueUpdatesMessage : BaseDriveConnectionMessage
    {
        public ValueUpdatesMessage(int channel, int driveNode, bool enabled)
            : base(channel, driveNode)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }

    #endregion
}
