/*
 * Selectable shift lengths in hours: four, six, eight, ten or twelve.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum UserShiftHoursEnum
    {
        Four = 4,
        Six = 6,
        Eight = 8,
        Ten = 10,
        Tweleve = 12
    }
}
