namespace ZenleVo {
  using System.Diagnostics;
  using System.ComponentModel;
  using System.Runtime.CompilerServices;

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
    /// <summary>
    /// TarArchive and Custom name the backup file formats the restore accepts.
    /// </summary>
    public enum eRestoreFormat {
      TarArchive,
      Custom
    }

    /// <summary>
    /// Public delegate field: any caller can overwrite or clear it, and it can be null when no
    /// listener is attached.
    /// </summary>
    public pgRestore.UpdateMessage OnUpdateMessage;
    public delegate void UpdateMessage(string Message);
    private System.Diagnostics.Process process;
    private System.ComponentModel.IContainer components;

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public pgRestore() {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public pgRestore(System.ComponentModel.IContainer container) {
      ///
      /// Required for Windows.Forms Class Composition Designer support
      ///
      container.Add(this);
      InitializeComponent();
    }

    public string DatabaseName {
      get { return null; }
      set { }
    }

    public eRestoreFormat Format {
      get { return default(eRestoreFormat); }
      set { }
    }

    public string Host {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Folder that holds the restore executable.
    /// </summary>
    public string ExeFolder {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Held in memory as plain text for the life of the component.
    /// </summary>
    public string Password {
      get { return null; }
      set { }
    }

    public int Port {
      get { return 0; }
      set { }
    }

    public string Schema {
      get { return null; }
      set { }
    }

    public string SuperUsername {
      get { return null; }
      set { }
    }

    public string Username {
      get { return null; }
      set { }
    }

    public bool OptionClean {
      get { return true; }
      set { }
    }

    public bool OptionCreate {
      get { return true; }
      set { }
    }

    /// <summary>
    /// Data-only and schema-only restore opposite halves of a backup, so turning both on asks for
    /// contradictory work.
    /// </summary>
    public bool OptionDataOnly {
      get { return true; }
      set { }
    }

    public bool OptionDisableTriggers {
      get { return true; }
      set { }
    }

    public bool OptionExitOnError {
      get { return true; }
      set { }
    }

    public bool OptionNoOwner {
      get { return true; }
      set { }
    }

    public bool OptionNoPrivileges {
      get { return true; }
      set { }
    }

    public bool OptionSchemaOnly {
      get { return true; }
      set { }
    }

    public bool OptionVerbose {
      get { return true; }
      set { }
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public void Restore(string FromFileName, string LogFileName) {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Dispose(bool disposing) {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeComponent() {
    }
  }
}
