/*
 * Header control exposing styled properties for the user's name, logo bitmap and tracked-time
 * text, which its markup binds to. The host calls SetViewModel, which decodes the view model's
 * base64 logo into LogoImage, or the embedded image when that string is blank. FullName and
 * TotalTrackedTimeText are only set from outside.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.IO;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia
{

    public partial class HeaderView : UserControl
    {
        public static readonly StyledProperty<string> FullNameProperty =
        AvaloniaProperty.Register<HeaderView, string>(nameof(FullName));

        public string FullName
        {
            get => GetValue(FullNameProperty);
            set => SetValue(FullNameProperty, value);
        }


        public static readonly StyledProperty<Bitmap?> LogoImageProperty =
        AvaloniaProperty.Register<HeaderView, Bitmap?>(nameof(LogoImage));

        public Bitmap? LogoImage
        {
            get => GetValue(LogoImageProperty);
            set => SetValue(LogoImageProperty, value);
        }

        public static readonly StyledProperty<string> TotalTrackedTimeTextProperty =
        AvaloniaProperty.Register<HeaderView, string>(nameof(TotalTrackedTimeText));

        public string TotalTrackedTimeText
        {
            get => GetValue(TotalTrackedTimeTextProperty);
            set => SetValue(TotalTrackedTimeTextProperty, value);
        }

        public UserProfileViewModel _userProfileViewModel { get; set; }

        public HeaderView()
        {
            InitializeComponent();

            // Makes the control its own binding source, so the FullName binding in the markup,
            // which has no RelativeSource, reads this control's property.
            DataContext = this;
        }

        public void SetViewModel(UserProfileViewModel viewModel)
        {
            _userProfileViewModel = viewModel;
            SetLogoImageProperty();
        }

        private void SetLogoImageProperty()
        {
            string appLogo = _userProfileViewModel.GetAppLogo();

            // A null, empty or whitespace logo falls back to the embedded image, re-encoded as
            // base64 so both cases share the decode below.
            if (string.IsNullOrWhiteSpace(appLogo))
            {
                using var logoStream = AssetLoader.Open(new Uri("avares://Elbeto.Admin.Desktop.Avalonia/Resources/Images/elbeto_logo.png"));
                using var memoryStream = new MemoryStream();

                logoStream.CopyTo(memoryStream);
                appLogo = Convert.ToBase64String(memoryStream.ToArray());
            }
            // A logo string that is not valid base64 makes FromBase64String throw.
            using var ms = new MemoryStream(Convert.FromBase64String(appLogo));
            LogoImage = new Bitmap(ms);
        }
    }
}
