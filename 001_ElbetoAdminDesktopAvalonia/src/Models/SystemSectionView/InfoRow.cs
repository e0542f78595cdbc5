/*
 * One label and value pair shown as a row.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Models.SystemSectionView;

public class InfoRow
{
    public string Label { get; set; }

    public string Value { get; set; }
}
