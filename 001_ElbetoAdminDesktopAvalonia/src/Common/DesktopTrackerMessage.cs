/*
 * Every text the agent shows: labels of the views and the messages of its boxes.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Common;

public static class DesktopTrackerMessage
{
    public const string ActivityPopupTimeInMinutes = "Activity Popup Time (in minutes)";
    public const string AttentivenessPromptCount = "Attentiveness Prompt Count";
    public const string AuthenticationFailed = "Authentication failed. Please check your credentials and try again.";
    public const string Back = "Back";
    public const string Close = "Close";
    public const string CompanyName = "Company Name";
    public const string Copyright = "Copyright";
    public const string CreateAnAccount = "Create an account";
    public const string Description = "Description";
    public const string DisappearQuestionPopupTimeInSeconds = "Question Popup Time (in seconds)";
    public const string ElbetoTeams = "Elbeto Teams";
    public const string Email = "Email";
    public const string EnableZeroClickMode = "Enable Zero Click Mode";
    public const string EnterActivityBeforeStart = "Please enter an activity before starting the tracker.";
    public const string EnterDesktopAuthToken = "Enter desktop auth token";
    public const string EnterPassword = "Enter password";
    public const string EnterUsername = "Enter username or email";
    public const string FailedToMarkAlertsAsRead = "Failed to mark the news alerts as read.";
    public const string FeatureWalkthroughs = "Feature walkthroughs";
    public const string FillTenancyNameMsg = "This user belongs to several companies. Please enter the tenancy name.";
    public const string ForgotPassword = "Forgot password?";
    public const string HowWeCanHelp = "How can we help?";
    public const string IdleTimeInMinutes = "Idle Time (in minutes)";
    public const string ImageQuality = "Image Quality";
    public const string InfoMail = "info@support-portal.example";
    public const string LastSync = "Last sync";
    public const string Login = "Login";
    public const string LoginFailed = "Login Failed";
    public const string LoginResetPasswordExceptionMessage = "Your password must be reset. Please reset it on the web portal and sign in again.";
    public const string ManageYourPreferencesForTracking = "Manage your preferences for tracking";
    public const string MarkAllAsRead = "Mark all as read";
    public const string Name = "Name";
    public const string NeedHelp = "Need help?";
    public const string NeedHelpDescription = "Our team is here to answer your questions.";
    public const string NewsAlert = "News Alert";
    public const string NewsAlertNotfound = "News alert not found.";
    public const string NoDataFound = "No Data Found";
    public const string NoPendingDataToSync = "There is no pending data to sync.";
    public const string NoValidAlertIdFound = "No valid news alert was selected.";
    public const string NotAMemberYet = "Not a member yet?";
    public const string PasswordErrorMessage = "Password is required.";
    public const string Phone = "Phone";
    public const string ProductName = "Product Name";
    public const string ReachUsAt = "Reach us at";
    public const string RunOnStartup = "Run On Startup";
    public const string Settings = "Settings";
    public const string SettingsNotFound = "Tracker settings not found.";
    public const string ShowScreenshotPopup = "Show Screenshot Popup";
    public const string Support = "Support";
    public const string SupportDescription = "Get help with the tracker, your account and your settings.";
    public const string SyncNewsAlert = "Sync news alerts";
    public const string SystemConfigurationDescription = "Hardware and software details of this machine";
    public const string TakeScreenshotFrom = "Take Screenshot From";
    public const string Timezone = "Timezone";
    public const string TokenErrorMessage = "Desktop auth token is required.";
    public const string TotalShiftHours = "Total Shift Hours";
    public const string TotalTime = "Total Time";
    public const string TrackingIntervalInMinutes = "Tracking Interval (in minutes)";
    public const string TroubleshootingAssistance = "Troubleshooting assistance";
    public const string UN_HANDLE_EXCEPTION = "An unexpected error occurred.";
    public const string UserNotFound = "User not found.";
    public const string UserProfile = "User Profile";
    public const string UserProfileHeaderInfo = "Your account details and news alerts";
    public const string UsernameErrorMessage = "Username is required.";
    public const string Version = "Version";
    public const string View = "View";
    public const string WarningTitle = "Warning";
}
