/*
 * A background loop samples CPU utility, disk idle time, available physical memory and per-core
 * thermal readings about once a second into four concurrent queues that keep only the newest five
 * samples. StartPerformanceMonitor launches that loop under a lock, and StopPerformanceMonitor
 * cancels it and waits for it to end; when the loop ends, the queues are replaced with empty ones.
 * The getters average a snapshot of whatever samples are queued. The ...ForDranovioSupport methods
 * report NotReady until a queue holds five samples, then compare its average with a fixed
 * threshold.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SoldaZa.Utils;
using Microsoft.VisualBasic.Devices;

namespace SoldaZa.System
{
    public class Performance
    {
        /// <summary>
        /// Thresholds
        /// </summary>
        private const double _cpuOverloadThreshold = 80d;
        /// <summary>
        /// Compared with the percentage of memory in use that GetMemoryUsage derives, not with a
        /// byte count.
        /// </summary>
        private const double _memoryOverloadThreshold = 90d;
        /// <summary>
        /// A busy-time figure derived from idle time tops out at 100, so a disk busy for the whole
        /// window reaches this value.
        /// </summary>
        private const double _diskOverloadThreshold = 100d;

        /// <summary>
        /// Monitoring Task
        /// </summary>
        private static Task monitoringTask = null;
        /// <summary>
        /// This source and monitoringTask are read and replaced only inside lock(lockObject) in the
        /// start and stop methods, so two callers cannot launch or tear down loops at the same
        /// time.
        /// </summary>
        private static CancellationTokenSource cancellationTokenSource = null;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Milliseconds between samples; counter rates are averaged over this gap.
        /// </summary>
        private static readonly int _monitorInterval = 1000;
        /// <summary>
        /// Serves as both the sliding window length and the sample count a queue needs before the
        /// readiness checks stop returning NotReady.
        /// </summary>
        private static int _maxQueueSize = 5;

        /// <summary>
        /// Monitoring Performance Queue
        /// </summary>
        private static ConcurrentQueue<float> _cpuQueue = new ConcurrentQueue<float>();
        /// <summary>
        /// Every loop pass enqueues to all four queues together, so their lengths stay in step.
        /// </summary>
        private static ConcurrentQueue<float> _diskQueue = new ConcurrentQueue<float>();
        private static ConcurrentQueue<ulong> _memoryQueue = new ConcurrentQueue<ulong>();
        private static ConcurrentQueue<IReadOnlyDictionary<string, float>> _thermalQueue = new ConcurrentQueue<IReadOnlyDictionary<string, float>>();

        /// <summary>
        /// Total PhysicalMemory
        /// </summary>
        private static ulong _totalPhysicalMemory = 0;

        public struct StorageMessage
        {
            public long totalSpace;
            public long freeSpace;
            public bool isLowSpace;
        }

        public enum PerformanceResultType : byte
        {
            NotReady = 0,
            True,
            False
        }

        /// <summary>
        /// Storage Information
        /// </summary>
        public struct StorageInfo
        {
            public long totalSpace;
            public long freeSpace;
        }

        public class PerformanceMessage
        {
            public float cpuUsage;
            public double memoryUsage;
            public float diskUsage;
            public bool overload;
        }

        /// <summary>
        /// Runs on a thread-pool task until the token is cancelled; any exception other than
        /// OperationCanceledException is traced and ends the loop, and the finally block always
        /// resets the queues.
        /// </summary>
        private static void MonitorPerformance(CancellationToken token)
        {
            try
            {
                ComputerInfo computerInfo = new ComputerInfo();
                // Captured once per loop start; GetMemoryUsage divides by this, so it must be set
                // before any memory sample is queued.
                _totalPhysicalMemory = computerInfo.TotalPhysicalMemory;

                using PerformanceCounter cpuCounter = new PerformanceCounter("Processor Information", "% Processor Utility", "_Total");
                using PerformanceCounter diskCounter = new PerformanceCounter("PhysicalDisk", "% Idle Time", DiskTools.GetSystemDiskName());

                // Discards the first calculation result (as it is always zero)
                cpuCounter.NextValue();
                // A rate counter needs a prior sample, so these primed readings are thrown away
                // and real values start on the first loop pass.
                diskCounter.NextValue();

                while (!token.IsCancellationRequested)
                {
                    // Only the CPU queue's length is checked because the other queues move in step
                    // with it; with five samples queued, one sample leaves each queue here and one
                    // is added below, so each queue holds five again.
                    if (_cpuQueue.Count >= _maxQueueSize)
                    {
                        float cpuUsage = 0f;
                        float diskUsage = 0f;
                        ulong availablePhysicalMemory = 0;
                        IReadOnlyDictionary<string, float> thermal = null;

                        _cpuQueue.TryDequeue(out cpuUsage);
                        _diskQueue.TryDequeue(out diskUsage);
                        _memoryQueue.TryDequeue(out availablePhysicalMemory);
                        _thermalQueue.TryDequeue(out thermal);
                    }

                    float newCpuValue = cpuCounter.NextValue();
                    float newDiskValue = diskCounter.NextValue();
                    ulong newAvailablePhysicalMemory = computerInfo.AvailablePhysicalMemory;
                    IReadOnlyDictionary<string, float> newThermal = ThermalTools.GetCurrentThermal();

                    _cpuQueue.Enqueue(newCpuValue);
                    _diskQueue.Enqueue(newDiskValue);
                    _memoryQueue.Enqueue(newAvailablePhysicalMemory);
                    _thermalQueue.Enqueue(newThermal);

                    // Passing the token lets Stop end this wait early instead of waiting out the
                    // full interval.
                    Task.Delay(_monitorInterval, token).Wait();
                }
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Exception: {e.Message}");
            }
            finally
            {
                // New empty queues replace the old ones, so after a stop the averages fall back to
                // zero and readiness checks return NotReady until five fresh samples arrive.
                _cpuQueue = new ConcurrentQueue<float>();
                _diskQueue = new ConcurrentQueue<float>();
                _memoryQueue = new ConcurrentQueue<ulong>();
                _thermalQueue = new ConcurrentQueue<IReadOnlyDictionary<string, float>>();
            }
        }

        /// <summary>
        /// Returns false only when creating the source or launching the task throws; an already
        /// running loop counts as success.
        /// </summary>
        public static bool StartPerformanceMonitor()
        {
            lock (lockObject)
            {
                try{

                // Returns true without starting a second loop while a live, uncancelled loop
                // runs; a loop that ended on an exception is started again.
                if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested && !monitoringTask.IsCompleted)
                {
                    return true;
                }
                cancellationTokenSource = new CancellationTokenSource();
                monitoringTask = Task.Run(() => MonitorPerformance(cancellationTokenSource.Token), cancellationTokenSource.Token);
                }
                catch{
                return false;
                }
            }
            return true;
        }


        public static void StopPerformanceMonitor()
        {
            lock (lockObject)
            {
                // Nothing to do when the monitor was never started or has already been cancelled.
                if (cancellationTokenSource == null || cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }
                cancellationTokenSource.Cancel();
                if(monitoringTask != null){
                try
                {
                    // Blocks while holding the lock until the loop exits; a cancelled or faulted
                    // task surfaces as an AggregateException, which is swallowed.
                    monitoringTask.Wait();
                }
                catch (AggregateException)
                {
                }
                }

                // Clearing both fields lets the next StartPerformanceMonitor create a new source
                // and task.
                monitoringTask = null;
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }
        }


        /// <summary>
        /// CPU
        /// </summary>
        [Logging]
        public static double GetCpuUsage()
        {
            Trace.WriteLine("[API Call] - GetCpuUsage");

            double cpuUsage = 0f;

            try
            {
                // Average throws on an empty list, which the catch turns into 0 before any sample
                // exists; samples 10, 20, 30, 40, 50 give 30.
                cpuUsage = Math.Round(_cpuQueue.ToList().Average(), 2);
            }
            catch
            {
                Trace.WriteLine("Exception occurs while GetCpuUsage");
            }

            return cpuUsage;
        }

        [Logging]
        public static bool IsCpuUsageTooHigh()
        {
            // Strictly above 80, so an average of exactly 80 is not overload.
            if (GetCpuUsage() > _cpuOverloadThreshold)
            {
                return true;
            }
            return false;
        }

        [Logging]
        public static PerformanceResultType IsCpuUsageTooHighForDranovioSupport()
        {
            // Readiness depends only on the sample count; three samples give NotReady even if
            // their average is high.
            if (_cpuQueue.Count < _maxQueueSize)
            {
                return PerformanceResultType.NotReady;
            }

            if (IsCpuUsageTooHigh() == false)
            {
                return PerformanceResultType.False;
            }
            else
            {
                return PerformanceResultType.True;
            }
        }

        /// <summary>
        /// Disk
        /// </summary>
        [Logging]
        public static float GetDiskActivityTimeUsage()
        {

            float diskActivityTimeUsage = 0f;

            try
            {
                List<float> diskQueue = _diskQueue.ToList();

                // The counter reports idle percentage, so busy time is 100 minus the average idle;
                // idle samples 5, 5, 0, 0, 0 average 2, giving 98.
                diskActivityTimeUsage = (float)Math.Round(100.0f - diskQueue.Average(), 2);
            }
            catch
            {
            }

            return diskActivityTimeUsage;
        }

        [Logging]
        public static bool IsDiskActivityTimeUsageTooHigh()
        {
            // With a threshold of 100, this is true only when the averaged idle time is zero or
            // below.
            if (GetDiskActivityTimeUsage() >= _diskOverloadThreshold)
            {
                return true;
            }
            return false;
        }

        [Logging]
        public static PerformanceResultType IsDiskActivityTimeUsageTooHighForDranovioSupport()
        {
            if (_diskQueue.Count < _maxQueueSize)
            {
                return PerformanceResultType.NotReady;
            }

            if (IsDiskActivityTimeUsageTooHigh() == false)
            {
                return PerformanceResultType.False;
            }
            else
            {
                return PerformanceResultType.True;
            }
        }

        /// <summary>
        /// Memory
        /// </summary>
        [Logging]
        public static double GetMemoryUsage()
        {
            double memoryUsage = 0f;

            try
            {
                List<ulong> _tempMemoryQueue = _memoryQueue.ToList();
                // Skipping an empty snapshot avoids dividing by zero, so memory usage stays 0
                // before the first sample.
                if (_tempMemoryQueue.Count > 0)
                {
                    double total = 0f;
                    foreach(ulong data in _tempMemoryQueue)
                    {
                        total += data;
                    }
                    double avg = total/_tempMemoryQueue.Count;
                    // The queue holds available bytes, so used share is (total minus average
                    // available) over total, scaled by the 100 held in the disk constant; 16 GB
                    // total with 4 GB available averages to 75.
                    memoryUsage = Math.Round((_totalPhysicalMemory - avg) * _diskOverloadThreshold / _totalPhysicalMemory, 2);
                }
            }
            catch
            {
            }

            return memoryUsage;
        }

        [Logging]
        public static bool IsMemoryUsageTooHigh()
        {
            if (GetMemoryUsage() > _memoryOverloadThreshold)
            {
                return true;
            }
            return false;
        }


        [Logging]
        public static PerformanceResultType IsMemoryUsageTooHighForDranovioSupport()
        {
            // Same readiness rule as CPU and disk: five queued samples are needed before any
            // verdict.
            if (_memoryQueue.Count < _maxQueueSize)
            {
                return PerformanceResultType.NotReady;
            }

            if (IsMemoryUsageTooHigh() == false)
            {
                return PerformanceResultType.False;
            }
            else
            {
                return PerformanceResultType.True;
            }
        }

        public static IReadOnlyDictionary<string, float> GetAverageThermal()
        {
            Dictionary<string, float> averageThermal = new Dictionary<string, float>();

            try
            {
                var thermalList = _thermalQueue.ToList<IReadOnlyDictionary<string, float>>();

                if (thermalList.Count > 0)
                {

                    // Core names come from the oldest snapshot only; names that first appear in
                    // later snapshots are left out of the result.
                    foreach(var coreName in thermalList[0].Keys)
                    {
                        float average = thermalList.Average(t=> {
                            float result;
                            // A core missing from a snapshot leaves result at 0 and pulls its
                            // average down; readings 50, 60 and one missing give about 36.67.
                            t.TryGetValue(coreName, out result);
                            return result;
                        });

                        averageThermal.Add(coreName, average);
                    }
                }
            }
            catch{}

            // Empty when no samples are queued or when averaging threw, since the catch discards
            // the failure.
            return averageThermal;
        }
    }
}
