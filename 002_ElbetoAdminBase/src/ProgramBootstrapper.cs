/*
 * Runs the desktop agent's startup sequence once per process. It checks a single-instance lock,
 * then builds the host, which also captures the static Configuration and the default API base URL.
 * Next it creates the base directory alongside run-on-startup setup and restores or obtains a user
 * session from saved app data or the token file. The session token is retagged with the machine
 * name and version, saved, and copied into static request holders before the host starts; server
 * settings are then fetched and the offline uploader begins. Subclasses supply the lock,
 * environment label, service registrations and a final hook that runs even when earlier steps
 * throw.
 */
using System.Security.Principal;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Base.Services;
using AuthenticateResultModel = Elbeto.Admin.Base.Dtos.AuthenticateResultModel;

namespace Elbeto.Admin.Base;

/// <summary>
/// Template Method Pattern — defines the shared startup algorithm.
/// Subclasses override only the variable steps via virtual/abstract methods.
/// </summary>
public abstract class ProgramBootstrapper
{
    /// <summary>
    /// Set inside BuildHost's ConfigureServices callback, which runs during Build, so it is unset
    /// until BuildHost has been called; RunAsync reads it right after that call.
    /// </summary>
    public static IConfiguration Configuration { get; private set; } = default!;

    /// <summary>The built host's services, set right after BuildHost.</summary>
    public static IServiceProvider Services { get; private set; } = default!;

    // ── Template Method ───────────────────────────────────────────────────────

    public async Task RunAsync(string[] args)
    {
        // A false result ends RunAsync before anything else, including StartCoreServicesAsync.
        if (!TryAcquireSingleInstanceLock())
        {
            LoggerService.LogToDesktopAuditFile("Application already running.");
            return;
        }

        LoggerService.LogToDesktopAuditFile("Application starting...");

        // Any exception below skips the remaining steps of this block, such as starting the
        // uploader, but it is only logged, so startup still reaches StartCoreServicesAsync.
        try
        {
            var host = BuildHost(args);
            Services = host.Services;

            // Directory creation and run-on-startup configuration are started together and both
            // must finish before saved data is loaded; the RunOnStartup key comes from
            // Configuration, which BuildHost filled on the previous line.
            await Task.WhenAll(
                Task.Run(InitialiseDirectories),
                StartUpHelper.ConfigureRunOnStartupAsync(Configuration.GetValue<bool>("Application:RunOnStartup"))
            );
            LoggerService.LogToDesktopAuditFile("Startup configuration completed.");

            var appData = await AppDataHelper.LoadAsync();
            // A saved company URL overrides the appsettings BaseUrl that BuildHost assigned, and
            // the token file's company token goes with it, as after the login that saved it.
            if (!string.IsNullOrWhiteSpace(appData.CompanyApiUrl))
            {
                ApiUrlHelper.BaseUrlTest = appData.CompanyApiUrl;
                APIRequestHelper.CompanyToken = TryReadTokenFile()?.CompanyToken ?? "";
                LoggerService.LogToDesktopAuditFile("Loaded saved company URL: " + appData.CompanyApiUrl);
            }

            // Saved user info skips the stored-token login entirely; TryAuthenticateAsync runs
            // only when it is null.
            var userInfo = appData.UserInfo ?? await TryAuthenticateAsync(appData);
            if (userInfo != null)
            {
                // Tokens from a fresh login are already tagged, and retagging is harmless because
                // AddAppVersionToAuthToken strips any earlier tag first; saved tokens pick up the
                // current machine name and version here.
                userInfo.DesktopAuthToken = AddAppVersionToAuthToken(userInfo.DesktopAuthToken);
                appData.UserInfo = userInfo;
                await AppDataHelper.SaveAsync(appData, immediate: true);
                ApplyUserSession(userInfo);
                LoggerService.LogToDesktopAuditFile($"User loaded. UserId: {CommonConsts.UserId}");
            }
            else
            {
                LoggerService.LogToDesktopAuditFile("Authentication failed. Continuing without user session.");
            }

            // The host starts only after the session values are in CommonConsts and
            // APIRequestHelper, and it also starts when no session exists.
            await host.StartAsync();
            LoggerService.LogToDesktopAuditFile("Host started.");

            await FetchSettingsAsync();

            StartOfflineUploader();
        }
        catch (Exception ex)
        {
            LoggerService.LogToDesktopAuditFile("Error in startup", ex);
            ExceptionLoggerService.LogToDesktopAuditFile("Error in startup", ex); //Added Exception File log
        }

        await StartCoreServicesAsync();
    }

    // ── Shared steps (Template Method hooks) ─────────────────────────────────

