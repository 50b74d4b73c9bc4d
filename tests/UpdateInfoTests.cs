using MelriZa;
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>
    /// UpdateInfo against the firmware resource file that ships beside the program.
    /// </summary>
    public class UpdateInfoTests
    {
        readonly string image = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        [Fact]
        public void ReadsTheShippedResourceFile()
        {
            var info = new UpdateInfo();

            Assert.Equal("Ixtelin Turret", info.product_name);
            Assert.Equal(new Version(1, 2, 0), new Version(info.dongle_target_version));
            Assert.Equal(new Version(1, 3, 0), new Version(info.headset_target_version));
            Assert.NotEqual(info.dongle_VID + info.dongle_PID, info.headset_VID + info.headset_PID);
        }

        [Fact]
        public void ParseFWFileRebuildsEachImageFromItsSectors()
        {
            var info = new UpdateInfo();
            var images = new[]
            {
                new { size = info.DGFWSIZE, sector = info.DGFWSECTOR, version = info.dongle_target_version },
                new { size = info.HSFWSIZE, sector = info.HSFWSECTOR, version = info.headset_target_version }
            };
            using (var resources = new ResourceSet(Common.resfile))
            {
                foreach (var expected in images)
                {
                    byte[] sectors = Enumerable.Range(0, 10)
                        .Select(i => (byte[])resources.GetObject(expected.sector + i))
                        .TakeWhile(sector => sector != null).SelectMany(sector => sector).ToArray();

                    Assert.True(info.ParseFWFile(image, expected.size, expected.sector));

                    byte[] written = File.ReadAllBytes(image);
                    Assert.Equal(sectors, written);
                    Assert.Equal(Convert.ToInt64(resources.GetObject(expected.size)), written.LongLength);
                    Assert.Equal(expected.version, Encoding.ASCII.GetString(written, 128, 28).TrimEnd('\0'));
                }
            }
            info.DeleteTemporaryFWFile(image);
        }

        [Fact]
        public void ParseFWFileFailsWhenASectorIsMissing()
        {
            var info = new UpdateInfo();

            // The headset's size runs past the dongle's last sector.
            Assert.False(info.ParseFWFile(image, info.HSFWSIZE, info.DGFWSECTOR));
            info.DeleteTemporaryFWFile(image);
        }
    }
}
