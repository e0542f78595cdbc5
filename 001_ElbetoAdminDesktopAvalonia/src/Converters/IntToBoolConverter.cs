/*
 * True for a count above zero, so a badge shows only when there is something to count.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace Elbeto.Admin.Desktop.Avalonia.Converters;

public class IntToBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is int count && count > 0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
