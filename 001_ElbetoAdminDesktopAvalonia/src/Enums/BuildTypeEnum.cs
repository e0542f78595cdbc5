/*
 * Build kinds with explicit values in steps of five, from Local up to Excis.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Enums
{
    public enum BuildTypeEnum
    {
        Local = 5,
        Dev = 10,
        Qa = 15,
        Prod = 20,
        Excis = 25
    }
}
