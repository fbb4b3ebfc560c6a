namespace Seagull.IntegrationUI.Messaging.Properties
{
    using System.Configuration;

    /// <summary>
    /// User settings of the message dialogs: wrap flags, the options dialog's clean-up choice and the error dialog's bounds.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ErrorMessagesDialog_WrapText
        {
            get { return (bool)this["ErrorMessagesDialog_WrapText"]; }
            set { this["ErrorMessagesDialog_WrapText"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MessageDetails_WrapText
        {
            get { return (bool)this["MessageDetails_WrapText"]; }
            set { this["MessageDetails_WrapText"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MessagesOptions_RemoveOldMessagesFlag
        {
            get { return (bool)this["MessagesOptions_RemoveOldMessagesFlag"]; }
            set { this["MessagesOptions_RemoveOldMessagesFlag"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("30")]
        public int MessagesOptions_NumberOfDays
        {
            get { return (int)this["MessagesOptions_NumberOfDays"]; }
            set { this["MessagesOptions_NumberOfDays"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double ErrorMessagesDialog_Top
        {
            get { return (double)this["ErrorMessagesDialog_Top"]; }
            set { this["ErrorMessagesDialog_Top"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double ErrorMessagesDialog_Left
        {
            get { return (double)this["ErrorMessagesDialog_Left"]; }
            set { this["ErrorMessagesDialog_Left"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("400")]
        public double ErrorMessagesDialog_Height
        {
            get { return (double)this["ErrorMessagesDialog_Height"]; }
            set { this["ErrorMessagesDialog_Height"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("600")]
        public double ErrorMessagesDialog_Width
        {
            get { return (double)this["ErrorMessagesDialog_Width"]; }
            set { this["ErrorMessagesDialog_Width"] = value; }
        }
    }
}
