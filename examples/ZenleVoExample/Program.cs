namespace ZenleVoExample {
  using System;
  using ZenleVo;

  // The library's example: one case a job, e.g. `mono ZenleVoExample.exe text "Your name:"`.
  public static class Program {
    [STAThread]
    public static int Main(string[] args) {
      switch ( args.Length > 0 ? args[0] : "" ) {
        default:
          Console.WriteLine("usage: ZenleVoExample.exe CASE ARGS (see README.md)");
          return 1;
      }
    }
  }
}
