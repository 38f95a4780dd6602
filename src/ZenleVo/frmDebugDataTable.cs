/*
 * A modal debugging viewer for ADO.NET data. The static Debug overloads copy the rows of a table
 * or view into a new DataTable with the same columns plus an optional RowState column. They then
 * show that copy in a read-only grid. Deleted rows stay visible with their original values. Export
 * writes the displayed copy to a CSV file. The window's bounds are remembered across calls.
 */
namespace ZenleVo {
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Drawing;
  using System.Windows.Forms;
  using System.ComponentModel;

  public class frmDebugDataTable : Form {
    /// <summary>
    /// Static, so every viewer shares it; null until the first dialog closes, after which each new
    /// viewer opens where the last one was.
    /// </summary>
    private static Rectangle? workingArea;
    private IContainer components;
    private DataGridView grid;
    private Panel pnlButtons;
    private Button btnCancel;
    private Button btnExport;

    public static void Debug(DataTable tbl, bool ShowRowStates=true, string Title="frmDebugDataTable") {
      ShowRows(tbl.Columns, tbl.Rows.Cast<DataRow>(), ShowRowStates, Title);
    }

    public static void Debug(DataView view, bool ShowRowStates=true, string Title="frmDebugDataTable") {
      // Going through the view keeps its filter and sort order, unlike the table overload, which
      // shows every row in storage order.
      ShowRows(view.Table.Columns, view.Cast<DataRowView>().Select(r => r.Row), ShowRowStates, Title);
    }

    // Shows a display copy of the rows (deleted ones with their original values) in a modal window.
    private static void ShowRows(DataColumnCollection cols, IEnumerable<DataRow> rows, bool ShowRowStates, string Title) {
      DataTable show = new DataTable();
      foreach ( DataColumn c in cols ) show.Columns.Add(c.ColumnName, c.DataType);
      if ( ShowRowStates ) show.Columns.Add("RowState");
      foreach ( DataRow r in rows ) {
        // Reading a deleted row's current values throws, so deleted rows are read from their
        // Original version instead.
        DataRowVersion v = r.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default;
        object[] vals = new object[show.Columns.Count];
        // Values are copied by position, and the RowState text goes in the extra slot just after
        // the last source column.
        for ( int i = 0; i < cols.Count; i++ ) vals[i] = r[i, v];
        if ( ShowRowStates ) vals[cols.Count] = r.RowState.ToString();
        show.Rows.Add(vals);
      }
      using ( frmDebugDataTable f = new frmDebugDataTable() ) {
        f.Text = Title;
        f.grid.DataSource = show;
        if ( workingArea.HasValue ) {
          f.StartPosition = FormStartPosition.Manual;
          f.Bounds = workingArea.Value;
        }
        f.ShowDialog();
        // Bounds are saved after the dialog closes so the next call reopens with the same position
        // and size.
        workingArea = f.Bounds;
      }
    }

    public frmDebugDataTable() {
      InitializeComponent();
    }

    private void btnCancel_Click(object sender, EventArgs e) {
      Close();
    }

    public void DataTableToCSV(DataTable tbl, string FileName) {
      Func<object, string> csv = o => {
        string s = Convert.ToString(o);
        // Fields with a comma, quote or line break are quoted with inner quotes doubled: a"b
        // becomes "a""b"; null converts to an empty string.
        return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
      };
      StringBuilder sb = new StringBuilder();
      sb.AppendLine(string.Join(",", tbl.Columns.Cast<DataColumn>().Select(c => csv(c.ColumnName))));
      foreach ( DataRow r in tbl.Rows ) sb.AppendLine(string.Join(",", r.ItemArray.Select(csv)));
      File.WriteAllText(FileName, sb.ToString());
    }

    private void btnExport_Click(object sender, EventArgs e) {
      using ( SaveFileDialog dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv|All files (*.*)|*.*" } ) {
        // The cast works because ShowRows always binds a DataTable; other callers leave DataSource
        // null.
        if ( dlg.ShowDialog(this) == DialogResult.OK ) DataTableToCSV((DataTable)grid.DataSource, dlg.FileName);
      }
    }

    private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e) {
      // Cells whose value the grid cannot format are left as they are instead of raising the
      // grid's error dialog.
      e.ThrowException = false;
    }

    protected override void Dispose(bool disposing) {
      if ( disposing && components != null ) components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      components = new Container();
      grid = new DataGridView();
      pnlButtons = new Panel();
      btnExport = new Button();
      btnCancel = new Button();
      grid.Dock = DockStyle.Fill;
      grid.ReadOnly = true;
      grid.AllowUserToAddRows = false;
      grid.AllowUserToDeleteRows = false;
      grid.DataError += grid_DataError;
      pnlButtons.Dock = DockStyle.Bottom;
      pnlButtons.Height = 36;
      pnlButtons.Padding = new Padding(6);
      btnExport.Dock = DockStyle.Left;
      btnExport.Text = "Export";
      btnExport.Click += btnExport_Click;
      btnCancel.Dock = DockStyle.Right;
      btnCancel.Text = "Close";
      btnCancel.Click += btnCancel_Click;
      pnlButtons.Controls.Add(btnExport);
      pnlButtons.Controls.Add(btnCancel);
      Controls.Add(grid);
      Controls.Add(pnlButtons);
      CancelButton = btnCancel;
      ClientSize = new Size(640, 400);
      Text = "frmDebugDataTable";
    }
  }
}
