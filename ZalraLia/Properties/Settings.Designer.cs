namespace ZalraLia.Properties {

    /// <summary>
    /// Settings of Settings.settings.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Connect the configured panels when the background plug-in starts, without waiting for a
        /// configuration change.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DoStartWithoutEvent {
            get {
                return ((bool)(this["DoStartWithoutEvent"]));
            }
        }
    }
}
