/*
 * Checks that cPrefs edits an INI file in place. Names match regardless of case, and the comment,
 * blank line and other keys survive. A removed key's line disappears, and a new section is
 * appended; a fresh instance then reads the values back.
 */
using System.IO;
using Xunit;
using ZenleVo;

public class PrefsTests {
  [Fact]
  public void SetIntAndRemoveEntry_KeepTheFilesOtherLines() {
    string file = Path.GetTempFileName();
    try {
      File.WriteAllLines(file, new[] { "; settings", "[General]", "Name = My Server", "OldHours=2", "",
        "[Mail]", "UseSSL=1" });
      cPrefs prefs = new cPrefs(file, cPrefs.eStorageType.Ini);
      prefs.SetInt("general", "KeepMins", 120);
      prefs.RemoveEntry("GENERAL", "oldhours");
      prefs.SetInt("Other", "Port", 25);

      Assert.Equal(new[] { "; settings", "[General]", "Name = My Server", "KeepMins=120", "",
        "[Mail]", "UseSSL=1", "[Other]", "Port=25" }, File.ReadAllLines(file));
      prefs = new cPrefs(file, cPrefs.eStorageType.Ini);
      // The spaces around '=' are not part of the read value.
      Assert.Equal("My Server", prefs.GetString("General", "name", null));
      Assert.Equal(120, prefs.GetInt("General", "KeepMins", 0));
      Assert.Equal(7, prefs.GetInt("General", "OldHours", 7));
      Assert.True(prefs.GetBool("Mail", "UseSSL", false));
      // A missing key reads as an empty string, not the null default.
      Assert.Equal("", prefs.GetString("Mail", "Missing", null));
    } finally {
      File.Delete(file);
    }
  }
}
