/*
 * A user control that lists the branches of one ChannelNode in the dgDevices grid and turns grid
 * selection, keys, mouse clicks, context menus and drag-and-drop into calls on the shared
 * ProjectHandler. The control holds two pieces of state: the handler, given at construction, and
 * the channel, set only when Update receives a ChannelNode. Add, paste and the move-menu bounds
 * all read that channel, so Update must run before those actions. Context menus are rebuilt on
 * every right-button press, so their enabled items follow the current selection and the project's
 * copied node.
 */
using Velnoza.Wpf.Localization;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Linq;

namespace FenneRa
{
    /// <summary>
    /// Interaction logic for ListViewChannel.xaml
    /// </summary>
    public partial class ListViewChannel : UserControl, IGUIView
    {
        /// <summary>
        /// Receives every add, copy, paste, remove, move and display request. It also supplies
        /// Project.CopiedNode, which decides whether Paste is enabled.
        /// </summary>
        private ProjectHandler projectHandler;
        /// <summary>
        /// The channel whose Branches feed the grid. It is the parent for Insert, Add and Paste,
        /// and it sets the limits for Move Up and Move Down.
        /// </summary>
        private ChannelNode channel;
        public ListViewChannel(ProjectHandler projectHandler)
        {
            // InitializeComponent runs first so that dgDevices exists before any handler or Update
            // touches it.
            this.InitializeComponent();
            this.projectHandler = projectHandler;
        }

        /// <summary>
        /// Reports the primary selected node and then the whole selection, so the handler gets
        /// both. Nothing is reported when SelectedItem is not a BaseNode, for example after
        /// Unselect sets the index to -1.
        /// </summary>
        private void dgDevices_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (dgDevices.SelectedItem is BaseNode)
            {
                BaseNode node = dgDevices.SelectedItem as BaseNode;
                projectHandler.ListNodeSelected(node);
                // ToArray below takes a snapshot, so later changes to the grid's selection do not
                // change what the handler received.
                IEnumerable<BaseNode> nodes = dgDevices.SelectedItems.Cast<BaseNode>();
                projectHandler.ListNodesSelected(nodes.ToArray());
            }
        }

