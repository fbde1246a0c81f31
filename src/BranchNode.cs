using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace FenneRa
{
    /// <summary>
    /// Class defines a node that holds properties and other nodes.
    /// Inherits from BaseNode
    /// </summary>
    public class BranchNode : BaseNode
    {
        #region Private members

        private ObservableCollection<BranchNode> branches = new ObservableCollection<BranchNode>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for a node without parent.
        /// </summary>
        public BranchNode(string header, BitmapImage image)
            : base(header, image, null) { }

        public BranchNode(string header, BitmapImage image, BaseNode parent)
            : base(header, image, parent) { }

        #endregion

        #region Public methods

        /// <summary>
        /// Saves the node as an element named as its class, Channel for ChannelNode, 
        /// with its properties as attributes and the nodes below it as elements.
        /// </summary>
        public override XElement Save()
        {
            // "Node" is removed wherever it occurs in the class name: ChannelNode gives "Channel",
            // DeviceNode gives "Device". Properties must be set before saving.
            XElement xml = new XElement(GetType().Name.Replace("Node", ""), Properties.FetchProperties());
            // Children are written in Branches order, and loading reads them back in element
            // order.
            foreach (BranchNode branch in branches)
            {
                xml.Add(branch.Save());
            }
            return xml;
        }

        /// <summary>
        /// True while a new node may be added below this node.
        /// </summary>
        public virtual bool AllowNewNode()
        {
            // A plain branch accepts no new node. Subclasses override this.
            return false;
        }

        /// <summary>
        /// The properties of this node that are in conflict.
        /// </summary>
        public virtual InvalidProperty[] InvalidProperties()
        {
            return new InvalidProperty[0];
        }

        #endregion

        #region Public properties

        public ObservableCollection<BranchNode> Branches
        {
            get { return branches; }
        }

        /// <summary>
        /// Stays null until a subclass constructor assigns it.
        /// </summary>
        public BaseProperties Properties { get; set; }

        #endregion
    }
}
