using System;
using System.IO;
using System.IO.Pipes;

namespace BelroVan.IPC.NamedPipe
{
    public static class NamedPipeServerStreamHelper
    {
        /// <summary>
        /// Creates the server stream with the given ACL. Where the runtime has no pipe ACLs (Mono
        /// on Unix refuses any security object), the same stream is created without them.
        /// </summary>
        public static NamedPipeServerStream CreateNamedPipeServerStream(string pipeName, PipeDirection direction, int maxNumberOfServerInstances,
            PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize, PipeSecurity pipeSecurity,
            HandleInheritability inheritability, PipeAccessRights additionalAccessRights)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return new NamedPipeServerStream(pipeName, direction, maxNumberOfServerInstances, transmissionMode, options, inBufferSize, outBufferSize);
            }
            return new NamedPipeServerStream(pipeName, direction, maxNumberOfServerInstances, transmissionMode, options, inBufferSize, outBufferSize,
                pipeSecurity, inheritability, additionalAccessRights);
        }
    }
}
