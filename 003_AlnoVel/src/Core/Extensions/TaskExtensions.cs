using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlnoVel.Core.Extensions
{
    internal static class TaskExtensions
    {
        /// <summary>
        /// Wraps a Task<T> with cancellation support using the given CancellationToken
        /// </summary>
        public static Task<T> AsCancellable<T>(this Task<T> task, CancellationToken token)
        {
            if (!token.CanBeCanceled)
                return task; // No need to wrap if it's not cancellable

            var tcs = new TaskCompletionSource<T>();
            // The registration is never disposed, so the callback stays alive with the token.
            token.Register(() => tcs.TrySetCanceled(token), useSynchronizationContext: false);

            // The original task is not stopped on cancellation; only the returned task completes
            // early. A fault passes on the original exception, not its AggregateException.
            task.ContinueWith(t =>
            {
                if (task.IsCanceled)
                    tcs.TrySetCanceled();
                else if (task.IsFaulted)
                    tcs.TrySetException(t.Exception.InnerExceptions);
                else
                    tcs.TrySetResult(t.Result);
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

            return tcs.Task;
        }
    }
}
