/*
 * Kind of application a tracker log was taken in.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum AppTypeEnum
    {
        UNKNOWN = 0
    }
}
