using System.IO;
using System.Xml.Linq;
using FenneRa;
using Velnoza.Wpf.Localization;

namespace Velnoza.Core.Domain
{
    /// <summary>
    /// A project: one channel with its devices, saved as an XML file.
    /// </summary>
    public class Project : IProject
    {
        #region Private members

        private FileInfo xmlFile;
        private RootNode root;
        private BaseNode copiedNode;
        private XElement copiedXml;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for a new project with an empty channel.
        /// </summary>
        public Project()
        {
            root = new RootNode();
        }

        /// <summary>
        /// Constructor opening a project file.
        /// </summary>
        /// <param name="file">The project's XML file.</param>
        public Project(FileInfo file)
        {
            xmlFile = file;
            root = new RootNode(XDocument.Load(file.FullName));
        }

        #endregion

        #region Methods

        public void Save()
        {
            XDocument xDoc = new XDocument(new XDeclaration("1.0", "utf-8", ""), root.ChannelNode.Save());
            xDoc.Save(xmlFile.FullName);
            xmlFile.Refresh();
            Saved = true;
        }

        public void SaveAs(FileInfo file)
        {
            xmlFile = file;
            Save();
        }

        /// <summary>
        /// Adds a new device to a channel, or a new object to the telegram of a device, telegram or object.
        /// </summary>
        public void Add(BranchNode parent)
        {
            if (parent is ChannelNode)
            {
                parent.Branches.Add(new DeviceNode(parent));
                return;
            }
            TelegramNode telegram = TelegramOf(parent);
            telegram.Branches.Add(new ObjectNode(telegram));
            CalculateLength(telegram);
        }

        public void Copy(BaseNode node)
        {
            copiedNode = node;
            copiedXml = node.Save();
        }

        public void Cut(BaseNode node)
        {
            Copy(node);
            Remove(node as BranchNode);
        }

        /// <summary>
        /// Adds a new node built from the copied one: a device to a channel, an object to a telegram.
        /// </summary>
        public void Paste(BranchNode parent)
        {
            if (copiedNode is DeviceNode)
                parent.Branches.Add(new DeviceNode(new XElement(copiedXml), parent));
            else if (copiedNode is ObjectNode)
            {
                parent.Branches.Add(new ObjectNode(new XElement(copiedXml), parent));
                CalculateLength(parent);
            }
        }

        public void Remove(BranchNode node)
        {
            BranchNode parent = node.Parent as BranchNode;
            parent.Branches.Remove(node);
            if (parent is TelegramNode)
                CalculateLength(parent);
            if (SelectedNode == node)
                SelectedNode = null;
        }

        private static void CalculateLength(BranchNode telegram)
        {
            (telegram.Properties as TelegramProperties).CalculateLength();
        }

        private TelegramNode TelegramOf(BranchNode node)
        {
            if (node is DeviceNode)
                return (node as DeviceNode).TelegramNode;
            if (node is ObjectNode)
                return node.Parent as TelegramNode;
            return node as TelegramNode;
        }

        #endregion

        #region IProject

        public FileInfo XmlFile
        {
            get { return xmlFile; }
        }

        public string Title
        {
            get { return xmlFile != null ? Path.GetFileNameWithoutExtension(xmlFile.Name) : ResourceLanguageHandler.getValue("Untitled"); }
        }

        public RootNode Root
        {
            get { return root; }
        }

        public BaseNode CopiedNode
        {
            get { return copiedNode; }
        }

        public BaseNode SelectedNode { get; set; }

        public bool Saved { get; set; }

        public bool SeveralNodesSelected { get; set; }

        #endregion
    }
}
