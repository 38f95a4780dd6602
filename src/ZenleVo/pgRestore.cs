/*
 * A component that runs the PostgreSQL pg_restore tool. Its properties hold the connection
 * settings and on/off switches. Restore turns them into a command line and starts pg_restore from
 * ExeFolder with no window. While it runs, every stdout and stderr line is gathered and passed to
 * OnUpdateMessage. After the process exits, the lines are written to a log file. The password goes
 * in through the environment, and Restore blocks its caller until the process exits.
 */
namespace ZenleVo {
  using System.Diagnostics;
  using System.ComponentModel;

  public partial class pgRestore : Component {
    private bool optionClean;
    private bool optionCreate;
    private bool optionDataOnly;
    private bool optionDisableTriggers;
    private bool optionExitOnError;
    private bool optionNoOwner;
    private bool optionNoPrivileges;
    private bool optionSchemaOnly;
    private bool optionVerbose;
    private string databaseName;
    private eRestoreFormat format;
    private string host;
    private string exeFolder;
    private string password;
    private int port;
    private string schema;
    private string superUsername;
    private string username;
    public enum eRestoreFormat {
      TarArchive,
      Custom
    }

    /// <summary>
    /// Invoked from the process's output-reading threads, not the UI thread, so handlers that touch
    /// controls must marshal back to the UI.
    /// </summary>
    public UpdateMessage OnUpdateMessage;
    public delegate void UpdateMessage(string Message);
    /// <summary>
    /// The process from the most recent Restore call; Dispose releases it.
    /// </summary>
    private Process process;
    private IContainer components;

    public pgRestore() {
      InitializeComponent();
    }

    /// <summary>
    /// Adding itself to the container lets the container dispose this component along with it.
    /// </summary>
    public pgRestore(IContainer container) {
      ///
      /// Required for Windows.Forms Class Composition Designer support
      ///
      container.Add(this);
      InitializeComponent();
    }

    public string DatabaseName {
      get { return databaseName; }
      set { databaseName = value; }
    }

    public eRestoreFormat Format {
      get { return format; }
      set { format = value; }
    }

    public string Host {
      get { return host; }
      set { host = value; }
    }

    public string ExeFolder {
      get { return exeFolder; }
      set { exeFolder = value; }
    }

    public string Password {
      get { return password; }
      set { password = value; }
    }

    public int Port {
      get { return port; }
      set { port = value; }
    }

    public string Schema {
      get { return schema; }
      set { schema = value; }
    }

    public string SuperUsername {
      get { return superUsername; }
      set { superUsername = value; }
    }

    public string Username {
      get { return username; }
      set { username = value; }
    }

    public bool OptionClean {
      get { return optionClean; }
      set { optionClean = value; }
    }

    public bool OptionCreate {
      get { return optionCreate; }
      set { optionCreate = value; }
    }

    public bool OptionDataOnly {
      get { return optionDataOnly; }
      set { optionDataOnly = value; }
    }

    public bool OptionDisableTriggers {
      get { return optionDisableTriggers; }
      set { optionDisableTriggers = value; }
    }

    public bool OptionExitOnError {
      get { return optionExitOnError; }
      set { optionExitOnError = value; }
    }

    public bool OptionNoOwner {
      get { return optionNoOwner; }
      set { optionNoOwner = value; }
    }

    public bool OptionNoPrivileges {
      get { return optionNoPrivileges; }
      set { optionNoPrivileges = value; }
    }

    public bool OptionSchemaOnly {
      get { return optionSchemaOnly; }
      set { optionSchemaOnly = value; }
    }

    public bool OptionVerbose {
      get { return optionVerbose; }
      set { optionVerbose = value; }
    }

    public void Restore(string FromFileName, string LogFileName) {
      var args = new System.Text.StringBuilder();
      void Add(string name, string value) {
        // Null or empty values are skipped entirely; others go in quotes, so Add("-U", "admin")
        // appends -U "admin" and a trailing space.
        if ( !string.IsNullOrEmpty(value) ) args.Append(name).Append(" \"").Append(value).Append("\" ");
      }
      Add("-h", host);
      // A port of zero or less is omitted, so pg_restore falls back to its default.
      if ( port > 0 ) Add("-p", port.ToString());
      Add("-U", username);
      Add("-d", databaseName);
      // The format is always passed: TarArchive gives -F t and every other value gives -F c.
      args.Append(format == eRestoreFormat.TarArchive ? "-F t " : "-F c ");
      Add("-n", schema);
      Add("-S", superUsername);
      // switches and on are parallel arrays matched by index, so a new option must go at the same
      // position in both.
      string[] switches = { "clean", "create", "data-only", "disable-triggers", "exit-on-error", "no-owner", "no-privileges", "schema-only", "verbose" };
      bool[] on = { optionClean, optionCreate, optionDataOnly, optionDisableTriggers, optionExitOnError, optionNoOwner, optionNoPrivileges, optionSchemaOnly, optionVerbose };
      for ( int i = 0; i < switches.Length; i++ ) {
        if ( on[i] ) args.Append("--").Append(switches[i]).Append(' ');
      }
      // The archive path comes last and is quoted so paths with spaces stay one argument.
      args.Append('"').Append(FromFileName).Append('"');

      process = new Process();
      // The bare name "pg_restore" is joined to ExeFolder; UseShellExecute must be false for
      // output redirection and environment variables to work.
      process.StartInfo = new ProcessStartInfo(System.IO.Path.Combine(exeFolder, "pg_restore"), args.ToString()) {
        UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true
      };
      // The password goes in through the environment, never on the command line.
      if ( password != null ) process.StartInfo.EnvironmentVariables["PGPASSWORD"] = password;
      var log = new System.Collections.Generic.List<string>();
      DataReceivedEventHandler received = (sender, e) => {
        // A null line marks the end of that stream and is not logged.
        if ( e.Data == null ) return;
        // Stdout and stderr events can fire at the same time on different threads, so the lock
        // guards the list and serialises OnUpdateMessage calls.
        lock ( log ) {
          log.Add(e.Data);
          OnUpdateMessage?.Invoke(e.Data);
        }
      };
      process.OutputDataReceived += received;
      process.ErrorDataReceived += received;
      process.Start();
      // Both streams are read asynchronously after Start, so neither pipe can fill up and stall
      // the child while the other is being read.
      process.BeginOutputReadLine();
      process.BeginErrorReadLine();
      // The parameterless WaitForExit also waits for the asynchronous output handlers to finish,
      // so the log is complete before it is written.
      process.WaitForExit();
      // The log holds stdout and stderr lines interleaved in arrival order and is written whatever
      // the exit code.
      System.IO.File.WriteAllLines(LogFileName, log);
    }

    protected override void Dispose(bool disposing) {
      if ( disposing ) {
        components?.Dispose();
        process?.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      components = new Container();
    }
  }
}
