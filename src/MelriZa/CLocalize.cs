using System.Globalization;

namespace MelriZa
{
    /// <summary>
    /// Chooses the culture of the user interface.
    /// </summary>
    public class CLocalize
    {
        private static CLocalize instance;

        public static CLocalize getInstance()
        {
            if (instance == null)
            {
                instance = new CLocalize();
            }
            return instance;
        }

        /// <summary>
        /// The user's UI culture.
        /// </summary>
        public CultureInfo getCulture()
        {
            return CultureInfo.CurrentUICulture;
        }
    }
}
