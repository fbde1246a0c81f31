/*
 * Shows the project's conflicts as a grid with error and warning totals, and lets the user jump to
 * the node behind a conflict. The Update button and Reload both fetch the array from
 * ProjectHandler.GetConflicts and hand it to Update, which rebinds the grid, recounts and sorts by
 * Type. Double-clicking a row sends the conflict's branch back to the ProjectHandler so the main
 * views display it. The InvalidType enum with Error and Warning is declared at the end.
 */
using Velnoza.Wpf.Localization;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace FenneRa
{
    /// <summary>
    /// Interaction logic for Conflicts.xaml
    /// </summary>
    public partial class Conflicts : Window, IGUIView
    {
        /// <summary>
        /// Shared handler that supplies the conflicts and drives the main window's views when a row
        /// is opened.
        /// </summary>
        ProjectHandler projectHandler;

        public Conflicts(ProjectHandler projectHandler)
        {
            InitializeComponent();
            this.projectHandler = projectHandler;
            
        }

        private void dgConflicts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The type test is also false for null, so empty selections and rows of any other type
            // are ignored.
            if (dgConflicts.SelectedItem != null
                && dgConflicts.SelectedItem is InvalidProperty)
            {
                InvalidProperty invalidProperty = dgConflicts.SelectedItem as InvalidProperty;

                // All three calls receive the same branch, so the list, basic properties and
                // property views all show the conflicting node.
                projectHandler.DisplayListView(invalidProperty.Branch);
                projectHandler.DisplayBasicProperties(invalidProperty.Branch);
                projectHandler.DisplayProperties(invalidProperty.Branch.Properties);
            }

        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            InvalidProperty[] conflicts = projectHandler.GetConflicts();
            Update(conflicts);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SummarizeConflicts(InvalidProperty[] conflicts)
        {
            // Counts by runtime subtype, so an entry that is neither ErroredProperty nor
            // WarnedProperty is in neither total; for example, 3 errors and 2 warnings show "3"
            // and "2" even if the grid has more rows.
            int errors = conflicts.Count(p => p is ErroredProperty);
            int warnings = conflicts.Count(p => p is WarnedProperty);

            txtErrors.Text = errors.ToString();
            txtWarnings.Text = warnings.ToString();
        }

        private void SortByTypeAscending()
        {
            // Clearing first keeps repeated updates from stacking a second "Type" sort on the
            // view.
            dgConflicts.Items.SortDescriptions.Clear();
            dgConflicts.Items.SortDescriptions.Add(new SortDescription("Type", ListSortDirection.Ascending));
            dgConflicts.Items.Refresh();
        }

        private void help_Click(object sender, RoutedEventArgs e)
        {
            // Opens the named topic in the help file found in the application's base directory.
            Help.ShowHelp(null,
            AppDomain.CurrentDomain.BaseDirectory + "Modbus2MBus.chm",
            "HM_Config_Conflicts.htm");
        }

        #region IGUIView

        public void Init()
        {
            
        }
        public void Reset()
        {
            // Only the grid is emptied; the error and warning totals keep their last values.
            dgConflicts.ItemsSource = null;
        }

        public void Update(object obj = null)
        {
            // Any other argument, including the default null, leaves the view unchanged.
            if (obj is InvalidProperty[])
            {
                // Setting null first makes the grid rebind even when the same array instance is
                // passed again.
                dgConflicts.ItemsSource = null;
                dgConflicts.ItemsSource = obj as InvalidProperty[];
                SummarizeConflicts(obj as InvalidProperty[]);
                // Sorting comes after binding because the sort applies to the items view of the
                // current source.
                SortByTypeAscending();
            }
        }

        public void Reload()
        {
            InvalidProperty[] conflicts = projectHandler.GetConflicts();
            Update(conflicts);
        }

        public void Default()
        {
            
        }

        public void Unselect()
        {
            // An index of -1 clears the grid's selection.
            dgConflicts.SelectedIndex = -1;
        }

        #endregion


    }

    public enum InvalidType { Error, Warning }
}
