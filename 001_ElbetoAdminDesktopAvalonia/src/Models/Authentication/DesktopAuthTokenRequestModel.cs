/*
 * Carries a single token string for a desktop auth token request.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Models.Authentication
{
    public class DesktopAuthTokenRequestModel
    {
        public string Token { get; set; }
    }
}
