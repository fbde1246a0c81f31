/*
 * Builds the top of the node tree: a node headed "Root" whose child after construction is one
 * ChannelNode. The ChannelNode is either created empty or loaded from the document's Channel
 * element.
 */
using System;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Velnoza.Wpf.Localization;

namespace FenneRa
{
    public class RootNode : BranchNode
    {
        private ChannelNode channelNode;

        public RootNode():
            base("Root", new BitmapImage(new Uri("pack://application:,,,/FenneRa;component/Images/Root.png")))
        {
            channelNode = new ChannelNode(this);

            Branches.Add(channelNode);
        }

        public RootNode(XDocument xml):
            base("Root", new BitmapImage(new Uri("pack://application:,,,/FenneRa;component/Images/Root.png")))
        {
            // XDocument.Element checks only the document's root element, so the root must be named
            // Channel.
            XElement el = xml.Element("Channel");
            channelNode = new ChannelNode(el,this);
            Branches.Add(channelNode);
        }

        public ChannelNode ChannelNode
        { get { return channelNode; } }
    }
}
