// Stand-in for LogicNP's FolderView control: a small working replacement, written from this project's calls.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LogicNP.FolderViewControl
{
    /// <summary>A node of a <see cref="FolderView"/>: a real folder whose subfolders are filled on first need, or a caller's own node.</summary>
    public class FolderViewNode : TreeNode
    {
        private bool _filled;

        /// <summary>Creates a node.</summary>
        /// <param name="text">The node's text.</param>
        /// <param name="path">The real folder it shows; null for a caller's own node, whose children the caller adds.</param>
        public FolderViewNode(string text, string path)
            : base(text)
        {
            Path = path;
            _filled = path == null;
            if (path != null)
            {
                Nodes.Add(new TreeNode()); // placeholder, so the node can be expanded before it is filled
            }
        }

        /// <summary>The real folder's path; null for a caller's own node.</summary>
        public string Path { get; }

        /// <summary>Any object the caller keeps with the node.</summary>
        public object UserData { get; set; }

        /// <summary>Returns the child whose text is <paramref name="name"/> (filling the children first), or null.</summary>
        public FolderViewNode FindChild(string name)
        {
            Fill();
            foreach (TreeNode child in Nodes)
            {
                if (child.Text == name)
                {
                    return child as FolderViewNode;
                }
            }
            return null;
        }

        /// <summary>Replaces the placeholder with a node per subfolder, once; a folder that cannot be read gets none.</summary>
        internal void Fill()
        {
            if (_filled)
            {
                return;
            }
            _filled = true;
            Nodes.Clear();
            try
            {
                foreach (DirectoryInfo folder in new DirectoryInfo(Path).GetDirectories().OrderBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
                {
                    Nodes.Add(new FolderViewNode(folder.Name, folder.FullName));
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
        }
    }
}
