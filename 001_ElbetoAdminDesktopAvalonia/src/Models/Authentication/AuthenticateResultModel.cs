/*
 * Result of an authentication call: access and refresh tokens with their lifetimes in seconds, the
 * user id and name, and a desktop auth token. It also carries flags asking for a password reset,
 * two-factor verification or tenancy selection, along with the two-factor providers and
 * remember-client token.
 */
using System.Collections.Generic;

namespace Elbeto.Admin.Desktop.Avalonia.Models.Authentication
{
    public class AuthenticateResultModel
    {
        public string AccessToken { get; set; }
        public string EncryptedAccessToken { get; set; }
        public int ExpireInSeconds { get; set; }
        public bool ShouldResetPassword { get; set; }
        public string PasswordResetCode { get; set; }
        public long UserId { get; set; }

        public bool RequiresTwoFactorVerification { get; set; }

        public IList<string> TwoFactorAuthProviders { get; set; }

        public string TwoFactorRememberClientToken { get; set; }

        public string ReturnUrl { get; set; }

        public string RefreshToken { get; set; }

        public int RefreshTokenExpireInSeconds { get; set; }

        public string c { get; set; }

        public bool RequiresTenancySelection { get; set; }

        public string DesktopAuthToken { get; set; }

        public string UserName { get; set; }
    }
}
