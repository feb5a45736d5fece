namespace RennoNia.Properties {
    /// <summary>
    ///   Application settings, read from App.config (RennoNia.exe.config beside the program).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        ///   The download server that serves xml/XmlUrlList.xml, xml/XmlProductList.xml and the software.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8000")]
        public string ServerUrl {
            get {
                return ((string)(this["ServerUrl"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4.8")]
        public string DotNetVersion {
            get {
                return ((string)(this["DotNetVersion"]));
            }
        }
        
        /// <summary>
        ///   The page that "get new version" opens.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8000/")]
        public string WebDlToolURL {
            get {
                return ((string)(this["WebDlToolURL"]));
            }
        }
        
        /// <summary>
        ///   The page that "get new version" opens under Japanese (LCID 1041).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8000/")]
        public string JpWebDlToolURL {
            get {
                return ((string)(this["JpWebDlToolURL"]));
            }
        }
    }
}
