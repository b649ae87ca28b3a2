/*
 * Keeps one process-wide app service connection to an app service in the current package. Outgoing
 * IPC messages are wrapped as JSON under a single key, and incoming requests are unwrapped and
 * raised as MessageReceived events. InitializeAsync must succeed before SendMessageAsync, which
 * throws while the channel is not ready. InitializeAsync retries OpenAsync until it succeeds and
 * starts a ten-second window watchdog alongside it. When the service closes, ChannelClosed fires
 * and the process is then killed, so subscribers must finish their work synchronously. The
 * connecting flag shared by InitializeAsync and Finialize makes teardown a no-op while an open is
 * in progress.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel;
using Windows.Foundation.Collections;
using BelroVan.Util;
using BelroVan.IPC;
using BelroVan.IPC.AppService;
using Logger = VersaAIPlusLog.Logger;
using BelroVan.Defines;
using VersaAIPlusBackground.Utils;

namespace VersaAIPlusBackground.Core.IPC.AppService
{
    public class AppServiceChannel : IIPCChannel
    {
        /// <summary>
        /// Single shared instance; the private constructor forces every caller onto the same
        /// connection and flags.
        /// </summary>
        public static AppServiceChannel Instance { get; } = new AppServiceChannel();

        /// <summary>
        /// True only while InitializeAsync is inside its try block; it rejects re-entrant
        /// initialization and makes Finialize skip disposal.
        /// </summary>
        private bool appServiceConnecting = false;
        private AppServiceConnection appServiceConnection;

        public bool IsChannelReady { get; private set; } = false;
        public string LocalAppId { get; set; }
        public string RemoteAppId { get; set; }

        public event IPCMessageReceivedHandler MessageReceived;
        public event IPCChannelClosedHandler ChannelClosed;

        private AppServiceChannel()
        {
        }

        /// <summary>
        /// Fire-and-forget check that waits 10 s and then looks for a window named
        /// AppInfo.AppWindowName. If none is found, it kills the process named
        /// AppInfo.UWPProcessName and shuts this application down. It is started on every
        /// initialization attempt, even one that connects at once.
        /// </summary>
        private void HandleAppServiceNotConnected()
        {
            _ = Task.Run(async () =>
            {
                await Task.Delay(10000);
                var uwpWnd = WindowHelper.FindWindowsByName(AppInfo.AppWindowName);
                Logger.Log(Logger.LogSeverity.Info, $"HandleAppServiceNotConnected uwpWnd:{uwpWnd}");

                if (uwpWnd == IntPtr.Zero)
                {
                    ProcessUtils.KillProcess(AppInfo.UWPProcessName);
                    // Shutdown is marshalled to the application dispatcher because this code runs
                    // on a thread-pool thread.
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        App.Current.Shutdown();
                    });
                }
            });
        }

        /// <summary>
        /// Returns 0 on success. Returns -1 if the channel is already ready or an exception occurs,
        /// and -2 if another call is still connecting. While OpenAsync keeps failing it never
        /// returns, retrying every 500 ms with no limit.
        /// </summary>
        public async Task<int> InitializeAsync()
        {
            Logger.Log(Logger.LogSeverity.Info, "app service initialize");

            if (IsChannelReady)
            {
                Logger.Log(Logger.LogSeverity.Info, "app service already initialized, return");
                return -1;
            }

            if (appServiceConnecting)
            {
                Logger.Log(Logger.LogSeverity.Info, "app sercice connecting, return");
                return -2;
            }

            try
            {
                appServiceConnecting = true;
                HandleAppServiceNotConnected();
                // The connection and its handlers are created once and reused across retries;
                // Finialize nulls the field, so a later call builds a fresh one.
                if (this.appServiceConnection == null)
                {
                    Logger.Log(Logger.LogSeverity.Info, "create appservice connection");
                    this.appServiceConnection = new AppServiceConnection();
                    this.appServiceConnection.AppServiceName = Define.AppServiceName;
                    this.appServiceConnection.PackageFamilyName = Package.Current.Id.FamilyName;
                    this.appServiceConnection.RequestReceived += Connection_RequestReceived;
                    this.appServiceConnection.ServiceClosed += Connection_ServiceClosed;
                }

                var status = AppServiceConnectionStatus.Unknown;
                while (status != AppServiceConnectionStatus.Success)
                {
                    status = await this.appServiceConnection.OpenAsync();
                    Logger.Log(Logger.LogSeverity.Info, $"connect status: {status}");

                    if (status != AppServiceConnectionStatus.Success)
                    {
                        await Task.Delay(500);
                    }
                }

                // Ready is set only after a Success status, so SendMessageAsync cannot use an
                // unopened connection.
                this.IsChannelReady = true;
                this.LocalAppId = IPCAppIDs.IPCAppID_Background;
                this.RemoteAppId = IPCAppIDs.IPCAppID_UWP;
            }
            catch (Exception e)
            {
                Logger.Log(e, "method excetion");
                return -1;
            }
            finally
            {
                // Cleared on every exit path, including exceptions, so a failed attempt does not
                // block later calls with -2.
                appServiceConnecting = false;
            }
            return 0;
        }

        /// <summary>
        /// Disposes and drops the connection unless a connect is in progress; IsChannelReady is
        /// left unchanged here.
        /// </summary>
        public void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "App service finialize");
            if (appServiceConnecting)
            {
                Logger.Log(Logger.LogSeverity.Info, "app sercice connecting, return");
                return;
            }
            this.appServiceConnection?.Dispose();
            this.appServiceConnection = null;
        }

        public async Task ReinitializeAsync()
        {
            Logger.Log(Logger.LogSeverity.Info, "Reinitialize app service connection");
            Finialize();
            await InitializeAsync();
        }

        /// <summary>
        /// Serializes the message to JSON under Define.AppServiceMessageKey and returns true only
        /// when the response status is Success. Send errors are logged and yield false, while a
        /// null message or an unready channel throw instead.
        /// </summary>
        public async Task<bool> SendMessageAsync(IPCMessage ipcMessage)
        {
            var result = false;

            if (ipcMessage == null)
                throw new ArgumentException("Invalid response");

            if (!IsChannelReady)
                throw new Exception("App service not ready");

            try
            {
                var valueSet = new ValueSet();
                var message = JsonConverter.ToJson(ipcMessage);

                Logger.Log(Logger.LogSeverity.Info, "send message");
                valueSet.Add(Define.AppServiceMessageKey, message);

                var response = await this.appServiceConnection.SendMessageAsync(valueSet);
                if (response != null && response.Status == AppServiceResponseStatus.Success)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }
            return result;
        }

        /// <summary>
        /// Event handlers must be async void, so every exception is caught here. Requests without
        /// the message key are ignored and receive no response.
        /// </summary>
        private async void Connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            try
            {
                var msg = args.Request.Message;
                object valueStr = null;
                if (msg.TryGetValue(Define.AppServiceMessageKey, out valueStr))
                {
                    var ipcMessage = JsonConverter.FromJson<IPCMessage>(valueStr as string);
                    if (ipcMessage != null)
                    {
                        Logger.Log(Logger.LogSeverity.Info, "receive message");
                        // Subscribers run synchronously before the reply is sent, so a slow
                        // handler delays the peer's response.
                        OnMessageReceived(ipcMessage);

                        //response
                        var valueSet = new ValueSet();
                        // Acknowledges with an empty string under the same key; messages that fail
                        // to parse get no reply.
                        valueSet.Add(Define.AppServiceMessageKey, "");
                        await args.Request.SendResponseAsync(valueSet);
                    }
                    else
                    {
                        Logger.Log(Logger.LogSeverity.Info, "invalid message");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }
        }

        /// <summary>
        /// Marks the channel unusable before raising ChannelClosed, which then terminates the
        /// process.
        /// </summary>
        private void Connection_ServiceClosed(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            Logger.Log(Logger.LogSeverity.Info, "app service closed, set IsChannelReady to false");
            IsChannelReady = false;
            OnChannelClosed();
        }

        private void OnMessageReceived(IPCMessage ipcMessage)
        {
            MessageReceived?.Invoke(this, ipcMessage);
        }

        private void OnChannelClosed()
        {
            ChannelClosed?.Invoke(this);
            // Runs right after subscribers return, so any asynchronous cleanup they start will not
            // complete.
            Process.GetCurrentProcess().Kill();
        }
    }
}
