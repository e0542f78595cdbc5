/*
 * One run of the program for all tests: a fresh HOME, the stand-in server on a free localhost port,
 * a token file for the seeded user "alice", then Program.RunAsync (the real startup) and a headless
 * Avalonia session for the views. Tests reach the program's services through Program.Services.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia.Headless;
using Elbeto.Admin.Base;
using Elbeto.Admin.Desktop.Avalonia;

namespace Elbeto.Admin.Tests;

/// <summary>
/// Tests share this single fixture through Instance; the class has no public constructor.
/// </summary>
public sealed class AppFixture
{
    /// <summary>
    /// Tests compare stored and returned user ids with this id, and the desktop-token sign-in test
    /// sends this token, which the constructor also writes into the token file.
    /// </summary>
    public const long AliceId = 101;
    public const string AliceToken = "ALICE-DESKTOP-TOKEN";

    /// <summary>
    /// Lazy runs the constructor once, on the first access to Instance from any test class, and by
    /// default lets only one thread run it, so the server and the program start once per test run.
    /// </summary>
    private static readonly Lazy<AppFixture> _instance = new(() => new AppFixture());
    public static AppFixture Instance => _instance.Value;

    public string BaseUrl { get; }
    /// <summary>
    /// The server is started with this folder for its stored data, and tests read the posted logs
    /// back from files under it.
    /// </summary>
    public string ServerDataDir { get; }
    public HeadlessUnitTestSession Session { get; }
    private readonly Process _server;

    private AppFixture()
    {
        // The environment is changed before the server starts, and the child process inherits it,
        // so the server and the program both work under the temporary home.
        var home = Directory.CreateTempSubdirectory("elbeto-tests-").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
        ServerDataDir = Path.Combine(home, "stub-data");

        // Binding port 0 makes the OS pick a free port; the listener is stopped right after
        // reading it so the server can bind the same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"http://localhost:{port}";

        var testDir = AppContext.BaseDirectory;
        // The repository root is the test output path cut at the first "/tests/", so the output
        // must sit inside such a folder or IndexOf returns -1 and the range throws.
        var root = testDir[..testDir.IndexOf("/tests/", StringComparison.Ordinal)];
        // For an output folder like bin/Debug/net10.0/, the parent's name gives "Debug", and the
        // server is loaded from the same configuration's build.
        var configuration = new DirectoryInfo(testDir).Parent!.Name;
        _server = Process.Start(new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.Combine(root, "stubs/Server/bin", configuration, "net10.0/StandInServer.dll"), "--urls", BaseUrl, "--data", ServerDataDir },
            RedirectStandardOutput = true,
            UseShellExecute = false
        })!;
        // Output is redirected and read with an empty handler, which drains the pipe so the server
        // cannot block once the pipe's buffer is full.
        _server.OutputDataReceived += (_, _) => { };
        _server.BeginOutputReadLine();
        // Kill(true) ends the server's whole process tree when the test host exits.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => _server.Kill(true);
        WaitForServer();

        // The folder must exist before WriteAllText, which does not create folders; the doubled
        // braces in the interpolated string produce a literal JSON object.
        Directory.CreateDirectory(CommonConsts.BaseDirectory);
        File.WriteAllText(CommonConsts.TokenFile, $"{{\"authToken\":\"{AliceToken}\",\"companyToken\":\"ACME-COMPANY-7F3C21\"}}");

        // RunAsync is waited on synchronously, and each argument sets an AppSettings key so the
        // base, internet-check, update-feed and IP addresses all point at the local server.
        new Program().RunAsync([
            $"--AppSettings:BaseUrl={BaseUrl}",
            $"--AppSettings:InternetCheckUrl={BaseUrl}/generate_204",
            $"--AppSettings:UpdateFeedUrl={BaseUrl}/appcast.xml",
            $"--AppSettings:PublicIpUrl={BaseUrl}/ip"
        ]).GetAwaiter().GetResult();

        // The headless session starts only after startup has finished.
        Session = HeadlessUnitTestSession.StartNew(typeof(App));
    }

    private void WaitForServer()
    {
        using var client = new HttpClient();
        // Tries up to 150 times with 200 ms pauses, about 30 seconds, before giving up.
        for (int i = 0; i < 150; i++)
        {
            try
            {
                // While the server is not yet listening, the request fails and .Result wraps the
                // error in an AggregateException, which is ignored; any status other than 204 also
                // leads to another try.
                if (client.GetAsync(BaseUrl + "/generate_204").Result.StatusCode == HttpStatusCode.NoContent) return;
            }
            catch (AggregateException)
            {
            }
            Thread.Sleep(200);
        }
        throw new TimeoutException("The stand-in server did not start.");
    }

    /// <summary>Runs the action on the headless UI thread and waits for it.</summary>
    public T OnUi<T>(Func<Task<T>> action) => Session.Dispatch(action, CancellationToken.None).GetAwaiter().GetResult();

    public void OnUi(Action action) => Session.Dispatch(action, CancellationToken.None).GetAwaiter().GetResult();

    /// <summary>Sends one of the web admin's pushes or changes through the stand-in's admin endpoints.</summary>
    public void Admin(string path, string json)
    {
        using var client = new HttpClient();
        // .Result blocks until the server answers.
        var response = client.PostAsync(BaseUrl + path, new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result;
        // A rejected admin call throws here, so the test fails at the push rather than at a later
        // assertion.
        response.EnsureSuccessStatusCode();
    }
}

/// <summary>
/// All classes marked with this collection run one after another, because they share one program,
/// its static state, its local stores and one server.
/// </summary>
[CollectionDefinition("app", DisableParallelization = true)]
public class AppCollection
{
}
