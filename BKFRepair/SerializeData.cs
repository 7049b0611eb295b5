using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace PrinoVex.Product.BKFRepair
{
    /// <summary>
    /// Saves the tree of a scanned archive, and puts it back, so that the archive needs no second scan.
    /// </summary>
    class SerializeData
    {
        /// <summary>
        /// The scan file of the archive.
        /// </summary>
        public string fileName;

        public SerializeData(string bkfFileName)
        {
            // Scans are kept per user under the roaming application data folder. CreateDirectory
            // does nothing when the folder already exists.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrinoVex Exchange BKF Recovery");
            Directory.CreateDirectory(folder);
            // named after the archive and its whole path, so that an archive of the same name in another folder has a scan of its own
            byte[] pathHash = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(Path.GetFullPath(bkfFileName)));
            // The first 8 bytes of the hash give 16 hex digits, so x.bkf gives a name like
            // x.bkf.<16 hex digits>.scan.
            fileName = Path.Combine(folder, Path.GetFileName(bkfFileName) + "." + BitConverter.ToString(pathHash, 0, 8).Replace("-", "") + ".scan");
        }

        public bool CheckScanedFiles()
        {
            return File.Exists(fileName);
        }

        public void SerializeTreeView(TreeView treeView)
        {
            // FileMode.Create overwrites an earlier scan of the same archive.
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
                new BinaryFormatter().Serialize(stream, SavedNode.Save(treeView.Nodes));
        }

        /// <summary>
        /// This reads the path it is given, which may differ from the field of the same name.
        /// </summary>
        public void DeserializeTreeView(TreeView treeView, string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                SavedNode.Load((SavedNode[])new BinaryFormatter().Deserialize(stream), treeView.Nodes);
        }

        /// <summary>
        /// A tree node as the scan file keeps it: its text, images, check state, its TapesSection and its children.
        /// </summary>
        [Serializable]
        private class SavedNode
        {
            private string Text;
            private int ImageIndex;
            private int SelectedImageIndex;
            private bool Checked;
            private TapesSection Tag;
            private SavedNode[] Nodes;

            internal static SavedNode[] Save(TreeNodeCollection nodes)
            {
                SavedNode[] saved = new SavedNode[nodes.Count];
                for (int i = 0; i < nodes.Count; i++)
                    saved[i] = new SavedNode { Text = nodes[i].Text, ImageIndex = nodes[i].ImageIndex, SelectedImageIndex = nodes[i].SelectedImageIndex, Checked = nodes[i].Checked, Tag = nodes[i].Tag as TapesSection, Nodes = Save(nodes[i].Nodes) };
                return saved;
            }

            internal static void Load(SavedNode[] saved, TreeNodeCollection nodes)
            {
                // Nodes are added after any the tree already holds; nothing is cleared first.
                foreach (SavedNode node in saved)
                {
                    TreeNode treeNode = new TreeNode(node.Text) { ImageIndex = node.ImageIndex, SelectedImageIndex = node.SelectedImageIndex, Checked = node.Checked, Tag = node.Tag };
                    nodes.Add(treeNode);
                    Load(node.Nodes, treeNode.Nodes);
                }
            }
        }
    }
}
