/*
 * Carries one reading, CPU percent and working-set megabytes, from SelfMonitor to the handlers of
 * its high-usage events; the values are stored unchanged.
 */
using System;

namespace Calranex.Pulse
{
  public class ResourceMonitorEventArgs : EventArgs
  {
    #region fields
    private int percentage;
    private int memoryMbUsed;
    #endregion

    public ResourceMonitorEventArgs(int percentage, int memoryMb)
    {
      this.percentage = percentage;
      this.memoryMbUsed = memoryMb;
    }

    public int CPUPercentUsed
    {
      get { return percentage; }
    }

    public int MemoryMbUsed
    {
      get { return memoryMbUsed; }
    }
  }
}
