/*
 * What the app keeps between starts in its encrypted app-data file: the company URL and the signed-in
 * user. Records, so that equal contents give equal hash codes. TokenFileModel is the token file an
 * installer may leave for the first sign-in; TrackerEncryptedData wraps an encrypted request body.
 */
namespace Elbeto.Admin.Base.Dtos
{
    public record AppData
    {
        public string? CompanyApiUrl { get; set; }
        public UserInfo? UserInfo { get; set; }
    }

    public record UserInfo
    {
        public string DesktopAuthToken { get; set; } = "";
        public long UserId { get; set; }
    }

    public class TokenFileModel
    {
        public string AuthToken { get; set; } = "";
        public string? CompanyToken { get; set; }
    }

    public class TrackerEncryptedData
    {
        public string EncryptedData { get; set; }
    }

    /// <summary>The answer of the token-file sign-in: the user, the token and the company's API root.</summary>
    internal class AuthenticateResultModel
    {
        public long UserId { get; set; }
        public string DesktopAuthToken { get; set; } = "";
        public string? ApiUrl { get; set; }
    }
}
