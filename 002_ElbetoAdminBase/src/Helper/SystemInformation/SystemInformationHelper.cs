/*
 * This machine's inventory for the running OS. Only the Linux collector exists in this code base.
 */
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.OSLinux;

namespace Elbeto.Admin.Base.Helper.SystemInformation;

public static class SystemInformationHelper
{
    public static UserSystemInfoDesktopDTO GetSystemInfo()
    {
        if (OperatingSystem.IsLinux())
            return LinuxSystemInformation.GetLinuxSystemInfo();

        throw new PlatformNotSupportedException("System information is collected on Linux only.");
    }
}
