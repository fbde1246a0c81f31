/*
 * A tree node for one data record that sits under a telegram, which in turn sits under a device.
 * Its settings live in an ObjectProperties instance, which either gets default values or is read
 * from an XML element, and the public properties only read from that instance. Whether a new node
 * may be added is left to the device. Validation checks the read and write registers against the
 * device's protocol.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Velnoza.Wpf.Localization;

namespace FenneRa
{
    /// <summary>
    /// Class defines Object node, mapping Modbus registers to one M-Bus data record.
    /// Inherits from BranchNode
    /// </summary>
    public class ObjectNode : BranchNode
    {
        #region Constructor

        /// <summary>
        /// Constructor for a new object with default properties.
        /// </summary>
        /// <param name="parent">Telegram holding the Object node.</param>
        public ObjectNode(BaseNode parent)
            : base
            (
                ResourceLanguageHandler.getValue("Object"),
                new BitmapImage(new Uri("pack://application:,,,/FenneRa;component/Images/Object.png")),
                parent
            )
        {
            // The properties must exist before DefaultValues can fill them; the XML constructor
            // skips this step, so its values come from the element alone.
            Properties = new ObjectProperties(this);
            Properties.DefaultValues();
        }

        /// <summary>
        /// Constructor using defining XML element.
        /// </summary>
        /// <param name="xml">Defining XML element for Object node.</param>
        /// <param name="parent">Telegram holding the Object node.</param>
        public ObjectNode(XElement xml, BaseNode parent)
            : base
            (
                ResourceLanguageHandler.getValue("Object"),
                new BitmapImage(new Uri("pack://application:,,,/FenneRa;component/Images/Object.png")),
                parent
            )
        {
            Properties = new ObjectProperties(xml, this);
        }

        #endregion

        #region Public methods

        public override bool AllowNewNode()
        {
            return Device.AllowNewNode();
        }

        /// <summary>
        /// Collects the findings of both register checks into one array; an empty array means
        /// neither check reported anything.
        /// </summary>
        public override InvalidProperty[] InvalidProperties()
        {
            List<InvalidProperty> invalidProperties = new List<InvalidProperty>();
            // The protocol is taken from the grandparent device, so the cast assumes that device's
            // Properties are DeviceProperties.
            Protocol protocol = (Device.Properties as DeviceProperties).Protocol;

            invalidProperties.AddRange(Functions.CheckRegisterOutsideBoundaries(this, protocol, "RegisterRead"));
            invalidProperties.AddRange(Functions.CheckRegisterOutsideBoundaries(this, protocol, "RegisterWrite"));

            return invalidProperties.ToArray();
        }

        #endregion

        #region Public properties

        public byte ObjectId
        {
            get { return ObjectProperties.ObjectId; }
        }

        public string Name
        {
            get { return ObjectProperties.Name; }
        }

        /// <summary>
        /// Gives the read register only; the write register is not exposed here.
        /// </summary>
        public uint ModbusRegister
        {
            get { return ObjectProperties.RegisterRead; }
        }

        public ModbusDataTypes ModbusDataType
        {
            get { return ObjectProperties.ModbusDT; }
        }

        public MBusDataTypes MBusDataType
        {
            get { return ObjectProperties.MBusDT; }
        }

        /// <summary>
        /// Two levels up: the parent is the telegram and its parent is the device; any other tree
        /// shape gives null.
        /// </summary>
        private DeviceNode Device
        {
            get { return Parent.Parent as DeviceNode; }
        }

        private ObjectProperties ObjectProperties
        {
            get { return Properties as ObjectProperties; }
        }

        #endregion
    }
}
