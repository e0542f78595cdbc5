/*
 * Interval of the activity confirmation popup in minutes; zero turns the popup off.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum ActivityPopupTimeEnum
    {
        zero = 0,
        fifteen = 15,
        thirty = 30,
        fortyfive = 45,
        sixty = 60
    }
}
