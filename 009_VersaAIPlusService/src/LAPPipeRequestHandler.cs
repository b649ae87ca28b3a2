/*
 * Signature every pipe request handler takes: server and request in, response out.
 */
using BelroVan.IPC;

namespace VersaAIPlusService
{
    public delegate IPCResponse LAPPipeRequestHandler(LAPPipeServer sender, IPCRequest ipcRequest);
}
