/*
 * Reads and writes name=value entries under [section] headers, rereading the file on every call
 * and rewriting it on every change, so nothing is cached. Read and Write both locate entries with
 * Find. The typed getters fall back to the caller's default, and SetInt and RemoveEntry both go
 * through Write.
 */
namespace ZenleVo {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;

  // Settings kept in an INI file; names compare without regard to case.
  public class cPrefs {
    public enum eStorageType {
      Ini
    }

    private string mFile;

    public cPrefs(string pFile, eStorageType pStorageType) {
      mFile = pFile;
    }

    public string GetString(string pSection, string pEntry, string pDefault) {
      // A missing entry gives pDefault, and a null pDefault gives an empty string.
      return Read(pSection, pEntry) ?? pDefault ?? "";
    }

    public int GetInt(string pSection, string pEntry, int pDefault) {
      int xValue;
      return int.TryParse(Read(pSection, pEntry), NumberStyles.Integer, CultureInfo.InvariantCulture, out xValue) ? xValue : pDefault;
    }

    public bool GetBool(string pSection, string pEntry, bool pDefault) {
      // Only true, false, 1 and 0 are recognized, in any case; yes, an empty value or a missing
      // entry gives pDefault.
      switch ( (Read(pSection, pEntry) ?? "").ToLowerInvariant() ) {
        case "true":
        case "1":
          return true;
        case "false":
        case "0":
          return false;
        default:
          return pDefault;
      }
    }

    public void SetInt(string pSection, string pEntry, int pValue) {
      Write(pSection, pEntry, pValue.ToString(CultureInfo.InvariantCulture));
    }

    public void RemoveEntry(string pSection, string pEntry) {
      Write(pSection, pEntry, null);
    }

    private List<string> Lines() {
      return File.Exists(mFile) ? new List<string>(File.ReadAllLines(mFile)) : new List<string>();
    }

    // Index of the entry's line, or -1. pEnd: where a new entry of the section goes (-1: no section).
    private static int Find(List<string> pLines, string pSection, string pEntry, out int pEnd) {
      pEnd = -1;
      bool xInSection = false;
      for ( int i = 0; i < pLines.Count; i++ ) {
        string xLine = pLines[i].Trim();
        if ( xLine.StartsWith("[") && xLine.EndsWith("]") ) {
          if ( xInSection ) {
            // Only the first section with this name counts, because the search stops at the next
            // header.
            break;
          }
          xInSection = string.Equals(xLine.Substring(1, xLine.Length - 2).Trim(), pSection, StringComparison.OrdinalIgnoreCase);
          if ( xInSection ) {
            pEnd = i + 1;
          }
        } else if ( xInSection && xLine != "" ) {
          int xEq = xLine.IndexOf('=');
          // The key needs at least one character before the =, and lines in the section that have
          // no = still move pEnd.
          if ( xEq > 0 && string.Equals(xLine.Substring(0, xEq).Trim(), pEntry, StringComparison.OrdinalIgnoreCase) ) {
            return i;
          }
          // For [General], A=1, a blank line, then [Mail], a new entry B goes in at index 2, after
          // A=1 and before the blank line.
          pEnd = i + 1;
        }
      }
      return -1;
    }

    private string Read(string pSection, string pEntry) {
      List<string> xLines = Lines();
      int xEnd;
      int xIndex = Find(xLines, pSection, pEntry, out xEnd);
      if ( xIndex < 0 ) {
        return null;
      }
      string xLine = xLines[xIndex];
      // Everything after the first = is the value, so a value may itself contain =.
      return xLine.Substring(xLine.IndexOf('=') + 1).Trim();
    }

    // Sets the entry, or removes it when pValue is null; the other lines stay as they are.
    private void Write(string pSection, string pEntry, string pValue) {
      List<string> xLines = Lines();
      int xEnd;
      int xIndex = Find(xLines, pSection, pEntry, out xEnd);
      string xLine = pEntry + "=" + pValue;
      if ( pValue == null ) {
        if ( xIndex < 0 ) {
          return;
        }
        xLines.RemoveAt(xIndex);
      } else if ( xIndex >= 0 ) {
        xLines[xIndex] = xLine;
      } else if ( xEnd >= 0 ) {
        xLines.Insert(xEnd, xLine);
      } else {
        xLines.Add("[" + pSection + "]");
        xLines.Add(xLine);
      }
      File.WriteAllLines(mFile, xLines);
    }
  }
}
