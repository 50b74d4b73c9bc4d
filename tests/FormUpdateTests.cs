using MelriZa;
using System;
using System.IO;
using System.Windows.Forms;
using WeldeLor.Localization;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The update jobs, through Form_Update and the stand-in devices.
    /// </summary>
    public class FormUpdateTests
    {
        static readonly string dongleFirmware = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "donglefw.bin";

        static bool DongleNeedsUpdate(Wizard wizard) =>
            wizard.Control<Button>("buttonNext").Enabled && wizard.Control<Label>("labelPromptMessage").Text == ResourceStr.dongleupdaterequire;

        [Fact]
        public void DongleBelowItsTargetIsUpdated()
        {
            using (var wizard = new Wizard("v1.0.0"))
            {
                wizard.WaitFor(() => DongleNeedsUpdate(wizard), "the dongle's version");
                Assert.Equal(ResourceStr.dongleversion + " 1.0.0", wizard.Text("label_cur_ver"));
                Assert.Equal(ResourceStr.latestversion + " " + Common.updateInfo.dongle_target_version, wizard.Text("label_target_ver"));
                Assert.Equal(ResourceStr.update, wizard.Text("buttonNext"));

                wizard.Click("buttonNext");
                wizard.WaitFor(() => wizard.Control<CustomProgressBar.CustomProgressBar>("progressBarupdate").Value > 0, "progress");
                wizard.WaitFor(() => Common.updateInfo.updating_stage == 1, "the dongle to be done");

                Assert.Equal(ResourceStr.checkheadset, wizard.Text("labelPrompt2"));
                Assert.Equal(ResourceStr.next, wizard.Text("buttonNext"));
                Assert.Equal("v" + Common.updateInfo.dongle_target_version, wizard.Version(Wizard.Dongle));
            }
        }

        [Fact]
        public void DongleThatHoldsTheImageAlreadyIsUpdatedWithoutProgress()
        {
            using (var wizard = new Wizard("v1.0.0\n" + Common.updateInfo.dongle_target_version))
            {
                wizard.WaitFor(() => DongleNeedsUpdate(wizard), "the dongle's version");

                wizard.Click("buttonNext");
                wizard.WaitFor(() => Common.updateInfo.updating_stage == 1, "the dongle to be done");
                Assert.Equal("v" + Common.updateInfo.dongle_target_version, wizard.Version(Wizard.Dongle));
            }
        }

        [Fact]
        public void DongleAtItsTargetLeadsToTheHeadsetUpdate()
        {
            using (var wizard = new Wizard("v1.2.0", "v1.0.0"))
            {
                wizard.WaitFor(() => Common.updateInfo.updating_stage == 1, "the dongle's version");
                Assert.Equal(ResourceStr.donglealreadyupdate, wizard.Text("labelPromptMessage"));

                wizard.Click("buttonNext");
                wizard.WaitFor(() => wizard.Control<Button>("buttonNext").Enabled, "the headset's version");
                Assert.Equal(ResourceStr.headsetversion + " 1.0.0", wizard.Text("label_cur_ver"));
                Assert.True(wizard.OnUi(() => wizard.Control<Label>("labelPromptMessage").Visible));
                Assert.Equal(ResourceStr.headsetupdaterequire, wizard.Text("labelPromptMessage"));

                wizard.Click("buttonNext");
                wizard.WaitFor(() => Common.updateInfo.updating_stage == 3, "the headset to be done");
                Assert.Equal("v" + Common.updateInfo.headset_target_version, wizard.Version(Wizard.Headset));

                wizard.Click("buttonNext");
                Assert.Equal(PageIndex.FormCongratulation, wizard.Closed());
            }
        }

        [Fact]
        public void HeadsetAtItsTargetLeadsToTheCongratulations()
        {
            using (var wizard = new Wizard("v1.2.0", "v1.3.0"))
            {
                wizard.WaitFor(() => Common.updateInfo.updating_stage == 1, "the dongle's version");
                wizard.Click("buttonNext");
                wizard.WaitFor(() => Common.updateInfo.updating_stage == 3, "the headset's version");
                Assert.True(wizard.OnUi(() => wizard.Control<Label>("labelPromptMessage").Visible));
                Assert.Equal(ResourceStr.headsetalreadyupdate, wizard.Text("labelPromptMessage"));

                wizard.Click("buttonNext");
                Assert.Equal(PageIndex.FormCongratulation, wizard.Closed());
            }
        }

        [Fact]
        public void DonglePluggedInAfterTheStartIsRead()
        {
            using (var wizard = new Wizard(null))
            {
                wizard.Plug(Wizard.Dongle, "v1.1.0");
                wizard.WaitFor(() => DongleNeedsUpdate(wizard), "the dongle's arrival");
                Assert.Equal(ResourceStr.dongleversion + " 1.1.0", wizard.Text("label_cur_ver"));
            }
        }

        [Fact]
        public void DongleUnpluggedDuringTheTransferOffersARetry()
        {
            using (var wizard = new Wizard("v1.0.0"))
            {
                wizard.WaitFor(() => DongleNeedsUpdate(wizard), "the dongle's version");
                wizard.Click("buttonNext");
                wizard.WaitFor(() => wizard.Control<CustomProgressBar.CustomProgressBar>("progressBarupdate").Value > 0, "progress");

                wizard.Unplug(Wizard.Dongle);
                wizard.Answer("Retry");

                Assert.Equal(PageIndex.FormRetry, wizard.Closed());
            }
        }

        [Fact]
        public void CancelClosesAndRemovesTheTemporaryFirmware()
        {
            using (var wizard = new Wizard("v1.0.0"))
            {
                wizard.WaitFor(() => DongleNeedsUpdate(wizard), "the dongle's version");
                wizard.Click("buttonNext");
                wizard.WaitFor(() => File.Exists(dongleFirmware), "the temporary firmware");

                wizard.Click("buttonCancel");

                Assert.Equal(PageIndex.Close, wizard.Closed());
                Assert.False(File.Exists(dongleFirmware));
            }
        }
    }
}
