/*
 * This machine's hardware and software inventory as the system configuration view shows it and the
 * server stores it.
 */
namespace Elbeto.Admin.Base.Dtos
{
    public class UserSystemInfoDesktopDTO
    {
        public string OSName { get; set; }
        public string OSVersion { get; set; }
        public string OSDescription { get; set; }
        public string OSArchitecture { get; set; }
        public string MachineName { get; set; }
        public string Username { get; set; }
        public List<string> ProcessorInfo { get; set; }
        public List<CPUDetailDesktopInfo> CPUDetails { get; set; }
        public RAMDetail RAMDetail { get; set; }
        public List<RAMSpeedDesktopInfo> RAMSpeeds { get; set; }
        public List<MotherboardDesktopInfo> Motherboard { get; set; }
        public List<DriveSerialDesktopInfo> DriveSerials { get; set; }
        public List<DiskDesktopInfo> DiskInfo { get; set; }
        public List<GPUDesktopInfo> GPUInfo { get; set; }
        public List<string> InstalledBrowser { get; set; }
        public string DefaultBrowser { get; set; }
        public List<string> InstalledAntivirus { get; set; }
        public string ActiveAntivirus { get; set; }
        public List<NetworkInterfaceDesktopInfo> NetworkInterfaces { get; set; }
    }

    public class CPUDetailDesktopInfo
    {
        public string CPUName { get; set; }
        public string CPUClockSpeed { get; set; }
        public string CPUCores { get; set; }
        public string CPULogicalProcessor { get; set; }
    }

    public class RAMDetail
    {
        public ulong RAMTotalSize { get; set; }
        public List<RAMDesktopInfo> RAMInfo { get; set; }
    }

    public class RAMDesktopInfo
    {
        public string RAMSlotName { get; set; }
        public string DeviceLocator { get; set; }
        public ulong Size { get; set; }
    }

    public class RAMSpeedDesktopInfo
    {
        public string Bank { get; set; }
        public string Speed { get; set; }
        public string DeviceLocator { get; set; }
    }

    public class MotherboardDesktopInfo
    {
        public string MotherboardName { get; set; }
        public string BaseboardProduct { get; set; }
    }

    public class DriveSerialDesktopInfo
    {
        public string Model { get; set; }
        public string SerialNumber { get; set; }
    }

    public class DiskDesktopInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string TotalSizeGB { get; set; }
        public string FreeSpaceGB { get; set; }
    }

    public class GPUDesktopInfo
    {
        public string Name { get; set; }
        public string Memory { get; set; }
    }

    public class NetworkInterfaceDesktopInfo
    {
        public string InterfaceName { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
    }
}
