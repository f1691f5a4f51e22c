using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Calranex.Pulse.Extensions;
using SharpPcap.Packets;

namespace Calranex.Pulse.Categories
{
  /// <summary>
  /// Groups TCP packets into sessions keyed by acknowledgement number and totals each session's
  /// bytes per local minute. Finished sessions are released through GetResults.
  /// </summary>
  class ContentAccumulator : IPacketCategoryAccumulator
  {
    private Dictionary<long, Session> sessions = new Dictionary<long, Session>();
    private object guard = new object();
    private TransmissionCategory categoryType;
    private ILogger log;
    private Timer timerExpireSessions;

    public ContentAccumulator(TransmissionCategory categoryType, ILogger log)
    {
      if (log == null)
        throw new ArgumentNullException("log");
      this.log = log;
      this.categoryType = categoryType;

      // create the timer to expire and possibly remove old sessions. we don't need to check this very often
      timerExpireSessions = new Timer(15 * 60 * 1000); // check every 15 minutes to expire sessions
      timerExpireSessions.Elapsed += timerExpireSessions_Elapsed;
      timerExpireSessions.Start();
    }

    public long TotalBytes
    {
      // Read under the lock, as Add and the timer sweep change the dictionary on other threads.
      get { lock (guard) { return sessions.Values.Sum(s => s.TotalBytes); } }
    }

    public void Add(Packet p)
    {
      var tcp = p as TCPPacket;
      if (tcp == null)
        throw new ArgumentException("p");

      //the AcknowledgementNumber in a subsequent return request is the sequence number + session length.  This was confirmed by simulation.
      //also making use of the FIN and RST flags.

      var packetDateTime = tcp.PcapHeader.Date;

      // look for a previous packet by checking the acknowledgement number as an id
      lock (guard)
      {
        // Inbound segments from one response all carry the same acknowledgement number, because
        // the receiver sends nothing new. That shared number is why it serves as the session key.
        if (sessions.ContainsKey(tcp.AcknowledgementNumber))
        {
          var s = sessions[tcp.AcknowledgementNumber];
          s.AddBytes(tcp.Bytes.Length, packetDateTime);
          s.LastUpdated = packetDateTime;

          // mark the session complete if finished, reset flag, or the packet carries no data
          if (tcp.Fin || tcp.Rst || tcp.Data.Length == 0)
          {
            // Completion is stamped with UTC time, while other updates use packet capture time.
            s.LastUpdated = DateTime.UtcNow;
            s.Completed = true;
          }
        }
        else
        {
          Session s = new Session();
          // Capture timestamps must be local time, or AddBytes throws.
          s.AddBytes(tcp.Bytes.Length, packetDateTime);
          sessions.Add(tcp.AcknowledgementNumber, s);
        }
      }

    }

    /// <summary>
    /// Passing true drains every session, used when capture ends. Passing false returns and removes
    /// only completed ones. Removed sessions' results are returned once and never again.
    /// </summary>
    public IEnumerable<TestResultPC> GetResults(bool includeIncompleteSessions)
    {
      lock (guard) // this is to guard against our timer accessing the sessions collection below, which is not a multi-threaded collection type
      {
        // find all sessions that are ready to delete, and get their results.  Delete the sessions if all of their results are captured.  If not, keep
        // the session around until our expiry timer fires.  The results could have different transmission categories and could arrive during multiple 
        // calls to this function.  This logic prevents them from being deleted prior to being completely captured and reported
        var sessionsReadyForDeletion = sessions.Where(s => includeIncompleteSessions || s.Value.Completed).Select(s => new { Key = s.Key, Results = s.Value.Results }).ToArray();

        foreach (var s in sessionsReadyForDeletion)
        {
          sessions.Remove(s.Key);
        }

        return sessionsReadyForDeletion.SelectMany(s => s.Results).ForEach(r =>
        {
          r.Category = categoryType;
        });
      }
    }

    #region event handlers

    // called after a fixed interval to delete inactive sessions
    private void timerExpireSessions_Elapsed(object sender, ElapsedEventArgs e)
    {
      // Sessions not updated in the last 15 minutes and never completed are dropped, along with
      // their bytes. Completed sessions wait for GetResults.
      DateTime time = DateTime.Now;
      var fifteenMinutesAgo = time.AddMinutes(-15);

      lock (guard)
      {
        // remove inactive sessions older than 15 minutes
        var sessionsMarkedForDeletion = sessions.Where(s => !s.Value.Completed && s.Value.LastUpdated < fifteenMinutesAgo).Select(s=>s.Key).ToArray();
        foreach(var s in sessionsMarkedForDeletion)
        {
          sessions.Remove(s);
        }
      }

    }

    #endregion

    #region class Session
    /// <summary>
    /// Holds one TestResultPC per minute. Completed becomes true on any assignment, even an
    /// assignment of false.
    /// </summary>
    private class Session
    {
      private DateTime started;
      private DateTime ended;

      Dictionary<DateTime, TestResultPC> resultsByMinute = new Dictionary<DateTime, TestResultPC>();

      public Session()
      {
        // Local time, as the timer sweep compares LastUpdated with local time.
        started = LastUpdated = DateTime.Now;
      }

      public bool Completed 
      { 
        get { return ended > DateTime.MinValue; }
        set { ended = DateTime.UtcNow; }
      }
      public DateTime Ended { get { return ended; } }
      public DateTime LastUpdated { get; set; }
      public IEnumerable<TestResultPC> Results 
      { 
        get { return resultsByMinute.Values; }
      }

      public DateTime Started { get { return started; } }
      public long TotalBytes { get; set; }

      public void AddBytes(long byteCount, DateTime localTimeReceived)
      {
        if (byteCount <= 0)
          throw new ArgumentOutOfRangeException("byteCount");

        // The local-time requirement keeps the per-minute keys in one time zone. For example,
        // 14:07:45 local becomes the bucket 14:07:00.
        if (localTimeReceived.Kind != DateTimeKind.Local)
          throw new ArgumentException("Time must be local time", "localTimeReceived");

        // Seconds and sub-second parts are dropped, so all packets within the same local minute
        // add to one 60-second record.
        var truncatedDate = new DateTime(localTimeReceived.Year, localTimeReceived.Month,
                                            localTimeReceived.Day, localTimeReceived.Hour, localTimeReceived.Minute, 0);

        // create a 60 second result to track all data on this minute of this hour
        if (!resultsByMinute.ContainsKey(truncatedDate))
          resultsByMinute[truncatedDate] = new TestResultPC { Date = truncatedDate, Seconds = 60 };

        resultsByMinute[truncatedDate].DataBytes += byteCount;
        TotalBytes += byteCount;
        
      }
    }
    #endregion
  }
}
