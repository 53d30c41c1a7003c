// Stand-in for LogicNP's FolderView control: a small working replacement, written from this project's calls.
using System;
using System.IO;
using System.Windows.Forms;

namespace LogicNP.FolderViewControl
{
    /// <summary>A tree of real folders under <see cref="RootFolder"/>, filled as nodes expand; with no root folder, a tree of the caller's own nodes.</summary>
    public class FolderView : TreeView
    {
        private string _rootFolder;

        /// <summary>The folder at the top of the tree; null (or a folder that does not exist) leaves the tree empty.</summary>
        public string RootFolder
        {
            get => _rootFolder;
            set
            {
                _rootFolder = value;
                Nodes.Clear();
                if (Directory.Exists(value))
                {
                    DirectoryInfo folder = new DirectoryInfo(Path.GetFullPath(Path.Combine(value, ".")));
                    FolderViewNode root = new FolderViewNode(folder.Name, folder.FullName);
                    Nodes.Add(root);
                    root.Expand();
                }
            }
        }

        /// <summary>The selected node, or null; setting it raises AfterSelect.</summary>
        public new FolderViewNode SelectedNode
        {
            get => (FolderViewNode)base.SelectedNode;
            set => base.SelectedNode = value;
        }

        /// <summary>Selects the node of a real folder, expanding the nodes down to it.</summary>
        /// <returns>Whether the folder was found in the tree.</returns>
        public bool SelectPath(string path)
        {
            path = Path.GetFullPath(Path.Combine(path, "."));
            foreach (TreeNode top in Nodes)
            {
                FolderViewNode node = top as FolderViewNode;
                if (node?.Path == null || !(path + Path.DirectorySeparatorChar).StartsWith(node.Path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    continue;
                }
                foreach (string name in path.Substring(node.Path.Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
                {
                    node = node.FindChild(name);
                    if (node == null)
                    {
                        return false;
                    }
                }
                node.EnsureVisible();
                SelectedNode = node;
                return true;
            }
            return false;
        }

        /// <summary>Fills a folder node's children before it expands.</summary>
        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            (e.Node as FolderViewNode)?.Fill();
            base.OnBeforeExpand(e);
        }
    }
}
