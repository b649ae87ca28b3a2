// Stand-in for WinRT's Windows.Foundation async types: an operation wraps a Task, reports through
// Completed, GetResults and ErrorCode, and can be awaited.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started = 0,
        Completed,
        Canceled,
        Error,
    }

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncOperation<TResult>
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
        TResult GetResults();
        TaskAwaiter<TResult> GetAwaiter();
    }

    public class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> _task;
        private AsyncOperationCompletedHandler<TResult> _completed;

        public AsyncOperation(Task<TResult> task)
        {
            _task = task;
        }

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return _completed; }
            set
            {
                _completed = value;
                // Each assignment is accepted and adds its own continuation, so a handler set
                // earlier still runs. On Windows, Completed can be set only once, and a second
                // assignment throws.
                _task.ContinueWith(t => value?.Invoke(this, Status), TaskScheduler.Default);
            }
        }

        public AsyncStatus Status
        {
            get
            {
                if (_task.IsCanceled)
                {
                    return AsyncStatus.Canceled;
                }
                if (_task.IsFaulted)
                {
                    return AsyncStatus.Error;
                }
                return _task.IsCompleted ? AsyncStatus.Completed : AsyncStatus.Started;
            }
        }

        public Exception ErrorCode
        {
            get { return _task.Exception?.InnerException; }
        }

        public TResult GetResults()
        {
            // Before the task finishes, this blocks until it does. If the task faulted, it throws
            // an AggregateException. On Windows, GetResults on an operation that has not completed
            // throws instead of waiting.
            return _task.Result;
        }

        public TaskAwaiter<TResult> GetAwaiter()
        {
            return _task.GetAwaiter();
        }
    }
}

namespace Windows.Foundation.Collections
{
    public class ValueSet : Dictionary<string, object>
    {
    }
}
