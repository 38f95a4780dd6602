namespace ZenleVoExample {
  using System;
  using ZenleVo;

  // The library's example: one case a job, e.g. `mono ZenleVoExample.exe text "Your name:"`.
  public static class Program {
    [STAThread]
    public static int Main(string[] args) {
      switch ( args.Length > 0 ? args[0] : "" ) {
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
