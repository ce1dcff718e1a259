// Stand-in for the Windows event log API System.Diagnostics.Eventing.Reader, which Mono does not
// have. Only the members that the service uses, backed by System.Diagnostics.EventLog, which
// Mono keeps as files with MONO_EVENTLOG_TYPE=local:<folder>. The query's log name and EventID
// select the entries; an entry's ReplacementStrings are the record's Properties and its
// TimeGenerated is TimeCreated.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Diagnostics.Eventing.Reader
{
  public enum PathType
  {
    LogName = 1,
    FilePath = 2
  }

  public class EventLogQuery
  {
    internal string Path;
    internal long EventID;

    /// <summary>
    /// pathType is ignored and only the EventID number is taken from query, where the real class
    /// runs the whole XPath query.
    /// </summary>
    public EventLogQuery(string path, PathType pathType, string query)
    {
      Path = path;
      EventID = long.Parse(Regex.Match(query, @"EventID=(\d+)").Groups[1].Value);
    }

    /// <summary>
    /// Has no effect here.
    /// </summary>
    public bool TolerateQueryErrors { get; set; }

    internal EventLog Open()
    {
      try
      {
        // Unlike the real reader, which throws for a log that does not exist, this creates the
        // log.
        if (!EventLog.Exists(Path))
        {
          EventLog.CreateEventSource(Path, Path);
        }
        return new EventLog(Path);
      }
      catch (Exception exc)
      {
        throw new EventLogException("Cannot open the event log " + Path, exc);
      }
    }
  }

  public class EventProperty
  {
    public object Value { get; internal set; }
  }

  public class EventRecord
  {
    internal EventRecord(EventLogEntry entry)
    {
      Id = (int)entry.InstanceId;
      TimeCreated = entry.TimeGenerated;
      Properties = entry.ReplacementStrings.Select(s => new EventProperty() { Value = s }).ToList();
    }

    public int Id { get; private set; }
    public DateTime? TimeCreated { get; private set; }
    public IList<EventProperty> Properties { get; private set; }
  }

  public class EventLogReader
  {
    private Queue<EventLogEntry> entries;

    public EventLogReader(EventLogQuery query)
    {
      using (EventLog log = query.Open())
      {
        entries = new Queue<EventLogEntry>(log.Entries.Cast<EventLogEntry>().Where(e => e.InstanceId == query.EventID));
      }
    }

    public EventRecord ReadEvent()
    {
      return entries.Count > 0 ? new EventRecord(entries.Dequeue()) : null;
    }
  }

  public class EventRecordWrittenEventArgs : EventArgs
  {
    public EventRecord EventRecord { get; internal set; }
  }

  public class EventLogException : Exception
  {
    public EventLogException(string message, Exception inner)
      : base(message, inner)
    {
    }
  }

  public class EventLogWatcher : IDisposable
  {
    private EventLog log;

    public EventLogWatcher(EventLogQuery query)
    {
      log = query.Open();
      log.EntryWritten += (sender, e) =>
      {
        if (e.Entry.InstanceId == query.EventID && EventRecordWritten != null)
        {
          EventRecordWritten(this, new EventRecordWrittenEventArgs() { EventRecord = new EventRecord(e.Entry) });
        }
      };
    }

    public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;

    public bool Enabled
    {
      get { return log.EnableRaisingEvents; }
      set { log.EnableRaisingEvents = value; }
    }

    public void Dispose()
    {
      log.Dispose();
    }
  }
}
