/*
 * Holds a byte count, start and last-update times, a content encoding and a FIN flag, all set by
 * callers. The parameterless constructor stamps UTC now. The others take the caller's start time
 * as given, with no kind check, and start LastUpdated equal to it.
 */
using System;

namespace Calranex.Pulse
{
  class VideoStatistics
  {
    #region private fields
    private long _byteCount;
    private DateTime _started;
    private DateTime _lastUpdated;
    private string _contentEncoding;
    private bool _finFlag;
    #endregion

    public VideoStatistics()
    {
      _contentEncoding = string.Empty;
      _started = DateTime.UtcNow;
      _lastUpdated = _started;
    }

    public VideoStatistics(string contentEncoding, DateTime startDateTime)
    {
      this._contentEncoding = contentEncoding;
      this._started = startDateTime; 
      this._lastUpdated = startDateTime;
    }

    public VideoStatistics(string contentEncoding, DateTime startDateTime, long byteCount)
      :this(contentEncoding, startDateTime)
    {
      // Runs after the two-argument constructor has set the encoding and the times.
      this._byteCount = byteCount;
    }

    public long ByteCount
    {
      get { return _byteCount; }
      set { _byteCount = value; }
    }

    public DateTime Started
    {
      get { return _started; }
    }

    public DateTime LastUpdated
    {
      get { return _lastUpdated; }
      set { _lastUpdated = value; }
    }

    public string ContentEncoding
    {
      get { return _contentEncoding; }
    }

    public bool FinFlag
    {
      get { return _finFlag; }
      set { _finFlag = value; }
    }
  }
}
