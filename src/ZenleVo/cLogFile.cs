namespace ZenleVo {
  using System;
  using System.IO;
  using System.Text;

  // The lines logged by one instance form a block that is written when it is disposed.
  public class cLogFile : IDisposable {
    public enum eLogOrder {
      InsertBlockAtTop
    }

    private string mFile;
    private bool mAddTimeStamp;
    private long mMaxBytes;
    private StringBuilder mBlock = new StringBuilder();

    public cLogFile(string pFile, eLogOrder pOrder, bool pAddTimeStamp, long pMaxBytes) {
      mFile = pFile;
      mAddTimeStamp = pAddTimeStamp;
      mMaxBytes = pMaxBytes;
    }

    public void Log(string pText) {
      Add(pText, mAddTimeStamp);
    }

    public void LogDT(string pText) {
      Add(pText, true);
    }

    public void LogWithDivider(string pText) {
      Add(new string('-', 60), false);
      Log(pText);
    }

    private void Add(string pText, bool pTimeStamp) {
      mBlock.AppendLine((pTimeStamp ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " : "") + pText);
    }

    // Newest block first; the oldest lines at the bottom go when the file outgrows mMaxBytes.
    public void Dispose() {
      if ( mBlock.Length == 0 ) {
        return;
      }
      byte[] xBytes = Encoding.UTF8.GetBytes(mBlock.ToString() + (File.Exists(mFile) ? File.ReadAllText(mFile) : ""));
      mBlock.Clear();
      long xLength = xBytes.Length;
      if ( xLength > mMaxBytes ) {
        int xLast = Array.LastIndexOf(xBytes, (byte)'\n', (int)mMaxBytes - 1);
        xLength = xLast >= 0 ? xLast + 1 : mMaxBytes;
      }
      using ( FileStream xStream = new FileStream(mFile, FileMode.Create) ) {
        xStream.Write(xBytes, 0, (int)xLength);
      }
    }
  }
}
