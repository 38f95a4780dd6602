namespace ZenleVo {
  using System;
  using System.Data;
  using System.Drawing;
  using System.Windows.Forms;
  using System.ComponentModel;
  using System.Runtime.CompilerServices;

  public class frmDebugDataTable : Form {
    /// <summary>
    /// Shared by all instances, so the last stored area is used by every window opened afterwards.
    /// </summary>
    private static Rectangle? workingArea;
    private IContainer components;
    private DataGridView grid;
    private Panel pnlButtons;
    private Button btnCancel;
    private Button btnExport;

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public static void Debug(DataTable tbl, bool ShowRowStates=true, string Title="frmDebugDataTable") {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public static void Debug(DataView view, bool ShowRowStates=true, string Title="frmDebugDataTable") {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public frmDebugDataTable() {
      InitializeComponent();
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    private void btnCancel_Click(object sender, EventArgs e) {
    }

    /// <summary>
    /// Writes tbl as comma-separated text to FileName.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public void DataTableToCSV(DataTable tbl, string FileName) {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    private void btnExport_Click(object sender, EventArgs e) {
    }

    /// <summary>
    /// Handles grid cell errors so a bad value does not raise the default error dialog.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e) {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Dispose(bool disposing) {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeComponent() {
    }
  }
}
