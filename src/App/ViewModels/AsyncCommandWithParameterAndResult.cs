using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dravevio.NextGenAP.App.ViewModels
{
    /// <summary>
    /// The event arguments of the preview of an <see cref="AsyncCommandWithParameterAndResult{TParam, TResult}"/>.
    /// </summary>
    public class CommandCancelationToken : EventArgs
    {
    }

    /// <summary>
    /// Runs a function on a worker thread and reports its result on the thread that started it.
    /// </summary>
    /// <typeparam name="TParam">Type of the parameter.</typeparam>
    /// <typeparam name="TResult">Type of the result.</typeparam>
    public class AsyncCommandWithParameterAndResult<TParam, TResult>
    {
        private readonly Func<TParam, TResult> execute;

        public AsyncCommandWithParameterAndResult(Func<TParam, TResult> execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Called before the execution.
        /// </summary>
        public EventHandler<CommandCancelationToken> Preview { get; set; }

        /// <summary>
        /// Called with the result (default when the function failed) on the thread that called <see cref="Execute"/>.
        /// </summary>
        public EventHandler<TResult> Completed { get; set; }

        public void Execute(TParam parameter)
        {
            Preview?.Invoke(this, new CommandCancelationToken());

            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(() => execute(parameter)).ContinueWith(task =>
            {
                TResult result = task.IsFaulted ? default(TResult) : task.Result;
                if (context == null)
                {
                    Completed?.Invoke(this, result);
                }
                else
                {
                    context.Post(state => Completed?.Invoke(this, result), null);
                }
            });
        }
    }
}
