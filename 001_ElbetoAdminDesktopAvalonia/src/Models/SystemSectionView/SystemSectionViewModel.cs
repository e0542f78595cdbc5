/*
 * A titled section of label and value rows; Rows is get-only, so callers add to the existing
 * collection.
 */
using System.Collections.ObjectModel;

namespace Elbeto.Admin.Desktop.Avalonia.Models.SystemSectionView;
public class SystemSectionViewModel
{
    public string Title { get; set; }

    public ObservableCollection<InfoRow> Rows { get; } = new ObservableCollection<InfoRow>();
}
