/*
 * Builds the main window around one ProjectHandler that every editing view shares, and fills the
 * M-Bus tables from an ini file beside the program. Menu and toolbar handlers ask for files or
 * confirmation and then pass the work to that handler. Through the IMainWindow members the handler
 * calls back to set the title, the status text, which menu items are enabled and which list and
 * basic-properties views are shown. Which items are enabled depends on the type of the selected
 * node and of the copied node. A change of UI culture shows all texts again in the new language.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Velnoza.Wpf.Localization;

namespace FenneRa
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IMainWindow
    {
        #region Private members

        private const string appTitle = "FenneRa";
        private const string iniFileName = "MBusTables.ini";

        private ProjectHandler projectHandler = new ProjectHandler();
        private TreeView treeView;
        private ListViewChannel listViewChannel;
        private ListViewDevice listViewDevice;
        private PropertiesView propertiesView;
        private DevcieBasicPropertiesView deviceBasicPropertiesView;
        private ObjectBasicPropertiesView objectBasicPropertiesView;
        private FileInfoView fileInfoView;
        private SummeryView summeryView;

        #endregion

        #region Constructor

        public MainWindow()
        {
            InitializeComponent();
            // The static tables on DeviceProperties and ObjectProperties are filled here, before
            // any view is created.
            LoadMBusTables();

            treeView = new TreeView(projectHandler);
            listViewChannel = new ListViewChannel(projectHandler);
            listViewDevice = new ListViewDevice(projectHandler);
            propertiesView = new PropertiesView(projectHandler);
            deviceBasicPropertiesView = new DevcieBasicPropertiesView(projectHandler);
            objectBasicPropertiesView = new ObjectBasicPropertiesView(projectHandler);
            fileInfoView = new FileInfoView();
            summeryView = new SummeryView();
            // The handler gets this window and every view, so it can drive them from then on; the
            // hosts are filled afterwards.
            projectHandler.SetGuiViews(this, treeView, listViewChannel, listViewDevice, propertiesView,
                deviceBasicPropertiesView, objectBasicPropertiesView, fileInfoView, summeryView);

            treeHost.Content = treeView;
            propertiesHost.Content = propertiesView;
            fileInfoHost.Content = fileInfoView;
            summeryHost.Content = summeryView;

            CultureManager.UICultureChanged += LanguageChanged;
            ShowTexts();
            // No project exists yet, so the title shows only the application name and DisableGUI
            // turns off every project-dependent command. None of the calls here read
            // projectHandler.Project.
            NotifyNoProject();
            DisableGUI();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the M-Bus tables of the ini file beside the program.
        /// </summary>
        private void LoadMBusTables()
        {
            // The ini file is looked up in the program's base directory, not the current working
            // directory.
            IniFile iniFile = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iniFileName));
            DeviceProperties.Mediums = iniFile.ReadSection("Medium");
            ObjectProperties.VIFs = iniFile.ReadSection("VIF");
            ObjectProperties.VifFBs = iniFile.ReadSection("VIF_FB");
            ObjectProperties.VifFDs = iniFile.ReadSection("VIF_FD");
        }

        private void ShowTexts()
        {
            ShowMenuTexts(mnuMain);
            btnAddDevice.ToolTip = ResourceLanguageHandler.getValue(401);
            btnAddObject.ToolTip = ResourceLanguageHandler.getValue(403);
            btnRemove.ToolTip = ResourceLanguageHandler.getValue(404);
        }

        /// <summary>
        /// Shows the text of the current language whose id or key each menu item holds as its tag.
        /// </summary>
        private void ShowMenuTexts(ItemsControl menu)
        {
            // MenuItem is itself an ItemsControl, so the recursion reaches every submenu level.
            // Items that are not MenuItems, such as separators, are skipped. Each MenuItem's Tag
            // must hold a string key.
            foreach (object item in menu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    menuItem.Header = ResourceLanguageHandler.getValue((string)menuItem.Tag);
                    ShowMenuTexts(menuItem);
                }
            }
        }

        private void LanguageChanged(object sender, EventArgs e)
        {
            ShowTexts();
            // Channel and telegram headers are refreshed even when no project is open; the steps
            // after the null check need a project.
            projectHandler.ChangeChannelHeader();
            projectHandler.ChangeTelegramHeader();
            if (projectHandler.Project == null)
                return;
            // The title is rebuilt to keep the unsaved marker, and the file info is rebuilt so its
            // labels use the new language.
            if (projectHandler.Project.Saved)
                NotifyProjectSaved();
            else
                NotifyProjectUnsaved();
            ShowFileInfo();
        }

        private void ShowFileInfo()
        {
            // A project that has never been saved has no XmlFile, so the panel shows the no-file
            // text instead.
            if (projectHandler.Project.XmlFile != null)
                fileInfoView.Update(projectHandler.Project.XmlFile);
            else
                fileInfoView.Default();
        }

        /// <summary>
        /// True when there is no unsaved work, or the user lets it go.
        /// </summary>
        private bool DropUnsavedWork()
        {
            // The question is asked only when a project is open and unsaved; otherwise the check
            // passes at once. Any answer other than Yes keeps the work.
            return !projectHandler.ProjectOpenAndNotSaved()
                || MessageBox.Show(this, ResourceLanguageHandler.getValue("UnsavedChanges"), appTitle,
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        private FileInfo AskForFile(FileDialog dialog, string filterKey)
        {
            dialog.Filter = ResourceLanguageHandler.getValue(filterKey);
            // ShowDialog returns a nullable bool, so both false and null count as a cancel and
            // give null.
            return dialog.ShowDialog(this) == true ? new FileInfo(dialog.FileName) : null;
        }

        private BranchNode SelectedBranch
        {
            // Null when nothing is selected or the selected node is not a BranchNode.
            get { return projectHandler.Project.SelectedNode as BranchNode; }
        }

        #endregion

        #region Menu and toolbar events

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (DropUnsavedWork())
                projectHandler.NewProject();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            if (!DropUnsavedWork())
                return;
            FileInfo file = AskForFile(new OpenFileDialog(), "XmlFilter");
            if (file != null)
                projectHandler.OpenProject(file);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // A project without a file is sent through Save As, which asks for the file and
            // updates the title and file info itself.
            if (projectHandler.Project.XmlFile == null)
            {
                SaveAs_Click(sender, e);
                return;
            }
            projectHandler.SaveProject();
            NotifyProjectSaved();
            ShowFileInfo();
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            FileInfo file = AskForFile(new SaveFileDialog(), "XmlFilter");
            if (file == null)
                return;
            projectHandler.SaveProjectAs(file);
            NotifyProjectSaved();
            ShowFileInfo();
        }

        private void ExportText_Click(object sender, RoutedEventArgs e)
        {
            FileInfo file = AskForFile(new SaveFileDialog(), "TextFilter");
            if (file != null)
                new TxtDocument(projectHandler.Project.Root.ChannelNode, file).Create();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, so leaving through the menu asks about unsaved work
            // just as closing the window does.
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Setting Cancel keeps the window open when the user answers No to dropping the
            // unsaved work.
            e.Cancel = !DropUnsavedWork();
        }

        private void Cut_Click(object sender, RoutedEventArgs e)
        {
            projectHandler.CutNode(SelectedBranch);
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedBranch != null)
                projectHandler.CopyNode(SelectedBranch);
        }

        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            projectHandler.PasteNode(SelectedBranch);
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedBranch != null)
                projectHandler.RemoveNode(SelectedBranch);
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (projectHandler.Project.SelectedNode == null)
                AddDevice_Click(sender, e);
            else
                projectHandler.AddNode();
        }

        private void AddDevice_Click(object sender, RoutedEventArgs e)
        {
            projectHandler.AddNode(projectHandler.Project.Root.ChannelNode);
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            projectHandler.MoveNodeUp(SelectedBranch);
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            projectHandler.MoveNodeDown(SelectedBranch);
        }

        private void SaveNode_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedBranch == null)
                return;
            FileInfo file = AskForFile(new SaveFileDialog(), "XmlFilter");
            if (file != null)
                projectHandler.SaveNodeIndividually(SelectedBranch, file);
        }

        private void LoadNode_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedBranch == null)
                return;
            FileInfo file = AskForFile(new OpenFileDialog(), "XmlFilter");
            if (file != null)
                projectHandler.LoadNodeIndividually(SelectedBranch, file);
        }

        private void Conflicts_Click(object sender, RoutedEventArgs e)
        {
            Conflicts conflicts = new Conflicts(projectHandler);
            conflicts.Owner = this;
            conflicts.Reload();
            conflicts.Show();
        }

        private void Languages_Click(object sender, RoutedEventArgs e)
        {
            Languages languages = new Languages();
            languages.Owner = this;
            languages.ShowDialog();
        }

        #endregion

        #region IMainWindow

        public void ShowStatusMessage(string message)
        {
            txtStatus.Text = message;
        }

        public void NotifyProjectSaved()
        {
            Title = string.Format("{0} - {1}", appTitle, projectHandler.Project.Title);
        }

        public void NotifyProjectUnsaved()
        {
            Title = string.Format("{0} - {1} *", appTitle, projectHandler.Project.Title);
        }

        public void NotifyNoProject()
        {
            Title = appTitle;
        }

        public void EnableSaveButtons()
        {
            mnuSave.IsEnabled = mnuSaveAs.IsEnabled = mnuExportText.IsEnabled = mnuConflicts.IsEnabled = true;
        }

        public void DisableGUI()
        {
            mnuSave.IsEnabled = mnuSaveAs.IsEnabled = mnuExportText.IsEnabled = mnuConflicts.IsEnabled = false;
            EnableNodeButtons(null);
            EnableEditMenuButtons(false, false, false);
            EnableProjectMenuButtons(null);
        }

        public void EnableNodeButtons(bool channel, bool device, bool telegram, bool obj, bool remove)
        {
            btnAddDevice.IsEnabled = device;
            btnAddObject.IsEnabled = obj;
            // The Add menu item is on whenever either add button is on.
            mnuAdd.IsEnabled = device || obj;
            btnRemove.IsEnabled = mnuRemove.IsEnabled = remove;
        }

        public void EnableNodeButtons(BaseNode node)
        {
            // For example, a TelegramNode enables Add object and Remove and disables Add device
            // and the move items; a ChannelNode enables only Add device; null disables everything.
            bool inDevice = node is DeviceNode || node is TelegramNode || node is ObjectNode;
            EnableNodeButtons(false, node is ChannelNode, false, inDevice, inDevice);
            mnuMoveUp.IsEnabled = mnuMoveDown.IsEnabled = node is DeviceNode || node is ObjectNode;
        }

        public void EnableEditMenuButtons(BaseNode node)
        {
            BaseNode copied = projectHandler.Project.CopiedNode;
            // A copied device can be pasted onto a channel or a device, and a copied object onto a
            // device, telegram or object. For example, a copied DeviceNode with a TelegramNode
            // selected gives no paste.
            bool paste = (copied is DeviceNode && (node is ChannelNode || node is DeviceNode))
                || (copied is ObjectNode && (node is DeviceNode || node is TelegramNode || node is ObjectNode));
            // Only objects can be cut; devices and objects can be copied.
            EnableEditMenuButtons(node is ObjectNode, node is DeviceNode || node is ObjectNode, paste);
        }

        public void EnableEditMenuButtons(bool cut, bool copy, bool paste)
        {
            mnuCut.IsEnabled = cut;
            mnuCopy.IsEnabled = copy;
            mnuPaste.IsEnabled = paste;
        }

        public void EnableProjectMenuButtons(BaseNode node)
        {
            // Devices and objects can be saved to a file of their own, and nodes can be loaded
            // into a channel, device or telegram.
            mnuSaveNode.IsEnabled = node is DeviceNode || node is ObjectNode;
            mnuLoadNode.IsEnabled = node is ChannelNode || node is DeviceNode || node is TelegramNode;
        }

        public void ResetGUI()
        {
            treeView.Reset();
            listViewChannel.Reset();
            listViewDevice.Reset();
            propertiesView.Reset();
            deviceBasicPropertiesView.Reset();
            objectBasicPropertiesView.Reset();
            fileInfoView.Reset();
            summeryView.Reset();
            // The list and basic-properties hosts are emptied, while the tree, properties,
            // file-info and summary hosts keep their reset views.
            listHost.Content = null;
            basicPropertiesHost.Content = null;
            txtCopiedNode.Text = "";
        }

        public void DisplayCopiedNode(BaseNode node)
        {
            txtCopiedNode.Text = node.Header;
            // Paste depends on the copied node, so the edit menu is checked again against the
            // current selection.
            EnableEditMenuButtons(projectHandler.Project.SelectedNode);
        }

        public void SetListViewContent(BranchNode node)
        {
            // Any other node type leaves the list host showing whatever it showed before.
            if (node is ChannelNode)
                listHost.Content = listViewChannel;
            else if (node is DeviceNode || node is TelegramNode || node is ObjectNode)
                listHost.Content = listViewDevice;
        }

        public void SetBasicPropertyViewContent(BranchNode node)
        {
            // Telegrams share the device basic-properties view, and every other type clears the
            // host.
            if (node is DeviceNode || node is TelegramNode)
                basicPropertiesHost.Content = deviceBasicPropertiesView;
            else if (node is ObjectNode)
                basicPropertiesHost.Content = objectBasicPropertiesView;
            else
                basicPropertiesHost.Content = null;
        }

        public void ClearBasicPropertyViewContent()
        {
            basicPropertiesHost.Content = null;
        }

        #endregion
    }
}
