/*
 * Reports internet reachability in two stages. A quick check first confirms that some network
 * interface is up, and then a HEAD request goes to a fixed endpoint through one shared HttpClient,
 * where only a 204 reply counts as online.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Elbeto.Admin.Base.Helper;

/// <summary>
/// Helper class for checking internet connectivity.
/// </summary>
public static class InternetCheckerHelper
{
    /// <summary>
    /// The client is reused across checks, and its five-second timeout caps how long one check can
    /// wait.
    /// </summary>
    private static readonly HttpClient _httpClient = new HttpClient
    {
        Timeout = TimeSpan.FromSeconds(5),
    };

    // A lightweight endpoint that returns HTTP 204 (No Content) when the internet is reachable.
    // Used as a connectivity check URL because it is highly reliable and simple to test; the
    // program may point it elsewhere at start.
    public static string ConnectivityCheckUrl = @"https://www.gstatic.com/generate_204";

    /// <summary>
    /// Checks if the device has any active network connection.
    /// </summary>
    private static bool IsNetworkAvailable() => NetworkInterface.GetIsNetworkAvailable();

    /// <summary>
    /// Performs a lightweight HTTP request to a reliable endpoint to verify actual internet connectivity.
    /// </summary>
    private static async Task<bool> IsInternetAvailableAsync()
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Head, ConnectivityCheckUrl);
            var response = await _httpClient.SendAsync(request);
            // Any other status, such as a 200 page from an intercepting network, and any exception
            // including the timeout, give false.
            return response.StatusCode == HttpStatusCode.NoContent;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Determines whether the device has active network connectivity and can actually connect to the internet.
    /// </summary>
    /// <returns>
    /// <c>true</c> if an active network connection is available and the internet is reachable; otherwise, <c>false</c>.
    /// </returns>
    public static async Task<bool> CheckFullInternetConnectionAsync()
    {
        // Returning early skips the request and its possible wait when no interface is up.
        if (!IsNetworkAvailable())
        {
            return false;
        }

        return await IsInternetAvailableAsync();
    }
}
