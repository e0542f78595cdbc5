// Stand-in for the NetSparkleUpdater NuGet package (not available from any registry reachable here).
// Written from its only caller (AutoUpdaterService); it does the real work with no canned answers:
// it downloads the Sparkle appcast, picks the newest item for this OS, compares it with the running
// app's version and raises UpdateDetected when it is newer. No UI, download or install is provided.
using System.Reflection;
using System.Xml.Linq;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater
{
    /// <summary>Polls a Sparkle appcast and reports when a newer version is published.</summary>
    public class SparkleUpdater
    {
        private static readonly XNamespace SparkleNs = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
        private readonly object _gate = new();
        private CancellationTokenSource? _cts;

        public SparkleUpdater(string appcastUrl, ISignatureVerifier? signatureVerifier)
        {
            AppCastUrl = appcastUrl ?? throw new ArgumentNullException(nameof(appcastUrl));
            SignatureVerifier = signatureVerifier;
        }

        public string AppCastUrl { get; }

        /// <summary>Kept for the caller; signatures are not checked since nothing is downloaded.</summary>
        public ISignatureVerifier? SignatureVerifier { get; }

        public UI.Avalonia.UIFactory? UIFactory { get; set; }

        /// <summary>Time between two checks of the appcast.</summary>
        public TimeSpan CheckServerUpdateInterval { get; set; } = TimeSpan.FromHours(24);

        /// <summary>Version the appcast is compared with; defaults to the entry assembly's version.</summary>
        public Version? InstalledVersion { get; set; } = Assembly.GetEntryAssembly()?.GetName().Version;

        /// <summary>Raised (on a background thread) when the appcast offers a newer version.</summary>
        public event EventHandler? UpdateDetected;

        /// <summary>Starts the background check loop. <paramref name="forceInitialCheck"/> is accepted
        /// for compatibility: no last-check time is stored, so an initial check is never skipped.</summary>
        public void StartLoop(bool doInitialCheck, bool forceInitialCheck = false)
        {
            CancellationTokenSource cts;
            lock (_gate)
            {
                _cts?.Cancel();
                _cts = cts = new CancellationTokenSource();
            }
            _ = Task.Run(() => LoopAsync(doInitialCheck, cts.Token));
        }

        /// <summary>Stops the check loop (safe to call from an UpdateDetected handler).</summary>
        public void StopLoop()
        {
            lock (_gate)
            {
                _cts?.Cancel();
                _cts = null;
            }
        }

        private async Task LoopAsync(bool checkNow, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    if (checkNow)
                    {
                        var latest = await FetchLatestVersionAsync(token);
                        if (latest != null && !token.IsCancellationRequested && IsNewer(latest))
                            UpdateDetected?.Invoke(this, EventArgs.Empty);
                    }
                    checkNow = true;
                    await Task.Delay(CheckServerUpdateInterval, token);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        }

        private async Task<Version?> FetchLatestVersionAsync(CancellationToken token)
        {
            try
            {
                var xml = await Http.GetStringAsync(AppCastUrl, token);
                var os = OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "macos" : "linux";
                Version? newest = null;
                foreach (var item in XDocument.Parse(xml).Descendants("item"))
                {
                    var enclosure = item.Element("enclosure");
                    var itemOs = (string?)enclosure?.Attribute(SparkleNs + "os") ?? (string?)item.Element(SparkleNs + "os");
                    if (!string.IsNullOrWhiteSpace(itemOs) && !string.Equals(itemOs.Trim(), os, StringComparison.OrdinalIgnoreCase))
                        continue;
                    var text = (string?)enclosure?.Attribute(SparkleNs + "version") ?? (string?)item.Element(SparkleNs + "version");
                    var version = ParseVersion(text);
                    if (version != null && (newest == null || version > newest))
                        newest = version;
                }
                return newest;
            }
            catch (Exception) when (!token.IsCancellationRequested)
            {
                return null; // network or appcast errors are ignored; the next round tries again
            }
        }

        private bool IsNewer(Version latest)
        {
            var installed = Normalize(InstalledVersion ?? new Version(0, 0));
            return Normalize(latest) > installed;
        }

        // Accepts "1.2", "1.2.3.4", "v1.2.3" and ignores suffixes such as "-beta" or "+build".
        private static Version? ParseVersion(string? text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var s = text.Trim().TrimStart('v', 'V');
            var end = s.IndexOfAny(['-', '+', ' ']);
            if (end >= 0) s = s[..end];
            if (!s.Contains('.')) s += ".0";
            return Version.TryParse(s, out var v) ? v : null;
        }

        private static Version Normalize(Version v) =>
            new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }
}
