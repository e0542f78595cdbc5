/*
 * The protocol client and server share: an authorized POST whose body APIRequestHelper encrypts is
 * decrypted and stored by the server, and the client reads it back.
 */
using Microsoft.Extensions.DependencyInjection;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Apps;

namespace Elbeto.Admin.Tests;

/// <summary>
/// This class joins the shared collection, so it runs alone against the one program and server.
/// </summary>
[Collection("app")]
public class ProtocolTests
{
    private readonly AppFixture _app = AppFixture.Instance;

    [Fact]
    public async Task An_encrypted_post_is_read_back_by_the_server()
    {
        const string name = "Protocol Test Editor";
        var apps = Program.Services.GetRequiredService<IAppService>();
        try
        {
            // The body goes through the same helper the program uses for its own requests, so a
            // successful status and the read-back below show that the server could read the body.
            var response = await APIRequestHelper.PostAPI(
                new UserInstalledAppsDto { UserId = AppFixture.AliceId, Apps = [new InstalledAppDto { Name = name, Version = "1.2" }] },
                ApiUrlHelper.PostInstalledAppsAPI, "failed");

            Assert.True(response.IsSuccessStatusCode);
            // Only the list from the returned pair is checked.
            var (listed, _) = await apps.GetAppsFromServer();
            Assert.Contains(listed, a => a.Name == name);
        }
        finally
        {
            // The same app is posted again marked as uninstalled, so later tests and runs do not
            // see it as installed.
            await APIRequestHelper.PostAPI(
                new UserInstalledAppsDto { UserId = AppFixture.AliceId, Apps = [new InstalledAppDto { Name = name, IsUninstalled = true }] },
                ApiUrlHelper.PostInstalledAppsAPI, "failed");
        }
    }
}
