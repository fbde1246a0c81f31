/*
 * Lists the available languages as radio buttons, with the current one checked. OK or a
 * double-click assigns the checked language's name to CultureManager.CurrentLanguageName and
 * closes the window. Cancel closes it with no change.
 */
using Velnoza.Wpf.Localization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace FenneRa
{
    /// <summary>
    /// Interaction logic for Languages.xaml
    /// </summary>
    public partial class Languages : Window
    {
        public Languages()
        {
            InitializeComponent();
            ShowLanguages();        
        }

        private void ShowLanguages()
        {
            foreach (string language in ResourceLanguageHandler.AvailableLanguages)
            {
                RadioButton button = new RadioButton();
                button.Content = language;
                // An exact string match, so if the current name is not in the list, no button
                // starts checked, and OK leaves the window open until one is chosen.
                button.IsChecked = (language == ResourceLanguageHandler.getCurrentLanguage());
                this.lstLanguages.Items.Add(button);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Every item is one of the RadioButtons added by ShowLanguages, so the cast holds.
            foreach (RadioButton button in lstLanguages.Items)
            {
                if (button.IsChecked.Value)
                {
                    CultureManager.CurrentLanguageName = button.Content.ToString();
                    Close();
                }
            }
        }

        private void lstLanguages_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click runs the same code as OK and applies whichever button is checked.
            btnOK_Click(sender, e);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
