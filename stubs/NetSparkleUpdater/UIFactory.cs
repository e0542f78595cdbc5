// Stand-in for the NetSparkleUpdater NuGet package: the caller only constructs this and assigns it.
namespace NetSparkleUpdater.UI.Avalonia
{
    /// <summary>Placeholder UI factory; this stand-in shows no update windows.</summary>
    public class UIFactory
    {
    }
}
