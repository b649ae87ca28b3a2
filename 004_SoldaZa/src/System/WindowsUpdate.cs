/*
 * Queries the Windows Update Agent through the WUApiLib COM types and starts or stops the wuauserv
 * service. Offline searches against locally cached metadata count pending updates and detect
 * downloaded ones, and a history query lists successful installs with their KB numbers. A
 * background monitor runs an online search, waits 60 minutes, and repeats, caching the count in
 * volatile fields. GetUpdateModuleCount2 reads that cache once an online search has succeeded and
 * otherwise falls back to the offline count. Start and Stop share _cts and _monitoringTask under
 * _lock, and Stop aborts any running search job before waiting briefly for the loop to end.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WUApiLib;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;




namespace SoldaZa.System
{
    public class WindowsUpdate
    {
        #region Private Members
        /// <summary>
        /// Guards the _cts/_monitoringTask pair so that concurrent Start and Stop calls never see
        /// one updated without the other.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Measured from the end of one search to the start of the next, so the gap between search
        /// starts is this plus the search time.
        /// </summary>
        private static readonly TimeSpan _monitorInterval = TimeSpan.FromMinutes(60);
        /// <summary>
        /// If the completion callback has not fired by then, the running search job is asked to
        /// abort.
        /// </summary>
        private static readonly TimeSpan _searchTimeout = TimeSpan.FromMinutes(8);
        private static readonly TimeSpan _stopTimeout = TimeSpan.FromSeconds(20);
        #endregion
        /// <summary>
        /// Used only to launch cmd.exe for the service commands, and its return value is not read.
        /// </summary>
        [DllImport("Shell32.dll", EntryPoint = "ShellExecute", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
        //HotFix
        public class HotFix
        {
            public string HotFixId { get; set; }
            public string HotFixName { get; set; }
            public string HotFixInstallDate { get; set; }
        }
        #region Private Fields
        /// <summary>
        /// A non-null, uncancelled source means a monitor is running, and Stop sets it back to
        /// null.
        /// </summary>
        private static CancellationTokenSource _cts;
        private static Task _monitoringTask;

        // Shared cache between threads (thread-safe with volatile)
        private static volatile bool _onlineDataReady = false;
        /// <summary>
        /// Holds the count of non-BrowseOnly updates from the last successful online search and is
        /// meaningful only once _onlineDataReady is true; Start resets both flags.
        /// </summary>
        private static volatile int _updateCount = 0;

        // Windows Update window constants
        private const int SW_RESTORE = 9;
        #endregion

        #region Public Methods
        /// <summary>
        /// Check Windows Update is updating or not
        /// </summary>
        /// <returns></returns>
        [Utils.Logging]
        public static bool IsWindowsUpdating()
        {
            // Becomes true only when some pending, non-hidden update is already downloaded; any
            // exception leaves it false.
            bool sta = false;
            try
            {
                // With Online set to false, the search uses cached local metadata instead of
                // contacting the update server.
                UpdateSearcher updateSearcher = new UpdateSearcherClass() { Online = false };
                ISearchResult result = updateSearcher.Search("IsInstalled=0 and IsHidden=0");
                if (result.Updates.Count > 0)
                {
                    bool isDownloaded = false;
                    foreach (IUpdate update in result.Updates)
                    {
                        if (update.IsDownloaded)
                        {
                            isDownloaded = true;
                        }
                    }
                    if (isDownloaded)
                    {
                        sta = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return sta;
        }


        /// <summary>
        /// Get Update module count (Offline)
        /// </summary>
        /// <returns></returns>
        [Utils.Logging]
        public static int GetUpdateModuleCount()
        {
            // If an exception occurs, the count gathered so far is returned, which is 0 when the
            // search itself fails.
            var number = 0;

            try
            {
                UpdateSearcherClass updateSearcher1 = new UpdateSearcherClass();
                updateSearcher1.Online = false;

                foreach (IUpdate3 update in updateSearcher1.Search("IsInstalled=0 and IsHidden=0").Updates)
                {
                    // Updates flagged BrowseOnly are left out of the count, matching the online
                    // count in ExecuteSearchAsync.
                    if (!update.BrowseOnly)
                        number += 1;
                }
            }
            catch (Exception)
            {

            }

            return number;

        }
        /// <summary>
        /// Get Installed Updates
        /// </summary>
        /// <returns></returns>
        public static List<HotFix> GetInstalledUpdates()
        {
            List<HotFix> results = new List<HotFix>();
            try
            {
                var UpdateSession = new UpdateSession();
                var UpdateSearcher = UpdateSession.CreateUpdateSearcher();
                UpdateSearcher.Online = true;
                var Count = UpdateSearcher.GetTotalHistoryCount();
                if (Count > 0)
                {
                    // Starting at 0 with Count entries fetches the entire history in one call.
                    var AllUpdates = UpdateSearcher.QueryHistory(0, Count);
                    // Captures the first KB number in the title; titles without one leave HotFixId
                    // null.
                    var re = new Regex(@"(KB\d+)");
                    foreach (IUpdateHistoryEntry update in AllUpdates)
                    {
                        // Only installations that succeeded are installed hotfixes.
                        if (update.Operation != UpdateOperation.uoInstallation || update.ResultCode != OperationResultCode.orcSucceeded)
                        {
                            continue;
                        }
                        HotFix hotfix = new HotFix();
                        var Match = re.Match(update.Title);
                        if (Match.Success)
                        {
                            hotfix.HotFixId = Match.Groups[1].Value;
                        }
                        hotfix.HotFixName = update.Title;
                        // The date is formatted with the current culture, so the string differs
                        // between locales.
                        hotfix.HotFixInstallDate = update.Date.ToString();
                        results.Add(hotfix);
                    }
                }
            }
            catch
            {

            }
            // After an exception, the entries collected before it are still returned.
            return results;
        }



        /// <summary>
        /// 开启Windows Update监控（后台异步执行联网扫描，每60分钟缓存一次结果）
        /// 启动后会立即开始一次搜索，不会阻塞调用线程
        /// </summary>
        /// <returns></returns>
        public static bool StartWindowsUpdateMonitor()
        {
            lock (_lock)
            {
                // Calling Start again while a monitor runs returns true without creating a second
                // loop.
                if (_cts != null && !_cts.IsCancellationRequested)
                {
                    return true;
                }

                try
                {
                    _cts = new CancellationTokenSource();
                    // Cleared so that a count from an earlier run is not served; until the first
                    // new search succeeds, readers fall back to the offline query.
                    _onlineDataReady = false;
                    _updateCount = 0;

                    var token = _cts.Token;
                    // Runs on the thread pool so the caller returns right away while the first
                    // search starts.
                    _monitoringTask = Task.Run(() => MonitorLoopAsync(token));

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 停止Windows Update监控（请求取消并尽量快速从ISearchJob中退出）
        /// 该方法仅阻塞少量时间用于等待后台任务退出，超时后返回。
        /// </summary>
        public static void StopWindowsUpdateMonitor()
        {
            Task toWait;
            lock (_lock)
            {
                if (_cts == null)
                {
                    return;
                }

                // Cancelling fires the token registration in ExecuteSearchAsync, which requests an
                // abort of the current search job and ends the delay in MonitorLoopAsync.
                _cts.Cancel();
                toWait = _monitoringTask;
                // Clearing the fields inside the lock lets a later Start launch a fresh loop even
                // while the old task is still finishing.
                _cts = null;
                _monitoringTask = null;
            }

            // The wait happens outside the lock so Start is not blocked for up to _stopTimeout; a
            // timed-out wait just returns, and the old task may keep running.
            if (toWait != null)
            {
                try
                {
                    // 等待后台任务退出，但不超过指定时间
                    toWait.Wait(_stopTimeout);
                }
                catch (AggregateException)
                {
                    // 后台任务可能在取消时抛出异常，这是正常行为，忽略
                }
                catch
                {
                    // 任何其它异常也忽略，监控线程的取消是为了快速退出
                }
            }
        }

        /// <summary>
        /// 获取windows可用更新个数
        /// </summary>
        /// <returns></returns>
        [Utils.Logging]
        public static int GetUpdateModuleCount2()
        {
            return GetCachedUpdateCount();
        }

        /// <summary>
        /// 启动或停止Windows Update服务
        /// </summary>
        /// <param name="state">true 启动，false 停止</param>
        /// <returns></returns>
        [Utils.Logging]
        public static bool SetWindowsUpdateState(bool state)
        {
            return ApplyWindowsUpdateState(state);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// 后台监控循环
        /// </summary>
        private static async Task MonitorLoopAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // ExecuteSearchAsync swallows most failures itself, so cancellation is the
                    // usual way this loop ends.
                    await ExecuteSearchAsync(token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch
                {
                    // 忽略单次搜索异常，等待下一次周期继续
                }

                try
                {
                    // Passing the token lets Stop end the 60-minute wait at once instead of at the
                    // next check.
                    await Task.Delay(_monitorInterval, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 执行一次异步搜索（可被中止）
        /// </summary>
        private static async Task ExecuteSearchAsync(CancellationToken token)
        {
            // Throws before any COM object is created when Stop has already run, and the loop then
            // breaks.
            token.ThrowIfCancellationRequested();

            IUpdateSearcher searcher = null;
            ISearchJob searchJob = null;
            ISearchResult result = null;

            try
            {
                searcher = new UpdateSearcherClass();
                searcher.Online = true;
                searcher.IncludePotentiallySupersededUpdates = false;
                // Searches the Windows Update service directly rather than a configured managed
                // server.
                searcher.ServerSelection = ServerSelection.ssWindowsUpdate;

                // 创建异步完成信号
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                // 创建回调 - 使用显式类避免 COM 委托兼容性问题
                var callback = new SearchCompletedCallback((ISearchJob job, ISearchCompletedCallbackArgs args) =>
                {
                    // Runs on the agent's callback thread; because the source was created with
                    // RunContinuationsAsynchronously, the rest of this method does not run inline
                    // on that thread.
                    tcs.TrySetResult(true);
                });

                // 使用回调开始异步搜索
                searchJob = searcher.BeginSearch(
                    "IsInstalled=0 and IsHidden=0",
                    callback,
                    null);

                // 注册取消和超时处理
                // 这些注册需要在搜索完成后释放，所以使用 using
                using (var cancelReg = token.Register(() =>
                {
                    // Aborting makes the job complete so the callback fires and the await ends;
                    // errors are ignored because the job may already be finished.
                    try { searchJob?.RequestAbort(); } catch { }
                }))
                using (var timeoutCts = new CancellationTokenSource(_searchTimeout))
                using (var timeoutReg = timeoutCts.Token.Register(() =>
                {
                    // A timeout only requests the abort, so a non-success result code is expected
                    // afterwards and the cached values stay as they were.
                    try { searchJob?.RequestAbort(); } catch { }
                }))
                {
                    // 等待异步搜索完成或超时
                    await tcs.Task.ConfigureAwait(false);
                }

                // 获取结果
                result = searcher.EndSearch(searchJob);

                // Checked after EndSearch so that a search aborted by Stop does not overwrite the
                // cache.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // Succeeded-with-errors results are still counted; aborted or failed searches keep
                // the previous cached count.
                if (result.ResultCode == OperationResultCode.orcSucceeded ||
                    result.ResultCode == OperationResultCode.orcSucceededWithErrors)
                {
                    int online = 0;
                    foreach (IUpdate3 upd in result.Updates)
                    {
                        if (!upd.BrowseOnly) online++;
                    }

                    // The count is written before the ready flag, so a reader that sees the flag
                    // as true also sees this count.
                    _updateCount = online;
                    _onlineDataReady = true;
                }
            }
            catch (OperationCanceledException)
            {
                // Lets the cancellation from ThrowIfCancellationRequested reach MonitorLoopAsync,
                // which breaks its loop.
                throw;
            }
            catch
            {
                // 忽略异常
            }
            finally
            {
                // 释放 COM 对象
                if (result != null)
                {
                    // Releases the COM references right away instead of waiting for garbage
                    // collection, with result and job released before the searcher that produced
                    // them.
                    try { Marshal.ReleaseComObject(result); }
                    catch { /* 忽略 COM 释放异常 */ }
                }

                if (searchJob != null)
                {
                    try { Marshal.ReleaseComObject(searchJob); }
                    catch { /* 忽略 COM 释放异常 */ }
                }

                if (searcher != null)
                {
                    try { Marshal.ReleaseComObject(searcher); }
                    catch { /* 忽略 COM 释放异常 */ }
                }
            }
        }

        /// <summary>
        /// COM 回调类
        /// 使用显式类而非委托来避免编译器生成的类作为 COM 接口实现的问题
        /// </summary>
        [ComVisible(true)]
        [ClassInterface(ClassInterfaceType.None)]
        private class SearchCompletedCallback : ISearchCompletedCallback
        {
            /// <summary>
            /// Holds the lambda that completes the TaskCompletionSource in ExecuteSearchAsync.
            /// </summary>
            private readonly Action<ISearchJob, ISearchCompletedCallbackArgs> _callback;

            public SearchCompletedCallback(Action<ISearchJob, ISearchCompletedCallbackArgs> callback)
            {
                _callback = callback;
            }

            /// <summary>
            /// Called by the update agent when the search job finishes, whether it completed or was
            /// aborted.
            /// </summary>
            public void Invoke(ISearchJob searchJob, ISearchCompletedCallbackArgs callbackArgs)
            {
                _callback(searchJob, callbackArgs);
            }
        }


        /// <summary>
        /// 获取windows可用更新个数
        /// </summary>
        /// <returns></returns>
        private static int GetCachedUpdateCount()
        {
            // 如果有缓存的联网数据且已就绪，直接返回
            if (_onlineDataReady)
            {
                // Served only after an online search has succeeded; otherwise the offline
                // GetUpdateModuleCount result is returned, which may differ because it uses cached
                // local metadata.
                return _updateCount;
            }

            // 如果没有缓存数据，使用离线查询作为备用
            return GetUpdateModuleCount();
        }

        private static bool ApplyWindowsUpdateState(bool state)
        {
            if (state)
            {
                StartWindowsUpdate();
            }
            else
            {
                StopWindowsUpdate();
            }

            // The returned value does not depend on whether the launched command succeeded.
            return true;
        }

        /// <summary>
        /// 启动Windows Update
        /// </summary>
        private static void StartWindowsUpdate()
        {
            // Resolves the system folder so cmd.exe is run from there rather than found through
            // the search path.
            var str = Environment.GetFolderPath(Environment.SpecialFolder.System);


            // cmd /c runs net start wuauserv and exits; ShellExecute returns after launching,
            // without waiting for the service to start.
            ShellExecute(IntPtr.Zero, "open", str + "\\cmd.exe", @"/c net start wuauserv", null, SW_RESTORE);
        }

        /// <summary>
        /// 停止Windows Update
        /// </summary>
        private static void StopWindowsUpdate()
        {
            var str = Environment.GetFolderPath(Environment.SpecialFolder.System);


            // Same launch as StartWindowsUpdate but with net stop, so the service may still be
            // stopping when this returns.
            ShellExecute(IntPtr.Zero, "open", str + "\\cmd.exe", @"/c net stop wuauserv", null, SW_RESTORE);
        }
        #endregion
    }
}
