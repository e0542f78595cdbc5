/*
 * The tenant's tracker settings as the server sends them and the settings table keeps them, with
 * the signed-in user's profile attached.
 */
using Elbeto.Admin.Base.Enums;

namespace Elbeto.Admin.Base.Dtos
{
    public class TrackerSettingsDto
    {
        public TimeIntervalEnum TimeInterval { get; set; }
        public ImageQualityEnum ImageQuality { get; set; }
        public TakeScreenshotFromEnum TakeScreenshotFrom { get; set; }
        public IdleTimeEnum IdleTime { get; set; }
        public bool ShowScreenshotPopup { get; set; }
        public ActivityPopupTimeEnum ActivityPopupTime { get; set; }
        public bool RunOnStartup { get; set; }
        public bool IsPrivateIdle { get; set; }
        public bool IsMeetingIdle { get; set; }
        public bool IsZeroClick { get; set; }
        public string LastSyncTime { get; set; }
        public UserAttentivenessSettingsDto UserAttentivenessSettings { get; set; }
        public Dictionary<string, bool> GrantedPermissions { get; set; }
        public UserProfileDetailsDto CurrentUserProfile { get; set; }
    }

    public class UserAttentivenessSettingsDto
    {
        public bool IsUserAttentivenessEnabled { get; set; }
        public DisappearQuestionPopupTimeEnum DisappearQuestionPopupTime { get; set; }
        public ShowQuestionPopupCountEnum ShowQuestionPopupCount { get; set; }
        public UserShiftHoursEnum UserShiftHours { get; set; }
        public QuestionTypeEnum QuestionType { get; set; }
    }

    public class UserProfileDetailsDto
    {
        public long UserId { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string Timezone { get; set; }
        public string TenancyName { get; set; }
        public string ShiftStartTime { get; set; }
        public string ShiftEndTime { get; set; }
        /// <summary>The company logo as base64 image bytes, or empty.</summary>
        public string AppLogo { get; set; }
        public string DesktopAuthToken { get; set; }
    }
}
