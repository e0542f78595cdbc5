/*
 * Paths, names and keys the whole agent shares, plus the signed-in user's id and token once a
 * session is applied. Everything the agent writes lives under BaseDirectory in the user's local
 * application data folder.
 */
namespace Elbeto.Admin.Base;

public static class CommonConsts
{
    public static readonly string BaseDirectory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ElbetoTeams");

    public static readonly string AppDataFile = Path.Combine(BaseDirectory, "appdata.dat");
    public static readonly string TokenFile = Path.Combine(BaseDirectory, "token.json");
    public static readonly string InstalledAppsCacheFile = Path.Combine(BaseDirectory, "installedapps.json");
    public static readonly string LogsDirectory = Path.Combine(BaseDirectory, "Logs");

    public static readonly string MachineName = Environment.MachineName;

    /// <summary>Picks the Avalonia agent's API routes where a Lite twin exists.</summary>
    public static readonly bool IsAvalonia = true;

    /// <summary>AES key (32 bytes) and vector (16 bytes) of request bodies, app data and tracker files.</summary>
    public const string X_Log_Crypto_Enc_Key = "Vf7kQ2mZ9pL4tX8wR3nB6yH1sD5gJ0cE";
    public const string X_Log_Crypto_Vector = "aK4nW8qZ2rT6yU1m";

    public static string DesktopAuthToken { get; set; } = "";
    public static long UserId { get; set; }
}