        /// <summary>
        /// Builds a new menu on each press. The device menu needs a non-empty grid and a DeviceNode
        /// selection. Any other case, including no selection, gets the reduced EmptyViewMenu.
        /// </summary>
        private void dgDevices_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (dgDevices.Items.Count > 0 && dgDevices.SelectedItem is DeviceNode)
                this.ContextMenu = NodeMenu();
            else this.ContextMenu = EmptyViewMenu();
        }

        #region Methods

        /// <summary>
        /// Insert goes to the same method as the Add menu item. Passing KeyEventArgs as
        /// RoutedEventArgs works because it derives from it. Other keys are left untouched, since
        /// e.Handled is never set.
        /// </summary>
        private void dgDevices_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Insert)
                AddDeviceNode(sender, e);
            else if (e.Key == Key.Delete)
            {
                RemoveNode(sender, e);
                // Gives keyboard focus back to the grid after the removal, so another Delete or
                // Insert still reaches this handler.
                dgDevices.Focus();
            }
        }

        private void dgDevices_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click on a device opens its objects. Double-clicks with other
            // buttons, or on non-device rows, do nothing.
            if (e.ChangedButton == MouseButton.Left && dgDevices.SelectedItem is DeviceNode)
            {
                ShowObjects(sender, e);
            }
        }

        /// <summary>
        /// Menu used when no device is selected. Only Add and Paste can be active, and Paste only
        /// when the copied node is a DeviceNode, because this view holds devices.
        /// </summary>
        private ContextMenu EmptyViewMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem mnuAddDeviceNode = AddDeviceNodeMenu();
            MenuItem mnuCut = CutMenu();
            MenuItem mnuCopy = CopyMenu();
            MenuItem mnuPaste = PasteMenu();
            MenuItem mnuRemove = RemoveMenu();

            mnuCut.IsEnabled = false;
            mnuCopy.IsEnabled = false;
            mnuPaste.IsEnabled = projectHandler.Project.CopiedNode is DeviceNode;
            mnuRemove.IsEnabled = false;

            contextMenu.Items.Add(mnuAddDeviceNode);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(mnuCut);
            contextMenu.Items.Add(mnuCopy);
            contextMenu.Items.Add(mnuPaste);
            contextMenu.Items.Add(mnuRemove);

            return contextMenu;
        }

        /// <summary>
        /// Menu for a selected device. Cut is always off, Copy needs exactly one selected row, and
        /// Remove stays on. The move bounds use channel.Branches.Count. With 3 branches, index 0
        /// disables Up (0 &gt; 0 is false) and enables Down (0 &lt; 2). Index 2 enables Up and
        /// disables Down.
        /// </summary>
        private ContextMenu NodeMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem mnuAddDeviceNode = AddDeviceNodeMenu();
            MenuItem mnuAddObjectNode = AddObjectNodeMenu();
            MenuItem mnuCut = CutMenu();
            MenuItem mnuCopy = CopyMenu();
            MenuItem mnuPaste = PasteMenu();
            MenuItem mnuRemove = RemoveMenu();
            MenuItem mnuMoveUp = MoveUp();
            MenuItem mnuMoveDown = MoveDown();
            MenuItem mnuObjects = ObjectsMenu();

            mnuCut.IsEnabled = false;
            mnuCopy.IsEnabled = (dgDevices.Items.Count > 0 && dgDevices.SelectedItems.Count == 1);
            mnuPaste.IsEnabled = projectHandler.Project.CopiedNode is DeviceNode;
            mnuMoveUp.IsEnabled = channel.Branches.Count > 1 && dgDevices.SelectedIndex > 0;
            mnuMoveDown.IsEnabled = channel.Branches.Count > 1 && dgDevices.SelectedIndex < (channel.Branches.Count - 1);

            contextMenu.Items.Add(mnuAddDeviceNode);
            contextMenu.Items.Add(mnuAddObjectNode);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(mnuCut);
            contextMenu.Items.Add(mnuCopy);
            contextMenu.Items.Add(mnuPaste);
            contextMenu.Items.Add(mnuRemove);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(mnuMoveUp);
            contextMenu.Items.Add(mnuMoveDown);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(mnuObjects);

            return contextMenu;
        }

        #region Context Menu

        /// <summary>
        /// Each menu factory below builds a fresh MenuItem. It loads an icon from a pack URI in the
        /// application's resources, takes a localized header by numeric key from
        /// ResourceLanguageHandler, and wires Click to the execute method of the same name.
        /// </summary>
        private MenuItem AddDeviceNodeMenu()
        {
            MenuItem mnu = new MenuItem();
            mnu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/Device.png"));
            mnu.Header = ResourceLanguageHandler.getValue(401);
            mnu.Click += new RoutedEventHandler(AddDeviceNode);
            return mnu;
        }

        private MenuItem AddObjectNodeMenu()
        {
            MenuItem mnu = new MenuItem();
            mnu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/Object.png"));
            mnu.Header = ResourceLanguageHandler.getValue(403);
            mnu.Click += new RoutedEventHandler(AddObjectNode);
            return mnu;
        }

        private MenuItem CutMenu()
        {
            MenuItem mnu = new MenuItem();
            mnu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/Cut.png"));
            mnu.Header = ResourceLanguageHandler.getValue(300);
            mnu.Click += new RoutedEventHandler(CutNode);
            return mnu;
        }

        private MenuItem CopyMenu()
        {
            MenuItem mnu = new MenuItem();
            mnu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/Copy.png"));
            mnu.Header = ResourceLanguageHandler.getValue(301);
            mnu.Click += new RoutedEventHandler(CopyNode);
            return mnu;
        }

        private MenuItem PasteMenu()
        {
            MenuItem mnu = new MenuItem();
            mnu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/Paste.png"));
            mnu.Header = ResourceLanguageHandler.getValue(302);
            mnu.Click += new RoutedEventHandler(PasteNode);
            return mnu;
        }

        private MenuItem RemoveMenu()
        {
            MenuItem mnu = new MenuItem();
            mnu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/Erase.png"));
            mnu.Header = ResourceLanguageHandler.getValue(404);
            mnu.Click += new RoutedEventHandler(RemoveNode);
            return mnu;
        }

        private MenuItem MoveUp()
        {
            MenuItem mnu = new MenuItem();
            mnu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/ArrowUp.png"));
            mnu.Header = ResourceLanguageHandler.getValue(405);
            mnu.Click += new RoutedEventHandler(MoveNodeUp);
            return mnu;
        }

        private MenuItem MoveDown()
        {
            MenuItem mnu = new MenuItem();
            mnu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/ArrowDown.png"));
            mnu.Header = ResourceLanguageHandler.getValue(406);
            mnu.Click += new RoutedEventHandler(MoveNodeDown);
            return mnu;
        }

        /// <summary>
        /// Wired to ShowObjects, the same action as a left double-click on a device row.
        /// </summary>
        private MenuItem ObjectsMenu()
        {
            MenuItem mnu = new MenuItem();
            mnu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/Objects.png"));
            mnu.Header = ResourceLanguageHandler.getValue(1103);
            mnu.Click += new RoutedEventHandler(ShowObjects);
            return mnu;
        }

        #endregion Context Menu

        #region Execute Methods

        void AddDeviceNode(object sender, RoutedEventArgs e)
        {
            // Always adds under the current channel, whatever is selected. This is why Insert
            // works on an empty grid.
            projectHandler.AddNode(channel);
        }

        void AddObjectNode(object sender, RoutedEventArgs e)
        {
            // Adds a child under the selected device. It does nothing when no device is selected.
            if (dgDevices.SelectedItem is DeviceNode)
            {
                projectHandler.AddNode(dgDevices.SelectedItem as DeviceNode);
            }
        }

        void CutNode(object sender, RoutedEventArgs e)
        {
            if (dgDevices.SelectedItem != null)
            {
                // The 'as' cast turns a non-BaseNode selection into null, and that null is passed
                // on.
                projectHandler.CutNode(dgDevices.SelectedItem as BaseNode);
            }
        }

        void CopyNode(object sender, RoutedEventArgs e)
        {
            if (dgDevices.SelectedItem != null)
            {
                // Same selection rule as CutNode. The clipboard state it sets is what PasteMenu
                // later checks through Project.CopiedNode.
                projectHandler.CopyNode(dgDevices.SelectedItem as BaseNode);
            }
        }

        void PasteNode(object sender, RoutedEventArgs e)
        {
            // Pastes into the current channel rather than next to the selected row.
            projectHandler.PasteNode(channel);
        }

        void RemoveNode(object sender, RoutedEventArgs e)
        {
            // One selected row removes that node alone. Several rows are gathered into an array
            // and removed in a single call. An empty selection falls through both branches and
            // removes nothing.
            if (dgDevices.SelectedItems.Count == 1 && dgDevices.SelectedItem != null)
                projectHandler.RemoveNode(dgDevices.SelectedItem as BranchNode);
            else if (dgDevices.SelectedItems.Count > 1)
            {
                List<BranchNode> nodes = new List<BranchNode>();

                // The typed foreach variable casts each selected item to BranchNode as it
                // iterates.
                foreach (BranchNode node in dgDevices.SelectedItems)
                    nodes.Add(node);

                projectHandler.RemoveNode(nodes.ToArray());
            }
        }

        void MoveNodeUp(object sender, RoutedEventArgs e)
        {
            if (dgDevices.SelectedItem != null)
            {
                // A non-device selection arrives as null through the 'as' cast. In the menu path,
                // NodeMenu's index checks have already disabled moves at the ends.
                projectHandler.MoveNodeUp(dgDevices.SelectedItem as DeviceNode);
            }
        }

        void MoveNodeDown(object sender, RoutedEventArgs e)
        {
            if (dgDevices.SelectedItem != null)
            {
                // Mirror of MoveNodeUp. The Down item is enabled only while the selected index is
                // below the last branch index.
                projectHandler.MoveNodeDown(dgDevices.SelectedItem as DeviceNode);
            }
        }

        void ShowObjects(object sender, RoutedEventArgs e)
        {
            // Switches the display to the selected device's own list view. It is shared by the
            // double-click and the Objects menu item.
            if (dgDevices.SelectedItem is DeviceNode)
                projectHandler.DisplayListView(dgDevices.SelectedItem as DeviceNode);
        }

        #endregion Execute Methods

        #region Execute Keys

        /// <summary>
        /// Routed-command version of Copy. Unlike the menu path, it also returns early when no
        /// project is loaded.
        /// </summary>
        private void CopyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (projectHandler.Project == null || dgDevices.SelectedItem == null)
                return;
            projectHandler.CopyNode(dgDevices.SelectedItem as BaseNode);
        }

        #endregion Execute Keys

        #region Drag and Drop

        /// <summary>
        /// Each left press on a selected node starts a move drag that carries the node as its data.
        /// WPF's DoDragDrop does not return until the drag ends.
        /// </summary>
        private void dgDevices_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (dgDevices.SelectedItem is BaseNode)
            {
                BaseNode sourceNode = dgDevices.SelectedItem as BaseNode;
                DragDrop.DoDragDrop(dgDevices, sourceNode, DragDropEffects.Move);
            }
        }

        private void dgDevices_Drop(object sender, DragEventArgs e)
        {
            // Functions.RowIndex maps the drop point to a grid row. Positions outside the rows
            // give an index that fails the range check, and the drop is ignored.
            int index = Functions.RowIndex(e.GetPosition, dgDevices);
            if (index >= 0 && index < dgDevices.Items.Count)
            {
                // The source is taken from the grid's current selection, not from the drag data.
                // Dropping on row 2 of 4 moves the selected node relative to the item at index 2.
                BranchNode source = dgDevices.SelectedItem as BranchNode;
                BranchNode target = dgDevices.Items[index] as BranchNode;
                projectHandler.MoveNode(source, target);
            }
        }

        #endregion Drag and Drop

        #endregion Methods

        #region IGUIView Members

        public void Init()
        {
        }

        /// <summary>
        /// Clears the grid binding but keeps the channel field, so add and paste still target the
        /// last channel.
        /// </summary>
        public void Reset()
        {
            dgDevices.ItemsSource = null;
        }

        public void Update(object obj = null)
        {
            // Only a ChannelNode is accepted. Null, the default, and any other type leave the view
            // as it is.
            if (obj is ChannelNode)
            {
                this.channel = obj as ChannelNode;
                // Clearing ItemsSource before reassigning it makes the grid rebind, even when the
                // same Branches collection is passed again.
                dgDevices.ItemsSource = null;
                dgDevices.ItemsSource = channel.Branches;
                lblNode.Text = channel.Header;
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
            // Index -1 clears the selection. The SelectedCellsChanged that may follow reports
            // nothing, because SelectedItem is then null.
            this.dgDevices.SelectedIndex = -1;
        }

        #endregion IGUIView Members
    }
}
