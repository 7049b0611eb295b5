/*
 * Drives the recovery window in demo mode through its private members via reflection, against a
 * small three-file archive built fresh for each test. Each test creates its own window through the
 * field initializer, and some open more. Load stands in for the file dialog by building the
 * machine node and calling openBackUpFile directly. The tests then exercise tree building, grid
 * listing, the three extraction paths, closing, and restoring a saved scan. Dispose tears down
 * every open window of this type, not just the first one, because several tests open extra
 * windows.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PrinoVex.Product.BKFRepair;
using Xunit;

namespace BKFRecovery.Tests
{
    // The window as Program.Main starts it (demo), driven through its own methods; no modal dialog is opened.
    public class WindowTests : IDisposable
    {
        /// <summary>
        /// Each test gets a unique temporary folder, so parallel or repeated runs never share
        /// extracted output.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "bkf-window-" + Guid.NewGuid().ToString("N"));
        private readonly string archive;
        /// <summary>
        /// Field initializers run before the constructor body, so the window is already shown when
        /// the folder and archive are created.
        /// </summary>
        private readonly BKFRepair form = Start();

        public WindowTests()
        {
            Directory.CreateDirectory(dir);
            // Both stop flags are static and outlive a window, so a stop left set by an earlier
            // test would otherwise cut this test's processing short.
            GlobalData.StopProcessing = false;
            TapesSection.StopSaving = false;
            // The archive has one set and volume C:. Documents holds a.txt (300 bytes) and b.bin
            // (5000 bytes), and Documents\Old holds c.txt (7 bytes).
            archive = new SampleArchive().Set(1, "Nightly").Volume("C:")
                .Folder("Documents").File("a.txt", ReaderTests.Content(300, 1)).File("b.bin", ReaderTests.Content(5000, 2))
                .Folder("Documents\\Old").File("c.txt", ReaderTests.Content(7, 3)).Save(Path.Combine(dir, "nightly.bkf"));
        }

        public void Dispose()
        {
            // ToArray copies the open-forms list first, because disposing a form removes it from
            // Application.OpenForms while the loop is still running.
            foreach (BKFRepair f in Application.OpenForms.OfType<BKFRepair>().ToArray())
            {
                // The archive file may still be held open by the window, and the folder delete
                // below would fail while it is.
                BKFFile bkf = Field<BKFFile>(f, "msBkUpFile");
                if (bkf != null)
                    bkf.Close();
                // CreateDelegate builds a delegate equal to the one the window subscribed, so -=
                // removes its own closing handler before disposal and that handler does not run
                // during teardown.
                f.FormClosing -= (FormClosingEventHandler)Delegate.CreateDelegate(typeof(FormClosingEventHandler), f, "BackupManager_FormClose");
                f.Dispose();
            }
            Directory.Delete(dir, true);
        }

        private static BKFRepair Start()
        {
            var f = new BKFRepair("DEMO", "100");
            f.Show();
            // Pumps the message queue so the window's load and first paint handlers have run
            // before a test touches its controls.
            Application.DoEvents();
            return f;
        }

        private static T Field<T>(object target, string name)
        {
            // Reads a non-public instance field by exact name. A misspelled name yields a null
            // FieldInfo and a NullReferenceException, not a default value.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        private static object Call(object target, string name, params object[] args)
        {
            // MethodInfo.Invoke wraps any exception thrown by the called method in a
            // TargetInvocationException, which is what the failure test asserts on.
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        private TreeView Tree(BKFRepair f) { return Field<TreeView>(f, "tvBackupFolderHierarchy"); }

        // What readBKFFile does once its file dialog has given the archive.
        private TreeNode Load(BKFRepair f)
        {
            var machineNode = new TreeNode(Environment.MachineName);
            // The window keeps the machine node in a private field, so the tree and that field
            // must point at the same node.
            f.GetType().GetField("machineNode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, machineNode);
            Tree(f).Nodes.Add(machineNode);
            Call(f, "openBackUpFile", archive, machineNode);
            // The machine node takes the Tag of the first node built beneath it, so saving from
            // the machine node works like saving from that first set.
            machineNode.Tag = machineNode.Nodes[0].Tag;
            return machineNode;
        }

        private static TreeNode Find(TreeNode node, string text)
        {
            // Searches depth first, parent before children, and returns the first node whose text
            // matches exactly, or null when none does.
            return node.Text == text ? node : node.Nodes.Cast<TreeNode>().Select(n => Find(n, text)).FirstOrDefault(n => n != null);
        }

        [Fact]
        public void The_window_starts_as_the_demo()
        {
            Assert.Equal("PrinoVex Exchange BKF Recovery 4.0 - Demo Version", form.Text);
            Assert.Equal("Load BKF File", Field<ToolStripMenuItem>(form, "MenuItem_Load").Text);
            Assert.Equal("Stop", Field<Button>(form, "btnStop").Text);
            Assert.False(Field<ToolStripMenuItem>(form, "reActivateLicenseToolStripMenuItem").Enabled);
            Assert.False(Field<ToolStripMenuItem>(form, "MenuItem_Extract").Enabled);
        }

        [Fact]
        public void Loading_an_archive_shows_machine_set_volume_and_folders_and_a_folder_lists_its_files()
        {
            TreeNode machine = Load(form);

            TreeNode set = machine.Nodes.Cast<TreeNode>().Single();
            Assert.StartsWith("Set::0", set.Text);
            TreeNode volume = set.Nodes.Cast<TreeNode>().Single();
            Assert.Equal("C:", volume.Text);
            TreeNode documents = volume.Nodes.Cast<TreeNode>().Single();
            Assert.Equal("Documents", documents.Text);
            // Old is nested under Documents rather than placed beside it, because the archive gave
            // it the path Documents\Old.
            Assert.Equal("Old", documents.Nodes[0].Text);
            Assert.True(Field<ToolStripMenuItem>(form, "MenuItem_Extract").Enabled);

            Tree(form).SelectedNode = documents;
            Application.DoEvents();

            DataGridView grid = Field<DataGridView>(form, "FileGridView");
            Assert.Equal(new[] { "a.txt", "b.bin" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["FileName"].Value));
            // b.bin is 5000 bytes and shows as 4, consistent with whole kilobytes rounded down
            // (5000 / 1024 = 4.88).
            Assert.Equal(4L, grid.Rows[1].Cells["FileSize"].Value);
        }

        [Fact]
        public void Extraction_behind_the_demo_check_writes_the_files()
        {
            TreeNode machine = Load(form);
            // Into a file, not a folder: the failure is passed on to the command, which shows it, not "done".
            Exception failure = Assert.Throws<TargetInvocationException>(() => Call(form, "saveFolderNodeData", Find(machine, "Documents"), archive));
            // The target is the archive file itself, so creating a folder there fails and the
            // IOException reaches the caller.
            Assert.IsType<IOException>(failure.InnerException);
            Call(form, "saveFolderNodeData", Find(machine, "Documents"), Path.Combine(dir, "folder"));
            // A folder save also walks its subfolders, which is why c.txt under Old appears
            // without being requested.
            Assert.Equal(ReaderTests.Content(300, 1), File.ReadAllBytes(Path.Combine(dir, "folder", "Documents", "a.txt")));
            Assert.Equal(ReaderTests.Content(7, 3), File.ReadAllBytes(Path.Combine(dir, "folder", "Documents", "Old", "c.txt")));

            // Each later extraction path gets a newly loaded window, and Dispose closes all of
            // them through OpenForms.
            BKFRepair second = Start(), third = Start(), fourth = Start();
            machine = Load(second);
            Call(second, "saveRootNodeData", machine.Nodes[0], Path.Combine(dir, "set"));
            // Saving from the set node writes the volume C: as the folder C_.
            Assert.Equal(ReaderTests.Content(5000, 2), File.ReadAllBytes(Path.Combine(dir, "set", "C_", "Documents", "b.bin")));

            machine = Load(third);
            Find(machine, "Old").Checked = true;
            // Checking C: after Old still leaves Old checked, so the saved selection covers both
            // b.bin and c.txt.
            Find(machine, "C:").Checked = true; // checks all below it, Old included
            Call(third, "saveSelectedNode", machine, Path.Combine(dir, "checked"));
            Assert.Equal(ReaderTests.Content(5000, 2), File.ReadAllBytes(Path.Combine(dir, "checked", "C:", "Documents", "b.bin")));
            Assert.Equal(ReaderTests.Content(7, 3), File.ReadAllBytes(Path.Combine(dir, "checked", "C:", "Documents", "Old", "c.txt")));

            machine = Load(fourth);
            Call(fourth, "saveRootNodeData", machine, Path.Combine(dir, "machine"));
            // Saving from the machine node adds one folder level per set, here Set-0, above the C_
            // volume folder.
            Assert.Equal(ReaderTests.Content(300, 1), File.ReadAllBytes(Path.Combine(dir, "machine", "Set-0", "C_", "Documents", "a.txt")));
        }

        [Fact]
        public void Closing_the_archive_clears_the_tree_and_the_grid()
        {
            TreeNode machine = Load(form);
            // The path machine, set, volume, Documents fills the grid, so the close is tested with
            // rows present.
            Tree(form).SelectedNode = machine.Nodes[0].Nodes[0].Nodes[0];
            Application.DoEvents();

            Call(form, "menuClose_Click", null, EventArgs.Empty);

            Assert.Empty(Tree(form).Nodes);
            Assert.Equal(0, Field<DataGridView>(form, "FileGridView").Rows.Count);
            Assert.True(Field<ToolStripMenuItem>(form, "MenuItem_Load").Enabled);
        }

        [Fact]
        public void A_saved_scan_is_put_back_and_extracts_without_a_rescan()
        {
            Load(form);
            // SerializeData is fetched by name from the window's assembly and is used only through
            // reflection.
            Type serializeData = typeof(BKFRepair).Assembly.GetType("PrinoVex.Product.BKFRepair.SerializeData");
            object scan = Activator.CreateInstance(serializeData, archive);
            // The scan is written to whatever path the object computes from the archive path, not
            // to the test folder.
            string scanFile = (string)serializeData.GetField("fileName").GetValue(scan);
            serializeData.GetMethod("SerializeTreeView").Invoke(scan, new object[] { Tree(form) });
            try
            {
                BKFRepair second = Start();
                object again = Activator.CreateInstance(serializeData, archive);
                Assert.True((bool)serializeData.GetMethod("CheckScanedFiles").Invoke(again, null));
                object sameName = Activator.CreateInstance(serializeData, Path.Combine(dir, "other", "nightly.bkf"));
                // A file with the same name in another folder is not treated as already scanned,
                // so the check follows more than the file name.
                Assert.False((bool)serializeData.GetMethod("CheckScanedFiles").Invoke(sameName, null));
                serializeData.GetMethod("DeserializeTreeView").Invoke(again, new object[] { Tree(second), scanFile });
                // The restored tree has no open archive behind it, so the test gives the window
                // one for extraction to read from.
                second.GetType().GetField("msBkUpFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(second, new BKFFile(archive));

                TreeNode documents = Find(Tree(second).Nodes[0], "Documents");
                Assert.NotNull(documents);
                Call(second, "saveFolderNodeData", documents, dir);
                Assert.Equal(ReaderTests.Content(5000, 2), File.ReadAllBytes(Path.Combine(dir, "Documents", "b.bin")));
            }
            finally
            {
                // The scan file is removed even when an assertion fails, because deleting the test
                // folder may not cover it.
                File.Delete(scanFile);
            }
        }
    }
}
