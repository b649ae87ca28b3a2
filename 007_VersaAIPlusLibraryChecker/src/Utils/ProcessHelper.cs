/*
 * Waits asynchronously for a Process to exit by using its Exited event and a TaskCompletionSource
 * instead of a blocked thread. The first overload completes when the process exits and throws when
 * the token is cancelled. The second adds a timeout by linking a timeout token with the caller's
 * token, returning false on timeout and true on exit.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace VersaAIPlusLibraryChecker.Utils
{
    public static class ProcessHelper
    {
        public static async Task WaitForExitAsync(Process process, CancellationToken cancellationToken = default)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            if (process.HasExited)
            {
                return;
            }

            // RunContinuationsAsynchronously keeps the awaiting code from running inline on the
            // thread that raises Exited or cancels the token.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler exitedHandler = (sender, e) => tcs.TrySetResult(true);
            process.EnableRaisingEvents = true;
            process.Exited += exitedHandler;

            try
            {
                // Checked again after subscribing, covering a process that exited between the
                // first check and the handler being attached.
                if (process.HasExited)
                {
                    return;
                }

                // Cancellation marks the task canceled, so the await throws TaskCanceledException
                // carrying the token; the registration is disposed once the await ends.
                using (cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken)))
                {
                    await tcs.Task.ConfigureAwait(false);
                }

            }
            finally
            {
                // The handler is detached on every path, including cancellation.
                process.Exited -= exitedHandler;
            }
        }

        public static async Task<bool> WaitForExitAsync(Process process, int millisecondsTimeout, CancellationToken cancellationToken = default)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            if (process.HasExited)
            {
                return true;
            }

            // With millisecondsTimeout 5000, after 5 s the timeout source cancels the linked
            // token, the inner wait throws, the filter sees the timeout and false is returned.
            using (var timeoutTokenSource = new CancellationTokenSource(millisecondsTimeout))
            using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token))
            {
                try
                {
                    await WaitForExitAsync(process, linkedTokenSource.Token).ConfigureAwait(false);
                    return true;
                }
                catch (OperationCanceledException) when (timeoutTokenSource.IsCancellationRequested)
                {
                    return false;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation that came from the caller's token, not the timeout, is passed
                    // on to the caller.
                    throw;
                }
            }
        }
    }
}
