// Stand-in for the IpHlpApi function NotifyAddrChange, which does not exist off Windows. Same
// signature as the DllImport declaration it replaces (CasMainFm.cs, the IP watcher). Called as
// CasMainFm calls it, with no overlapped structure, it blocks until an IP address of this machine
// changes, which System.Net.NetworkInformation.NetworkChange reports here, and returns NO_ERROR.
using System;
using System.Net.NetworkInformation;
using System.Threading;

namespace CallAccountingSystem
{
    public partial class CasMainFm
    {
        private static int NotifyAddrChange(ref IntPtr Handle, IntPtr overlapped)
        {
            using (ManualResetEvent changed = new ManualResetEvent(false))
            {
                NetworkAddressChangedEventHandler handler = delegate { changed.Set(); };
                NetworkChange.NetworkAddressChanged += handler;
                changed.WaitOne();
                NetworkChange.NetworkAddressChanged -= handler;
            }
            return 0;
        }
    }
}
