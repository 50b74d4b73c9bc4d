/*
 * Wraps two exports of FWUpdaterDLL.dll in instance methods. One stops a named service; the other
 * reports Bluetooth presence, power state and BLE support through three ref flags.
 */
using System.Windows.Forms;
using System.Resources;
using System.Runtime.InteropServices;

namespace MelriZa
{
    public class ServiceInterface
    {
        [DllImport("FWUpdaterDLL.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto, EntryPoint = "DoStopSvc")]
        extern static internal bool DoStopSvc(string servicename);

        /// <summary>
        /// Each ref bool is marshaled as a pointer to a 4-byte Win32 BOOL, and the native side
        /// writes into it.
        /// </summary>
        [DllImport("FWUpdaterDLL.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "HaveBT")]
        extern static internal void HaveBT(ref bool havebt, ref bool bton, ref bool supportble);

        public bool StopSvc(string servicename)
        {
            return DoStopSvc(servicename);
        }

        public void haveBT(ref bool havebt, ref bool bton, ref bool supportble)
        {
            HaveBT(ref havebt, ref bton, ref supportble);
        }
    }
}
