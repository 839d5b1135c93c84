/*
 * Builds a snapshot of the machine's hardware as category/detail text pairs from WMI queries and,
 * for video memory, the registry. GetAllHardwareInfo runs six per-component collectors in a fixed
 * order and concatenates their lists, so that order is the display order. Each collector catches
 * its own exceptions and turns them into a "获取失败：" item, so one failing query does not stop the
 * others. WMI values are read through GetProperty, which turns unreadable or null properties into
 * empty strings. The formatting code checks for those empty strings before appending a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace NorsaRel
{
    /// <summary>
    /// 一条硬件信息记录，Category 为显示用的类别，Detail 为详细信息
    /// </summary>
    public class HardwareInfoItem
    {
        /// <summary>
        /// Label for the group; each collector uses one fixed label for its component, e.g. "CPU"
        /// or "内存".
        /// </summary>
        public string Category { get; set; } = string.Empty;
        /// <summary>
        /// Formatted text that may span several lines joined with AppendLine, e.g. one line per
        /// memory stick or disk; on failure it holds the exception message.
        /// </summary>
        public string Detail { get; set; } = string.Empty;
    }

    /// <summary>
    /// 硬件检测器，封装各组件的 WMI 查询
    /// </summary>
    public static class HardwareDetector
    {
        /// <summary>
        /// 获取一次完整的硬件信息快照
        /// </summary>
        public static List<HardwareInfoItem> GetAllHardwareInfo()
        {
            var list = new List<HardwareInfoItem>();

            // Motherboard and memory each add exactly one item. Disk and graphics add one or none.
            // CPU adds one per processor instance, and monitor adds one per display index.
            list.AddRange(GetCpuInfo());
            list.AddRange(GetMotherboardInfo());
            list.AddRange(GetMemoryInfo());
            list.AddRange(GetDiskInfo());
            list.AddRange(GetGraphicsInfo());
            list.AddRange(GetMonitorInfo());

            return list;
        }

        // ---------- CPU ----------
        private static List<HardwareInfoItem> GetCpuInfo()
        {
            var list = new List<HardwareInfoItem>();
            try
            {
                // One item per Win32_Processor instance, so a machine with several processor
                // instances yields several CPU items.
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                foreach (ManagementObject obj in searcher.Get())
                {
                    string name = GetProperty(obj, "Name");
                    string cores = GetProperty(obj, "NumberOfCores");
                    string threads = GetProperty(obj, "NumberOfLogicalProcessors");
                    var sb = new System.Text.StringBuilder();
                    sb.Append(name);
                    // Core and thread counts are appended only when present, e.g. name followed by
                    // "  核心：8  线程：16".
                    if (!string.IsNullOrEmpty(cores)) sb.Append($"  核心：{cores}");
                    if (!string.IsNullOrEmpty(threads)) sb.Append($"  线程：{threads}");

                    list.Add(new HardwareInfoItem { Category = "CPU", Detail = sb.ToString() });
                }
            }
            catch (Exception ex)
            {
                list.Add(new HardwareInfoItem { Category = "CPU", Detail = "获取失败：" + ex.Message });
            }
            return list;
        }

        // ---------- 主板（合并） ----------
        private static List<HardwareInfoItem> GetMotherboardInfo()
        {
            // Merges two WMI classes into a single 主板 item: a first line with BIOS version, BIOS
            // date and board manufacturer, and a second line with board model, version and serial.
            var list = new List<HardwareInfoItem>();
            try
            {
                var biosBuilder = new System.Text.StringBuilder();
                string manufacturer = string.Empty;

                // 主板制造商
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard"))
                {
                    // Only the first Win32_BaseBoard instance is used; the break stops after it.
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        manufacturer = GetProperty(obj, "Manufacturer");
                        break;
                    }
                }

                // BIOS 信息
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string biosVersion = GetProperty(obj, "SMBIOSBIOSVersion");
                        string releaseDate = GetProperty(obj, "ReleaseDate");
                        // The first eight characters of ReleaseDate are reshaped as yyyy-MM-dd,
                        // e.g. "20230415000000.000000+000" becomes "2023-04-15"; shorter values
                        // are kept unchanged.
                        if (!string.IsNullOrEmpty(releaseDate) && releaseDate.Length >= 8)
                            releaseDate = releaseDate.Substring(0, 4) + "-" + releaseDate.Substring(4, 2) + "-" + releaseDate.Substring(6, 2);
                        if (!string.IsNullOrEmpty(biosVersion)) biosBuilder.Append($"BIOS版本：{biosVersion}  ");
                        if (!string.IsNullOrEmpty(releaseDate)) biosBuilder.Append($"BIOS日期：{releaseDate}  ");
                        break;
                    }
                }
                // Manufacturer goes last and has no trailing separator, so the first line reads
                // version, date, manufacturer.
                if (!string.IsNullOrEmpty(manufacturer)) biosBuilder.Append($"制造商：{manufacturer}");

                // 主板型号信息
                var boardBuilder = new System.Text.StringBuilder();
                // Win32_BaseBoard is queried a second time for the model fields; again only the
                // first instance is read.
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string product = GetProperty(obj, "Product");
                        string version = GetProperty(obj, "Version");
                        string serial = GetProperty(obj, "SerialNumber");
                        if (!string.IsNullOrEmpty(product)) boardBuilder.Append($"型号：{product}  ");
                        if (!string.IsNullOrEmpty(version)) boardBuilder.Append($"版本：{version}  ");
                        // A serial equal to the literal placeholder text is omitted, as is an
                        // empty one.
                        if (!string.IsNullOrEmpty(serial) && serial != "To be filled by O.E.M.")
                            boardBuilder.Append($"序列号：{serial}");
                        break;
                    }
                }

                // 合并为一条主板信息
                var sb = new System.Text.StringBuilder();
                // Trim strips the double-space separator left after the last appended field.
                if (biosBuilder.Length > 0) sb.Append(biosBuilder.ToString().Trim());
                if (boardBuilder.Length > 0)
                {
                    // The newline is added only when a BIOS line exists, so the board line never
                    // starts after an empty line.
                    if (sb.Length > 0) sb.AppendLine();
                    sb.Append(boardBuilder.ToString().Trim());
                }
                // Always adds exactly one item: the merged text, or a not-detected message when
                // both builders stayed empty.
                if (sb.Length > 0)
                    list.Add(new HardwareInfoItem { Category = "主板", Detail = sb.ToString() });
                else
                    list.Add(new HardwareInfoItem { Category = "主板", Detail = "未检测到主板信息" });
            }
            catch (Exception ex)
            {
                list.Add(new HardwareInfoItem { Category = "主板", Detail = "获取失败：" + ex.Message });
            }
            return list;
        }

        // ---------- 内存 ----------
        private static List<HardwareInfoItem> GetMemoryInfo()
        {
            var list = new List<HardwareInfoItem>();
            try
            {
                long totalBytes = 0;
                var sticks = new List<string>();

                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
                {
                    // A running counter in enumeration order starting at 1, not a value read from
                    // WMI.
                    int index = 1;
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string capacity = GetProperty(obj, "Capacity");
                        string speed = GetProperty(obj, "Speed");
                        string manufacturer = GetProperty(obj, "Manufacturer");
                        string partNumber = GetProperty(obj, "PartNumber");
                        string memoryType = GetProperty(obj, "MemoryType");
                        string configuredClockSpeed = GetProperty(obj, "ConfiguredClockSpeed");

                        // A failed parse leaves capBytes at 0, so that stick still gets a line
                        // showing 0GB but adds nothing to the total.
                        if (long.TryParse(capacity, out long capBytes))
                            totalBytes += capBytes;

                        // Binary gigabytes rounded to one decimal, e.g. 8589934592 bytes → 8GB.
                        double capGB = Math.Round(capBytes / 1024.0 / 1024.0 / 1024.0, 1);
                        var stick = new System.Text.StringBuilder();
                        stick.Append($"插槽{index}：{capGB}GB");
                        // 优先用 ConfiguredClockSpeed（实际运行频率），没有再退而求其次用 Speed
                        if (!string.IsNullOrEmpty(configuredClockSpeed))
                            stick.Append($"  频率：{configuredClockSpeed}MHz");
                        else if (!string.IsNullOrEmpty(speed))
                            stick.Append($"  频率：{speed}MHz");
                        // A value equal to the literal "Unknown" is suppressed like an empty one.
                        if (!string.IsNullOrEmpty(manufacturer) && manufacturer != "Unknown")
                            stick.Append($"  品牌：{manufacturer}");
                        if (!string.IsNullOrEmpty(partNumber) && partNumber != "Unknown")
                            stick.Append($"  型号：{partNumber.Trim()}");
                        sticks.Add(stick.ToString());
                        index++;
                    }
                }

                double totalGB = Math.Round(totalBytes / 1024.0 / 1024.0 / 1024.0, 1);
                var sb = new System.Text.StringBuilder();
                // The header comes first, then one line per stick, e.g. "总容量：16GB  |  插槽数：2"
                // followed by two 插槽 lines. With no sticks, the item is still added with 0GB and
                // count 0.
                sb.Append($"总容量：{totalGB}GB  |  插槽数：{sticks.Count}");
                foreach (string stick in sticks)
                {
                    sb.AppendLine();
                    sb.Append(stick);
                }

                list.Add(new HardwareInfoItem { Category = "内存", Detail = sb.ToString() });
            }
            catch (Exception ex)
            {
                list.Add(new HardwareInfoItem { Category = "内存", Detail = "获取失败：" + ex.Message });
            }
            return list;
        }

        // ---------- 硬盘 ----------
        private static List<HardwareInfoItem> GetDiskInfo()
        {
            // Works in two passes. An optional Storage-namespace query builds bus and media maps
            // keyed by DeviceId. Win32_DiskDrive then drives the output and looks each disk up in
            // those maps by its Index.
            var list = new List<HardwareInfoItem>();
            try
            {
                // 先用 MSFT_PhysicalDisk 获取每块硬盘的接口类型和介质类型（Storage 命名空间）
                var busTypeMap = new Dictionary<string, string>();
                var mediaTypeMap = new Dictionary<string, string>();
                // This inner try isolates the Storage query. If it throws, both maps stay empty
                // and every disk falls back to InterfaceType with no media text.
                try
                {
                    using (var searcher = new ManagementObjectSearcher(
                        @"root\Microsoft\Windows\Storage",
                        "SELECT DeviceId, BusType, MediaType FROM MSFT_PhysicalDisk"))
                    {
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            string deviceId = GetProperty(obj, "DeviceId");
                            string busType = GetProperty(obj, "BusType");
                            string mediaType = GetProperty(obj, "MediaType");
                            // Disks without a DeviceId are not recorded, and a repeated DeviceId
                            // overwrites the earlier entry.
                            if (!string.IsNullOrEmpty(deviceId))
                            {
                                busTypeMap[deviceId] = GetBusTypeDescription(busType);
                                mediaTypeMap[deviceId] = GetMediaTypeDescription(mediaType);
                            }
                        }
                    }
                }
                catch { /* Storage 命名空间不可用时跳过 */ }

                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    int index = 1;
                    var parts = new List<string>();
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string model = GetProperty(obj, "Model");
                        string size = GetProperty(obj, "Size");
                        string interfaceType = GetProperty(obj, "InterfaceType");
                        // Index is kept as a string and used directly as the map key, so a match
                        // needs the same text as the DeviceId.
                        string diskIndex = GetProperty(obj, "Index");

                        double sizeGB = 0;
                        // Size uses decimal gigabytes (10^9), unlike memory, e.g. 512110190592
                        // bytes → 512.1GB. An unparsable size shows 0GB.
                        if (double.TryParse(size, out double sizeBytes))
                            sizeGB = Math.Round(sizeBytes / 1_000_000_000.0, 1);

                        // 优先使用 MSFT_PhysicalDisk 的接口类型，否则退回到 Win32_DiskDrive 的 InterfaceType
                        string busDesc = string.Empty;
                        string mediaDesc = string.Empty;
                        // When the map has the disk, its bus and media text are used. Otherwise
                        // only the bus falls back to InterfaceType, and the media stays blank.
                        if (!string.IsNullOrEmpty(diskIndex) && busTypeMap.ContainsKey(diskIndex))
                        {
                            busDesc = busTypeMap[diskIndex];
                            mediaDesc = mediaTypeMap.ContainsKey(diskIndex) ? mediaTypeMap[diskIndex] : string.Empty;
                        }
                        else if (!string.IsNullOrEmpty(interfaceType))
                        {
                            busDesc = interfaceType;
                        }

                        var line = new System.Text.StringBuilder();
                        line.Append($"硬盘{index}：");
                        if (!string.IsNullOrEmpty(model)) line.Append(model.Trim());
                        line.Append($"  大小：{sizeGB}GB");
                        if (!string.IsNullOrEmpty(busDesc)) line.Append($"  接口：{busDesc}");
                        if (!string.IsNullOrEmpty(mediaDesc)) line.Append($"  介质：{mediaDesc}");
                        parts.Add(line.ToString());
                        index++;
                    }

                    // No item is added when Win32_DiskDrive returns nothing; the lines are joined
                    // without a trailing newline.
                    if (parts.Count > 0)
                    {
                        var sb = new System.Text.StringBuilder();
                        for (int i = 0; i < parts.Count; i++)
                        {
                            if (i > 0) sb.AppendLine();
                            sb.Append(parts[i]);
                        }
                        list.Add(new HardwareInfoItem { Category = "硬盘", Detail = sb.ToString() });
                    }
                }
            }
            catch (Exception ex)
            {
                list.Add(new HardwareInfoItem { Category = "硬盘", Detail = "获取失败：" + ex.Message });
            }
            return list;
        }

        // ---------- 硬盘接口类型描述 ----------
        private static string GetBusTypeDescription(string busType)
        {
            // Non-numeric input, including an empty string, is returned unchanged. Numeric codes
            // map to names, and unlisted ones give e.g. "未知(14)".
            if (!int.TryParse(busType, out int code))
                return busType; // 已经是文本格式就直接返回

            return code switch
            {
                1 => "SCSI",
                2 => "ATAPI",
                3 => "ATA",
                4 => "IEEE1394",
                5 => "SSA",
                6 => "Fibre",
                7 => "USB",
                8 => "RAID",
                9 => "iSCSI",
                10 => "SAS",
                11 => "SATA",
                12 => "SD",
                13 => "MMC",
                15 => "File Backed Virtual",
                16 => "Storage Spaces",
                17 => "NVMe",
                _ => $"未知({code})",
            };
        }

        /// <summary>
        /// Works like GetBusTypeDescription: "4" → "SSD", "1" → "未知(1)", and non-numeric text is
        /// returned as-is. Code 0 maps to the non-empty 未指定, so it is still displayed.
        /// </summary>
        private static string GetMediaTypeDescription(string mediaType)
        {
            if (!int.TryParse(mediaType, out int code))
                return mediaType;

            return code switch
            {
                0 => "未指定",
                3 => "HDD",
                4 => "SSD",
                5 => "SCM",
                _ => $"未知({code})",
            };
        }

        // ---------- 显卡 ----------
        private static List<HardwareInfoItem> GetGraphicsInfo()
        {
            // Keeps at most one integrated and one discrete adapter, the first of each in WMI
            // order. It emits a single 显卡 item, or none when both stay empty.
            var list = new List<HardwareInfoItem>();
            try
            {
                string integrated = string.Empty;
                string discrete = string.Empty;

                // 方案一：直接读取显卡注册表中的 HardwareInformation.qwMemorySize（最准确）
                var gpuMemoryMap = GetAllGpuMemoryFromRegistry();

                // 方案二：WMI 兜底补充
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string name = GetProperty(obj, "Name");
                        string driverDate = GetProperty(obj, "DriverDate");

                        // 跳过虚拟显卡
                        if (string.IsNullOrEmpty(name)
                            || name.Contains("OrayIdd") || name.Contains("Parsec")
                            || name.Contains("Virtual Display"))
                            continue;

                        // Same yyyy-MM-dd reshaping as the BIOS date; values shorter than eight
                        // characters are shown unchanged.
                        if (!string.IsNullOrEmpty(driverDate) && driverDate.Length >= 8)
                            driverDate = driverDate.Substring(0, 4) + "-" + driverDate.Substring(4, 2) + "-" + driverDate.Substring(6, 2);

                        // 优先用注册表显存，其次 WMI AdapterRAM（不准确）
                        double vramGB = FindGpuMemoryByName(gpuMemoryMap, name);
                        // The registry size wins. AdapterRAM is used only when the lookup returned
                        // 0 and the parsed value is positive, e.g. 4294967296 → 4GB.
                        if (vramGB <= 0 && double.TryParse(GetProperty(obj, "AdapterRAM"), out double adapterRam) && adapterRam > 0)
                            vramGB = Math.Round(adapterRam / 1024.0 / 1024.0 / 1024.0, 1);

                        var sb = new System.Text.StringBuilder();
                        sb.Append(name);
                        if (vramGB > 0) sb.Append($"  显存：{vramGB}GB");
                        if (!string.IsNullOrEmpty(driverDate)) sb.Append($"  驱动日期：{driverDate}");

                        bool isIntegrated = IsIntegratedGpu(name);

                        // Later adapters of a kind already filled are dropped.
                        if (isIntegrated && string.IsNullOrEmpty(integrated))
                            integrated = sb.ToString();
                        else if (!isIntegrated && string.IsNullOrEmpty(discrete))
                            discrete = sb.ToString();
                    }

                    if (!string.IsNullOrEmpty(integrated) || !string.IsNullOrEmpty(discrete))
                    {
                        var sb = new System.Text.StringBuilder();
                        // AppendLine leaves a trailing newline when no discrete line follows; the
                        // final Trim removes it.
                        if (!string.IsNullOrEmpty(integrated)) sb.AppendLine($"核显：{integrated}");
                        if (!string.IsNullOrEmpty(discrete)) sb.Append($"独显：{discrete}");
                        list.Add(new HardwareInfoItem { Category = "显卡", Detail = sb.ToString().Trim() });
                    }
                }
            }
            catch (Exception ex)
            {
                list.Add(new HardwareInfoItem { Category = "显卡", Detail = "获取失败：" + ex.Message });
            }
            return list;
        }

        /// <summary>
        /// 遍历显卡注册表，提取所有显卡的显存（qwMemorySize 最准确）
        /// </summary>
        private static Dictionary<string, double> GetAllGpuMemoryFromRegistry()
        {
            // Keys compare case-insensitively, so the exact lookup in FindGpuMemoryByName ignores
            // case.
            var map = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string displayClassKeyPath = @"SYSTEM\ControlSet001\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
                using var root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(displayClassKeyPath);
                // A missing key yields an empty map, which makes every lookup return 0.
                if (root == null) return map;

                foreach (string subKeyName in root.GetSubKeyNames())
                {
                    // Only all-digit subkey names (e.g. "0000", "0001") are read; any other subkey
                    // is skipped.
                    if (!subKeyName.All(char.IsDigit)) continue;
                    using var sub = root.OpenSubKey(subKeyName);
                    if (sub == null) continue;

                    var desc = sub.GetValue("DriverDesc")?.ToString()?.Trim();
                    var memSizeObj = sub.GetValue("HardwareInformation.qwMemorySize");
                    // An entry needs both a description and a size value. Adapters sharing a
                    // DriverDesc overwrite each other, so the last one read wins.
                    if (string.IsNullOrEmpty(desc) || memSizeObj == null) continue;

                    // If the stored value cannot be converted, the exception reaches the outer
                    // catch and the entries gathered so far are returned.
                    long memSizeBytes = Convert.ToInt64(memSizeObj);
                    if (memSizeBytes <= 0) continue;

                    // Binary gigabytes rounded to one decimal, the same scale as the AdapterRAM
                    // fallback.
                    double vramGB = Math.Round(memSizeBytes / 1024.0 / 1024.0 / 1024.0, 1);
                    map[desc] = vramGB;
                }
            }
            catch { /* 注册表读取失败则跳过，使用 WMI 兜底 */ }
            return map;
        }

        /// <summary>
        /// 按名称在显存映射表中模糊匹配
        /// </summary>
        private static double FindGpuMemoryByName(Dictionary<string, double> map, string name)
        {
            // Three stages are tried, and the first hit wins: an exact key, then a substring in
            // either direction, then an RTX rule comparing first number runs.
            if (map.Count == 0 || string.IsNullOrEmpty(name)) return 0;

            // 精确匹配
            if (map.ContainsKey(name)) return map[name];

            // 包含匹配
            string lowerName = name.ToLower().Trim();
            foreach (var kvp in map)
            {
                string lowerKey = kvp.Key.ToLower().Trim();
                if (lowerKey == lowerName) return kvp.Value;
                // Matching in either direction lets a short key match a longer name; if several
                // entries qualify, enumeration order decides which value is returned.
                if (lowerKey.Contains(lowerName) || lowerName.Contains(lowerKey)) return kvp.Value;
            }

            // 型号关键字匹配（如 "RTX 5060 Ti" vs "COLORFUL PowerStar RTX5060Ti"）
            foreach (var kvp in map)
            {
                string lowerKey = kvp.Key.ToLower();
                // Applies only when both strings contain "rtx" and their first digit runs are
                // equal. For example, name "nvidia geforce rtx 5060 ti" and key "colorful
                // powerstar rtx5060ti" both give "5060" and match.
                if (lowerName.Contains("rtx") && lowerKey.Contains("rtx"))
                {
                    var nameMatches = System.Text.RegularExpressions.Regex.Matches(lowerName, @"\d+");
                    var keyMatches = System.Text.RegularExpressions.Regex.Matches(lowerKey, @"\d+");
                    if (nameMatches.Count > 0 && keyMatches.Count > 0 && nameMatches[0].Value == keyMatches[0].Value)
                        return kvp.Value;
                }
            }
            // A result of 0 means no match, and the caller then tries AdapterRAM.
            return 0;
        }

        /// <summary>
        /// 判断是否为核显（集成显卡）
        /// </summary>
        private static bool IsIntegratedGpu(string name)
        {
            // A vendor word plus a family keyword decides the result. Any name that matches no
            // pair, including one with none of these vendor words, counts as discrete.
            string lower = name.ToLower();
            if (lower.Contains("intel"))
            {
                if (lower.Contains("uhd") || lower.Contains("hd graphics") || lower.Contains("iris") || lower.Contains("gma") || lower.Contains("extreme graphics"))
                    return true;
            }
            // "AMD Radeon(TM) Graphics" contains "graphics" and counts as integrated; "AMD Radeon
            // RX 6600" has none of the three keywords and counts as discrete.
            if (lower.Contains("amd") || lower.Contains("radeon"))
            {
                // AMD 核显名称通常含 Graphics / Vega
                if (lower.Contains("graphics") || lower.Contains("vega") || lower.Contains("apu"))
                    return true;
            }
            // The \b boundaries make "ion" match only as a whole word, so a name containing e.g.
            // "vision" does not count.
            if (lower.Contains("nvidia"))
            {
                // ION 是老核显
                if (System.Text.RegularExpressions.Regex.IsMatch(lower, @"\bion\b"))
                    return true;
            }
            return false;
        }

        // ---------- 显示器 ----------
        private static List<HardwareInfoItem> GetMonitorInfo()
        {
            // Builds one item per index up to the larger of the monitor-name list and the screen
            // list. Names, resolutions and refresh rates come from three independent sources
            // paired only by position.
            var list = new List<HardwareInfoItem>();
            try
            {
                // 尝试从 WMI 获取显示器厂商和型号
                var monitorNames = new List<(string vendor, string model)>();
                // If the root\WMI query throws, the list stays empty and every display is labelled
                // 通用显示器.
                try
                {
                    using var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT InstanceName, ManufacturerName, UserFriendlyName, ProductCodeID FROM WmiMonitorID");
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string instanceName = GetProperty(obj, "InstanceName");
                        // 只保留 InstanceName 含 "_0" 的显示器实例
                        if (string.IsNullOrEmpty(instanceName) || !instanceName.Contains("_0"))
                            continue;

                        string mfr = DecodeWmiString(obj, "ManufacturerName");
                        string friendlyName = DecodeWmiString(obj, "UserFriendlyName");
                        string pcode = DecodeWmiString(obj, "ProductCodeID");

                        // Falls back to the product code when no friendly name is reported.
                        if (string.IsNullOrEmpty(friendlyName)) friendlyName = pcode;
                        monitorNames.Add((mfr, friendlyName));
                    }
                }
                catch { /* WMI WmiMonitorID 可能不可用 */ }

                // 获取屏幕信息
                var screens = System.Windows.Forms.Screen.AllScreens;

                // 获取刷新率
                var refreshRates = new List<string>();
                try
                {
                    using var refreshSearcher = new ManagementObjectSearcher("SELECT CurrentRefreshRate FROM Win32_VideoController");
                    foreach (ManagementObject obj in refreshSearcher.Get())
                    {
                        string rate = GetProperty(obj, "CurrentRefreshRate");
                        // Rates are gathered per video controller, not per monitor, and zero or
                        // empty values are skipped.
                        if (!string.IsNullOrEmpty(rate) && rate != "0") refreshRates.Add(rate);
                    }
                }
                catch { }

                // For example, two named monitors and one screen give two items, and the second
                // has no resolution.
                int count = Math.Max(monitorNames.Count, screens.Length);
                for (int i = 0; i < count; i++)
                {
                    var sb = new System.Text.StringBuilder();
                    sb.Append($"显示器{i + 1}：");
                    if (i < monitorNames.Count)
                    {
                        if (!string.IsNullOrEmpty(monitorNames[i].vendor)) sb.Append($"{monitorNames[i].vendor} ");
                        if (!string.IsNullOrEmpty(monitorNames[i].model)) sb.Append(monitorNames[i].model);
                    }
                    else
                    {
                        sb.Append("通用显示器");
                    }

                    if (i < screens.Length)
                    {
                        sb.Append($"  分辨率：{screens[i].Bounds.Width}x{screens[i].Bounds.Height}");
                    }
                    // When there are fewer rates than displays, the first rate is reused, e.g. a
                    // single 144 gives "144Hz" on every display.
                    if (i < refreshRates.Count)
                        sb.Append($"  刷新率：{refreshRates[i]}Hz");
                    else if (refreshRates.Count > 0)
                        sb.Append($"  刷新率：{refreshRates[0]}Hz");

                    list.Add(new HardwareInfoItem
                    {
                        Category = "显示器",
                        Detail = sb.ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                list.Add(new HardwareInfoItem { Category = "显示器", Detail = "获取失败：" + ex.Message });
            }
            return list;
        }

        /// <summary>
        /// 解码 WMI 返回的 ushort[] 字符串（显示器信息）
        /// </summary>
        private static string DecodeWmiString(ManagementBaseObject obj, string propertyName)
        {
            // A ushort array is read as one character code per element, with zero padding dropped,
            // e.g. {65,66,67,0,0} → "ABC".
            try
            {
                var value = obj[propertyName];
                if (value is ushort[] ushortArray)
                {
                    return new string(ushortArray.Where(c => c != 0).Select(c => (char)c).ToArray()).Trim();
                }
                // Any other type falls back to trimmed ToString, and a null gives an empty string.
                return value?.ToString()?.Trim() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts the value to trimmed text, e.g. a numeric 8 → "8", which callers re-parse. A
        /// null value or a throwing indexer gives an empty string, so callers test with
        /// IsNullOrEmpty instead of catching.
        /// </summary>
        private static string GetProperty(ManagementBaseObject obj, string propertyName)
        {
            try
            {
                var value = obj[propertyName];
                return value?.ToString()?.Trim() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
