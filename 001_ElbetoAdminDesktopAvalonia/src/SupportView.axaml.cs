/*
 * Code-behind for the support view. The constructor loads the markup and fills in the website
 * text. The pointer-press handlers named in the markup pass a mailto or web address to OpenUrl.
 */
using Avalonia.Controls;
using Avalonia.Input;
using System.Diagnostics;

namespace Elbeto.Admin.Desktop.Avalonia
{
    public partial class SupportView : UserControl
    {
        public SupportView()
        {
            InitializeComponent();
            // InitializeComponent must run first because it assigns SupportWebsiteText. This text
            // must stay in step with the address OpenWebsite opens.
            SupportWebsiteText.Text = "https://www.support-portal.example/contact-us/";
        }

        private void OpenMail(object sender, PointerPressedEventArgs e)
        {
            OpenUrl("mailto:info@support-portal.example");
        }

        private void OpenWebsite(object sender, PointerPressedEventArgs e)
        {
            OpenUrl("https://www.support-portal.example/contact-us/");
        }

        private void OpenUrl(string url)
        {
            // UseShellExecute lets the operating system choose the default handler for the address
            // scheme. Without it, the address would be started as an executable file. With no
            // handler the click does nothing, as the footer's links do.
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
