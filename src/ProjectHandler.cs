/*
 * Keeps the current Project and a set of GUI view interfaces in step. Public actions (new, open,
 * save, select, add, copy, cut, paste, remove, move, property change and single-node load and
 * save) change the model through Project or a node's Branches list. They then refresh the affected
 * views, clear the Saved flag where the model changed and post a localized status message.
 * SetGuiViews must run before any action, and NewProject or OpenProject must run before node
 * actions, because views and project are used without null checks. Object nodes under a telegram
 * carry 1-based ObjectIds, which are renumbered after cut, paste, load, object removal and object
 * moves. The remaining classes are TypeConverters that give property-grid fields fixed drop-down
 * lists taken from static lists on DeviceProperties and ObjectProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Velnoza.Core.Domain;
using Velnoza.Wpf.Localization;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace FenneRa
{
    /// <summary>
    /// Routes model edits between the current Project and the views, so the views, the unsaved
    /// markers and the status bar change together. The hierarchy it walks is root, then channels,
    /// devices, telegrams and objects.
    /// </summary>
    public class ProjectHandler
    {
        /// <summary>
        /// Null until NewProject or OpenProject runs, and replaced wholesale by each. Selection and
        /// copied-node state live on the Project, so they go with the old one.
        /// </summary>
        private Project project;

        /// <summary>
        /// Set only by SetGuiViews; every method that touches a view assumes that call has
        /// happened.
        /// </summary>
        private IMainWindow mainWindow;
        private IGUIView treeView;
        /// <summary>
        /// Receives channel nodes, and is reloaded from the channel after a device is removed.
        /// </summary>
        private IGUIView listViewChannel;
        /// <summary>
        /// Receives telegram nodes, either directly, through a device's TelegramNode or through an
        /// object's parent. It is reloaded after objects are added, moved or removed.
        /// </summary>
        private IGUIView listViewDevice;
        private IGUIView propertiesView;
        private IGUIView basicPropertyViewDevice;
        private IGUIView basicPropertyViewObject;
        private IGUIView fileInfoView;
        private IGUIView summeryView;

        public ProjectHandler() { }

        /// <summary>
        /// Stores the views by reference. It must come before NewProject and OpenProject, because
        /// ProjectCreated and ProjectOpened immediately drive mainWindow, treeView, fileInfoView
        /// and summeryView.
        /// </summary>
        public void SetGuiViews(IMainWindow mainWindow, IGUIView treeView, IGUIView listViewChannel,
            IGUIView listViewDevice, IGUIView propertiesView, IGUIView basicPropertyViewDevice,
            IGUIView basicPropertyViewObject, IGUIView fileInfoView, IGUIView summeryView)
        {
            this.mainWindow = mainWindow;
            this.treeView = treeView;
            this.listViewChannel = listViewChannel;
            this.listViewDevice = listViewDevice;
            this.propertiesView = propertiesView;
            this.basicPropertyViewDevice = basicPropertyViewDevice;
            this.basicPropertyViewObject = basicPropertyViewObject;
            this.fileInfoView = fileInfoView;
            this.summeryView = summeryView;
        }

        #region Project Methods

        /// <summary>
        /// Resets the window and refills the tree, file info and summary from the new project.
        /// fileInfoView.Default() runs after Update, so the default display is what remains. Node
        /// buttons are enabled for the root's channel node rather than for a selection.
        /// </summary>
        private void ProjectCreated()
        {
            mainWindow.ResetGUI();
            treeView.Update(project.Root.Branches);
            fileInfoView.Update(project.XmlFile);
            summeryView.Update(project.Root);
            mainWindow.NotifyProjectSaved();
            fileInfoView.Default();
            mainWindow.EnableSaveButtons();
            // A fresh project counts as saved until its first edit sets Saved to false.
            project.Saved = true;
            mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ProjectCreated"));

			mainWindow.EnableNodeButtons(project.Root.ChannelNode);
        }
        /// <summary>
        /// Same refresh as ProjectCreated, but it keeps the updated file info and leaves the node
        /// buttons as they are.
        /// </summary>
        private void ProjectOpened()
        {
            mainWindow.ResetGUI();
            treeView.Update(project.Root.Branches);
            fileInfoView.Update(project.XmlFile);
            summeryView.Update(project.Root);
            mainWindow.NotifyProjectSaved();
            mainWindow.EnableSaveButtons();
            project.Saved = true;
            mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ProjectOpened"));
        }
        /// <summary>
        /// False when no project exists yet; true only for a loaded project with edits since the
        /// last save point.
        /// </summary>
        public bool ProjectOpenAndNotSaved()
        {
            if (project != null && !project.Saved)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Replaces the current project without consulting Saved; ProjectOpenAndNotSaved is the
        /// check for pending edits.
        /// </summary>
        public void NewProject()
        {
            project = new Project();
            ProjectCreated();
        }
        /// <summary>
        /// Project(file) does the reading. If it throws, the assignment never completes, so the
        /// previous project stays in the field and ProjectOpened is skipped.
        /// </summary>
        public void OpenProject(FileInfo file)
        {
            project = new Project(file);
            ProjectOpened();
        }
        [Obsolete("Not yet supported")]
        public void CloseProject()
        {

        }
        /// <summary>
        /// Only the status text changes here; Saved and the window's saved marker are not touched
        /// in this method.
        /// </summary>
        public void SaveProject()
        {
            project.Save();
            mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ProjectSaved"));
        }
        public void SaveProjectAs(FileInfo file)
        {
            project.SaveAs(file);
            mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ProjectSaved"));
        }

        #endregion

        /// <summary>
        /// Records the selection, refreshes all button states and clears the selection in both list
        /// views and the property grid. A telegram is replaced by its parent device, so selecting a
        /// telegram shows the device's properties and, through DisplayListView, the device's
        /// telegram objects. Leaf nodes only update selection and buttons.
        /// </summary>
        public void TreeNodeSelected(BaseNode node)
        {
            project.SelectedNode = node;
            mainWindow.EnableNodeButtons(node);
            mainWindow.EnableEditMenuButtons(node);
            mainWindow.EnableProjectMenuButtons(node);
            listViewChannel.Unselect();
            listViewDevice.Unselect();
            propertiesView.Unselect();
            if (node is BranchNode)
            {
                var branch = node is TelegramNode ? node.Parent as BranchNode : node as BranchNode;
                DisplayProperties(branch.Properties);
                DisplayListView(branch);
                DisplayBasicProperties(branch);
            }
        }
        /// <summary>
        /// Like TreeNodeSelected, but it clears the tree selection instead of the list selections.
        /// It leaves the list content alone, and a telegram is shown as itself rather than swapped
        /// for its device.
        /// </summary>
        public void ListNodeSelected(BaseNode node)
        {
            project.SelectedNode = node;
            mainWindow.EnableNodeButtons(node);
            mainWindow.EnableEditMenuButtons(node);
            mainWindow.EnableProjectMenuButtons(node);
            treeView.Unselect();
            if (node is BranchNode)
            {
                BranchNode branch = node as BranchNode;
                DisplayProperties(branch.Properties);
                DisplayBasicProperties(branch);
            }
        }
        /// <summary>
        /// A null array leaves SeveralNodesSelected at its previous value. With more than one node,
        /// for example three, the flag becomes true and all three edit-menu flags are turned off;
        /// otherwise the buttons stay as they are.
        /// </summary>
        public void ListNodesSelected(BaseNode[] nodes)
        {
            if (nodes != null)
                project.SeveralNodesSelected = nodes.Length > 1;


            if (project.SeveralNodesSelected)
                mainWindow.EnableEditMenuButtons(false, false, false);
        }
        /// <summary>
        /// Picks the list by node type. A channel goes to the channel list; a device shows its
        /// TelegramNode, a telegram shows itself and an object shows its parent, all in the device
        /// list. Any other type skips the update.
        /// </summary>
        public void DisplayListView(BranchNode node)
        {
            if (node is ChannelNode)
                listViewChannel.Update(node);
            else if (node is DeviceNode)
            {
                DeviceNode device = node as DeviceNode;
                listViewDevice.Update(device.TelegramNode);
            }
            else if (node is TelegramNode)
                listViewDevice.Update(node);
            else if (node is ObjectNode)
                listViewDevice.Update(node.Parent);

            // Runs after the update so the window switches to the list just filled; both list
            // selections are then cleared.
            mainWindow.SetListViewContent(node);
            listViewChannel.Unselect();
            listViewDevice.Unselect();
        }
        /// <summary>
        /// Devices and telegrams both fill the device view (a telegram through its parent device).
        /// Channels fill no view, and any other non-null branch goes to the object view.
        /// SetBasicPropertyViewContent is called for every node, null included.
        /// </summary>
        public void DisplayBasicProperties(BranchNode node)
        {
            if (node is ChannelNode)
            {

            }
            else if (node is DeviceNode)
            {
                basicPropertyViewDevice.Update(node);
            }
            else if(node is TelegramNode)
            {
                DeviceNode device = node.Parent as DeviceNode;
                basicPropertyViewDevice.Update(device);
            }
            else if(node!=null)
            {
                basicPropertyViewObject.Update(node);
            }
            mainWindow.SetBasicPropertyViewContent(node);
          
        } 
        public void DisplayProperties(Object obj)
        {
            propertiesView.Update(obj);
        }
        #region AddMethods
        /// <summary>
        /// Only branch nodes are added. The property grid is reloaded in every case, so it reflects
        /// the change.
        /// </summary>
        public void AddNode(BaseNode node)
        {
            if (node is BranchNode)
                AddBranchNode(node as BranchNode);
            else if (node is LeafNode)
            {
            }
            propertiesView.Reload();
        }
        /// <summary>
        /// Uses the current selection as the argument and requires an open project. When a branch
        /// is selected, the grid is reloaded here and again inside AddNode(BaseNode).
        /// </summary>
        public void AddNode()
        {
            if (project.SelectedNode != null && project.SelectedNode is BranchNode)
            {
                AddNode(project.SelectedNode);
            }
            propertiesView.Reload();
        }
        /// <summary>
        /// Checks AllowNewNode on the given node before project.Add receives it; on refusal, only
        /// the limit message appears. After adding, the summary, unsaved markers and status text
        /// are updated. ObjectIds are not renumbered on this path.
        /// </summary>
        private void AddBranchNode(BranchNode parent)
        {
            if (!parent.AllowNewNode())
            {
                NotAllowNewNode(parent);
                return;
            }

            project.Add(parent);
            summeryView.Update(project.Root);
            mainWindow.NotifyProjectUnsaved();
            project.Saved = false;

            NodeCreated(parent);
        }
        /// <summary>
        /// The message is chosen by the type of the node passed in, not by the new child; the
        /// telegram and object cases use the device text.
        /// </summary>
        private void NodeCreated(BaseNode parent)
        {
            if (parent is ChannelNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ChannelCreated"));
            else if (parent is DeviceNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("DeviceCreated"));
            else if (parent is TelegramNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("DeviceCreated"));
            else if (parent is ObjectNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("DeviceCreated"));
        }
        /// <summary>
        /// Attaches an already built node for LoadNodeIndividually. It runs the limit check,
        /// appends to parent.Branches, and does the same bookkeeping as AddBranchNode. It then
        /// calls SortObjectIDs, which renumbers objects and reloads the device list unless parent
        /// is a channel.
        /// </summary>
        private void AddNode(BranchNode parent, BranchNode newNode)
        {
            if (!parent.AllowNewNode())
            {
                NotAllowNewNode(parent);
                return;
            }

            parent.Branches.Add(newNode);
            summeryView.Update(project.Root);
            mainWindow.NotifyProjectUnsaved();
            project.Saved = false;
            NodeCreated(parent);
            SortObjectIDs(parent);
        }
        /// <summary>
        /// Shows the limit text in a modal box and then in the status bar, with underscores
        /// stripped from the caption. Other parent types, such as objects, get no message.
        /// </summary>
        private void NotAllowNewNode(BranchNode parent)
        {
            if (parent is ChannelNode)
            {
                MessageBox.Show(ResourceLanguageHandler.getValue("MaxChannels"), ResourceLanguageHandler.getValue("Channel").Replace("_", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("MaxChannels"));
            }
            else if (parent is DeviceNode)
            {
                MessageBox.Show(ResourceLanguageHandler.getValue("MaxDevices"), ResourceLanguageHandler.getValue("Device").Replace("_", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("MaxDevices"));
            }
            else if (parent is TelegramNode)
            {
                MessageBox.Show(ResourceLanguageHandler.getValue("MaxDevices"), ResourceLanguageHandler.getValue("Object").Replace("_", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("MaxDevices"));
            }
        }
        #endregion

        #region Copy - Paste
        /// <summary>
        /// Channels and telegrams are never copied. For devices and objects, project.Copy records
        /// the node, and the window and status bar then show project.CopiedNode rather than the
        /// argument.
        /// </summary>
        public void CopyNode(BaseNode node)
        {
            if (node is ChannelNode || node is TelegramNode)
                return;

            project.Copy(node);
            mainWindow.DisplayCopiedNode(project.CopiedNode);
            NodeCopied(project.CopiedNode);
        }
        private void NodeCopied(BaseNode copiedNode)
        {
            if (copiedNode is ChannelNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ChannelCopied"));
            else if (copiedNode is DeviceNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("DeviceCopied"));
            else if (copiedNode is TelegramNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ObjectCopied"));
            else if (copiedNode is ObjectNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("PropertyCopied"));
        }
        /// <summary>
        /// Only objects can be cut. The telegram is read before project.Cut so renumbering targets
        /// the object's former parent. For example, cutting the second of objects 1, 2, 3 leaves
        /// the others numbered 1, 2.
        /// </summary>
        public void CutNode(BaseNode node)
        {
            if (!(node is ObjectNode))
                return;
            TelegramNode telegram = node.Parent as TelegramNode;
            project.Cut(node);
            ReorderObjectIds(telegram);
            summeryView.Update(project.Root);
            mainWindow.NotifyProjectUnsaved();
            project.Saved = false;
            mainWindow.DisplayCopiedNode(project.CopiedNode);
            NodeCutted(project.CopiedNode);
        }
        private void NodeCutted(BaseNode cuttedNode)
        {
            if (cuttedNode is ChannelNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ChannelCut"));
            else if (cuttedNode is DeviceNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("DeviceCut"));
            else if (cuttedNode is TelegramNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ObjectCut"));
            else if (cuttedNode is ObjectNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("PropertyCut"));
        }
        /// <summary>
        /// Pastes project.CopiedNode relative to the chosen branch; leaf nodes are ignored.
        /// NodePasted runs even when PasteBranch declines, and its text follows the branch picked,
        /// not the redirected target.
        /// </summary>
        public void PasteNode(BaseNode parent)
        {
            if (parent is BranchNode)
            {
                var node = parent as BranchNode;
                PasteBranch(node);
                NodePasted(node);
            }
            else if (parent is LeafNode)
            {

            }
        }
        /// <summary>
        /// Resolves the target step by step. A device pasted onto a device goes to that device's
        /// channel. A channel already holding 32 branches refuses with a message. Objects cannot go
        /// onto a channel, and devices cannot go below channel level. A device target becomes its
        /// telegram and an object target becomes its parent telegram, so objects land in a
        /// telegram.
        /// </summary>
        private void PasteBranch(BranchNode parent)
        {
            if (parent is DeviceNode && project.CopiedNode is DeviceNode)
                parent = parent.Parent as ChannelNode;
            // The cap counts existing branches: a channel with 31 entries still accepts one more
            // paste, one with 32 does not.
            if (parent is ChannelNode && parent.Branches.Count == 32)
            {
                MessageBox.Show(ResourceLanguageHandler.getValue("MaxChannels"), "", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("MaxChannels"));
                return;
            }
            if (parent is ChannelNode && project.CopiedNode is ObjectNode)
                return;
            if ((parent is TelegramNode || parent is ObjectNode || parent is DeviceNode) && project.CopiedNode is DeviceNode)
                return;
            if (parent is DeviceNode)
            {
                DeviceNode device = parent as DeviceNode;
                parent = device.TelegramNode;
            }
            if (parent is ObjectNode)
                parent = parent.Parent as TelegramNode;

            project.Paste(parent);

            summeryView.Update(project.Root);
            mainWindow.NotifyProjectUnsaved();
            project.Saved = false;
            // For a channel target SortObjectIDs returns at once, so pasting a device renumbers
            // nothing. For example, pasting an object onto object 2 of telegram T appends to T,
            // then renumbers T and reloads the device list.
            SortObjectIDs(parent);
        }
        private void NodePasted(BaseNode parent)
        {
            if (parent is ChannelNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ChannelPasted"));
            else if (parent is DeviceNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("DevicePasted"));
            else if (parent is TelegramNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("DevicePasted"));
            else if (parent is ObjectNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("DevicePasted"));
        }
        #endregion

        /// <summary>
        /// Sort the telegram object nodes according to the objectIds property.
        /// </summary>
        /// <param name="branch"></param>
        private void SortObjectIDs(BranchNode branch)
        {
            // Each non-channel case resolves to the owning telegram and the device list. That
            // telegram is renumbered, and the list is rebuilt from the branch exactly as passed,
            // which for a device or object is not the telegram itself.
            TelegramNode telegram = null;
            IGUIView listView = null;

            if (branch is ChannelNode)
                return; // No need to update channel node;
            if (branch is DeviceNode)
            {
                DeviceNode device = branch as DeviceNode;
                telegram = device.TelegramNode;
                listView = listViewDevice;
            }
            else if (branch is TelegramNode)
            {
                telegram = branch as TelegramNode;
                listView = listViewDevice;
            }
            else if (branch is ObjectNode)
            {
                telegram = branch.Parent as TelegramNode;
                listView = listViewDevice;
            }
            ReorderObjectIds(telegram);
            ReAssignListView(listView, branch);
        }
        #region RemoveMethods
        /// <summary>
        /// Asks for confirmation first. For a telegram, the prompt names the parent device, because
        /// RemoveOneNode removes the whole device in that case. The prompt is the localized Remove
        /// text, the header, the localized question-mark string and a literal question mark.
        /// </summary>
        public void RemoveNode(BranchNode node)
        {
            string headerText = node is TelegramNode ? node.Parent.Header : node.Header;
            string removeText = ResourceLanguageHandler.getValue("Remove") +" "+ headerText + ResourceLanguageHandler.getValue("Questionmark") + "?";
            MessageBoxResult answ = MessageBox.Show(removeText, ResourceLanguageHandler.getValue("RemoveCaption"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
            if (answ == MessageBoxResult.Yes)
                RemoveOneNode(node);
        }

        /// <summary>
        /// One confirmation covers all nodes and shows only their count, for example 3. Each node
        /// is then removed in array order, so renumbering happens after every object removal.
        /// </summary>
        public void RemoveNode(BranchNode[] nodes)
        {
            string removeText = ResourceLanguageHandler.getValue("RemoveMultiple") + " " + nodes.Length + " " + ResourceLanguageHandler.getValue("ListObjects").ToLower() + ResourceLanguageHandler.getValue("Questionmark") + "?";
            MessageBoxResult answ = MessageBox.Show(removeText, ResourceLanguageHandler.getValue("RemoveCaption"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (answ == MessageBoxResult.Yes)
            {
                foreach (BranchNode node in nodes)
                    RemoveOneNode(node);
            }
        }
        /// <summary>
        /// Channels are never removed. A device is removed from its channel, and a telegram removes
        /// its whole device. An object is removed from its telegram, whose remaining objects are
        /// then renumbered so their ids run from 1 to n.
        /// </summary>
        private void RemoveOneNode(BranchNode node)
        {
            if (node is ChannelNode)
                return;

            if (node is DeviceNode)
            {
                ChannelNode parent = node.Parent as ChannelNode;
                RemoveNodeRePopulateList(node, listViewChannel, parent);
            }
            else if (node is TelegramNode)
            {
                ChannelNode parent = node.Parent.Parent as ChannelNode;
                RemoveNodeRePopulateList(node.Parent as BranchNode, listViewChannel, parent);
            }
            else if (node is ObjectNode)
            {
                TelegramNode parent = node.Parent as TelegramNode;
                RemoveNodeRePopulateList(node, listViewDevice, parent);
                ReorderObjectIds(parent);
            }
        }
        /// <summary>
        /// Shared tail of every removal: the model removal, the list reloaded from the parent and
        /// the summary refreshed. The property grid and basic view are cleared because they may
        /// show the removed node, then the unsaved markers and the status text for the removed
        /// node's type follow.
        /// </summary>
        private void RemoveNodeRePopulateList(BranchNode node, IGUIView list, BranchNode parent)
        {
            project.Remove(node);
            ReAssignListView(list, parent);
            summeryView.Update(project.Root);
            propertiesView.Reset();
            mainWindow.ClearBasicPropertyViewContent();
            mainWindow.NotifyProjectUnsaved();
            project.Saved = false;

            NodeRemoved(node);
        }
        private void NodeRemoved(BaseNode removedNode)
        {
            if (removedNode is ChannelNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ChannelRemoved"));
            else if (removedNode is DeviceNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("DeviceRemoved"));
            else if (removedNode is TelegramNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("TelegramRemoved"));
            else if (removedNode is ObjectNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ObjectRemoved"));
        }
        #endregion

        #region Methods: Move/up/down
        /// <summary>
        /// Only devices and objects move. Both parents are read first, because moving an object to
        /// another telegram reassigns source.Parent. Afterwards the old and the new telegram are
        /// both renumbered (the same telegram twice within one), and the device list is reloaded
        /// from the old parent.
        /// </summary>
        public void MoveNode(BranchNode source, BranchNode target)
        {
            BranchNode sourceParent = source.Parent as BranchNode;
            BranchNode targetParent = target.Parent as BranchNode;

            if (source is ChannelNode || source is TelegramNode)
                return;

            if (source is DeviceNode)
            {
                MoveDeviceNode(source as DeviceNode, target);
                NodeMoved(source);
            }
            if (source is ObjectNode)
            {
                MoveObjectNode(source as ObjectNode, target);
                ReorderObjectIds(sourceParent as TelegramNode);
                ReorderObjectIds(source.Parent as TelegramNode);
                ReAssignListView(listViewDevice, sourceParent);
                NodeMoved(source);
            }
        }
        /// <summary>
        /// Devices only reorder inside one channel, by dropping on a sibling device. Any other
        /// target changes nothing, though MoveNode still posts the moved message.
        /// </summary>
        private void MoveDeviceNode(DeviceNode source, BranchNode target)
        {
            if (target is DeviceNode && source.Parent == target.Parent)
                MoveNodeToSameParent(source, target);
        }
        /// <summary>
        /// Objects reorder within their telegram when the target shares their parent; otherwise
        /// they are transferred to the target's telegram.
        /// </summary>
        private void MoveObjectNode(ObjectNode source, BranchNode target)
        {
            if (source.Parent == target.Parent)
                MoveNodeToSameParent(source, target);
            else
                MoveNodeToOtherParent(source, target);
        }
        /// <summary>
        /// Puts source at the target's index in the shared list. For example, with [A,B,C], moving
        /// C onto A uses indices 2 and 0 and gives [C,A,B], while moving A onto C gives [B,C,A].
        /// Both nodes must be children of source.Parent.
        /// </summary>
        private void MoveNodeToSameParent(BranchNode source, BranchNode target)
        {
            BranchNode parent = source.Parent as BranchNode;
            int sourceBranch = parent.Branches.IndexOf(source);
            int targetBranch = parent.Branches.IndexOf(target);

            parent.Branches.Move(sourceBranch, targetBranch);
            mainWindow.NotifyProjectUnsaved();
            project.Saved = false;
        }
        /// <summary>
        /// Detaches the object first, which needs its old Parent, then appends it to the target
        /// telegram and repoints Parent. A device target uses its TelegramNode. An object target
        /// appends to that object's telegram and then moves into the target's position. Channel
        /// targets leave the object where it is.
        /// </summary>
        private void MoveNodeToOtherParent(ObjectNode source, BranchNode target)
        {
            if (target is ChannelNode)
            {
            }
            else if (target is DeviceNode)
            {
                RemoveSourceResetListView(listViewDevice, source);
                DeviceNode device = target as DeviceNode;
                device.TelegramNode.Branches.Add(source);
                source.Parent = device.TelegramNode;
                listViewDevice.Reset();
            }
            else if (target is TelegramNode)
            {
                RemoveSourceResetListView(listViewDevice, source);
                TelegramNode telegram = target as TelegramNode;
                telegram.Branches.Add(source);
                source.Parent = telegram;
            }
            else if (target is ObjectNode)
            {
                RemoveSourceResetListView(listViewDevice, source);
                TelegramNode telegram = target.Parent as TelegramNode;
                telegram.Branches.Add(source);
                source.Parent = telegram;
                MoveNodeToSameParent(source, target);
            }
        }
        /// <summary>
        /// Must run before source.Parent is reassigned, since it removes the node from its current
        /// parent's list.
        /// </summary>
        private void RemoveSourceResetListView(IGUIView listView, BranchNode source)
        {
            listView.Reset();
            BranchNode formerParent = source.Parent as BranchNode;
            formerParent.Branches.Remove(source);
            mainWindow.NotifyProjectUnsaved();
            project.Saved = false;
        }
        /// <summary>
        /// Moves one step toward the start by treating the previous sibling as the drop target;
        /// index 0 does nothing. Any exception, such as a node without a branch parent, is shown in
        /// an error box instead of propagating.
        /// </summary>
        public void MoveNodeUp(BranchNode node)
        {
            try
            {
                BranchNode parent = node.Parent as BranchNode;
                int index = parent.Branches.IndexOf(node);
                if (index > 0 && parent.Branches.Count > 1)
                {
                    BranchNode target = parent.Branches[index - 1];
                    MoveNode(node, target);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Mirror of MoveNodeUp using the next sibling; the last index does nothing. For example,
        /// with [A,B,C], moving A down calls Move(0,1) and gives [B,A,C].
        /// </summary>
        public void MoveNodeDown(BranchNode node)
        {
            try
            {
                BranchNode parent = node.Parent as BranchNode;
                int index = parent.Branches.IndexOf(node);
                if (index < parent.Branches.Count - 1 && parent.Branches.Count > 1)
                {
                    BranchNode target = parent.Branches[index + 1];
                    MoveNode(node, target);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void NodeMoved(BaseNode movedNode)
        {
            if (movedNode is ChannelNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ChannelMoved"));
            else if (movedNode is DeviceNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("DeviceMoved"));
            else if (movedNode is TelegramNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("TelegramMoved"));
            else if (movedNode is ObjectNode)
                mainWindow.ShowStatusMessage(ResourceLanguageHandler.getValue("ObjectMoved"));
        }
        #endregion

        /// <summary>
        /// Numbers every child by its position, starting at 1: objects [X,Y,Z] get ObjectId 1, 2
        /// and 3. Each child must be an ObjectNode with ObjectProperties. The byte cast wraps in an
        /// unchecked context, so a 256th object would get 0.
        /// </summary>
        private void ReorderObjectIds(TelegramNode telegram)
        {

            for (int i = 0; i < telegram.Branches.Count; i++)
            {
                ObjectNode node = telegram.Branches[i] as ObjectNode;
                ObjectProperties props = node.Properties as ObjectProperties;
                props.ObjectId = (Byte)(i + 1);
            }
        }
        /// <summary>
        /// Clears the view, then fills it from the given branch.
        /// </summary>
        private void ReAssignListView(IGUIView listView, BranchNode branch)
        {
            listView.Reset();
            listView.Update(branch);
        }

        /// <summary>
        /// Collects InvalidProperties in pre-order: each channel's entries, then for each device
        /// its own, its telegrams' and their objects'. The typed foreach loops cast each child, so
        /// the tree must follow channel, device, telegram, object or an InvalidCastException is
        /// thrown. An empty array means no conflicts.
        /// </summary>
        public InvalidProperty[] GetConflicts()
        {
            List<InvalidProperty> invalidProperties = new List<InvalidProperty>();
            foreach (BranchNode channel in project.Root.Branches)
            {
                invalidProperties.AddRange(channel.InvalidProperties());
                foreach (DeviceNode deviceNodes in channel.Branches)
                {
                    invalidProperties.AddRange(deviceNodes.InvalidProperties());
                    foreach (TelegramNode telegram in deviceNodes.Branches)
                    {
                        invalidProperties.AddRange(telegram.InvalidProperties());
                        foreach (ObjectNode objectNode in telegram.Branches)
                        {
                            invalidProperties.AddRange(objectNode.InvalidProperties());
                        }
                    }
                }
            }
            return invalidProperties.ToArray();
        }
        StringBuilder ListInvalidProperties(InvalidProperty[] invalidProperties)
        {
            StringBuilder sb = new StringBuilder();
            foreach (InvalidProperty prop in invalidProperties)
                sb.Append(prop.ToString() + Environment.NewLine);
            return sb;
        }
        #region PropertyChange
        /// <summary>
        /// Only branch nodes refresh the views and clear Saved; BasicPropertyChanged does the same.
        /// </summary>
        public void PropertyChanged(BaseNode node)
        {
            if (node is BranchNode)
            {
                PropertyChangeGuiUpdate(node as BranchNode);
                project.Saved = false;
            }
        }
        public void BasicPropertyChanged(BaseNode node)
        {
            if (node is BranchNode)
            {
                PropertyChangeGuiUpdate(node as BranchNode);
                project.Saved = false;
            }
        }
        /// <summary>
        /// The list is rebuilt from the node as given, so a telegram shows its own objects. Only
        /// then is a telegram swapped for its parent device, whose properties fill both property
        /// views.
        /// </summary>
        private void PropertyChangeGuiUpdate(BranchNode node)
        {
            DisplayListView(node);
            if (node is TelegramNode)
                node = node.Parent as DeviceNode;

            DisplayProperties(node.Properties);
            DisplayBasicProperties(node);
            mainWindow.NotifyProjectUnsaved();
        }
        #endregion
        /// <summary>
        /// Relabels only the first root branch with the localized channel text. Root.Branches must
        /// not be empty, because First() throws on an empty sequence.
        /// </summary>
        public void ChangeChannelHeader()
        {
            if (project != null)
            {
                BaseNode obj = project.Root.Branches.First();
                obj.Header = ResourceLanguageHandler.getValue("Channel");
            }
        }
        /// <summary>
        /// Returns early without a project or when the first channel has no devices. Otherwise it
        /// relabels every telegram under that channel's devices, casting each device child to
        /// TelegramNode.
        /// </summary>
        public void ChangeTelegramHeader()
        {
            if (project == null)
                return;
            if (project.Root.Branches.First().Branches.Count == 0)
                return;
            foreach (BranchNode device in project.Root.Branches.First().Branches)
            {
                foreach (TelegramNode telegram in device.Branches)
                {
                    telegram.Header = ResourceLanguageHandler.getValue("Telegram");
                }
            }
        }
        /// <summary>
        /// Writes a standalone XML file: a UTF-8 declaration, a fixed comment node, then
        /// node.Save() as the single root element. XDocument.Save overwrites any existing file at
        /// the path.
        /// </summary>
        public void SaveNodeIndividually(BaseNode node, FileInfo filePath)
        {
            XDocument xDoc = new XDocument();
            xDoc.Declaration = new XDeclaration("1.0", "utf-8", "");
            xDoc.Add(new XComment("Comments"));
            xDoc.Add(node.Save());
            xDoc.Save(filePath.FullName);
        }

        /// <summary>
        /// Accepts a file only when its root element name fits the parent: Device under a channel,
        /// Telegram under a device, or Object under a device (placed in its telegram) or under a
        /// telegram. XDocument.Element looks only at the root, so nested elements do not count.
        /// Accepted nodes go through AddNode(parent, newNode), so the child limit applies and
        /// objects are renumbered.
        /// </summary>
        public void LoadNodeIndividually(BaseNode parent, FileInfo filePath)
        {

            XDocument xDoc = XDocument.Load(filePath.FullName);

            if (parent is ChannelNode && xDoc.Element("Device") != null)
            {
                BranchNode newNode = new DeviceNode(xDoc.Element("Device"), parent);
                AddNode((BranchNode)parent, newNode);
            }
            else if (parent is DeviceNode && xDoc.Element("Telegram") != null)
            {
                BranchNode newNode = new TelegramNode(xDoc.Element("Telegram"), parent);
                AddNode((BranchNode)parent, newNode);
            }
            else if (parent is DeviceNode && xDoc.Element("Object") != null)
            {
                // The object is constructed with the device's telegram as its parent, matching the
                // list it is appended to.
                DeviceNode device = (DeviceNode)parent;
                BranchNode newNode = new ObjectNode(xDoc.Element("Object"), device.TelegramNode);
                AddNode(device.TelegramNode, newNode);
            }
            else if (parent is TelegramNode && xDoc.Element("Object") != null)
            {
                BranchNode newNode = new ObjectNode(xDoc.Element("Object"), parent);
                AddNode((BranchNode)parent, newNode);
            }
            else
            {
                // Rejected files get a message chosen by parent type; an object parent gets none.
                if (parent is ChannelNode)
                {
                    MessageBox.Show(ResourceLanguageHandler.getValue("InvalidLoadFileChannel"), ResourceLanguageHandler.getValue("InvalidLoadFileCaption"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else if (parent is DeviceNode)
                {
                    MessageBox.Show(ResourceLanguageHandler.getValue("InvalidLoadFileDevice"), ResourceLanguageHandler.getValue("InvalidLoadFileCaption"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else if (parent is TelegramNode)
                {
                    MessageBox.Show(ResourceLanguageHandler.getValue("InvalidLoadFileTelegram"), ResourceLanguageHandler.getValue("InvalidLoadFileCaption"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// Exposes the current project through IProject; null before NewProject or OpenProject.
        /// </summary>
        public IProject Project
        {
            get { return project; }
        }

    }

    /// <summary>
    /// With both Supported and Exclusive returning true, the property grid offers a drop-down and
    /// limits input to the listed values; this one lists DeviceProperties.Mediums.
    /// </summary>
    public class MediumListConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DeviceProperties.Mediums);
        }
    }

    /// <summary>
    /// Chooses the list from the edited instance's VIB setting: VIF, VIF_FB and VIF_FD each map to
    /// their static list. Any other VIB value, or an instance that is not ObjectProperties, falls
    /// back to the base converter's result.
    /// </summary>
    public class VIBLists : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context.Instance is ObjectProperties)
            {
                ObjectProperties MyObject = context.Instance as ObjectProperties;

                if (MyObject.VIB == VIB.VIF)
                {
                    return new StandardValuesCollection(ObjectProperties.VIFs);
                }
                else if (MyObject.VIB == VIB.VIF_FB)
                {
                    return new StandardValuesCollection(ObjectProperties.VifFBs);
                }
                else if (MyObject.VIB == VIB.VIF_FD)
                {
                    return new StandardValuesCollection(ObjectProperties.VifFDs);
                }
                else
                    return base.GetStandardValues(context);
            }
            else
                return base.GetStandardValues(context);
        }
    }

    /// <summary>
    /// Always offers the full ObjectProperties.VIFs list, whatever the VIB setting.
    /// </summary>
    public class VIFListConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(ObjectProperties.VIFs);
        }
    }

    /// <summary>
    /// Always offers ObjectProperties.VifFBs, independent of VIB.
    /// </summary>
    public class VifFBListConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(ObjectProperties.VifFBs);
        }
    }

    /// <summary>
    /// Always offers ObjectProperties.VifFDs, independent of VIB.
    /// </summary>
    public class VifFDListConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(ObjectProperties.VifFDs);
        }
    }

    /// <summary>
    /// Exclusive drop-down of DeviceProperties.InitFunctions.
    /// </summary>
    public class ModbusInitFunctionsListConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DeviceProperties.InitFunctions);
        }
    }

    /// <summary>
    /// Exclusive drop-down of DeviceProperties.Offsets.
    /// </summary>
    public class BaseListConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DeviceProperties.Offsets);
        }
    }

    /// <summary>
    /// Exclusive drop-down of DeviceProperties.FloatModes.
    /// </summary>
    public class FloatModeListConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DeviceProperties.FloatModes);
        }
    }

    /// <summary>
    /// Exclusive drop-down of DeviceProperties.IntReverses.
    /// </summary>
    public class IntReverseListConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DeviceProperties.IntReverses);
        }
    }

    /// <summary>
    /// Exclusive drop-down of ObjectProperties.ModbusFunctions; unlike most converters here, it
    /// reads from the object properties.
    /// </summary>
    public class ModbusFunctionsListConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(ObjectProperties.ModbusFunctions);
        }
    }
}
