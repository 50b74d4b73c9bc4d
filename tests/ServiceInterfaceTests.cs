using MelriZa;
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ServiceInterface through the stand-in FWUpdaterDLL, over a temporary folder.
    /// </summary>
    public class ServiceInterfaceTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly ServiceInterface service = new ServiceInterface();

        public ServiceInterfaceTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "services"));
            Environment.SetEnvironmentVariable("STUB_DEVICES", folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void StopSvcStopsARunningServiceOnce()
        {
            File.WriteAllText(Path.Combine(folder, "services", "Bluetooth Audio"), "");

            Assert.True(service.StopSvc("Bluetooth Audio"));
            Assert.False(File.Exists(Path.Combine(folder, "services", "Bluetooth Audio")));
            Assert.False(service.StopSvc("Bluetooth Audio"));
        }

        [Fact]
        public void HaveBTOverwritesAllThreeFlags()
        {
            bool havebt = false, bton = false, supportble = true;
            File.WriteAllText(Path.Combine(folder, "bluetooth"), "1 1 0");
            service.haveBT(ref havebt, ref bton, ref supportble);
            Assert.Equal(new[] { true, true, false }, new[] { havebt, bton, supportble });

            File.Delete(Path.Combine(folder, "bluetooth"));
            service.haveBT(ref havebt, ref bton, ref supportble);
            Assert.Equal(new[] { false, false, false }, new[] { havebt, bton, supportble });
        }
    }
}
