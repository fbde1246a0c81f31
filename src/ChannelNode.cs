using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Velnoza.Wpf.Localization;

namespace FenneRa
{
    /// <summary>
    /// Class defines Channel node, holding up to 32 devices.
    /// Inherits from BranchNode
    /// </summary>
    public class ChannelNode : BranchNode
    {
        #region Constructor

        /// <summary>
        /// Constructor for a new, empty channel.
        /// </summary>
        /// <param name="parent">Parent node for Channel node.</param>
        public ChannelNode(BaseNode parent)
            : base
            (
                ResourceLanguageHandler.getValue("Channel"),
                new BitmapImage(new Uri("pack://application:,,,/FenneRa;component/Images/Channel.png")),
                parent
            )
        {
            // A new channel starts with no devices and no DefaultValues call.
            Properties = new ChannelProperties(this);
        }

        /// <summary>
        /// Constructor using defining XML element.
        /// </summary>
        /// <param name="xml">Defining XML element for Channel node.</param>
        /// <param name="parent">Parent node for Channel node.</param>
        public ChannelNode(XElement xml, BaseNode parent)
            : base
            (
                ResourceLanguageHandler.getValue("Channel"),
                new BitmapImage(new Uri("pack://application:,,,/FenneRa;component/Images/Channel.png")),
                parent
            )
        {
            Properties = new ChannelProperties(xml, this);

            // Every child element is read as a device, whatever its name.
            foreach (var deviceXML in xml.Elements())
            {
                Branches.Add(new DeviceNode(deviceXML, this));
            }
        }

        #endregion

        #region Public methods

        public override bool AllowNewNode()
        {
            // At most 32 devices. Loading from XML doesn't check this, so a loaded channel can
            // hold more.
            return Branches.Count < 32;
        }

        public override InvalidProperty[] InvalidProperties()
        {
            List<InvalidProperty> invalidProperties = new List<InvalidProperty>();

            // Each device holding a primary address that another device also holds gets a warning.
            // T must be the property's exact type, since the value is unboxed.
            invalidProperties.AddRange(Functions.CheckForDuplication<ushort>(
                "PrimaryAddress",
                this,
                ResourceLanguageHandler.getValue(2601)));

            // Secondary addresses are compared as exact strings, so case and spacing count.
            invalidProperties.AddRange(Functions.CheckForDuplication<string>(
                "SecondaryAddress",
                this,
                ResourceLanguageHandler.getValue(2602)));

            return invalidProperties.ToArray();
        }

        #endregion
    }
}
