using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Velnoza.Wpf.Localization;

namespace FenneRa
{
    /// <summary>
    /// Class defines Device node, an M-Bus slave read from a Modbus slave.
    /// Inherits from BranchNode
    /// </summary>
    public class DeviceNode : BranchNode
    {
        #region Constructor

        /// <summary>
        /// Constructor for a new device with default properties and one telegram.
        /// </summary>
        /// <param name="parent">Parent node for Device node.</param>
        public DeviceNode(BaseNode parent)
            : base
            (
                ResourceLanguageHandler.getValue("Device"),
                new BitmapImage(new Uri("pack://application:,,,/FenneRa;component/Images/Device.png")),
                parent
            )
        {
            Properties = new DeviceProperties(this);
            // Defaults are set only for a new device. The XML path reads the values from
            // attributes.
            Properties.DefaultValues();
            // A new device always starts with one telegram, which the TelegramNode property reads
            // as the first branch.
            Branches.Add(new TelegramNode(this));
        }

        /// <summary>
        /// Constructor using defining XML element.
        /// </summary>
        /// <param name="xml">Defining XML element for Device node.</param>
        /// <param name="parent">Parent node for Device node.</param>
        public DeviceNode(XElement xml, BaseNode parent)
            : base
            (
                ResourceLanguageHandler.getValue("Device"),
                new BitmapImage(new Uri("pack://application:,,,/FenneRa;component/Images/Device.png")),
                parent
            )
        {
            Properties = new DeviceProperties(xml, this);

            // Each child element becomes a TelegramNode. With no child elements Branches stays
            // empty, and TelegramNode then throws.
            foreach (var telegramXML in xml.Elements())
            {
                Branches.Add(new TelegramNode(telegramXML, this));
            }
        }

        #endregion

        #region Public methods

        public override bool AllowNewNode()
        {
            // Reading the length recalculates the telegram's length
            int length = DeviceProperties.Length;
            // The device accepts a new node only while its telegram does.
            return TelegramNode.AllowNewNode();
        }

        public override InvalidProperty[] InvalidProperties()
        {
            // Reading the length recalculates the telegram's length
            int length = DeviceProperties.Length;
            List<InvalidProperty> invalidProperties = new List<InvalidProperty>();

            // Checks InitRegister against the limits of the device's protocol.
            invalidProperties.AddRange(Functions.CheckRegisterOutsideBoundaries(
                this,
                DeviceProperties.Protocol,
                "InitRegister"));

            return invalidProperties.ToArray();
        }

        #endregion

        #region Public properties

        public TelegramNode TelegramNode
        {
            // Assumes the first branch is the telegram. Any other node type gives null.
            get { return Branches[0] as TelegramNode; }
        }

        public string Name
        {
            get { return DeviceProperties.Name; }
        }

        public ushort SlaveAddress
        {
            get { return DeviceProperties.SlaveAddress; }
        }

        public ushort PrimaryAddress
        {
            get { return DeviceProperties.PrimaryAddress; }
        }

        public string SecondaryAddress
        {
            get { return DeviceProperties.SecondaryAddress; }
        }

        /// <summary>
        /// The hex of the Base property.
        /// </summary>
        public string Offset
        {
            // Base must hold a HexStringPair, or this cast throws.
            get { return ((HexStringPair)DeviceProperties.Base).Hex; }
        }

        private DeviceProperties DeviceProperties
        {
            // Null when Properties is no DeviceProperties. The getters above then throw.
            get { return Properties as DeviceProperties; }
        }

        #endregion
    }
}
