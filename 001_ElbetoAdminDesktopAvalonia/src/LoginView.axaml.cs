/*
 * Code-behind for the sign-in window, which runs the two login modes and the tenancy follow-up
 * step. The username and token radio buttons flip _isTokenMode, and both ValidateForm and
 * Login_Click read that flag. Login_Click validates the form, builds the request for the current
 * mode and awaits the view model. On success it replaces the application's main window; if the
 * server asks for a tenancy, it reveals the tenancy field for a second attempt; otherwise it
 * queues an error dialog. ShowTenancyUI and Back_Click are mirror images: each sets the visibility
 * that the other undoes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;
using System;
using System.Diagnostics;
using System.Linq;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Enums;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Models.Authentication;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia
{
    public partial class LoginView : Window
    {
        private readonly LoginViewModel _vm;
        private readonly IServiceProvider _provider;
        private readonly ILoggerService _logger;
        /// <summary>
        /// False means username/password mode. It starts false to match the username radio button,
        /// which is checked in the markup, and changes only in ToggleLoginMode_Click.
        /// </summary>
        private bool _isTokenMode;

        /// <summary>
        /// Leaves _vm, _provider and _logger null, so the handlers below work only on instances
        /// built through the injecting constructor.
        /// </summary>
        public LoginView()
        {
            InitializeComponent();
        }
        public LoginView(LoginViewModel vm, IServiceProvider provider) : this()
        {
            _vm = vm;
            _provider = provider;
            // GetRequiredService throws if ILoggerService is not registered, so the window cannot
            // be built without a logger.
            _logger = _provider.GetRequiredService<ILoggerService>();
            _logger.Logger.Info("LoginView initialized");
        }

        private async void Login_Click(object? sender, RoutedEventArgs e)
        {
            _logger.Logger.Info("Login button clicked");

            if (!ValidateForm())
            {
                _logger.Logger.Warn("Login form validation failed");
                return;
            }

            string? errorMessage = null;

            // The flag alone decides the request type, even when the other mode's text boxes still
            // hold text.
            if (_isTokenMode)
            {
                _logger.Logger.Info("Login using desktop authentication token");

                var tokenRequest = new DesktopAuthTokenRequestModel
                {
                    Token = txtDesktopAuthenticationToken.Text,
                };

                var resultToken = await _vm.LoginWithDesktopAuthTokenAsync(tokenRequest);

                // A null result and an explicit Success of false are both treated as one failed
                // authentication.
                if (resultToken == null || resultToken.Success == false)
                {
                    _logger.Logger.Warn("Desktop token login failed");
                    errorMessage = DesktopTrackerMessage.AuthenticationFailed;
                }
                else
                {
                    _logger.Logger.Info("Desktop token login succeeded");
                    OpenMainWindow();
                    return;
                }
            }
            else
            {
                _logger.Logger.Info("Login using username/password");

                var login = new LoginModel
                {
                    UserName = txtUsername.Text,
                    Password = txtPassword.Text,
                    TenancyName = txtTenancyName.IsVisible ? txtTenancyName.Text : null
                };

                var result = await _vm.LoginAsync(login);

                if (result == null)
                {
                    _logger.Logger.Warn("Login returned null result");
                    errorMessage = DesktopTrackerMessage.AuthenticationFailed;
                }
                else
                {
                    // This is checked before ShouldResetPassword and Success. A response that asks
                    // for a tenancy therefore never shows an error. The user's next click resends
                    // the same username, whose box is hidden but keeps its text, together with the
                    // tenancy name.
                    if (result.Result?.RequiresTenancySelection == true)
                    {
                        _logger.Logger.Info("Tenant selection UI displayed");
                        ShowTenancyUI();
                        return;
                    }

                    // A required password reset wins over Success. A response flagged this way is
                    // reported as an error even if it also says it succeeded.
                    if (result.Result?.ShouldResetPassword == true)
                    {
                        _logger.Logger.Warn("User must reset password");
                        errorMessage = DesktopTrackerMessage.LoginResetPasswordExceptionMessage;
                    }
                    else if (result.Success == false)
                    {
                        _logger.Logger.Warn("Username/password login failed");
                        errorMessage = DesktopTrackerMessage.AuthenticationFailed;
                    }
                    else
                    {
                        _logger.Logger.Info("Login succeeded");
                        OpenMainWindow();
                        return;
                    }
                }
            }

            // Every path that does not return sets errorMessage. This check only stops a dialog
            // when the message constant itself is blank.
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                _logger.Logger.Info("Showing error: " + errorMessage);

                // The dialog is queued on the UI thread and not awaited, so Login_Click finishes
                // before the user closes it.
                Dispatcher.UIThread.InvokeAsync(() =>
                    DialogHelper.DisplayMessage(errorMessage, DesktopTrackerMessage.LoginFailed, MessageTypeEnum.Error)
                );
            }
        }

        private void ShowTenancyUI()
        {
            _logger.Logger.Info("Switching to tenancy UI");

            lblTenantName.IsVisible = true;
            txtTenancyName.IsVisible = true;
            lblTenancyNameError.IsVisible = true;

            // The username box and both mode buttons are hidden, so the user cannot switch to
            // token mode while a tenancy is pending. The password box stays visible so the user
            // can retype it.
            txtUsername.IsVisible = false;
            lblUsernameError.IsVisible = false;
            txtPassword.IsVisible = true;
            lblPasswordError.IsVisible = true;

            loginWithNameRb.IsVisible = false;
            loginWithTokenRb.IsVisible = false;

            btnBack.IsVisible = true;
        }

        private void OpenMainWindow()
        {
            _logger.Logger.Info("Opening MainWindow");

            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var newMain = _provider.GetRequiredService<MainWindow>();

                // The new window becomes the main window and is shown before the old one closes.
                // This way the application is never left with zero open windows during the swap.
                desktop.MainWindow = newMain;
                newMain.Show();
                newMain.Activate();

                // This login window is the one to close, whichever window is active.
                Close();
            }
        }

        private void Back_Click(object? sender, RoutedEventArgs e)
        {
            // This restores the username/password layout. It does not touch _isTokenMode or the
            // token controls, because the tenancy step is only reached from username mode.
            _logger.Logger.Info("Back clicked — returning to login UI");

            txtTenancyName.IsVisible = false;
            lblTenancyNameError.IsVisible = false;
            lblTenantName.IsVisible = false;
            txtUsername.IsVisible = true;
            lblUsernameError.IsVisible = true;
            txtPassword.IsVisible = true;
            lblPasswordError.IsVisible = true;
            loginWithNameRb.IsVisible = true;
            loginWithTokenRb.IsVisible = true;
            btnBack.IsVisible = false;
        }

        private bool ValidateForm()
        {
            _logger.Logger.Info("Validating login form");

            // All three checks run without an early return, so every missing field is marked at
            // once.
            bool valid = true;

            if (!_isTokenMode && string.IsNullOrWhiteSpace(txtUsername.Text))
            {
                _logger.Logger.Warn("Username missing");
                lblUsernameError.Text = DesktopTrackerMessage.UsernameErrorMessage;
                txtUsername.Classes.Add("invalid");
                valid = false;
            }
            else
            {
                // Each check clears its own message and "invalid" class when it passes or does not
                // apply. This removes stale marks left from the other mode after a switch.
                lblUsernameError.Text = "";
                txtUsername.Classes.Remove("invalid");
            }

            if (!_isTokenMode && string.IsNullOrWhiteSpace(txtPassword.Text))
            {
                _logger.Logger.Warn("Password missing");
                lblPasswordError.Text = DesktopTrackerMessage.PasswordErrorMessage;
                txtPassword.Classes.Add("invalid");
                valid = false;
            }
            else
            {
                lblPasswordError.Text = "";
                txtPassword.Classes.Remove("invalid");
            }

            if (_isTokenMode && string.IsNullOrWhiteSpace(txtDesktopAuthenticationToken.Text))
            {
                _logger.Logger.Warn("Token missing");
                lblDesktopAuthenticationTokenError.Text = DesktopTrackerMessage.TokenErrorMessage;
                txtDesktopAuthenticationToken.Classes.Add("invalid");
                valid = false;
            }
            else
            {
                lblDesktopAuthenticationTokenError.Text = "";
                txtDesktopAuthenticationToken.Classes.Remove("invalid");
            }

            return valid;
        }

        private void ToggleLoginMode_Click(object? sender, RoutedEventArgs e)
        {
            // The flag is flipped, not read from the sender. It stays in step because only the token
            // button reports its IsChecked changes, once for every switch of the LoginMode group.
            _isTokenMode = !_isTokenMode;
            _logger.Logger.Info($"Login mode toggled. TokenMode={_isTokenMode}");

            if (_isTokenMode)
            {
                txtUsername.IsVisible = false;
                lblUsernameError.IsVisible = false;
                txtPassword.IsVisible = false;
                lblPasswordError.IsVisible = false;

                txtDesktopAuthenticationToken.IsVisible = true;
                lblDesktopAuthenticationTokenError.IsVisible = true;
                // The forgot-password link is hidden in token mode because it applies only to
                // password logins.
                txtForgetPassword.IsVisible = false;
            }
            else
            {
                txtUsername.IsVisible = true;
                lblUsernameError.IsVisible = true;
                txtPassword.IsVisible = true;
                lblPasswordError.IsVisible = true;

                txtForgetPassword.IsVisible = true;
                txtDesktopAuthenticationToken.IsVisible = false;
                lblDesktopAuthenticationTokenError.IsVisible = false;
            }
        }
        private void ForgotPassword_Click(object? sender, PointerPressedEventArgs e)
        {
            try
            {
                string url = ApiUrlHelper.AvaloniaUrls.Authentication.ForgetPasswordURL;

                _logger.Logger.Info($"Opening Forgot Password URL: {url}");

                // UseShellExecute must be true for a URL to open in the default browser on .NET.
                // With false, Process.Start would try to run the URL as an executable and throw.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // A failure is only logged; the user sees no message.
                _logger.Logger.Error("Failed to open Forgot Password URL", ex);
            }
        }
        private void BtnCreateAccount_Click(object? sender, PointerPressedEventArgs e)
        {
            try
            {
                string url = ApiUrlHelper.AvaloniaUrls.Authentication.CreateAccountURL;

                // Opens the URL the same way as ForgotPassword_Click, but any exception is
                // discarded without being logged.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception) { }
        }
    }
}
