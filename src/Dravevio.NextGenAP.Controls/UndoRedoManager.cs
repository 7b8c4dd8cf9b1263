using System;
using System.Collections.Generic;

namespace Dravevio.NextGenAP.Controls
{
    /// <summary>Undo and redo of the edits of the sequence and its diagrams.</summary>
    public interface IUndoRedoManager
    {
        event EventHandler UndoStackChanged;

        event EventHandler RedoStackChanged;

        event EventHandler HistoryCleared;

        event EventHandler UndoStateSaved;

        event EventHandler Undone;

        event EventHandler Redone;

        bool CanUndo { get; }

        bool CanRedo { get; }

        int UndoStateNumber { get; }

        int RedoStateNumber { get; }

        void SaveStateToUndoStack(string description, int orderNumber, int nextGenSeqTypeProgIndex);

        int PeekSequenceStateOrderFromUndoStack();

        int PeekSequenceStateOrderFromRedoStack();

        void Undo();

        void Redo();

        void UndoState();

        void RedoState();

        void Clear();
    }

    /// <summary>
    /// Keeps snapshots of sequence states, tagged with the state's Order (0 = base state), on an undo and a redo stack.
    /// The snapshots come from SnapshotProvider, which the active sequence host sets.
    /// </summary>
    public class UndoRedoManager : IUndoRedoManager
    {
        #region Fields

        private readonly Stack<Entry> undoStack = new Stack<Entry>();

        private readonly Stack<Entry> redoStack = new Stack<Entry>();

        #endregion

        #region Events

        public event EventHandler UndoStackChanged;

        public event EventHandler RedoStackChanged;

        public event EventHandler HistoryCleared;

        public event EventHandler UndoStateSaved;

        public event EventHandler Undone;

        public event EventHandler Redone;

        #endregion

        #region Properties

        /// <summary>Gets the manager of the application.</summary>
        public static UndoRedoManager Instance { get; } = new UndoRedoManager();

        /// <summary>Gets or sets the function that takes a snapshot of the state with the given order and returns the action that restores it.</summary>
        public Func<int, Action> SnapshotProvider { get; set; }

        public bool CanUndo => undoStack.Count > 0;

        public bool CanRedo => redoStack.Count > 0;

        /// <summary>Gets the order of the state the next undo restores (0 when there is none).</summary>
        public int UndoStateNumber => PeekSequenceStateOrderFromUndoStack();

        /// <summary>Gets the order of the state the next redo restores (0 when there is none).</summary>
        public int RedoStateNumber => PeekSequenceStateOrderFromRedoStack();

        #endregion

        #region Methods

        /// <summary>Saves a snapshot of the state with the given order before it is edited; clears the redo stack.</summary>
        public void SaveStateToUndoStack(string description, int orderNumber, int nextGenSeqTypeProgIndex)
        {
            undoStack.Push(TakeSnapshot(description, orderNumber, nextGenSeqTypeProgIndex));
            redoStack.Clear();
            Raise(UndoStateSaved);
            Raise(UndoStackChanged);
            Raise(RedoStackChanged);
        }

        public int PeekSequenceStateOrderFromUndoStack() => undoStack.Count > 0 ? undoStack.Peek().Order : 0;

        public int PeekSequenceStateOrderFromRedoStack() => redoStack.Count > 0 ? redoStack.Peek().Order : 0;

        /// <summary>Restores the last saved snapshot; the current state goes to the redo stack.</summary>
        public void Undo()
        {
            if (Restore(undoStack, redoStack))
            {
                Raise(Undone);
            }
        }

        /// <summary>Restores the last undone snapshot; the current state goes to the undo stack.</summary>
        public void Redo()
        {
            if (Restore(redoStack, undoStack))
            {
                Raise(Redone);
            }
        }

        public void UndoState() => Undo();

        public void RedoState() => Redo();

        /// <summary>Forgets the history.</summary>
        public void Clear()
        {
            undoStack.Clear();
            redoStack.Clear();
            Raise(HistoryCleared);
            Raise(UndoStackChanged);
            Raise(RedoStackChanged);
        }

        private bool Restore(Stack<Entry> from, Stack<Entry> to)
        {
            if (from.Count == 0)
            {
                return false;
            }

            Entry entry = from.Pop();
            to.Push(TakeSnapshot(entry.Description, entry.Order, entry.ProgramIndex));
            entry.Restore?.Invoke();
            Raise(UndoStackChanged);
            Raise(RedoStackChanged);
            return true;
        }

        private Entry TakeSnapshot(string description, int order, int programIndex)
        {
            return new Entry
            {
                Description = description,
                Order = order,
                ProgramIndex = programIndex,
                Restore = SnapshotProvider?.Invoke(order)
            };
        }

        private void Raise(EventHandler handler) => handler?.Invoke(this, EventArgs.Empty);

        #endregion

        private sealed class Entry
        {
            public string Description { get; set; }

            public int Order { get; set; }

            public int ProgramIndex { get; set; }

            public Action Restore { get; set; }
        }
    }
}
