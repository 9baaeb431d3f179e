namespace Valve.VR.Properties
{
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
    public sealed class Const : global::System.Configuration.ApplicationSettingsBase
    {
        private static Const defaultInstance = ((Const)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Const())));

        public static Const Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("vrmonitor")]
        public string VrMonitorName
        {
            get
            {
                return ((string)(this["VrMonitorName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("lighthousedb.json")]
        public string LighthouseDbFileName
        {
            get
            {
                return ((string)(this["LighthouseDbFileName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VR_CONFIG_PATH")]
        public string VrConfigPathVariable
        {
            get
            {
                return ((string)(this["VrConfigPathVariable"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VR_LOG_PATH")]
        public string VrLogPathVariable
        {
            get
            {
                return ((string)(this["VrLogPathVariable"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VR_OVERRIDE")]
        public string VrOverrideVariable
        {
            get
            {
                return ((string)(this["VrOverrideVariable"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("OculusClient")]
        public string OculusName
        {
            get
            {
                return ((string)(this["OculusName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("lighthouse_console")]
        public string LighthouseConsoleFileName
        {
            get
            {
                return ((string)(this["LighthouseConsoleFileName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("openvr_api.dll")]
        public string OpenVrApiFileName
        {
            get
            {
                return ((string)(this["OpenVrApiFileName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("chaperone_info.vrchap")]
        public string ChaperoneInfoFileName
        {
            get
            {
                return ((string)(this["ChaperoneInfoFileName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("steamvr_room_setup")]
        public string SteamVrRoomSetupProcessName
        {
            get
            {
                return ((string)(this["SteamVrRoomSetupProcessName"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SOFTWARE\\Valve\\Steam")]
        public string SteamRegKey
        {
            get
            {
                return ((string)(this["SteamRegKey"]));
            }
            set
            {
                this["SteamRegKey"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SOFTWARE\\WOW6432Node\\Valve\\Steam")]
        public string Steam64RegKey
        {
            get
            {
                return ((string)(this["Steam64RegKey"]));
            }
            set
            {
                this["Steam64RegKey"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("InstallPath")]
        public string InstallPathRegKey
        {
            get
            {
                return ((string)(this["InstallPathRegKey"]));
            }
            set
            {
                this["InstallPathRegKey"] = value;
            }

        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("libraryfolders.vdf")]
        public string LibraryFoldersConfigFileName
        {
            get
            {
                return ((string)(this["LibraryFoldersConfigFileName"]));
            }
            set
            {
                this["LibraryFoldersConfigFileName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("steamapps")]
        public string SteamAppsFolderName
        {
            get
            {
                return ((string)(this["SteamAppsFolderName"]));
            }
            set
            {
                this["SteamAppsFolderName"] = value;
            }
        }
    }
}
