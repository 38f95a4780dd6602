// =================================================================
// constants of the RDP Shield service: messages, custom commands,
// event IDs and the names in Settings.ini
//

namespace RDP_Shield
{
    // messages written to the log table
    public static class eMsg
    {
        /// <summary>
        /// Texts written to the log; several are fragments that are joined with values, as their
        /// leading or trailing spaces and punctuation show.
        /// </summary>
        public const string ServiceStarted = "Service started";
        public const string ServiceStoped = "Service stopped";
        public const string FirewallNotEnabled = "Windows firewall is not enabled - service stopped";
        public const string IPBlocklistRulesReloaded = "IP blacklist firewall rules reloaded";
        public const string IPBlocklistCountryRulesReloaded = "Country block firewall rules reloaded";
        public const string UnBlacklisted = "IP address released from blacklist";
        public const string IgnoringLogEntry_MissingEventID = "Ignoring log entry - no EventID";
        /// <summary>
        /// Opens a parenthesis that IgnoringLogEntry_EventID1 closes, so the two bracket a value
        /// placed between them.
        /// </summary>
        public const string IgnoringLogEntry_EventID0 = "Ignoring log entry (";
        public const string IgnoringLogEntry_EventID1 = ") - not a logon event";
        public const string IPAddressNotFound = "IP address not found in event ";
        /// <summary>
        /// Starts with a separator and ends with a colon and a space, so it follows another message
        /// and precedes a value; CouldNotLocateFailedLogon has the same form.
        /// </summary>
        public const string IPv6NotYetSupported = "; IPv6 not yet supported: ";
        public const string CouldNotLocateFailedLogon = "; could not locate the address of the failed logon: ";
        public const string CouldNotLocateEventTimeCreatedProperty = "Could not locate the TimeCreated property of a connection event";
        /// <summary>
        /// Opens a parenthesis; LogonTypeLabel and UsernameLabel begin with a space so they can be
        /// appended after it.
        /// </summary>
        public const string WhitelistSuccessfulLogon = "Successful logon (";
        public const string LogonTypeLabel = " Logon type: ";
        public const string UsernameLabel = " Username: ";
        public const string NoNotificationEmail = "No notification email address set - notification not sent";
    }

    // custom service commands (128 to 255)
    public enum eCustomCommands
    {
        /// <summary>
        /// Windows accepts custom service commands only from 128 to 255, so a new command must take
        /// a free number in that range.
        /// </summary>
        Cmd_ReloadConfig = 128,
        Cmd_ReLoadBlacklistRules = 129,
        Cmd_ReLoadCountryBlockRules = 130,
        Cmd_Notification_WhitelistLastFailedLogon = 131
    }

    // security log event IDs
    public enum eLogonEventID
    {
        /// <summary>
        /// The Windows security log IDs for a successful logon (4624) and a failed account logon
        /// (4625).
        /// </summary>
        EventID_Success = 4624,
        EventID_Failed = 4625
    }

    // section and entry names in Settings.ini
    public static class create_Settings_Ini
    {
        /// <summary>
        /// Section names, which cPrefs matches without regard to case.
        /// </summary>
        public static class Settings
        {
            public const string General = "General";
            public const string Notification_by_Email = "Notification_by_Email";
        }

        public static class Settings_Sections
        {
            /// <summary>
            /// Each constant's name carries a suffix for the type or unit, but the stored key is
            /// the text without it, e.g. AutoAddFailedLogonCount.
            /// </summary>
            public static class Settings_Ini_Section_General_Entries
            {
                public const string ServerDescription_String = "ServerDescription";
                public const string AutoAddFailedLogonCount_Int = "AutoAddFailedLogonCount";
                public const string CleanupLogonsOlderThan_Mins_Int = "CleanupLogonsOlderThan_Mins";
                public const string CleanupLogonsMinsOrOlderThan_Hrs_Int = "CleanupLogonsMinsOrOlderThan_Hrs";
                public const string BlacklistKeepIPsInListFor_Days_Int = "BlacklistKeepIPsInListFor_Days";
                public const string BlacklistKeepIPsInCountryCodes_String = "BlacklistKeepIPsInCountryCodes";
                public const string MaxLogSize_Days_Int = "MaxLogSize_Days";
            }

            public static class Settings_Ini_Section_Firewall_Entries
            {
                /// <summary>
                /// cFirewallMgr takes its log size in kilobytes and changes it only for values
                /// above zero.
                /// </summary>
                public const string FirewallLogMaxKiloBytes_Int = "FirewallLogMaxKiloBytes";
            }

            public static class Settings_Ini_Section_Successful_Logon_Entries
            {
                /// <summary>
                /// cPrefs.GetBool recognizes only true, false, 1 or 0, in any case; any other value
                /// yields the caller's default.
                /// </summary>
                public const string WhiteListSuccessfulLogon_Bool = "WhiteListSuccessfulLogon";
            }

            public static class Settings_Ini_Section_Notification_Entries
            {
                public const string AbuseNotificationEnabled_Bool = "AbuseNotificationEnabled";
                /// <summary>
                /// cPrefs.GetString returns such text as everything after the first equals sign,
                /// trimmed.
                /// </summary>
                public const string AbuseNotificationCountryCodes_String = "AbuseNotificationCountryCodes";
                public const string AbuseNotificationSendToEmails_String = "AbuseNotificationSendToEmails";
            }

            public static class Settings_Ini_Section_Email_Paramaters_Entries
            {
                public const string FromEmail_String = "FromEmail";
                public const string SMTPHost_String = "SMTPHost";
                /// <summary>
                /// cPrefs.GetInt returns the caller's default when the value is missing or is not a
                /// whole number.
                /// </summary>
                public const string SMTPPort_Int = "SMTPPort";
                public const string SMTPUserName_String = "SMTPUserName";
                public const string SMTPPassword_String = "SMTPPassword";
                public const string SMTPUseSSL_Bool = "SMTPUseSSL";
            }
        }
    }
}
