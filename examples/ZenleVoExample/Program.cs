namespace ZenleVoExample {
  using System;
  using ZenleVo;

  // The library's example: one case a job, e.g. `mono ZenleVoExample.exe text "Your name:"`.
  public static class Program {
    [STAThread]
    public static int Main(string[] args) {
      switch ( args.Length > 0 ? args[0] : "" ) {
        case "restore":
          // restore FILE LOG HOST PORT USER PASSWORD DATABASE BINFOLDER [OPTION...]; options by name: clean, no-owner...
          using ( var restore = new pgRestore { Host = args[3], Port = int.Parse(args[4]), Username = args[5], Password = args[6],
              DatabaseName = args[7], ExeFolder = args[8], Format = args[1].EndsWith(".tar") ? pgRestore.eRestoreFormat.TarArchive : pgRestore.eRestoreFormat.Custom } ) {
            for ( int i = 9; i < args.Length; i++ ) {
              typeof(pgRestore).GetProperty("Option" + args[i].Replace("-", ""), System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).SetValue(restore, true);
            }
            restore.OnUpdateMessage = Console.WriteLine;
            restore.Restore(args[1], args[2]);
          }
          return 0;
        default:
          Console.WriteLine("usage: ZenleVoExample.exe CASE ARGS (see README.md)");
          return 1;
      }
    }
  }
}
