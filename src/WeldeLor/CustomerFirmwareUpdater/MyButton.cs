using System.Windows.Forms;

namespace CustomerFirmwareUpdater
{
    /// <summary>
    /// A button that can hide its focus rectangle.
    /// </summary>
    public class MyButton : Button
    {
        /// <summary>
        /// Whether a focus rectangle is drawn when the button has the focus.
        /// </summary>
        public bool ShowFocusRect { get; set; } = true;

        /// <summary>
        /// The button's Enabled state, as the designer sets it.
        /// </summary>
        public bool EnabledSet
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        protected override bool ShowFocusCues
        {
            get { return ShowFocusRect && base.ShowFocusCues; }
        }
    }
}
