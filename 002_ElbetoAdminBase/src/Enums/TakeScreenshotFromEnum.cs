/*
 * Which screens a capture covers: the primary, the secondary or all of them.
 */
namespace Elbeto.Admin.Base.Enums
{
    public enum TakeScreenshotFromEnum
    {
        Primary = 0,
        Secondary = 1,
        All = 2
    }
}
