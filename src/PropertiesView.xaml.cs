/*
 * A user control that shows the selected object's properties in a Windows Forms property grid and
 * reports edits back to the project handler.
 */
using System.Windows.Controls;

namespace FenneRa
{
    /// <summary>
    /// Interaction logic for PropertiesView.xaml: the properties of the selected node in a property grid,
    /// in the order that PropertySorter gives.
    /// </summary>
    public partial class PropertiesView : UserControl, IGUIView
    {
        private ProjectHandler projectHandler;

        public PropertiesView(ProjectHandler projectHandler)
        {
            InitializeComponent();
            this.projectHandler = projectHandler;
        }

        /// <summary>
        /// Each edit is passed on as the node that owns the edited properties, so the selected
        /// object must be a BaseProperties.
        /// </summary>
        private void propertyGrid_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            projectHandler.PropertyChanged((propertyGrid.SelectedObject as BaseProperties).Owner);
        }

        #region IGUIView Members

        public void Init()
        {
        }

        public void Reset()
        {
            propertyGrid.SelectedObject = null;
        }

        /// <summary>
        /// Passing nothing clears the grid, as Reset does.
        /// </summary>
        public void Update(object obj = null)
        {
            propertyGrid.SelectedObject = obj;
        }

        public void Reload()
        {
            propertyGrid.Refresh();
        }

        public void Default()
        {
        }

        public void Unselect()
        {
        }

        #endregion IGUIView Members
    }
}
