/*
 * Shows how many channels, devices, telegrams and objects a project tree holds. The constructor
 * starts all four counts at zero. Update recounts when given a RootNode and ignores any other
 * argument. Reset sets the counts back to zero, and the other lifecycle methods do nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenneRa
{
    /// <summary>
    /// Interaction logic for SummeryView.xaml
    /// </summary>
    public partial class SummeryView : UserControl, IGUIView
    {
        public SummeryView()
        {
            InitializeComponent();
            Reset();
        }

        #region IGUIView

        public void Init()
        {
            
        }

        public void Reset()
        {
            lblChannel.Content = 0;
            lblDevices.Content = 0;
            lblTelegrams.Content = 0;
            lblObjects.Content = 0;
        }

        public void Update(object obj = null)
        {
            if (obj is RootNode)
            {
                RootNode rootNode = obj as RootNode;
                int channels = 0;
                int devices = 0;
                int telegrams = 0;
                int objs = 0;

                // Walks four fixed levels: root children count as channels, their children as
                // devices, and theirs as telegrams, while objects are counted from each telegram's
                // branch count. For example, 1 channel with 2 devices, each holding 3 telegrams of
                // 4 objects, shows 1, 2, 6 and 24.
                foreach (ChannelNode channel in rootNode.Branches)
                {
                    channels++;
                    // Devices and telegrams are iterated as BranchNode, so any branch type at
                    // those levels is counted, while the root's branches must be ChannelNode or
                    // the cast throws.
                    foreach (BranchNode device in channel.Branches)
                    {
                        devices++;
                        foreach (BranchNode tel in device.Branches)
                        {
                            telegrams++;
                            objs += tel.Branches.Count;
                        }
                    }
                }
                // The labels are set only after the whole tree is counted.
                lblChannel.Content = channels;
                lblDevices.Content = devices;
                lblTelegrams.Content = telegrams;
                lblObjects.Content = objs;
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
    }
}
