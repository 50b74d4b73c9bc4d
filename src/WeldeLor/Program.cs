using MelriZa;
using System;
using System.Windows.Forms;

namespace WeldeLor
{
    static class Program
    {
        /// <summary>
        /// Runs the pages that Common.NextPage names, from the updater until Close.
        /// </summary>
        [STAThread]
        static void Main()
        {
            log4net.Config.BasicConfigurator.Configure();
            Application.EnableVisualStyles();

            Common.updateInfo = new UpdateInfo();
            Common.NextPage = PageIndex.FormUpdater;

            while (Common.NextPage != PageIndex.Close)
            {
                if (Common.NextPage == PageIndex.FormCongratulation)
                {
                    string title = string.Format(Localization.ResourceStr.Title, Common.updateInfo.product_name.ToUpper());
                    MessageBox.Show(Localization.ResourceStr.congratulations, title);
                    Common.NextPage = PageIndex.Close;
                }
                else
                {
                    // FormUpdater and FormRetry both run the wizard from its first stage.
                    Application.Run(new Form_Update());
                }
            }
        }
    }
}
