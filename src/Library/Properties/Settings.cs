/*
 * Exposes one application-scoped string setting, a web service address, through a single shared
 * settings object whose indexer returns the configured value or the declared default.
 */
namespace Library.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0" +
        ".0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the single instance so it can be read from several threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://receiver.example/T4AReceiver01qa/T4AReceiver.asmx")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string Library_com_cytera_t4a_T4AReceiver {
            get {
                // The indexer key must match the property name exactly, and the cast expects the
                // stored value to be a string.
                return ((string)(this["Library_com_cytera_t4a_T4AReceiver"]));
            }
        }
    }
}
