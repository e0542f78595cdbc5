/*
 * Page data for the profile view: replacing UserProfileData raises PropertyChanged so bindings
 * refresh, while NewsAlertList reports added or removed alerts through its own collection events.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Desktop.Avalonia.Models.UserProfile;

public class UserProfilePageDataModel : INotifyPropertyChanged
{
    private UserProfileDetailsDto _userProfileData;

    public UserProfileDetailsDto UserProfileData
    {
        get => this._userProfileData;
        set
        {
            this._userProfileData = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.UserProfileData)));
        }
    }

    public ObservableCollection<NewsAlertDto> NewsAlertList { get; set; } = new ObservableCollection<NewsAlertDto>();
    public event PropertyChangedEventHandler PropertyChanged;
}
