using System;
using System.Collections.Generic;
using System.IO;

namespace PrinoVex.Product.BKFRepair
{
    /// <summary>
    /// A node of the tree that BKFFile.ReadBKFFile builds: the tape, a set, a volume, a folder or a file,
    /// and where its block starts in the archive.
    /// </summary>
    [Serializable]
    public class TapesSection
    {
        /// <summary>
        /// Raised with the node's Name after each extracted file; subscribers are passed down
        /// through the private ExtractTo, so the whole subtree reports to the root's handlers.
        /// </summary>
        public delegate void OnSave(string FileName);
        public delegate void OnUpdatedFileCount(int fileCount);

        /// <summary>
        /// The field target puts NonSerialized on the generated delegate field, so subscribed form
        /// methods are not written when the tree is serialized, and a deserialized tree starts with
        /// no subscribers.
        /// </summary>
        [field: NonSerialized]
        public event OnSave FileSave;
        [field: NonSerialized]
        public event OnUpdatedFileCount UpdatedFileCount;

        /// <summary>
        /// Set by the Stop button: no further file is extracted.
        /// </summary>
        public static bool StopSaving;

        public string Name;
        public string MediaName;
        public DataSetType Type;
        public long StartPosition;
        public ulong FileSize;
        public DateTime LastModified;
        public DateTime BackupDate;
        public DateTime CreationDate;
        public DateTime LastAccessDate;
        internal EFileAttributes FileAttributes;
        public bool Processed;
        public bool CreateFolder = true;
        /// <summary>
        /// Insertion order is extraction order: ExtractTo walks Children front to back.
        /// </summary>
        public List<TapesSection> Children = new List<TapesSection>();

        public TapesSection(string name, DataSetType type, long startPosition)
        {
            Name = name;
            Type = type;
            StartPosition = startPosition;
        }

        public TapesSection AddSet(string name, long position)
        {
            return Add(new TapesSection(name, DataSetType.Set, position));
        }

        public TapesSection AddVolume(string name, long position)
        {
            return Add(new TapesSection(name, DataSetType.Volume, position));
        }

        public TapesSection AddFolder(string name, long position)
        {
            return Add(new TapesSection(name, DataSetType.Folder, position));
        }

        public TapesSection AddFile(string name, long position, ulong size, DateTime lastModified)
        {
            TapesSection file = Add(new TapesSection(name, DataSetType.File, position));
            file.FileSize = size;
            file.LastModified = lastModified;
            return file;
        }

        private TapesSection Add(TapesSection child)
        {
            Children.Add(child);
            return child;
        }

        /// <summary>
        /// Extracts this node from the archive into TargetPath: a file as TargetPath\Name, any other node
        /// as its children, in TargetPath\Name when CreateFolder is set, else in TargetPath.
        /// </summary>
        public void ExtractTo(BKFFile bkf, string TargetPath)
        {
            // The handlers are read once here and handed to every descendant, so handlers attached
            // to a child node are not used when extraction starts from its parent.
            ExtractTo(bkf, TargetPath, FileSave, UpdatedFileCount, 0);
        }

        private int ExtractTo(BKFFile bkf, string TargetPath, OnSave save, OnUpdatedFileCount updated, int fileCount)
        {
            // A node already extracted is skipped, so a second call writes nothing; callers that
            // want it written again must set Processed to false first.
            if (Processed || StopSaving)
                return fileCount;
            if (Type == DataSetType.File)
            {
                // Called only for its check: it throws when Name would land outside TargetPath,
                // and the returned path is not used.
                PathInside(TargetPath, Name);
                // The stream is shared by every node, so it must be moved to this file's block
                // before each read.
                bkf.Stream.BaseStream.Position = StartPosition;
                bkf.Stream.ReadFileDBLK(TargetPath + "\\", save);
                fileCount++;
                if (save != null)
                    save(Name);
                if (updated != null)
                    updated(fileCount);
            }
            else
            {
                // ':' cannot appear in a Windows folder name, so it becomes '_'; Trim drops
                // padding around the name.
                string folder = CreateFolder ? PathInside(TargetPath, Name.Trim().Replace(':', '_')) : TargetPath;
                Directory.CreateDirectory(folder);
                foreach (TapesSection child in Children)
                    fileCount = child.ExtractTo(bkf, folder, save, updated, fileCount);
            }
            Processed = !StopSaving; // a node whose extraction was stopped is not done
            return fileCount;
        }

        /// <summary>
        /// TargetPath\name, refused when a name from the archive (a ".." part, say) would put it outside TargetPath.
        /// </summary>
        public static string PathInside(string TargetPath, string name)
        {
            string path = TargetPath + "\\" + name;
            // Both sides end in "\\" so that "C:\out" is not taken as containing "C:\outside", and
            // GetFullPath resolves ".." first. For example, TargetPath "C:\out" with name "..\x"
            // gives "C:\x\", which does not start with "C:\out\", so it throws.
            if (!Path.GetFullPath(path + "\\").StartsWith(Path.GetFullPath(TargetPath + "\\"), StringComparison.Ordinal))
                throw new IOException("\"" + name + "\" would be written outside " + TargetPath + ".");
            return path;
        }
    }
}
