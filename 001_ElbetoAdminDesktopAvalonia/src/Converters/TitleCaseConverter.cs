/*
 * Shows a name in title case, e.g. "jane DOE" as "Jane Doe".
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace Elbeto.Admin.Desktop.Avalonia.Converters;

public class TitleCaseConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string text ? culture.TextInfo.ToTitleCase(text.ToLower(culture)) : value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
