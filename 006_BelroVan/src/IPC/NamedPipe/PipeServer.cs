/*
 * Defines a packet format and a named-pipe server that answers one request per client connection.
 * A packet on the wire is a header followed by body bytes. Initialize creates the pipe and arms an
 * asynchronous wait for a client. ConnectCallback can check the connecting process through
 * SecurityVerification, reads one packet with PipeCommon.recv, passes a request to the
 * RequestReceived handler and writes back its reply. It then disconnects and arms the wait again
 * until the server is disposed. SecurityVerification finds the client process from the pipe handle
 * and accepts it by its name and the digital signature of its executable.
 */
using System;
using System.IO;
using System.IO.Pipes;
using VersaAIPlusLog;

using VersaAIPlusCertificateValidator;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Principal;
using System.Diagnostics;

namespace BelroVan.IPC.NamedPipe
{
    /// <summary>
    /// The header's BodyLength tells a reader how many body bytes follow the fixed-size header.
    /// </summary>
    public class PipePacket
    {
        public PipePacket(PipePacketHeader header)
        {
            Header = header;
        }

        public PipePacket(PipePacketHeader header, byte[] body) : this(header)
        {
            Body = body;
        }

        public PipePacketHeader Header { get; set; }

        public byte[] Body { get; set; }

        /// <summary>
        /// The buffer is sized as Defines.HeaderLength plus the body length, so Header.ToBytes()
        /// must produce exactly HeaderLength bytes, and a null Body is written as zero bytes; for a
        /// 10-byte body the result is HeaderLength + 10 bytes, with the body starting at offset
        /// HeaderLength.
        /// </summary>
        public byte[] ToBytes()
        {
            var body = Body ?? new byte[0];
            var data = new byte[Defines.HeaderLength + body.Length];
            int index = 0;
            AppendBytes(Header.ToBytes(), data, ref index);
            AppendBytes(body, data, ref index);
            return data;
        }

        /// <summary>
        /// Copies all of source into destination at the given offset and moves the offset past it,
        /// so successive calls lay the arrays end to end; Array.Copy throws if destination has too
        /// little room.
        /// </summary>
        public static void AppendBytes(byte[] source, byte[] destination, ref int indexInDestination)
        {
            Array.Copy(source, 0, destination, indexInDestination, source.Length);
            indexInDestination += source.Length;
        }

        /// <summary>
        /// Reads the header from the start of data, then copies the BodyLength bytes that follow
        /// it; bytes past header plus body are ignored, and if data is shorter than that,
        /// Array.Copy throws.
        /// </summary>
        public static PipePacket FromBytes(byte[] data)
        {
            if (data == null || data.Length < Defines.HeaderLength)
            {
                throw new ArgumentException("Invalid data");
            }
            var header = PipePacketHeader.FromBytes(data);

            // body
            var body = new byte[header.BodyLength];
            // A zero-length body skips the copy but still gives an empty array, never null.
            if(header.BodyLength > 0)
            {
                Array.Copy(data, Defines.HeaderLength, body, 0, header.BodyLength);
            }

            return new PipePacket(header, body);
        }

        /// <summary>
        /// BodyLength is taken from the body actually attached; a null body becomes an empty one,
        /// so the packet is then header only.
        /// </summary>
        public static PipePacket GenerateRequestPacket(byte[] body = null)
        {
            if (body == null)
            {
                body = new byte[0];
            }
            var packet = new PipePacket(new PipePacketHeader
            {
                Type = PacketType.Request,
                Reserve = 0,
                Version = Defines.PacketVersion,
                Status = ResponseStatus.NotApplicabale,
                BodyLength = (uint)body.Length,
            }, body);
            return packet;
        }

        /// <summary>
        /// Works like GenerateRequestPacket but marks the packet as a response and carries the
        /// caller's status; ConnectCallback uses it with no body for its Fail reply.
        /// </summary>
        public static PipePacket GenerateResponsePacket(ResponseStatus status, byte[] body = null)
        {
            if (body == null)
            {
                body = new byte[0];
            }
            var packet = new PipePacket(new PipePacketHeader
            {
                Type = PacketType.Response,
                Reserve = 0,
                Version = Defines.PacketVersion,
                Status = status,
                BodyLength = (uint)body.Length,
            }, body);
            return packet;

        }
    }

    /// <summary>
    /// One pipe stream is reused for every client: each connection is checked, handled and
    /// disconnected, and then the same stream waits for the next client.
    /// </summary>
    public class PipeServer : IDisposable
    {
        public delegate PipePacket RequestHandler(PipePacket request);

        /// <summary>
        /// Only one returned packet is sent: with several subscribers, the delegate invocation
        /// yields the last handler's result.
        /// </summary>
        public event RequestHandler RequestReceived;
        private NamedPipeServerStream _pipeStream;
        private bool _disposed;
        /// <summary>
        /// ConnectCallback reads this on every connection; when it is false, clients are served
        /// without any process check.
        /// </summary>
        private bool _isPipeSecurityEnable = true;

