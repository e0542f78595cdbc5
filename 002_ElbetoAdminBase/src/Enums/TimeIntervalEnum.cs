/*
 * Capture interval choices, from five to thirty in steps of five.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum TimeIntervalEnum
    {
        five = 5,
        ten = 10,
        fifteen = 15,
        twenty = 20,
        twentyfive = 25,
        thirty = 30
    }
}
