/*
 * Checks that switching the current language changes the looked-up texts and raises the change
 * event, and that both language files define the same text ids. Tests run one at a time because
 * the current language is static state shared by all of them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Velnoza.Wpf.Localization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenneRa.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void ChoosingALanguageSwitchesTheTextsAndTellsTheWindow()
        {
            int changes = 0;
            System.EventHandler changed = (s, e) => changes++;
            CultureManager.UICultureChanged += changed;
            try
            {
                Assert.Equal(new[] { "English", "Svenska" }, ResourceLanguageHandler.AvailableLanguages.OrderBy(l => l));
                Assert.Equal("Cut", ResourceLanguageHandler.getValue(300));

                // Only a real change raises the event, so starting from English this gives exactly
                // one call.
                CultureManager.CurrentLanguageName = "Svenska";

                Assert.Equal(1, changes);
                Assert.Equal("Svenska", ResourceLanguageHandler.getCurrentLanguage());
                Assert.Equal("Klipp ut", ResourceLanguageHandler.getValue(300));
                Assert.Equal("Kanal", ResourceLanguageHandler.getValue("Channel"));
            }
            finally
            {
                // Restoring English and unsubscribing keeps later tests on the default language
                // even when an assertion fails.
                CultureManager.CurrentLanguageName = "English";
                CultureManager.UICultureChanged -= changed;
            }
            Assert.Equal("Channel", ResourceLanguageHandler.getValue("Channel"));
        }

        [Fact]
        public void EveryLanguageHoldsTheSameIds()
        {
            Assert.Equal(Ids("English"), Ids("Swedish"));
        }

        private static IEnumerable<string> Ids(string language)
        {
            // A name with no matching embedded resource gives a null stream, and the test fails.
            using (Stream stream = typeof(ResourceLanguageHandler).Assembly.GetManifestResourceStream("Language." + language + ".xml"))
            {
                return XElement.Load(stream).Elements("Text").Select(t => t.Attribute("Id").Value).OrderBy(id => id).ToList();
            }
        }
    }
}
