/*
 * Tests HardwareDetector.GetAllHardwareInfo against WMI data written to a temporary text file,
 * where a "[namespace:class]" header starts each instance and "key=value" lines set its
 * properties. Snapshot writes that text, points the process-wide WMI_DATA variable at it and
 * returns the detector's items. Details picks one category out of the result. The static
 * constructor moves the Mono registry into a fresh folder, so the graphics test can write adapter
 * keys under HKLM. Monitor expectations build their resolution text from the machine's real
 * Screen.AllScreens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using NorsaRel;
using Xunit;

namespace NorsaRel.Tests
{
    /// <summary>
    /// Each test writes its own WMI data file and points WMI_DATA at it, so the tests share one
    /// class and run one after another.
    /// </summary>
    public class HardwareDetectorTests
    {
        /// <summary>
        /// The graphics test creates numbered subkeys here holding DriverDesc and
        /// HardwareInformation.qwMemorySize, and the detector is expected to report those sizes as
        /// VRAM.
        /// </summary>
        private const string GpuClassKey = @"SYSTEM\ControlSet001\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
        /// <summary>
        /// Multi-line details join their lines with Environment.NewLine, so expected text is built
        /// with the same separator.
        /// </summary>
        private static readonly string NewLine = Environment.NewLine;

        /// <summary>
        /// A new GUID-named folder on every run means the registry starts empty, and keys written
        /// by an earlier run cannot change the graphics results.
        /// </summary>
        static HardwareDetectorTests()
        {
            // Mono reads this before its first registry call: HKLM then lives in a fresh folder.
            string registry = Path.Combine(Path.GetTempPath(), "norsarel-registry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(registry);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

        /// <summary>
        /// The file is deleted in finally even if the detector throws. WMI_DATA is left pointing at
        /// the deleted path, and the next call sets it again.
        /// </summary>
        private static List<HardwareInfoItem> Snapshot(string wmiData)
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, wmiData);
                Environment.SetEnvironmentVariable("WMI_DATA", path);
                return HardwareDetector.GetAllHardwareInfo();
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Keeps the detector's order. A category with no items gives an empty array, which the
        /// disk test relies on.
        /// </summary>
        private static string[] Details(List<HardwareInfoItem> items, string category) =>
            items.Where(i => i.Category == category).Select(i => i.Detail).ToArray();

        /// <summary>
        /// Uses the real bounds of the given screen, so expectations hold on any display setup. It
        /// throws if that many screens don't exist.
        /// </summary>
        private static string Resolution(int screen) =>
            $"  分辨率：{Screen.AllScreens[screen].Bounds.Width}x{Screen.AllScreens[screen].Bounds.Height}";

        [Fact]
        public void GetAllHardwareInfo_ReportsEachCategoryInOrderFromWmiData()
        {
            var items = Snapshot(@"
[root\cimv2:Win32_Processor]
Name=Intel(R) Core(TM) i5-12400
NumberOfCores=6
NumberOfLogicalProcessors=12
[root\cimv2:Win32_BaseBoard]
Manufacturer=MSI
Product=PRO B660M-A
[root\cimv2:Win32_BIOS]
SMBIOSBIOSVersion=1.40
[root\cimv2:Win32_PhysicalMemory]
Capacity=17179869184
Speed=3200
[root\cimv2:Win32_DiskDrive]
Model=WD Blue SN570
Size=500107862016
InterfaceType=SCSI
[root\cimv2:Win32_VideoController]
Name=NVIDIA GeForce GTX 1650
AdapterRAM=4294967296
CurrentRefreshRate=60
[root\WMI:WmiMonitorID]
InstanceName=DISPLAY\AOC2402\1_0
ManufacturerName={65,79,67,0}
UserFriendlyName={50,52,48,50,0}
");

            // The order is fixed: CPU, board, memory, disk, graphics, monitor. Memory and VRAM use
            // binary GB, so 17179869184 / 2^30 = 16GB and 4294967296 / 2^30 = 4GB. Disk size uses
            // decimal GB: 500107862016 / 10^9 = 500.1GB.
            var expected = new List<(string, string)>
            {
                ("CPU", "Intel(R) Core(TM) i5-12400  核心：6  线程：12"),
                ("主板", "BIOS版本：1.40  制造商：MSI" + NewLine + "型号：PRO B660M-A"),
                ("内存", "总容量：16GB  |  插槽数：1" + NewLine + "插槽1：16GB  频率：3200MHz"),
                ("硬盘", "硬盘1：WD Blue SN570  大小：500.1GB  接口：SCSI"),
                ("显卡", "独显：NVIDIA GeForce GTX 1650  显存：4GB"),
                ("显示器", "显示器1：AOC 2402" + Resolution(0) + "  刷新率：60Hz"),
            };
            // Comparing whole lists of tuples checks the order and the count as well, so any extra
            // item fails.
            Assert.Equal(expected, items.Select(i => (i.Category, i.Detail)).ToList());
        }

        [Fact]
        public void Motherboard_JoinsBiosAndBoardLines_OrSaysNothingWasFound()
        {
            var items = Snapshot(@"
[root\cimv2:Win32_BaseBoard]
Manufacturer=Gigabyte
Product=B550 AORUS ELITE
Version=x.x
SerialNumber=To be filled by O.E.M.
[root\cimv2:Win32_BIOS]
SMBIOSBIOSVersion=F15
ReleaseDate=20230515000000.000000+000
");
            // The BIOS line comes first. ReleaseDate's first eight digits become 2023-05-15. The
            // board's SerialNumber must not appear.
            Assert.Equal(new[] { "BIOS版本：F15  BIOS日期：2023-05-15  制造商：Gigabyte" + NewLine + "型号：B550 AORUS ELITE  版本：x.x" },
                Details(items, "主板"));

            // The input holds only a comment line. The board category still yields one placeholder
            // item instead of none.
            Assert.Equal(new[] { "未检测到主板信息" }, Details(Snapshot("# no board, no BIOS"), "主板"));
        }

        [Fact]
        public void Memory_TotalsSummedBytes_AndShowsEachSlot()
        {
            // 8632884265 bytes is 8.04GB: each slot shows 8GB, while the summed total rounds to 16.1GB.
            var items = Snapshot(@"
[root\cimv2:Win32_PhysicalMemory]
Capacity=8632884265
Speed=3200
ConfiguredClockSpeed=2666
Manufacturer=Unknown
PartNumber=Unknown
[root\cimv2:Win32_PhysicalMemory]
Capacity=8632884265
Speed=3200
Manufacturer=Kingston
PartNumber=KF3200C16D4/8GX
[root\cimv2:Win32_PhysicalMemory]
Capacity=not a number
");
            // Slot 1 shows ConfiguredClockSpeed 2666 rather than Speed 3200, and its "Unknown"
            // brand and part number are left out. The slot whose capacity won't parse still counts
            // toward the three slots, as 0GB with no frequency.
            Assert.Equal(new[]
            {
                string.Join(NewLine,
                    "总容量：16.1GB  |  插槽数：3",
                    "插槽1：8GB  频率：2666MHz",
                    "插槽2：8GB  频率：3200MHz  品牌：Kingston  型号：KF3200C16D4/8GX",
                    "插槽3：0GB"),
            }, Details(items, "内存"));
        }

        [Fact]
        public void Disk_TakesBusTypeFromStorageByIndex_ElseInterfaceType()
        {
            var items = Snapshot(@"
[root\Microsoft\Windows\Storage:MSFT_PhysicalDisk]
DeviceId=0
BusType=17
MediaType=4
[root\Microsoft\Windows\Storage:MSFT_PhysicalDisk]
DeviceId=1
BusType=99
[root\cimv2:Win32_DiskDrive]
Model=Samsung SSD 980 PRO 1TB
Size=1000202273280
InterfaceType=SCSI
Index=0
[root\cimv2:Win32_DiskDrive]
Model=Odd Disk
Size=120034123776
InterfaceType=SCSI
Index=1
[root\cimv2:Win32_DiskDrive]
Model=ST2000DM008
Size=2000396321280
InterfaceType=IDE
Index=2
");
            // Win32_DiskDrive Index pairs with MSFT_PhysicalDisk DeviceId. BusType 17 gives NVMe
            // and MediaType 4 gives SSD. The unknown BusType 99 is shown raw. Index 2 has no
            // storage entry, so it falls back to InterfaceType. 120034123776 / 10^9 = 120.03,
            // which shows as 120GB.
            Assert.Equal(new[]
            {
                string.Join(NewLine,
                    "硬盘1：Samsung SSD 980 PRO 1TB  大小：1000.2GB  接口：NVMe  介质：SSD",
                    "硬盘2：Odd Disk  大小：120GB  接口：未知(99)",
                    "硬盘3：ST2000DM008  大小：2000.4GB  接口：IDE"),
            }, Details(items, "硬盘"));

            var noDrives = Snapshot(@"
[root\Microsoft\Windows\Storage:MSFT_PhysicalDisk]
DeviceId=0
BusType=17
");
            // Storage entries without any Win32_DiskDrive produce no disk item at all, unlike the
            // board placeholder.
            Assert.Empty(Details(noDrives, "硬盘"));
        }

        [Fact]
        public void Graphics_SkipsVirtualAdapters_KeepsOneOfEachKind_AndPrefersRegistryVram()
        {
            using (RegistryKey gpus = Registry.LocalMachine.CreateSubKey(GpuClassKey))
            {
                var registered = new[] { ("AMD Radeon(TM) Graphics", 536870912L), ("COLORFUL PowerStar RTX5060Ti", 17179869184L), ("Intel(R) UHD Graphics", 2147483648L) };
                for (int i = 0; i < registered.Length; i++)
                {
                    using RegistryKey adapter = gpus.CreateSubKey(i.ToString("0000"));
                    adapter.SetValue("DriverDesc", registered[i].Item1);
                    // The kind is given explicitly so the size is stored as a 64-bit QWord.
                    // 17179869184 would not fit in a DWord.
                    adapter.SetValue("HardwareInformation.qwMemorySize", registered[i].Item2, RegistryValueKind.QWord);
                }
            }

            // Each virtual adapter comes first: were it not skipped, it would be the discrete one.
            var items = Snapshot(@"
[root\cimv2:Win32_VideoController]
Name=OrayIddDriver Device
[root\cimv2:Win32_VideoController]
Name=Parsec Display Adapter
[root\cimv2:Win32_VideoController]
Name=Virtual Display Device
[root\cimv2:Win32_VideoController]
Name=AMD Radeon(TM) Graphics
AdapterRAM=1073741824
DriverDate=20240102000000.000000-000
[root\cimv2:Win32_VideoController]
Name=NVIDIA GeForce RTX 5060 Ti
AdapterRAM=4293918720
[root\cimv2:Win32_VideoController]
Name=Intel(R) UHD Graphics 770
[root\cimv2:Win32_VideoController]
Name=AMD Radeon RX 7800 XT
");
            // Only the first integrated and the first discrete adapter are kept, so the Intel and
            // RX 7800 XT entries are dropped. The AMD size comes from the registry: 536870912
            // bytes = 0.5GB, not AdapterRAM's 1GB. The NVIDIA 16GB equals the COLORFUL entry's
            // 17179869184 bytes, even though that description is not the WMI name.
            Assert.Equal(new[]
            {
                "核显：AMD Radeon(TM) Graphics  显存：0.5GB  驱动日期：2024-01-02" + NewLine
                + "独显：NVIDIA GeForce RTX 5060 Ti  显存：16GB",
            }, Details(items, "显卡"));

            // The Intel name contains a registered description; the AMD card has none and falls back to AdapterRAM.
            items = Snapshot(@"
[root\cimv2:Win32_VideoController]
Name=Intel(R) UHD Graphics 770
AdapterRAM=1073741824
[root\cimv2:Win32_VideoController]
Name=AMD Radeon RX 7800 XT
AdapterRAM=4293918720
");
            // The registry keys written above are still present here. AdapterRAM 4293918720 / 2^30
            // = 3.999, which rounds to 4GB.
            Assert.Equal(new[] { "核显：Intel(R) UHD Graphics 770  显存：2GB" + NewLine + "独显：AMD Radeon RX 7800 XT  显存：4GB" },
                Details(items, "显卡"));
        }

        [Fact]
        public void Monitor_ListsFirstInstancesByName_AndPairsRefreshRatesByPosition()
        {
            // One screen under Xvfb, three monitor names: only the first carries a resolution.
            var items = Snapshot(@"
[root\WMI:WmiMonitorID]
InstanceName=DISPLAY\GHOST01\1_1
UserFriendlyName={71,104,111,115,116}
[root\WMI:WmiMonitorID]
InstanceName=DISPLAY\DELA0F4\1_0
ManufacturerName={68,69,76,0,0,0}
UserFriendlyName={68,69,76,76,32,85,50,55,50,48,81,0,0}
ProductCodeID={65,48,70,52,0}
[root\WMI:WmiMonitorID]
InstanceName=DISPLAY\GSM5B7F\2_0
ManufacturerName={71,83,77,0}
UserFriendlyName={}
ProductCodeID={53,66,55,70,0,0}
[root\WMI:WmiMonitorID]
InstanceName=DISPLAY\AOC2402\3_0
UserFriendlyName={50,52,71,50}
[root\cimv2:Win32_VideoController]
CurrentRefreshRate=0
[root\cimv2:Win32_VideoController]
CurrentRefreshRate=75
[root\cimv2:Win32_VideoController]
CurrentRefreshRate=60
");
            // The GHOST01 instance, whose suffix is not _0, is not listed. GSM has an empty
            // friendly name, so its product code is shown. The zero refresh rate is dropped,
            // leaving 75 and 60, and the third monitor gets 75Hz, the first of them. Trailing zero
            // bytes never reach the names.
            Assert.Equal(new[]
            {
                "显示器1：DEL DELL U2720Q" + Resolution(0) + "  刷新率：75Hz",
                "显示器2：GSM 5B7F  刷新率：60Hz",
                "显示器3：24G2  刷新率：75Hz",
            }, Details(items, "显示器"));
        }

        [Fact]
        public void UnreadableWmiData_FailsEachWmiCategory_WhileScreensAreStillListed()
        {
            // The file never exists, so Snapshot is bypassed and every WMI read fails.
            Environment.SetEnvironmentVariable("WMI_DATA", Path.Combine(Path.GetTempPath(), "no-such-wmi-data.txt"));
            var items = HardwareDetector.GetAllHardwareInfo();

            // The five WMI categories still appear in their usual order, each with a detail
            // starting with the failure prefix instead of being left out.
            Assert.Equal(new[] { "CPU", "主板", "内存", "硬盘", "显卡" }, items.Take(5).Select(i => i.Category));
            Assert.All(items.Take(5), i => Assert.StartsWith("获取失败：", i.Detail));
            // With no monitor names, each screen is a generic monitor with its resolution.
            Assert.Equal(Screen.AllScreens.Select((s, i) => $"显示器{i + 1}：通用显示器" + Resolution(i)), Details(items, "显示器"));
        }
    }
}
