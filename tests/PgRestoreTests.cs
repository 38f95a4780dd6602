/*
 * Runs the PostgreSQL client tools to build a three-row database and dump it in custom format. It
 * then restores the dump through pgRestore into a second database and checks the rows, the
 * messages and the log file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;
using ZenleVo;

// Needs PostgreSQL on localhost:5432, user postgres, password postgres (as .ci/run sets it).
public class PgRestoreTests {
  const string Bin = "/usr/lib/postgresql/15/bin";

  static string Pg(string tool, string args) {
    var info = new ProcessStartInfo(Path.Combine(Bin, tool), "-h localhost -U postgres " + args) { UseShellExecute = false, RedirectStandardOutput = true };
    // PGPASSWORD gives each tool the password so none asks for it.
    info.EnvironmentVariables["PGPASSWORD"] = "postgres";
    using ( var p = Process.Start(info) ) {
      string output = p.StandardOutput.ReadToEnd();
      p.WaitForExit();
      Assert.True(p.ExitCode == 0, tool + " " + args);
      return output.Trim();
    }
  }

  [Fact]
  public void Restore_LoadsCustomBackupIntoNewDatabase() {
    // A random eight-character suffix keeps both database names unique per run.
    string id = Guid.NewGuid().ToString("N").Substring(0, 8), src = "pgr_src_" + id, dst = "pgr_dst_" + id;
    string dump = Path.GetTempFileName(), log = Path.GetTempFileName();
    var messages = new List<string>();
    try {
      Pg("createdb", src);
      Pg("psql", "-d " + src + " -c \"CREATE TABLE items(n int); INSERT INTO items VALUES (1), (2), (3)\"");
      Pg("pg_dump", "-F c -f " + dump + " " + src);
      Pg("createdb", dst);
      using ( var restore = new pgRestore { ExeFolder = Bin, Host = "localhost", Port = 5432, Username = "postgres", Password = "postgres",
          DatabaseName = dst, Format = pgRestore.eRestoreFormat.Custom, OptionNoOwner = true, OptionVerbose = true } ) {
        restore.OnUpdateMessage = messages.Add;
        restore.Restore(dump, log);
      }
      Assert.Equal("1,2,3", Pg("psql", "-d " + dst + " -tAc \"SELECT string_agg(n::text, ',' ORDER BY n) FROM items\""));
      Assert.Contains(messages, m => m.Contains("processing data for table \"public.items\""));
      // The log file must hold exactly the messages passed to OnUpdateMessage, in order.
      Assert.Equal(messages, File.ReadAllLines(log));
    } finally {
      // --if-exists lets cleanup succeed even when an earlier step failed before a database was
      // created.
      Pg("dropdb", "--if-exists " + src);
      Pg("dropdb", "--if-exists " + dst);
      File.Delete(dump);
      File.Delete(log);
    }
  }
}
