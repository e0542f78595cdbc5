/*
 * Turns an environment name into server and update-feed addresses and builds endpoint URLs on top
 * of them. A non-blank test override always wins; otherwise EnvironmentType is lower-cased and
 * matched, and unknown values fall back to local for the server and to dev for the update feed.
 * The top-level properties recompute their URL on every read. The static readonly fields in the
 * nested classes, however, capture GetRootUrl once, when their class is initialized.
 * EnvironmentType and BaseUrlTest must therefore be set before any of those fields is first
 * touched.
 */
namespace Elbeto.Admin.Base.Helper
{
    public static class ApiUrlHelper
    {
        /// <summary>
        /// When non-blank, this is returned as the root unchanged, so it should have no trailing
        /// slash, because every endpoint path starts with one.
        /// </summary>
        public static string BaseUrlTest = "";
        /// <summary>
        /// Must not be null, since both lookups call ToLower on it; an empty string selects the
        /// fallback entries.
        /// </summary>
        public static string EnvironmentType = "";
        /// <summary>
        /// When non-blank, this replaces the update-feed lookup in the same way that BaseUrlTest
        /// replaces the server root.
        /// </summary>
        public static string TeamsVersionUpdateInfoUrlTest = "";

        public static string GetRootUrl()
        {
            if (!string.IsNullOrWhiteSpace(BaseUrlTest))
            {
                return BaseUrlTest;
            }

            // Matching happens after lower-casing, so for example "Prod" and "PROD" both select
            // BaseUrl.Prod, while an unmatched value such as "staging" gives BaseUrl.Local.
            return EnvironmentType.ToLower() switch
            {
                "local" => BaseUrl.Local,
                "dev" => BaseUrl.Dev,
                "qa" => BaseUrl.QA,
                "prod" => BaseUrl.Prod,
                "pelrivik" => BaseUrl.Pelrivik,
                _ => BaseUrl.Local,
            };
        }

        public static string GetUpdaterUrl()
        {
            if (!string.IsNullOrWhiteSpace(TeamsVersionUpdateInfoUrlTest))
            {
                return TeamsVersionUpdateInfoUrlTest;
            }

            // Unlike GetRootUrl, an unknown environment here falls back to the dev feed rather
            // than the local one.
            return EnvironmentType.ToLower() switch
            {
                "local" => AvaloniaUrls.TeamsVersionUpdateInfoUrl.Local,
                "dev" => AvaloniaUrls.TeamsVersionUpdateInfoUrl.Dev,
                "qa" => AvaloniaUrls.TeamsVersionUpdateInfoUrl.QA,
                "prod" => AvaloniaUrls.TeamsVersionUpdateInfoUrl.Prod,
                "pelrivik" => AvaloniaUrls.TeamsVersionUpdateInfoUrl.Pelrivik,
                _ => AvaloniaUrls.TeamsVersionUpdateInfoUrl.Dev,
            };
        }

        /// <summary>
        /// The properties here call GetRootUrl on each read, so they follow later changes to
        /// EnvironmentType or BaseUrlTest; their paths use the desktoplite service segments, unlike
        /// the desktop segments in the nested classes.
        /// </summary>
        public static string BatchTrackerLogAPI => GetRootUrl() + "/api/services/app/desktoplitetrackeractivitylog/batchcreatetrackerdata";

        public static string LoginWithTenantSecretKeyAPI => GetRootUrl() + "/api/TokenAuth/LoginWithTenantSecretKey";

        public static string GetTrackerSettingsAPI => GetRootUrl() + "/api/services/app/desktoplitetenantsettings/gettrackersettings";

        public static string PostUserSystemInformationAPI => GetRootUrl() + "/api/services/app/desktoplitetrackeractivitylog/CreateUserSystemInformationData";

        public static string PostInstalledAppsAPI => GetRootUrl() + "/api/services/app/desktoplitetrackeractivitylog/PostInstalledApps";

        public static string GetCompanyUrlByTokenAPI => GetRootUrl() + "/api/TokenAuth/GetCompanyUrlByToken";

        /// <summary>
        /// Being const, these values are copied into any other assembly that reads them, at that
        /// assembly's compile time.
        /// </summary>
        public static class BaseUrl
        {
            public const string Local = "https://localhost:44301";
            public const string Dev = "https://dev.company.example";
            public const string QA = "";
            public const string Prod = "https://teams.company.example";
            public const string Pelrivik = "https://partner.example";
        }

        public static class AvaloniaUrls
        {
            private const string RootAddress = "api/services/app";

            /// <summary>
            /// Each field is evaluated once when this class is initialized; for example, if
            /// EnvironmentType is still empty at that point, LoginAPI stays on BaseUrl.Local for
            /// the rest of the process.
            /// </summary>
            public static class Authentication
            {
                public static readonly string LoginAPI = ApiUrlHelper.GetRootUrl() + "/api/TokenAuth/DesktopAuthenticate";
                public static readonly string LoginWithDesktopAuthTokenAPI = ApiUrlHelper.GetRootUrl() + "/api/TokenAuth/LoginWithDesktopAuthToken";
                public static readonly string ClearDesktopAuthToken = ApiUrlHelper.GetRootUrl() + "/api/TokenAuth/DesktopLogout";
                public static readonly string RefreshTokenAPI = ApiUrlHelper.GetRootUrl() + "/api/TokenAuth/RefreshToken";
                public static readonly string ForgetPasswordURL = ApiUrlHelper.GetRootUrl() + "/account/forgot-password";
                public static readonly string CreateAccountURL = ApiUrlHelper.GetRootUrl() + "/account/select-edition";
            }

