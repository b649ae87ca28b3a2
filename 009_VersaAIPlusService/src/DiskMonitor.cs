/*
 * Tracks SMART data for hard disks and turns it into error flags. Start loads the persisted scan
 * state. Every 60 s the monitor thread checks whether 144 minutes have passed since the last
 * query. If so, it queries all disks, appends the result to a time-stamped queue, drops entries
 * older than a day and saves the state. GetDiskError compares a caller's fresh readings against
 * the oldest snapshot in that one-day window, checking absolute limits and growth since that
 * baseline.
 */
using SoldaZa.System;
using System;
using System.Collections.Generic;
using BelroVan.Util;
using VersaAIPlusService.Util;
using static SoldaZa.System.Storage;
using static VersaAIPlusLog.Logger;
using MonitorLog = VersaAIPlusLog.Logger;

namespace VersaAIPlusService
{
    namespace Device.Monitor
    {
        public class DiskMonitor : BaseMonitor
        {
            /// <summary>
            /// Absolute limits use a strict greater-than, so 51 reallocated sectors passes and 52
            /// flags; growth limits use greater-or-equal against the baseline.
            /// </summary>
            private static int ReallocatedSectorCountThreshold = 51;
            private static int ReallocatedSectorAddCountThreshold = 6;
            private static int PowerOnHoursCountThreshold = 10001;
            private static int WriteCountThreshold = 1000000000;
            private static int CalibrationRetryCountThreshold = 20;
            private static int SeperateAvailableSpareThreshold = 20;
            private static int SeperatePercentageUsedThreshold = 90;
            private static int SeperateMediaErrorsThreshold = 20;

            private DiskScanInfo diskScanInfo = new DiskScanInfo { };
            /// <summary>
            /// The arguments are days, hours, minutes and seconds, giving 144 minutes; with the 60
            /// s tick a query happens on about every 145th tick.
            /// </summary>
            private TimeSpan updateInterval = new TimeSpan(0, 0, 144, 0);

            private DiskMonitor()
            {
                monitorInterval = 60000; // 60 seconds
            }

            public static DiskMonitor Instance { get; } = new DiskMonitor();

            public override void Start()
            {
                // Loading before base.Start lets the first tick see the saved UpdateTime and
                // queue, so a restart within 144 minutes of the last query does not query again.
                diskScanInfo = DiskScanInfoHelper.Read();
                base.Start();
                MonitorLog.Log(LogSeverity.Info, "Monitor started.");
            }

            public override void Stop()
            {
                base.Stop();
                MonitorLog.Log(LogSeverity.Info, "Monitor stoped.");
            }

            protected override void MonitorWorker()
            {
                MonitorLog.Log(LogSeverity.Info, "Monitor disk info begin");
                UpdateDiskScanInfo();
                MonitorLog.Log(LogSeverity.Info, "Monitor disk info end");
            }

            private void UpdateDiskScanInfo()
            {
                // When the state holds DateTime.MinValue, as a new DiskScanInfo does, this check
                // passes at once.
                if (DateTime.Now - diskScanInfo.UpdateTime > updateInterval)
                {
                    DateTime dateTimeNow = DateTime.Now;
                    diskScanInfo.UpdateTime = dateTimeNow;

                    // query
                    List<DiskSmartInfo> queryDiskSmartInfo = Storage.GetDiskSmartInfo();
                    MonitorLog.Log(LogSeverity.Info, "disk smart info:" + JsonConverter.ToJson(queryDiskSmartInfo));
                    DateTime dateTimeOneDayBefore = DateTime.Now.AddDays(-1); // 24 hour

                    // queue
                    var diskSmartInfoQueue = diskScanInfo.diskSmartInfoQueue;
                    diskSmartInfoQueue.Enqueue((queryDiskSmartInfo, dateTimeNow));
                    while (diskSmartInfoQueue.Count > 0)
                    {
                        var tuple = diskSmartInfoQueue.Peek();
                        // Drops front entries stamped before now minus one day. The entry just
                        // enqueued is never older, so the loop always stops with a baseline.
                        // Example: with snapshots at 0 h, 2.4 h and 4.8 h, a check at 26 h drops
                        // the 0 h entry, and 2.4 h becomes the baseline.
                        if (0 < DateTime.Compare(dateTimeOneDayBefore, tuple.Item2))
                        {
                            diskSmartInfoQueue.Dequeue();
                        }
                        else
                        {
                            diskScanInfo.oldDiskSmartInfo = tuple.Item1;
                            break;
                        }
                    }

                    // save
                    DiskScanInfoHelper.Write(diskScanInfo);
                }
            }

            public DiskError GetDiskError(List<DiskSmartInfo> newDiskSmartInfos)
            {
                if (newDiskSmartInfos == null || newDiskSmartInfos.Count == 0)
                {
                    return new DiskError { };
                }
                DiskError diskError = new DiskError { };
                List<DiskSmartInfo> oldDiskSmartInfos = diskScanInfo.oldDiskSmartInfo;
                // With no baseline yet, the new readings are compared with themselves, so every
                // growth delta is zero and only the absolute limits can flag.
                if (oldDiskSmartInfos.Count == 0)
                {
                    oldDiskSmartInfos = newDiskSmartInfos;
                }
                foreach (DiskSmartInfo newDiskSmartInfo in newDiskSmartInfos)
                {
                    // Matches by serial number; the growth checks below run only when the matched
                    // baseline entry has a non-empty serial number.
                    DiskSmartInfo oldDiskSmartInfo = oldDiskSmartInfos.Find(x => x.SerialNumber == newDiskSmartInfo.SerialNumber);
                    // Only HDD entries are evaluated, and the flags are shared across disks, so
                    // one disk sets a flag for the whole result. Example: a baseline of 40
                    // reallocated sectors and a reading of 46 give growth 6, which meets the add
                    // threshold, while 46 stays under the absolute limit of 51.
                    if (newDiskSmartInfo.DiskType == DiskType.HDD)
                    {
                        if (newDiskSmartInfo.HDDSmartInfo.ReallocatedSectorCount > ReallocatedSectorCountThreshold)
                        {
                            diskError.HDDReallocatedSectorError = true;
                        }
                        if (!string.IsNullOrEmpty(oldDiskSmartInfo.SerialNumber)
                            && (newDiskSmartInfo.HDDSmartInfo.ReallocatedSectorCount - oldDiskSmartInfo.HDDSmartInfo.ReallocatedSectorCount >= ReallocatedSectorAddCountThreshold))
                        {
                            diskError.HDDReallocatedSectorAddError = true;
                        }
                        if (newDiskSmartInfo.HDDSmartInfo.PowerOnHoursCount > PowerOnHoursCountThreshold)
                        {
                            diskError.HDDPowerOnHoursError = true;
                        }
                        if (!string.IsNullOrEmpty(oldDiskSmartInfo.SerialNumber)
                            && newDiskSmartInfo.HDDSmartInfo.CalibrationRetryCount - oldDiskSmartInfo.HDDSmartInfo.CalibrationRetryCount >= CalibrationRetryCountThreshold)
                        {
                            diskError.HDDCalibrationRetryAddError = true;
                        }
                        if (newDiskSmartInfo.HDDSmartInfo.TotalWriteCount > WriteCountThreshold)
                        {
                            diskError.HDDWriteCountError = true;
                        }
                    }
                }
                MonitorLog.Log(LogSeverity.Info, "SSD-Related Info Removed");
                return diskError;
            }
        }
    }
}
