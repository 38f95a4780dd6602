/*
 * Runs one demonstration chosen by the first argument and returns 0, or prints a usage line and
 * returns 1 when that argument is missing or unknown. Each case builds its inputs from the
 * remaining arguments, calls one library dialog, control or component, and shows or prints the
 * result. The cases share no state, and bad arguments are not caught.
 */
namespace ZenleVoExample {
  using System;
  using ZenleVo;

  // The library's example: one case for each dialog, control and component, e.g. `mono ZenleVoExample.exe text "Your name:"`.
  public static class Program {
    [STAThread]
    public static int Main(string[] args) {
      switch ( args.Length > 0 ? args[0] : "" ) {
        // The archive format comes from the file name alone: a path ending in .tar selects
        // TarArchive, and any other path selects Custom. Port goes through int.Parse, so a
        // non-numeric port throws before anything runs.
        case "restore":
          // restore FILE LOG HOST PORT USER PASSWORD DATABASE BINFOLDER [OPTION...]; options by name: clean, no-owner...
          using ( var restore = new pgRestore { Host = args[3], Port = int.Parse(args[4]), Username = args[5], Password = args[6],
              DatabaseName = args[7], ExeFolder = args[8], Format = args[1].EndsWith(".tar") ? pgRestore.eRestoreFormat.TarArchive : pgRestore.eRestoreFormat.Custom } ) {
            // Each extra argument names a property: dashes are dropped and Option is put in front,
            // so no-owner looks up OptionNoOwner ignoring case and sets it to true. An unknown
            // name makes GetProperty return null, and SetValue then throws.
            for ( int i = 9; i < args.Length; i++ ) {
              typeof(pgRestore).GetProperty("Option" + args[i].Replace("-", ""), System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).SetValue(restore, true);
            }
            restore.OnUpdateMessage = Console.WriteLine;
            restore.Restore(args[1], args[2]);
          }
          return 0;
        case "table": {
          // table FILE.csv: header line, then rows; one row changed, one deleted, one added
          var t = new System.Data.DataTable();
          string[] lines = System.IO.File.ReadAllLines(args[1]);
          // Fields are split on plain commas with no quote handling, and a row with more fields
          // than the header makes Rows.Add throw.
          foreach ( string c in lines[0].Split(',') ) t.Columns.Add(c);
          for ( int i = 1; i < lines.Length; i++ ) t.Rows.Add(lines[i].Split(','));
          // Marks every loaded row Unchanged, so the edits below show up as one Modified, one
          // Deleted and one Added row; the file needs at least two data rows.
          t.AcceptChanges();
          t.Rows[0][0] = "changed";
          t.Rows[1].Delete();
          t.Rows.Add("added");
          frmDebugDataTable.Debug(t, true, args[1]);
          return 0;
        }
        case "picture": {
          // picture IMAGE.png MODE: MODE is a PictureBoxSizeMode name
          var form = new System.Windows.Forms.Form { Text = args[1] };
          // Enum.Parse matches the mode name exactly, as in Zoom, and throws on an unknown name.
          var pb = new MyPictureBox { Dock = System.Windows.Forms.DockStyle.Fill, ToolTip = args[1],
            Image = System.Drawing.Image.FromFile(args[1]),
            SizeMode = (System.Windows.Forms.PictureBoxSizeMode)Enum.Parse(typeof(System.Windows.Forms.PictureBoxSizeMode), args[2]) };
          var cb = new System.Windows.Forms.CheckBox { Text = "Enabled", Checked = true, Dock = System.Windows.Forms.DockStyle.Bottom };
          cb.CheckedChanged += (s, e) => pb.Enabled = cb.Checked;
          // Docking runs in reverse order of addition, so the check box added second takes the
          // bottom strip first and the picture fills what remains.
          form.Controls.Add(pb);
          form.Controls.Add(cb);
          System.Windows.Forms.Application.Run(form);
          return 0;
        }
        // frmQuickText: CASE PROMPT [VALUE] (range: [VALUE]); prints what the dialog returned, null on Cancel
        case "text": Console.WriteLine(frmQuickText.Execute(args[1], "Text", args.Length > 2 ? args[2] : "") ?? "null"); return 0;
        case "password": Console.WriteLine(frmQuickText.ExecutePassword(args[1], "Password", args.Length > 2 ? args[2] : "") ?? "null"); return 0;
        case "number": Console.WriteLine(frmQuickText.ExecuteNumber("Number", args[1], args.Length > 2 ? args[2] : "")?.ToString() ?? "null"); return 0;
        case "double": Console.WriteLine(frmQuickText.ExecuteDouble("Double", args[1], args.Length > 2 ? args[2] : "")?.ToString() ?? "null"); return 0;
        case "currency": Console.WriteLine(frmQuickText.ExecuteCurrency("Currency", args[1], args.Length > 2 ? args[2] : "")?.ToString() ?? "null"); return 0;
        case "range": {
          string r = frmQuickText.ExecuteNumberRange("Range", args.Length > 1 ? args[1] : "");
          if ( r == null ) { Console.WriteLine("null"); return 0; }
          frmQuickText.DecipherNumberRange(r, out frmQuickText.eOperation op, out int n1, out int n2);
          Console.WriteLine($"{r}: {op} {n1} {n2}");
          return 0;
        }
        default:
          Console.WriteLine("usage: ZenleVoExample.exe CASE ARGS (see README.md)");
          return 1;
      }
    }
  }
}
