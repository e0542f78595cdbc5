/*
 * Hosting variants of the tracker, numbered 0, 5 and 10.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum TrackerEnvironment
    {
        ElbetoTeams = 0,
        ElbetoTeamsLite = 5,
        Avalonia = 10
    }
}
