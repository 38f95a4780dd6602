namespace ZenleVo {
  using ICSharpCode.SharpZipLib.Zip;

  public static class cZip {
    // Extracts every entry of pZipFile into pFolder; an empty password means none.
    public static void Unzip(string pZipFile, string pFolder, string pPassword, bool pOverwrite) {
      FastZip xZip = new FastZip();
      if ( !string.IsNullOrEmpty(pPassword) ) {
        xZip.Password = pPassword;
      }
      xZip.ExtractZip(pZipFile, pFolder, pOverwrite ? FastZip.Overwrite.Always : FastZip.Overwrite.Never, null, null, null, true, false);
    }
  }
}
