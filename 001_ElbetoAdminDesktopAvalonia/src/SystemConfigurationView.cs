/*
 * Reads this computer's details through the view model and turns them into cards. Each card is a
 * titled group of label and value rows, and the control binds the screen to itself. Loading clears
 * `Sections` and rebuilds it in a fixed order. Each `Add…` method builds one or more cards and
 * keeps only those with at least one row. The sync button first sends the details to the server,
 * stores the time string it gets back, then reloads the cards.
 */
using System.ComponentModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Models.SystemSectionView;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia;

public partial class SystemConfigurationView : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Assigned only by the constructor that takes the view model; both the initial load and the
    /// sync click call through it.
    /// </summary>
    private readonly SystemConfigurationViewModel _systemConfigurationViewModel;

    /// <summary>
    /// Items source of the outer ItemsControl. Because it is observable, each Clear and Add updates
    /// the cards on screen, and the order of adds is the order of the cards.
    /// </summary>
    public ObservableCollection<SystemSectionViewModel> Sections { get; } = new();

    /// <summary>
    /// Holds the raw value; the property below is what the screen binds to.
    /// </summary>
    public string _lastSyncTime = "N/A";
    public string LastSyncTime
    {
        // A null or blank value displays as "N/A", so a blank string returned by the server still
        // shows "N/A".
        get => string.IsNullOrWhiteSpace(_lastSyncTime) ? "N/A" : _lastSyncTime;
        set
        {
            // Compares against the raw field, so PropertyChanged fires only when the stored text
            // actually changes.
            if (_lastSyncTime != value)
            {
                _lastSyncTime = value;
                OnPropertyChanged();
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the caller's name, so the LastSyncTime setter raises a change for
    /// "LastSyncTime".
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public SystemConfigurationView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to this() so InitializeComponent runs before loading. GetSystemConfiguration is async
    /// void, so the constructor returns before the data arrives.
    /// </summary>
    public SystemConfigurationView(SystemConfigurationViewModel systemConfigurationViewModel) : this()
    {
        _systemConfigurationViewModel = systemConfigurationViewModel;
        GetSystemConfiguration();
    }

    private async void Sync_SystemConfiguration_Click(object? sender, RoutedEventArgs e)
    {
        // Awaits the send before reloading, so the cards rebuilt below reflect the details after
        // the sync.
        LastSyncTime = await _systemConfigurationViewModel.SendUserSystemConfigurationToServer();
        GetSystemConfiguration();
    }

    private async void GetSystemConfiguration()
    {
        var systemInfoDto = await _systemConfigurationViewModel.GetUserSystemInfo();
        Sections.Clear();

        Load(systemInfoDto);
        // Set after the load, so the Sections and LastSyncTime bindings resolve against this
        // control itself.
        DataContext = this;
    }

    /// <summary>
    /// Clears first, so calling Load again replaces the cards rather than adding to them; the call
    /// order below is the card order on screen.
    /// </summary>
    public void Load(UserSystemInfoDesktopDTO dto)
    {
        Sections.Clear();
        AddOsInfo(dto);
        AddProcessorInfo(dto);
        AddMotherboardInfo(dto);
        AddCpuDetails(dto);
        AddGpuInfo(dto);
        AddRamInfo(dto);
        AddDiskInfo(dto);
        AddNetworkInfo(dto);
        AddAntivirusInfo(dto);
        AddBrowserInfo(dto);
    }

    private void AddOsInfo(UserSystemInfoDesktopDTO dto)
    {
        var section = new SystemSectionViewModel { Title = "Operating System Info" };
        AddIfNotEmpty(section, "OS Name", dto.OSName);
        AddIfNotEmpty(section, "OS Version", dto.OSVersion);
        AddIfNotEmpty(section, "OS Description", dto.OSDescription);
        AddIfNotEmpty(section, "Architecture", dto.OSArchitecture);
        AddIfNotEmpty(section, "Machine Name", dto.MachineName);
        AddIfNotEmpty(section, "Username", dto.Username);

        // The OS card appears only if at least one of its fields is non-blank.
        if (section.Rows.Any())
            Sections.Add(section);
    }

    private void AddProcessorInfo(UserSystemInfoDesktopDTO dto)
    {
        // A null or empty list adds no card for this group.
        if (dto.ProcessorInfo is null || !dto.ProcessorInfo.Any()) return;

        int i = 1;
        foreach (var processor in dto.ProcessorInfo)
        {
            // Titles are numbered only when there is more than one item: two processors give
            // "Processor Info 1" and "Processor Info 2", while one gives "Processor Info".
            var section = new SystemSectionViewModel
            {
                Title = dto.ProcessorInfo.Count > 1 ? $"Processor Info {i}" : "Processor Info"
            };
            AddIfNotEmpty(section, "Processor", processor);
            AddSectionIfHasRows(section);
            // Advances even when a card was dropped for having no rows, so numbers follow list
            // position.
            i++;
        }
    }

    private void AddMotherboardInfo(UserSystemInfoDesktopDTO dto)
    {
        if (dto.Motherboard is null || !dto.Motherboard.Any()) return;

        int i = 1;
        foreach (var mb in dto.Motherboard)
        {
            var section = new SystemSectionViewModel
            {
                Title = dto.Motherboard.Count > 1 ? $"Motherboard Info {i}" : "Motherboard Info"
            };
            AddIfNotEmpty(section, "Motherboard Name", mb.MotherboardName);
            AddIfNotEmpty(section, "Baseboard Product", mb.BaseboardProduct);
            AddSectionIfHasRows(section);
            i++;
        }
    }

    private void AddCpuDetails(UserSystemInfoDesktopDTO dto)
    {
        if (dto.CPUDetails is null || !dto.CPUDetails.Any()) return;

        int i = 1;
        foreach (var cpu in dto.CPUDetails)
        {
            var section = new SystemSectionViewModel
            {
                Title = dto.CPUDetails.Count > 1 ? $"CPU Detail {i}" : "CPU Detail"
            };
            AddIfNotEmpty(section, "CPU Name", cpu.CPUName);
            AddIfNotEmpty(section, "Cores", cpu.CPUCores);
            AddIfNotEmpty(section, "Logical Processors", cpu.CPULogicalProcessor);
            AddIfNotEmpty(section, "Clock Speed", cpu.CPUClockSpeed);
            AddSectionIfHasRows(section);
            i++;
        }
    }

    private void AddGpuInfo(UserSystemInfoDesktopDTO dto)
    {
        if (dto.GPUInfo is null || !dto.GPUInfo.Any()) return;

        int i = 1;
        foreach (var gpu in dto.GPUInfo)
        {
            var section = new SystemSectionViewModel
            {
                Title = dto.GPUInfo.Count > 1 ? $"GPU Info {i}" : "GPU Info"
            };
            AddIfNotEmpty(section, "GPU", gpu.Name);
            AddIfNotEmpty(section, "Memory", gpu.Memory);
            AddSectionIfHasRows(section);
            i++;
        }
    }

    private void AddRamInfo(UserSystemInfoDesktopDTO dto)
    {
        // The whole RAM group, including the total, is skipped when there are no per-slot entries.
        if (dto.RAMDetail?.RAMInfo is null || !dto.RAMDetail.RAMInfo.Any()) return;

        var totalRamSection = new SystemSectionViewModel { Title = "RAM Info" };
        // Added directly rather than through AddIfNotEmpty, so the total row always appears, even
        // as "0".
        totalRamSection.Rows.Add(new InfoRow
        {
            Label = "Total RAM (GB)",
            Value = dto.RAMDetail.RAMTotalSize.ToString()
        });
        Sections.Add(totalRamSection);

        int i = 1;
        foreach (var ram in dto.RAMDetail.RAMInfo)
        {
            // Slot titles are always numbered, even when there is only one slot.
            var section = new SystemSectionViewModel { Title = $"RAM Slot {i}" };
            AddIfNotEmpty(section, "Slot", ram.RAMSlotName);
            AddIfNotEmpty(section, "Device Locator", ram.DeviceLocator);
            // Size is always added, so every slot card has at least one row and is always shown.
            section.Rows.Add(new InfoRow { Label = "Size (GB)", Value = ram.Size.ToString() });

            // A speed entry must match both the device locator and the bank against the slot name.
            // The first match is used, and with no match the card has no Speed row.
            var speed = dto.RAMSpeeds?.FirstOrDefault(s =>
                s.DeviceLocator == ram.DeviceLocator && s.Bank == ram.RAMSlotName);
            if (speed is not null)
            {
               AddIfNotEmpty(section, "Speed", speed.Speed);
            }

            AddSectionIfHasRows(section);
            i++;
        }
    }

    private void AddDiskInfo(UserSystemInfoDesktopDTO dto)
    {
        if (dto.DiskInfo is null || !dto.DiskInfo.Any()) return;

        int i = 1;
        foreach (var disk in dto.DiskInfo)
        {
            var section = new SystemSectionViewModel
            {
                Title = dto.DiskInfo.Count > 1 ? $"Disk Info {i}" : "Disk Info"
            };
            AddIfNotEmpty(section, "Name", disk.Name);
            AddIfNotEmpty(section, "Type", disk.Type);
            AddIfNotEmpty(section, "Total Size (GB)", disk.TotalSizeGB);
            AddIfNotEmpty(section, "Free Space (GB)", disk.FreeSpaceGB);
            AddSectionIfHasRows(section);
            i++;
        }
    }

    private void AddNetworkInfo(UserSystemInfoDesktopDTO dto)
    {
        if (dto.NetworkInterfaces is null || !dto.NetworkInterfaces.Any()) return;

        int i = 1;
        foreach (var net in dto.NetworkInterfaces)
        {
            var section = new SystemSectionViewModel
            {
                Title = dto.NetworkInterfaces.Count > 1 ? $"Network Interface {i}" : "Network Interface"
            };
            AddIfNotEmpty(section, "Interface Name", net.InterfaceName);
            AddIfNotEmpty(section, "IP Address", net.IPAddress);
            AddIfNotEmpty(section, "MAC Address", net.MACAddress);
            AddSectionIfHasRows(section);
            i++;
        }
    }

    private void AddAntivirusInfo(UserSystemInfoDesktopDTO dto)
    {
        // Has no early return: the card shows when there is an active antivirus or at least one
        // non-blank installed entry, each listed under the same label.
        var section = new SystemSectionViewModel { Title = "Antivirus Info" };
        AddIfNotEmpty(section, "Active Antivirus", dto.ActiveAntivirus);
        if (dto.InstalledAntivirus is not null)
        {
            foreach (var av in dto.InstalledAntivirus)
                AddIfNotEmpty(section, "Installed Antivirus", av);
        }
        AddSectionIfHasRows(section);
    }

    private void AddBrowserInfo(UserSystemInfoDesktopDTO dto)
    {
        if (dto.InstalledBrowser is null || !dto.InstalledBrowser.Any()) return;

        var section = new SystemSectionViewModel { Title = "Browser Info" };

        foreach (var browserName in dto.InstalledBrowser)
        {
            // Rows are added without a blank check. A browser is labelled "Default Browser" only
            // on an exact, case-sensitive string match with DefaultBrowser.
            section.Rows.Add(new InfoRow
            {
                Label = browserName == dto.DefaultBrowser ? "Default Browser" : "Installed Browser",
                Value = browserName
            });
        }

        AddSectionIfHasRows(section);
    }
    /// <summary>
    /// Drops null, empty and whitespace-only values, which is what lets the sections above skip
    /// their card when every field is blank.
    /// </summary>
    private void AddIfNotEmpty(SystemSectionViewModel section, string label, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
            section.Rows.Add(new InfoRow { Label = label, Value = value });
    }

    /// <summary>
    /// Shared by every group, so a card whose fields were all blank never reaches the screen.
    /// </summary>
    private void AddSectionIfHasRows(SystemSectionViewModel section)
    {
        if (section.Rows.Any())
            Sections.Add(section);
    }
}
