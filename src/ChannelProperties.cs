using System.Xml.Linq;
using Velnoza.Wpf.Localization;

namespace FenneRa
{
    /// <summary>
    /// Adds no state or behaviour of its own; every constructor passes its arguments to
    /// BaseProperties unchanged.
    /// </summary>
    public class ChannelProperties : BaseProperties
    {
        public ChannelProperties()
            : base()
        {
        }
        public ChannelProperties(BaseNode owner)
            : base(owner)
        {
        }
        /// <summary>
        /// Constructor takes an XElement object as a parameter.
        /// </summary>
        /// <param name="xml">XElement object containg object adresss.</param>
        public ChannelProperties(XElement xml, BaseNode owner)
            : base(xml, owner)
        {
        }
    }
}
