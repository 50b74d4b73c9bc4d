/*
 * Groups images, font, colors and layout positions into one value-type struct. Copying a Theme
 * copies references to its Image and Font objects, not the objects themselves.
 */
using System.Drawing;

namespace MelriZa
{
    public struct Theme
    {
        public Image ProductImage;
        public Image Background;
        public Image ButtonImage;
        public Font DefaultFont;

        public Color ProgressBarColor;
        public Color ProgressBorderColor;
        public Color ProgressBackColor;

        public Color ButtonForeColor;

        public int ButtonLocationX;
        public int ButtonLocationY;

        public int HeaderX;
        public int HeaderY;
    }
}
