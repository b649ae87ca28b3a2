/*
 * Holds the disk scan state that DiskMonitor loads and saves: time-stamped SMART snapshots, the
 * baseline picked from them, and the last query time.
 */
using System;
using System.Collections.Generic;
using static SoldaZa.System.Storage;

namespace VersaAIPlusService
{
    namespace Device
    {
        public class DiskScanInfo
        {
            // <DiskSmartInfo, UpdateTime>
            public Queue<(List<DiskSmartInfo>, DateTime)> diskSmartInfoQueue { get; set; }
            public List<DiskSmartInfo> oldDiskSmartInfo { get; set; }
            public DateTime UpdateTime { get; set; }

            public DiskScanInfo()
            {
                diskSmartInfoQueue = new Queue<(List<DiskSmartInfo>, DateTime)> { };
                oldDiskSmartInfo = new List<DiskSmartInfo> { };
                // MinValue makes the first elapsed-time check pass at once.
                UpdateTime = DateTime.MinValue;
            }
        }
    }
}
