/*
 * Idle time before the tracker counts the user as idle, in minutes.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum IdleTimeEnum
    {
        one = 1,
        two = 2,
        five = 5,
        ten = 10,
        fifteen = 15,
        twenty = 20,
        thirty = 30
    }
}
