/*
 * Samples this process once a minute after Start. It raises HighProcessorUsage or HighMemoryUsage
 * when CPU percent or working-set megabytes exceed the thresholds set through MaxCPUPercent and
 * MaxMemoryMb. Both events receive the same reading, and both can fire on one tick. A threshold
 * stays zero until it is set, so any reading above zero raises that event.
 */
using System;
using System.Diagnostics;
using System.Timers;

namespace Calranex.Pulse
{
  class SelfMonitor : ISelfMonitor
  {
    private readonly int timerIntervalMs = 60000;
    private Timer timer;
    private Process process;
    private TimeSpan totalCPUTime;
    private int eventCPUThreshold;
    private int eventMemoryMbThreshold;

    #region event declaration
    public event EventHandler<ResourceMonitorEventArgs> HighMemoryUsage;
    public event EventHandler<ResourceMonitorEventArgs> HighProcessorUsage; 
    #endregion

    public SelfMonitor()
    {
      this.process = Process.GetCurrentProcess();
      // This is the baseline for the first tick. It is taken at construction, so the first sample
      // covers the time since construction rather than since Start.
      this.totalCPUTime = process.TotalProcessorTime;
      this.timer = new Timer(timerIntervalMs);
      timer.Elapsed += timer_Elapsed;
    }

    public int MaxCPUPercent
    {
      get { return eventCPUThreshold; }
      set 
      {
        if (value < 1 || value > 100)
          throw new ArgumentOutOfRangeException("MaxCPUPercent");
        eventCPUThreshold = value;
      }
    }

    public int MaxMemoryMb
    {
      get { return eventMemoryMbThreshold; }
      set 
      {
        if (value < 1)
          throw new ArgumentOutOfRangeException("MaxMemoryMb");
        eventMemoryMbThreshold = value;
      }
    }

    public void Start()
    {
      timer.Start();
    }

    public void Stop()
    {
      timer.Stop();
    }

    #region private methods
    private void OnHighMemoryUsage(int cpuPercentage, int memoryMb)
    {
      if (HighMemoryUsage != null)
      {
        HighMemoryUsage(this, 
                        new ResourceMonitorEventArgs(cpuPercentage, memoryMb));
      }
    }

    private void OnHighProcessorUsage(int cpuPercentage, int memoryMb)
    {
      if (HighProcessorUsage != null)
      {
        HighProcessorUsage(this,
                           new ResourceMonitorEventArgs(cpuPercentage, memoryMb));
      }
    }
    #endregion

    #region event handlers
    private void timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      // The process keeps its first reading of the working set until refreshed.
      process.Refresh();
      var processProcessorTime = process.TotalProcessorTime;
      var cpuTime = processProcessorTime - totalCPUTime;
      totalCPUTime = processProcessorTime;
      // CPU time used in the last interval as a share of the interval; for example, 30000 ms over
      // 60000 ms gives 50. On several cores the result can pass 100.
      int cpuPercentage = (int)(100 * cpuTime.TotalMilliseconds / timerIntervalMs);
      // Converts bytes to megabytes, truncated; 157286400 bytes gives 150.
      int memoryMb = (int)(process.WorkingSet64 / (1024 * 1024));

      // The comparison is strictly greater, so a reading equal to the threshold raises nothing.
      if (cpuPercentage > eventCPUThreshold)
      {
        OnHighProcessorUsage(cpuPercentage, memoryMb);
      }
      if (memoryMb > eventMemoryMbThreshold)
      {
        OnHighMemoryUsage(cpuPercentage, memoryMb);
      }
    } 
    #endregion
  }
}
