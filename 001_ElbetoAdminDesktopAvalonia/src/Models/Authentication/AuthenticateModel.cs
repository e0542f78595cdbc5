/*
 * Login request body. The two required properties must be set in every object initializer, while
 * the two-factor, captcha, return URL and tenancy fields stay optional.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Models.Authentication;


public class AuthenticateModel
{
    public required string UserNameOrEmailAddress { get; set; }

    public required string Password { get; set; }

    public string TwoFactorVerificationCode { get; set; }

    public bool RememberClient { get; set; }

    public string TwoFactorRememberClientToken { get; set; }

    public bool? SingleSignIn { get; set; }

    public string ReturnUrl { get; set; }

    public string CaptchaResponse { get; set; }

    public string TenancyName { get; set; }
}