        public PipeServer()
        {
        }

        /// <summary>
        /// The finalizer only marks the server disposed, so no new wait is armed; it does not touch
        /// the stream.
        /// </summary>
        ~PipeServer()
        {
            Dispose(false);
        }
        /// <summary>
        /// Returns 0 once the pipe exists and the first wait is armed, or -1 after logging any
        /// exception.
        /// </summary>
        public int Initialize(string pipeName, bool isPipeSecurityEnable = true)
        {
            try
            {
                PipeSecurity ps = new PipeSecurity();

                // The rule lets the world SID read and write, so which clients get served is
                // decided per connection in ConnectCallback rather than by the pipe's access list.
                PipeAccessRule par = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null)
                    , PipeAccessRights.ReadWrite
                    , System.Security.AccessControl.AccessControlType.Allow);

                ps.AddAccessRule(par);

                _pipeStream = NamedPipeServerStreamHelper.CreateNamedPipeServerStream(pipeName
                    , PipeDirection.InOut
                    , 1
                    , PipeTransmissionMode.Byte
                    , PipeOptions.Asynchronous
                    , 2048
                    , 2048
                    , ps
                    , HandleInheritability.None
                    , (PipeAccessRights)0);

                // This is stored before BeginWaitForConnection because the callback reads it as
                // soon as a client connects.
                _isPipeSecurityEnable = isPipeSecurityEnable;

                // The stream itself is passed as the async state, and ConnectCallback takes it
                // from there rather than from the field.
                _pipeStream.BeginWaitForConnection(ConnectCallback, _pipeStream);
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
                return -1;
            }
            
