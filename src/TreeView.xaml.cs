/*
 * Hosts the project tree and turns user actions on it into ProjectHandler calls. On each selection
 * change it builds a new context menu for the node's type and reports the node to the handler.
 * Menu clicks, the Insert and Delete keys and drag-and-drop all act on the currently selected
 * item. Paste is enabled only when the project's CopiedNode is the child type that the selected
 * level accepts. The tree's items come from Update, which takes any IEnumerable as the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections;

namespace FenneRa
{
    /// <summary>
    /// Interaction logic for TreeView.xaml
    /// </summary>
    public partial class TreeView : UserControl, IGUIView
    {
        /// <summary>
        /// Receives every add, cut, copy, paste, remove, move and selection request. It is also
        /// read for Project.CopiedNode while menus are built.
        /// </summary>
        private ProjectHandler projectHandler;
        /// <summary>
        /// The handler can only be supplied here, before any tree event uses it.
        /// </summary>
        public TreeView(ProjectHandler projectHandler)
        {
            InitializeComponent();
            this.projectHandler = projectHandler;
        }

        private void tvTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The menu is rebuilt on every selection, so its enabled states reflect CopiedNode at
            // selection time, not when the menu opens. For other node types, the previous menu
            // stays attached.
            if (tvTree.SelectedItem is ChannelNode)
            {
                tvTree.ContextMenu = ChannelMenu();
            }
            else if (tvTree.SelectedItem is DeviceNode)
            {
                tvTree.ContextMenu = DeviceMenu();
            }
            else if (tvTree.SelectedItem is TelegramNode)
            {
                tvTree.ContextMenu = TelegramMenu();
            }
            else if (tvTree.SelectedItem is ObjectNode)
            {
                tvTree.ContextMenu = ObjectMenu();
            }
            // Any BaseNode is reported, including types that got no menu above.
            if (tvTree.SelectedItem != null && tvTree.SelectedItem is BaseNode)
            {
                projectHandler.TreeNodeSelected(tvTree.SelectedItem as BaseNode);
            }
        }

        private void tvTree_Selected(object sender, RoutedEventArgs e)
        {
            // Keeps the element that raised the selection in Tag. Unselect later casts it to
            // TreeViewItem to clear the selection.
            tvTree.Tag = e.OriginalSource;
        }

        #region ContextMenus

        private ContextMenu ChannelMenu()
        {
            ContextMenu menu = new ContextMenu();
            MenuItem miNew = AddDeviceMenu();
            MenuItem miCut = CutMenu();
            MenuItem miCopy = CopyMenu();
            MenuItem miPaste = PasteMenu();
            MenuItem miRemove = RemoveMenu();

            // At channel level, only adding a device and pasting a copied DeviceNode are offered.
            miNew.IsEnabled = true;

            miCut.IsEnabled = false;
            miCopy.IsEnabled = false;
            miPaste.IsEnabled = (projectHandler.Project.CopiedNode is DeviceNode);
            miRemove.IsEnabled = false;

            menu.Items.Add(miNew);
            menu.Items.Add(new System.Windows.Controls.Separator());
            menu.Items.Add(miCut);
            menu.Items.Add(miCopy);
            menu.Items.Add(miPaste);
            menu.Items.Add(miRemove);
            return menu;
        }

        private ContextMenu DeviceMenu()
        {
            ContextMenu menu = new ContextMenu();
            MenuItem miNew = AddObjectMenu();
            MenuItem miCut = CutMenu();
            MenuItem miCopy = CopyMenu();
            MenuItem miPaste = PasteMenu();
            MenuItem miRemove = RemoveMenu();

            // A device can be copied and removed but not cut. Paste accepts only a copied
            // ObjectNode.
            miCut.IsEnabled = false;

            miPaste.IsEnabled = (projectHandler.Project.CopiedNode is ObjectNode);

            menu.Items.Add(miNew);
            menu.Items.Add(new System.Windows.Controls.Separator());
            menu.Items.Add(miCut);
            menu.Items.Add(miCopy);
            menu.Items.Add(miPaste);
            menu.Items.Add(miRemove);
            return menu;
        }

        private ContextMenu TelegramMenu()
        {
            ContextMenu menu = new ContextMenu();
            MenuItem miNew = AddObjectMenu();
            MenuItem miCut = CutMenu();
            MenuItem miCopy = CopyMenu();
            MenuItem miPaste = PasteMenu();
            MenuItem miRemove = RemoveMenu();

            // A telegram offers only add, which uses the object entry, and paste of a copied
            // ObjectNode.
            miCut.IsEnabled = false;
            miCopy.IsEnabled = false;
            miPaste.IsEnabled = (projectHandler.Project.CopiedNode is ObjectNode);
            miRemove.IsEnabled = false;

            menu.Items.Add(miNew);
            menu.Items.Add(new System.Windows.Controls.Separator());
            menu.Items.Add(miCut);
            menu.Items.Add(miCopy);
            menu.Items.Add(miPaste);
            menu.Items.Add(miRemove);
            return menu;
        }

        private ContextMenu ObjectMenu()
        {
            ContextMenu menu = new ContextMenu();
            MenuItem miNew = AddObjectMenu();
            MenuItem miCut = CutMenu();
            MenuItem miCopy = CopyMenu();
            MenuItem miPaste = PasteMenu();
            MenuItem miRemove = RemoveMenu();

            // At object level, paste is always disabled, while add, cut, copy and remove stay
            // enabled.
            miPaste.IsEnabled = false;

            menu.Items.Add(miNew);
            menu.Items.Add(new System.Windows.Controls.Separator());
            menu.Items.Add(miCut);
            menu.Items.Add(miCopy);
            menu.Items.Add(miPaste);
            menu.Items.Add(miRemove);
            return menu;
        }

        #endregion

        #region Context Submenus
        private MenuItem AddDeviceMenu()
        {
            return AddMenu(new Uri("pack://application:,,,/FenneRa;component/Images/Device.png"), Velnoza.Wpf.Localization.ResourceLanguageHandler.getValue(401));
        }

        private MenuItem AddTelegramMenu()
        {
            return AddMenu(new Uri("pack://application:,,,/FenneRa;component/Images/Telegram.png"), Velnoza.Wpf.Localization.ResourceLanguageHandler.getValue(402));
        }

        private MenuItem AddObjectMenu()
        {
            return AddMenu(new Uri("pack://application:,,,/FenneRa;component/Images/Object.png"), Velnoza.Wpf.Localization.ResourceLanguageHandler.getValue(403));
        }

        /// <summary>
        /// Every add entry shares the AddNode handler. AddNode passes only the selected node, so
        /// which kind of node is created depends on ProjectHandler.AddNode and that node, not on
        /// the entry clicked.
        /// </summary>
        private MenuItem AddMenu(Uri image, String header)
        {
            MenuItem menu = new MenuItem();

            menu.Icon = Functions.CreateImage(image);
            menu.Header = header;
            menu.Click += AddNode;

            return menu;
        }

        private MenuItem CutMenu()
        {
            MenuItem menu = new MenuItem();

            menu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/Cut.png"));
            menu.Header = Velnoza.Wpf.Localization.ResourceLanguageHandler.getValue(300);
            menu.Click += CutNode;

            return menu;
        }

        private MenuItem CopyMenu()
        {
            MenuItem menu = new MenuItem();

            menu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/Copy.png"));
            menu.Header = Velnoza.Wpf.Localization.ResourceLanguageHandler.getValue(301);
            menu.Click += CopyNode;

            return menu;
        }

        private MenuItem PasteMenu()
        {
            MenuItem menu = new MenuItem();

            menu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/Paste.png"));
            menu.Header = Velnoza.Wpf.Localization.ResourceLanguageHandler.getValue(302);
            menu.Click += PasteNode;

            return menu;
        }

        private MenuItem RemoveMenu()
        {
            MenuItem menu = new MenuItem();

            menu.Icon = Functions.CreateImage(new Uri("pack://application:,,,/FenneRa;component/Images/Erase.png"));
            menu.Header = Velnoza.Wpf.Localization.ResourceLanguageHandler.getValue(404);
            menu.Click += RemoveNode;

            return menu;
        }

        #endregion

        #region Context menu item events

        private void AddNode(object sender, RoutedEventArgs e)
        {
            if (tvTree.SelectedItem != null)
            {
                // The "as" cast yields null for a selected item that is not a BaseNode, and that
                // null is passed on to the handler.
                projectHandler.AddNode(tvTree.SelectedItem as BaseNode);
            }
        }

        private void CutNode(object sender, RoutedEventArgs e)
        {
            if (tvTree.SelectedItem != null)
            {
                projectHandler.CutNode(tvTree.SelectedItem as BaseNode);
            }
        }

        private void CopyNode(object sender, RoutedEventArgs e)
        {
            if (tvTree.SelectedItem != null)
            {
                projectHandler.CopyNode(tvTree.SelectedItem as BaseNode);
            }
        }

        private void PasteNode(object sender, RoutedEventArgs e)
        {
            // The "is" test excludes both null and non-branch items, so pasting targets only
            // branch nodes.
            if (tvTree.SelectedItem is BranchNode)
            {
                projectHandler.PasteNode(tvTree.SelectedItem as BranchNode);
            }
        }

        private void RemoveNode(object sender, RoutedEventArgs e)
        {
            if (tvTree.SelectedItem != null && tvTree.SelectedItem is BranchNode)
            {
                projectHandler.RemoveNode(tvTree.SelectedItem as BranchNode);
            }
        }

        /// <summary>
        /// Treats the last entry of parent.Branches as the new node. Last throws if Branches is
        /// empty. If no container is found for the node, the selection is left unchanged.
        /// </summary>
        private void SelectNewNode(BranchNode parent)
        {
            BranchNode newNode = parent.Branches.Last();
            TreeViewItem tvNode = Functions.SearchForItem<TreeViewItem>(tvTree.Items, tvTree.ItemContainerGenerator, newNode);
            
            if (tvNode != null)
            {
                tvNode.IsSelected = true;
            }
        }

        #endregion

        #region Keydown events

        /// <summary>
        /// The KeyEventArgs is passed on as the RoutedEventArgs of the menu handlers, which read
        /// neither argument.
        /// </summary>
        private void tvTree_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Insert adds at channel, device, telegram and object level. Delete removes only for
            // device, telegram and object nodes, so a channel cannot be removed from the keyboard.
            if (tvTree.SelectedItem is ChannelNode && e.Key == System.Windows.Input.Key.Insert)
            {
                AddNode(sender, e);}
            
            else if (tvTree.SelectedItem is DeviceNode)
            {
                if (e.Key == System.Windows.Input.Key.Insert)
                    AddNode(sender, e);
                else if (e.Key == System.Windows.Input.Key.Delete)
                    RemoveNode(sender, e);}
            
            else if (tvTree.SelectedItem is TelegramNode)
            {
                if (e.Key == System.Windows.Input.Key.Insert)
                    AddNode(sender, e);
                else if (e.Key == System.Windows.Input.Key.Delete)
                    RemoveNode(sender, e);}
            
            else if (tvTree.SelectedItem is ObjectNode)
            {
                if (e.Key == System.Windows.Input.Key.Insert)
                    AddNode(sender, e);
                else if (e.Key == System.Windows.Input.Key.Delete)
                    RemoveNode(sender, e);}
        }

        #endregion

        #region IGUIView member methods

        /// <summary>
        /// Init, Reload and Default have no work to do for this view.
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// Clears the list of items
        /// </summary>
        public void Reset()
        {
            tvTree.ItemsSource = null;
        }

        /// <summary>
        /// Updates items in view
        /// </summary>
        /// <param name="obj">Updated object</param>
        public void Update(object obj = null)
        {
            // Any non-enumerable argument, including the default null, leaves the current source
            // in place; clearing is done through Reset.
            if (obj is IEnumerable)
            {
                tvTree.ItemsSource = obj as IEnumerable;
            }
        }

        public void Reload()
        {
        }

        public void Default()
        {
        }

        #endregion

        #region Unselect & drag-n-drop

        public void Unselect()
        {
            // Uses the container saved by tvTree_Selected rather than SelectedItem, which holds
            // the data node and not a TreeViewItem.
            if (tvTree.SelectedItem != null)
            {
                TreeViewItem item = tvTree.Tag as TreeViewItem;
                item.IsSelected = false;
            }
        }

        private void tvTree_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Only a left-button drag without the right button starts a move, carrying the
            // selected node as the drag data. DoDragDrop returns only when the drag operation
            // ends.
            if (tvTree.SelectedItem is BaseNode && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed &&
                e.RightButton == System.Windows.Input.MouseButtonState.Released)
            {
                System.Windows.DragDrop.DoDragDrop(tvTree, tvTree.SelectedItem, System.Windows.DragDropEffects.Move);
            }
        }

        private void tvTree_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Each offered format is tried in turn; data that is not a BranchNode is skipped.
            foreach (string format in e.Data.GetFormats())
            {
                BranchNode source = e.Data.GetData(format) as BranchNode;
                // The target is the BranchNode under the drop point. Drops that land outside any
                // branch node do nothing.
                BranchNode target = Functions.ItemAtLocation<BranchNode>(tvTree, e.GetPosition(tvTree));
                if (source != null && target != null)
                {
                    projectHandler.MoveNode(source, target);
                }
            }
        }

        #endregion
    }
}
