/*
 * Runs the service end to end through ServiceHost.exe under mono, with a fresh data folder and a
 * temporary work folder per test. Events are appended as XML lines to Security.log. Results are
 * polled from the SQLite database and the netsh state file, because the service acts on its own
 * threads. Commands reach the host on standard input, and Dispose stops it, killing it after ten
 * seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Mono.Data.Sqlite;
using netDumbster.smtp;
using Xunit;

// The service's tasks, each run through the ServiceHost stand-in as the README starts it. The service's
// data folder is fixed, so these tests run one at a time.
[Collection("service")]
public class ServiceTests : IDisposable {
  /// <summary>
  /// The constructor wipes this folder so each test starts without database or settings.
  /// </summary>
  static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RDP Shield");
  readonly string work = Path.Combine(Path.GetTempPath(), "rdp-shield-" + Guid.NewGuid().ToString("N"));
  Process host;

  public ServiceTests() {
    if ( Directory.Exists(DataFolder) ) Directory.Delete(DataFolder, true);
    Directory.CreateDirectory(DataFolder);
    Directory.CreateDirectory(work);
  }

  public void Dispose() {
    if ( host != null && !host.HasExited ) {
      host.StandardInput.WriteLine("stop");
      if ( !host.WaitForExit(10000) ) host.Kill();
    }
    Directory.Delete(work, true);
    Directory.Delete(DataFolder, true);
  }

  void Settings(string ini, int failedLogonCount = 3) {
    // Every General section sets the failed-logon count, three unless given, and a cleanup age of
    // 60 minutes; the ini text is appended, so it may add keys or new sections.
    File.WriteAllText(Path.Combine(DataFolder, "Settings.ini"), "[General]\nAutoAddFailedLogonCount=" + failedLogonCount + "\nCleanupLogonsOlderThan_Mins=60\n" + ini);
  }

  void Start(string args = "", bool waitForStart = true) {
    var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceHost.exe") + "\" " + args) {
      UseShellExecute = false, RedirectStandardInput = true, WorkingDirectory = work };
    info.EnvironmentVariables["EVENTLOG_DIR"] = work;
    info.EnvironmentVariables["NETSH_STATE"] = Netsh;
    host = Process.Start(info);
    // Waiting for the 'Service started' row also ensures the database exists before Scalar is
    // used.
    if ( waitForStart ) WaitFor("SELECT COUNT(*) FROM log WHERE message = 'Service started'");
  }

  string Netsh => Path.Combine(work, "netsh-state.txt");
  /// <summary>
  /// Empty until the file exists, so Contains checks just keep polling.
  /// </summary>
  string NetshState => File.Exists(Netsh) ? File.ReadAllText(Netsh) : "";

  // a Security log event as Windows renders it; a null value leaves its element out
  void Event(int id, string ip, string user = "bob", string logonType = "10", string time = "2026-12-13T10:00:00.300000000Z", string extra = "") {
    // A null drops the element, unlike an empty or "-" value.
    string data(string name, string value) => value == null ? "" : "<Data Name='" + name + "'>" + value + "</Data>";
    File.AppendAllText(Path.Combine(work, "Security.log"), "<Event xmlns='http://schemas.microsoft.com/win/2004/08/events/event'><System>"
      + "<Provider Name='Microsoft-Windows-Security-Auditing'/><EventID>" + id + "</EventID>" + (time == null ? "" : "<TimeCreated SystemTime='" + time + "'/>")
      + "<Channel>Security</Channel></System><EventData>" + data("TargetUserName", user) + data("LogonType", logonType) + data("IpAddress", ip) + extra
      + "</EventData></Event>\n");
  }

  static long Scalar(string sql) {
    // FailIfMissing keeps Scalar from creating the database file; the open throws SqliteException
    // instead, which WaitFor counts as zero.
    using ( var conn = new SqliteConnection("FailIfMissing=True;Data Source=" + Path.Combine(DataFolder, "RDPShield.sqlite")) ) {
      conn.Open();
      using ( var cmd = new SqliteCommand(sql, conn) ) return Convert.ToInt64(cmd.ExecuteScalar());
    }
  }

  // waits until the query counts enough rows; the database may not be there yet
  static void WaitFor(string sql, long count = 1) {
    Func<long> tryScalar = () => { try { return Scalar(sql); } catch ( SqliteException ) { return 0; } };
    // 150 tries of 100 ms give about fifteen seconds; the last query is not caught, so a missing
    // database fails with its exception.
    for ( int i = 0; i < 150 && tryScalar() < count; i++ ) Thread.Sleep(100);
    Assert.True(Scalar(sql) >= count, sql);
  }

  static void WaitForFile(Func<bool> done) {
    for ( int i = 0; i < 150 && !done(); i++ ) Thread.Sleep(100);
    Assert.True(done());
  }

  // events are handled in the order written: a last one from this address shows the rest are done
  void Sentinel() {
    Event(4625, "196.216.2.1", "sentinel");
    WaitFor("SELECT COUNT(*) FROM log WHERE username = 'sentinel'");
  }

  [Fact]
  public void Start_CreatesDatabase_ImportsCountries_AndStopLogs() {
    Start();
    // Six ranges are imported at start, one the RU range whose addresses these tests blacklist.
    Assert.Equal(6, Scalar("SELECT COUNT(*) FROM ip_iptodomain"));
    Assert.Equal(1, Scalar("SELECT COUNT(*) FROM ip_iptodomain WHERE start_ip = '77.88.8.0' AND end_ip = '77.88.8.255' AND country_code = 'RU'"));
    Assert.DoesNotContain("RDP Shield - Blacklist", NetshState);
    host.StandardInput.WriteLine("stop");
    Assert.True(host.WaitForExit(10000));
    Assert.Equal(1, Scalar("SELECT COUNT(*) FROM log WHERE message = 'Service stopped'"));
  }

  [Fact]
  public void FailedLogons_BlacklistTheAddress_ButNotAWhitelistedOne() {
    Settings("");
    Start();
    Scalar("INSERT INTO whitelisted_ip (ip_address) VALUES ('8.8.8.8')");
    // Three failures per address meet the count of 3; the whitelisted address is logged but never
    // blacklisted.
    for ( int i = 0; i < 3; i++ ) {
      Event(4625, "8.8.8.8");
      Event(4625, "77.88.8.1");
    }
    WaitFor("SELECT COUNT(*) FROM blacklisted_ip WHERE ip_address = '77.88.8.1' AND country_code = 'RU'");
    // The tab before the address keeps the match from hitting a longer address ending in it.
    WaitForFile(() => NetshState.Contains("\t77.88.8.1"));
    // a failure inside 20 s of blacklisting is dropped
    Event(4625, "77.88.8.1");
    Sentinel();
    Assert.Equal(3, Scalar("SELECT COUNT(*) FROM log WHERE ip_address = '77.88.8.1' AND log_type = 3"));
    Assert.Equal(3, Scalar("SELECT COUNT(*) FROM log WHERE ip_address = '8.8.8.8' AND log_type = 3 AND message LIKE '%(Whitelist)%' AND country_code = 'US'"));
    Assert.Equal(0, Scalar("SELECT COUNT(*) FROM blacklisted_ip WHERE ip_address = '8.8.8.8'"));
  }

  [Fact]
  public void SuccessfulLogon_InteractiveTypesAreLogged() {
    Settings("WhiteListSuccessfulLogon=1\n");
    Start();
    Event(4624, "8.8.8.8", "alice", "10");
    Event(4624, "8.8.8.8", "alice", "3");
    Event(4624, "8.8.8.8", "SYSTEM", "2");
    Sentinel();
    Assert.Equal(1, Scalar("SELECT COUNT(*) FROM log WHERE log_type = 2 AND ip_address = '8.8.8.8' AND username = 'alice'"));
  }

  [Fact]
  public void UnusableEvents_LeaveAnErrorRowEach() {
    Settings("");
    Start();
    Event(4625, "fe80::1");
    Event(4625, "77.88.8.1", time: null);
    Event(4625, null);
    Event(4625, "77.88.8.1", user: null);
    Event(4625, "77.88.8.1", logonType: null);
    Sentinel();
    Assert.Equal(5, Scalar("SELECT COUNT(*) FROM log WHERE log_type = 1"));
    Assert.Equal(1, Scalar("SELECT COUNT(*) FROM log WHERE log_type = 1 AND message LIKE '%IPv6%'"));
  }

  [Fact]
  public void FailedLogonWithoutAddress_TakesItFromTheConnectionEvent() {
    Settings("");
    Start();
    // This 5156 event is 200 ms before the failure, which has "-" as IpAddress; the expected row
    // takes DestAddress without its port.
    Event(5156, null, null, null, "2026-12-13T10:00:00.100000000Z", "<Data Name='SourceAddress'>10.0.0.5</Data><Data Name='DestAddress'>77.88.8.2:3389</Data>");
    Event(4625, "-");
    Sentinel();
    Assert.Equal(1, Scalar("SELECT COUNT(*) FROM log WHERE log_type = 3 AND ip_address = '77.88.8.2'"));
  }

  [Fact]
  public void Blacklisting_MailsAnAbuseNotice_FilteredByCountryAndUsername() {
    using ( var smtp = SimpleSmtpServer.Start() ) {
      // With a count of 1 each failure blacklists its address, but only the RU address with a
      // username other than admin is mailed; the bad recipient leaves one error row.
      Settings("[Notification_by_Email]\nAbuseNotificationEnabled=1\nAbuseNotificationCountryCodes=ru\nAbuseNotificationIgnoreUsernames=admin\n"
        + "AbuseNotificationSendToEmails=not-an-address;abuse@example.com\nFromEmail=shield@example.com\nSMTPHost=127.0.0.1\nSMTPPort=" + smtp.Configuration.Port + "\n", 1);
      Start();
      Event(4625, "8.8.8.8");
      Event(4625, "77.88.8.3", "admin");
      Event(4625, "77.88.8.1");
      WaitFor("SELECT COUNT(*) FROM log WHERE message LIKE 'Notification email sent%'");
      Assert.Equal(3, Scalar("SELECT COUNT(*) FROM blacklisted_ip"));
      Assert.Equal(1, Scalar("SELECT COUNT(*) FROM log WHERE log_type = 1 AND message LIKE '%not-an-address%'"));
      Assert.Equal(1, smtp.ReceivedEmailCount);
      Assert.Equal("abuse@example.com", smtp.ReceivedEmail[0].ToAddresses[0].Address);
      Assert.Contains("77.88.8.1", smtp.ReceivedEmail[0].MessageParts[0].BodyData);
    }
  }

  [Fact]
  public void Retention_ReleasesOldEntriesOfTheKeptCountries_WithTheConvertedHoursSetting() {
    // At start the service rewrites Settings.ini, dropping this hours key and adding
    // BlacklistKeepIPsInListFor_Days=60.
    Settings("CleanupLogonsMinsOrOlderThan_Hrs=1\nBlacklistKeepIPsInCountryCodes=ru\n", 1);
    Start();
    string settings = File.ReadAllText(Path.Combine(DataFolder, "Settings.ini"));
    Assert.Contains("BlacklistKeepIPsInListFor_Days=60", settings);
    Assert.DoesNotContain("CleanupLogonsMinsOrOlderThan_Hrs", settings);
    string old = DateTime.Now.AddMinutes(-61).ToString("yyyy-MM-dd HH:mm:ss");
    Scalar("INSERT INTO blacklisted_ip (ip_address, update_timestamp, country_code) VALUES ('77.88.8.7', '" + old + "', 'RU'), ('8.8.8.7', '" + old + "', 'US')");
    Event(4625, "114.114.114.114");
    WaitFor("SELECT COUNT(*) FROM log WHERE log_type = 5 AND ip_address = '77.88.8.7'");
    Assert.Equal(0, Scalar("SELECT COUNT(*) FROM blacklisted_ip WHERE ip_address = '77.88.8.7'"));
    // The released RU entry is gone, while the US entry stays in the rule before the new address.
    WaitForFile(() => NetshState.Contains("\t8.8.8.7,114.114.114.114"));
  }

  [Fact]
  public void CustomCommands_ReloadSettingsRulesAndCountries_AndWhitelistLastFailedLogon() {
    Settings("");
    Start();
    Scalar("INSERT INTO blocked_location (country_code) VALUES ('RU'), ('NL')");
    // After 130 each blocked_location row gets a country rule, RU with its imported range;
    // removing NL and sending 130 again drops its rule.
    host.StandardInput.WriteLine("130");
    WaitForFile(() => NetshState.Contains("RDP Shield - Country RU\tin\tblock\t77.88.8.0-77.88.8.255") && NetshState.Contains("Country NL"));
    Scalar("DELETE FROM blocked_location WHERE country_code = 'NL'");
    host.StandardInput.WriteLine("130");
    WaitForFile(() => !NetshState.Contains("Country NL"));
    Scalar("INSERT INTO blacklisted_ip (ip_address, update_timestamp) VALUES ('200.160.0.9', '2026-01-01 00:00:00')");
    host.StandardInput.WriteLine("129");
    WaitForFile(() => NetshState.Contains("\t200.160.0.9"));
    Settings("WhiteListSuccessfulLogon=1\n");
    // The final wait expects a successful-logon row, which only the rewritten settings ask for.
    host.StandardInput.WriteLine("128");
    File.WriteAllText(Path.Combine(DataFolder, "whitelist_ip.txt"), "193.0.0.9");
    host.StandardInput.WriteLine("131");
    WaitFor("SELECT COUNT(*) FROM whitelisted_ip WHERE ip_address = '193.0.0.9'");
    Event(4624, "8.8.8.8", "alice");
    WaitFor("SELECT COUNT(*) FROM log WHERE log_type = 2");
  }

  [Fact]
  public void StartWithWhitelistLast_WhitelistsTheAddress() {
    Settings("", 1);
    // The file ends in CRLF, so the address must be read without it.
    File.WriteAllText(Path.Combine(DataFolder, "whitelist_ip.txt"), "193.0.0.9\r\n");
    Start("-whitelist_last");
    WaitFor("SELECT COUNT(*) FROM whitelisted_ip WHERE ip_address = '193.0.0.9'");
    Assert.Equal(0, Scalar("SELECT COUNT(*) FROM log WHERE log_type = 3"));
    Assert.Equal(0, Scalar("SELECT COUNT(*) FROM blacklisted_ip"));
  }

  [Fact]
  public void FirewallOff_LogsTheErrorAndStops() {
    // A state file with the firewall off makes the service log an error and stop before 'Service
    // started', so the host exits by itself.
    File.WriteAllText(Netsh, "state=off\n");
    Start(waitForStart: false);
    Assert.True(host.WaitForExit(15000));
    Assert.Equal(1, Scalar("SELECT COUNT(*) FROM log WHERE log_type = 1 AND message LIKE '%firewall%'"));
    Assert.Equal(0, Scalar("SELECT COUNT(*) FROM log WHERE message = 'Service started'"));
  }

  [Fact]
  public void DebugMode_WritesEventXml_AndOldLogRowsArePruned() {
    Settings("DebugMode=1\nMaxLogSize_Days=2\n");
    Start();
    // This row is far older than MaxLogSize_Days=2, so it must be pruned by the time the sentinel
    // is handled.
    Scalar("INSERT INTO log (log_timestamp, log_type, message) VALUES ('2020-01-01 00:00:00', 0, 'old')");
    Sentinel();
    Assert.Equal(0, Scalar("SELECT COUNT(*) FROM log WHERE message = 'old'"));
    Assert.Contains("    <EventID>4625</EventID>", File.ReadAllText(Path.Combine(DataFolder, "debug.log")));
  }
}