            return 0;
        }

        public int Start()
        {
            return 0;
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Runs once per client connection; it is async void, so every exception has to be caught
        /// inside, and both try blocks log and swallow them.
        /// </summary>
        private async void ConnectCallback(IAsyncResult result)
        {
             var pStream = result.AsyncState as NamedPipeServerStream;
            if(pStream != null)
            {
                try
                {

                    // The client check runs before EndWaitForConnection; a rejected client still
                    // has the wait completed and is then disconnected, and the outer finally arms
                    // the wait again.
                    if (_isPipeSecurityEnable && !SecurityVerification.ValidateConnectedProcess(pStream))
                    {
                        Logger.Log(Logger.LogSeverity.warn, "_currentPipeServerStream ValidateConnectedProcess is");
                        pStream.EndWaitForConnection(result);
                        pStream.Disconnect();
                        return;
                    }
                    // EndWaitForConnection throws once Dispose has closed the stream; the outer
                    // catch logs that, and the finally sees _disposed and stops listening.
                    pStream.EndWaitForConnection(result);
                    if (pStream.IsConnected)
                    {
                        try
                        {
                            var recvPacket = await PipeCommon.recv(pStream);
                            // Only one packet is read per connection; anything other than a
                            // Request packet, including a null result from recv, gets an empty
                            // Fail response.
                            if (recvPacket != null && recvPacket.Header.Type == PacketType.Request)
                            {
                                var response = RequestReceived?.Invoke(recvPacket);
                                await PipeCommon.send(pStream, response);
                                // WaitForPipeDrain blocks until the client has read the reply, so
                                // the Disconnect below does not throw away unread bytes.
                                pStream.WaitForPipeDrain();
                            }
                            else
                            {
                                var response = PipePacket.GenerateResponsePacket(ResponseStatus.Fail);
                                await PipeCommon.send(pStream, response);
                                pStream.WaitForPipeDrain();
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e, "exception happen");
                        }
                        finally
                        {
                            // Disconnect is needed before the same server stream can wait for
                            // another client.
                            pStream.Disconnect();
                        }
                    }

                }
                catch (Exception e)
                {
                    Logger.Log(e, "method exception");
                }
                finally
                {
                    // Arming the wait again on the same stream keeps the server listening; it
                    // stops only after Dispose has set _disposed.
                    if (!_disposed)
                    {
                        pStream.BeginWaitForConnection(ConnectCallback, pStream);

                    }
                }

            }
            
        }

        #region IDispose Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed is set before the stream is closed, so the pending wait, which ends when the
        /// stream closes, does not arm itself again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (disposing && _pipeStream != null)
            {
                _pipeStream.Close();
                _pipeStream.Dispose();
                _pipeStream = null;
            }
        }
        #endregion
    }

    /// <summary>
    /// These P/Invoke declarations load only from System32: GetNamedPipeClientProcessId finds the
    /// client process of a server pipe handle, and QueryFullProcessImageName returns a process's
    /// full executable path.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal class Win32
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern bool GetNamedPipeClientProcessId(Microsoft.Win32.SafeHandles.SafePipeHandle handle, out int id);

        [DllImport("kernel32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint QueryFullProcessImageName(
            IntPtr hProcess,
            uint flags,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder text,
            out uint size);
        public static readonly int TOKEN_QUERY = 0x0008;
        public static readonly int TOKEN_DUPLICATE = 0x0002;
    }

    /// <summary>
    /// Decides per connection whether the process at the other end of the pipe is accepted; any
    /// failed lookup or exception gives false.
    /// </summary>
    public static class SecurityVerification
    {
        public static bool ValidateConnectedProcess(NamedPipeServerStream pipeStream)
        {
            bool IsSafePipe = false;
            try
            {
                int pid;
                bool IsPipeOwnerValid = Win32.GetNamedPipeClientProcessId(pipeStream.SafePipeHandle, out pid);
                // The pid is logged before the call's result is checked, so after a failed call
                // the logged value has no meaning.
                Logger.Log(Logger.LogSeverity.warn, string.Format("_currentPipeServerStream.SafePipeHandle pid is {0}", pid));

                if (IsPipeOwnerValid)
                {
                    using Process process = Process.GetProcessById(pid);
                    // IsRunningAsAdmin tests this server's own identity, not the client's: an
                    // elevated server accepts any client whose executable passes the signature
                    // check, while a non-elevated server also needs the client's process name to
                    // be one of the four listed.
                    if (IsRunningAsAdmin)
                    {
                        string path = GetPathToApp(process);
                        IPipeCertificateValidator validator = new PipeCertificateValidator();
                        IsSafePipe = validator.AssertDigitalSignatureIsValid(path);
                        if (!IsSafePipe)
                        {
                            Logger.Log(Logger.LogSeverity.warn, "Failed to validate pipe signature");
                        }
                        else
                        {
                            Logger.Log(Logger.LogSeverity.warn, "Success to validate pipe signature");
                        }
                    }// if running as admin
                    else
                    {
                        // ProcessName is the executable name without its extension; a name not
                        // listed leaves IsSafePipe false, and the && below then skips the
                        // signature check.
                        switch (process.ProcessName)
                        {
                            case "DRANOVIOUniteBackground":
                                IsSafePipe = true;
                                break;
                            case "DRANOVIOUniteService":
                                IsSafePipe = true;
                                break;
                            case "ToastProxy":
                                IsSafePipe = true;
                                break;
                            case "DRANOVIOUniteShareProxy":
                                IsSafePipe = true;
                                break;
                        }
                        IsSafePipe = IsSafePipe && ValidateSignature(GetPathToApp(process));
                        Logger.Log(Logger.LogSeverity.warn, "Current process is not running as admin: {0}, isSafe:{1}", process.ProcessName, IsSafePipe);
                    }
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.error, "Get GetNamedPipeClientProcessId failed");
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Info, "ValidateConnectedProcess has exception: {0}", e.Message);
            }

            return IsSafePipe;
        }

        /// <summary>
        /// True when the current Windows identity is in the built-in Administrators role; the
        /// identity object is disposed after the check.
        /// </summary>
        private static bool IsRunningAsAdmin
        {
            get
            {
                bool isAdmin = false;
                using (var user = WindowsIdentity.GetCurrent())
                {
                    var principal = new WindowsPrincipal(user);
                    isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
                return isAdmin;
            }
        }

        /// <summary>
        /// Returns the process's full image path, or an empty string when the process is null or
        /// the query fails; a failure is logged with its Win32 error code.
        /// </summary>
        private static string GetPathToApp(Process process)
        {
            string path = string.Empty;

            if (process != null)
            {

                // The starting capacity matches the size the StringBuilder is created with.
                uint capacity = 256;
                StringBuilder stringBuilderPath = new StringBuilder((int)capacity);
                var result = Win32.QueryFullProcessImageName(process.Handle, 0, stringBuilderPath, out capacity);

                if (result != 0)
                {
                    path = stringBuilderPath.ToString();
                }
                else
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    Logger.Log(Logger.LogSeverity.error, string.Format("{0}: error when calling GetProcessImageFileName", errorCode));
                }
            }

            return path;
        }

        /// <summary>
        /// Wraps PipeCertificateValidator and logs the outcome with the file path, returning the
        /// validator's result unchanged.
        /// </summary>
        public static bool ValidateSignature(string filePath)
        {
            IPipeCertificateValidator validator = new PipeCertificateValidator();
            bool IsSafePipe = validator.AssertDigitalSignatureIsValid(filePath);
            if (!IsSafePipe)
            {
                Logger.Log(Logger.LogSeverity.warn, "Failed to validate imc signature, filePath:" + filePath);
                return IsSafePipe;
            }
            Logger.Log(Logger.LogSeverity.warn, "Success to validate imc signature, filePath:" + filePath);
            return IsSafePipe;
        }

    }

}
