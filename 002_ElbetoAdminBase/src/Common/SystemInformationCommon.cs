/*
 * Shell and network helpers that the system-information collectors share.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Base.Common;

public static class SystemInformationCommon
{
    /// <summary>
    /// Runs the command through /bin/sh and returns its trimmed standard output, or null when it
    /// cannot be started or does not end within ten seconds.
    /// </summary>
    public static string? Execute(string shellCommand)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo("/bin/sh")
            {
                ArgumentList = { "-c", shellCommand },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            });
            if (process == null) return null;
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(10000))
            {
                process.Kill(true);
                return null;
            }
            return output.Result.Trim();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Every interface that is up, except loopback, with its first IPv4 address and its MAC.</summary>
    public static List<NetworkInterfaceDesktopInfo> GetNetworkInterfaces()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => new NetworkInterfaceDesktopInfo
            {
                InterfaceName = n.Name,
                IPAddress = n.GetIPProperties().UnicastAddresses
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? "",
                MACAddress = string.Join(":", n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")))
            })
            .ToList();
    }
}
