/*
 * Edits the name, object ID, Modbus register and Modbus data type of an ObjectNode, and shows the
 * M-Bus data type derived from the Modbus type. Update loads the node's ObjectProperties and keeps
 * that reference. Focus loss, Return and combo changes all go through PropertyChanged, which
 * writes every field back into that object and then calls ProjectHandler.BasicPropertyChanged. The
 * combo's SelectionChanged handler is detached while the code sets the selection, so loading or
 * resetting is not taken as an edit. The edit handlers dereference the stored properties, so
 * Update must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Velnoza.Wpf.Localization;


namespace FenneRa
{
    /// <summary>
    /// Interaction logic for ObjectBasicPropertiesView.xaml
    /// </summary>
    public partial class ObjectBasicPropertiesView : UserControl, IGUIView
    {
        ProjectHandler projectHandler;
        /// <summary>
        /// Set only by Update; edits change this object in place rather than a copy.
        /// </summary>
        ObjectProperties properties;
        /// <summary>
        /// Filled once by the static constructor and shared by all instances.
        /// </summary>
        static ModbusDataTypes[] modbusDataTypes;

        static ObjectBasicPropertiesView()
        {
            modbusDataTypes = ListModbusDatatypes();
        }

        #region Constructor

        public ObjectBasicPropertiesView(ProjectHandler projectHandler)
        {
            InitializeComponent();
            this.projectHandler = projectHandler;
        }

        #endregion

        #region Event handlers
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            // The selection is cleared on focus loss whether or not the name changed.
            if (properties.Name != txtName.Text)
                PropertyChanged();
            txtName.Select(0, 0);
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Unlike focus loss, Return clears the selection only when the name actually
                // changed.
                if (properties.Name != txtName.Text)
                {
                    PropertyChanged();
                    txtName.Select(0, 0);
                }
            }
        }

        private void txtModbusRegister_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            try
            {
                // Expects the DeviceNode two parent levels above the object's owner; if it is not
                // there, a dereference throws and the catch rejects the keystroke.
                DeviceNode dev = properties.Owner.Parent.Parent as DeviceNode;
                DeviceProperties devProp = dev.Properties as DeviceProperties;

                // The bounds depend on protocol: JBus passes 0 to 0xFFFF, and any other protocol
                // passes 1 to 0x10000 (65536).
                ulong lower = (ulong)((devProp.Protocol == Protocol.JBus) ? 0x0000 : 0x0001);
                ulong upper = (ulong)((devProp.Protocol == Protocol.JBus) ? 0xFFFF : 0x10000);

                // Handled set to true discards the typed character, so input gets through only
                // when the check returns true.
                e.Handled = !Functions.CheckTextBoxInput<UInt32>(sender as TextBox, e, UInt32.TryParse, lower, upper);
            }
            catch
            {
                // Any failure, such as a missing device or properties, blocks the input instead of
                // letting it through.
                e.Handled = true;
            }
        }

        private void txtModbusRegister_LostFocus(object sender, RoutedEventArgs e)
        {
            // Compares text, not numbers: "010" against a stored 10 counts as a change, and
            // PropertyChanged then stores 10.
            if (txtModbusRegister.Text != properties.RegisterRead.ToString())
                PropertyChanged();
        }

        private void txtModbusRegister_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (txtModbusRegister.Text != properties.RegisterRead.ToString())
                    PropertyChanged();
            }
        }

        private void cmbModbusDataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The M-Bus type is recomputed from the new Modbus type and shown before the
            // write-back.
            txtMBusDataType.Text = Functions.ModbusToMBus((ModbusDataTypes)cmbModbusDataType.SelectedItem).ToString();
            PropertyChanged();
        }

        #endregion

        #region Methods

        private void PropertyChanged()
        {
            // Each field falls back to its stored value when the text is invalid. A blank name
            // keeps the old name, "300" fails the byte parse and keeps the old ID, and the text
            // boxes are not reset to match.
            properties.Name = string.IsNullOrWhiteSpace(txtName.Text) ? properties.Name : txtName.Text;
            properties.ObjectId = byte.TryParse(txtObjectID.Text, out byte objectId) ? objectId : properties.ObjectId;
            properties.RegisterRead = UInt32.TryParse(txtModbusRegister.Text, out uint registerRead) ? registerRead : properties.RegisterRead;
            // Unboxing requires a selected item; a null selection would throw here.
            properties.ModbusDT = (ModbusDataTypes)cmbModbusDataType.SelectedItem;
            // Notification comes only after all fields are written, so the handler sees the
            // complete new state.
            projectHandler.BasicPropertyChanged(properties.Owner);
        }

        #endregion

        #region IGUIView

        public void Init()
        {
            
        }

        public void Reset()
        {
            txtName.Text = "";
            txtObjectID.Text = "";
            txtModbusRegister.Text = "";
            txtMBusDataType.Text = "";

            // Detached so that replacing the items and selecting INT16 does not run
            // PropertyChanged against the last loaded properties.
            cmbModbusDataType.SelectionChanged -= cmbModbusDataType_SelectionChanged;
            cmbModbusDataType.ItemsSource = null;
            // Setting null first forces the combo to rebind to the shared array.
            cmbModbusDataType.ItemsSource = modbusDataTypes;
            cmbModbusDataType.SelectedItem = ModbusDataTypes.INT16;
            cmbModbusDataType.SelectionChanged += cmbModbusDataType_SelectionChanged;
        }

        public void Update(object obj = null)
        {
            if (obj is ObjectNode)
            {
                ObjectNode node = obj as ObjectNode;
                properties = node.Properties as ObjectProperties;

                txtName.Text = properties.Name;
                txtObjectID.Text = properties.ObjectId.ToString();
                txtModbusRegister.Text = properties.RegisterRead.ToString();

                // Same detach as in Reset, so showing a node's stored type is not written back as
                // an edit.
                cmbModbusDataType.SelectionChanged -= cmbModbusDataType_SelectionChanged;
                cmbModbusDataType.SelectedItem = properties.ModbusDT;
                cmbModbusDataType.SelectionChanged += cmbModbusDataType_SelectionChanged;
                // Shows the stored M-Bus type as it is, without deriving it again from the Modbus
                // type.
                txtMBusDataType.Text = properties.MBusDT.ToString();
                txtNode.Text = properties.Name;
            }
        }

        public void Reload()
        {
            
        }

        public void Default()
        {
            
        }

        public void Unselect()
        {
            
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Enum.GetValues returns members sorted by value, so the list runs from INT16 (0) to MOD64
        /// (11).
        /// </summary>
        static ModbusDataTypes[] ListModbusDatatypes()
        {
            List<ModbusDataTypes> list = new List<ModbusDataTypes>();
            foreach (ModbusDataTypes selector in Enum.GetValues(typeof(ModbusDataTypes)))
            {
                list.Add(selector);
            }
            return list.ToArray();
        }

        #endregion
    }
}
