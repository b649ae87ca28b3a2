// Stand-in for WinRT's Windows.ApplicationModel.AppService. There is no store app here, so the
// connection is a relay: OpenAsync connects to the local named pipe "<PackageFamilyName>_<AppServiceName>",
// where another local program plays the store app, and value sets cross it as JSON, one frame a
// line, both ways:
//   {"id": 1, "kind": "request", "message": {...}}
//   {"id": 1, "kind": "response", "status": "Success", "message": {...}}
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success = 0,
        AppNotInstalled,
        AppUnavailable,
        AppServiceUnavailable,
        Unknown,
    }

    public enum AppServiceResponseStatus
    {
        Success = 0,
        Failure,
        ResourceLimitsExceeded,
        Unknown,
    }

    public enum AppServiceClosedStatus
    {
        Completed = 0,
        Canceled,
        ResourceLimitsExceeded,
        Unknown,
    }

    public class AppServiceResponse
    {
        public AppServiceResponseStatus Status { get; internal set; }
        public ValueSet Message { get; internal set; }
    }

    public class AppServiceRequest
    {
        private readonly AppServiceConnection _connection;
        private readonly long _id;

        internal AppServiceRequest(AppServiceConnection connection, long id, ValueSet message)
        {
            _connection = connection;
            _id = id;
            Message = message;
        }

        public ValueSet Message { get; }

        public IAsyncOperation<AppServiceResponseStatus> SendResponseAsync(ValueSet message)
        {
            var sent = _connection.Send(_id, "response", message, AppServiceResponseStatus.Success);
            return new AsyncOperation<AppServiceResponseStatus>(Task.FromResult(sent ? AppServiceResponseStatus.Success : AppServiceResponseStatus.Failure));
        }
    }

    public class AppServiceRequestReceivedEventArgs
    {
        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request)
        {
            Request = request;
        }

        public AppServiceRequest Request { get; }
    }

    public class AppServiceClosedEventArgs
    {
        internal AppServiceClosedEventArgs(AppServiceClosedStatus status)
        {
            Status = status;
        }

        public AppServiceClosedStatus Status { get; }
    }

    public class AppServiceConnection : IDisposable
    {
        private NamedPipeClientStream _pipe;
        private StreamWriter _writer;
        private long _nextId;
        private readonly object _writeLock = new object();
        private readonly ConcurrentDictionary<long, TaskCompletionSource<AppServiceResponse>> _pending = new ConcurrentDictionary<long, TaskCompletionSource<AppServiceResponse>>();

        public string AppServiceName { get; set; }
        public string PackageFamilyName { get; set; }

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;
        public event TypedEventHandler<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        public IAsyncOperation<AppServiceConnectionStatus> OpenAsync()
        {
            return new AsyncOperation<AppServiceConnectionStatus>(Task.Run(() =>
            {
                var pipe = new NamedPipeClientStream(".", PackageFamilyName + "_" + AppServiceName, PipeDirection.InOut, PipeOptions.Asynchronous);
                try
                {
                    pipe.Connect(1000);
                }
                catch (Exception)
                {
                    pipe.Dispose();
                    // Any connect failure, the one-second timeout included, gives
                    // AppServiceUnavailable in this stub; WinRT also reports AppNotInstalled or
                    // AppUnavailable where those apply.
                    return AppServiceConnectionStatus.AppServiceUnavailable;
                }
                _pipe = pipe;
                _writer = new StreamWriter(pipe) { AutoFlush = true };
                new Thread(ReadFrames) { IsBackground = true }.Start(new StreamReader(pipe));
                return AppServiceConnectionStatus.Success;
            }));
        }

        public IAsyncOperation<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            var id = Interlocked.Increment(ref _nextId);
            var tcs = new TaskCompletionSource<AppServiceResponse>();
            _pending[id] = tcs;
            if (!Send(id, "request", message, AppServiceResponseStatus.Success))
            {
                _pending.TryRemove(id, out _);
                tcs.TrySetResult(new AppServiceResponse { Status = AppServiceResponseStatus.Failure, Message = new ValueSet() });
            }
            return new AsyncOperation<AppServiceResponse>(tcs.Task);
        }

        internal bool Send(long id, string kind, ValueSet message, AppServiceResponseStatus status)
        {
            var frame = new JObject
            {
                ["id"] = id,
                ["kind"] = kind,
                ["status"] = status.ToString(),
                ["message"] = JObject.FromObject(message ?? new ValueSet()),
            };
            try
            {
                lock (_writeLock)
                {
                    _writer.WriteLine(frame.ToString(Formatting.None));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ReadFrames(object state)
        {
            var reader = (StreamReader)state;
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var frame = JObject.Parse(line);
                    var id = (long)frame["id"];
                    var message = new ValueSet();
                    foreach (var property in ((JObject)frame["message"]).Properties())
                    {
                        // Only plain values survive: an array arrives as null and a whole number
                        // as long. This is unlike WinRT, whose ValueSet carries arrays and keeps
                        // Int32 as Int32.
                        message[property.Name] = (property.Value as JValue)?.Value;
                    }
                    if ((string)frame["kind"] == "response")
                    {
                        if (_pending.TryRemove(id, out var tcs))
                        {
                            var status = (AppServiceResponseStatus)Enum.Parse(typeof(AppServiceResponseStatus), (string)frame["status"]);
                            tcs.TrySetResult(new AppServiceResponse { Status = status, Message = message });
                        }
                    }
                    else
                    {
                        RequestReceived?.Invoke(this, new AppServiceRequestReceivedEventArgs(new AppServiceRequest(this, id, message)));
                    }
                }
            }
            catch (Exception)
            {
            }
            if (_pipe != null)
            {
                foreach (var tcs in _pending.Values)
                {
                    tcs.TrySetResult(new AppServiceResponse { Status = AppServiceResponseStatus.Failure, Message = new ValueSet() });
                }
                ServiceClosed?.Invoke(this, new AppServiceClosedEventArgs(AppServiceClosedStatus.Completed));
            }
        }

        public void Dispose()
        {
            var pipe = _pipe;
            _pipe = null;
            pipe?.Dispose();
        }
    }
}
