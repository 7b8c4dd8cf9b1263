/*
 * Runs AsyncCommandWithParameterAndResult under a chosen synchronization context and drives
 * UndoRedoManager through save, undo, redo and clear. The undo test's SnapshotProvider, given a
 * state order, captures that order's current text and returns an action that writes it back.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Dravevio.NextGenAP.App.ViewModels;
using Dravevio.NextGenAP.Controls;

using Xunit;

namespace NextGenAP.Tests
{
    /// <summary>
    /// The app's asynchronous command and the undo/redo history of the edits.
    /// </summary>
    public class EditingTests
    {
        /// <summary>
        /// The base Post queues the callback on the thread pool, so the command still completes;
        /// Interlocked because Post may be called from another thread.
        /// </summary>
        private class CountingContext : SynchronizationContext
        {
            public int Posts;

            public override void Post(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref this.Posts);
                base.Post(d, state);
            }
        }

        /// <summary>
        /// The context is current only during Execute, so any post it receives must come from a
        /// context the command captured then.
        /// </summary>
        private static int Run(Func<int, int> function, SynchronizationContext context)
        {
            var completed = new TaskCompletionSource<int>();
            var command = new AsyncCommandWithParameterAndResult<int, int>(function) { Completed = (s, r) => completed.SetResult(r) };
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            command.Execute(21);
            SynchronizationContext.SetSynchronizationContext(previous);
            // Five seconds bound the wait, so a Completed that never comes fails the test instead
            // of hanging it.
            Assert.True(completed.Task.Wait(5000));
            return completed.Task.Result;
        }

        [Fact]
        public void CommandReportsResultOnTheCallersContextAndDefaultOnFailure()
        {
            var context = new CountingContext();

            Assert.Equal(42, Run(x => x * 2, context));
            // 21 * 2 = 42 arrives through exactly one post to the context that was current at
            // Execute.
            Assert.Equal(1, context.Posts);
            // A throwing function still completes, reporting default(int), 0; with a null context
            // there is nothing to post to.
            Assert.Equal(0, Run(x => throw new InvalidOperationException(), null));
        }

        [Fact]
        public void UndoAndRedoRestoreTheSnapshots()
        {
            var states = new Dictionary<int, string> { [3] = "A" };
            var manager = new UndoRedoManager { SnapshotProvider = order => { var value = states[order]; return () => states[order] = value; } };

            manager.SaveStateToUndoStack("edit", 3, 0);
            states[3] = "B";
            // For Redo to give B back, Undo must snapshot order 3 while it still reads B, before
            // restoring A.
            manager.Undo();
            Assert.Equal(("A", false, true), (states[3], manager.CanUndo, manager.CanRedo));

            manager.Redo();
            Assert.Equal(("B", true, false), (states[3], manager.CanUndo, manager.CanRedo));
        }

        [Fact]
        public void HistoryKeepsTheStateOrdersAndForgetsRedoOnNewEdit()
        {
            var manager = new UndoRedoManager();
            var cleared = 0;
            manager.HistoryCleared += (s, e) => cleared++;

            manager.SaveStateToUndoStack("a", 3, 0);
            manager.SaveStateToUndoStack("b", 5, 0);
            manager.Undo();
            // Undo moves order 5 to the redo side; 3 stays on top of undo.
            Assert.Equal((3, 5), (manager.UndoStateNumber, manager.RedoStateNumber));

            manager.SaveStateToUndoStack("c", 7, 0);
            // The new edit empties redo, which then peeks as 0.
            Assert.Equal((7, 0), (manager.PeekSequenceStateOrderFromUndoStack(), manager.PeekSequenceStateOrderFromRedoStack()));

            manager.Clear();
            Assert.Equal((false, false, 1), (manager.CanUndo, manager.CanRedo, cleared));
        }
    }
}
