using MelriZa;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WeldeLor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs Form_Update as Program does, on a UI thread of its own, with the stand-in devices in a
    /// temporary folder, and acts on it as a user would.
    /// </summary>
    sealed class Wizard : IDisposable
    {
        public readonly string Devices = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public Form_Update Form;
        readonly Thread ui;

        public Wizard(string dongleVersion, string headsetVersion = null)
        {
            Directory.CreateDirectory(Devices);
            Environment.SetEnvironmentVariable("STUB_DEVICES", Devices);
            Common.updateInfo = new UpdateInfo();
            Common.NextPage = PageIndex.FormUpdater;
            if (dongleVersion != null)
                Plug(Dongle, dongleVersion);
            if (headsetVersion != null)
                Plug(Headset, headsetVersion);

            var shown = new ManualResetEventSlim();
            ui = new Thread(() =>
            {
                Form = new Form_Update();
                Form.Shown += (sender, e) => shown.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(20)), "the wizard did not show");
        }

        public static string Dongle => Common.updateInfo.dongle_VID + "_" + Common.updateInfo.dongle_PID;
        public static string Headset => Common.updateInfo.headset_VID + "_" + Common.updateInfo.headset_PID;

        public void Plug(string device, string version) => File.WriteAllText(Path.Combine(Devices, device), version);
        public void Unplug(string device) => File.Delete(Path.Combine(Devices, device));
        public string Version(string device) => File.ReadAllText(Path.Combine(Devices, device)).Trim();

        public T OnUi<T>(Func<T> read) => (T)Form.Invoke(read);
        public T Control<T>(string name) where T : Control => (T)Form.Controls[name];
        public string Text(string name) => OnUi(() => Control<Control>(name).Text);

        public void Click(string name) => Form.BeginInvoke((MethodInvoker)(() => Control<Button>(name).PerformClick()));

        public void WaitFor(Func<bool> condition, string what)
        {
            for (var until = DateTime.Now.AddSeconds(20); !OnUi(condition); Thread.Sleep(100))
                Assert.True(DateTime.Now < until, "timed out waiting for " + what);
        }

        /// <summary>
        /// Answers the program's open MessageBox with the button of that caption.
        /// </summary>
        public void Answer(string caption)
        {
            Form dialog = null;
            for (var until = DateTime.Now.AddSeconds(20); dialog == null; Thread.Sleep(100))
            {
                Assert.True(DateTime.Now < until, "no dialog opened");
                dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form != Form);
            }
            dialog.Invoke((MethodInvoker)(() => dialog.Controls.OfType<Button>().Single(button => button.Text == caption).PerformClick()));
        }

        /// <summary>
        /// Waits for the wizard to close and returns the page that Program shows next.
        /// </summary>
        public PageIndex Closed()
        {
            Assert.True(ui.Join(TimeSpan.FromSeconds(20)), "the wizard did not close");
            return Common.NextPage;
        }

        public void Dispose()
        {
            if (ui.IsAlive)
            {
                Form.BeginInvoke((MethodInvoker)Form.Close);
                ui.Join(TimeSpan.FromSeconds(20));
            }
            Directory.Delete(Devices, true);
        }
    }
}
