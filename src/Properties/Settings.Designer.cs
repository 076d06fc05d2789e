//------------------------------------------------------------------------------
// Settings designer class for Settings.settings: application-scoped settings read from the
// plug-in's config file, with the shipped values as defaults.
//------------------------------------------------------------------------------

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseEthernetConnection
        {
            get { return ((bool)(this["UseEthernetConnection"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PrinterReceipt
        {
            get { return ((bool)(this["PrinterReceipt"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int TimeoutMinutes
        {
            get { return ((int)(this["TimeoutMinutes"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UsePOS_MAC_KEY
        {
            get { return ((bool)(this["UsePOS_MAC_KEY"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("M0000001")]
        public string MerchantId
        {
            get { return ((string)(this["MerchantId"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string POS_MAC_KEY
        {
            get { return ((string)(this["POS_MAC_KEY"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string IPAddress
        {
            get { return ((string)(this["IPAddress"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public string COM
        {
            get { return ((string)(this["COM"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseMultiTerminalMerchantId
        {
            get { return ((bool)(this["UseMultiTerminalMerchantId"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>{\"CashRegisterName\":\"FrontDesk\",\"MerchantId\":\"M0000002\",\"UseEthernetConnection\":true,\"IpOrCOMConnection\":\"127.0.0.2\",\"TerminalName\":\"Hall terminal\"}</string><string>{\"CashRegisterName\":\"FrontDesk\",\"MerchantId\":\"M0000003\",\"UseEthernetConnection\":false,\"IpOrCOMConnection\":\"3\",\"TerminalName\":\"Bar terminal\"}</string></ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection MerchantIds
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["MerchantIds"])); }
        }
    }
}
