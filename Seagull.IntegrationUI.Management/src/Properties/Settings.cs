namespace Seagull.IntegrationUI.Management.Properties
{
    using System.Configuration;

    /// <summary>
    /// User settings: where the error messages dialog was last shown, and its size.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double ErrorMessagesDialog_Top
        {
            get { return (double)this["ErrorMessagesDialog_Top"]; }
            set { this["ErrorMessagesDialog_Top"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double ErrorMessagesDialog_Left
        {
            get { return (double)this["ErrorMessagesDialog_Left"]; }
            set { this["ErrorMessagesDialog_Left"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public double ErrorMessagesDialog_Height
        {
            get { return (double)this["ErrorMessagesDialog_Height"]; }
            set { this["ErrorMessagesDialog_Height"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public double ErrorMessagesDialog_Width
        {
            get { return (double)this["ErrorMessagesDialog_Width"]; }
            set { this["ErrorMessagesDialog_Width"] = value; }
        }
    }
}
