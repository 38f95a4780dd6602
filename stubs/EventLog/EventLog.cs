// STAND-IN for the Windows event log (System.Diagnostics.Eventing.Reader), which Mono lacks.
// Only the members that RDP_Shield_Service calls. Compiled into RDP_Shield.exe off Windows.
// A log named N is the file N.log in the folder named by EVENTLOG_DIR (the current folder when
// unset), one event's XML a line as Windows renders it; a query's "EventID=n" terms pick the events.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public class EventLogQuery
    {
        internal string mFile;
        internal HashSet<int> mEventIDs;

        public EventLogQuery(string pPath, PathType pPathType, string pQuery)
        {
            mFile = pPathType == PathType.FilePath ? pPath
                : Path.Combine(Environment.GetEnvironmentVariable("EVENTLOG_DIR") ?? ".", pPath + ".log");
            mEventIDs = new HashSet<int>(Regex.Matches(pQuery, @"EventID\s*=\s*(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)));
        }

        public bool ReverseDirection { get; set; }

        // the query's event of this line, or null when the line is no such event
        internal EventRecord Match(string pLine)
        {
            try
            {
                EventRecord xRecord = new EventRecord(pLine);
                return mEventIDs.Contains(xRecord.Id) ? xRecord : null;
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }

    public class EventRecord : IDisposable
    {
        private string mXml;

        internal EventRecord(string pXml)
        {
            mXml = pXml;
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(pXml);
            XmlNode xSystem = xDoc.SelectSingleNode("/*[local-name()='Event']/*[local-name()='System']");
            XmlNode xNode = xSystem == null ? null : xSystem.SelectSingleNode("*[local-name()='EventID']");
            int xId;
            if (xNode != null && int.TryParse(xNode.InnerText, out xId))
                Id = xId;
            xNode = xSystem == null ? null : xSystem.SelectSingleNode("*[local-name()='TimeCreated']/@SystemTime");
            DateTime xTime;
            if (xNode != null && DateTime.TryParse(xNode.Value, out xTime))
                TimeCreated = xTime;
        }

        public int Id { get; private set; }

        public DateTime? TimeCreated { get; private set; }

        public string ToXml()
        {
            return mXml;
        }

        public void Dispose()
        {
        }
    }

    public class EventRecordWrittenEventArgs : EventArgs
    {
        public EventRecord EventRecord { get; internal set; }
    }

    // raises EventRecordWritten for each matching line written to the log after it was enabled
    public class EventLogWatcher : IDisposable
    {
        private EventLogQuery mQuery;
        private Thread mThread;
        private volatile bool mEnabled;

        public EventLogWatcher(EventLogQuery pQuery)
        {
            mQuery = pQuery;
        }

        public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;

        public bool Enabled
        {
            get { return mEnabled; }
            set
            {
                if (value == mEnabled)
                    return;
                mEnabled = value;
                if (value)
                {
                    long xStart = File.Exists(mQuery.mFile) ? new FileInfo(mQuery.mFile).Length : 0;
                    mThread = new Thread(() => Watch(xStart)) { IsBackground = true };
                    mThread.Start();
                }
                else if (mThread != Thread.CurrentThread)
                {
                    mThread.Join();
                }
            }
        }

        private void Watch(long pPosition)
        {
            while (mEnabled)
            {
                Thread.Sleep(200);
                if (!File.Exists(mQuery.mFile))
                    continue;

                using (FileStream xStream = new FileStream(mQuery.mFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    xStream.Position = pPosition;
                    string xText = new StreamReader(xStream).ReadToEnd();
                    int xEnd = xText.LastIndexOf('\n') + 1;
                    // only whole lines; the rest is read again once the writer ends it
                    pPosition += Encoding.UTF8.GetByteCount(xText.Substring(0, xEnd));
                    foreach (string xLine in xText.Substring(0, xEnd).Split('\n'))
                    {
                        EventRecord xRecord = mQuery.Match(xLine.Trim());
                        if (xRecord != null && mEnabled && EventRecordWritten != null)
                            EventRecordWritten(this, new EventRecordWrittenEventArgs { EventRecord = xRecord });
                    }
                }
            }
        }

        public void Dispose()
        {
            Enabled = false;
        }
    }

    // returns the matching events oldest first (newest first with ReverseDirection), then null
    public class EventLogReader : IDisposable
    {
        private IEnumerator<EventRecord> mRecords;

        public EventLogReader(EventLogQuery pQuery)
        {
            IEnumerable<EventRecord> xRecords = (File.Exists(pQuery.mFile) ? File.ReadAllLines(pQuery.mFile) : new string[0])
                .Select(l => pQuery.Match(l.Trim())).Where(r => r != null).ToList();
            mRecords = (pQuery.ReverseDirection ? xRecords.Reverse() : xRecords).GetEnumerator();
        }

        public EventRecord ReadEvent()
        {
            return mRecords.MoveNext() ? mRecords.Current : null;
        }

        public void Dispose()
        {
        }
    }
}
