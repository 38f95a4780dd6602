/*
 * Runs as a Windows service that watches the Security event log for logon events, counts failed
 * logons per IP address in a SQLite database and blacklists an address through Windows Firewall
 * rules once it reaches a configured count. Each logon event flows from the event log watcher
 * through XML flattening and field checks to either a success log entry or the failed-logon
 * counter. The counter may call BlacklistIP, which stores the address, releases expired entries,
 * rebuilds the firewall rules and may send an HTML notification email. A two-minute timer releases
 * blacklisted addresses past their retention time, and custom service commands reload settings,
 * blacklist rules, country block rules or whitelist an address. OnStart must run first: it sets
 * the data paths, database, firewall manager and settings that every later method uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using System.Xml;
using ZenleVo;
using LannoTec;

// =================================================================
// class RDP_Shield_Service
//
//

namespace RDP_Shield
{
    /// <summary>
    /// The service instance holds all runtime state. Settings fields are refilled by SettingsLoad,
    /// while mDB and mFWM are created once in OnStart and shared by the event handler, the timer
    /// and custom commands.
    /// </summary>
    public class RDP_Shield_Service : ServiceBase
    {
        // --------------------------------------------------------------------
        // declarations
        //

        [SuppressMessage("Microsoft.MSInternal", "CA903:InternalNamespaceShouldNotContainPublicTypes")]
        public enum eLogType
        {
            /// <summary>
            /// These numeric values are written to the log_type column and queried back as integers
            /// (Failed_Logon and UnBlacklisted drive the blacklist counting), so renumbering a
            /// member changes the meaning of rows already stored.
            /// </summary>
            System = 0,
            Error = 1,
            Successful_Logon = 2,
            Failed_Logon = 3,
            Blacklisted = 4,
            UnBlacklisted = 5,
            Whitelist = 6
        }

        // private vars
        private string mProgramFolder;
        /// <summary>
        /// Full path of the running module; OnStart sets it but no method here reads it.
        /// </summary>
        private string mExecPath;
        private string mDataFolder;
        private string mSettingsFile;
        private string mDBFile;
        /// <summary>
        /// Opened in OnStart and then used by every logging, counting and blacklist step, so
        /// LogEvent cannot run before OnStart has created it.
        /// </summary>
        private cSQLiteDB mDB;
        private cFirewallMgr mFWM;
        /// <summary>
        /// Stays null when OnStart stops early because the firewall is off, which is why OnStop
        /// checks it before disabling it.
        /// </summary>
        private EventLogWatcher mWatcher;
        /// <summary>
        /// Created in EventWatcherCreate and never replaced; its Elapsed handler runs on a
        /// thread-pool thread, separate from the event log callbacks.
        /// </summary>
        private Timer mCheckBlacklistRetentionTimer;
        private IContainer components = null;

        #region SETTINGS

        // settings section
        private string mServerDescription;
        /// <summary>
        /// The number of failed logons inside the counting window at which HandleFailedLogon
        /// blacklists an address; it also limits how many rows the notification email lists. Before
        /// any INI value is read it is 0, and a threshold of 0 or less makes a single failed logon
        /// enough.
        /// </summary>
        private int mAutoAddFailedLogonCount;
        /// <summary>
        /// Length of the window, in minutes, over which failed logons are counted. For example, 30
        /// counts only attempts from the last half hour.
        /// </summary>
        private int mCleanupLogonsOlderThan_Mins;
        /// <summary>
        /// Semicolon-separated country codes. When the list is not empty, CheckBlacklistRetention
        /// releases only expired entries whose stored country code appears in it.
        /// </summary>
        private string mBlacklistKeepIPsInCountryCodes;
        /// <summary>
        /// Retention in minutes measured from a blacklist row's update_timestamp; 0 or less turns
        /// retention off.
        /// </summary>
        private int mBlacklistKeepIPsInListFor_Mins;
        /// <summary>
        /// Passed to the firewall manager each time blacklist or country rules are rebuilt.
        /// </summary>
        private int mFirewallLogMaxKiloBytes;
        private bool mWhiteListSuccessfulLogon;
        /// <summary>
        /// Log rows older than this many days before today are deleted on every LogEvent call; 0 or
        /// less keeps them all.
        /// </summary>
        private int mMaxLogSize_Days;
        /// <summary>
        /// Static and public, so it can be read without a service instance; when true, raw event
        /// XML and IP lookup traces go to debug log files in the data folder.
        /// </summary>
        public static bool DEBUG_MODE;
        private bool mAbuseNotificationEnabled;
        private string mAbuseNotificationIgnoreUsernames;
        private string mAbuseNotificationCountryCodes;
        private string mAbuseNotificationSendToEmails;
        private string mFromEmail;
        private string mSMTPHost;
        private int mSMTPPort;
        private bool mSMTPUseAuthentication;
        private string mSMTPUserName;
        private string mSMTPPassword;
        private bool mSMTPUseSSL;

        #endregion SETTINGS

        /// <summary>
        /// Only the component setup runs here; paths, database and watcher are created in OnStart.
        /// </summary>
        public RDP_Shield_Service()
        {
            InitializeComponent();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        protected override void OnStart(string[] args)
        {
            // Path, database and firewall setup below must run in this order because each later
            // step reads fields set by the earlier ones.
            base.OnStart(args);

            // Folder of the module the service was loaded from; the schema script and the bundled
            // archive are looked up there.
            mProgramFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            mExecPath = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;

            // create RDP Shield folder if doesn't exist
            mDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RDP Shield");
            // The data folder under the common application data folder holds the settings,
            // database, whitelist file and debug logs.
            if (!Directory.Exists(mDataFolder))
            {
                Directory.CreateDirectory(mDataFolder);
            }

            // reference files
            mSettingsFile = Path.Combine(mDataFolder, "Settings.ini");
            // Settings and database live in the data folder and not in the program folder.
            mDBFile = Path.Combine(mDataFolder, "RDPShield.sqlite");

            // create DB if not exists, check if db upgrade needed
            mDB = new cSQLiteDB(mDBFile);
            // When CheckCreateDB returns true, the bundled archive is unzipped into the data
            // folder and its country code CSV is imported; if the archive or the CSV is absent,
            // that step is skipped.
            if (mDB.CheckCreateDB(mProgramFolder + "\\sqlite_create_db.sql"))
            {
                string lZipFile = Path.Combine(mProgramFolder, "canned_data.bin");
                if (File.Exists(lZipFile))
                {
                    cZip.Unzip(lZipFile, mDataFolder, "", true);
                    string lCntyFile = Path.Combine(mDataFolder, "ip2location_country_codes.csv");
                    if (File.Exists(lCntyFile))
                    {
                        mDB.ImportCountryCodes(lCntyFile);
                    }
                }
            }

            // init windows firewall package
            mFWM = new cFirewallMgr();
            // Without an enabled firewall no rules can be applied, so the error is logged and the
            // service stops before the settings load and before any watcher exists.
            if (!mFWM.IsEnabled)
            {
                // Logged before SettingsLoad, so mMaxLogSize_Days is still 0 and no log pruning
                // happens on this call.
                LogEvent(eLogType.Error, eMsg.FirewallNotEnabled, "", "");
                Stop();
                return;
            }

            // load settings
            SettingsLoad();

            // release blacklisted IPs past retention
            CheckBlacklistRetention();

            // load the blacklist firewall ip4 rules
            BlackListRulesCreate();

            // create event log watchers
            EventWatcherCreate();

            // log to database
            LogEvent(eLogType.System, eMsg.ServiceStarted, "", "");

            // started with the whitelist switch on the command line
            if (Environment.CommandLine.Contains("-whitelist_last"))
            {
                // The same action is also reachable later through the
                // Cmd_Notification_WhitelistLastFailedLogon custom command.
                WhitelistMostRecentFailedLogon();
            }
        }

        /// <summary>
        /// The watcher is disabled before it is disposed so no new records arrive while it shuts
        /// down, and the stop is logged before the base class finishes.
        /// </summary>
        protected override void OnStop()
        {
            // stop watching events
            if (mWatcher != null)
            {
                mWatcher.Enabled = false;
                mWatcher.Dispose();
            }

            // log to db
            LogEvent(eLogType.System, eMsg.ServiceStoped, "", "");

            // let everything else shutdown
            base.OnStop();
        }

        // --------------------------------------------------------------------
        // overrides
        //

        // handles any special control events aside from Start and Stop
        protected override void OnCustomCommand(int cmd)
        {
            // Each known command code runs one reload action and returns; codes not in the switch
            // are ignored.
            base.OnCustomCommand(cmd);

            // user wants to refresh this settings
            switch (cmd)
            {
                // Re-reads the INI file; a missing entry keeps the value already loaded, because
                // the current field is passed as the default.
                case (int)eCustomCommands.Cmd_ReloadConfig:
                    SettingsLoad();
                    return;

                // Rebuilds the blacklist firewall rules from the blacklisted_ip table as it stands
                // now.
                case (int)eCustomCommands.Cmd_ReLoadBlacklistRules:
                    BlackListRulesCreate();
                    return;

                // Country rules are only synchronized on this command; OnStart does not call it.
                case (int)eCustomCommands.Cmd_ReLoadCountryBlockRules:
                    BlockCountryRulesCreate();
                    return;

                case (int)eCustomCommands.Cmd_Notification_WhitelistLastFailedLogon:
                    WhitelistMostRecentFailedLogon();
                    return;
            }
        }

        /// <summary>
        /// Takes a single address from whitelist_ip.txt in the data folder; when the file does not
        /// exist nothing happens.
        /// </summary>
        private void WhitelistMostRecentFailedLogon()
        {
            // check if the whitelist file exists
            string xWhitelistFile = Path.Combine(mDataFolder, "whitelist_ip.txt");
            if (File.Exists(xWhitelistFile))
            {
                // The whole file content is trimmed and used as one address, so the file should
                // hold just that address.
                string xIP = File.ReadAllText(xWhitelistFile).Trim();
                // The stored address is added to the whitelist, so its later failed logons are
                // logged and never blacklisted.
                mDB.WhitelistIP(xIP);
            }
        }

        // load settings from INI file
        private void SettingsLoad()
        {
            // Every getter below takes the field's current value as its default, so on the first
            // load a missing entry leaves 0, false or null, and on a reload it keeps the earlier
            // value.
            cPrefs SysInfoPrefs = new cPrefs(mSettingsFile, cPrefs.eStorageType.Ini);

            // general section of the preferences file
            mServerDescription = SysInfoPrefs.GetString(create_Settings_Ini.Settings.General, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_General_Entries.ServerDescription_String, Environment.MachineName);
            // This threshold and the window on the next line together decide when
            // HandleFailedLogon blacklists an address.
            mAutoAddFailedLogonCount = SysInfoPrefs.GetInt(create_Settings_Ini.Settings.General, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_General_Entries.AutoAddFailedLogonCount_Int, mAutoAddFailedLogonCount);
            mCleanupLogonsOlderThan_Mins = SysInfoPrefs.GetInt(create_Settings_Ini.Settings.General, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_General_Entries.CleanupLogonsOlderThan_Mins_Int, mCleanupLogonsOlderThan_Mins);

            // read and erase deprecated config value
            int xCleanupLogonsMinsOrOlderThan_HrDeprecated = SysInfoPrefs.GetInt(create_Settings_Ini.Settings.General, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_General_Entries.CleanupLogonsMinsOrOlderThan_Hrs_Int, 0);
            // The deprecated entry is in hours and is converted to minutes, written under the
            // BlacklistKeepIPsInListFor_Days_Int entry and removed. For example, 24 becomes 1440
            // and is then read back on the line after this block.
            if (xCleanupLogonsMinsOrOlderThan_HrDeprecated > 0)
            {
                // The next two lines only run when the deprecated entry held a value above 0.
                mBlacklistKeepIPsInListFor_Mins = xCleanupLogonsMinsOrOlderThan_HrDeprecated * 60;
                SysInfoPrefs.SetInt(create_Settings_Ini.Settings.General, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_General_Entries.BlacklistKeepIPsInListFor_Days_Int, mBlacklistKeepIPsInListFor_Mins);
                SysInfoPrefs.RemoveEntry(create_Settings_Ini.Settings.General, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_General_Entries.CleanupLogonsMinsOrOlderThan_Hrs_Int);
            }

            // Read after the migration above, so a converted value is the one that takes effect.
            mBlacklistKeepIPsInListFor_Mins = SysInfoPrefs.GetInt(create_Settings_Ini.Settings.General, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_General_Entries.BlacklistKeepIPsInListFor_Days_Int, mBlacklistKeepIPsInListFor_Mins);
            // Semicolon-separated country codes used by CheckBlacklistRetention to choose which
            // expired entries to release.
            mBlacklistKeepIPsInCountryCodes = SysInfoPrefs.GetString(create_Settings_Ini.Settings.General, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_General_Entries.BlacklistKeepIPsInCountryCodes_String, mBlacklistKeepIPsInCountryCodes);
            mFirewallLogMaxKiloBytes = SysInfoPrefs.GetInt(create_Settings_Ini.Settings.General, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_Firewall_Entries.FirewallLogMaxKiloBytes_Int, mFirewallLogMaxKiloBytes);
            // When true, successful interactive logons are logged as Successful_Logon entries in
            // HandleEventXML.
            mWhiteListSuccessfulLogon = SysInfoPrefs.GetBool(create_Settings_Ini.Settings.General, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_Successful_Logon_Entries.WhiteListSuccessfulLogon_Bool, mWhiteListSuccessfulLogon);
            mMaxLogSize_Days = SysInfoPrefs.GetInt(create_Settings_Ini.Settings.General, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_General_Entries.MaxLogSize_Days_Int,mMaxLogSize_Days);
            // This entry is read by a literal key name rather than through the create_Settings_Ini
            // constants, and it is false when absent.
            DEBUG_MODE = SysInfoPrefs.GetBool(create_Settings_Ini.Settings.General, "DebugMode", false);

            // send abuse notification email
            mAbuseNotificationEnabled = SysInfoPrefs.GetBool(create_Settings_Ini.Settings.Notification_by_Email, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_Notification_Entries.AbuseNotificationEnabled_Bool,mAbuseNotificationEnabled);
            // Semicolon-separated usernames; BlacklistIP skips the email when every listed attempt
            // used one of them.
            mAbuseNotificationIgnoreUsernames = SysInfoPrefs.GetString(create_Settings_Ini.Settings.Notification_by_Email, "AbuseNotificationIgnoreUsernames", mAbuseNotificationIgnoreUsernames);
            // Semicolon-separated country codes that BlacklistIP upper-cases before comparing; an
            // empty value sends notifications for every country.
            mAbuseNotificationCountryCodes = SysInfoPrefs.GetString(create_Settings_Ini.Settings.Notification_by_Email, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_Notification_Entries.AbuseNotificationCountryCodes_String,mAbuseNotificationCountryCodes);
            // Semicolon-separated recipients; SendEmail drops empty items and checks each
            // remaining address.
            mAbuseNotificationSendToEmails = SysInfoPrefs.GetString(create_Settings_Ini.Settings.Notification_by_Email, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_Notification_Entries.AbuseNotificationSendToEmails_String,mAbuseNotificationSendToEmails);

            // email parameters
            mFromEmail = SysInfoPrefs.GetString(create_Settings_Ini.Settings.Notification_by_Email, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_Email_Paramaters_Entries.FromEmail_String,mFromEmail);
            // The SMTP values below are copied onto a new mail object for each recipient in
            // SendEmail.
            mSMTPHost = SysInfoPrefs.GetString(create_Settings_Ini.Settings.Notification_by_Email, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_Email_Paramaters_Entries.SMTPHost_String,mSMTPHost);
            mSMTPPort = SysInfoPrefs.GetInt(create_Settings_Ini.Settings.Notification_by_Email, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_Email_Paramaters_Entries.SMTPPort_Int,mSMTPPort);
            mSMTPUseAuthentication = SysInfoPrefs.GetBool(create_Settings_Ini.Settings.Notification_by_Email, "SMTPUseAuthentication", mSMTPUseAuthentication);
            mSMTPUserName = SysInfoPrefs.GetString(create_Settings_Ini.Settings.Notification_by_Email, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_Email_Paramaters_Entries.SMTPUserName_String,mSMTPUserName);
            mSMTPPassword = SysInfoPrefs.GetString(create_Settings_Ini.Settings.Notification_by_Email, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_Email_Paramaters_Entries.SMTPPassword_String,mSMTPPassword);
            mSMTPUseSSL = SysInfoPrefs.GetBool(create_Settings_Ini.Settings.Notification_by_Email, create_Settings_Ini.Settings_Sections.Settings_Ini_Section_Email_Paramaters_Entries.SMTPUseSSL_Bool,mSMTPUseSSL);
        }

        // log a failed logon and blacklist the IP once it reaches the configured number of attempts
        private void HandleFailedLogon(string pIPAddress, string pTargetUserName, int pLogonType, string pUsername)
        {
            // already blacklisted - drop duplicate rows, ignore attempts arriving right after blacklisting
            DataTable xDT = mDB.GetCannedTable("SELECT * FROM blacklisted_ip WHERE ip_address = " + cDBFuncs.GetSQLString(pIPAddress));
            // More than one row for the same address is reduced to the first one; the rows from
            // index 1 onward are deleted.
            if (xDT.Rows.Count > 0)
            {
                // Starts at 1 so the first row, whose timestamp is checked next, is kept.
                for (int xIndex = 1; xIndex < xDT.Rows.Count; xIndex++)
                {
                    mDB.ExecSQL("DELETE FROM blacklisted_ip WHERE id = " + xDT.Rows[xIndex]["id"].ToString());
                }
                // Attempts that arrive within 20 seconds of the last blacklist update are dropped
                // without being logged, so a burst that is already blocked does not refresh the
                // row again.
                DateTime xBlacklisted = cDBFuncs.ToDateTime(xDT.Rows[0]["update_timestamp"]);
                // Both values go through cDateTime.GetSecsElapsed, and a result under 20 means the
                // row was updated less than 20 seconds ago.
                if (cDateTime.GetSecsElapsed(DateTime.Now, xBlacklisted) < 20)
                    return;
            }

            // Whitelisted addresses are still logged, with the Whitelist marker in the message,
            // but they never reach the counting below.
            bool xWhitelisted = mDB.IsIPWhiteListed(pIPAddress);
            // This Failed_Logon row is itself counted by the query below, so the current attempt
            // is part of the total.
            LogEvent(eLogType.Failed_Logon, "Failed logon ("
                + (xWhitelisted ? eLogType.Whitelist.ToString() : "") + ");" + eMsg.LogonTypeLabel
                + pLogonType.ToString() + ";" + eMsg.UsernameLabel + pUsername + ".", pIPAddress, pTargetUserName);
            if (xWhitelisted)
                return;

            // count failed logons in the configured time frame, but not before the IP was last released
            DateTime xCountFrom = DateTime.Now.AddMinutes(mCleanupLogonsOlderThan_Mins * -1);
            xDT = mDB.GetCannedTable("SELECT MAX(log_timestamp) FROM log WHERE ip_address = " + cDBFuncs.GetSQLString(pIPAddress)
                + " AND log_type = " + ((int)eLogType.UnBlacklisted).ToString() + ";");
            // The counting start moves forward to the latest UnBlacklisted entry for this address.
            // For example, with a 30-minute window and a release 10 minutes ago, only attempts
            // from the last 10 minutes count.
            if (xDT.Rows.Count > 0)
            {
                // A MAX over no rows still returns one row, so the value converted here can be a
                // database null for an address that was never released.
                DateTime xReleased = cDBFuncs.ToDateTime(xDT.Rows[0][0]);
                if (xReleased > xCountFrom)
                    xCountFrom = xReleased;
            }

            // Counts only Failed_Logon rows for this address strictly after the start time.
            xDT = mDB.GetCannedTable("SELECT log_id FROM log WHERE ip_address = " + cDBFuncs.GetSQLString(pIPAddress)
                + " AND log_type = " + ((int)eLogType.Failed_Logon).ToString() + " AND log_timestamp > " + cDBFuncs.GetSQLTimeStamp(xCountFrom) + ";");
            // With a threshold of 5, the fifth failed logon inside the window blacklists the
            // address, and each further attempt after the 20-second guard refreshes the blacklist
            // row again.
            if (xDT.Rows.Count >= mAutoAddFailedLogonCount)
            {
                BlacklistIP(pIPAddress);
            }
        }

        // add or refresh the IP in the blacklist, reload the firewall rules and notify by email
        private void BlacklistIP(string pIPAddress)
        {
            // The row is loaded through a data adapter so that the insert or the timestamp update
            // can be written back with Update.
            DataTable xDT = new DataTable();
            DbDataAdapter xAdapter = (DbDataAdapter)mDB.GetDataAdapter("SELECT * FROM blacklisted_ip WHERE ip_address = " + cDBFuncs.GetSQLString(pIPAddress));
            xAdapter.Fill(xDT);
            // A new row gets its country code looked up once here; an existing row only has its
            // timestamp refreshed, which restarts its retention time.
            if (xDT.Rows.Count == 0)
            {
                DataRow xNewRow = xDT.NewRow();
                xNewRow["ip_address"] = pIPAddress;
                xNewRow["update_timestamp"] = DateTime.Now;
                xNewRow["country_code"] = mDB.LookupCountryCode(pIPAddress);
                xDT.Rows.Add(xNewRow);
            }
            else
            {
                xDT.Rows[0]["update_timestamp"] = DateTime.Now;
            }
            // Writes the inserted or changed row back to blacklisted_ip.
            xAdapter.Update(xDT);

            LogEvent(eLogType.Blacklisted, "IP address blacklisted", pIPAddress, "");

            // Expired entries are released before the rules are rebuilt, so a single rebuild
            // reflects both the new address and any releases.
            CheckBlacklistRetention();
            BlackListRulesCreate();

            // Everything from here on only decides whether to send the notification email and
            // builds it.
            if (!mAbuseNotificationEnabled)
                return;

            // only notify for the configured countries
            if (mAbuseNotificationCountryCodes.Trim() != "")
            {
                // The configured codes are upper-cased, but the looked-up code is compared as
                // returned. For example, "us;ca" becomes the list US and CA.
                string xCountryCode = mDB.LookupCountryCode(pIPAddress);
                List<string> xCountryCodes = new List<string>(mAbuseNotificationCountryCodes.Trim().ToUpper().Split(';'));
                if (!xCountryCodes.Contains(xCountryCode))
                    return;
            }

            // Takes the newest failed logons for this address, at most the threshold count; these
            // are listed in the email and checked against the ignored usernames.
            xDT = mDB.GetCannedTable("SELECT log_timestamp, message, username FROM log WHERE ip_address = " + cDBFuncs.GetSQLString(pIPAddress)
                + " AND log_type = " + ((int)eLogType.Failed_Logon).ToString() + " ORDER BY log_timestamp DESC LIMIT " + mAutoAddFailedLogonCount.ToString());

            // no notification when all attempts used one of the ignored usernames
            if (mAbuseNotificationIgnoreUsernames.Trim() != "")
            {
                // Stays non-empty only when every fetched row has the same username; a single
                // differing name clears it and the email is sent.
                string xUsername = "";
                if (xDT.Rows.Count > 0)
                    xUsername = xDT.Rows[0]["username"].ToString();
                foreach (DataRow xRow in xDT.Rows)
                {
                    if (xUsername != xRow["username"].ToString())
                    {
                        xUsername = "";
                        break;
                    }
                }
                // For example, five attempts all as "administrator" with an ignore list
                // "administrator;guest" send no email, while mixed usernames always do.
                if (xUsername != "" && cMisc.ListContainsStrNC(new List<string>(mAbuseNotificationIgnoreUsernames.Trim().Split(';')), xUsername))
                    return;
            }

            // The server description is added in parentheses only when it is not empty.
            string xSubject = "RDP Shield - IP address blacklisted" + (mServerDescription != "" ? " (" + mServerDescription + ")" : "");
            // Values that go into the HTML body are HTML-encoded, and the address is also
            // URL-escaped inside the whois link.
            string xBody = "IP address " + WebUtility.HtmlEncode(pIPAddress) + " was blacklisted at " + DateTime.Now.ToString() + ".<br><br>";
            string xCountry = mDB.LookupCountryName(pIPAddress);
            // An address with no country name shows "?" in the email.
            if (xCountry == "")
                xCountry = "?";
            xBody = xBody + "Country: " + WebUtility.HtmlEncode(xCountry);
            string xARIN = WebUtility.HtmlEncode("https://whois.arin.net/rest/ip/" + Uri.EscapeDataString(pIPAddress));
            xBody = xBody + "<br>Whois: <a href=\"" + xARIN + "\">" + xARIN + "</a>";
            xBody += "<br><br>Most recent failed logons:<br>";
            foreach (DataRow xRow in xDT.Rows)
            {
                // Each failed logon becomes one line with its timestamp, message and username,
                // newest first.
                xBody = xBody + cDBFuncs.ToDateTime(xRow["log_timestamp"]).ToString("yyyyMMdd HH:mm:ss") + " - " + WebUtility.HtmlEncode(xRow["message"].ToString()) + " - " + WebUtility.HtmlEncode(xRow["username"].ToString()) + "<br>";
            }

            // SendEmail checks the enabled flag again and sends to each configured recipient.
            SendEmail(xSubject, xBody);
        }

        // clean out table. put in logs any entries we haven't logged yet
        private bool CheckBlacklistRetention()
        {
            // nothing configured
            if (mBlacklistKeepIPsInListFor_Mins <= 0) return false;

            // Set when at least one row is released, so callers rebuild firewall rules only when
            // something changed.
            bool xRtn = false;
            // Entries whose update_timestamp is before now minus the retention are expired. For
            // example, 1440 minutes releases rows that were last updated more than a day ago.
            DateTime xLogTimeLessThan = DateTime.Now.AddMinutes(mBlacklistKeepIPsInListFor_Mins * -1);

            // get old IPs in blacklist that need untracked
            DataTable xData = mDB.GetCannedTable("SELECT * FROM blacklisted_ip WHERE update_timestamp < "
                    + cDBFuncs.GetSQLTimeStamp(xLogTimeLessThan) + ";");

            // remove from DB
            List<string> xKeepIPCountries = cMisc.StringToList(mBlacklistKeepIPsInCountryCodes, ';');
            // With an empty country list every expired row is released; otherwise an expired row
            // whose country code is not in the list stays blacklisted.
            foreach (DataRow xRow in xData.Rows)
            {
                // no country codes configured, or the IP's country code is in the list
                if (xKeepIPCountries.Count == 0 || cMisc.ListContainsStrNC(xKeepIPCountries, cDBFuncs.ToString(xRow["country_code"])))
                {
                    // remove from db
                    mDB.ExecSQL("DELETE FROM blacklisted_ip WHERE id = " + xRow["id"].ToString());

                    // log the release, so failed logons before it no longer count
                    LogEvent(eLogType.UnBlacklisted, eMsg.UnBlacklisted, xRow["ip_address"].ToString(), "");

                    // The UnBlacklisted entry written just above is what HandleFailedLogon uses as
                    // the new start for counting this address.
                    xRtn = true;
                }
            }

            // True only if at least one row was deleted in this pass.
            return xRtn;
        }

        #region RETURN BLACKLISTED IPS
        // reload the windows firewall blacklist rules from the database
        private void BlackListRulesCreate()
        {
            // add them
            DataTable xDT = mDB.GetCannedTable("SELECT ip_address FROM blacklisted_ip;");

            // load them
            List<string> xAddresses = new List<string>();
            // Every address in the table goes into one list, and the firewall manager receives the
            // whole list at once.
            foreach (DataRow xRow in xDT.Rows)
                xAddresses.Add(xRow["ip_address"].ToString());
            
            // refresh
            mFWM.CreateIPBlacklistRules(xAddresses, mFirewallLogMaxKiloBytes);

            // log
            LogEvent(eLogType.System, eMsg.IPBlocklistRulesReloaded, "", "");
        }

        #endregion 

        // sync the country block rules in the firewall with the blocked countries in the database
        private void BlockCountryRulesCreate()
        {
            // The firewall's current country rules are compared against the distinct country codes
            // in blocked_location in both directions.
            List<string> xBlockedCountries = mFWM.GetBlockedCountries();
            DataTable xDT = mDB.GetCannedTable("SELECT DISTINCT(country_code) FROM blocked_location;");
            foreach (DataRow xRow in xDT.Rows)
            {
                // Only countries without existing rules get rules created here; a country that is
                // already blocked keeps its existing rules.
                string xCountryCode = xRow["country_code"].ToString();

                // it's not already blocked - block it
                if (!xBlockedCountries.Contains(xCountryCode))
                {
                    // Every stored range for the country is turned into a "start-end" string for
                    // the firewall rules.
                    DataTable xRangesDT = mDB.GetCannedTable("SELECT start_ip, end_ip FROM ip_iptodomain WHERE country_code = " + cDBFuncs.GetSQLString(xCountryCode) + ";");

                    // Each range becomes one entry such as start_ip followed by a hyphen and
                    // end_ip.
                    List<string> xIpsToBlock = new List<string>();
                    foreach (DataRow xRangeRow in xRangesDT.Rows)
                        xIpsToBlock.Add(xRangeRow["start_ip"]?.ToString() + "-" + xRangeRow["end_ip"]?.ToString());

                    // Rules are created per country code with the configured firewall log size.
                    mFWM.CreateBlockCountryRules(xCountryCode, xIpsToBlock, mFirewallLogMaxKiloBytes);
                }

            }

            // check for not blocked - unblock
            foreach (string xCode in xBlockedCountries)
            {
                // no longer blocked in the database - remove the rules
                if (xDT.Select("country_code = '" + xCode + "'").Length == 0)
                {
                    // A country that has firewall rules but no longer appears in blocked_location
                    // loses its rules.
                    mFWM.RemoveBlockedCountryRules(xCode);
                }
            }

            // log
            LogEvent(eLogType.System, eMsg.IPBlocklistCountryRulesReloaded, "", "");

        }

        // send the notification email to each configured address
        private void SendEmail(string pSubject, string pBody)
        {
            // The flag is checked here as well as in BlacklistIP, so any caller is blocked when
            // notifications are off.
            if (!mAbuseNotificationEnabled) return;

            // Empty items, for example from a trailing semicolon, are removed before the count is
            // checked.
            List<string> xAddresses = new List<string>(mAbuseNotificationSendToEmails.Split(';'));
            cMisc.RemoveEmpty(xAddresses);
            // No usable recipient is logged as one error and nothing is sent.
            if (xAddresses.Count == 0)
            {
                LogEvent(eLogType.Error, eMsg.NoNotificationEmail, "", "");
                return;
            }

            // An invalid address is logged and skipped without stopping delivery to the others.
            foreach (string xAddress in xAddresses)
            {
                if (!cString.ValidateEmail(xAddress))
                {
                    LogEvent(eLogType.Error, "Invalid notification email address '" + xAddress + "' - not sent", "", "");
                }
                else
                {
                    // A separate mail object is built for each recipient from the SMTP settings
                    // loaded by SettingsLoad.
                    cSimpleSendEmail xMail = new cSimpleSendEmail(mSMTPHost, mSMTPUseAuthentication, mSMTPUserName, mSMTPPassword);
                    xMail.SmtpUseSSL = mSMTPUseSSL;
                    xMail.SmtpPort = mSMTPPort;
                    xMail.SenderAddress = mFromEmail;
                    xMail.SenderName = "RDP Shield";
                    // The result is logged per recipient, and a failure logs the mail object's
                    // ShortError.
                    if (xMail.SendHTMLEmail(xAddress, pSubject, pBody))
                    {
                        LogEvent(eLogType.System, "Notification email sent to '" + xAddress + "'", "", "");
                    }
                    else
                    {
                        LogEvent(eLogType.Error, "Notification email failed: " + xMail.ShortError, "", "");
                    }
                }
            }
        }

        #region EVENT WATCHER
        // timer - release blacklisted IPs past retention and reload the rules
        private void EventWatcherTimeout(Object source, ElapsedEventArgs e)
        {
            // Runs every two minutes; the firewall rules are rebuilt only when
            // CheckBlacklistRetention released at least one address.
            if (CheckBlacklistRetention())
            {
                BlackListRulesCreate();
            }
        }

        /// <summary>
        /// The watcher and the timer are both created here, so OnStart calls this after the
        /// settings and firewall rules are ready.
        /// </summary>
        private void EventWatcherCreate()
        {
            // events
            EventLogQuery xEventsQuery = new EventLogQuery("Security", PathType.LogName, "*[System/EventID=4624 or System/EventID=4625]");
            // The query matches Security log events 4624 (successful logon) and 4625 (failed
            // logon); each new match raises EventRecordWritten.
            mWatcher = new EventLogWatcher(xEventsQuery);
            mWatcher.EventRecordWritten += new EventHandler<EventRecordWrittenEventArgs>(DetectLogonEvent_Handler);
            // Delivery of new records starts only once Enabled is set.
            mWatcher.Enabled = true;

            // timer
            mCheckBlacklistRetentionTimer = new System.Timers.Timer();
            // The interval is in milliseconds, so 120000 means the retention check runs every two
            // minutes.
            mCheckBlacklistRetentionTimer.Interval = 120000;
            mCheckBlacklistRetentionTimer.Elapsed += new ElapsedEventHandler(EventWatcherTimeout);
            mCheckBlacklistRetentionTimer.Start();
        }

        /// <summary>
        /// Each matching record's XML goes through HandleEventXML; any exception is caught and its
        /// message logged, so one bad record does not leave the callback.
        /// </summary>
        private void DetectLogonEvent_Handler(object sender, EventRecordWrittenEventArgs e)
        {
            try
            {
                // The record's own XML is the only input HandleEventXML needs.
                string xContent = e.EventRecord.ToXml();
                HandleEventXML(xContent);
            }
            catch (Exception Ex)
            {
                LogEvent(eLogType.Error, Ex.Message, "", "");
                return;
            }
        }

        #endregion

        #region EVENT-XML PROCESS

        /// <summary>
        /// Only the debug log uses this; it parses the event XML and returns it indented with two
        /// spaces and CRLF line breaks.
        /// </summary>
        private string FixXML(string pXML)
        {
            // add xml declaration
            pXML = "<?xml version=\"1.0\" encoding=\"utf-16\"?>" + pXML.Trim();

            // GET the document pretty-printed
            XmlDocument doc = new XmlDocument();
            // With no resolver, parsing does not fetch anything outside the string.
            doc.XmlResolver = null;
            // Parsing throws on malformed XML, and HandleEventXML does not catch it, so the
            // exception reaches the watcher callback.
            doc.LoadXml(pXML);
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                ConformanceLevel = ConformanceLevel.Auto,
                Indent = true,
                IndentChars = "  ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace
            };
            // The writer must be disposed before the builder is read so that all output is flushed
            // into it.
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                doc.Save(writer);
            }

            return (sb.ToString());
        }

        /// <summary>
        /// Flattens one logon event into a key/value dictionary, checks the event ID, logon type
        /// and required fields, and resolves the source address. Successful logons can only be
        /// logged; failed logons go on to HandleFailedLogon.
        /// </summary>
        private void HandleEventXML(string pEventResult)
        {
            // In debug mode each raw event is written to debug.log in pretty-printed form before
            // it is processed.
            if (DEBUG_MODE)
            {
                using (cLogFile logFile = new cLogFile(Path.Combine(mDataFolder, "debug.log"), cLogFile.eLogOrder.InsertBlockAtTop, false, 16777216))
                {
                    logFile.LogWithDivider("Event:" + DateTime.Now.ToString());
                    logFile.Log(FixXML(pEventResult));
                }
            }

            // Keys come from XmlNodeToDictionary: element names, attribute names and the Name
            // attribute of Data elements, such as EventID, SystemTime, IpAddress and
            // TargetUserName.
            Dictionary<string, string> xAttributes = new Dictionary<string, string>();

            using (StringReader s = new StringReader(pEventResult))
            {
                using (XmlTextReader reader = new XmlTextReader(s))
                {
                    // Namespace processing is off and DTDs are prohibited while the event XML is
                    // parsed.
                    reader.Namespaces = false;
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(reader);
                    XmlNodeToDictionary(xmlDoc.DocumentElement, xAttributes);
                }
            }

            // A record without an EventID is logged as an error and skipped.
            if (!xAttributes.ContainsKey("EventID"))
            {
                LogEvent(eLogType.Error, eMsg.IgnoringLogEntry_MissingEventID, "", "");
                return;
            }

            // LogonType and TargetUserName are read here with the indexer, before their
            // ContainsKey checks further down.
            int xEventID = cDBFuncs.ToInt(xAttributes["EventID"]);
            int xLogonType = cDBFuncs.ToInt(xAttributes["LogonType"]);
            string xUsername = cDBFuncs.ToString(xAttributes["TargetUserName"]).Trim();

            // exclude logon attempts for these reasons
            if (xEventID != (int)eLogonEventID.EventID_Success && xEventID != (int)eLogonEventID.EventID_Failed)
            {
                // Only event IDs that match the logon success or failure values go further; any
                // other ID is logged and skipped.
                LogEvent(eLogType.Error, eMsg.IgnoringLogEntry_EventID0 + "EventID=" + xEventID.ToString() + eMsg.IgnoringLogEntry_EventID1, "", "");
                return;
            }

            // Successful logons are kept only for types 2, 10 and 11 (interactive, remote
            // interactive and cached interactive), and logons by the System account are dropped.
            if (xEventID == (int)eLogonEventID.EventID_Success)
            {
                // only interactive, remote interactive and cached interactive logons
                switch (xLogonType)
                {
                    case 2:
                    case 10:
                    case 11:
                        break;

                    default:
                        return;
                }

                // The comparison ignores case, so "SYSTEM" and "system" are both skipped.
                if (string.Compare(xUsername, "System", true) == 0) return;
            }

            // time created should always exist
            if (!xAttributes.ContainsKey("SystemTime"))
            {
                // Each missing field below is logged with the event ID and the field name, and the
                // event is skipped.
                LogEvent(eLogType.Error, eMsg.IPAddressNotFound + xEventID.ToString() + "; SystemTime not found", "", "");
                return;
            }

            // IP addresses should always exist
            if (!xAttributes.ContainsKey("IpAddress"))
            {
                LogEvent(eLogType.Error, eMsg.IPAddressNotFound + xEventID.ToString() + "; IpAddress not found", "", "");
                return;
            }

            if (!xAttributes.ContainsKey("TargetUserName"))
            {
                LogEvent(eLogType.Error, eMsg.IPAddressNotFound + xEventID.ToString() + "; TargetUserName not found", "", "");
                return;
            }

            if (!xAttributes.ContainsKey("LogonType"))
            {
                LogEvent(eLogType.Error, eMsg.IPAddressNotFound + xEventID.ToString() + "; LogonType not found", "", "");
                return;
            }

            DateTime xTimeCreated = cDBFuncs.ToDateTime(xAttributes["SystemTime"]);
            // A year of 1900 from the conversion is treated as an unreadable SystemTime, and the
            // event is skipped.
            if (xTimeCreated.Year == 1900)
            {
                LogEvent(eLogType.Error, eMsg.IPAddressNotFound + xEventID.ToString() + "; TimeCreated=" + xAttributes["SystemTime"], "", "");
                return;
            }

            // These two are read only after the ContainsKey checks above.
            string xTargetUserName = xAttributes["TargetUserName"];
            string xIPAddress = xAttributes["IpAddress"];

            // Brackets and spaces are stripped from both ends of the address.
            xIPAddress = xIPAddress.Trim(new char[] { '[', ']', ' ' });

            // More than one colon is treated as an IPv6 address, which is logged and skipped; a
            // single colon is left for the check below.
            if (cString.StrCount(xIPAddress, ':') > 1)
            {
                LogEvent(eLogType.Error, eMsg.IPAddressNotFound + xEventID.ToString() + eMsg.IPv6NotYetSupported + xIPAddress, xIPAddress, xTargetUserName);
                return;
            }
            
            // if it's not an IP4 address, look it up in the filtering platform connection events
            if (!cString.ValidateIPAddress(xIPAddress))
            {
                // When the field does not hold a valid IPv4 address, the address is looked up
                // among connection events near the logon's SystemTime.
                string xLookup = GetIPAddressFromPrcEvents(xTimeCreated);
                if (xLookup != "")
                {
                    xIPAddress = xLookup;      // success
                }
                else
                {
                    // An address that cannot be resolved is logged with the original value and the
                    // event is dropped.
                    LogEvent(eLogType.Error, eMsg.IPAddressNotFound + xEventID.ToString() + eMsg.CouldNotLocateFailedLogon + xIPAddress, xIPAddress, xTargetUserName);
                    return;
                }
            }

            // handle in whitelist
            if (xEventID == (int)eLogonEventID.EventID_Success)
            {
                // Successful logons are only logged here, marked with Whitelist when the address
                // is already whitelisted; nothing is added to the whitelist and nothing is
                // counted.
                if (mWhiteListSuccessfulLogon)
                {
                    bool xWhitelisted = mDB.IsIPWhiteListed(xIPAddress);
                    LogEvent(eLogType.Successful_Logon, eMsg.WhitelistSuccessfulLogon
                        + (xWhitelisted ? eLogType.Whitelist.ToString() : "") + ");" + eMsg.LogonTypeLabel 
                        + xLogonType.ToString() + ";" + eMsg.UsernameLabel + xUsername + ".", xIPAddress, xTargetUserName);
                }

                // A successful logon always ends here, whether or not it was logged.
                return;
            }

            // it's an failed login, not successful attempt if we get here
            HandleFailedLogon(xIPAddress, xTargetUserName, xLogonType, xUsername);

        }

        // scan until tick mark +/- 1 second matches. loop backwards starting at event where we find tick total > passed tick. used to manage kerberos failed logins that have no ip address
        private string GetIPAddressFromPrcEvents(DateTime pTimeCreated)
        {
            // filter:  EventID=5156
            EventLogQuery xEventsQuery = new EventLogQuery("Security", PathType.LogName, "*[System/EventID=5156]");

            // backwards
            xEventsQuery.ReverseDirection = true;

            // Stays null when no record falls inside the one-second window.
            EventRecord xEvent = null;

            // seek in this log filtered by 5156 
            using (EventLogReader xEventsReader = new EventLogReader(xEventsQuery))
            {
                // scan back until tick mark is < passed-in tick mark
                EventRecord xEventFromLog = xEventsReader.ReadEvent();
                // For example, with a logon at 10:00:05.300, records at 10:00:06 are skipped, a
                // record at 10:00:04.900 is taken, and a first earlier record at 10:00:03 ends the
                // search with nothing found.
                while (xEventFromLog != null)
                {
                    // A record without a creation time ends the search with an empty result and an
                    // error log entry.
                    if (!xEventFromLog.TimeCreated.HasValue)
                    {
                        LogEvent(eLogType.Error, eMsg.CouldNotLocateEventTimeCreatedProperty, "", "");
                        return String.Empty;  // not found
                    }

                    // keep reading until we find the date we need
                    if (xEventFromLog.TimeCreated.Value > pTimeCreated)
                    {
                        // Records newer than the logon are passed over by reading the next, older
                        // one.
                        xEventFromLog = xEventsReader.ReadEvent();
                        continue;
                    }
                    else
                    {
                        // anything older than this should be scrapped
                        if (xEventFromLog.TimeCreated.Value.AddSeconds(1) < pTimeCreated)
                            break;

                        // found one - done
                        xEvent = xEventFromLog;
                        // Because records are read newest first, the first one at or before the
                        // logon time is the closest, so the search stops there.
                        break;
                    }
                }
            }

            // extract IP if present
            string xRemoteIP = "";
            // A diagnostic text that is written only in debug mode.
            string xMessage = "";

            if (xEvent == null)
            {
                // The search found no record in the window, so the returned address stays empty.
                xMessage = "DEBUG: row search failed. No log row at or before " + pTimeCreated.ToString();
            }
            else
            {
                // xml to dictionary
                Dictionary<string, string> xPRCEventAttributes = new Dictionary<string, string>();
                // The matched record is flattened the same way as the logon event.
                using (StringReader s = new StringReader(xEvent.ToXml()))
                {
                    using (XmlTextReader xmlReader = new XmlTextReader(s))
                    {
                        xmlReader.Namespaces = false;
                        xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(xmlReader);
                        XmlNodeToDictionary(xmlDoc.DocumentElement, xPRCEventAttributes);
                    }
                }

                // When both fields are present, DestAddress wins because it is assigned second.
                if (xPRCEventAttributes.ContainsKey("SourceAddress"))
                    xRemoteIP = xPRCEventAttributes["SourceAddress"];
                if (xPRCEventAttributes.ContainsKey("DestAddress"))
                    xRemoteIP = xPRCEventAttributes["DestAddress"];

                // Brackets and spaces are trimmed the same way as in HandleEventXML.
                xRemoteIP = xRemoteIP.Trim(new char[] { '[', ']', ' ' });
                // The address stays empty when neither field was present or the value held only
                // brackets or spaces.
                if (xRemoteIP == "")
                {
                    xMessage = "DEBUG: PRC row id:" + xEvent.Id.ToString() + " - no Source or Dest Addr";
                }
                else if (cString.StrCount(xRemoteIP, ':') > 1)
                {
                    // A value with more than one colon only produces a debug message here; the
                    // value itself is returned unchanged.
                    xMessage = "DEBUG: PRC row id:" + xEvent.Id.ToString() + " - Source or Dest Addr is IPv6";
                }
                else if (cString.StrCount(xRemoteIP, ':') == 1)
                {
                    // followed by port number - remove
                    xRemoteIP = xRemoteIP.Substring(0, xRemoteIP.IndexOf(":"));
                    // A single colon is read as address:port, so only the part before it is kept.
                    xMessage = "DEBUG: PRC row id:" + xEvent.Id.ToString() + " - Remove Port - Address=" + xRemoteIP;
                }
            }

            // DEBUG
            if (DEBUG_MODE && xMessage != "")
            {
                // Debug messages go to a separate debug-prc.log in the data folder.
                using (cLogFile logFile = new cLogFile(Path.Combine(mDataFolder, "debug-prc.log"), cLogFile.eLogOrder.InsertBlockAtTop, false, 16777216))
                {
                    logFile.LogDT(xMessage);
                }
            }

            // An empty string tells HandleEventXML that no address was found.
            return xRemoteIP;
        }

        // convert xml to dictionary
        private void XmlNodeToDictionary(XmlNode n, Dictionary<string, string> d)
        {
            // eg <Data Name='TargetUserName'>username</Data>
            if (n is XmlText)
            {
                // attribute name will be in the XmlText parent node's attribute collection
                // corresponding to the node manipulated on the previous recursion
                string xKey = n.ParentNode.Name;
                // A text node inside a Data element is keyed by that element's Name attribute, so
                // a Data element named IpAddress becomes the key IpAddress; without that attribute
                // the parent element's name is used, as for EventID.
                foreach (XmlAttribute x in n.ParentNode.Attributes)
                {
                    if (x.Name == "Name")
                    {
                        xKey = x.Value;
                        break;
                    }
                }

                // Only this text node is stored; siblings of a text node are not visited from
                // here.
                d.Add(xKey, ((XmlText)n).Value);
            }

            // n is XmlElement, n.ChildNodes will (probably) contain a single XmlText obj, and (possibly) other XmlElements
            // each XmlElement will contain probably a single XmlText obj and (possibly) other XmlElements
            // every parent XmlElement's attribute collection will contain a name="" attribute for its child XmlElement node
            else if (n is XmlElement)
            {
                // Attributes become their own entries, so the SystemTime attribute of TimeCreated
                // becomes the key SystemTime; a Name attribute is skipped because it serves as a
                // key for text nodes.
                if (((XmlElement)n).HasAttributes)
                {
                    foreach (XmlAttribute x in n.Attributes)
                    {
                        if (x.Name == "Name") continue;
                        d.Add(x.Name, x.Value);
                    }
                }

                // recursion level 1: descend to child nodes
                if (n.HasChildNodes)
                {
                        // Only the first child is passed down; the NextSibling step at that level
                        // reaches the remaining element children.
                        XmlNodeToDictionary(n.FirstChild, d);
                }

                // recursion level 2
                // once the child nodes are processed, move to any sibling nodes
                // after determining a child node is an element, processing any children, and moving on to any siblings,
                // we can back up the parent nodes quickly with no activity at each level (both ParentNode and nextSibling
                // will be both null in turn)
                if (n.NextSibling != null)
                {
                    // Siblings are handled through recursion, so a deeply nested or very long
                    // sibling chain deepens the call stack.
                    XmlNodeToDictionary(n.NextSibling, d);
                }
            }
        }

        #endregion


        #region LOG
        // log helper
        public void LogEvent(eLogType LogType, string Msg, string IPAddress = "", string Username = "")
        {
            // get info country from database
            string xCountrycode = "";
            // The country code is looked up only when an address is given; system and error
            // entries store an empty code.
            if (IPAddress != "")
            {
                xCountrycode = mDB.LookupCountryCode(IPAddress);
            }

            // Each call inserts one row stamped with the current time and the numeric log type
            // from eLogType.
            mDB.ExecSQL("INSERT INTO log (log_timestamp, log_type, message, ip_address, username, country_code)"
                                + " VALUES (" + cDBFuncs.GetSQLTimeStamp(DateTime.Now) + ", " + ((int)LogType).ToString() + ", "
                                + cDBFuncs.GetSQLString(Msg, false) + ", " + cDBFuncs.GetSQLString(IPAddress, false) + ", "
                                + cDBFuncs.GetSQLString(Username, false) + ", " + cDBFuncs.GetSQLString(xCountrycode, false) + ");");

            // cleanup
            if (mMaxLogSize_Days > 0)
            {
                // Pruning runs after every insert. For example, with 30 days, rows older than
                // midnight 30 days ago are deleted.
                DateTime xDate = DateTime.Today.AddDays(mMaxLogSize_Days * -1);
                mDB.ExecSQL("DELETE FROM log WHERE log_timestamp < " + cDBFuncs.GetSQLTimeStamp(xDate));
            }
        }

        #endregion
        /// <summary>
        /// Sets the service name and the container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:Remove unused parameter")]
        protected override void Dispose(bool disposing)
        {
            // Only the component container is disposed here; the watcher is released in OnStop.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
