/*
 * Lists the branches of one TelegramNode in a data grid and forwards the user's actions to
 * ProjectHandler. These actions are selection, add, cut, copy, paste, remove, reorder and
 * drag-and-drop. Update must supply the telegram first, because add, paste and the move-menu
 * checks read it. The context menu is rebuilt on every right-button press, so its enabled items
 * always match the current selection and clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Velnoza.Wpf.Localization;

namespace FenneRa
{
    /// <summary>
    /// Interaction logic for ListViewDevice.xaml
    /// </summary>
    public partial class ListViewDevice : UserControl, IGUIView
    {
        /// <summary>
        /// Performs every edit this view starts; the view itself never changes the telegram's
        /// branches.
        /// </summary>
        private ProjectHandler projectHandler;
        /// <summary>
        /// The telegram whose Branches collection is bound to the grid; it is the parent for add
        /// and paste.
        /// </summary>
        private TelegramNode telegram;
        
        public ListViewDevice(ProjectHandler projectHandler)
        {
            InitializeComponent();
            this.projectHandler = projectHandler;
        }

        private void dgObjects_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Reports both the single selected item and the whole multi-selection, but only when
            // the current item is a BaseNode.
            if (dgObjects.SelectedItem as BaseNode != null)
            {
                projectHandler.ListNodeSelected(dgObjects.SelectedItem as BaseNode);
                projectHandler.ListNodesSelected(dgObjects.SelectedItems.Cast<BaseNode>().ToArray());
            }
        }
        
        private void dgObjects_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An ObjectNode selection gets the full node menu. An empty grid or any other
            // selection gets the reduced menu. The menu is set on this control rather than on the
            // grid.
            if (this.dgObjects.Items.Count > 0 && dgObjects.SelectedItem as ObjectNode != null)
            {
                this.ContextMenu = this.NodeMenu();
            }
            else
            {
                this.ContextMenu = this.EmptyViewMenu();
            }
        }

        /// <summary>
        /// Runs in the preview phase, so these keys reach the handlers before the grid reacts. The
        /// grid is refocused after deletion, so keyboard use continues on the changed list.
        /// </summary>
        private void dgObjects_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Insert)
            {
                this.AddNode(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                this.RemoveNode(sender, e);
                this.dgObjects.Focus();
            }
        }
        /// <summary>
        /// With nothing usable selected, only Add and, when a copied ObjectNode is waiting, Paste
        /// are enabled.
        /// </summary>
        private ContextMenu EmptyViewMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem add = this.AddMenu();
            MenuItem cut = this.CutMenu();
            MenuItem copy = this.CopyMenu();
            MenuItem paste = this.PasteMenu();
            MenuItem remove = this.RemoveMenu();

            cut.IsEnabled = false;
            copy.IsEnabled = false;
            paste.IsEnabled = projectHandler.Project.CopiedNode is ObjectNode;
            remove.IsEnabled = false;
            
            contextMenu.Items.Add(add);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(cut);
            contextMenu.Items.Add(copy);
            contextMenu.Items.Add(paste);
            contextMenu.Items.Add(remove);
            return contextMenu;
        }
        /// <summary>
        /// Cut needs a non-empty grid, Copy needs exactly one selected row, and Remove is left
        /// enabled. Move up needs a selected index above 0. Move down needs an index below the
        /// last. Both need more than one branch. Example: with 3 branches and index 2 selected, up
        /// is enabled and down is not, since 2 &lt; 2 fails.
        /// </summary>
        private ContextMenu NodeMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem add = this.AddMenu();
            MenuItem cut = this.CutMenu();
            MenuItem copy = this.CopyMenu();
            MenuItem paste = this.PasteMenu();
            MenuItem remove = this.RemoveMenu();
            MenuItem up = this.MoveUp();
            MenuItem down = this.MoveDown();

            cut.IsEnabled = this.dgObjects.Items.Count > 0;
            copy.IsEnabled = this.dgObjects.Items.Count > 0 &&  this.dgObjects.SelectedItems.Count == 1;
            paste.IsEnabled = projectHandler.Project.CopiedNode is ObjectNode;
            up.IsEnabled = this.telegram.Branches.Count > 1  && this.dgObjects.SelectedIndex > 0;
            down.IsEnabled = this.telegram.Branches.Count > 1 && this.dgObjects.SelectedIndex < this.telegram.Branches.Count - 1;
          
            contextMenu.Items.Add(add);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(cut);
            contextMenu.Items.Add(copy);
            contextMenu.Items.Add(paste);
            contextMenu.Items.Add(remove);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(up);
            contextMenu.Items.Add(down);
            return contextMenu;
        }
        /// <summary>
        /// Each builder makes a new item with a pack-URI icon, a header looked up by numeric key in
        /// ResourceLanguageHandler, and its click handler.
        /// </summary>
        private MenuItem AddMenu()
        {
            MenuItem add = new MenuItem();
            add.Icon = Functions.CreateImage(new Uri(@"pack://application:,,,/FenneRa;component/Images/Object.png"));
            add.Header = ResourceLanguageHandler.getValue(403);
            add.Click += new RoutedEventHandler(AddNode);
            return add;
        }
        private MenuItem CutMenu()
        {
            MenuItem cut = new MenuItem();
            cut.Icon = Functions.CreateImage(new Uri(@"pack://application:,,,/FenneRa;component/Images/Cut.png"));
            cut.Header = ResourceLanguageHandler.getValue(300);
            cut.Click += new RoutedEventHandler(CutNode);
            return cut;
        }
        private MenuItem CopyMenu()
        {
            MenuItem copy = new MenuItem();
            copy.Icon = Functions.CreateImage(new Uri(@"pack://application:,,,/FenneRa;component/Images/Copy.png"));
            copy.Header = ResourceLanguageHandler.getValue(301);
            copy.Click += new RoutedEventHandler(CopyNode);
            return copy;
        }
        private MenuItem PasteMenu()
        {
            MenuItem paste = new MenuItem();
            paste.Icon = Functions.CreateImage(new Uri(@"pack://application:,,,/FenneRa;component/Images/Paste.png"));
            paste.Header = ResourceLanguageHandler.getValue(302);
            paste.Click += new RoutedEventHandler(PasteNode);
            return paste;
        }
        private MenuItem RemoveMenu()
        {
            MenuItem remove = new MenuItem();
            remove.Icon = Functions.CreateImage(new Uri(@"pack://application:,,,/FenneRa;component/Images/Erase.png"));
            remove.Header = ResourceLanguageHandler.getValue(404);
            remove.Click += new RoutedEventHandler(RemoveNode);
            return remove;
        }
        private MenuItem MoveUp()
        {
            MenuItem move = new MenuItem();
            move.Icon = Functions.CreateImage(new Uri(@"pack://application:,,,/FenneRa;component/Images/ArrowUp.png"));
            move.Header = ResourceLanguageHandler.getValue(405);
            move.Click += new RoutedEventHandler(MoveNodeUp);
            return move;
        }
        private MenuItem MoveDown()
        {
            MenuItem move = new MenuItem();
            move.Icon = Functions.CreateImage(new Uri(@"pack://application:,,,/FenneRa;component/Images/ArrowDown.png"));
            move.Header = ResourceLanguageHandler.getValue(406);
            move.Click += new RoutedEventHandler(MoveNodeDown);
            return move;
        }

        /// <summary>
        /// Shared by the menu and the Insert key; the new node goes into the current telegram.
        /// </summary>
        private void AddNode(object sender, RoutedEventArgs e)
        {
            projectHandler.AddNode(telegram);
        }
        private void CutNode(object sender, RoutedEventArgs e)
        {
            if (dgObjects.SelectedItem != null)
                projectHandler.CutNode(dgObjects.SelectedItem as BaseNode);
        }
        private void CopyNode(object sender, RoutedEventArgs e)
        {
            if (dgObjects.SelectedItem != null)
                projectHandler.CopyNode(dgObjects.SelectedItem as BaseNode);
        }
        private void PasteNode(object sender, RoutedEventArgs e)
        {
            projectHandler.PasteNode(telegram);
        }
        private void RemoveNode(object sender, RoutedEventArgs e)
        {
            // One selected row is removed on its own; several are gathered into an array and
            // removed in one call.
            if (this.dgObjects.SelectedItems.Count == 1 && this.dgObjects.SelectedItem != null)
                this.projectHandler.RemoveNode(dgObjects.SelectedItem as BranchNode);
            else if (this.dgObjects.SelectedItems.Count > 1)
            {
                List<BranchNode> nodes = new List<BranchNode>();
                // The foreach casts every selected row to BranchNode.
                foreach (BranchNode item in this.dgObjects.SelectedItems)
                    nodes.Add(item);
                this.projectHandler.RemoveNode(nodes.ToArray());      
            }
        }
        private void MoveNodeUp(object sender, RoutedEventArgs e)
        {
            if (dgObjects.SelectedItem != null)
                projectHandler.MoveNodeUp(dgObjects.SelectedItem as ObjectNode);
        }
        private void MoveNodeDown(object sender, RoutedEventArgs e)
        {
            if (dgObjects.SelectedItem != null)
                projectHandler.MoveNodeDown(dgObjects.SelectedItem as ObjectNode);
        }

        /// <summary>
        /// Returns early without a project or a selection, so the command does nothing in those
        /// states.
        /// </summary>
        private void CopyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (projectHandler.Project == null || dgObjects.SelectedItem == null)
                return;

            this.projectHandler.CopyNode(dgObjects.SelectedItem as BaseNode);
        }

        private void dgObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a move drag with the selected node; DoDragDrop does not return until the drop
            // or cancel is finished.
            if (dgObjects.SelectedItem as BaseNode != null)
            {
                BaseNode node = dgObjects.SelectedItem as BaseNode;
                DragDrop.DoDragDrop(dgObjects, node, DragDropEffects.Move);
            }
        }

        private void dgObjects_Drop(object sender, DragEventArgs e)
        { 
            // Functions.RowIndex finds the row under the drop point; indices outside the grid are
            // ignored.
            int rowIndex = Functions.RowIndex(e.GetPosition, dgObjects);

            if (rowIndex >= 0 && rowIndex < dgObjects.Items.Count)
            {
                BranchNode source = dgObjects.SelectedItem as BranchNode;
                BranchNode target = dgObjects.Items[rowIndex] as BranchNode;

                // The dragged node is taken from the grid's selection, not from the drag data, and
                // moved to the target row's branch.
                projectHandler.MoveNode(source, target);
            }
        }

        #region IView Members

        public void Init()
        {

        }

        public void Reset()
        {
            // Only the binding is cleared; the stored telegram stays until the next Update.
            dgObjects.ItemsSource = null;
        }

        public void Update(object obj = null)
        {
            if (obj as TelegramNode != null)
            {
                this.telegram = obj as TelegramNode;
                // Clearing ItemsSource first makes the grid rebind even when the same Branches
                // collection is assigned again.
                dgObjects.ItemsSource = null;
                dgObjects.ItemsSource = this.telegram.Branches;
                // The label shows the header of the telegram's parent.
                this.lblNode.Text = this.telegram.Parent.Header;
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
            // An index of -1 clears the grid's selection.
            this.dgObjects.SelectedIndex = -1;
        }
        #endregion


    }
}