    private IHost BuildHost(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .ConfigureServices((context, services) =>
            {
                Configuration = context.Configuration;

                // A missing BaseUrl becomes an empty string; RunAsync may later replace it with
                // the saved or login-returned company URL.
                ApiUrlHelper.BaseUrlTest = Configuration["AppSettings:BaseUrl"] ?? "";
                LoggerService.LogToDesktopAuditFile("AppSettings BaseUrl Loaded: " + ApiUrlHelper.BaseUrlTest);

                ConfigureServices(services);
            }).Build();

    private static void InitialiseDirectories()
    {
        Directory.CreateDirectory(CommonConsts.BaseDirectory);
        LoggerService.LogToDesktopAuditFile("Base directory ensured: " + CommonConsts.BaseDirectory);
    }

    /// <summary>
    /// Reads the token file, logs in with it and the machine name, and on success stores the new
    /// user in appData and saves it. Returns null when the file is missing or unreadable, holds no
    /// auth token, or the login gives no result; appData is then left unchanged.
    /// </summary>
    private async Task<UserInfo?> TryAuthenticateAsync(AppData appData)
    {
        LoggerService.LogToDesktopAuditFile("Trying login with stored token...");

        var tokenData = TryReadTokenFile();
        if (tokenData == null || string.IsNullOrWhiteSpace(tokenData.AuthToken))
        {
            LoggerService.LogToDesktopAuditFile("Token file missing or auth token empty.");
            return null;
        }

        // A missing company token is sent as an empty string.
        var loginResult = await DesktopAuthHelper.TryLoginWithDesktopToken(tokenData.AuthToken, tokenData.CompanyToken ?? string.Empty, CommonConsts.MachineName);

        if (loginResult == null)
        {
            LoggerService.LogToDesktopAuditFile("Login failed.");
            return null;
        }

        // The company URL and the header token are applied only when the login returns an API URL;
        // a company token alone is never set.
        if (!string.IsNullOrWhiteSpace(loginResult.ApiUrl))
        {
            appData.CompanyApiUrl = loginResult.ApiUrl;
            ApiUrlHelper.BaseUrlTest = loginResult.ApiUrl;

            // Set CompanyToken in API request headers if available
            if (!string.IsNullOrWhiteSpace(tokenData.CompanyToken))
            {
                APIRequestHelper.CompanyToken = tokenData.CompanyToken;
                LoggerService.LogToDesktopAuditFile("CompanyToken set in headers.");
            }

            LoggerService.LogToDesktopAuditFile("Company URL saved: " + loginResult.ApiUrl);
        }

        loginResult.DesktopAuthToken = AddAppVersionToAuthToken(loginResult.DesktopAuthToken);

        var userInfo = new UserInfo
        {
            DesktopAuthToken = loginResult.DesktopAuthToken,
            UserId = loginResult.UserId
        };

        appData.UserInfo = userInfo;
        await AppDataHelper.SaveAsync(appData, immediate: true);

        LoggerService.LogToDesktopAuditFile($"Login success. UserId: {loginResult.UserId}");
        return userInfo;
    }

    /// <summary>
    /// Returns null for a missing file and for any read or JSON error, which is logged; property
    /// names match case-insensitively, and an empty file fails to parse and so also yields null.
    /// </summary>
    private static TokenFileModel? TryReadTokenFile()
    {
        try
        {
            if (!File.Exists(CommonConsts.TokenFile)) return null;

            var json = File.ReadAllText(CommonConsts.TokenFile).Trim();

            LoggerService.LogToDesktopAuditFile("Token file read.");

            return System.Text.Json.JsonSerializer.Deserialize<TokenFileModel>(
                json,
                new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true }
            );
        }
        catch (Exception ex)
        {
            LoggerService.LogToDesktopAuditFile("Token read error", ex);
            return null;
        }
    }

    /// <summary>
    /// Copies the token into both static holders and sets the user id that later log lines print.
    /// </summary>
    private static void ApplyUserSession(UserInfo userInfo)
    {
        CommonConsts.DesktopAuthToken = userInfo.DesktopAuthToken;
        APIRequestHelper.DesktopAuthToken = userInfo.DesktopAuthToken;
        CommonConsts.UserId = userInfo.UserId;
    }

    /// <summary>
    /// A null settings result is only logged; startup goes on either way.
    /// </summary>
    private static async Task FetchSettingsAsync()
    {
        LoggerService.LogToDesktopAuditFile("Fetching settings from server...");
        var settings = await SettingDataHelper.GetSettingsAsync();
        LoggerService.LogToDesktopAuditFile(settings == null
            ? "Server settings load failed — continuing with defaults."
            : "Server settings loaded successfully.");
    }

    private static void StartOfflineUploader()
    {
        var uploader = new OfflineUploaderHelper(CommonConsts.BaseDirectory);
        uploader.Start();
        LoggerService.LogToDesktopAuditFile("OfflineUploaderHelper started.");
    }

    /// <summary>
    /// Keeps the text before the first marker, then joins it with the machine name and a version
    /// label using the same marker. For example, token abc#VF-TRK#PC1#VF-TRK#1.0[L] with machine
    /// PC2, version 2.0 and label L gives abc#VF-TRK#PC2#VF-TRK#2.0[L], and in the Dev environment
    /// the last part becomes (DEV)2.0[L]. Repeated calls therefore replace the tag instead of
    /// stacking it.
    /// </summary>
    private string AddAppVersionToAuthToken(string token)
    {
        string oldToken = token.Split("#VF-TRK#")[0];

        string version = GetAppVersion();
        string envVersion = ApiUrlHelper.EnvironmentType.Equals("Dev", StringComparison.OrdinalIgnoreCase) ? $"(DEV){version}[{GetEnvironmentLabel()}]" : $"{version}[{GetEnvironmentLabel()}]";
             
        string versionedToken = string.Join("#VF-TRK#", [oldToken, CommonConsts.MachineName, envVersion]);

        LoggerService.logger.Info($"DesktopAppVersion added to DesktopAuthToken successfully.");
        return versionedToken;
    }

    private static string GetAppVersion()
    {
        return AppVersionHelperBootstrapper.DesktopLiteVersion;
    }

    // ── Abstract / Virtual hooks ──────────────────────────────────────────────

    /// <summary>Return false if another instance is already running — startup then stops early.</summary>
    protected abstract bool TryAcquireSingleInstanceLock();

    // Environment label appended to the app version inside the desktop auth token
    protected abstract string GetEnvironmentLabel();

    /// <summary>Register DI services. Called once during host construction.</summary>
    protected abstract void ConfigureServices(IServiceCollection services);

    /// <summary>Called at the end of startup, also when earlier startup steps failed.</summary>
    protected virtual Task StartCoreServicesAsync() => Task.CompletedTask;
}
