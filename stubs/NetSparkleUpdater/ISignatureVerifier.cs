// Stand-in for the NetSparkleUpdater NuGet package: only the members its caller uses.
namespace NetSparkleUpdater.Interfaces
{
    /// <summary>Marker for a signature verifier; the caller only ever passes null.</summary>
    public interface ISignatureVerifier
    {
    }
}
