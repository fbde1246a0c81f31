using System;

namespace Velnoza.Wpf.Localization
{
    /// <summary>
    /// Holds the current language and tells when it changes.
    /// </summary>
    public static class CultureManager
    {
        #region Private members

        private static string currentLanguageName = "English";

        #endregion

        #region Public properties

        /// <summary>
        /// Raised when the current language has changed.
        /// </summary>
        public static event EventHandler UICultureChanged;

        /// <summary>
        /// Name of the current language, one of ResourceLanguageHandler.AvailableLanguages.
        /// </summary>
        public static string CurrentLanguageName
        {
            get { return currentLanguageName; }
            set
            {
                if (currentLanguageName == value)
                    return;
                currentLanguageName = value;
                if (UICultureChanged != null)
                    UICultureChanged(null, EventArgs.Empty);
            }
        }

        #endregion
    }
}
