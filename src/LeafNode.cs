/*
 * Abstract node type that adds no members and passes header, image and parent straight to
 * BaseNode.
 */
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace FenneRa
{
    public abstract class LeafNode : BaseNode
    {
        #region Constructor

        public LeafNode(string header, BitmapImage image, BaseNode parent)
            : base(header, image, parent) { }

        #endregion Constructor
    }
}
