/*
 * Screenshot quality levels whose values run from 10 to 100 in steps of ten.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum ImageQualityEnum
    {
        ten = 10,
        twenty = 20,
        thirty = 30,
        fourty = 40,
        fifty = 50,
        sixty = 60,
        seventy = 70,
        eighty = 80,
        ninty = 90,
        hundred = 100
    }
}
