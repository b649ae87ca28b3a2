/*
 * Lists physical disks from the Storage WMI namespace and collects SMART data for each. NVMe disks
 * are marked SSD and read through SSDTools. SATA disks are marked HDD and passed to HDDTools.
 * Disks on any other bus are left out. The WMI DeviceId is parsed into the drive number handed to
 * those readers.
 */
using static SoldaZa.System.Storage;
using System;
using System.Collections.Generic;
using System.Management;

namespace SoldaZa.Utils
{
    class SmartInfoTools
    {
        /// <summary>
        /// Numbered from 0 in declaration order, so BusTypeMax is 20. The cast of the WMI BusType
        /// code below relies on this numbering.
        /// </summary>
        public enum BusType : ushort
        {
            BusTypeUnknown,                 // Unknown type
            BusTypeScsi,                          // SCSI
            BusTypeAtapi,                         // ATAPI
            BusTypeAta,                           // ATA
            BusType1394,                          // 1394
            BusTypeSsa,                           // SSA
            BusTypeFibre,                         // Fibre
            BusTypeUsb,                           // USB
            BusTypeRAID,                          // RAID
            BusTypeiScsi,                         // iSCSI
            BusTypeSas,                           // SAS
            BusTypeSata,                          // SATA
            BusTypeSd,                            // Secure Digital (SD)
            BusTypeMmc,                           // Multimedia card (MMC)
            BusTypeVirtual,                       // Virtual
            BusTypeFileBackedVirtual,       // File backed virtual
            BusTypeSpaces,                  // Storage spaces
            BusTypeNvme,                          // PCIE NVMe
            BusTypeSCM,                           // SCM
            BusTypeUfs,                           // UFS
            BusTypeMax,                           // MAX
            BusTypeMaxReserved = 21               // MAX Reserved
        }

        public static List<DiskSmartInfo> GetDiskSmartInfo()
        {
            List<DiskSmartInfo> output = new List<DiskSmartInfo>();
            try
            {
                ManagementScope scope = new ManagementScope(@"\\localhost\ROOT\Microsoft\Windows\Storage");
                ObjectQuery query = new ObjectQuery("SELECT * FROM MSFT_PhysicalDisk");
                using (ManagementObjectSearcher ObjSearch = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject Obj in ObjSearch.Get())
                    {
                        DiskSmartInfo diskInfo = new DiskSmartInfo();
                        BusType type = (BusType)(ushort)Obj["BusType"];
                        // A DeviceId that is not a number leaves deviceId at 0, and drive 0 is
                        // then queried for this disk.
                        _ = Int32.TryParse((string)Obj["DeviceId"], out int deviceId);

                        // A disk whose SerialNumber is null throws here.
                        string sn = Obj["SerialNumber"].ToString();
                        diskInfo.SerialNumber = sn;

                        switch (type)
                        {
                            case BusType.BusTypeNvme:
                                diskInfo.DiskType = DiskType.SSD;
                                diskInfo.SSDSmartInfo = SSDTools.GetDiskInfo(deviceId);
                                output.Add(diskInfo);
                                break;
                            case BusType.BusTypeSata:
                                diskInfo.DiskType = DiskType.HDD;
                                diskInfo.HDDSmartInfo = HDDTools.GetDiskInfo(deviceId);
                                output.Add(diskInfo);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception, whether from WMI or from a single disk, stops the scan and returns
            // the disks added so far, which may be none.
            return output;
        }

    }
}
