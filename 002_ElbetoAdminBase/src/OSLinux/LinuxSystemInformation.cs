/*
 * Collects a one-off hardware and software inventory of a Linux machine by running shell commands
 * and reading /proc, /sys and /etc files, then packs the results into a single
 * UserSystemInfoDesktopDTO. GetLinuxSystemInfo is the entry point and calls one private getter per
 * area (CPU, RAM, motherboard, drives, GPU, browsers, antivirus, OS). Each getter tries its
 * sources in a fixed order and keeps the first non-blank answer. Every command goes through
 * SafeExecute and every file read through SafeReadFile, which turn failures into empty or null
 * results, so a missing tool only leads to a fallback or a placeholder such as "Unknown".
 * GetLinuxUuid is a separate public entry that returns a stable machine identifier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Elbeto.Admin.Base.Common;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Enums;

namespace Elbeto.Admin.Base.OSLinux
{
    /// <summary>
    /// All members are static and keep no state between calls, so each call re-runs its commands
    /// and file reads and reflects the machine at that moment.
    /// </summary>
    public class LinuxSystemInformation
    {
        /// <summary>
        /// Every property gets a value because the getters return placeholder text instead of
        /// throwing. GetLinuxDisks is the exception: it can return an empty list.
        /// </summary>
        public static UserSystemInfoDesktopDTO GetLinuxSystemInfo()
        {
            // The CPU values are read once into locals so that the name, which takes one command,
            // can fill both ProcessorInfo and CPUDetails without querying twice.
            var cpuName = GetCpuName();
            var cpuCores = GetCpuCores();
            var cpuThreads = GetCpuThreads();
            var cpuSpeed = GetCpuSpeed();

            return new UserSystemInfoDesktopDTO
            {
                OSName = GetLinuxOSName(),
                OSVersion = SafeExecute("uname -r"),
                OSDescription = RuntimeInformation.OSDescription,
                OSArchitecture = RuntimeInformation.OSArchitecture.ToString(),
                MachineName = Environment.MachineName,
                Username = Environment.UserName,

                ProcessorInfo = new List<string> { cpuName },

                CPUDetails = new List<CPUDetailDesktopInfo>
                {
                    new CPUDetailDesktopInfo
                    {
                        CPUName = cpuName,
                        CPUClockSpeed = cpuSpeed,
                        CPUCores = cpuCores,
                        CPULogicalProcessor = cpuThreads
                    }
                },

                RAMDetail = new RAMDetail
                {
                    RAMTotalSize = ParseLinuxRamGB(),
                    RAMInfo = GetRamSlots()
                },

                RAMSpeeds = GetRamSpeeds(),

                Motherboard = GetMotherboard(),

                DriveSerials = GetDriveSerials(),
                DiskInfo = GetLinuxDisks(),

                GPUInfo = GetGpuInfo(),

                InstalledBrowser = GetLinuxBrowsers(),

                DefaultBrowser = GetLinuxDefaultBrowser(),

                InstalledAntivirus = GetInstalledAntivirus(),

                NetworkInterfaces = SystemInformationCommon.GetNetworkInterfaces()
            };
        }

        // ---------------- CPU ----------------

        private static string GetCpuName()
        {
            // grep -m1 stops at the first processor entry, and cut -f2 keeps the text after the
            // first colon, which starts with a space, hence the Trim.
            var model = SafeExecute("grep -m1 'model name' /proc/cpuinfo | cut -d: -f2");
            if (!string.IsNullOrWhiteSpace(model))
                return model.Trim();

            model = SafeExecute("lscpu | grep 'Model name' | cut -d: -f2");
            if (!string.IsNullOrWhiteSpace(model))
                return model.Trim();

            return "Unknown CPU";
        }

        private static string GetCpuCores()
        {
            // lscpu -p lists one line per logical CPU with its core and socket, so the distinct
            // pairs count the physical cores. Both empty output and a count of "0" fall back to
            // lscpu's summary, where awk takes the last field of the per-socket core line.
            var cores = SafeExecute("lscpu -p=CORE,SOCKET | grep -v '^#' | sort -u | wc -l");
            if (string.IsNullOrWhiteSpace(cores) || cores.Trim() == "0")
            {
                cores = SafeExecute("lscpu | grep '^Core(s) per socket' | awk '{print $NF}'");
            }

            return !string.IsNullOrWhiteSpace(cores) ? cores.Trim() : "Unknown";
        }

        private static string GetCpuThreads()
        {
            // With --all, nproc counts every installed processor, not just those available to the
            // current process.
            var threads = SafeExecute("nproc --all");
            if (!string.IsNullOrWhiteSpace(threads))
                return threads.Trim();

            threads = SafeExecute("lscpu | grep '^CPU(s):' | awk '{print $NF}'");
            return !string.IsNullOrWhiteSpace(threads) ? threads.Trim() : "Unknown";
        }

        private static string GetCpuSpeed()
        {
            // Four sources are tried in order and the first non-blank one wins. The lscpu values
            // keep their decimals: "CPU max MHz: 4200.0000" gives "4200.0000 MHz".
            var freq = SafeExecute("lscpu | grep -E '^CPU max MHz' | awk -F: '{print $2}'");
            if (string.IsNullOrWhiteSpace(freq))
                freq = SafeExecute("lscpu | grep -E '^CPU MHz' | awk -F: '{print $2}'");
            if (string.IsNullOrWhiteSpace(freq))
                freq = SafeExecute("cat /sys/devices/system/cpu/cpu0/cpufreq/scaling_max_freq 2>/dev/null | awk '{printf \"%.0f\", $1/1000}'");
            if (string.IsNullOrWhiteSpace(freq))
                freq = SafeExecute("grep -m1 'cpu MHz' /proc/cpuinfo | cut -d: -f2");

            // The sources return bare numbers, so the unit is added here once for all four.
            return !string.IsNullOrWhiteSpace(freq) ? freq.Trim() + " MHz" : "Unknown";
        }

        // ---------------- RAM ----------------

        private static ulong ParseLinuxRamGB()
        {
            var meminfo = SafeExecute("grep MemTotal /proc/meminfo");
            if (string.IsNullOrWhiteSpace(meminfo)) return 0;

            var parts = meminfo.Split(':', StringSplitOptions.TrimEntries);
            if (parts.Length < 2) return 0;

            // The part after the colon looks like "16303456 kB", and its first space-separated
            // token is the kibibyte count. If the line cannot be parsed, the method returns 0, the
            // same as when MemTotal is missing.
            if (!ulong.TryParse(parts[1].Trim().Split(' ')[0], out var kb)) return 0;

            // Converts kibibytes to gibibytes and rounds to the nearest whole number: 16303456 /
            // 1024 / 1024 is about 15.55, which is reported as 16.
            return (ulong)Math.Round(kb / 1024.0 / 1024.0);
        }

        private static List<RAMDesktopInfo> GetRamSlots()
        {
            // Try lshw first
            var raw = SafeExecute("lshw -class memory 2>/dev/null");
            if (!string.IsNullOrWhiteSpace(raw))
            {
                // If no bank in the lshw output has a size, the list comes back empty, and that
                // also leads to the single-entry fallback below.
                var slots = ParseLshwRamSlots(raw);
                if (slots.Count > 0)
                    return slots;
            }

            // Fallback: return total system RAM as single entry
            return new List<RAMDesktopInfo>
            {
                new RAMDesktopInfo
                {
                    // This placeholder guarantees at least one slot entry, sized from MemTotal.
                    RAMSlotName = "System RAM",
                    DeviceLocator = "Linux",
                    Size = ParseLinuxRamGB()
                }
            };
        }

        private static List<RAMDesktopInfo> ParseLshwRamSlots(string raw)
        {
            var result = new List<RAMDesktopInfo>();
            // Splitting on the "*-bank" marker gives one chunk per memory bank. The text before
            // the first marker (firmware, caches, the memory node) is no bank and is skipped.
            var blocks = raw.Split("*-bank", StringSplitOptions.RemoveEmptyEntries).Skip(1);

            foreach (var block in blocks)
            {
                var lines = block.Split('\n');
                var slotName = ExtractLshwField(lines, "slot:");
                var sizeStr = ExtractLshwField(lines, "size:");

                // Chunks with no size line, such as empty slots, produce no entry.
                if (string.IsNullOrWhiteSpace(sizeStr)) continue;

                ulong sizeGb = ParseLshwSizeToGb(sizeStr);

                result.Add(new RAMDesktopInfo
                {
                    RAMSlotName = slotName ?? "Unknown",
                    DeviceLocator = slotName ?? "Unknown",
                    Size = sizeGb
                });
            }

            return result;
        }

        /// <summary>
        /// Only sizes ending in GiB/GB or MiB/MB are understood; any other unit returns 0.
        /// </summary>
        private static ulong ParseLshwSizeToGb(string sizeStr)
        {
            sizeStr = sizeStr.Trim();

            if (sizeStr.EndsWith("GiB", StringComparison.OrdinalIgnoreCase) ||
                sizeStr.EndsWith("GB", StringComparison.OrdinalIgnoreCase))
            {
                // The suffix is removed before parsing, so "16GiB" parses as 16. Text that is not
                // a whole number returns 0.
                if (!ulong.TryParse(sizeStr.Replace("GiB", "")
                                          .Replace("GB", "")
                                          .Trim(), out var gb))
                    return 0;
                return gb;
            }

            if (sizeStr.EndsWith("MiB", StringComparison.OrdinalIgnoreCase) ||
                sizeStr.EndsWith("MB", StringComparison.OrdinalIgnoreCase))
            {
                if (!ulong.TryParse(sizeStr.Replace("MiB", "")
                                          .Replace("MB", "")
                                          .Trim(), out var mb))
                    return 0;
                // This is integer division, so the result rounds down: 8192 MiB gives 8 and 1536
                // MiB gives 1.
                return mb / 1024UL;
            }

            return 0;
        }

        // ---------------- RAM Speed ----------------

        private static List<RAMSpeedDesktopInfo> GetRamSpeeds()
        {
            var raw = SafeExecute("lshw -class memory 2>/dev/null");
            if (!string.IsNullOrWhiteSpace(raw))
            {
                var speeds = ParseLshwRamSpeeds(raw);
                if (speeds.Count > 0)
                    return speeds;
            }

            // Fallback: return unknown
            return new List<RAMSpeedDesktopInfo>
            {
                new RAMSpeedDesktopInfo
                {
                    Bank = "System",
                    Speed = "Unknown",
                    DeviceLocator = "Linux"
                }
            };
        }

        private static List<RAMSpeedDesktopInfo> ParseLshwRamSpeeds(string raw)
        {
            var result = new List<RAMSpeedDesktopInfo>();
            // This uses the same bank split and the same size check as ParseLshwRamSlots. The two
            // lists therefore cover the same banks in the same order.
            var blocks = raw.Split("*-bank", StringSplitOptions.RemoveEmptyEntries).Skip(1);

            foreach (var block in blocks)
            {
                var lines = block.Split('\n');
                var bank = ExtractLshwField(lines, "slot:");
                var sizeStr = ExtractLshwField(lines, "size:");

                if (string.IsNullOrWhiteSpace(sizeStr)) continue;

                // The clock value usually looks like "3200MHz (0.3ns)", which yields "3200MHz".
                // The description fallback yields "3200 MHz" with a space, so the Speed format
                // depends on the source. If neither source gives a number, the Speed is "Unknown".
                var clockFull = ExtractLshwField(lines, "clock:") ?? "";
                // Keep only the first token of the clock value
                var speedStr = !string.IsNullOrWhiteSpace(clockFull)
                    ? clockFull.Split(' ')[0].Trim()
                    : ExtractMhzFromDescription(ExtractLshwField(lines, "description:")) ?? "Unknown";

                result.Add(new RAMSpeedDesktopInfo
                {
                    Bank = bank ?? "Unknown",
                    Speed = speedStr,
                    DeviceLocator = bank ?? "Unknown"
                });
            }

            return result;
        }

        // Fallback: pull "3200 MHz" from a "... 3200 MHz" description
        private static string ExtractMhzFromDescription(string description)
        {
            // A null or blank description returns null, and the caller then uses "Unknown".
            if (string.IsNullOrWhiteSpace(description)) return null;

            // e.g. "DDR4 SDRAM 3200 MHz"
            var parts = description.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // The loop stops one token before the end because each step also looks at the next
            // token. The first whole number directly followed by "MHz" wins. A value such as
            // "2666.5" fails TryParse and is skipped.
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (parts[i + 1].Equals("MHz", StringComparison.OrdinalIgnoreCase) &&
                    ulong.TryParse(parts[i], out _))
                    return parts[i] + " MHz";
            }

            return null;
        }
        private static List<MotherboardDesktopInfo> GetMotherboard()
        {
            // The board-level DMI files are read first, and the system-level vendor and product
            // files are used only when the board file is missing. A board file that exists but is
            // empty is not null, so it skips that fallback and ends up as "Unknown".
            var vendor = SafeReadFile("/sys/class/dmi/id/board_vendor")
                      ?? SafeReadFile("/sys/class/dmi/id/sys_vendor");

            var product = SafeReadFile("/sys/class/dmi/id/board_name")
                       ?? SafeReadFile("/sys/class/dmi/id/product_name");

            return new List<MotherboardDesktopInfo>
            {
                new MotherboardDesktopInfo
                {
                    // DMI files end with a newline, which Trim removes.
                    MotherboardName = string.IsNullOrWhiteSpace(vendor) ? "Unknown" : vendor.Trim(),
                    BaseboardProduct = string.IsNullOrWhiteSpace(product) ? "Unknown" : product.Trim()
                }
            };
        }

        // ---------------- Drives ----------------

        private static List<DriveSerialDesktopInfo> GetDriveSerials()
        {
            // -d lists whole disks without their partitions, -e 7 excludes devices with major
            // number 7 (loop devices), -n drops the header row, and -r writes raw columns.
            var raw = SafeExecute("lsblk -d -e 7 -o NAME,MODEL,SERIAL -n -r 2>/dev/null");
            var result = new List<DriveSerialDesktopInfo>();

            if (string.IsNullOrWhiteSpace(raw))
            {
                // With no lsblk output, a single placeholder entry is returned rather than an
                // empty list.
                result.Add(new DriveSerialDesktopInfo { Model = "Unknown", SerialNumber = "Unknown" });
                return result;
            }

            var lines = raw.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                // Columns are single-space-delimited: NAME MODEL SERIAL. An empty value stays an
                // empty column, and a space inside a value is written as \x20.
                var cols = line.Split(' ');
                if (cols[0] == "") continue;

                result.Add(new DriveSerialDesktopInfo
                {
                    Model = cols.Length > 1 && cols[1] != "" ? cols[1].Replace("\\x20", " ") : "Unknown",
                    SerialNumber = cols.Length > 2 && cols[2] != "" ? cols[2].Replace("\\x20", " ") : "Unknown"
                });
            }

            // A line made only of spaces has no name and is skipped. If every line is like that,
            // the placeholder list is returned.
            return result.Count > 0
                ? result
                : new List<DriveSerialDesktopInfo>
                {
                    new DriveSerialDesktopInfo { Model = "Unknown", SerialNumber = "Unknown" }
                };
        }

        private static List<DiskDesktopInfo> GetLinuxDisks()
        {
            // This uses the same device filter as GetDriveSerials. SIZE is lsblk's human-readable
            // text, such as "476.9G", and it is stored as-is.
            var raw = SafeExecute("lsblk -d -e 7 -o NAME,SIZE,TYPE,ROTA -n 2>/dev/null");
            var result = new List<DiskDesktopInfo>();

            // Unlike most getters here, this returns an empty list rather than a placeholder when
            // lsblk gives nothing.
            if (string.IsNullOrWhiteSpace(raw)) return result;

            var lines = raw.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var cols = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (cols.Length == 0) continue;

                // ROTA=0 => SSD, ROTA=1 => HDD
                string diskType = cols.Length > 3
                    ? (cols[3] == "0" ? "SSD" : "HDD")
                    : "Unknown";

                // Each disk's free space comes from its own df call.
                result.Add(new DiskDesktopInfo
                {
                    Name = cols[0],
                    TotalSizeGB = cols.Length > 1 ? cols[1] : "Unknown",
                    FreeSpaceGB = GetDiskFreeSpace(cols[0]),
                    Type = diskType
                });
            }

            return result;
        }

        private static string GetDiskFreeSpace(string deviceName)
        {
            // The device name is inserted into a command line, so a name containing anything other
            // than letters, digits, '-' or '_' returns "Unknown" without running df.
            if (deviceName != null && deviceName.Any(c => !char.IsLetterOrDigit(c) && c != '-' && c != '_'))
                return "Unknown";

            // lsblk lists the available bytes of each mounted filesystem on the disk and its
            // partitions; awk sums them and numfmt writes the sum in human-readable form. A disk
            // with nothing mounted gives no output. The doubled braces produce literal braces for
            // awk inside the interpolated string.
            var output = SafeExecute($"lsblk -b -n -o FSAVAIL /dev/{deviceName} 2>/dev/null | awk '$1 {{s+=$1}} END {{if (s) printf \"%.0f\", s}}' | numfmt --to=iec");
            return !string.IsNullOrWhiteSpace(output) ? output.Trim() : "Unknown";
        }

        // ---------------- GPU ----------------
        private static List<GPUDesktopInfo> GetGpuInfo()
        {
            // Sources 1 to 3 are fallbacks for one another. Sources 4 and 5 run every time, and
            // their entries are added alongside whatever the earlier steps found, except cards
            // those steps already listed.
            var gpus = new List<GPUDesktopInfo>();

            // --- 1. lspci ---
            var lspci = SafeExecute("lspci 2>/dev/null | grep -iE 'VGA|3D|Display|GPU'");
            if (!string.IsNullOrWhiteSpace(lspci))
            {
                foreach (var line in lspci.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    // Output format: "0000:01:00.0 VGA compatible controller: NVIDIA Corporation GA104 ..."
                    // We want everything after the last colon
                    var name = line.Contains(':')
                        ? line.Substring(line.LastIndexOf(':') + 1).Trim()
                        : line.Trim();

                    // GetGpuMemory runs once for every lspci line.
                    gpus.Add(new GPUDesktopInfo { Name = name, Memory = GetGpuMemory(name) });
                }
            }

            // --- 2. OpenGL fallback ---
            if (gpus.Count == 0)
            {
                // This is reached only when lspci matched nothing. Split(':', 2) keeps any colons
                // that appear inside the renderer name.
                var glxinfo = SafeExecute("glxinfo 2>/dev/null | grep 'OpenGL renderer'");
                if (!string.IsNullOrWhiteSpace(glxinfo))
                {
                    var name = glxinfo.Split(':', 2).LastOrDefault()?.Trim();
                    if (!string.IsNullOrWhiteSpace(name))
                        gpus.Add(new GPUDesktopInfo { Name = name, Memory = "" });
                }
            }

            // --- 3. /sys vendor + device fallback ---
            if (gpus.Count == 0)
            {
                // The pattern takes the first DRM directory named exactly cardN, which skips
                // connector entries such as card0-HDMI-A-1.
                var cardDir = SafeExecute("ls /sys/class/drm/ 2>/dev/null | grep -E '^card[0-9]+$' | head -1");
                if (!string.IsNullOrWhiteSpace(cardDir))
                {
                    // The vendor and device ID files are used exactly as read. A missing file
                    // leaves its part of the name blank.
                    var vendorHex = SafeReadFile($"/sys/class/drm/{cardDir.Trim()}/device/vendor");
                    var deviceHex = SafeReadFile($"/sys/class/drm/{cardDir.Trim()}/device/device");
                    gpus.Add(new GPUDesktopInfo
                    {
                        Name = $"GPU Vendor:{vendorHex?.Trim()} Device:{deviceHex?.Trim()}",
                        Memory = ""
                    });
                }
            }

            // --- 4. NVIDIA-specific: nvidia-smi ---
            var nvidiaSmi = SafeExecute("nvidia-smi --query-gpu=name,memory.total --format=csv,noheader 2>/dev/null");
            // lspci lists every NVIDIA card already, with its memory from GetGpuMemory.
            if (!string.IsNullOrWhiteSpace(nvidiaSmi) && !gpus.Any(g => g.Name.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase)))
            {
                foreach (var line in nvidiaSmi.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    // Each CSV line has the form "name, memory". The text before the first comma
                    // becomes the name and the next field becomes the memory.
                    var parts = line.Split(',');
                    gpus.Add(new GPUDesktopInfo
                    {
                        Name = parts[0].Trim(),
                        Memory = parts.Length > 1 ? parts[1].Trim() : ""
                    });
                }
            }

            // --- 5. AMD/ROCm fallback ---
            var rocmSmi = SafeExecute("rocm-smi --showproductname 2>/dev/null | grep 'GPU'");
            if (!string.IsNullOrWhiteSpace(rocmSmi))
            {
                foreach (var line in rocmSmi.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    var name = line.Split(':', 2).LastOrDefault()?.Trim();
                    // A name is skipped when an existing entry's name already contains it as a
                    // substring, so a card listed by an earlier source is not added again.
                    if (!string.IsNullOrWhiteSpace(name) && !gpus.Any(g => g.Name.Contains(name)))
                        gpus.Add(new GPUDesktopInfo { Name = name, Memory = "" });
                }
            }

            // A single "Unknown" entry is returned so the list is never empty.
            return gpus.Count > 0
                ? gpus
                : new List<GPUDesktopInfo> { new GPUDesktopInfo { Name = "Unknown", Memory = "" } };
        }

        /// <summary>
        /// The first non-blank source wins. nvidia-smi answers only for an NVIDIA card, with the
        /// line whose model the lspci name contains, else the first card's line.
        /// </summary>
        private static string GetGpuMemory(string gpuName)
        {
            // Try nvidia-smi first (best source for NVIDIA VRAM)
            var nvidiaSmi = gpuName.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase)
                ? SafeExecute("nvidia-smi --query-gpu=name,memory.total --format=csv,noheader 2>/dev/null").Split('\n', StringSplitOptions.RemoveEmptyEntries)
                : [];
            var nvidiaLine = nvidiaSmi.FirstOrDefault(l => gpuName.Contains(l.Split(',')[0].Replace("NVIDIA", "").Trim(), StringComparison.OrdinalIgnoreCase)) ?? nvidiaSmi.FirstOrDefault();
            if (nvidiaLine != null && nvidiaLine.Contains(','))
                return nvidiaLine.Split(',')[1].Trim();

            // Try sysfs for AMD/Intel
            var vram = SafeExecute("cat /sys/class/drm/card0/device/mem_info_vram_total 2>/dev/null");
            // The sysfs value is in bytes and is read for card0 only: 8589934592 / 1024 / 1024
            // gives "8192 MB".
            if (!string.IsNullOrWhiteSpace(vram) && ulong.TryParse(vram.Trim(), out var vramBytes))
                return $"{vramBytes / 1024 / 1024} MB";

            return "Unknown";
        }
        // ---------------- Browsers ----------------

        private static string GetLinuxDefaultBrowser()
        {
            // xdg-settings is the canonical way on modern Linux desktops
            var xdg = SafeExecute("xdg-settings get default-web-browser 2>/dev/null");
            if (!string.IsNullOrWhiteSpace(xdg))
                return xdg.Trim();

            // Fallback: gio
            var gio = SafeExecute("gio mime x-scheme-handler/http 2>/dev/null | awk '{print $NF}'");
            if (!string.IsNullOrWhiteSpace(gio))
                return gio.Trim();

            // KDE fallback
            var kde = SafeExecute("kreadconfig5 --group 'General' --key 'BrowserApplication' 2>/dev/null");
            if (!string.IsNullOrWhiteSpace(kde))
                return kde.Trim();

            return "Unknown";
        }

        private static List<string> GetLinuxBrowsers()
        {
            var found = new List<string>();

            // These are fixed executable paths for distribution packages, snap and flatpak. Only
            // the file name is recorded, so the same name found in two locations is listed twice
            // until Distinct runs at the end.
            var knownBrowsers = new[]
            {
                "/usr/bin/google-chrome",
                "/usr/bin/google-chrome-stable",
                "/usr/bin/chromium",
                "/usr/bin/chromium-browser",
                "/usr/bin/firefox",
                "/usr/bin/firefox-esr",
                "/usr/bin/brave-browser",
                "/usr/bin/brave",
                "/usr/bin/microsoft-edge",
                "/usr/bin/microsoft-edge-stable",
                "/usr/bin/opera",
                "/usr/bin/vivaldi",
                "/usr/bin/vivaldi-stable",
                "/usr/bin/epiphany",
                "/usr/bin/falkon",
                "/snap/bin/chromium",
                "/snap/bin/firefox",
                "/snap/bin/brave",
                "/var/lib/flatpak/exports/bin/com.google.Chrome",
                "/var/lib/flatpak/exports/bin/org.mozilla.firefox",
                "/var/lib/flatpak/exports/bin/com.brave.Browser",
            };

            foreach (var browserPath in knownBrowsers)
            {
                if (File.Exists(browserPath))
                    found.Add(Path.GetFileName(browserPath));
            }

            // The last directory is the per-user applications folder under the current user's
            // profile.
            var desktopDirs = new[]
            {
                "/usr/share/applications",
                "/usr/local/share/applications",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local/share/applications")
            };

            var browserKeywords = new[] { "chrome", "chromium", "firefox", "brave", "edge", "opera", "vivaldi", "epiphany", "falkon" };

            foreach (var dir in desktopDirs)
            {
                if (!Directory.Exists(dir)) continue;

                foreach (var file in Directory.GetFiles(dir, "*.desktop"))
                {
                    // The keyword match uses the lower-cased file name without its .desktop
                    // extension.
                    var name = Path.GetFileNameWithoutExtension(file).ToLower();
                    if (!browserKeywords.Any(k => name.Contains(k))) continue;

                    var displayName = Path.GetFileNameWithoutExtension(file);
                    // The lower-cased name up to its first dot is compared as a substring against
                    // each entry already found. For example, "abc.desktop" is skipped when any
                    // found entry contains "abc", so a browser seen at a fixed path is not listed
                    // again from its desktop file.
                    if (!found.Any(b => b.ToLower().Contains(name.Split('.').FirstOrDefault() ?? name)))
                        found.Add(displayName);
                }
            }

            // Distinct removes exact repeats. If nothing was found, the list holds only "Unknown".
            return found.Count > 0 ? found.Distinct().ToList() : new List<string> { "Unknown" };
        }

        // ---------------- Antivirus ----------------

        private static List<string> GetInstalledAntivirus()
        {
            var found = new List<string>();

            // Each key is the label that gets reported, and each value is the file whose existence
            // counts as detection.
            var knownAV = new Dictionary<string, string>
            {
                { "clamav",      "/usr/bin/clamscan" },
                { "clamd",       "/usr/sbin/clamd" },
                { "sophos",      "/opt/sophos-av/bin/savdstatus" },
                { "eset",        "/opt/eset/esets/sbin/esets_daemon" },
                { "bitdefender", "/opt/BitDefender-scanner/bin/bdscan" },
                { "kaspersky",   "/opt/kaspersky/kav4fs/bin/kav4fs-control" },
                { "avg",         "/usr/bin/avgctl" },
                { "comodo",      "/opt/COMODO/cmdscan" },
            };

            foreach (var kvp in knownAV)
            {
                if (File.Exists(kvp.Value))
                    found.Add(kvp.Key);
            }

            // This lists running service units and keeps the lines that match any of the names,
            // ignoring case.
            var serviceCheck = SafeExecute("systemctl list-units --type=service --state=running 2>/dev/null | grep -iE 'clam|sophos|eset|bitdefender|kaspersky'");
            if (!string.IsNullOrWhiteSpace(serviceCheck))
            {
                foreach (var line in serviceCheck.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    // The first column is the unit name. Removing ".service" lets a unit whose
                    // base name equals a label already found be skipped.
                    var svcName = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.Replace(".service", "");
                    if (!string.IsNullOrWhiteSpace(svcName) && !found.Contains(svcName))
                        found.Add(svcName.Trim());
                }
            }

            // The list is never empty: "None Detected" stands in when no marker file or running
            // service matched.
            return found.Count > 0 ? found : new List<string> { "None Detected" };
        }

        // ---------------- OS ----------------

        private static string GetLinuxOSName()
        {
            // Prefer /etc/os-release — works on all modern distros
            if (File.Exists("/etc/os-release"))
            {
                // Splitting on the first '=' only keeps values that contain '=' intact, and the
                // quotes are removed: PRETTY_NAME="Example Linux 1.0" becomes Example Linux 1.0.
                var lines = File.ReadAllLines("/etc/os-release");
                var prettyName = lines.FirstOrDefault(l => l.StartsWith("PRETTY_NAME="));
                if (prettyName != null)
                    return prettyName.Split('=', 2)[1].Replace("\"", "").Trim();
            }

            // Fallback: lsb_release
            var lsb = SafeExecute("lsb_release -d 2>/dev/null | cut -d: -f2");
            if (!string.IsNullOrWhiteSpace(lsb))
                return lsb.Trim();

            return "Linux";
        }

        // ---------------- UUID ----------------

        public static string GetLinuxUuid()
        {
            // Paths are tried in order of preference: the hardware UUID from DMI, then the system
            // machine ID, then the D-Bus copy. A file that is missing, unreadable or blank moves
            // on to the next path, and null is returned when none yields text.
            var paths = new[] { "/sys/class/dmi/id/product_uuid", "/etc/machine-id", "/var/lib/dbus/machine-id" };

            foreach (var path in paths)
            {
                var val = SafeReadFile(path);
                if (!string.IsNullOrWhiteSpace(val))
                    return val.Trim();
            }

            return null;
        }

        // ---------------- Helpers ----------------

        private static string SafeExecute(string command)
        {
            // Both null output and any exception become an empty string. Callers therefore only
            // need IsNullOrWhiteSpace checks, and one failing command never stops the whole
            // inventory.
            try { return SystemInformationCommon.Execute(command) ?? string.Empty; }
            catch { return string.Empty; }
        }

        private static string? SafeReadFile(string path)
        {
            // Returns null for a missing file or a failed read. The content is returned untrimmed,
            // trailing newline included, so callers trim it.
            try { return File.Exists(path) ? File.ReadAllText(path) : null; }
            catch { return null; }
        }

        // Robust field extractor: finds a line that starts with key, returns the trimmed value
        private static string ExtractField(string[] lines, string key)
        {
            foreach (var line in lines)
            {
                var trimmed = line.TrimStart();
                if (trimmed.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                    return trimmed[key.Length..].Trim();
            }
            return null;
        }

        // lshw-style: "slot: DIMM 0" => "DIMM 0"
        private static string ExtractLshwField(string[] lines, string key)
        {
            // Returns the first line whose left-trimmed text starts with the key, ignoring case.
            // The text after the key is trimmed and returned, or null when no line matches.
            // Callers turn null into "Unknown".
            foreach (var line in lines)
            {
                var trimmed = line.TrimStart();
                if (trimmed.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                    return trimmed[key.Length..].Trim();
            }
            return null;
        }
    }
}
