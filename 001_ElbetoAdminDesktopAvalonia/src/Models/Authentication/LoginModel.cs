/*
 * Holds the user name, password and tenancy name for a login.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Models.Authentication
{
    public class LoginModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string TenancyName { get; set; }
    }
}
