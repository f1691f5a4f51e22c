/*
 * Reads the system's IPv4 TCP connection table through two calls to the native
 * GetExtendedTcpTable. The first call passes no buffer and only learns the size needed. The second
 * fills an unmanaged buffer, and its rows are copied into managed TcpRow objects before the buffer
 * is freed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Calranex.Pulse
{
  /// <summary>
  /// Contains static managed wrapper around Win32 unmanaged methods in IpHelper
  /// </summary>
  public static class ManagedIpHelper
  {
    public static IEnumerable<TcpRow> GetExtendedTcpTable()
    {
      var table = new List<TcpRow>();
      IntPtr tcpTablePtr = IntPtr.Zero;

      int buffSize = 0;
      var ret = IpHelper.GetExtendedTcpTable(tcpTablePtr, 
                                             ref buffSize, false,
                                             (int)IpHelper.AddressFamily.AF_INET,
                                             IpHelper.TcpTableType.OwnerPidAll,
                                             0);
      // A zero result from the size query means no shortage was reported, and an empty list is
      // returned.
      if (ret != 0)
      {
        try
        {
          tcpTablePtr = Marshal.AllocHGlobal(buffSize);
          ret = IpHelper.GetExtendedTcpTable(tcpTablePtr,
                                             ref buffSize, true,
                                             (int)IpHelper.AddressFamily.AF_INET,
                                             IpHelper.TcpTableType.OwnerPidAll, 0);
          if (ret == 0)
          {
            var tab = (IpHelper.TcpTable)Marshal.PtrToStructure(tcpTablePtr, typeof(IpHelper.TcpTable));
            // Rows start right after the row-count field at the head of the buffer, so the pointer
            // skips that field's size.
            IntPtr rowPtr = (IntPtr)((long)tcpTablePtr + Marshal.SizeOf(tab.length));

            for (int i = 0; i < tab.length; i++)
            {
              IpHelper.TcpRow tcpRow = (IpHelper.TcpRow)Marshal.PtrToStructure(rowPtr, typeof(IpHelper.TcpRow));
              table.Add(new TcpRow(tcpRow));
              rowPtr = (IntPtr)((long)rowPtr + Marshal.SizeOf(typeof(IpHelper.TcpRow)));
            }
          }
        }
        finally
        {
          // This runs in finally so the buffer is released even if marshaling a row throws.
          if (tcpTablePtr != IntPtr.Zero)
            Marshal.FreeHGlobal(tcpTablePtr);
        }
      }
      return table;
    }
  }
}
