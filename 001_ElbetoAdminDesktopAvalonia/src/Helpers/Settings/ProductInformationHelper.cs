/*
 * The product facts of the app's assembly attributes, as the footer and the settings view show them.
 */
using System.Reflection;

namespace Elbeto.Admin.Desktop.Avalonia.Helpers.Settings;

public static class ProductInformationHelper
{
    private static readonly Assembly Assembly = typeof(ProductInformationHelper).Assembly;

    public static string AssemblyVersion => Assembly.GetName().Version?.ToString(3) ?? "";
    public static string AssemblyProduct => Assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "";
    public static string AssemblyCopyright => Assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? "";
    public static string AssemblyCompany => Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";
    public static string AssemblyDescription => Assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? "";
}