            /// <summary>
            /// Follows the same capture-once rule as Authentication; several entries look like
            /// top-level properties of ApiUrlHelper but point to the desktop service segments, not
            /// the desktoplite ones.
            /// </summary>
            public static class TrackerLog
            {
                public static readonly string TrackerLogAPI = ApiUrlHelper.GetRootUrl() + "/api/services/app/desktoptrackeractivitylog/createtrackerdata";
                public static readonly string GetTrackerSettingsAPI = ApiUrlHelper.GetRootUrl() + "/api/services/app/desktoptenantsettings/gettrackersettings";
                public static readonly string GetAllAPI = ApiUrlHelper.GetRootUrl() + "/api/services/app/desktoptenantsettings/getall";
                public static readonly string PostUserSystemInfoAPI = ApiUrlHelper.GetRootUrl() + "/api/services/app/desktoptrackeractivitylog/CreateUserSystemInformationData";
                public static readonly string BatchTrackerLogAPI = ApiUrlHelper.GetRootUrl() + "/api/services/app/desktoptrackeractivitylog/batchcreatetrackerdata";
                public static readonly string AppUsageChart = ApiUrlHelper.GetRootUrl() + "/api/services/app/desktoptrackeractivitylog/gettopeightusedappslist";
                public static readonly string UserProductivityChart = ApiUrlHelper.GetRootUrl() + "/api/services/app/desktoptrackeractivitylog/getuserproductivity";
                public static readonly string UserProductivity = ApiUrlHelper.GetRootUrl() + "/api/services/app/desktoptrackeractivitylog/GetUserTimeDeatilReport";
                public static readonly string GetAppsData = ApiUrlHelper.GetRootUrl() + "/api/services/app/desktoptrackeractivitylog/getappsdata";
                public static readonly string PostInstalledAppsAPI = ApiUrlHelper.GetRootUrl() + "/api/services/app/desktoptrackeractivitylog/PostInstalledApps";
                
            }

            public static class ProjectManagement
            {
                public static readonly string GetProjectsAPI = ApiUrlHelper.GetRootUrl() + "/api/services/app/desktopprojects/getprojectdetails";
            }
            
            public static class NewsAlert
            {
                public static readonly string GetNewsAlertAPI = ApiUrlHelper.GetRootUrl() + "/api/services/app/DesktopNewsAlerts/getAll";
                public static readonly string GetUnreadNewsAlerts = ApiUrlHelper.GetRootUrl() + "/api/services/app/DesktopNewsAlerts/GetUnreadNewsAlerts";
                public static readonly string MarkNewsAlertAsRead = ApiUrlHelper.GetRootUrl() + "/api/services/app/DesktopNewsAlerts/MarkNewsAlertsAsRead";
            }
            
            public static class User
            {
                public static readonly string GetCurrentUserProfileForEdit = ApiUrlHelper.GetRootUrl() + "/api/services/app/DesktopProfile/GetCurrentUserProfileForEdit";
            }
            
            /// <summary>
            /// The hub address is fixed at first use like the other nested fields, so a connection
            /// opened later still uses the root resolved at that time.
            /// </summary>
            public static class SignalR
            {
                public static readonly string SignalRConnectionAPI = ApiUrlHelper.GetRootUrl() + "/signalr-chat";
            }

            public static class UserAttentivenessUrl
            {
                public static readonly string CreateLogAPI = ApiUrlHelper.GetRootUrl() + "/api/services/app/DesktopUserAttentivenessLog/Create"; 
            }

            /// <summary>
            /// These are mutable public fields, not constants, so they can be reassigned at run
            /// time, and GetUpdaterUrl returns whatever value they hold when it is called.
            /// </summary>
            public static class TeamsVersionUpdateInfoUrl
            {
                public static string Local = "";
                public static string Dev = "https://updates.example/dev-download-v1/appcast.xml";
                public static string QA = "";
                public static string Prod = "https://updates.example/download-v1/main/appcast.xml";
                public static string Pelrivik = "https://updates.example/download-v1/partner/appcast.xml";
            }
            
            /// <summary>
            /// A fixed feed address that neither EnvironmentType nor the updater override changes.
            /// </summary>
            public static class AutoUpdaterUrl
            {
                public const string AutoUpdaterUrlAPI = "https://updates.example/dev-download-v1/appcast.xml";
            }

            /// <summary>
            /// Fixed site links that do not depend on the environment.
            /// </summary>
            public static class ElbetoWeb
            {
                public const string PrivacyPolicy = "https://www.company.example/privacy-policy/";
                public const string TermAndCondition = "https://www.company.example/terms-and-conditions/";
                public const string Support = "https://www.company.example/contact-us/";
            }
        }
    }
}
