using System;
using System.Threading;
using System.Threading.Tasks;

namespace BelroVan.Util
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Waits for the task, or throws OperationCanceledException as soon as the token fires.
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var cancelled = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
            {
                if (task != await Task.WhenAny(task, cancelled.Task))
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }
            return await task;
        }
    }
}
