/*
 * Shows a device node's name, slave address and primary address in text boxes and writes edits
 * back to that node's DeviceProperties. Update must load a DeviceNode first, because every handler
 * reads the stored properties. Edits are committed when a box loses focus or Return is pressed,
 * and only if the text differs from the stored value. The commit then passes the node's owner to
 * ProjectHandler.BasicPropertyChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenneRa
{
    /// <summary>
    /// Interaction logic for DevcieBasicPropertiesView.xaml
    /// </summary>
    public partial class DevcieBasicPropertiesView : UserControl, IGUIView
    {
        /// <summary>
        /// Receives BasicPropertyChanged after each commit.
        /// </summary>
        private ProjectHandler projectHandler;
        /// <summary>
        /// Set by Update from the selected DeviceNode and read by every commit check.
        /// </summary>
        private DeviceProperties properties;

        public DevcieBasicPropertiesView(ProjectHandler projectHandler)
        {
            InitializeComponent();
            this.projectHandler = projectHandler;
        }
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Select(0, 0) runs whether or not the name changed, which drops any selection and
            // puts the caret at the start.
            if (this.properties.Name != this.txtName.Text)
               this.PropertyChanged();
            this.txtName.Select(0, 0);
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            // Unlike the other boxes, Return here also resets the selection, but only when the
            // name has changed.
            if (e.Key == Key.Return)
                if(this.properties.Name != this.txtName.Text)
                {
                   this.PropertyChanged();
                   this.txtName.Select(0, 0);
                }
        }
        private void txtSlaveAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Bounds 1 and 247 and byte.TryParse go to Functions.CheckTextBoxInput; a false
                // result or any exception from it marks the keystroke handled, so the character is
                // not inserted.
                e.Handled = !Functions.CheckTextBoxInput<byte>(sender as TextBox, e, byte.TryParse, 1, 247);
            }
            catch
            {
                e.Handled = true;
            }
        }
        private void txtSlaveAddress_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.properties.SlaveAddress.ToString() != this.txtSlaveAddress.Text)
                this.PropertyChanged();
        }
        private void txtSlaveAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                if (this.properties.SlaveAddress.ToString() != this.txtSlaveAddress.Text)
                    this.PropertyChanged();
        }
        private void txtPrimary_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Same check as the slave address, but with bounds 0 and 250.
                e.Handled = !Functions.CheckTextBoxInput<byte>(sender as TextBox, e, byte.TryParse, 0, 250);
            }
            catch
            {
                e.Handled = true;
            }

        }
        private void txtPrimaryAddress_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.properties.PrimaryAddress.ToString() != this.txtPrimaryAddress.Text)
                this.PropertyChanged();
        }
        private void txtPrimaryAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                if (this.properties.PrimaryAddress.ToString() != this.txtPrimaryAddress.Text)
                    this.PropertyChanged();
        }
        /// <summary>
        /// Commits all three boxes together, whichever one triggered it. A blank name keeps the old
        /// name. Text that byte.TryParse rejects keeps the old address; for example "300" overflows
        /// a byte and "ab" is not a number.
        /// </summary>
        void PropertyChanged()
        {
            this.properties.Name = (string.IsNullOrWhiteSpace(this.txtName.Text)) ? this.properties.Name : this.txtName.Text;
            this.properties.SlaveAddress = Byte.TryParse(this.txtSlaveAddress.Text, out byte slaveAddress) ? slaveAddress : this.properties.SlaveAddress;
            this.properties.PrimaryAddress = Byte.TryParse(this.txtPrimaryAddress.Text, out byte primaryAddress) ? primaryAddress : this.properties.PrimaryAddress;
            this.projectHandler.BasicPropertyChanged(this.properties.Owner);
        }

        #region IGUIView Members

        public void Init()
        {
           
        }

        public void Reset()
        {
            this.txtName.Text = "";
            this.txtSlaveAddress.Text = "";
            this.txtPrimaryAddress.Text = "";
        }

        public void Update(object obj = null)
        {
            // Only a DeviceNode is loaded; any other argument, null included, leaves the view as
            // it was.
            if (obj as DeviceNode != null)
            {
                DeviceNode node = obj as DeviceNode;
                this.properties = node.Properties as DeviceProperties;
                this.txtName.Text = this.properties.Name;
                this.txtSlaveAddress.Text = this.properties.SlaveAddress.ToString();
                this.txtPrimaryAddress.Text = this.properties.PrimaryAddress.ToString();
                // The header box shows the name too, and it is only refreshed here, not on commit.
                this.txtNode.Text = this.properties.Name;
            }
        }

        public void Reload()
        {

        }

        public void Default()
        {
         
        }
        public void Unselect() { }
        #endregion
    }
}
