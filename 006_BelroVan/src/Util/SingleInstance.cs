using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace BelroVan.Util
{
    /// <summary>
    /// One running instance per id: the first holds a named mutex and listens on a pipe of the
    /// same name; a later one hands its command line to the first over that pipe and is refused.
    /// </summary>
    public static class SingleInstance
    {
        private static Mutex _mutex;
        private static NamedPipeServerStream _server;

        public static bool Initialize(string uniqueName, Func<IList<string>, bool> signalExternalCommandLineArgs)
        {
            var mutex = new Mutex(true, uniqueName, out bool createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }
            // Mono's named mutexes are seen only inside their own process, so a first instance
            // elsewhere is found by its pipe.
            try
            {
                using (var client = new NamedPipeClientStream(".", uniqueName, PipeDirection.Out))
                {
                    client.Connect(200);
                    using (var writer = new StreamWriter(client))
                    {
                        writer.WriteLine(JsonConverter.ToJson(Environment.GetCommandLineArgs()));
                    }
                }
                return false;
            }
            catch (Exception)
            {
            }
            _mutex = mutex;
            _server = new NamedPipeServerStream(uniqueName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            _server.BeginWaitForConnection(result => OnSecondInstance(result, signalExternalCommandLineArgs), null);
            return true;
        }

        private static void OnSecondInstance(IAsyncResult result, Func<IList<string>, bool> signalExternalCommandLineArgs)
        {
            try
            {
                _server.EndWaitForConnection(result);
                var args = new StreamReader(_server).ReadLine().FromJson<List<string>>();
                signalExternalCommandLineArgs?.Invoke(args);
                _server.Disconnect();
                _server.BeginWaitForConnection(next => OnSecondInstance(next, signalExternalCommandLineArgs), null);
            }
            catch (Exception)
            {
            }
        }
    }
}
