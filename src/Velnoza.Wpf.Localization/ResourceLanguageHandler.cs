/*
 * Reads each embedded resource whose name starts with the prefix as an XML language, keyed by its
 * Name attribute, mapping each Text element's Id to its text. Lookups use the language named by
 * CultureManager.CurrentLanguageName, so changing that name switches every later text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Velnoza.Wpf.Localization
{
    /// <summary>
    /// Hands out the texts of the current language. Each language is an XML file embedded 
    /// in the assembly, holding a text for each id or key.
    /// </summary>
    public static class ResourceLanguageHandler
    {
        #region Private members

        private const string resourcePrefix = "Language.";
        /// <summary>
        /// Loaded once, on the first use of this class; a repeated language Name or a repeated Id
        /// within one file makes loading throw.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> languages = LoadLanguages();

        #endregion

        #region Public methods

        public static string getValue(int id)
        {
            // An id of 42 looks up the key "42".
            return getValue(id.ToString());
        }

        public static string getValue(string key)
        {
            string text;
            // The current language must be among those loaded, or the indexer throws; a key with
            // no text comes back unchanged, so an untranslated "Untitled" shows as "Untitled".
            return languages[CultureManager.CurrentLanguageName].TryGetValue(key, out text) ? text : key;
        }

        public static string getCurrentLanguage()
        {
            return CultureManager.CurrentLanguageName;
        }

        #endregion

        #region Public properties

        public static string[] AvailableLanguages
        {
            get { return languages.Keys.ToArray(); }
        }

        #endregion

        #region Private methods

        private static Dictionary<string, Dictionary<string, string>> LoadLanguages()
        {
            Dictionary<string, Dictionary<string, string>> loaded = new Dictionary<string, Dictionary<string, string>>();
            Assembly assembly = typeof(ResourceLanguageHandler).Assembly;

            foreach (string resource in assembly.GetManifestResourceNames().Where(r => r.StartsWith(resourcePrefix)))
            {
                using (Stream stream = assembly.GetManifestResourceStream(resource))
                {
                    XElement language = XElement.Load(stream);
                    loaded.Add(language.Attribute("Name").Value,
                        language.Elements("Text").ToDictionary(t => t.Attribute("Id").Value, t => t.Value));
                }
            }
            return loaded;
        }

        #endregion
    }
}
