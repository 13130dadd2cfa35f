//------------------------------------------------------------------------------
// The app's settings: user-scoped values are saved per user by Save(); the server addresses
// are application-scoped.
//------------------------------------------------------------------------------

namespace BRIVODOR.Properties
{
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/api/login")]
        public string login
        {
            get
            {
                return ((string)(this["login"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/api/resend-verification")]
        public string resendVerfication
        {
            get
            {
                return ((string)(this["resendVerfication"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/api/forgot-password")]
        public string forgotPassword
        {
            get
            {
                return ((string)(this["forgotPassword"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/api/categories")]
        public string category
        {
            get
            {
                return ((string)(this["category"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/api/games")]
        public string game
        {
            get
            {
                return ((string)(this["game"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/api/feedback")]
        public string feedback
        {
            get
            {
                return ((string)(this["feedback"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/api/analytics")]
        public string analytics
        {
            get
            {
                return ((string)(this["analytics"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string fortniteApiKey
        {
            get
            {
                return ((string)(this["fortniteApiKey"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int UserId
        {
            get
            {
                return ((int)(this["UserId"]));
            }
            set
            {
                this["UserId"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string email
        {
            get
            {
                return ((string)(this["email"]));
            }
            set
            {
                this["email"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRemember
        {
            get
            {
                return ((bool)(this["IsRemember"]));
            }
            set
            {
                this["IsRemember"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("IXLANO_English.tsv")]
        public string StartLanguage
        {
            get
            {
                return ((string)(this["StartLanguage"]));
            }
            set
            {
                this["StartLanguage"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Mode
        {
            get
            {
                return ((bool)(this["Mode"]));
            }
            set
            {
                this["Mode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int sliderValue
        {
            get
            {
                return ((int)(this["sliderValue"]));
            }
            set
            {
                this["sliderValue"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool lastSliderValueChanged
        {
            get
            {
                return ((bool)(this["lastSliderValueChanged"]));
            }
            set
            {
                this["lastSliderValueChanged"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int currentGameId
        {
            get
            {
                return ((int)(this["currentGameId"]));
            }
            set
            {
                this["currentGameId"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string currentGameName
        {
            get
            {
                return ((string)(this["currentGameName"]));
            }
            set
            {
                this["currentGameName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int previousGameId
        {
            get
            {
                return ((int)(this["previousGameId"]));
            }
            set
            {
                this["previousGameId"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string gameIpAddress
        {
            get
            {
                return ((string)(this["gameIpAddress"]));
            }
            set
            {
                this["gameIpAddress"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int gamePortNumber
        {
            get
            {
                return ((int)(this["gamePortNumber"]));
            }
            set
            {
                this["gamePortNumber"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string logFilePath
        {
            get
            {
                return ((string)(this["logFilePath"]));
            }
            set
            {
                this["logFilePath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool dontShowFeedback
        {
            get
            {
                return ((bool)(this["dontShowFeedback"]));
            }
            set
            {
                this["dontShowFeedback"] = value;
            }
        }
    }
}
