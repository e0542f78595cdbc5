using NetSparkleUpdater;
using AssemblyHelper = Elbeto.Admin.Base.Helper.AssemblyHelper;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using NetSparkleUpdater.UI.Avalonia;
using System;

namespace Elbeto.Admin.Desktop.Avalonia.Services.UpdateService
{
    public class AutoUpdaterService
    {
        private SparkleUpdater? _updater;
        private bool _handled;

        public void Start()
        {
            var appCastUrl = ApiUrlHelper.GetUpdaterUrl();
            NetSparkleUpdater.Interfaces.ISignatureVerifier? verifier = null;

            _updater = new SparkleUpdater(appCastUrl, verifier)
            {
                UIFactory = new UIFactory()
            };

            _updater.UpdateDetected += OnUpdateDetected;

            _updater.StartLoop(true, true);
        }

        private void OnUpdateDetected(object? sender, EventArgs e)
        {
            if (_handled) return;

            _handled = true;
            // Stop this local updater instance as its only job is to detect once at startup
            // SharedTimer will handle the status update for the UI
            _updater!.StopLoop();
            _updater = null;

            // Instead of triggering a modal update window, just update the app's status property
            SharedTimer.MarkUpdateAvailable();
        }
    }
}
