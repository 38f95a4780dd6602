/*
 * Text checks: an e-mail pattern, a character count and a dotted IPv4 test.
 */
namespace ZenleVo {
  using System.Text.RegularExpressions;

  public static class cString {
    public static bool ValidateEmail(string pAddress) {
      return Regex.IsMatch(pAddress, @"\A[^@\s]+@[^@\s]+\.[^@\s]+\z");
    }

    public static int StrCount(string pText, char pChar) {
      int xCount = 0;
      foreach ( char c in pText ) {
        if ( c == pChar ) {
          xCount++;
        }
      }
      return xCount;
    }

    // A dotted IPv4 address: four parts 0-255.
    public static bool ValidateIPAddress(string pAddress) {
      string[] xParts = pAddress.Split('.');
      if ( xParts.Length != 4 ) {
        return false;
      }
      foreach ( string xPart in xParts ) {
        // The pattern is tested first so int.Parse never sees bad text; 256 fails, and 01 passes.
        if ( !Regex.IsMatch(xPart, @"\A[0-9]{1,3}\z") || int.Parse(xPart) > 255 ) {
          return false;
        }
      }
      return true;
    }
  }
}
