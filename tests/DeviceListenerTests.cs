using MelriZa;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DeviceListener.Process with WM_DEVICECHANGE messages as Windows sends them.
    /// </summary>
    public class DeviceListenerTests
    {
        const int WM_DEVICECHANGE = 0x0219;
        const int DBT_DEVICEARRIVAL = 0x8000;
        const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        readonly DeviceListener listener = new DeviceListener();
        readonly Common.VidPid dongle = new Common.VidPid("1A2B", "0D01");
        readonly List<DeviceListenerEvent> events = new List<DeviceListenerEvent>();

        public DeviceListenerTests()
        {
            listener.AddDevice(dongle);
            listener.RaiseDeviceEvent += (sender, e) => events.Add(e);
        }

        /// <summary>
        /// Sends a DEV_BROADCAST_DEVICEINTERFACE of the given type and device name.
        /// </summary>
        void Send(int msg, int change, int deviceType, string name)
        {
            IntPtr broadcast = Marshal.AllocHGlobal(28 + 2 * (name.Length + 1));
            Marshal.WriteInt32(broadcast, 0, 28 + 2 * (name.Length + 1));
            Marshal.WriteInt32(broadcast, 4, deviceType);
            Marshal.WriteInt32(broadcast, 8, 0);
            Marshal.Copy(Guid.Empty.ToByteArray(), 0, broadcast + 12, 16);
            Marshal.Copy((name + "\0").ToCharArray(), 0, broadcast + 28, name.Length + 1);
            Message m = Message.Create(IntPtr.Zero, msg, (IntPtr)change, broadcast);
            listener.Process(ref m);
            Marshal.FreeHGlobal(broadcast);
        }

        [Fact]
        public void ArrivalAndRemovalOfAnAddedDeviceRaiseTheEvent()
        {
            Send(WM_DEVICECHANGE, DBT_DEVICEARRIVAL, 5, @"\\?\USB#VID_1A2B&PID_0D01#5&1234#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
            Send(WM_DEVICECHANGE, DBT_DEVICEREMOVECOMPLETE, 5, @"\\?\usb#vid_1a2b&pid_0d01#5&1234#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");

            Assert.Equal(2, events.Count);
            Assert.Same(dongle, events[0].GetVidPid());
            Assert.True(events[0].IsConnected());
            Assert.Same(dongle, events[1].GetVidPid());
            Assert.False(events[1].IsConnected());
        }

        [Fact]
        public void OtherDevicesAndMessagesPassSilently()
        {
            Send(WM_DEVICECHANGE, DBT_DEVICEARRIVAL, 5, @"\\?\USB#VID_1A2B&PID_0D02#5&1234#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
            Send(WM_DEVICECHANGE, 0x0007, 5, @"\\?\USB#VID_1A2B&PID_0D01#5&1234#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
            Send(WM_DEVICECHANGE, DBT_DEVICEARRIVAL, 2, @"\\?\USB#VID_1A2B&PID_0D01#5&1234#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
            Send(0x0010, DBT_DEVICEARRIVAL, 5, @"\\?\USB#VID_1A2B&PID_0D01#5&1234#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");

            Assert.Empty(events);
        }
    }
}
