/*
 * Small string-list helpers: a case-insensitive membership test, splitting text into trimmed
 * non-empty entries, and removing blank entries in place.
 */
namespace ZenleVo {
  using System;
  using System.Collections.Generic;

  public static class cMisc {
    public static bool ListContainsStrNC(List<string> pList, string pValue) {
      return pList.Exists(x => string.Equals(x, pValue, StringComparison.OrdinalIgnoreCase));
    }

    // Trimmed entries of pText split at pSeparator, empty ones left out.
    public static List<string> StringToList(string pText, char pSeparator) {
      List<string> xList = new List<string>();
      // Null text gives an empty list; " a, ,b" split at ',' gives a and b.
      foreach ( string xPart in (pText ?? "").Split(pSeparator) ) {
        if ( xPart.Trim() != "" ) {
          xList.Add(xPart.Trim());
        }
      }
      return xList;
    }

    public static void RemoveEmpty(List<string> pList) {
      pList.RemoveAll(x => string.IsNullOrWhiteSpace(x));
    }
  }
}
