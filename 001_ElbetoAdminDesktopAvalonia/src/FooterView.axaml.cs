/*
 * Code-behind for the footer: the exit button shuts down a classic desktop app, and the icon
 * images open configured pages in the system browser. The link handlers are wired to
 * PointerPressed on the image inside each button, not to the button's Click. Each one resolves a
 * URL and passes it to the shell. ApplyZeroClickUI syncs the exit button with the shared
 * zero-click flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Avalonia.Input;
using Elbeto.Admin.Desktop.Avalonia.Helpers.Settings;
using Elbeto.Admin.Desktop.Avalonia.Helpers;

namespace Elbeto.Admin.Desktop.Avalonia;

public partial class FooterView : UserControl
{
  public FooterView()
  {
    InitializeComponent();
  }

  private void ExitApplicationBtn_Click(object sender, RoutedEventArgs e)
  {
    // Under any other lifetime the pattern fails and the click does nothing.
    if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime
      desktop)
    {
      desktop.Shutdown();
    }
  }

  private void BtnGoToWeb_Click(object sender, PointerPressedEventArgs e)
  {
    try
    {
      string url = Miscellaneous.GetBaseUrl();
      // UseShellExecute makes the OS open the URL in the default handler; any failure here, such
      // as no handler, is swallowed.
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
      {
        FileName = url,
        UseShellExecute = true
      });
    }
    catch (Exception)
    {
    }
  }

  private void BtnSupport_Click(object sender, PointerPressedEventArgs e)
  {
    try
    {
      // A missing key yields null, so Process.Start throws and the catch makes the click do
      // nothing.
      string url = Program.Configuration["AppSettings:Support"];
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
      {
        FileName = url,
        UseShellExecute = true
      });
    }
    catch (Exception)
    {
    }
  }

  private void BtnPrivacyPolicy_Click(object sender, PointerPressedEventArgs e)
  {
    try
    {
      string url = Program.Configuration["AppSettings:PrivacyPolicy"];
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
      {
        FileName = url,
        UseShellExecute = true
      });
    }
    catch (Exception)
    {
    }
  }

  private void BtnTermsAndCondition_Click(object sender, PointerPressedEventArgs e)
  {
    try
    {
      string url = Program.Configuration["AppSettings:TermAndCondition"];
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
      {
        FileName = url,
        UseShellExecute = true
      });
    }
    catch (Exception)
    {
    }
  }

  /// <summary>
  /// Reads the flag once, so visibility changes only when this is called again; with no await it
  /// runs synchronously.
  /// </summary>
  public async void ApplyZeroClickUI()
  {
    if (SharedTimer.isZeroClickEnable)
    {
      ExitApplicationBtn.IsVisible = false;
    }
    else
    {
      ExitApplicationBtn.IsVisible = true;
    }
  }
}
