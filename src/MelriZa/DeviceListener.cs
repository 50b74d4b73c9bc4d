using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace MelriZa
{
    /// <summary>
    /// Arrival or removal of one of the devices added to a DeviceListener.
    /// </summary>
    public class DeviceListenerEvent : EventArgs
    {
        private readonly Common.VidPid vidPid;
        private readonly bool connected;

        public DeviceListenerEvent(Common.VidPid vidPid, bool connected)
        {
            this.vidPid = vidPid;
            this.connected = connected;
        }

        /// <summary>
        /// The very VidPid instance that was added to the listener.
        /// </summary>
        public Common.VidPid GetVidPid()
        {
            return vidPid;
        }

        public bool IsConnected()
        {
            return connected;
        }
    }

    /// <summary>
    /// Watches USB device interfaces through WM_DEVICECHANGE and raises an event when one of the
    /// added devices arrives or is removed. The window passed to Start must hand its messages to
    /// Process.
    /// </summary>
    public class DeviceListener
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;

        /// <summary>
        /// Offset of dbcc_name: three ints and the class GUID come before it.
        /// </summary>
        private const int NAME_OFFSET = 28;

        private static readonly Regex vidPidPattern = new Regex(@"VID_([0-9A-F]{4})&PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, int flags);

        private readonly List<Common.VidPid> devices = new List<Common.VidPid>();

        public event EventHandler<DeviceListenerEvent> RaiseDeviceEvent;

        public void AddDevice(Common.VidPid vidPid)
        {
            devices.Add(vidPid);
        }

        /// <summary>
        /// Registers the window for the arrival and removal of every device interface class.
        /// </summary>
        public void Start(IntPtr windowHandle)
        {
            var filter = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE
            };

            // The filter is copied by the call, so its buffer is freed right after.
            IntPtr buffer = Marshal.AllocHGlobal(filter.dbcc_size);
            Marshal.StructureToPtr(filter, buffer, false);
            RegisterDeviceNotification(windowHandle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
            Marshal.FreeHGlobal(buffer);
        }

        /// <summary>
        /// Raises RaiseDeviceEvent for a device-interface arrival or removal whose name carries
        /// the VID and PID of an added device; every other message passes silently.
        /// </summary>
        public void Process(ref Message m)
        {
            if (m.Msg != WM_DEVICECHANGE || m.LParam == IntPtr.Zero)
                return;

            long change = m.WParam.ToInt64();
            if (change != DBT_DEVICEARRIVAL && change != DBT_DEVICEREMOVECOMPLETE)
                return;

            if (Marshal.ReadInt32(m.LParam, 4) != DBT_DEVTYP_DEVICEINTERFACE)
                return;

            Match match = vidPidPattern.Match(Marshal.PtrToStringUni(IntPtr.Add(m.LParam, NAME_OFFSET)));
            if (!match.Success)
                return;

            foreach (Common.VidPid device in devices)
            {
                if (string.Equals(device.vid, match.Groups[1].Value, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(device.pid, match.Groups[2].Value, StringComparison.OrdinalIgnoreCase))
                {
                    RaiseDeviceEvent?.Invoke(this, new DeviceListenerEvent(device, change == DBT_DEVICEARRIVAL));
                    return;
                }
            }
        }
    }
}
