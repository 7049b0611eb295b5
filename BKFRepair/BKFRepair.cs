/*
 * Main window of a backup-file browser. The user picks a .bkf file, and a BKFFile reader parses it
 * synchronously on the UI thread while raising set, volume, folder, file and progress events; the
 * handlers here turn those events into a tree of sets, volumes and folders. Selecting a tree node
 * lists its files in the grid. Extraction walks the selected, checked or grid-selected nodes and
 * calls ExtractTo on each TapesSection tag, counting saved names through the FileSave event.
 * Handlers share state in fields: the open reader, SetCount, VolumeCount, the per-volume
 * folderData maps, and OperationMode, which the Stop button reads to decide what to cancel.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Specialized;
using BKFLibrary;
using System.Threading;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SysStartUpHelper;
using System.Diagnostics;
using System.Drawing;
using System.Configuration;

namespace PrinoVex.Product.BKFRepair
{
    /// <summary>
    /// Nearly all work, loading and saving alike, runs on the UI thread. The form stays responsive
    /// because handlers call Application.DoEvents throughout. That is also the only way a Stop
    /// click can run while a long read or write is in progress.
    /// </summary>
    public class BKFRepair : Form
    {
        /// <summary>
        /// Index of the newest backup set under the machine node. OnSetcountChange sets it, and
        /// populateVolumeNode and toolStripRestoreAsOriginal_Click use it to index Nodes[0].Nodes.
        /// This assumes set counts start at 0 and arrive in order, so that the index matches the
        /// node just added.
        /// </summary>
        int SetCount = 0;
        /// <summary>
        /// Set together with the static TapesSection.StopSaving when Stop is confirmed during a
        /// save.
        /// </summary>
        bool StopSaving = false;
        /// <summary>
        /// Holds "LOAD" or "SAVE". btnStop_Click compares against these exact strings, so any other
        /// value makes Stop set only GlobalData.StopProcessing.
        /// </summary>
        string OperationMode = null;
        /// <summary>
        /// One ListDictionary per volume slot. Each maps a cumulative folder path ending in a
        /// backslash, such as "a\b\", to the TreeNode built for it, so repeated folder events reuse
        /// existing nodes. intializeFormData allocates 255 slots, so valid indices run from 0 to
        /// 254.
        /// </summary>
        ListDictionary[] folderData = null;
        
        /// <summary>
        /// Index into the top-level tree nodes that CollapseChildNode and populateDeepFolder expand
        /// or collapse. popupClose_Click lowers it and closeRootPopup_Click resets it to 0.
        /// </summary>
        int NodeCount = 0;
        
        TapesSection msBkUpNode = null;
        /// <summary>
        /// The open reader. Every ExtractTo call receives it, so extraction needs a loaded file. A
        /// new load closes it and replaces it.
        /// </summary>
        BKFFile msBkUpFile = null;
        /// <summary>
        /// Every file section reported during a scan, stored with its section object in the
        /// FileData column. btnSearch_Click filters this table and menuClose_Click empties it.
        /// </summary>
        DataTable FileTable = null;
        /// <summary>
        /// Starts at -1, so the first volume increments it to slot 0 of folderData. Folder events
        /// read it as the current slot.
        /// </summary>
        int VolumeCount = -1;
        /// <summary>
        /// Volume node returned by the latest volume event. OnFolderCountChange adds folders under
        /// it.
        /// </summary>
        TreeNode currentVolumneTreeNode = null;
        /// <summary>
        /// Node whose children are the sets of the current scan. populateVolumeNode adds volumes
        /// under its Nodes[SetCount].
        /// </summary>
        TreeNode currentStartNode = null;
        public delegate void MoveProgBar();
        public event MoveProgBar MoveProgbar;
        int NumberOfFileSaved = 0;
        string prevFileName = null;
        /// <summary>
        /// Root node named after this computer, created only on the fresh-scan path.
        /// closeRootPopup_Click branches on whether it is null, and nothing here sets it back to
        /// null.
        /// </summary>
        TreeNode machineNode = null;
        /// <summary>
        /// Grid source listing names reported by FileSave. It is created on first use and kept
        /// across extractions.
        /// </summary>
        DataTable savedFileTable = null;
        /// <summary>
        /// Number of files saved in the current run. It feeds the group box caption and is reset to
        /// 0 by closeSaveWindow and extractSelectedtoolStrip_Click.
        /// </summary>
        int savedFileCount = 0;
        /// <summary>
        /// Written by fillList on a worker thread and read by tvBackupFolderHierarchy_AfterSelect
        /// only after that thread is joined.
        /// </summary>
        DataTable fileData = null;
        /// <summary>
        /// Re-entrancy guard for AfterCheck. Setting Checked on child nodes raises AfterCheck
        /// again, and this flag makes those nested events do nothing.
        /// </summary>
        bool isProcessing = false;
        /// <summary>
        /// Percentage chosen in the partial-scan dialog. The next openBackUpFile consumes it and
        /// resets it to -1. Values of 0 or less give the reader -1.
        /// </summary>
        int partialScan = -1;

        /// <summary>
        /// Static flag set only for a full licence: false for code "100" and true for code "101".
        /// </summary>
        public static bool PreActivatedbtn;

        TreeNode bkfRootNode = null;

        /// <summary>
        /// Designer container for image lists and context menus. Dispose releases it.
        /// </summary>
        private IContainer components = null;
        private ToolStrip ToolStrip_MainActionsTools;
        private ImageList ImageList_TreeView;
        private ContextMenuStrip ContextMenu_GridPopup;
        private ToolStripMenuItem ContextMenu_ExtractFileGridPopup;
        private ContextMenuStrip ContextMenu_TreePopup;
        private ToolStripMenuItem ContextMenu_ExtractFolderTreeNode;
        private ToolStripButton MenuStrip_Exit;
        private ToolStripButton MenuStrip_Support;
        private ToolStripButton MenuStrip_visitWebsite;
        private ToolStripMenuItem aboutMenu;
        private ToolStripMenuItem MenuItem_Contents;
        private ToolStripMenuItem MenuItem_About;
        private ToolStripMenuItem MenuItem_ViewWebsite;
        private MenuStrip Menu_MainBKFManager;
        private ToolStripButton MenuStrip_load;
        private ToolStripButton MenuStrip_extract;
        private ContextMenuStrip ContextMenu_TreeRootPopup;
        private ToolStripMenuItem ContextMenu_ExtractRootPopup;
        private ToolStripMenuItem ContextMenu_CloseRoot;
        private ImageList Icons_Tools;
        private ImageList Icons_Tree;
        private ImageList ImageList_Application;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripMenuItem actionMenu;
        private ToolStripMenuItem MenuItem_Load;
        private ToolStripMenuItem MenuItem_Extract;
        private ToolStripMenuItem MenuItem_Close;
        private ContextMenuStrip ContextMenu_BKFFile;
        private ToolStripMenuItem ContextMenu_OpenBKFFilePopup;
        private ToolStripMenuItem ContextMenu_RemoveBKFFilePopup;
        private ToolStripButton MenuStrip_help;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripButton extractSelectedtoolStrip;
        private ToolStripSeparator toolStripSeparator3;
        private PictureBox pictureBox1;
        private Label lblBytesread;
        private Label lblFilealreadyPresentError;
        private Label lblApplicationName;
        private Label lblTreeSelectErrorMessage;
        private Panel panel1;
        private Panel panel2;
        private TableLayoutPanel tableLayoutPanel1;
        private GroupBox GroupBox_FileView;
        private TableLayoutPanel tableLayoutPanel3;
        private DataGridView FileGridView;
        private Panel panelPath;
        private Label lblSelectedPath;
        private Label lblPath;
        private Label lblMessage;
        private Splitter PanelSplitter;
        private GroupBox GroupBox_Explore;
        private TreeView tvBackupFolderHierarchy;
        private Panel statusPanel;
        private TableLayoutPanel tableLayoutPanel2;
        private Label lblProgress;
        private ProgressBar loadProgress;
        private Button btnStop;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private ToolStripMenuItem activateProductToolStripMenuItem;
        private ToolStripMenuItem reActivateLicenseToolStripMenuItem;

        /// <summary>
        /// InitializeComponent must come first because every later call touches controls. The
        /// licence check must run before intializeFormData, because the window title built there
        /// ends in Demo or Full according to Common.IsDemoVersion.
        /// </summary>
        public BKFRepair(string p_LiceType, string p_actCode)
        {
            InitializeComponent();
            ReadAppSettings();
            // The licence type is compared case-insensitively through ToUpper. A null p_LiceType
            // throws before any check. A type other than DEMO or FULL leaves Common.IsDemoVersion
            // unchanged.
            if (p_LiceType.ToUpper() == "DEMO")
            {
                // Demo mode accepts codes "100" and "101". Any other code calls CloseAllProcess,
                // which ends every process matching the configured executable name.
                if (p_actCode == "100" || p_actCode == "101")
                    Common.IsDemoVersion = true;
                else
                    CloseAllProcess();
            }
            else if (p_LiceType.ToUpper() == "FULL")
            {
                if (p_actCode == "100")
                {
                    Common.IsDemoVersion = false;
                    PreActivatedbtn = false;
                }
                else if (p_actCode == "101")
                {
                    Common.IsDemoVersion = false;
                    PreActivatedbtn = true;
                }
                else
                    CloseAllProcess();
            }
            // Must follow the licence branch so the title reflects the demo flag just set.
            intializeFormData();
            // AfterCheck is wired here rather than in InitializeComponent. Checking a node then
            // checks its whole subtree before extraction reads the Checked flags.
            tvBackupFolderHierarchy.AfterCheck += new TreeViewEventHandler(tvBackupFolderHierarchy_AfterCheck);
            initialiazeLocale();
            FileGridView.RowStateChanged += new DataGridViewRowStateChangedEventHandler(FileGridView_RowStateChanged);
            // Extract and Close stay disabled until a file is loaded.
            disableButtons();
            // Re-activation is offered only in full mode, and only when a pad.pcf file sits in the
            // executable's directory.
            if (!Common.IsDemoVersion && File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\pad.pcf"))
                reActivateLicenseToolStripMenuItem.Enabled = true;
            else
                reActivateLicenseToolStripMenuItem.Enabled = false;
        }
        /// <summary>
        /// Ends every running process whose name starts with the ExeName value from the
        /// application's config, which can include this one. Any exception, including one from a
        /// missing setting making StartsWith throw, is swallowed and ends the loop at that point.
        /// </summary>
        private void CloseAllProcess()
        {
            try
            {
                string ExeName = ConfigurationManager.AppSettings["ExeName"];
                foreach (Process proc in Process.GetProcesses())
                {
                    if (proc.ProcessName.StartsWith(ExeName))
                    {
                        proc.Kill();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Also detaches the grid's context menu so files cannot be extracted from the grid. The
        /// toolbar Extract button is left as it is.
        /// </summary>
        private void disableButtons()
        {
            MenuItem_Extract.Enabled = false;
            MenuItem_Close.Enabled = false;
            FileGridView.ContextMenuStrip = null;
            extractSelectedtoolStrip.Enabled = false;
        }
        /// <summary>
        /// Does not restore the grid context menu. tvBackupFolderHierarchy_AfterSelect and
        /// btnSearch_Click set it when they bind rows.
        /// </summary>
        private void enableButtons()
        {
            MenuItem_Extract.Enabled = true;
            MenuItem_Close.Enabled = true;
            MenuStrip_extract.Enabled = true;
            extractSelectedtoolStrip.Enabled = true;
        }
        private void intializeFormData()
        {
            // Fixed at 255 volume slots. VolumeCount must stay below that for the whole session.
            folderData = new ListDictionary[255];
            FileTable = new DataTable("Files");
            FileTable.Columns.Add("FileName", typeof(string));
            // The column holds the section object itself, so search results can be extracted
            // without looking them up again.
            FileTable.Columns.Add("FileData", typeof(TapesSection));
            this.Text = GetFormName();
        }       
        /// <summary>
        /// Finds or creates the tree node for a volume in the current set. The last character of
        /// the section name is dropped, so "Data\" becomes "Data", which means the name must not be
        /// empty. The search runs under Nodes[0].Nodes[SetCount], but new nodes are added under
        /// currentStartNode.Nodes[SetCount]. These are the same node when openBackUpFile was handed
        /// Nodes[0], as readBKFFile does.
        /// </summary>
        private TreeNode populateVolumeNode(TapesSection volNode)
        {
            TreeNode tn = null;
            foreach (TreeNode tnode in tvBackupFolderHierarchy.Nodes[0].Nodes[SetCount].Nodes)
            {
                if (tnode.Text == volNode.Name.Substring(0, volNode.Name.Length - 1))
                {
                    tn = tnode;
                    break;
                }
            }
            // A new node is attached, and a fresh folderData slot opened, only when the section's
            // type is Volume. Other types return a detached node, and later folders then hang off
            // a node that is not in the tree.
            if (tn == null)
            {
                tn = new TreeNode(volNode.Name.Substring(0, volNode.Name.Length - 1));
                if (volNode.Type == DataSetType.Volume)
                {
                    tn.ImageIndex = 2;
                    tn.SelectedImageIndex = 2;
                    tn.Tag = volNode;
                   
                    currentStartNode.Nodes[SetCount].Nodes.Add(tn);

                    currentStartNode.Nodes[SetCount].ExpandAll();
                    // VolumeCount advances only for a new volume. A repeated volume name reuses
                    // the matched node, but later folders are keyed into the most recently created
                    // slot.
                    VolumeCount++;
                    folderData[VolumeCount] = new ListDictionary();
                }
            }
            return tn;
        }
        /// <summary>
        /// Entry point for Load. If SerializeData reports a cached scan of the chosen file and the
        /// user accepts it, the tree is restored from the cache and a reader is opened without
        /// scanning. Otherwise a machine node is created, the file is scanned through
        /// openBackUpFile, and the resulting tree is written to the cache for the next load.
        /// </summary>
        private void readBKFFile()
        {
            OpenFileDialog browseFileDialog = null;
            
                try
                {                    
                    browseFileDialog = new OpenFileDialog();
                    browseFileDialog.AddExtension = true;
                    browseFileDialog.CheckFileExists = true;
                    browseFileDialog.CheckPathExists = true;
                    browseFileDialog.DefaultExt = "*.bkf";
                    browseFileDialog.Filter = "Windows Backup Files (*.bkf)|*.bkf|Veritas Backup Files (*.bkf)|*.bkf|All files(*.*)|*.*";

                    if (browseFileDialog.ShowDialog() == DialogResult.Cancel)
                        return;

                    // Clears a stop request left over from an earlier Stop, so the new read is not
                    // cancelled at once.
                    GlobalData.StopProcessing = false;

                    SerializeData serData = new SerializeData(browseFileDialog.FileName);
                    bool hasBkFFileScanned = false;
                    if(serData.CheckScanedFiles())
                    {
                        if (MessageBox.Show("Do You Want to Load Previously Scanned File?", "PrinoVex Exchange BKF Recovery", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // The cached tree is restored before the reader is opened. The reader
                            // is still needed because every ExtractTo call is passed msBkUpFile.
                            serData.DeserializeTreeView(tvBackupFolderHierarchy, serData.fileName);
                            string bkFileName = null;
                            WriteLog("openBackUpFile");
                            disableButtons();
                            OperationMode = "LOAD";
                            MenuItem_Load.Enabled = false;
                            MenuStrip_load.Enabled = false;
                            if (msBkUpFile != null)
                                msBkUpFile.Close();
                            // On this path the full file name is logged, whereas openBackUpFile
                            // logs only the base name.
                            bkFileName = browseFileDialog.FileName;
                            WriteLog(bkFileName);
                            statusPanel.Visible = true;
                            // The handlers are the same as in openBackUpFile, but ReadBKFFile is
                            // not called on this path, so the tree comes only from the cache.
                            msBkUpFile = new BKFFile(bkFileName);
                            msBkUpFile.SetCountChange += new BKFFile.OnSetCountChange(OnSetcountChange);
                            msBkUpFile.OnProgressChange += new BKFFile.ProgressChange(OnProgressChange);
                            msBkUpFile.VolumeCountChange += new BKFFile.OnVolumeCountChange(OnVolumeCountChange);
                            msBkUpFile.FolderCountChange += new BKFFile.OnFolderCountChange(OnFolderCountChange);
                            msBkUpFile.FileCountChange += new BKFFile.OnFileCountChange(OnFileCountChange);
                            msBkUpFile.AnalysingSet += (OnAnalysingSet);
                            msBkUpFile.RefreshUI += new BKFFile.OnRefreshUI(OnRefreshUI);
                            // The static event is removed before it is added. Repeated loads
                            // therefore keep a single subscription, and removing a handler that is
                            // not attached does nothing.
                            NTBackupFileDataStream.RefreshUI -= new NTBackupFileDataStream.OnRefreshUI(NTBackupFileDataStream_RefreshUI);
                            NTBackupFileDataStream.RefreshUI += new NTBackupFileDataStream.OnRefreshUI(NTBackupFileDataStream_RefreshUI);
                            hasBkFFileScanned = true;
                            statusPanel.Visible = false;
                            // Walks the restored tree to give every folder-typed node the folder
                            // context menu again.
                            addContextStipMenu(tvBackupFolderHierarchy.Nodes);
                        }
                        else
                        {
                            hasBkFFileScanned = false;
                        }
                    }
                    if(!hasBkFFileScanned)
                    {
                        // The machine node is the first top-level node only when the tree was
                        // empty beforehand. openBackUpFile is handed Nodes[0] as the parent for
                        // sets.
                        machineNode = new TreeNode(System.Environment.MachineName);
                        machineNode.ContextMenuStrip = ContextMenu_TreeRootPopup;
                        machineNode.SelectedImageIndex = 3;
                        machineNode.ImageIndex = 3;
                        tvBackupFolderHierarchy.Nodes.Add(machineNode);
                        openBackUpFile(browseFileDialog.FileName, tvBackupFolderHierarchy.Nodes[0]);

                        // The cache is written after the scan returns, including a scan that was
                        // stopped or failed part way.
                        serData = new SerializeData(browseFileDialog.FileName);
                        serData.SerializeTreeView(tvBackupFolderHierarchy);
                        // The machine node takes the tag of its first set. If the scan produced no
                        // set, Nodes[0] throws and the catch below reports it.
                        machineNode.Tag = machineNode.Nodes[0].Tag;
                    }                    
                    // Reached on both the cached and the fresh path. A cancelled dialog returns
                    // earlier.
                    enableButtons();
                }
                catch (Exception exp)
                { 
                    // On any failure the progress bar is filled and hidden, the sets are collapsed
                    // if the NodeCount index exists, and the message is shown.
                    loadProgress.Value = 100;
                    loadProgress.Visible = false;
                    if (tvBackupFolderHierarchy.Nodes.Count > NodeCount)
                        CollapseChildNode(); 
                    MessageBox.Show(exp.Message);
                }
           
        }
        /// <summary>
        /// Depth-first walk over every node. Each non-null Tag is cast to TapesSection, so a tag of
        /// any other type throws InvalidCastException.
        /// </summary>
        private void addContextStipMenu(TreeNodeCollection treeNodeCollection)
        {
            for (int i = 0; i < treeNodeCollection.Count; i++)
            {
                TreeNode treeNode = treeNodeCollection[i];
                if (treeNode.Tag != null)
                {
                    TapesSection tapesSection = (TapesSection)treeNode.Tag;
                    if (tapesSection.Type == DataSetType.Folder)
                        treeNode.ContextMenuStrip = ContextMenu_TreePopup; 
                }
                if (treeNode.Nodes.Count > 0)
                {
                    addContextStipMenu(treeNode.Nodes);
                }
            }
        }
        /// <summary>
        /// Pumps window messages twice whenever the data stream reports progress. This repaints the
        /// window and lets a Stop click run during the synchronous read.
        /// </summary>
        private void NTBackupFileDataStream_RefreshUI()
        {
            Application.DoEvents();
            Application.DoEvents();
        }
        /// <summary>
        /// Collapses the direct children of the top-level node at NodeCount, which are the sets
        /// under the machine node when NodeCount is 0. It throws if that index does not exist.
        /// </summary>
        private void CollapseChildNode()
        {

            foreach (TreeNode tnode in tvBackupFolderHierarchy.Nodes[NodeCount].Nodes)
            {
                tnode.Collapse();
            }
        }
        /// <summary>
        /// Formats hours, minutes and seconds as two digits each, joined by "::". For example, 1 h
        /// 5 min 30 s becomes "01::05::30". Days are dropped, because TimeSpan.Hours is only the
        /// 0–23 component.
        /// </summary>
        private static string FormatDate(TimeSpan diff)
        {
            string timeDur = "";

            if (diff.Hours < 10)
                timeDur = "0" + diff.Hours.ToString();
            else
                timeDur = diff.Hours.ToString();
            if (diff.Minutes < 10)
                timeDur = timeDur + "::0" + diff.Minutes.ToString();
            else
                timeDur = timeDur + "::" + diff.Minutes.ToString();
            if (diff.Seconds < 10)
                timeDur = timeDur + "::0" + diff.Seconds.ToString();
            else
                timeDur = timeDur + "::" + diff.Seconds.ToString();
            return timeDur;
        }
        /// <summary>
        /// Builds or reuses a chain of folder nodes for a backslash path under tNode. For "a\b" on
        /// an empty slot: key "a\" is missing, so node a is made and recorded; key "a\b\" is
        /// missing, so b is made under a and gets the section tag and menu. A later "a\c" finds
        /// "a\", descends into it and creates only c. Whitespace-only names are ignored.
        /// </summary>
        private void populateDeepFolder(string nodeName, int index, TreeNode tNode, TapesSection infoNode)
        {
            string[] childNodeName = null;
         
            string nodeNameTmp = "";
            if (nodeName.Trim() != string.Empty)
            {
                {
                    // Split keeps empty segments. "a\" gives ["a",""], so the tagged leaf is an
                    // empty-named child under a, recorded as "a\\".
                    childNodeName = nodeName.Split('\\');
                    nodeNameTmp = "";
                    for (int i = 0; i < childNodeName.Length; i++)
                    {

                        nodeNameTmp = nodeNameTmp + childNodeName[i] + "\\";
                        // Keys are per slot and do not include tNode. The same relative path
                        // reached from another start node in the same slot therefore reuses the
                        // first node found, and an existing node keeps whatever tag it was created
                        // with.
                        if (!folderData[index].Contains(nodeNameTmp))
                        {
                            TreeNode tempNodeParam = new TreeNode(childNodeName[i]);
                            tempNodeParam.ImageIndex = 1;
                            tempNodeParam.SelectedImageIndex = 4;
                            tempNodeParam.Expand();
                            if (i == childNodeName.Length - 1)
                            {
                                tempNodeParam.Tag = infoNode;
                                tempNodeParam.ContextMenuStrip = ContextMenu_TreePopup;
                            }
                            else
                                tempNodeParam.Tag = null;
                            tNode.Nodes.Add(tempNodeParam);
                            tNode = tempNodeParam;
                            folderData[index].Add(nodeNameTmp, tNode);
                            // Keeps the whole tree expanded while it grows. openBackUpFile
                            // collapses the sets with CollapseChildNode once reading ends.
                            tvBackupFolderHierarchy.Nodes[NodeCount].ExpandAll();
                        }
                        else
                        {
                            tNode = (TreeNode)folderData[index][nodeNameTmp];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A new ListViewItem already has one empty sub-item, so name and value land in the second
        /// and third columns.
        /// </summary>
        private void addListViewItem(ListView lvParent, string name, string value)
        {
            ListViewItem lvItem = new ListViewItem();
            lvItem.SubItems.Add(name);
            lvItem.SubItems.Add(value);
            lvParent.Items.Add(lvItem);
        }
        /// <summary>
        /// Extraction behind the root-level popup. Each child node tagged with a section is
        /// extracted into TargetPath. Then, unless the node is a set or the root, the node's own
        /// section children are extracted directly. A null node shows a prompt instead. On an
        /// exception the save panel is closed and the exception is rethrown for the caller to show.
        /// </summary>
        private void saveRootNodeData(TreeNode node, string TargetPath)
        {
            try
            {
                Application.DoEvents();
                if (node != null)
                {
                    showSaveWindow();
                    foreach (TreeNode childNode in node.Nodes)
                    {
                        TapesSection ts = childNode.Tag as TapesSection;
                        if (ts != null)
                        {
                            // Removing before adding leaves exactly one subscription even if the
                            // section was extracted earlier, so each saved file is counted once.
                            ts.UpdatedFileCount -= new TapesSection.OnUpdatedFileCount(OnUpdatedFileCount);
                            ts.UpdatedFileCount += new TapesSection.OnUpdatedFileCount(OnUpdatedFileCount);
                            ts.FileSave -= (OnFileSave);
                            ts.FileSave += (OnFileSave);
                            ts.ExtractTo(msBkUpFile, TargetPath);
                        }
                    }
                    // The casts require a non-null Tag to be a TapesSection. Any other tag type
                    // throws here.
                    if (node.Tag != null && ((TapesSection)node.Tag).Type != DataSetType.Set && ((TapesSection)node.Tag).Type != DataSetType.Root)
                    {
                        foreach (TapesSection infoNode in ((TapesSection)node.Tag).Children)
                        {
                            infoNode.FileSave -= (OnFileSave);
                            infoNode.FileSave += (OnFileSave);
                            infoNode.ExtractTo(msBkUpFile, TargetPath);
                        }
                    }
                    closeSaveWindow();
                }
                else
                    MessageBox.Show("Please select a folder from the hierarchy.");
            }
            catch (Exception)
            {
                closeSaveWindow();
                throw;
            }
        }
        /// <summary>
        /// Recursive extraction of a subtree. The node's own section is extracted only when it is a
        /// folder or file, but every child tree node is visited regardless. Volume, set and
        /// untagged nodes therefore pass straight through to their descendants. Each recursion
        /// level catches, closes the save panel and rethrows, so an error deep in the tree runs
        /// closeSaveWindow once per level as it unwinds.
        /// </summary>
        private void saveFolderNodeData(TreeNode treeNode, string TargetPath)
        {
            try
            {
                OperationMode = "SAVE";
                TapesSection ts = treeNode.Tag as TapesSection;
                if (ts != null && (ts.Type == DataSetType.Folder || ts.Type == DataSetType.File))
                {
                    ts.FileSave -= (OnFileSave);
                    ts.FileSave += (OnFileSave);
                    ts.UpdatedFileCount -= new TapesSection.OnUpdatedFileCount(OnUpdatedFileCount);
                    ts.UpdatedFileCount += new TapesSection.OnUpdatedFileCount(OnUpdatedFileCount);
                    ts.ExtractTo(msBkUpFile, TargetPath);
                }
                foreach (TreeNode node in treeNode.Nodes)
                {
                    saveFolderNodeData(node, TargetPath);
                }
            }
            catch (Exception)
            {
                closeSaveWindow();
                throw;
            }
        }
        /// <summary>
        /// Shows the status panel with a marquee bar for saving, keeping the current group box
        /// caption in prevFileName. closeSaveWindow is its counterpart.
        /// </summary>
        private void showSaveWindow()
        {
            prevFileName = null;
            statusPanel.Visible = true;
            loadProgress.Style = ProgressBarStyle.Marquee;
            lblProgress.Text = "";
            prevFileName = GroupBox_FileView.Text;
            GroupBox_FileView.Text = "File Being Saved";
        }
        /// <summary>
        /// Builds tree nodes from a section tree that is already parsed. Each child of CNode opens
        /// a new folderData slot. Its volume and folder children become nodes under TNode and get
        /// their first-level contents. Children of other types are created and filled but not
        /// attached.
        /// </summary>
        private void PopulateTreeView(TreeNode TNode, TapesSection CNode)
        {
            for (int i = 0; i < CNode.Children.Count; i++)
            {
                VolumeCount++;
                folderData[VolumeCount] = new ListDictionary();
                foreach (TapesSection volNode in CNode.Children[i].Children)
                {
                    // Drops the last character of the name, as populateVolumeNode does, so the
                    // name must not be empty.
                    TreeNode tn = new TreeNode(volNode.Name.Substring(0, volNode.Name.Length - 1));
                    if (volNode.Type == DataSetType.Volume)
                    {
                        tn.ImageIndex = 2;
                        tn.SelectedImageIndex = 2;
                        tn.ContextMenuStrip = ContextMenu_TreePopup;
                        tn.Tag = volNode;
                        TNode.Nodes.Add(tn);
                    }
                    else if (volNode.Type == DataSetType.Folder)
                    {
                        tn.ImageIndex = 1;
                        tn.SelectedImageIndex = 4;
                        tn.ContextMenuStrip = ContextMenu_TreePopup;
                        tn.Tag = volNode;
                        TNode.Nodes.Add(tn);
                    }
                    PopulateFirstLevelFolders(VolumeCount, 1, tn, volNode);
                }
            }
        }
        /// <summary>
        /// Adds the contents of one node. Names containing a backslash go through
        /// populateDeepFolder. Plain folder names are added once per slot under the key "name\".
        /// Plain files and names already present are skipped.
        /// </summary>
        private void PopulateFirstLevelFolders(int index, int level, TreeNode TNode, TapesSection CNode)
        {
            foreach (TapesSection childNode in CNode.Children)
            {
                if (childNode.Name.IndexOf('\\') != -1)
                {
                    populateDeepFolder(childNode.Name, index, TNode, childNode);
                }
                else if (!folderData[index].Contains(childNode.Name + "\\") && childNode.Type == DataSetType.Folder)
                {
                    TreeNode tn = new TreeNode(childNode.Name);
                    tn.ImageIndex = 1;
                    tn.SelectedImageIndex = 4;
                    tn.ContextMenuStrip = ContextMenu_TreePopup;
                    tn.Tag = childNode;
                    TNode.Nodes.Add(tn);
                    folderData[index].Add(childNode.Name + "\\", tn);
                }
            }
        }
        /// <summary>
        /// Every message goes to the log at error level, including plain progress markers.
        /// </summary>
        public void WriteLog(string Message)
        {
            Common.LogFile.Error(Message);
        }
        /// <summary>
        /// Opens and scans one backup file under fileNode. It disables actions, remembers the start
        /// node, replaces the reader, attaches the event handlers, applies any partial-scan
        /// percentage, and then reads synchronously so the handlers build the tree as events
        /// arrive. Afterwards it completes the progress display and re-enables Extract and Close.
        /// Load stays disabled until closeRootPopup_Click re-enables it.
        /// </summary>
        private void openBackUpFile(string fileName, TreeNode fileNode)
        {
            string bkFileName = null;
            WriteLog("openBackUpFile");
            disableButtons();
            OperationMode = "LOAD";
            MenuItem_Load.Enabled = false;
            MenuStrip_load.Enabled = false;
            currentStartNode = fileNode;
            if (msBkUpFile != null)
                msBkUpFile.Close();
            // Base name for the log only. "D:\x\y.bkf" becomes "D:\x\y" and then "y". A name with
            // no '.' makes Substring throw here, outside the try, so the error reaches
            // readBKFFile's catch.
            bkFileName = fileName.Substring(0, fileName.LastIndexOf('.'));
            bkFileName = bkFileName.Substring(bkFileName.LastIndexOf('\\') + 1, bkFileName.Length - bkFileName.LastIndexOf('\\') - 1);
            WriteLog(bkFileName);
            statusPanel.Visible = true;
            
            msBkUpFile = new BKFFile(fileName);
            msBkUpFile.SetCountChange += new BKFFile.OnSetCountChange(OnSetcountChange);
            msBkUpFile.OnProgressChange += new BKFFile.ProgressChange(OnProgressChange);
            msBkUpFile.VolumeCountChange += new BKFFile.OnVolumeCountChange(OnVolumeCountChange);
            msBkUpFile.FolderCountChange += new BKFFile.OnFolderCountChange(OnFolderCountChange);
            msBkUpFile.FileCountChange += new BKFFile.OnFileCountChange(OnFileCountChange);
            msBkUpFile.AnalysingSet += new BKFFile.OnAnalysisingSet(OnAnalysingSet);
            msBkUpFile.RefreshUI += new BKFFile.OnRefreshUI(OnRefreshUI);
            NTBackupFileDataStream.RefreshUI -= new NTBackupFileDataStream.OnRefreshUI(NTBackupFileDataStream_RefreshUI);
            NTBackupFileDataStream.RefreshUI += new NTBackupFileDataStream.OnRefreshUI(NTBackupFileDataStream_RefreshUI);
            // Only a positive percentage is passed to the reader, and the field is then reset, so
            // one dialog choice affects one scan.
            if (partialScan > 0)
                msBkUpFile.PartialScanValue = (partialScan);
            else
                msBkUpFile.PartialScanValue = (-1);
            partialScan = -1;
            // Read errors are shown but not rethrown. The finishing steps below still run, and
            // whatever part of the tree was built stays in place.
            try
            {
                WriteLog("ReadBKFFile");
                msBkUpNode = msBkUpFile.ReadBKFFile();
                WriteLog(" After ReadBKFFile");
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            // The bar is set to full whatever the outcome, because OnProgressChange stops updating
            // it at 99.
            loadProgress.Value = 100;

            lblProgress.Text = "100%";
            CollapseChildNode();
            statusPanel.Visible = false;
            MenuStrip_extract.Enabled = true;
            MenuItem_Extract.Enabled = true;
            MenuItem_Close.Enabled = true;
        }
        /// <summary>
        /// Copies a node's check state to its whole subtree. checkAllChildNode already recurses, so
        /// the guard stops the AfterCheck events it raises from restarting the walk at every
        /// descendant.
        /// </summary>
        void tvBackupFolderHierarchy_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (!isProcessing)
            {
                isProcessing = true;
                TreeNode selectedNode = e.Node;
                checkAllChildNode(selectedNode);
                isProcessing = false;
            }
        }
        /// <summary>
        /// Depth-first copy of the parent's Checked value to every descendant. Unchecking a child
        /// does not change its parent.
        /// </summary>
        static void checkAllChildNode(TreeNode selectedNode)
        {
            
            foreach (TreeNode tNode in selectedNode.Nodes)
            {
                tNode.Checked = selectedNode.Checked;
                if (tNode.Nodes.Count > 0)
                    checkAllChildNode(tNode);
            }
        }

        /// <summary>
        /// Replaces designer texts with resource strings. It needs the controls that
        /// InitializeComponent creates. The two Remove items share one string.
        /// </summary>
        private void initialiazeLocale()
        {
            MenuStrip_Exit.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MENU_EXIT;
            MenuStrip_extract.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MENU_EXTRACT;
            MenuStrip_help.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MENU_HELP;
            MenuStrip_load.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MENU_LOAD;
            MenuStrip_visitWebsite.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MENU_VIEWWEBSITE;
            
            ContextMenu_CloseRoot.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_ACTION_CONTEXTMENU_REMOVE;
            ContextMenu_ExtractFileGridPopup.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_ACTION_CONTEXTMENU_EXTRACTFILE;
            ContextMenu_ExtractFolderTreeNode.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_ACTION_CONTEXTMENU_EXTRACTFOLDER;
            ContextMenu_ExtractRootPopup.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_ACTION_CONTEXTMENU_EXTRACT;
            ContextMenu_OpenBKFFilePopup.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_ACTION_CONTEXTMENU_OPEN;
            ContextMenu_RemoveBKFFilePopup.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_ACTION_CONTEXTMENU_REMOVE;

            GroupBox_Explore.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MAIN_EXPLORE;
            GroupBox_FileView.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MAIN_FILEVIEW;

            MenuItem_About.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MENU_ABOUT;
            MenuItem_Close.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MENU_CLOSE;
            MenuItem_Contents.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MENU_CONTENTS;
            MenuItem_Extract.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MENU_EXTRACT;
            MenuItem_ViewWebsite.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MENU_VISIT_WEBSITE;
            MenuItem_Load.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_MENU_LOAD;
            
            
            actionMenu.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_FILEMENU_ACTIONS;
            aboutMenu.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_FILEMENU_ABOUT;
            btnStop.Text = PrinoVex.Product.BKFRepair.Properties.Resources.BACKUP_ACTION_BUTTON_STOP;
        }
        void FileGridView_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            DataGridViewRow row = e.Row;
            if (row.State == DataGridViewElementStates.Selected)
            {
                foreach (DataGridViewRow selectedRow in FileGridView.SelectedRows)
                {
                }
            }
        }
        /// <summary>
        /// Adds a node for a new backup set and records its index in SetCount. The label is "Set::n
        /// " plus the 20 characters after "created" in MediaName. If "created" is missing, IndexOf
        /// gives -1 and the cut starts at index 6. If fewer than 20 characters remain, or MediaName
        /// is null, the catch falls back to the whole media name.
        /// </summary>
        void OnSetcountChange(int count, TapesSection node)
        {
            SetCount = count;
            TreeNode tNode = null;
            try
            {
                tNode = new TreeNode("Set::" + count.ToString() + " " + node.MediaName.Substring(node.MediaName.IndexOf("created") + 7, 20));
            }
            catch
            {
                tNode = new TreeNode("Set::" + count.ToString() + " " + node.MediaName);
            }
            tNode.ContextMenuStrip = ContextMenu_TreeRootPopup;
            tNode.Tag = node;
            tNode.ImageIndex = 0;
            tNode.SelectedImageIndex = 0;
            // Added under the first top-level node rather than currentStartNode. The two are the
            // same node on the readBKFFile path.
            tvBackupFolderHierarchy.Nodes[0].Nodes.Add(tNode);
            Application.DoEvents();
        }
        /// <summary>
        /// The returned node, even a detached one, becomes the parent for the folder events that
        /// follow.
        /// </summary>
        void OnVolumeCountChange(int count, TapesSection node)
        {
            currentVolumneTreeNode = populateVolumeNode(node);
            Application.DoEvents();
        }
        /// <summary>
        /// Uses the current slot and volume node. A folder event that arrives before any volume
        /// event finds VolumeCount at -1, and indexing folderData then throws.
        /// </summary>
        void OnFolderCountChange(int Count, TapesSection node)
        {
            populateDeepFolder(node.Name, VolumeCount, currentVolumneTreeNode, node);
            Application.DoEvents();
        }
        /// <summary>
        /// Only sections of type File are added to FileTable, with their name and the section
        /// object. The file count passed in is not used.
        /// </summary>
        void OnFileCountChange(int Count, TapesSection node)
        {
            if (node.Type == DataSetType.File)
            {
                ulong FileSize = node.FileSize / 1024;
                if (FileSize == 0)
                    FileSize = node.FileSize;

                DataRow row = FileTable.NewRow();
                row["FileName"] = node.Name;
                row["FileData"] = node;
                FileTable.Rows.Add(row);
            }
            Application.DoEvents();
        }
        /// <summary>
        /// The reader signals that it is analysing a set. The bar switches from marquee to blocks
        /// so percentages can be shown.
        /// </summary>
        private void OnAnalysingSet(bool mode)
        {
            loadProgress.Style = ProgressBarStyle.Blocks;
            Application.DoEvents();
        }
        /// <summary>
        /// Only values from 0 to 99 are drawn, with single digits padded, so 7 shows as "07%".
        /// Bytes read are shown as "done/total", a format OnRefreshUI later parses. The final 100%
        /// is set by openBackUpFile.
        /// </summary>
        void OnProgressChange(int Progress, ulong TotalDone, ulong TotalSize)
        {
            Application.DoEvents();
            if (Progress <= 99)
            {
                if (Progress < 10)
                    lblProgress.Text = "0" + Progress.ToString() + "%";
                else
                    lblProgress.Text = Progress.ToString() + "%";
                loadProgress.Value = Progress;
                lblBytesread.Text = TotalDone.ToString() + "/" + TotalSize.ToString();
                Application.DoEvents();
            }
            Application.DoEvents();
        }
        /// <summary>
        /// Blocks the UI thread for one second while the splash form is visible.
        /// </summary>
        private void doSplash()
        {
            PrinoVexSplash splash = new PrinoVexSplash();
            splash.Show();
            splash.Opacity = 1;
            Thread.Sleep(1000);
            splash.Close();
        }
        /// <summary>
        /// Needs a loaded reader, because msBkUpFile is dereferenced without a check.
        /// </summary>
        private void stopLoading()
        {
            msBkUpFile.StopLoading = true;
        }
        /// <summary>
        /// Only pumps messages so the window repaints between files. The count is not shown.
        /// </summary>
        void OnUpdatedFileCount(int fileCount)
        {
            Application.DoEvents();
        }
        /// <summary>
        /// Appends each saved file name to a one-column table created on first use and rebinds the
        /// grid, so the grid lists saved files while a save runs. The table is kept across runs,
        /// but savedFileCount is reset by closeSaveWindow, so the list grows while the caption
        /// counts only the current run.
        /// </summary>
        void OnFileSave(string FileName)
        {
            savedFileCount++;
            if (savedFileTable == null)
            {
                savedFileTable = new DataTable();
                savedFileTable.Columns.Add("FileName", typeof(string));
            }
            DataRow row = savedFileTable.NewRow();
            row["FileName"] = FileName;
            savedFileTable.Rows.Add(row);
            FileGridView.DataSource = savedFileTable;            
            Application.DoEvents();
            GroupBox_FileView.Text = "File Saved (" + savedFileCount.ToString() + ")";
            Application.DoEvents();
        }
        /// <summary>
        /// enableButtons runs even when the file dialog was cancelled and nothing was loaded.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            readBKFFile();
            enableButtons();
        }
        private void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }        
        /// <summary>
        /// Empties the search source table, then reuses the root Close handler to clear the tree
        /// and grid and re-enable Load.
        /// </summary>
        private void menuClose_Click(object sender, EventArgs e)
        {
            try
            {
                GroupBox_FileView.Text = "";
                if (FileTable.Rows.Count > 0)
                {
                    FileTable.Rows.Clear();
                }
            }
            catch
            {
            }
            closeRootPopup_Click(sender, e);
        }
        private void ShowMessage(string message)
        {
            MessageBox.Show(message,"PrinoVex Exchange BKF Recovery");
        }
        /// <summary>
        /// Extracts the grid's selected rows into a chosen folder. Demo mode is refused. Each
        /// file's creation, access and write times are then copied from its section onto
        /// TargetPath\Name.
        /// </summary>
        private void gridPopupSave_Click(object sender, EventArgs e)
        {
            if (Common.IsDemoVersion)
            {
                this.Text = GetFormName();
                MessageBox.Show("This feature is available in Registered Version", this.Text);
                return;
            }
            this.Text = GetFormName();
            lblProgress.Visible = label1.Visible = false;
            loadProgress.Dock = DockStyle.Fill;
            try
            {
                DataGridViewSelectedRowCollection rows = FileGridView.SelectedRows;
                OperationMode = "SAVE";
                FolderBrowserDialog dirPath = null;
                string TargetPath = null;
                dirPath = new FolderBrowserDialog();
                if (dirPath.ShowDialog() != DialogResult.OK)
                    return;
                TargetPath = dirPath.SelectedPath;
                showSaveWindow();
                foreach (DataGridViewRow row in rows)
                {
                    TapesSection FileData = row.Cells["FileData"].Value as TapesSection;
                    System.DateTime CreationTime = (System.DateTime)row.Cells[3].Value;
                    FileData.Processed = false;
                    FileData.FileSave -= new TapesSection.OnSave(OnFileSave);
                    FileData.FileSave += new TapesSection.OnSave(OnFileSave);
                    FileData.UpdatedFileCount -= new TapesSection.OnUpdatedFileCount(OnUpdatedFileCount);
                    FileData.UpdatedFileCount += new TapesSection.OnUpdatedFileCount(OnUpdatedFileCount);
                    FileData.ExtractTo(msBkUpFile, TargetPath);
                    // The timestamp calls need the extracted file to exist at exactly
                    // TargetPath\Name. If it does not, File.SetCreationTime throws and the catch
                    // below shows the message.
                    File.SetCreationTime(TargetPath + @"\" + FileData.Name, FileData.CreationDate);
                    File.SetLastAccessTime(TargetPath + @"\" + FileData.Name, FileData.LastAccessDate);
                    File.SetLastWriteTime(TargetPath + @"\" + FileData.Name, FileData.LastModified);
                }
                closeSaveWindow();
                lblProgress.Visible = label1.Visible = true;
                loadProgress.Dock = DockStyle.Fill;
                ShowMessage("Extraction of file is done.");                
            }
            catch (Exception exp)
            {
                lblProgress.Visible = label1.Visible = true;
                loadProgress.Dock = DockStyle.Fill;
                closeSaveWindow();
                ShowMessage(exp.Message); 
            }
        }
        /// <summary>
        /// Built from Settings rather than Common.AppSettings. It reads the demo flag at call time,
        /// so the title changes if that flag changes.
        /// </summary>
        private string GetFormName()
        {
            return PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("Company") + " " + PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("Product") + " " + PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("Version") + (Common.IsDemoVersion ? " - Demo Version" : " - Full Version");
        }
        /// <summary>
        /// Restores the block-style bar, hides the status panel, shows how many files this run
        /// extracted, and resets the count for the next run.
        /// </summary>
        private void closeSaveWindow()
        {
            loadProgress.Style = ProgressBarStyle.Blocks;
            statusPanel.Visible = false;
            prevFileName = GroupBox_FileView.Text;
            GroupBox_FileView.Text = "Extracted Files (" + savedFileCount.ToString() + ")";
            savedFileCount = 0;
        }

        /// <summary>
        /// Runs on the worker thread that tvBackupFolderHierarchy_AfterSelect starts and then
        /// joins. It lists the node's direct file children, plus files inside any child folder with
        /// a blank name, with sizes in whole KB (1500 bytes shows as 1).
        /// </summary>
        private void fillList(object threadData)
        {
            int fileCount = 0;
            TapesSection tNode = (TapesSection)threadData;
            fileData = new DataTable ("FileData");
            
            fileData.Columns.Add("FileName", typeof(string));
            fileData.Columns.Add("FileSize", typeof(long));
            fileData.Columns.Add("FileType", typeof(string));
            fileData.Columns.Add("LastModifiedOn", typeof(System.DateTime));
            fileData.Columns.Add("FileData", typeof(TapesSection));


            
            foreach (TapesSection tSection in tNode.Children)
            {
                // The 100-file limit is tested only before each top-level child. A blank-named
                // folder can push the total past it: 99 files followed by such a folder holding 5
                // gives 104.
                if (fileCount >= 100)
                {
                    break;
                }
                Application.DoEvents();
                if (tSection.Type == DataSetType.File)
                {
                    fileCount++;
                    DataRow row = fileData.NewRow();

                    row["FileName"] = tSection.Name;
                    row["FileSize"] = tSection.FileSize / 1024;
                    row["FileType"] = null;
                    row["LastModifiedOn"] = tSection.LastModified;
                    row["FileData"] = tSection;
                    fileData.Rows.Add(row);
                }
                else if (tSection.Type == DataSetType.Folder && tSection.Name.Trim() == string.Empty)
                {
                    foreach (TapesSection childSection in tSection.Children)
                    {
                        Application.DoEvents();
                        if (childSection.Type == DataSetType.File)
                        {
                            fileCount++;
                            DataRow row = fileData.NewRow();

                            row["FileName"] = childSection.Name;
                            row["FileSize"] = childSection.FileSize / 1024;
                            row["FileType"] = null;
                            row["LastModifiedOn"] = childSection.LastModified;
                            row["FileData"] = childSection;
                            fileData.Rows.Add(row);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the shell's display name and small icon for a file extension. It makes sure a
        /// dummy file "BKFManager" plus that extension exists in the Icons folder, copied from
        /// BKFManager.c, and queries it with SHGetFileInfo. A name with no extension becomes
        /// "BKFManager.".
        /// </summary>
        private string getFileExtension(string fileName,out Icon icon)
        {
            SHFILEINFO sh= new SHFILEINFO();
            string name = null;
            try
            {
                if (Path.GetExtension(fileName).Contains("."))
                    name = Path.GetExtension(fileName);
                else
                    name = "."+Path.GetExtension(fileName);

                if (!File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Icons\\BKFManager" + name))
                {
                    File.Copy(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Icons\\BKFManager.c",
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Icons\\BKFManager" + name);
                }
                Win32.SHGetFileInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Icons\\BKFManager" + name, 0, ref sh, (uint)Marshal.SizeOf(sh), (uint)(SHGFI.ICON | SHGFI.SMALLICON));
            }

            catch { }
            try
            {
                icon = Icon.FromHandle(sh.hIcon);
            }
            catch
            {
                icon = null;
                return Path.GetExtension(fileName);
            }

            return sh.szDisplayName;
        }      
        /// <summary>
        /// Index is the selected node's position among its siblings. It is used here as a position
        /// in the top-level collection, and NodeCount is lowered to match.
        /// </summary>
        private void popupClose_Click(object sender, EventArgs e)
        {
            int index = 0;
            if (tvBackupFolderHierarchy.SelectedNode == null)
            {
               return;
            }
            index = tvBackupFolderHierarchy.SelectedNode.Index;
            tvBackupFolderHierarchy.Nodes.RemoveAt(index);
            NodeCount--;
        }        
        /// <summary>
        /// Extracts the selected node's subtree into a chosen folder through saveFolderNodeData.
        /// Demo mode and a missing selection are refused. On both success and failure the progress
        /// labels hidden at the start are shown again.
        /// </summary>
        private void saveNodeTreePopup_Click(object sender, EventArgs e)
        {
            if (Common.IsDemoVersion)
            {
                this.Text = GetFormName();
                MessageBox.Show("This feature is available in Registered Version", this.Text);
                return;
            }
            this.Text = GetFormName();
            lblProgress.Visible = label1.Visible = false;
            try
            {
                OperationMode = "SAVE";
                TreeNode tNode = tvBackupFolderHierarchy.SelectedNode;
                FolderBrowserDialog dirPath = null;
                if (tNode == null)
                {
                    MessageBox.Show("Please select a folder from the hierarchy.");
                    return;
                }
                dirPath = new FolderBrowserDialog();
                if (dirPath.ShowDialog() != DialogResult.OK)
                    return;
                string TargetPath = dirPath.SelectedPath;

                showSaveWindow();
                saveFolderNodeData(tNode, TargetPath);
                
                closeSaveWindow();
                ShowMessage("Extraction of file is done.");
                lblProgress.Visible = label1.Visible = true;
            }
            catch (Exception exp)
            {
                closeSaveWindow();                
                ShowMessage(exp.Message); 
                lblProgress.Visible = label1.Visible = true;
            }
        }
        private void showDemoMessage()
        {
            System.Windows.Forms.MessageBox.Show("This feature is not available in the demo version. Please buy the full version of the product.", "PrinoVex Exchange BKF Recovery", System.Windows.Forms.MessageBoxButtons.OK);
        }
        /// <summary>
        /// The title is refreshed before the demo check. A null selection is passed on, and
        /// saveRootNodeData shows the prompt for it. saveRootNodeData also opens and closes the
        /// save panel itself.
        /// </summary>
        private void saveBackupRootPopup_Click(object sender, EventArgs e)
        {
            this.Text = GetFormName();
            if (Common.IsDemoVersion)
            {
                MessageBox.Show("This feature is available in Registered Version", this.Text);
                return;
            }
            try
            {
                OperationMode = "SAVE";
                TreeNode tn = tvBackupFolderHierarchy.SelectedNode;
                FolderBrowserDialog dirPath = null;
                dirPath = new FolderBrowserDialog();
                if (dirPath.ShowDialog() != DialogResult.OK)
                    return;
                string TargetPath = dirPath.SelectedPath;
                Application.DoEvents();
                saveRootNodeData(tn, TargetPath);
                ShowMessage("Extraction of file is done.");
            }
            catch (Exception exp)
            {
                closeSaveWindow();              
                ShowMessage(exp.Message);
            }
        }        
        private void saveThread(object threadData)
        { 
        }
        /// <summary>
        /// Empties the tree, grid rows and Load/Extract states, returning the form to its pre-load
        /// state. The tree is cleared first. After that, the machineNode branch works on a node
        /// that is no longer in the view, and machineNode.Index is read from that detached node.
        /// </summary>
        private void closeRootPopup_Click(object sender, EventArgs e)
        {
            int index = 0;
            tvBackupFolderHierarchy.Nodes.Clear();

            // machineNode is not reset here. Once a fresh scan has created it, every later close
            // takes the second branch.
            if (machineNode == null)
            {
                index = 0;
                // Removes grid rows from the top one at a time until none are left.
                while (index < FileGridView.Rows.Count)
                {
                    FileGridView.Rows.RemoveAt(index);
                }
                MenuStrip_load.Enabled = true;
                MenuItem_Load.Enabled = true;
                MenuStrip_extract.Enabled = false;
                MenuItem_Extract.Enabled = false;
            }
            else
            {
                if (machineNode != null)
                {
                    index = machineNode.Index;
                    foreach (TreeNode tNode in machineNode.Nodes)
                    {
                        machineNode.Nodes.RemoveAt(index);
                    }
                    NodeCount = 0;
                MenuStrip_load.Enabled = true;
                MenuItem_Load.Enabled = true;
                MenuStrip_extract.Enabled = false;
                MenuItem_Extract.Enabled = false;
                tvBackupFolderHierarchy.Nodes.Remove(machineNode);
                index = 0;
                while (index < FileGridView.Rows.Count)
                {
                    FileGridView.Rows.RemoveAt(index);
                }
                }
                tvBackupFolderHierarchy.Nodes.Clear();
            }

        
        }
        private void showPercentDoneWhileSaving()
        {
            Int32 totalFiles = 0;
            Int32 percent = NumberOfFileSaved / totalFiles * 100;
        }
        /// <summary>
        /// Shows a balloon tip with message at once and sets a fixed product title as the hover
        /// tip. The ToolTip is returned so the caller can hide or dispose it.
        /// </summary>
        private ToolTip showToolTip(string message, Control cntrl)
        {
            ToolTip t = new ToolTip();
            t.IsBalloon = true;
            t.SetToolTip(cntrl, "PrinoVex Exchange BKF Recovery");
            t.Show(message, cntrl);
            return t;
        }
        /// <summary>
        /// Reads Common.AppSettings, which ReadAppSettings fills in the constructor.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SysFramework.Tools.SysUtil.ShowAboutUs(Common.AppSettings.Company, Common.AppSettings.Company + " " + Common.AppSettings.Product, Common.AppSettings.VersionSequence, Common.AppSettings.BuyWebsite);
        }

        private void visitWebsiteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LaunchWebsite();
        }

        /// <summary>
        /// Opens the HelpWebsite setting in the browser executable named in the call. A missing
        /// browser or setting is ignored without any message.
        /// </summary>
        private void tutorialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string url = PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("HelpWebsite");
                Process.Start("IExplore.exe", url);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the BuyWebsite setting through the shell. ErrorDialog requires UseShellExecute,
        /// and with both set the system shows its own error box, parented to this window, if the
        /// launch fails. Reading Handle creates the window handle if it does not exist yet.
        /// </summary>
        private void LaunchWebsite()
        {

            ProcessStartInfo startInfo = new ProcessStartInfo("iexplore.exe", PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("BuyWebsite"));
            startInfo.UseShellExecute = true;
            startInfo.ErrorDialog = true;
            startInfo.ErrorDialogParentHandle = this.Handle;
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception)
            {

            }
        }

        private void help_Click(object sender, System.EventArgs e)
        {
            tutorialsToolStripMenuItem_Click(sender, e);
        }

        private void visitWebsite_Click(object sender, System.EventArgs e)
        {
            visitWebsiteToolStripMenuItem_Click(sender, e);
        }

        private void exit_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens a fixed support address in the same browser, ignoring any failure.
        /// </summary>
        private void support_Click(object sender, System.EventArgs e)
        {
            try
            {
                string url = "http://www.vendor.example/live-support/";
                Process.Start("IExplore.exe", url);
            }
            catch (Exception)
            {
            }

        }

        private void tbOpenBackupFile_Click(object sender, System.EventArgs e)
        {
            readBKFFile();
        }
        /// <summary>
        /// The toolbar Extract button reuses the tree popup handler, so it extracts the selected
        /// node's subtree with the same demo check.
        /// </summary>
        private void saveBackup_Click(object sender, System.EventArgs e)
        {
            saveNodeTreePopup_Click(sender, e);
            GroupBox_FileView.Text = "Extracted Files (" + savedFileCount.ToString() + ")";
            savedFileCount = 0;
        }
        /// <summary>
        /// The demo check runs here and again inside saveNodeTreePopup_Click. Anything that escapes
        /// that handler is swallowed.
        /// </summary>
        private void menuSave_Click(object sender, EventArgs e)
        {
            this.Text = GetFormName();
            if (Common.IsDemoVersion)
            {
                MessageBox.Show("This feature is available in Registered Version", this.Text);
                return;
            }
            try
            {
                saveNodeTreePopup_Click(sender, e);
            }
            catch
            {
            }
        }       
        /// <summary>
        /// Asks for confirmation, then raises the stop flag matching OperationMode.
        /// GlobalData.StopProcessing is set in every case and cleared again by the next
        /// readBKFFile. The flags act only where the reader or sections check them.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            Application.DoEvents();
            if (MessageBox.Show("Are you sure?", "PrinoVex Exchange BKF Recovery", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                if (OperationMode == "LOAD")
                    msBkUpFile.StopLoading = true;
                else if (OperationMode == "SAVE")
                    TapesSection.StopSaving = StopSaving = true;
                GlobalData.StopProcessing = true;
                Application.DoEvents();
            }

            Application.DoEvents();
        }
        /// <summary>
        /// For listed text, web and image extensions, compared in upper case, the first selected
        /// row's section is extracted into the user's roaming application-data folder. At least one
        /// row must be selected. A name without an extension gives "" and is not in the list, so
        /// nothing happens. Processed is cleared before and after the extraction.
        /// </summary>
        private void viewFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ListDictionary Ldict = new ListDictionary();
            Ldict.Add(".TXT", ".TXT");
            Ldict.Add(".INI", ".INI");
            Ldict.Add(".XML", ".XML");
            Ldict.Add(".CONFIG", ".CONFIG");
            Ldict.Add(".RTF", ".RTF");
            Ldict.Add(".H", ".H");
            Ldict.Add(".C", ".C");
            Ldict.Add(".PHP", ".PHP");
            Ldict.Add(".CPP", ".CPP");
            Ldict.Add(".JSP", ".JSP");
            Ldict.Add(".ASPX", ".ASPX");
            Ldict.Add(".ASP", ".ASP");
            Ldict.Add(".CS", ".CS");
            Ldict.Add(".VB", ".VB");
            Ldict.Add(".IDL", ".IDL");
            Ldict.Add(".JAVA", ".JAVA");
            Ldict.Add(".CSS", ".CSS");
            Ldict.Add(".HTML", ".HTML");
            Ldict.Add(".HTM", ".HTM");
            Ldict.Add(".HTA", ".HTA");
            Ldict.Add(".LOG", ".LOG");
            Ldict.Add(".JS", ".JS");
            Ldict.Add(".PNG", ".PNG");
            Ldict.Add(".ICO", ".ICO");
            Ldict.Add(".INF", ".INF");
            Ldict.Add(".GIF", ".GIF");
            Ldict.Add(".JPG", ".JPG");
            Ldict.Add(".BMP", ".BMP");


            string fileName = FileGridView.SelectedRows[0].Cells["FileName"].Value as string;
            if (Ldict.Contains(Path.GetExtension(fileName).ToUpper()))
            {
                TapesSection tsFile = FileGridView.SelectedRows[0].Cells["FileData"].Value as TapesSection;
                string target = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                tsFile.Processed = false;
                tsFile.ExtractTo(msBkUpFile, target);
                tsFile.Processed = false;
            }
        }
        /// <summary>
        /// Expects the selected node's Tag to be an XmlNode whose InnerText is a backup file path.
        /// The previously loaded start node's children are cleared, and the file is reopened with
        /// the selected node as the new start node.
        /// </summary>
        void bkfFileMenu_OpenBkfFile_Click(object sender, EventArgs e)
        {
            TreeNode tn = tvBackupFolderHierarchy.SelectedNode;
            XmlNode xNode = tn.Tag as XmlNode;
            if (currentStartNode != null)
            {
                currentStartNode.Nodes.Clear();
            }
            openBackUpFile(xNode.InnerText, tn);
        }
        private void BackupManager_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only a Yes answer lets the window close; No, Cancel or dismissing the box sets e.Cancel.
        /// After Yes, every process whose name starts with the ExeName setting is ended, which can
        /// include this one. The name comes from Settings, whereas CloseAllProcess reads it through
        /// ConfigurationManager.
        /// </summary>
        private void BackupManager_FormClose(Object sender, FormClosingEventArgs e)
        {

            try
            {
                DialogResult resDlg = MessageBox.Show("Are you sure you want to close the application?", Common.AppSettings.Company + " " + Common.AppSettings.Product, MessageBoxButtons.YesNoCancel);
                if (DialogResult.Yes != resDlg)
                {
                    e.Cancel = true;
                    return;
                }
                string ExeName = PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("ExeName");

    
                    foreach (Process proc in Process.GetProcesses())
                    {
                        if (proc.ProcessName.StartsWith(ExeName))
                        {
                            proc.Kill();
                        }
                    }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Fills the grid from FileTable with a LIKE filter. With sSearch empty the filter is
        /// "FileName like '%%'", which matches every row with a name. If nothing matches, a single
        /// placeholder row with size 0 and null date and section is shown instead.
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            DataTable dtSearch = new DataTable();
            dtSearch.Columns.Add("FileName", typeof(string));
            dtSearch.Columns.Add("FileSize", typeof(ulong));
            dtSearch.Columns.Add("LastUpdatedOn", typeof(DateTime));
            dtSearch.Columns.Add("FileData", typeof(TapesSection));
            string sSearch = string.Empty;

            try
            {
                DataRow[] selecterRow = FileTable.Select(@"FileName like '%" + sSearch + "%'");
                if (selecterRow.Length == 0)
                {
                    DataRow row = dtSearch.NewRow();
                    row["FileName"] = "No files matched the given criteria";
                    row["FileSize"] = 0;
                    row["LastUpdatedOn"] = DBNull.Value;
                    row["FileData"] = DBNull.Value;
                    dtSearch.Rows.Add(row);
                }
                else
                {
                    if (selecterRow != null)
                        GroupBox_FileView.Text = "Search Results (" + selecterRow.Length + ")";
                    else
                        GroupBox_FileView.Text = "Search Results (0)";
                    foreach (DataRow dRow in selecterRow)
                    {
                        TapesSection sec = dRow["FileData"] as TapesSection;
                        DataRow row = dtSearch.NewRow();
                        row["FileName"] = dRow["FileName"];
                        // Sizes are converted to whole KB, matching the Size (KB) header set
                        // below.
                        row["FileSize"] = sec.FileSize / 1024;
                        row["LastUpdatedOn"] = sec.LastModified;
                        row["FileData"] = sec;
                        dtSearch.Rows.Add(row);
                    }
                }
                // The grid's columns exist only after binding, so FileData can be hidden and the
                // headers renamed only at this point.
                FileGridView.DataSource = dtSearch;
                FileGridView.Columns["FileData"].Visible = false;
                FileGridView.ContextMenuStrip = ContextMenu_GridPopup;
                FileGridView.Columns["FileName"].HeaderText = "File Name";
                FileGridView.Columns["FileSize"].HeaderText = "Size (KB)";
                FileGridView.Columns["LastUpdatedOn"].HeaderText = "Modified On";
                FileGridView.Columns["FileSize"].Width = 100;
                FileGridView.Columns["FileSize"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;                
                FileGridView.Refresh();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void txtSearch_Click(object sender, EventArgs e)
        {
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ContextMenu_BKFFile_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        void ContextMenu_RemoveBKFFilePopup_Click(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Takes the section tagged on the first volume of the newest set. If a directory with that
        /// section's name exists on this machine, and the user confirms, every set from 0 to
        /// SetCount is extracted into paths built from volume names by saveFolderData.
        /// </summary>
        private void toolStripRestoreAsOriginal_Click(object sender, EventArgs e)
        {
            TapesSection ts = tvBackupFolderHierarchy.Nodes[0].Nodes[SetCount].Nodes[0].Tag as TapesSection;
            if (Directory.Exists(ts.Name))
            { 
                if (MessageBox.Show("The Original will be stored at " + ts.Name + ". Are you sure?", "PrinoVex Exchange BKF Recovery", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    OperationMode = "SAVE";
                    showSaveWindow();
                    for (int i = 0; i <= SetCount; i++)
                    {
                        foreach (TreeNode node in tvBackupFolderHierarchy.Nodes[0].Nodes[i].Nodes)
                        {
                            saveFolderData(node, null);
                        }
                    }
                    closeSaveWindow();
                    MessageBox.Show("Files have been restores at original location.", "PrinoVex Exchange BKF Recovery");
                }
                
            }
            else
            {
                MessageBox.Show("The path does not exist");
                return;
            }
        }
        /// <summary>
        /// Recursive restore. On reaching a volume node, pathToSave becomes the volume name plus
        /// "\", and its descendants inherit it. Folders and files are extracted there. Nodes above
        /// the first volume pass on the null path they were given. An error is shown for that node,
        /// the rest of its subtree is skipped, and the caller carries on with the next sibling.
        /// </summary>
        private void saveFolderData(TreeNode treeNode,string pathToSave)
        {
            try
            {
                TapesSection ts = treeNode.Tag as TapesSection;
                if(ts != null && ts.Type  == DataSetType.Volume)
                    pathToSave = ts.Name + "\\";
                
                if (ts != null && (ts.Type == DataSetType.Folder || ts.Type == DataSetType.File))
                {
                    ts.FileSave -= (OnFileSave);
                    ts.FileSave += (OnFileSave);
                    ts.ExtractTo(msBkUpFile,pathToSave);
                }
                foreach (TreeNode node in treeNode.Nodes)
                {
                    saveFolderData(node,pathToSave);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        private void SaveAsBKF_Click(object sender, EventArgs e)
        {
            string fileName = null;
            SaveFileDialog fileDialog = null;
            try
            {
                fileDialog = new SaveFileDialog();
                fileDialog.AddExtension = true;
                fileDialog.CheckFileExists = false;
                fileDialog.CheckPathExists = true;
                fileDialog.DefaultExt = "*.bkf";
                fileDialog.Filter = "Windows Backup Files (*.bkf)|*.bkf|Veritas Backup Files (*.bkf)|*.bkf|All files(*.*)|*.*";

                if (fileDialog.ShowDialog() == DialogResult.Cancel)
                    return;
            }
            catch { }
        }
        /// <summary>
        /// Each call adds 104857600 bytes (100 MiB) to the count parsed from the left side of
        /// lblBytesread and shows it over p_size with a percentage. For example, from "0/..." with
        /// p_size 524288000, the first call shows 104857600 and 20%. The label must start with an
        /// integer or Convert throws. A p_size of 0 throws DivideByZeroException.
        /// </summary>
        private void OnRefreshUI(Int64 p_size)
        {
            Application.DoEvents();
            Application.DoEvents();
            string[] _sBytesRead = lblBytesread.Text.Split('/');
            int p_iProgressCount = 104857600;//1024 * 1024 * 100;
            _sBytesRead[0] = System.Convert.ToString(System.Convert.ToInt64(_sBytesRead[0]) + p_iProgressCount);

            label1.Text = lblBytesread.Text =_sBytesRead[0] + "/" + p_size.ToString();
            int _iPercentage = System.Convert.ToInt32((System.Convert.ToInt64(_sBytesRead[0]) * 100) / p_size);
            lblProgress.Text = "Phase(1 of 2) " + _iPercentage.ToString()+ "%";
            this.loadProgress.Value = _iPercentage;
            Application.DoEvents();
        }
        /// <summary>
        /// Copies seven settings into Common.AppSettings, where the About box and the closing
        /// prompt read them.
        /// </summary>
        internal void ReadAppSettings()
        {
            Common.AppSettings.Company = PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("Company");
            Common.AppSettings.Product = PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("Product");
            Common.AppSettings.Version = PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("Version");
            Common.AppSettings.VersionSequence = PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("VersionSequence");
            Common.AppSettings.ProductWebsite = PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("ProductWebsite");
            Common.AppSettings.BuyWebsite = PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("BuyWebsite");
            Common.AppSettings.SupportWebsite = PrinoVex.Product.BKFRepair.Classes.Settings.GetSettingValue("SupportWebsite");            
        }
        /// <summary>
        /// Extracts every checked node under the first top-level node into a chosen folder. Demo
        /// mode is refused. The count is reset afterwards whether or not the extraction succeeded.
        /// </summary>
        private void extractSelectedtoolStrip_Click(object sender, EventArgs e)
        {
            if (Common.IsDemoVersion)
            {
                this.Text = GetFormName();
                MessageBox.Show("This feature is available in Registered Version", this.Text);
                return;
            }
            this.Text = GetFormName();
            FolderBrowserDialog dirPath = new FolderBrowserDialog();
            if (dirPath.ShowDialog() != DialogResult.OK)
                return;
            string TargetPath = dirPath.SelectedPath;
            try
            {
                saveSelectedNode(tvBackupFolderHierarchy.Nodes[0], TargetPath);
                GroupBox_FileView.Text = "Extracted Files (" + savedFileCount.ToString() + ")";
                ShowMessage("Extraction of file is done.");
            }
            catch (Exception exp)
            {
                ShowMessage(exp.Message);
            }
            savedFileCount = 0;

        }
        /// <summary>
        /// Walks the tree. On each branch, the first checked node with a section tag becomes an
        /// extraction root: its text loses NUL characters, each backslash segment has characters
        /// that are invalid in file names replaced by '_', so "Set::1 a:b" becomes "Set__1 a_b\",
        /// and the resulting folder is created under TargetPath. Unchecked or untagged nodes are
        /// descended into instead.
        /// </summary>
        private void saveSelectedNode(TreeNode folderNode, string TargetPath)
        {
            foreach (TreeNode node in folderNode.Nodes)
            {
                if (node.Checked && node.Tag is TapesSection)
                {
                    string sNode = node.Text;
                    if (sNode.Contains("\x0000"))
                        sNode = sNode.Replace("\x0000", "");
                    string[] sNodeTemp = sNode.Split('\\');
                    sNode = "";
                    Char[] sInvalidPathChars = Path.GetInvalidFileNameChars();
                    for (int childrenCount = 0; childrenCount < sNodeTemp.Length; childrenCount++)
                    {
                        foreach (Char ch in sInvalidPathChars)
                        {
                            if (sNodeTemp[childrenCount].Contains(ch+""))
                            {
                                sNodeTemp[childrenCount] = sNodeTemp[childrenCount].Replace(ch, '_');
                            }
                        }
                        
                        sNode = sNode + sNodeTemp[childrenCount] + @"\";
                    }

                    string TargetDirectory = TapesSection.PathInside(TargetPath, sNode);
                    if (!Directory.Exists(TargetDirectory))
                        Directory.CreateDirectory(TargetDirectory);
                    saveRootNodeDataEx(node, TargetDirectory);
                }
                else if(node.Nodes.Count > 0)
                    saveSelectedNode(node, TargetPath);
            }
        }
        /// <summary>
        /// Mirrors the checked tree on disk. Each checked child gets a directory named after its
        /// cleaned text inside TargetPath, its section is extracted there with CreateFolder off,
        /// and the method recurses into that directory. Unchecked children and their whole subtrees
        /// are skipped. The node's own section children go straight into TargetPath unless the node
        /// is a set or the root.
        /// </summary>
        private void saveRootNodeDataEx(TreeNode node, string TargetPath)
        {
            try
            {
                Application.DoEvents();
                if (node != null)
                {
                    showSaveWindow();
                    String TargetDirectory = TargetPath;
                    
                    foreach (TreeNode childNode in node.Nodes)
                    {
                        if (!childNode.Checked)
                            continue;
                        string reconvertName = childNode.Text;
                        Char[] sInvalidPathChars = Path.GetInvalidFileNameChars();
                        
                        foreach (Char ch in sInvalidPathChars)
                        {
                            if (reconvertName.Contains(ch + ""))
                            {
                                reconvertName = reconvertName.Replace(ch, '_');
                            }
                        }
                        TargetDirectory = TapesSection.PathInside(TargetPath, reconvertName);

                        if (!Directory.Exists(TargetDirectory))
                            Directory.CreateDirectory(TargetDirectory);

                        TapesSection ts = childNode.Tag as TapesSection;
                        if (ts != null)
                        {
                            ts.CreateFolder = false;
                            ts.Processed = false;
                            ts.UpdatedFileCount -= new TapesSection.OnUpdatedFileCount(OnUpdatedFileCount);
                            ts.UpdatedFileCount += new TapesSection.OnUpdatedFileCount(OnUpdatedFileCount);
                            ts.FileSave -= (OnFileSave);
                            ts.FileSave += (OnFileSave);
                            ts.ExtractTo(msBkUpFile, TargetDirectory);
                        }
                        if (childNode.Nodes.Count > 0)
                            saveRootNodeDataEx(childNode, TargetDirectory);

                    }
                    // TargetDirectory was reassigned for each child in the loop, so it is reset to
                    // TargetPath for the node's own sections.
                    TargetDirectory = TargetPath;
                    if (node.Tag != null)
                    {
                        if (((TapesSection)node.Tag).Type != DataSetType.Set && ((TapesSection)node.Tag).Type != DataSetType.Root)
                        {
                            foreach (TapesSection infoNode in ((TapesSection)node.Tag).Children)
                            {
                                infoNode.CreateFolder = false;
                                infoNode.Processed = false;
                                infoNode.FileSave -= (OnFileSave);
                                infoNode.FileSave += (OnFileSave);
                                infoNode.ExtractTo(msBkUpFile, TargetDirectory);
                            }
                        }
                    }
                    closeSaveWindow();
                }
                else
                    MessageBox.Show("Please select a folder from the hierarchy.");
            }
            catch (Exception)
            {
                closeSaveWindow();
                throw;
            }
        }

        /// <summary>
        /// Stores the dialog's percentage, truncated to an int, and starts a load. If the user then
        /// picks the cached scan, openBackUpFile is not called and the value waits for the next
        /// fresh scan.
        /// </summary>
        private void partialScanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PartailScan scan = new PartailScan();
            if (scan.ShowDialog() == DialogResult.Cancel)
                return;

            partialScan = (int)scan.PercentValue.Value;
            readBKFFile();
        }

        /// <summary>
        /// Does nothing in demo mode. After a Yes, it deletes the activation file named by
        /// Common.m_PCF_File_Name in the executable's directory. Errors are logged and not shown.
        /// </summary>
        private void reActivateLicenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (Common.IsDemoVersion)
                    return;

                if (MessageBox.Show("Do you want to activate the product using new activation key ?", "PrinoVex " + System.Configuration.ConfigurationManager.AppSettings.Get("Product"), MessageBoxButtons.YesNoCancel) == DialogResult.Yes)
                {
                    ValidateParameters.DeletePCFFile(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + Common.m_PCF_File_Name);
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                Common.LogFile.Error("Class Name: FileSystemUIComponentFunction Name: reactivateLicenceToolStripMenuItem()" + ex);
            }
        }      

        /// <summary>
        /// Lists the files of the selected node. For a node tagged with a section, fillList runs on
        /// a worker thread while the node shows "Loading Files..." with image 5. Join then blocks
        /// the UI until the thread ends, after which the label and image are restored. The path
        /// label is read from sender before sender is checked for null.
        /// </summary>
        private void tvBackupFolderHierarchy_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeView sender_Control_TreeView = null;
            TreeNode selectedNode = null;
            TapesSection tNode = null;
            GroupBox_FileView.Text = "";
            lblSelectedPath.Visible = true;
            sender_Control_TreeView = sender as TreeView;
            lblPath.Text = sender_Control_TreeView.SelectedNode.FullPath;
            if (sender_Control_TreeView != null)
            {
                FileGridView.DataSource = null;
                FileGridView.Refresh();
                
                selectedNode = sender_Control_TreeView.SelectedNode;
                tNode = selectedNode.Tag as TapesSection;
                if (tNode != null)
                {
                    
                    Thread ts = new Thread(fillList);
                    ts.Start(tNode);
                    string selectedNodeName = selectedNode.Text;
                    int ImageIndex = selectedNode.SelectedImageIndex;
                    selectedNode.Text = "Loading Files...";
                    selectedNode.SelectedImageIndex = 5;
                    Application.DoEvents();
                    ts.Join();
                    selectedNode.Text = selectedNodeName;
                    selectedNode.SelectedImageIndex = ImageIndex;
                    Application.DoEvents();
                }
                else
                {
                    // An untagged node leaves fileData from the previous selection in place, but
                    // tNode is null, so the branch below binds a new empty table.
                    if (FileGridView.Rows.Count > 0)
                    {
                        FileGridView.DataSource = new DataTable();
                        FileGridView.Refresh();
                    }
                }
                // An empty table with the same columns is bound when there is nothing to show, so
                // the FileData, FileType and FileSize columns still exist to hide and size. The
                // grid context menu is removed so empty grids cannot start an extraction.
                if(tNode != null && fileData != null && fileData.Rows.Count > 0)
                {
                    Application.DoEvents();
                    FileGridView.ContextMenuStrip = ContextMenu_GridPopup;
                    FileGridView.DataSource = fileData;
                    FileGridView.Columns["FileData"].Visible = false;
                    FileGridView.Columns["FileType"].Visible = false;
                    FileGridView.Columns["FileName"].HeaderText = "File Name";
                    FileGridView.Columns["FileSize"].HeaderText = "Size (KB)";
                    FileGridView.Columns["LastModifiedOn"].HeaderText = "Modified On";
                    FileGridView.Columns["FileSize"].Width = 100;
                    FileGridView.Columns["FileSize"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                }
                else
                {
                    fileData = new DataTable("FileData");
                    fileData.Columns.Add("FileName", typeof(string));
                    fileData.Columns.Add("FileSize", typeof(long));
                    fileData.Columns.Add("FileType", typeof(string));
                    fileData.Columns.Add("LastModifiedOn", typeof(System.DateTime));
                    fileData.Columns.Add("FileData", typeof(TapesSection));
                    FileGridView.DataSource = fileData;                
                    FileGridView.ContextMenuStrip = null;
                    FileGridView.Columns["FileData"].Visible = false;
                    FileGridView.Columns["FileType"].Visible = false;                    
                    FileGridView.Columns["FileSize"].Width = 100;
                    FileGridView.Columns["FileSize"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                }
            }
        }

        private void activateProductToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PrinoVex.Gadgets.Util.ActivateProduct("PrinoVex Exchange BKF Repair");
        }

        /// <summary>
        /// Releases the designer container along with the form's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. ApplyResources pulls texts, sizes and positions from the form's
        /// resources, and the Click lines wire toolbar and menu items to the handlers above, so
        /// renaming a handler means editing its line here. CheckBoxes on the tree enable
        /// check-based extraction, and the tree draws its node images from ImageList_Application.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BKFRepair));
            DataGridViewCellStyle alternatingCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
            this.ToolStrip_MainActionsTools = new ToolStrip();
            this.MenuStrip_load = new ToolStripButton();
            this.toolStripSeparator5 = new ToolStripSeparator();
            this.MenuStrip_extract = new ToolStripButton();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.extractSelectedtoolStrip = new ToolStripButton();
            this.toolStripSeparator8 = new ToolStripSeparator();
            this.MenuStrip_help = new ToolStripButton();
            this.toolStripSeparator9 = new ToolStripSeparator();
            this.MenuStrip_visitWebsite = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.MenuStrip_Exit = new ToolStripButton();
            this.toolStripSeparator10 = new ToolStripSeparator();
            this.MenuStrip_Support = new ToolStripButton();
            this.ImageList_TreeView = new ImageList(this.components);
            this.ContextMenu_GridPopup = new ContextMenuStrip(this.components);
            this.ContextMenu_ExtractFileGridPopup = new ToolStripMenuItem();
            this.ImageList_Application = new ImageList(this.components);
            this.Icons_Tree = new ImageList(this.components);
            this.ContextMenu_TreePopup = new ContextMenuStrip(this.components);
            this.ContextMenu_ExtractFolderTreeNode = new ToolStripMenuItem();
            this.aboutMenu = new ToolStripMenuItem();
            this.MenuItem_About = new ToolStripMenuItem();
            this.MenuItem_Contents = new ToolStripMenuItem();
            this.MenuItem_ViewWebsite = new ToolStripMenuItem();
            this.reActivateLicenseToolStripMenuItem = new ToolStripMenuItem();
            this.activateProductToolStripMenuItem = new ToolStripMenuItem();
            this.Menu_MainBKFManager = new MenuStrip();
            this.actionMenu = new ToolStripMenuItem();
            this.MenuItem_Load = new ToolStripMenuItem();
            this.MenuItem_Extract = new ToolStripMenuItem();
            this.MenuItem_Close = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.ContextMenu_TreeRootPopup = new ContextMenuStrip(this.components);
            this.ContextMenu_CloseRoot = new ToolStripMenuItem();
            this.ContextMenu_ExtractRootPopup = new ToolStripMenuItem();
            this.Icons_Tools = new ImageList(this.components);
            this.ContextMenu_BKFFile = new ContextMenuStrip(this.components);
            this.ContextMenu_OpenBKFFilePopup = new ToolStripMenuItem();
            this.ContextMenu_RemoveBKFFilePopup = new ToolStripMenuItem();
            this.pictureBox1 = new PictureBox();
            this.lblBytesread = new Label();
            this.lblFilealreadyPresentError = new Label();
            this.lblApplicationName = new Label();
            this.lblTreeSelectErrorMessage = new Label();
            this.panel1 = new Panel();
            this.panel2 = new Panel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.GroupBox_FileView = new GroupBox();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.FileGridView = new DataGridView();
            this.panelPath = new Panel();
            this.lblSelectedPath = new Label();
            this.lblPath = new Label();
            this.lblMessage = new Label();
            this.PanelSplitter = new Splitter();
            this.GroupBox_Explore = new GroupBox();
            this.tvBackupFolderHierarchy = new TreeView();
            this.statusPanel = new Panel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.lblProgress = new Label();
            this.loadProgress = new ProgressBar();
            this.btnStop = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.ToolStrip_MainActionsTools.SuspendLayout();
            this.ContextMenu_GridPopup.SuspendLayout();
            this.ContextMenu_TreePopup.SuspendLayout();
            this.Menu_MainBKFManager.SuspendLayout();
            this.ContextMenu_TreeRootPopup.SuspendLayout();
            this.ContextMenu_BKFFile.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.GroupBox_FileView.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            ((ISupportInitialize)(this.FileGridView)).BeginInit();
            this.panelPath.SuspendLayout();
            this.GroupBox_Explore.SuspendLayout();
            this.statusPanel.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // ToolStrip_MainActionsTools
            // 
            this.ToolStrip_MainActionsTools.AllowMerge = false;
            this.ToolStrip_MainActionsTools.BackColor = SystemColors.ButtonFace;
            resources.ApplyResources(this.ToolStrip_MainActionsTools, "ToolStrip_MainActionsTools");
            this.ToolStrip_MainActionsTools.Items.AddRange(new ToolStripItem[] {
            this.MenuStrip_load,
            this.toolStripSeparator5,
            this.MenuStrip_extract,
            this.toolStripSeparator3,
            this.extractSelectedtoolStrip,
            this.toolStripSeparator8,
            this.MenuStrip_help,
            this.toolStripSeparator9,
            this.MenuStrip_visitWebsite,
            this.toolStripSeparator2,
            this.MenuStrip_Support,
            this.toolStripSeparator10,
            this.MenuStrip_Exit});
            this.ToolStrip_MainActionsTools.Name = "ToolStrip_MainActionsTools";
            // 
            // MenuStrip_load
            // 
            resources.ApplyResources(this.MenuStrip_load, "MenuStrip_load");
            this.MenuStrip_load.ForeColor = SystemColors.ControlText;
            this.MenuStrip_load.Name = "MenuStrip_load";
            this.MenuStrip_load.Click += new EventHandler(this.tbOpenBackupFile_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // MenuStrip_extract
            // 
            resources.ApplyResources(this.MenuStrip_extract, "MenuStrip_extract");
            this.MenuStrip_extract.ForeColor = SystemColors.ControlText;
            this.MenuStrip_extract.Name = "MenuStrip_extract";
            this.MenuStrip_extract.Click += new EventHandler(this.saveBackup_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // extractSelectedtoolStrip
            // 
            resources.ApplyResources(this.extractSelectedtoolStrip, "extractSelectedtoolStrip");
            this.extractSelectedtoolStrip.Name = "extractSelectedtoolStrip";
            this.extractSelectedtoolStrip.Click += new EventHandler(this.extractSelectedtoolStrip_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            resources.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
            // 
            // MenuStrip_help
            // 
            resources.ApplyResources(this.MenuStrip_help, "MenuStrip_help");
            this.MenuStrip_help.ForeColor = SystemColors.ControlText;
            this.MenuStrip_help.Name = "MenuStrip_help";
            this.MenuStrip_help.Click += new EventHandler(this.help_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.ForeColor = SystemColors.ActiveCaptionText;
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            resources.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
            // 
            // MenuStrip_visitWebsite
            // 
            resources.ApplyResources(this.MenuStrip_visitWebsite, "MenuStrip_visitWebsite");
            this.MenuStrip_visitWebsite.ForeColor = SystemColors.ControlText;
            this.MenuStrip_visitWebsite.Image = PrinoVex.Product.BKFRepair.Properties.Resources.buy;
            this.MenuStrip_visitWebsite.Name = "MenuStrip_visitWebsite";
            this.MenuStrip_visitWebsite.Click += new EventHandler(this.visitWebsite_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // MenuStrip_Exit
            // 
            this.MenuStrip_Exit.ForeColor = SystemColors.ControlText;
            this.MenuStrip_Exit.Image = PrinoVex.Product.BKFRepair.Properties.Resources.Exit;
            resources.ApplyResources(this.MenuStrip_Exit, "MenuStrip_Exit");
            this.MenuStrip_Exit.Name = "MenuStrip_Exit";
            this.MenuStrip_Exit.Click += new EventHandler(this.exit_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            resources.ApplyResources(this.toolStripSeparator10, "toolStripSeparator10");
            // 
            // MenuStrip_Support
            // 
            this.MenuStrip_Support.ForeColor = SystemColors.ControlText;
            this.MenuStrip_Support.Image = PrinoVex.Product.BKFRepair.Properties.Resources.support;
            resources.ApplyResources(this.MenuStrip_Support, "MenuStrip_Support");
            this.MenuStrip_Support.Name = "MenuStrip_Support";
            this.MenuStrip_Support.Click += new EventHandler(this.support_Click);
            // 
            // ImageList_TreeView
            // 
            this.ImageList_TreeView.ImageStream = ((ImageListStreamer)(resources.GetObject("ImageList_TreeView.ImageStream")));
            this.ImageList_TreeView.TransparentColor = Color.Transparent;
            this.ImageList_TreeView.Images.SetKeyName(0, "OpenFile.ico");
            this.ImageList_TreeView.Images.SetKeyName(1, "lock.ico");
            this.ImageList_TreeView.Images.SetKeyName(2, "FOLDER.ICO");
            this.ImageList_TreeView.Images.SetKeyName(3, "Visit-Website.ico");
            this.ImageList_TreeView.Images.SetKeyName(4, "About.ico");
            this.ImageList_TreeView.Images.SetKeyName(5, "Add-Cart.ico");
            this.ImageList_TreeView.Images.SetKeyName(6, "Email-Attach.ico");
            this.ImageList_TreeView.Images.SetKeyName(7, "Exit.ico");
            this.ImageList_TreeView.Images.SetKeyName(8, "Files.ico");
            this.ImageList_TreeView.Images.SetKeyName(9, "Folder.ico");
            this.ImageList_TreeView.Images.SetKeyName(10, "help.ico");
            this.ImageList_TreeView.Images.SetKeyName(11, "Open-BKF.ico");
            this.ImageList_TreeView.Images.SetKeyName(12, "Open-Catalog.ico");
            this.ImageList_TreeView.Images.SetKeyName(13, "Remove-Cart.ico");
            this.ImageList_TreeView.Images.SetKeyName(14, "Save.ico");
            this.ImageList_TreeView.Images.SetKeyName(15, "Save-Compressed.ico");
            this.ImageList_TreeView.Images.SetKeyName(16, "Settings.ico");
            this.ImageList_TreeView.Images.SetKeyName(17, "Stop.ico");
            this.ImageList_TreeView.Images.SetKeyName(18, "Tutorial.ico");
            // 
            // ContextMenu_GridPopup
            // 
            this.ContextMenu_GridPopup.Items.AddRange(new ToolStripItem[] {
            this.ContextMenu_ExtractFileGridPopup});
            this.ContextMenu_GridPopup.Name = "gridPopup";
            resources.ApplyResources(this.ContextMenu_GridPopup, "ContextMenu_GridPopup");
            // 
            // ContextMenu_ExtractFileGridPopup
            // 
            this.ContextMenu_ExtractFileGridPopup.BackColor = SystemColors.Info;
            resources.ApplyResources(this.ContextMenu_ExtractFileGridPopup, "ContextMenu_ExtractFileGridPopup");
            this.ContextMenu_ExtractFileGridPopup.Name = "ContextMenu_ExtractFileGridPopup";
            this.ContextMenu_ExtractFileGridPopup.Click += new EventHandler(this.gridPopupSave_Click);
            // 
            // ImageList_Application
            // 
            this.ImageList_Application.ImageStream = ((ImageListStreamer)(resources.GetObject("ImageList_Application.ImageStream")));
            this.ImageList_Application.TransparentColor = Color.Transparent;
            this.ImageList_Application.Images.SetKeyName(0, "Load.ico");
            this.ImageList_Application.Images.SetKeyName(1, "Close-2.ico");
            this.ImageList_Application.Images.SetKeyName(2, "Disk.ico");
            this.ImageList_Application.Images.SetKeyName(3, "Machine.ICO");
            this.ImageList_Application.Images.SetKeyName(4, "Open-2.ico");
            this.ImageList_Application.Images.SetKeyName(5, "tape.ico");
            // 
            // Icons_Tree
            // 
            this.Icons_Tree.ImageStream = ((ImageListStreamer)(resources.GetObject("Icons_Tree.ImageStream")));
            this.Icons_Tree.TransparentColor = Color.Transparent;
            this.Icons_Tree.Images.SetKeyName(0, "");
            this.Icons_Tree.Images.SetKeyName(1, "New-OpenFolder.ico");
            this.Icons_Tree.Images.SetKeyName(2, "");
            this.Icons_Tree.Images.SetKeyName(3, "New-CloseFolder.ico");
            this.Icons_Tree.Images.SetKeyName(4, "");
            this.Icons_Tree.Images.SetKeyName(5, "Compressed.ico");
            // 
            // ContextMenu_TreePopup
            // 
            this.ContextMenu_TreePopup.Items.AddRange(new ToolStripItem[] {
            this.ContextMenu_ExtractFolderTreeNode});
            this.ContextMenu_TreePopup.Name = "treePopup";
            resources.ApplyResources(this.ContextMenu_TreePopup, "ContextMenu_TreePopup");
            // 
            // ContextMenu_ExtractFolderTreeNode
            // 
            this.ContextMenu_ExtractFolderTreeNode.BackColor = SystemColors.Info;
            resources.ApplyResources(this.ContextMenu_ExtractFolderTreeNode, "ContextMenu_ExtractFolderTreeNode");
            this.ContextMenu_ExtractFolderTreeNode.Name = "ContextMenu_ExtractFolderTreeNode";
            this.ContextMenu_ExtractFolderTreeNode.Click += new EventHandler(this.saveNodeTreePopup_Click);
            // 
            // aboutMenu
            // 
            this.aboutMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.MenuItem_About,
            this.MenuItem_Contents,
            this.MenuItem_ViewWebsite,
            this.reActivateLicenseToolStripMenuItem});
            resources.ApplyResources(this.aboutMenu, "aboutMenu");
            this.aboutMenu.Name = "aboutMenu";
            // 
            // MenuItem_About
            // 
            this.MenuItem_About.BackColor = Color.White;
            resources.ApplyResources(this.MenuItem_About, "MenuItem_About");
            this.MenuItem_About.Name = "MenuItem_About";
            this.MenuItem_About.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // MenuItem_Contents
            // 
            this.MenuItem_Contents.BackColor = Color.White;
            resources.ApplyResources(this.MenuItem_Contents, "MenuItem_Contents");
            this.MenuItem_Contents.Image = PrinoVex.Product.BKFRepair.Properties.Resources.Help;
            this.MenuItem_Contents.Name = "MenuItem_Contents";
            this.MenuItem_Contents.Click += new EventHandler(this.tutorialsToolStripMenuItem_Click);
            // 
            // MenuItem_ViewWebsite
            // 
            this.MenuItem_ViewWebsite.BackColor = Color.White;
            resources.ApplyResources(this.MenuItem_ViewWebsite, "MenuItem_ViewWebsite");
            this.MenuItem_ViewWebsite.Image = PrinoVex.Product.BKFRepair.Properties.Resources.buy;
            this.MenuItem_ViewWebsite.Name = "MenuItem_ViewWebsite";
            this.MenuItem_ViewWebsite.Click += new EventHandler(this.visitWebsiteToolStripMenuItem_Click);
            // 
            // reActivateLicenseToolStripMenuItem
            // 
            resources.ApplyResources(this.reActivateLicenseToolStripMenuItem, "reActivateLicenseToolStripMenuItem");
            this.reActivateLicenseToolStripMenuItem.Name = "reActivateLicenseToolStripMenuItem";
            this.reActivateLicenseToolStripMenuItem.Click += new EventHandler(this.reActivateLicenseToolStripMenuItem_Click);
            // 
            // activateProductToolStripMenuItem
            // 
            this.activateProductToolStripMenuItem.Name = "activateProductToolStripMenuItem";
            resources.ApplyResources(this.activateProductToolStripMenuItem, "activateProductToolStripMenuItem");
            // 
            // Menu_MainBKFManager
            // 
            this.Menu_MainBKFManager.BackColor = SystemColors.GradientInactiveCaption;
            resources.ApplyResources(this.Menu_MainBKFManager, "Menu_MainBKFManager");
            this.Menu_MainBKFManager.Items.AddRange(new ToolStripItem[] {
            this.actionMenu,
            this.aboutMenu});
            this.Menu_MainBKFManager.Name = "Menu_MainBKFManager";
            // 
            // actionMenu
            // 
            this.actionMenu.Dock = DockStyle.Top;
            this.actionMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.MenuItem_Load,
            this.MenuItem_Extract,
            this.MenuItem_Close,
            this.exitToolStripMenuItem});
            this.actionMenu.Name = "actionMenu";
            resources.ApplyResources(this.actionMenu, "actionMenu");
            // 
            // MenuItem_Load
            // 
            this.MenuItem_Load.BackColor = SystemColors.ButtonHighlight;
            resources.ApplyResources(this.MenuItem_Load, "MenuItem_Load");
            this.MenuItem_Load.Name = "MenuItem_Load";
            this.MenuItem_Load.Click += new EventHandler(this.openToolStripMenuItem_Click);
            // 
            // MenuItem_Extract
            // 
            this.MenuItem_Extract.BackColor = SystemColors.ButtonHighlight;
            resources.ApplyResources(this.MenuItem_Extract, "MenuItem_Extract");
            this.MenuItem_Extract.Name = "MenuItem_Extract";
            this.MenuItem_Extract.Click += new EventHandler(this.menuSave_Click);
            // 
            // MenuItem_Close
            // 
            this.MenuItem_Close.BackColor = SystemColors.ButtonHighlight;
            resources.ApplyResources(this.MenuItem_Close, "MenuItem_Close");
            this.MenuItem_Close.Image = PrinoVex.Product.BKFRepair.Properties.Resources.Close1;
            this.MenuItem_Close.Name = "MenuItem_Close";
            this.MenuItem_Close.Click += new EventHandler(this.menuClose_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.BackColor = SystemColors.ButtonHighlight;
            this.exitToolStripMenuItem.Image = PrinoVex.Product.BKFRepair.Properties.Resources.Exit;
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // ContextMenu_TreeRootPopup
            // 
            resources.ApplyResources(this.ContextMenu_TreeRootPopup, "ContextMenu_TreeRootPopup");
            this.ContextMenu_TreeRootPopup.Items.AddRange(new ToolStripItem[] {
            this.ContextMenu_CloseRoot,
            this.ContextMenu_ExtractRootPopup});
            this.ContextMenu_TreeRootPopup.Name = "treeRootLevelPopup";
            // 
            // ContextMenu_CloseRoot
            // 
            this.ContextMenu_CloseRoot.BackColor = SystemColors.Info;
            resources.ApplyResources(this.ContextMenu_CloseRoot, "ContextMenu_CloseRoot");
            this.ContextMenu_CloseRoot.Name = "ContextMenu_CloseRoot";
            this.ContextMenu_CloseRoot.Click += new EventHandler(this.closeRootPopup_Click);
            // 
            // ContextMenu_ExtractRootPopup
            // 
            this.ContextMenu_ExtractRootPopup.BackColor = SystemColors.Info;
            resources.ApplyResources(this.ContextMenu_ExtractRootPopup, "ContextMenu_ExtractRootPopup");
            this.ContextMenu_ExtractRootPopup.Name = "ContextMenu_ExtractRootPopup";
            this.ContextMenu_ExtractRootPopup.Click += new EventHandler(this.saveBackupRootPopup_Click);
            // 
            // Icons_Tools
            // 
            this.Icons_Tools.ImageStream = ((ImageListStreamer)(resources.GetObject("Icons_Tools.ImageStream")));
            this.Icons_Tools.TransparentColor = Color.Transparent;
            this.Icons_Tools.Images.SetKeyName(0, "Visit-Website.ico");
            this.Icons_Tools.Images.SetKeyName(1, "BKF.ico");
            this.Icons_Tools.Images.SetKeyName(2, "Closed-Folder.ico");
            this.Icons_Tools.Images.SetKeyName(3, "Compressed.ico");
            this.Icons_Tools.Images.SetKeyName(4, "Contents.ico");
            this.Icons_Tools.Images.SetKeyName(5, "Disk.ico");
            this.Icons_Tools.Images.SetKeyName(6, "Email.ico");
            this.Icons_Tools.Images.SetKeyName(7, "File.ico");
            this.Icons_Tools.Images.SetKeyName(8, "Folder.ico");
            this.Icons_Tools.Images.SetKeyName(9, "Open.ico");
            this.Icons_Tools.Images.SetKeyName(10, "Open-Catalog.ico");
            this.Icons_Tools.Images.SetKeyName(11, "Save.ico");
            this.Icons_Tools.Images.SetKeyName(12, "Save-All.ico");
            this.Icons_Tools.Images.SetKeyName(13, "Save-Catalog.ico");
            this.Icons_Tools.Images.SetKeyName(14, "Search.ico");
            this.Icons_Tools.Images.SetKeyName(15, "Settings.ico");
            this.Icons_Tools.Images.SetKeyName(16, "TapeVolume.ico");
            // 
            // ContextMenu_BKFFile
            // 
            resources.ApplyResources(this.ContextMenu_BKFFile, "ContextMenu_BKFFile");
            this.ContextMenu_BKFFile.Items.AddRange(new ToolStripItem[] {
            this.ContextMenu_OpenBKFFilePopup,
            this.ContextMenu_RemoveBKFFilePopup});
            this.ContextMenu_BKFFile.Name = "bkfFileMenu";
            this.ContextMenu_BKFFile.Opening += new CancelEventHandler(this.ContextMenu_BKFFile_Opening);
            // 
            // ContextMenu_OpenBKFFilePopup
            // 
            this.ContextMenu_OpenBKFFilePopup.BackColor = SystemColors.Info;
            this.ContextMenu_OpenBKFFilePopup.Name = "ContextMenu_OpenBKFFilePopup";
            resources.ApplyResources(this.ContextMenu_OpenBKFFilePopup, "ContextMenu_OpenBKFFilePopup");
            this.ContextMenu_OpenBKFFilePopup.Click += new EventHandler(this.bkfFileMenu_OpenBkfFile_Click);
            // 
            // ContextMenu_RemoveBKFFilePopup
            // 
            this.ContextMenu_RemoveBKFFilePopup.BackColor = SystemColors.Info;
            this.ContextMenu_RemoveBKFFilePopup.Name = "ContextMenu_RemoveBKFFilePopup";
            resources.ApplyResources(this.ContextMenu_RemoveBKFFilePopup, "ContextMenu_RemoveBKFFilePopup");
            this.ContextMenu_RemoveBKFFilePopup.Click += new EventHandler(this.ContextMenu_RemoveBKFFilePopup_Click);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // lblBytesread
            // 
            resources.ApplyResources(this.lblBytesread, "lblBytesread");
            this.lblBytesread.BackColor = Color.SeaGreen;
            this.lblBytesread.BorderStyle = BorderStyle.FixedSingle;
            this.lblBytesread.ForeColor = Color.White;
            this.lblBytesread.Name = "lblBytesread";
            // 
            // lblFilealreadyPresentError
            // 
            resources.ApplyResources(this.lblFilealreadyPresentError, "lblFilealreadyPresentError");
            this.lblFilealreadyPresentError.Name = "lblFilealreadyPresentError";
            // 
            // lblApplicationName
            // 
            resources.ApplyResources(this.lblApplicationName, "lblApplicationName");
            this.lblApplicationName.Name = "lblApplicationName";
            // 
            // lblTreeSelectErrorMessage
            // 
            resources.ApplyResources(this.lblTreeSelectErrorMessage, "lblTreeSelectErrorMessage");
            this.lblTreeSelectErrorMessage.Name = "lblTreeSelectErrorMessage";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ToolStrip_MainActionsTools);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // panel2
            // 
            this.panel2.BackColor = Color.White;
            this.panel2.Controls.Add(this.tableLayoutPanel1);
            this.panel2.Controls.Add(this.PanelSplitter);
            this.panel2.Controls.Add(this.GroupBox_Explore);
            this.panel2.Controls.Add(this.statusPanel);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.label4);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.GroupBox_FileView, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // GroupBox_FileView
            // 
            this.GroupBox_FileView.BackColor = Color.White;
            this.GroupBox_FileView.Controls.Add(this.tableLayoutPanel3);
            this.GroupBox_FileView.Controls.Add(this.lblMessage);
            resources.ApplyResources(this.GroupBox_FileView, "GroupBox_FileView");
            this.GroupBox_FileView.ForeColor = SystemColors.HotTrack;
            this.GroupBox_FileView.Name = "GroupBox_FileView";
            this.GroupBox_FileView.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.FileGridView, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.panelPath, 0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // FileGridView
            // 
            this.FileGridView.AllowUserToAddRows = false;
            this.FileGridView.AllowUserToDeleteRows = false;
            this.FileGridView.AllowUserToOrderColumns = true;
            alternatingCellStyle.BackColor = Color.FromArgb(255, 255, 192);
            alternatingCellStyle.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            alternatingCellStyle.ForeColor = Color.Black;
            this.FileGridView.AlternatingRowsDefaultCellStyle = alternatingCellStyle;
            this.FileGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.FileGridView.BackgroundColor = Color.White;
            this.FileGridView.BorderStyle = BorderStyle.None;
            headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerCellStyle.BackColor = SystemColors.MenuHighlight;
            headerCellStyle.Font = new Font("Verdana", 8.25F);
            headerCellStyle.ForeColor = SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = SystemColors.Info;
            headerCellStyle.SelectionForeColor = SystemColors.HighlightText;
            headerCellStyle.WrapMode = DataGridViewTriState.True;
            this.FileGridView.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.FileGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.FileGridView.ContextMenuStrip = this.ContextMenu_GridPopup;
            resources.ApplyResources(this.FileGridView, "FileGridView");
            this.FileGridView.GridColor = SystemColors.MenuHighlight;
            this.FileGridView.Name = "FileGridView";
            this.FileGridView.ReadOnly = true;
            this.FileGridView.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.FileGridView.RowHeadersVisible = false;
            this.FileGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // 
            // panelPath
            // 
            this.panelPath.BackColor = Color.White;
            this.panelPath.Controls.Add(this.lblSelectedPath);
            this.panelPath.Controls.Add(this.lblPath);
            resources.ApplyResources(this.panelPath, "panelPath");
            this.panelPath.Name = "panelPath";
            // 
            // lblSelectedPath
            // 
            resources.ApplyResources(this.lblSelectedPath, "lblSelectedPath");
            this.lblSelectedPath.Name = "lblSelectedPath";
            // 
            // lblPath
            // 
            resources.ApplyResources(this.lblPath, "lblPath");
            this.lblPath.Name = "lblPath";
            // 
            // lblMessage
            // 
            resources.ApplyResources(this.lblMessage, "lblMessage");
            this.lblMessage.BackColor = SystemColors.ControlText;
            this.lblMessage.ForeColor = Color.LightGoldenrodYellow;
            this.lblMessage.Name = "lblMessage";
            // 
            // PanelSplitter
            // 
            this.PanelSplitter.BackColor = Color.White;
            resources.ApplyResources(this.PanelSplitter, "PanelSplitter");
            this.PanelSplitter.Name = "PanelSplitter";
            this.PanelSplitter.TabStop = false;
            // 
            // GroupBox_Explore
            // 
            this.GroupBox_Explore.BackColor = Color.White;
            this.GroupBox_Explore.Controls.Add(this.tvBackupFolderHierarchy);
            resources.ApplyResources(this.GroupBox_Explore, "GroupBox_Explore");
            this.GroupBox_Explore.ForeColor = SystemColors.HotTrack;
            this.GroupBox_Explore.Name = "GroupBox_Explore";
            this.GroupBox_Explore.TabStop = false;
            // 
            // tvBackupFolderHierarchy
            // 
            this.tvBackupFolderHierarchy.BackColor = Color.White;
            this.tvBackupFolderHierarchy.BorderStyle = BorderStyle.None;
            this.tvBackupFolderHierarchy.CheckBoxes = true;
            resources.ApplyResources(this.tvBackupFolderHierarchy, "tvBackupFolderHierarchy");
            this.tvBackupFolderHierarchy.ForeColor = SystemColors.HotTrack;
            this.tvBackupFolderHierarchy.ImageList = this.ImageList_Application;
            this.tvBackupFolderHierarchy.Name = "tvBackupFolderHierarchy";
            this.tvBackupFolderHierarchy.AfterSelect += new TreeViewEventHandler(this.tvBackupFolderHierarchy_AfterSelect);
            // 
            // statusPanel
            // 
            this.statusPanel.BackColor = SystemColors.MenuHighlight;
            this.statusPanel.Controls.Add(this.tableLayoutPanel2);
            resources.ApplyResources(this.statusPanel, "statusPanel");
            this.statusPanel.Name = "statusPanel";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.BackColor = Color.White;
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.lblProgress, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.loadProgress, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnStop, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.label1, 2, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // lblProgress
            // 
            resources.ApplyResources(this.lblProgress, "lblProgress");
            this.lblProgress.BackColor = Color.FromArgb(255, 255, 192);
            this.lblProgress.BorderStyle = BorderStyle.FixedSingle;
            this.lblProgress.ForeColor = SystemColors.ControlText;
            this.lblProgress.Name = "lblProgress";
            // 
            // loadProgress
            // 
            resources.ApplyResources(this.loadProgress, "loadProgress");
            this.loadProgress.Name = "loadProgress";
            // 
            // btnStop
            // 
            resources.ApplyResources(this.btnStop, "btnStop");
            this.btnStop.Name = "btnStop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = Color.SeaGreen;
            this.label1.BorderStyle = BorderStyle.FixedSingle;
            this.label1.ForeColor = Color.White;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // BKFRepair
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ActiveCaptionText;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.Menu_MainBKFManager);
            this.MainMenuStrip = this.Menu_MainBKFManager;
            this.Name = "BKFRepair";
            this.Load += new EventHandler(this.BackupManager_Load);
            this.FormClosing += new FormClosingEventHandler(this.BackupManager_FormClose);
            this.ToolStrip_MainActionsTools.ResumeLayout(false);
            this.ToolStrip_MainActionsTools.PerformLayout();
            this.ContextMenu_GridPopup.ResumeLayout(false);
            this.ContextMenu_TreePopup.ResumeLayout(false);
            this.Menu_MainBKFManager.ResumeLayout(false);
            this.Menu_MainBKFManager.PerformLayout();
            this.ContextMenu_TreeRootPopup.ResumeLayout(false);
            this.ContextMenu_BKFFile.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.GroupBox_FileView.ResumeLayout(false);
            this.GroupBox_FileView.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            ((ISupportInitialize)(this.FileGridView)).EndInit();
            this.panelPath.ResumeLayout(false);
            this.panelPath.PerformLayout();
            this.GroupBox_Explore.ResumeLayout(false);
            this.statusPanel.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
