/*
 * Read-only view of a project's state: its XML file, title, root node, copied and selected nodes,
 * and whether it is saved or has several nodes selected.
 */
using System.IO;

namespace FenneRa
{
    public interface IProject
    {
        FileInfo XmlFile { get; }
        string Title { get; }
        RootNode Root { get; }
        BaseNode CopiedNode { get; }
        BaseNode SelectedNode { get; }
        bool Saved { get; }
        bool SeveralNodesSelected { get; }
    }
}
