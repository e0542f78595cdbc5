/*
 * Wraps an API reply: a typed Result plus success, error and unauthorized-request flags.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Models.Authentication
{
    public class AuthenticateApiResponseModel<T>
    {
        public T Result { get; set; }
        public bool Success { get; set; }
        public string Error { get; set; }

        public bool UnAuthorizedRequest { get; set; }

        public bool Abp { get; set; }
    }
}
