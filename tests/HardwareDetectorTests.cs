using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
        private static readonly string NewLine = Environment.NewLine;

        static HardwareDetectorTests()
        {
            // Mono reads this before its first registry call: HKLM then lives in a fresh folder.
            string registry = Path.Combine(Path.GetTempPath(), "norsarel-registry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(registry);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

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

            var expected = new List<(string, string)>
            {
                ("CPU", "Intel(R) Core(TM) i5-12400  核心：6  线程：12"),
                ("主板", "BIOS版本：1.40  制造商：MSI" + NewLine + "型号：PRO B660M-A"),
                ("内存", "总容量：16GB  |  插槽数：1" + NewLine + "插槽1：16GB  频率：3200MHz"),
                ("硬盘", "硬盘1：WD Blue SN570  大小：500.1GB  接口：SCSI"),
                ("显卡", "独显：NVIDIA GeForce GTX 1650  显存：4GB"),
                ("显示器", "显示器1：AOC 2402" + Resolution(0) + "  刷新率：60Hz"),
            };
            Assert.Equal(expected, items.Select(i => (i.Category, i.Detail)).ToList());
        }
    }
}
