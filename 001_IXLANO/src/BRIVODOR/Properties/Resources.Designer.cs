//------------------------------------------------------------------------------
// Strongly typed access to the app's embedded resources (Resources.resx).
//------------------------------------------------------------------------------

namespace BRIVODOR.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("BRIVODOR.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static byte[] UserDB
        {
            get
            {
                return (byte[])ResourceManager.GetObject("UserDB", resourceCulture);
            }
        }

        internal static byte[] iracing_default
        {
            get
            {
                return (byte[])ResourceManager.GetObject("iracing_default", resourceCulture);
            }
        }

        internal static string hardware_settings_config
        {
            get
            {
                return ResourceManager.GetString("hardware_settings_config", resourceCulture);
            }
        }

        internal static string export_dcs
        {
            get
            {
                return ResourceManager.GetString("export_dcs", resourceCulture);
            }
        }

        internal static byte[] rFactor2SharedMemoryMapPlugin64
        {
            get
            {
                return (byte[])ResourceManager.GetObject("rFactor2SharedMemoryMapPlugin64", resourceCulture);
            }
        }

        internal static string wrc_ixlano
        {
            get
            {
                return ResourceManager.GetString("wrc_ixlano", resourceCulture);
            }
        }

        internal static string gamestate_integration_IXLANO
        {
            get
            {
                return ResourceManager.GetString("gamestate_integration_IXLANO", resourceCulture);
            }
        }

        internal static byte[] GTAVTelemetryPlugin
        {
            get
            {
                return (byte[])ResourceManager.GetObject("GTAVTelemetryPlugin", resourceCulture);
            }
        }

        internal static byte[] ScriptHookV
        {
            get
            {
                return (byte[])ResourceManager.GetObject("ScriptHookV", resourceCulture);
            }
        }

        internal static byte[] xinput1_4
        {
            get
            {
                return (byte[])ResourceManager.GetObject("xinput1_4", resourceCulture);
            }
        }

        internal static byte[] dinput8
        {
            get
            {
                return (byte[])ResourceManager.GetObject("dinput8", resourceCulture);
            }
        }

        internal static byte[] ScriptHookVDotNet3
        {
            get
            {
                return (byte[])ResourceManager.GetObject("ScriptHookVDotNet3", resourceCulture);
            }
        }

        internal static byte[] ScriptHookVDotNet
        {
            get
            {
                return (byte[])ResourceManager.GetObject("ScriptHookVDotNet", resourceCulture);
            }
        }

        internal static string ScriptHookVDotNet1
        {
            get
            {
                return ResourceManager.GetString("ScriptHookVDotNet1", resourceCulture);
            }
        }

        internal static string args
        {
            get
            {
                return ResourceManager.GetString("args", resourceCulture);
            }
        }

        internal static byte[] fabric_api_0_127_0_1_21_6
        {
            get
            {
                return (byte[])ResourceManager.GetObject("fabric_api_0_127_0_1_21_6", resourceCulture);
            }
        }

        internal static byte[] telemetryminecraft_1_0_SNAPSHOT
        {
            get
            {
                return (byte[])ResourceManager.GetObject("telemetryminecraft_1_0_SNAPSHOT", resourceCulture);
            }
        }

        internal static byte[] HFSextras
        {
            get
            {
                return (byte[])ResourceManager.GetObject("HFSextras", resourceCulture);
            }
        }
    }
}
