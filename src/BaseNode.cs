using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace FenneRa
{
    /// <summary>
    /// Class defines the base of every node in the project tree.
    /// </summary>
    public abstract class BaseNode : INotifyPropertyChanged
    {
        #region Private members

        private string header;
        private BitmapImage image;
        private BaseNode parent;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor defining the node.
        /// </summary>
        /// <param name="header">Header shown for the node.</param>
        /// <param name="image">Image shown beside the header.</param>
        /// <param name="parent">Parent node, null for the root.</param>
        public BaseNode(string header, BitmapImage image, BaseNode parent)
        {
            this.header = header;
            this.image = image;
            this.parent = parent;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Saves the node and the nodes below it as an XML element.
        /// </summary>
        public abstract XElement Save();

        /// <summary>
        /// The header of the node, preceded by the headers up to its device.
        /// </summary>
        public virtual string GetFullHeader()
        {
            // With no device above this node, the headers run up to the node just below the root.
            return GetHeaderToParent(typeof(DeviceNode));
        }

        /// <summary>
        /// The headers from the nearest node of the given type, or from below the root, down to this node.
        /// </summary>
        /// <param name="parentType">Type of the node where the header starts.</param>
        public string GetHeaderToParent(Type parentType)
        {
            string fullHeader = Header;
            BaseNode node = this;
            // Climbs until a node of parentType is reached, or until the next parent is null or
            // the root, so the root's header never appears. A node "X" under device "Device 1"
            // gives "Device 1.X".
            while (!parentType.IsInstanceOfType(node) && node.Parent != null && !(node.Parent is RootNode))
            {
                node = node.Parent;
                fullHeader = string.Format("{0}.{1}", node.Header, fullHeader);
            }
            return fullHeader;
        }

        #endregion

        #region Public properties

        public event PropertyChangedEventHandler PropertyChanged;

        public string Header
        {
            get { return header; }
            set
            {
                header = value;
                // Only Header raises PropertyChanged. Setting Parent gives no notice.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Header"));
            }
        }

        public BitmapImage Image
        {
            get { return image; }
        }

        public BaseNode Parent
        {
            get { return parent; }
            // The setter lets a node be moved under another parent. Nothing here adds it to or
            // removes it from any Branches collection.
            set { parent = value; }
        }

        #endregion
    }
}
