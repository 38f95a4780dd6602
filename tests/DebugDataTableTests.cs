/*
 * Covers frmDebugDataTable. Debug blocks until its form closes, so a timer ticking inside that
 * modal loop reads the private grid by reflection, then moves and closes the form. A second test
 * checks CSV quoting in DataTableToCSV.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZenleVo;

[Collection("WinForms")]
public class DebugDataTableTests {
  [Fact]
  public void Debug_ShowsRowsWithStates_AndReopensWhereLastClosed() {
    var t = new DataTable();
    t.Columns.Add("id", typeof(int));
    t.Columns.Add("name");
    t.Rows.Add(1, "a"); t.Rows.Add(2, "b"); t.Rows.Add(3, "c");
    // AcceptChanges leaves three Unchanged rows, so the edit, delete and add below give one row in
    // each state.
    t.AcceptChanges();
    t.Rows[0]["name"] = "x";
    t.Rows[1].Delete();
    t.Rows.Add(4, "d");
    var seen = new List<string>();
    var area = new Rectangle(40, 50, 500, 300);
    Rectangle opened = Rectangle.Empty;
    using ( var timer = new Timer { Interval = 200 } ) {
      timer.Tick += (s, e) => {
        var f = Application.OpenForms.OfType<frmDebugDataTable>().FirstOrDefault();
        if ( f == null ) return;
        var grid = (DataGridView)typeof(frmDebugDataTable).GetField("grid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
        seen = grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join(",", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToList();
        opened = f.Bounds;
        // Setting Bounds before Close lets the second Debug call show whether it reopens where the
        // first form was left.
        f.Bounds = area;
        f.Close();
      };
      timer.Start();
      frmDebugDataTable.Debug(t, true, "first");
      Assert.Equal(new[] { "1,x,Modified", "2,b,Deleted", "3,c,Unchanged", "4,d,Added" }, seen);
      frmDebugDataTable.Debug(t.DefaultView, false, "second");
    }
    // Through DefaultView with false, the deleted row and the state column are gone, and opened
    // equals area.
    Assert.Equal(new[] { "1,x", "3,c", "4,d" }, seen);
    Assert.Equal(area, opened);
  }

  [Fact]
  public void DataTableToCSV_QuotesSeparatorsQuotesAndLineBreaks() {
    var t = new DataTable();
    t.Columns.Add("a"); t.Columns.Add("b,c");
    t.Rows.Add("plain", "x,y"); t.Rows.Add("say \"hi\"", "l1\nl2");
    string file = Path.GetTempFileName();
    try {
      using ( var f = new frmDebugDataTable() ) f.DataTableToCSV(t, file);
      // Comma, quote and line-break fields are quoted with inner quotes doubled; CRLF is
      // normalised so the check ignores the writer's newline.
      Assert.Equal("a,\"b,c\"\nplain,\"x,y\"\n\"say \"\"hi\"\"\",\"l1\nl2\"\n", File.ReadAllText(file).Replace("\r\n", "\n"));
    } finally {
      File.Delete(file);
    }
  }
}
