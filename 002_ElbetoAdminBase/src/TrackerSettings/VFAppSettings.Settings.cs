/*
 * Constant key strings for tenant tracker settings, grouped in nested static classes whose path
 * mirrors each key's dotted prefix. Callers look up a setting by its key. Because these are const,
 * their text is copied into calling code at compile time, so changing a key requires rebuilding
 * those callers.
 */
namespace Elbeto.Admin.Base.TrackerSettings
{
    public static class VFAppSettings
    {
        public static class TenantManagement
        {
            public static class TrackerSettings
            {
                /// <summary>
                /// Every key repeats the nesting path as its prefix and ends with the field's own
                /// name.
                /// </summary>
                public const string IntervalTime = "App.TenantManagement.TrackerSettings.IntervalTime";
                public const string ImageQuality = "App.TenantManagement.TrackerSettings.ImageQuality";
                public const string TakeScreenshotFrom = "App.TenantManagement.TrackerSettings.TakeScreenshotFrom";
                public const string IdleTime = "App.TenantManagement.TrackerSettings.IdleTime";
                public const string ShowScreenshotPopup = "App.TenantManagement.TrackerSettings.ShowScreenshotPopup";
                public const string ActivityPopupTime = "App.TenantManagement.TrackerSettings.ActivityPopupTime";
                public const string RunOnStartup = "App.TenantManagement.TrackerSettings.RunOnStartup";

                /// <summary>
                /// Keys are plain strings, so a typo in a caller's own literal would go unnoticed;
                /// referring to these constants avoids that.
                /// </summary>
                public const string IsPrivateIdle = "App.TenantManagement.TrackerSettings.IsPrivateIdle";
                public const string IsMeetingIdle = "App.TenantManagement.TrackerSettings.IsMeetingIdle";


                public const string ShowQuestionPopupCount = "App.TenantManagement.TrackerSettings.ShowQuestionPopupCount";
                public const string DisappearQuestionPopupTime = "App.TenantManagement.TrackerSettings.DisappearQuestionPopupTime";
                public const string QuestionType = "App.TenantManagement.TrackerSettings.QuestionType";
                public const string UserShiftHours = "App.TenantManagement.TrackerSettings.UserShiftHours";
                public const string IsUserAttentivenessEnabled = "App.TenantManagement.TrackerSettings.IsUserAttentivenessEnabled";
                public const string IsZeroClick = "App.TenantManagement.TrackerSettings.IsZeroClick";
                public const string LastSyncTime = "App.TenantManagement.TrackerSettings.LastSyncTime";
                public const string ConsiderIdleAsNonProductive = "App.TenantManagement.TrackerSettings.ConsiderIdleAsNonProductive";
            }
        }
    }
}
