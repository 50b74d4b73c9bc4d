using System;
using System.Drawing;
using System.IO;

namespace MelriZa
{
    /// <summary>
    /// State and look shared by the pages of the updater.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Created by Program from resfile before the first page opens.
        /// </summary>
        public static UpdateInfo updateInfo;

        /// <summary>
        /// The string resources ship in English only.
        /// </summary>
        public static bool englishver = true;

        /// <summary>
        /// The firmware resource file beside the executable.
        /// </summary>
        public static string resfile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FWUpdate.resources");

        /// <summary>
        /// Build flag for a dummy build, which marks its header.
        /// </summary>
        public static bool fordummy = false;

        public static Color greendarktheme = Color.FromArgb(68, 214, 44);
        public static Color lightgray = Color.LightGray;
        public static Color btnfontcolor = Color.White;

        /// <summary>
        /// Width of the logo at the right of the header, on the 730-pixel design.
        /// </summary>
        public static int logowidth = 120;

        /// <summary>
        /// Space below the buttons and between them, in pixels.
        /// </summary>
        public static int hspacebtnbottom = 24;
        public static int wspacebutton = 15;

        /// <summary>
        /// The page that Program shows when the current one closes.
        /// </summary>
        public static PageIndex NextPage = PageIndex.FormUpdater;

        /// <summary>
        /// A USB device by its vendor and product ID, each as four-digit hex text.
        /// </summary>
        public class VidPid
        {
            public readonly string vid;
            public readonly string pid;

            public VidPid(string vid, string pid)
            {
                this.vid = vid;
                this.pid = pid;
            }
        }
    }
}
