/*
 * Returns the machine's first IPv4 address and its public address, each cached in static fields
 * shared by all callers. The local address is kept until InvalidateCaches clears it. The public
 * one is read from a JSON lookup service and stamped with a Stopwatch timestamp that decides
 * staleness. Volatile and Interlocked operations let concurrent calls proceed without locks.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text.Json;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Services;

namespace Elbeto.Admin.Base.Helper;

public static class IPHelper
{
    // Caching
    private static string? _cachedLocalIp = null;
    private static string? _cachedPublicIp = null;
    private static long _lastPublicIpTicks = 0;
    private static readonly long PublicIpCacheTicks = (long)TimeSpan.FromHours(1).TotalSeconds * Stopwatch.Frequency;

    // The JSON lookup service for the public address; the program may point it elsewhere at start.
    public static string PublicIpUrl = "https://api.ipify.org?format=json";

    // Single HttpClient (reused)
    private static readonly HttpClient _httpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(3) // Slightly more forgiving
    };

    /// <summary>
    /// Unified wrapper to get IP address (set true for public)
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static async Task<string> GetIPAddress(bool isPublicIPRequired)
    {
        if (isPublicIPRequired)
            return await GetPublicIPAddressAsync();
        
        return await GetLocalIPAddressAsync();
    }

    /// <summary>
    /// Get public IP (cached + timeout protected + single client)
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static async Task<string> GetPublicIPAddressAsync()
    {
        var nowTicks = Stopwatch.GetTimestamp();

        // A cached value with a recent stamp is returned without any request.
        if (_cachedPublicIp != null && 
            (nowTicks - Volatile.Read(ref _lastPublicIpTicks)) < PublicIpCacheTicks)
        {
            return _cachedPublicIp;
        }

        // A stale value is swapped out for null and returned this once, so the following call
        // finds the slot empty and fetches.
        var currentIp = Interlocked.Exchange(ref _cachedPublicIp, null);
        if (currentIp != null)
            return currentIp;

        try
        {
            var response = await _httpClient.GetStringAsync(PublicIpUrl);
            using var doc = JsonDocument.Parse(response);
            var ip = doc.RootElement.GetProperty("ip").GetString() ?? "Unknown";

            // CompareExchange stores the address only if the slot is still empty, so a value
            // placed by a concurrent call is kept.
            Volatile.Write(ref _lastPublicIpTicks, nowTicks);
            Interlocked.CompareExchange(ref _cachedPublicIp, ip, null);

            return ip;
        }
        catch (Exception ex)
        {
            ExceptionLoggerService.LogToDesktopAuditFile(
                "Public IP fetch failed",
                ex,
                nameof(GetPublicIPAddressAsync),
                67);

            // The slot was emptied earlier, so unless a concurrent call filled it, "Unknown" is
            // stored while the stamp is left unchanged.
            var fallback = _cachedPublicIp ?? "Unknown";
            Interlocked.CompareExchange(ref _cachedPublicIp, fallback, null);
            return fallback;
        }
    }

    /// <summary>
    /// Get local IP address (cached)
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static async Task<string> GetLocalIPAddressAsync()
    {
        var cached = Volatile.Read(ref _cachedLocalIp);
        if (cached != null)
            return cached;

        try
        {
            // Dns.GetHostEntry blocks, so it runs on the thread pool; failures inside give the
            // loopback address instead of an exception.
            var localIP = await Task.Run(() =>
            {
                try
                {
                    var host = Dns.GetHostEntry(Dns.GetHostName());
                    var ip = host.AddressList.FirstOrDefault(
                        ip => ip.AddressFamily == AddressFamily.InterNetwork);

                    return ip?.ToString() ?? "127.0.0.1";
                }
                catch
                {
                    return "127.0.0.1";
                }
            });

            // This result, even a loopback fallback, stays cached until InvalidateCaches runs.
            Interlocked.CompareExchange(ref _cachedLocalIp, localIP, null);
            return localIP;
        }
        catch
        {
            Interlocked.CompareExchange(ref _cachedLocalIp, "127.0.0.1", null);
            return "127.0.0.1";
        }
    }

    /// <summary>
    /// Force refresh public IP
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static async Task<string> RefreshPublicIPAsync()
    {
        // Clearing both value and stamp makes the cache test and the swap miss, forcing a new
        // request.
        Interlocked.Exchange(ref _cachedPublicIp, null);
        Volatile.Write(ref _lastPublicIpTicks, 0);
        return await GetPublicIPAddressAsync();
    }

    /// <summary>
    /// Clear all caches
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void InvalidateCaches()
    {
        Interlocked.Exchange(ref _cachedLocalIp, null);
        Interlocked.Exchange(ref _cachedPublicIp, null);
        Volatile.Write(ref _lastPublicIpTicks, 0);
    }

    /// <summary>
    /// Get both IPs in parallel
    /// </summary>
    public static async Task<(string publicIP, string localIP)> GetIPsInParallelAsync()
    {
        // Both lookups start before either is awaited, so the DNS work and the HTTP request
        // overlap.
        var publicTask = GetPublicIPAddressAsync();
        var localTask = GetLocalIPAddressAsync();

        await Task.WhenAll(publicTask, localTask);

        var publicIp = await publicTask;
        var localIp = await localTask;

        return (publicIp, localIp);
    }
}
