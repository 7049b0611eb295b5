/*
 * Builds a tree of TapesSection nodes (tape, sets, volumes, folders, files) from an NTBackup file
 * and reports counts and progress to subscribers as nodes are added. Open creates the
 * NTBackupStream and sets TotalSize; it has to run before ReadBKFFile, and the filename
 * constructor calls it. ReadBKFFile reads the header and filemark blocks and calls f_AnalysingSet
 * to collect offsets of accepted SSET signatures. It then finds the earliest known block signature
 * in the file and walks it one segment per SSETList entry, reading blocks and attaching each under
 * the current set, volume and folder. When a block arrives before its parent, placeholder
 * "Recovered" nodes give it one.
 */
using log4net;
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using BKFLibrary;


namespace PrinoVex.Product.BKFRepair
{
    public class BKFFile
    {
        /// <summary>
        /// Compared with the four-byte words just before and just after an SSET signature when
        /// f_AnalysingSet decides whether to keep a candidate offset.
        /// </summary>
        private const ulong SPAD_ID = 0x44415053;

        /// <summary>
        /// Stream position after the most recent block; it is the numerator of the percentage,
        /// position / length * 100.
        /// </summary>
        private long mLastPos;
        /// <summary>
        /// One hundredth of the stream length, set by Open; for a 250,000,000-byte file it is
        /// 2,500,000.
        /// </summary>
        private long mIncrement;
        /// <summary>
        /// Set by CancelRead and cleared at the start of ReadBKFFile; the block loop tests it
        /// before reading each block.
        /// </summary>
        private bool mCancel;
        /// <summary>
        /// Zero-based set counter: it builds the names "Set-N" and "Recovered SetN", is passed to
        /// SetCountChange before it is incremented, and ReadBKFFile does not reset it.
        /// </summary>
        private int setCount;
        ManualResetEvent objReset;
        /// <summary>
        /// Reader created by Open; every read, seek and peek in this class goes through it or its
        /// BaseStream.
        /// </summary>
        NTBackupStream mStream;

        /// <summary>
        /// Taken from the header descriptor block when the file starts with one, and copied onto
        /// nodes as ReadBKFFile creates them.
        /// </summary>
        public string MediaName;
        public string MediaDescription;
        public string NTBackupVersion;
        /// <summary>
        /// The header's media date; stays at the default DateTime when the first block is not a
        /// header descriptor.
        /// </summary>
        public DateTime MediaCreatedOn;
        /// <summary>
        /// Overwritten by the user name of each set block read, so after a read it holds the last
        /// set's value.
        /// </summary>
        public string MediaCreatedBy;
        public string DisplayMediaName;
        /// <summary>
        /// Boxed stream offsets that start the segments ReadBKFFile walks: long offsets added by
        /// the scans, plus TotalSize as a ulong end marker. The ssetArray handler replaces the
        /// whole list.
        /// </summary>
        public ArrayList SSETList;

        /// <summary>
        /// Running totals passed to the matching count delegates; they start at zero with the
        /// object and ReadBKFFile only increments them.
        /// </summary>
        public int VolumeCount;
        public int FolderCount;
        public int FileCount;
        private bool m_StopLoading = false;

        /// <summary>
        /// Length of the stream in bytes, set by Open; both scans and the block walk stop at this
        /// offset.
        /// </summary>
        public ulong TotalSize;
        /// <summary>
        /// Offset reached so far; the loops compare it with TotalSize and it is passed along with
        /// progress reports.
        /// </summary>
        public ulong TotalDone;

        /// <summary>
        /// -1 turns partial scanning off; a positive value is the percentage at which ReadBKFFile
        /// stops, so 25 stops the walk once position / length reaches 25%.
        /// </summary>
        private int m_PartialScanValue = -1;

        /// <summary>
        /// Checked after each block. The default branch of the block switch sets it when an
        /// unlisted block type turns up, which ends the walk; callers may also set it to stop.
        /// </summary>
        public bool StopLoading
        {
            get { return m_StopLoading; }
            set { this.m_StopLoading = value; }
        }

        public int PartialScanValue
        {
            get { return m_PartialScanValue; }
            set { m_PartialScanValue = value; }
        }

        /// <summary>
        /// Raised after each file node is added and passed the running file total.
        /// </summary>
        public delegate void OnFileCountChange(int fileCount, TapesSection node);

        /// <summary>
        /// Delegate to notify the folder count while loading the database
        /// </summary>
        public delegate void OnFolderCountChange(int folderCount, TapesSection node);

        /// <summary>
        /// Delegate to notify the volume count while loading the database
        /// </summary>
        public delegate void OnVolumeCountChange(int volumeCount, TapesSection node);
        /// <summary>
        /// Delegate to notify the set count while loading the database
        /// </summary>
        public delegate void OnSetCountChange(int volumeCount, TapesSection node);
        /// <summary>
        /// Delegate to notify the when total length and current file is set 
        /// To indicate the GUI to reset the Progress bar 
        /// </summary>
        /// <param name="mode">To set or reset the progress-bar</param>
        public delegate void OnAnalysisingSet(bool mode);

        /// <summary>
        /// These are plain delegate fields, not events. Each is tested for null before it is
        /// invoked, so one left unassigned only skips that notification.
        /// </summary>
        public OnFileCountChange FileCountChange;
        public OnFolderCountChange FolderCountChange;
        public OnVolumeCountChange VolumeCountChange;
        public OnSetCountChange SetCountChange;
        public OnAnalysisingSet AnalysingSet;


        /// <summary>
        /// RefreshUI receives the stream length, ProgressChange receives a percentage plus bytes
        /// done and total, and OnThreadOver receives a replacement set list.
        /// </summary>
        public delegate void OnRefreshUI(long p_size);
        public delegate void ProgressChange(int Progress, ulong TotalDone, ulong TotalSize);
        public delegate void OnThreadOver(ArrayList ssetArray);

        /// <summary>
        /// Leaves the stream unopened, so Open has to be called before ReadBKFFile. Creating a
        /// BKFHelper assigns the static logger that WriteLog uses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BKFFile()
        {
            setCount = 0;
            SSETList = new ArrayList();
            new BKFHelper();
        }

        /// <summary>
        /// Constructor must be used to intialize th BKFFile object
        /// </summary>
        /// <param name="Filename">Filename of the backup file to be read</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BKFFile(string Filename)
        {
            setCount = 0;

            SSETList = new ArrayList();

            // When ssetArray is raised, this handler replaces SSETList with the list the event
            // carries.
            ssetArray += new OnThreadOver(BKFFile_ssetArray);

            // Opens the stream and sets TotalSize, which ReadBKFFile and f_AnalysingSet use as
            // their bound.
            this.Open(Filename);

            // Assigns the static logger that WriteLog uses; the instance itself is not kept.
            new BKFHelper();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void BKFFile_ssetArray(ArrayList ssetArray)
        {
            SSETList = ssetArray;
        }

        /// <summary>
        /// Closes the stream on finalization; Close does nothing if no stream was opened.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~BKFFile()
        {
            Close();
        }

        /// <summary>
        /// To get the current stream
        /// </summary>
        public NTBackupStream Stream
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mStream; }
        }

        /// <summary>
        /// Writes at error level whatever the message is, through the static logger that
        /// BKFHelper's constructor assigns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteLog(string Message)
        {
            BKFHelper.m_objLogFile.Error(Message);
        }

        /// <summary>
        /// Reads forward from the stream's current position in 2 MiB chunks, looking for the ASCII
        /// text SSET, and adds each accepted signature offset to ldata.SSETList in increasing
        /// order. It returns after the final chunk, or when GlobalData.StopProcessing is set. It
        /// swallows any exception, so a failure leaves the list partly filled and the stream
        /// wherever it stopped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void f_AnalysingSet(object p_object)
        {
            try
            {
                ThreadData ldata = (ThreadData)p_object;
                ulong buffLeng = 0;
                int RefreshCount = 0;

                // buffLeng starts at zero but is then set from the stream position, so after the
                // first pass the bound is an absolute offset compared with ldata.TotalSize.
                while (buffLeng < ldata.TotalSize && !GlobalData.StopProcessing)
                {
                    // RefreshUI fires on passes 0, 50, 100 and so on: after a call the counter
                    // runs 1 to 49, and the next increment wraps it to 0.
                    if (RefreshCount == 0)
                    {
                        RefreshUI(ldata.mStream.BaseStream.Length);
                        RefreshCount++;
                    }
                    else
                    {
                        RefreshCount++;
                        RefreshCount %= 50;
                    }

                    byte[] MTFDB;
                    long NewPos;
                    // 2,097,152 bytes (2 MiB) per chunk.
                    long bufBlock = 2097152;

                    // Final-chunk branch, taken when a full chunk would reach within 32 bytes of
                    // the end. It uses the TotalSize field rather than ldata.TotalSize. With
                    // TotalSize 5,000,000 and buffLeng 4,194,304, 4,194,304 + 2,097,152 ≥
                    // 4,999,968, so it reads the last 805,696 bytes and returns.
                    if (buffLeng + (ulong)bufBlock >= TotalSize - 32)
                    {
                        bufBlock = (int)(TotalSize - buffLeng);
                        
                        MTFDB = ldata.mStream.ReadBytes((int)(TotalSize - buffLeng));

                        NewPos = ldata.mStream.BaseStream.Position;

                        // Set past the end of the chunk so that the range checks below fail when
                        // no match is found.
                        long lngSSETIndex = (int)(TotalSize - buffLeng) + 1;
                        // ASCII decoding gives one char per byte (bytes above 127 become '?'), so
                        // a string index equals the byte offset within the chunk.
                        string strBuffer = System.Text.Encoding.ASCII.GetString(MTFDB);

                        long cursorPos = 0;
                        long indexVal = 0;

                        // Repeats while SSET text remains. It also stops once a match was handled
                        // at file offset 0, because cursorPos is then 0.
                        do
                        {
                            if (strBuffer.Contains("SSET"))
                                lngSSETIndex = strBuffer.IndexOf("SSET");

                            // The stream still sits at the chunk end, so a match at index i is
                            // bufBlock - i bytes back. For example, i = 100 in an 805,696-byte
                            // chunk seeks back 805,596.
                            if (lngSSETIndex >= 0 && lngSSETIndex < bufBlock + 1)
                            {
                                ldata.mStream.BaseStream.Seek(-(bufBlock - lngSSETIndex), SeekOrigin.Current);
                                cursorPos = ldata.mStream.BaseStream.Position;

                                // Checks that the four bytes at the match read as the SSET block
                                // type before looking at the words on either side.
                                DataSetBlockType blockType = (DataSetBlockType)ldata.mStream.ReadUInt32();
                                if (blockType == DataSetBlockType.MTF_SSET)
                                {
                                    // Going back 8 from the end of the type word lands 4 bytes
                                    // before the signature. That word becomes OffsetPeriod, and
                                    // the read leaves the reader on the signature again.
                                    ldata.mStream.BaseStream.Seek(-8, SeekOrigin.Current);
                                    ulong OffsetPeriod = ldata.mStream.ReadUInt32();

                                    // Steps over the signature to read the word that follows it.
                                    ldata.mStream.BaseStream.Seek(4, SeekOrigin.Current);
                                    ulong SetBlockType = ldata.mStream.ReadUInt32();

                                    // Keeps the offset if the word before or the word after is 0
                                    // or SPAD_ID. A match is dropped only when the word before is
                                    // non-zero and not SPAD_ID and the word after is also non-zero
                                    // and not SPAD_ID.
                                    if (!(OffsetPeriod != 0 && OffsetPeriod != SPAD_ID && SetBlockType != 0) ||
                                        SetBlockType == SPAD_ID)
                                    {
                                        ldata.SSETList.Add(cursorPos);
                                    }
                                }

                                buffLeng = (ulong)ldata.mStream.BaseStream.Position;
                            }
                            // Overwrites the handled SSET with xxxx so the next IndexOf finds the
                            // following occurrence. It then returns the stream to the chunk end so
                            // the seek-back arithmetic for the next match still holds.
                            if (lngSSETIndex >= 0 && lngSSETIndex < bufBlock + 1)
                            {
                                indexVal = lngSSETIndex + 4;
                                string tmpString = strBuffer.Substring((int)indexVal);
                                strBuffer = strBuffer.Substring(0, (int)indexVal - 4) + "xxxx" + tmpString;
                                ldata.mStream.BaseStream.Position = NewPos;
                            }

                        } while (strBuffer.Contains("SSET") && cursorPos != 0);

                        // This chunk reached the end of the file, so the scan ends here.
                        return;
                    }

                    {
                        // Full-chunk branch: the same search as above, with bufBlock fixed at 2
                        // MiB.
                        MTFDB = ldata.mStream.ReadBytes((int)bufBlock);

                        long NewPosBefPos = ldata.mStream.BaseStream.Position;

                        // Not-found marker, as in the final-chunk branch.
                        long lngSSETIndexBefore = bufBlock + 1;
                        string strBufferBefore = System.Text.Encoding.ASCII.GetString(MTFDB);

                        long cursorPosBefore = 0;
                        long indexValBefore = 0;

                        do
                        {
                            if (strBufferBefore.Contains("SSET"))
                                lngSSETIndexBefore = strBufferBefore.IndexOf("SSET");

                            // Seeks from the chunk end back to the match, as in the final-chunk
                            // branch.
                            if (lngSSETIndexBefore >= 0 && lngSSETIndexBefore < bufBlock + 1)
                            {
                                ldata.mStream.BaseStream.Seek(-(bufBlock - lngSSETIndexBefore), SeekOrigin.Current);
                                cursorPosBefore = ldata.mStream.BaseStream.Position;

                                DataSetBlockType blockType = (DataSetBlockType)ldata.mStream.ReadUInt32();
                                if (blockType == DataSetBlockType.MTF_SSET)
                                {
                                    ldata.mStream.BaseStream.Seek(-8, SeekOrigin.Current);
                                    ulong OffsetPeriod = ldata.mStream.ReadUInt32();

                                    ldata.mStream.BaseStream.Seek(4, SeekOrigin.Current);
                                    ulong SetBlockType = ldata.mStream.ReadUInt32();

                                    // Same acceptance rule as the final-chunk branch.
                                    if (!(OffsetPeriod != 0 && OffsetPeriod != SPAD_ID && SetBlockType != 0) ||
                                        SetBlockType == SPAD_ID)
                                    {
                                        ldata.SSETList.Add(cursorPosBefore);
                                    }

                                }
                            }
                            // Masks the match and restores the chunk-end position; buffLeng is
                            // only updated after the loop here.
                            if (lngSSETIndexBefore >= 0 && lngSSETIndexBefore < bufBlock + 1)
                            {
                                indexValBefore = lngSSETIndexBefore + 4;
                                string tmpString = strBufferBefore.Substring((int)indexValBefore);
                                strBufferBefore = strBufferBefore.Substring(0, (int)indexValBefore - 4) + "xxxx" + tmpString;
                                ldata.mStream.BaseStream.Position = NewPosBefPos;
                            }

                        } while (strBufferBefore.Contains("SSET") && cursorPosBefore != 0);
                    }

                    // After the matches the stream is back at the chunk end, so the next pass
                    // reads the following 2 MiB with no overlap.
                    buffLeng = (ulong)ldata.mStream.BaseStream.Position;
                }
            }
            catch (Exception p_exception)
            {
            }
        }


        /// <summary>
        /// Builds and returns the node tree for the file. It returns null if handling a read block
        /// throws; blocks that fail to read are logged and skipped instead. Everything, including
        /// the set scan, runs on the calling thread. Open must have set mStream and TotalSize
        /// first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TapesSection ReadBKFFile()
        {
            GlobalData.Corrupted = false;

            int percentDone = 0;
            WriteLog("   ReadBKFFile started");
            FilemarkBlock Filemark = null;
            HeaderDescriptorBlock headerBlock = null;
            mCancel = false;

            // The first block decides the tape name: a header descriptor supplies the media name
            // and date, while a filemark means the file has no header.
            object Block = mStream.ReadDBLK();
            bool notHeaderDescriptor = false;

            // Block types are matched by the text of the type name, so any class whose name
            // contains that text also matches.
            if (Block.GetType().ToString().Contains("HeaderDescriptorBlock"))
            {
                headerBlock = (HeaderDescriptorBlock)Block;
                DisplayMediaName = headerBlock.MediaName;

                MediaName = headerBlock.MediaName;
                MediaCreatedOn = headerBlock.MediaDate;
            }
            else if (Block.GetType().ToString().Contains("FilemarkBlock"))
            {
                Filemark = (FilemarkBlock)Block;
                notHeaderDescriptor = true;
            }
            // After a header, the next block is read as the expected filemark; if it is something
            // else it is read and discarded.
            if (!notHeaderDescriptor)
            {
                Block = mStream.ReadDBLK();
                if (Block.GetType().ToString().Contains("FilemarkBlock"))
                    Filemark = (FilemarkBlock)Block;
            }

            TapesSection tape = null;
            // Without a header descriptor, the root is named Recovered Tape.
            if (headerBlock == null)
                tape = new TapesSection("Recovered Tape", DataSetType.Root, 0);
            else
                tape = new TapesSection(headerBlock.MediaName, DataSetType.Root, 0);

            TapesSection volume = null;
            TapesSection folder = null;
            TapesSection currentSet = null;
            // Kept so the position after the header blocks can be restored once the set scan has
            // moved the stream.
            long lastPos = mStream.BaseStream.Position;

            // AnalysingSet(true) and AnalysingSet(false) bracket the scan so a UI can switch its
            // progress display.
            if (AnalysingSet != null)
            {
                AnalysingSet(true);
            }

            // Call function that seperately analyze the sset blocks
            ThreadData cthreadData = new ThreadData(TotalSize, mStream, SSETList);

            // The set scan starts reading at lastPos, so signatures before the end of the header
            // blocks are not collected.
            f_AnalysingSet(cthreadData);
            if (AnalysingSet != null)
                AnalysingSet(false);

            // Restores the stream and the progress counter to where header reading ended.
            mStream.BaseStream.Position = lastPos;
            TotalDone = (ulong)lastPos;

            DataSetBlockType blockType = DataSetBlockType.MTF_SSET;

            TapesSection newNode = null;
            TapeBlockData blockData = new TapeBlockData();

            WriteLog("TotalSize::" + TotalSize.ToString());

            // Forwards the stream's own percent reports to OnProgressChange.
            mStream.PercentDone +=
                new NTBackupStream.OnPercentDone(mStream_PercentDone);

            // End marker, so the last set's segment runs up to TotalSize. It is boxed as ulong,
            // unlike the long offsets, and the type test in the main walk allows for that.
            SSETList.Add(TotalSize);

            int loopcount = 0;

            DataSetBlockType firstBlockType = DataSetBlockType.MTF_SSET;
            bool foundBlock = false;

            // First pass from offset 0 finds the earliest DIRB, VOLB, ETED or SSET text, so blocks
            // that come before the first accepted set are read as well.
            mStream.BaseStream.Seek(0, SeekOrigin.Begin);
            // Check for the folders and files if the batch process runs.
            while (TotalDone < TotalSize)
            {
                byte[] MTFDB = null;                
                Int32 curIndex;

                // Reads 1 MiB chunks; near the end the request grows to the whole stream length.
                long bufBlock = 1048576;

                if ((long)TotalDone < mStream.BaseStream.Length - bufBlock)
                    MTFDB = new byte[bufBlock];
                else
                {
                    MTFDB = new byte[mStream.BaseStream.Length];
                    bufBlock = mStream.BaseStream.Length;
                }

                // bufBlock + 1 means nothing has been found yet; each signature found below lowers
                // it to the smallest index seen.
                curIndex = Convert.ToInt32(bufBlock + 1);
                MTFDB = mStream.ReadBytes((int)bufBlock);

                string strBuffer = System.Text.Encoding.ASCII.GetString(MTFDB);
                long bufferEnd = mStream.BaseStream.Position;
                if (strBuffer.Contains("DIRB"))
                {

                    // DIRB is checked first, so it sets the type outright; a later signature
                    // replaces it only if it occurs earlier in the chunk, e.g. DIRB at 500 and
                    // SSET at 200 leave curIndex 200 and MTF_SSET.
                    curIndex = strBuffer.IndexOf("DIRB");
                    mStream.BaseStream.Position = bufferEnd;
                    mStream.BaseStream.Seek(-(bufBlock - curIndex), SeekOrigin.Current);
                    try
                    {
                        firstBlockType = DataSetBlockType.MTF_DIRB;
                        foundBlock = true;
                    }
                    catch (Exception p_exception)
                    {
                    }
                }

                if (strBuffer.Contains("VOLB"))
                {
                    int vIndex;
                    vIndex = strBuffer.IndexOf("VOLB");
                    mStream.BaseStream.Position = bufferEnd;
                    mStream.BaseStream.Seek(-(bufBlock - vIndex), SeekOrigin.Current);
                    try
                    {
                        if (vIndex < curIndex)
                            firstBlockType = DataSetBlockType.MTF_VOLB;

                        curIndex = Math.Min(curIndex, vIndex);
                        foundBlock = true;
                    }
                    catch (Exception p_exception)
                    {
                    }
                }

                if (strBuffer.Contains("ETED"))
                {
                    int eIndex;
                    eIndex = strBuffer.IndexOf("ETED");
                    mStream.BaseStream.Position = bufferEnd;
                    mStream.BaseStream.Seek(-(bufBlock - eIndex), SeekOrigin.Current);
                    try
                    {
                        // ETED text selects the file block type.
                        if (eIndex < curIndex)
                            firstBlockType = DataSetBlockType.MTF_FILE;

                        curIndex = Math.Min(curIndex, eIndex);
                        foundBlock = true;
                    }
                    catch (Exception p_exception)
                    {
                    }
                }

                if (strBuffer.Contains("SSET"))
                {
                    int sIndex;
                    sIndex = strBuffer.IndexOf("SSET");
                    mStream.BaseStream.Position = bufferEnd;
                    mStream.BaseStream.Seek(-(bufBlock - sIndex), SeekOrigin.Current);
                    try
                    {
                        if (sIndex < curIndex)
                            firstBlockType = DataSetBlockType.MTF_SSET;

                        curIndex = Math.Min(curIndex, sIndex);
                        foundBlock = true;
                    }
                    catch (Exception p_exception)
                    {
                    }
                }


                // Moves to the earliest match and inserts it at the front of SSETList so the walk
                // starts there. If that offset is already in the list, foundBlock is cleared and
                // the walk reads it as an ordinary set.
                if (foundBlock == true)
                {
                    mStream.BaseStream.Position = bufferEnd;
                    mStream.BaseStream.Seek(-(bufBlock - curIndex), SeekOrigin.Current);
                    // ArrayList.Contains compares boxed values with Equals, so the long position
                    // matches the long offsets the scans added.
                    if (!SSETList.Contains(mStream.BaseStream.Position))
                        SSETList.Insert(0, mStream.BaseStream.Position);
                    else
                        foundBlock = false;
                    // Only the first chunk with any match is used; the pass stops there.
                    break;
                }
                // No match in this chunk: the loop continues with the next chunk from the current
                // position.
                TotalDone = (ulong)mStream.BaseStream.Position;
            }


            // Main walk, one outer pass per SSETList entry. With [4096, 1,048,576, TotalSize],
            // pass 0 reads from 4096 until the position reaches 1,048,576, pass 1 reads up to
            // TotalSize, and pass 2 stops at the end marker.
            while ((TotalDone < TotalSize) && (!GlobalData.StopProcessing))
            {
                if (!(loopcount < SSETList.Count))
                {
                    break;
                }
                else
                {
                    mStream.BaseStream.Position = Convert.ToInt64(SSETList[loopcount]);
                    blockType = DataSetBlockType.MTF_SSET;
                }

                // Only the first segment can begin with the non-set block found by the first pass;
                // the flag is then cleared, so later segments start as SSET.
                if (foundBlock == true)
                {
                    blockType = firstBlockType;
                    foundBlock = false;
                }

                mStream.BaseStream.Position = Convert.ToInt64(SSETList[loopcount]);

                bool condition = false;

                // The last entry is the end marker and does not start a segment.
                if (!(loopcount < SSETList.Count - 1))
                    break;

                // Unboxing needs the exact stored type, so the long offsets and the ulong end
                // marker are compared with TotalSize separately.
                if (SSETList[loopcount].GetType().ToString().Equals("System.Int64"))
                {
                    if (!((long)SSETList[loopcount] > (long)TotalSize))
                        condition = true;
                }
                else
                {
                    if (!((ulong)SSETList[loopcount] > TotalSize))
                        condition = true;
                }

                if (condition)
                {
                    // Reads blocks until the next entry's offset, TotalSize, or a CancelRead call.
                    while ((TotalDone < TotalSize) && (!mCancel)
                        && ((ulong)mStream.BaseStream.Position < Convert.ToUInt64(SSETList[loopcount + 1])))
                    {
                        try
                        {
                            try
                            {
                                try
                                {
                                    // blockType was predicted by peeking before this read, and the
                                    // switch below casts the result to the class for that
                                    // predicted type.
                                    blockData = mStream.ReadDBLK();
                                }
                                catch (Exception ex)
                                {
                                    WriteLog(ex.Message);
                                    blockType = mStream.PeekNextBlockType(); // the unreadable block is skipped, not its predecessor read again
                                    continue;
                                }

                                // Cleared so the folder update after DIRB handling only sees a
                                // node made for this block.
                                newNode = null;
                                switch (blockType)
                                {
                                    case DataSetBlockType.MTF_SSET:
                                        {
                                            // The label reads "Set: <number> - <name>", while Name
                                            // becomes the internal "Set-<setCount>".
                                            BODataSetBlock setBlock = (BODataSetBlock)blockData;
                                            MediaCreatedBy = setBlock.UserName;
                                            newNode = tape.AddSet("Set: " + setBlock.DataSetNumber.ToString() +
                                                    " - " + setBlock.DataSetName, blockData.StartPosition);
                                            currentSet = newNode;
                                            WriteLog("MTF_SSET::" + setBlock.DataSetName);

                                            newNode.Name = "Set-" + setCount.ToString();
                                            newNode.MediaName = MediaName;

                                            // SetCountChange gets the zero-based index before the
                                            // increment, whereas the volume, folder and file
                                            // delegates get totals after their increments.
                                            if (SetCountChange != null)
                                                SetCountChange(setCount, newNode);

                                            setCount++;
                                            break;
                                        }
                                    case DataSetBlockType.MTF_VOLB:
                                        {
                                            VolumeBlock volumeBlock = (VolumeBlock)blockData;
                                            // A volume that comes before any set gets a recovered
                                            // set as its parent.
                                            if (currentSet == null)
                                            {
                                                newNode = tape.AddSet("Recovered Set" + setCount.ToString() + " -  ", 0);
                                                currentSet = newNode;
                                                newNode.Name = "Set-" + setCount.ToString();
                                                newNode.MediaName = MediaName;

                                                if (SetCountChange != null)
                                                    SetCountChange(setCount, newNode);

                                                setCount++;
                                            }

                                            // The new volume becomes the parent for folders that
                                            // follow.
                                            newNode = currentSet.AddVolume(volumeBlock.DeviceName + " ",
                                                blockData.StartPosition);
                                            volume = newNode;
                                            newNode.MediaName = MediaName;

                                            WriteLog("Volume::" + volumeBlock.DeviceName);

                                            VolumeCount++;
                                            if (VolumeCountChange != null)
                                                VolumeCountChange(VolumeCount, newNode);

                                            break;
                                        }
                                    case DataSetBlockType.MTF_DIRB:
                                        {
                                            FolderBlock folderBlock = null;
                                            // Blocks that did not decode as FolderBlock are
                                            // ignored, and the current folder stays unchanged.
                                            if (blockData.GetType().ToString().Contains("FolderBlock"))
                                                folderBlock = (FolderBlock)blockData;
                                            else
                                                break;

                                            // The path is held in a PNAM stream rather than in
                                            // DirectoryName.
                                            if ((folderBlock.DIRBAttributes & EDIRBAttributes.DIRB_PATH_IN_STREAM_BIT) != 0)
                                            {
                                                if (volume == null)
                                                    volume = RecoveredVolume(tape, ref currentSet);
                                                // Each PNAM stream adds a folder, and the decoded
                                                // text loses its last character. FolderCount rises
                                                // once per PNAM stream even when neither encoding
                                                // branch runs.
                                                foreach (NTBackupDataStream stream in folderBlock.Streams)
                                                {
                                                    if (stream.Header.StreamID == "PNAM")
                                                    {
                                                        if (folderBlock.StringType == StringCodeType.ANSI)
                                                        {
                                                            ASCIIEncoding path = new ASCIIEncoding();
                                                            string fullpath = path.GetString(stream.Data);
                                                            fullpath = fullpath.Substring(
                                                                0, fullpath.Length - 1);
                                                            newNode = volume.AddFolder(fullpath, blockData.StartPosition);
                                                            newNode.MediaName = MediaName;
                                                        }
                                                        else if (folderBlock.StringType == StringCodeType.Unicode && stream.Data != null)
                                                        {
                                                            UnicodeEncoding path = new UnicodeEncoding();
                                                            string fullpath = path.GetString(stream.Data);
                                                            fullpath = fullpath.Substring(
                                                                0, fullpath.Length - 1);
                                                            newNode = volume.AddFolder(fullpath, blockData.StartPosition);
                                                            newNode.MediaName = MediaName;
                                                        }
                                                        FolderCount++;
                                                        if (FolderCountChange != null)
                                                            if (newNode != null)
                                                                FolderCountChange(FolderCount, newNode);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Creates the same recovered set and volume that
                                                // RecoveredVolume would.
                                                if (currentSet == null)
                                                {
                                                    newNode = tape.AddSet("Recovered Set" + setCount.ToString() + " -  ", 0);
                                                    currentSet = newNode;
                                                    newNode.Name = "Set-" + setCount.ToString();
                                                    newNode.MediaName = MediaName;

                                                    if (SetCountChange != null)
                                                        SetCountChange(setCount, newNode);

                                                    setCount++;
                                                }

                                                if (volume == null)
                                                {
                                                    newNode = currentSet.AddVolume("Recovered Volume " + VolumeCount.ToString() + " ", 0);
                                                    volume = newNode;
                                                    newNode.MediaName = MediaName;

                                                    WriteLog("Volume::Recovered Volume");

                                                    VolumeCount++;
                                                    if (VolumeCountChange != null)
                                                        VolumeCountChange(VolumeCount, newNode);

                                                }
                                                // DirectoryName loses its last character; an empty
                                                // name gives "Recovered Folder N" instead.
                                                if (folderBlock.DirectoryName.Length > 0)
                                                    newNode = volume.AddFolder(folderBlock.DirectoryName.Substring(0,
                                                        folderBlock.DirectoryName.Length - 1), blockData.StartPosition);
                                                else
                                                    newNode = volume.AddFolder("Recovered Folder " + FolderCount.ToString(), blockData.StartPosition);
                                                newNode.MediaName = MediaName;

                                                WriteLog("Folder::" + folderBlock.DirectoryName);

                                                FolderCount++;
                                                if (FolderCountChange != null)
                                                    FolderCountChange(FolderCount, newNode);
                                            }
                                            // A folder created for this block becomes the parent
                                            // of the files that follow.
                                            if (newNode != null)
                                                folder = newNode;

                                            break;
                                        }
                                    case DataSetBlockType.MTF_FILE:
                                        {
                                            FileBlock fileBlock = (FileBlock)blockData;
                                            newNode = null;

                                            // Files with no name, or whose name starts with "true
                                            // " (true followed by a space), add no node.
                                            if (fileBlock.FileName == null || fileBlock.FileName.StartsWith("true "))
                                            {
                                                break;
                                            }


                                            // The name is held in FNAM streams: one file node per
                                            // FNAM stream, with the decoded text used untrimmed.
                                            if ((fileBlock.FileAttributes & EFileAttributes.FILE_NAME_IN_STREAM_BIT) != 0)
                                            {
                                                foreach (NTBackupDataStream stream in fileBlock.Streams)
                                                {
                                                    WriteLog(stream.Header.StreamID);

                                                    if (stream.Header.StreamID == "FNAM")
                                                    {
                                                        if (fileBlock.StringType == StringCodeType.ANSI)
                                                        {
                                                            ASCIIEncoding filename = new ASCIIEncoding();
                                                            string fileName = filename.GetString(stream.Data);

                                                            // A file that comes before any folder gets a
                                                            // "Recovered Dir" folder, and a set and volume are
                                                            // created first if they are missing.
                                                            if (folder == null)
                                                            {
                                                                if (currentSet == null)
                                                                {
                                                                    newNode = tape.AddSet("Recovered Set" + setCount.ToString() + " -  ", 0);
                                                                    currentSet = newNode;
                                                                    newNode.Name = "Set-" + setCount.ToString();
                                                                    newNode.MediaName = MediaName;

                                                                    if (SetCountChange != null)
                                                                        SetCountChange(setCount, newNode);

                                                                    setCount++;
                                                                }

                                                                if (volume == null)
                                                                {
                                                                    newNode = currentSet.AddVolume("Recovered Volume " + VolumeCount.ToString() + " ", 0);
                                                                    volume = newNode;
                                                                    newNode.MediaName = MediaName;

                                                                    WriteLog("Volume::Recovered Volume");

                                                                    VolumeCount++;

                                                                    if (VolumeCountChange != null)
                                                                        VolumeCountChange(VolumeCount, newNode);
                                                                }

                                                                newNode = volume.AddFolder("Recovered Dir "
                                                                + FolderCount.ToString()
                                                                + " ", blockData.StartPosition);
                                                                newNode.MediaName = MediaName;
                                                                folder = newNode;

                                                                WriteLog("Folder::Recovered Dir"
                                                                + FolderCount.ToString());

                                                                FolderCount++;
                                                                if (FolderCountChange != null)
                                                                    FolderCountChange(FolderCount, newNode);
                                                            }

                                                            newNode = folder.AddFile(fileName,
                                                            blockData.StartPosition, fileBlock.DisplayableSize, fileBlock.LastModificationDate);
                                                            newNode.MediaName = MediaName;
                                                            newNode.BackupDate = fileBlock.BackupDate;
                                                            newNode.CreationDate = fileBlock.CreationDate;
                                                            newNode.FileAttributes = fileBlock.FileAttributes;
                                                            newNode.LastAccessDate = fileBlock.LastAccessDate;

                                                            FileCount++;
                                                            if (FileCountChange != null)
                                                                FileCountChange(FileCount, newNode);
                                                        }
                                                        else if (fileBlock.StringType == StringCodeType.Unicode)
                                                        {
                                                            UnicodeEncoding filename = new UnicodeEncoding();
                                                            string fileName = filename.GetString(stream.Data);
                                                            // Same fallback, using RecoveredVolume to supply the
                                                            // set and volume.
                                                            if (folder == null)
                                                            {
                                                                if (volume == null)
                                                                    volume = RecoveredVolume(tape, ref currentSet);
                                                                folder = volume.AddFolder("Recovered Dir " + FolderCount.ToString() + " ", blockData.StartPosition);
                                                                folder.MediaName = MediaName;
                                                                FolderCount++;
                                                                if (FolderCountChange != null)
                                                                    FolderCountChange(FolderCount, folder);
                                                            }
                                                            newNode = folder.AddFile(fileName,
                                                            blockData.StartPosition, fileBlock.DisplayableSize, fileBlock.LastModificationDate);
                                                            newNode.BackupDate = fileBlock.BackupDate;
                                                            newNode.CreationDate = fileBlock.CreationDate;
                                                            newNode.FileAttributes = fileBlock.FileAttributes;
                                                            newNode.LastAccessDate = fileBlock.LastAccessDate;
                                                            newNode.MediaName = MediaName;

                                                            FileCount++;
                                                            if (FileCountChange != null)
                                                                if (newNode != null)
                                                                    FileCountChange(FileCount, newNode);
                                                            
                                                        }
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                // The name comes from FileName directly.
                                                WriteLog("File::" + fileBlock.FileName);

                                                if (folder == null)
                                                {
                                                    if (currentSet == null)
                                                    {
                                                        newNode = tape.AddSet("Recovered Set" + setCount.ToString() + " -  ", 0);
                                                        currentSet = newNode;
                                                        newNode.Name = "Set-" + setCount.ToString();
                                                        newNode.MediaName = MediaName;

                                                        if (SetCountChange != null)
                                                            SetCountChange(setCount, newNode);

                                                        setCount++;
                                                    }

                                                    if (volume == null)
                                                    {
                                                        newNode = currentSet.AddVolume("Recovered Volume ",
                                                            blockData.StartPosition);
                                                        volume = newNode;
                                                        newNode.MediaName = MediaName;

                                                        WriteLog("Volume::Recovered Volume  " + VolumeCount.ToString());

                                                        VolumeCount++;

                                                        if (VolumeCountChange != null)
                                                            VolumeCountChange(VolumeCount, newNode);
                                                    }

                                                    // The fallback folder in this branch is named
                                                    // "Recovered Folder", with no counter.
                                                    folder = volume.AddFolder("Recovered Folder",
                                                        blockData.StartPosition);

                                                    FolderCount++;
                                                    if (FolderCountChange != null)
                                                        if (folder != null)
                                                            FolderCountChange(FolderCount, folder);
                                                }

                                                newNode = folder.AddFile(fileBlock.FileName,
                                                    blockData.StartPosition,
                                                    fileBlock.DisplayableSize, fileBlock.LastModificationDate);

                                                newNode.BackupDate = fileBlock.BackupDate;
                                                newNode.CreationDate = fileBlock.CreationDate;
                                                newNode.FileAttributes = fileBlock.FileAttributes;
                                                newNode.LastAccessDate = fileBlock.LastAccessDate;
                                                newNode.MediaName = MediaName;

                                                FileCount++;
                                                // Progress is refreshed here only when
                                                // FileCountChange is assigned. If StopLoading is
                                                // set, the break leaves just the switch and skips
                                                // this file's notification, and the check after the
                                                // switch then ends the walk.
                                                if (FileCountChange != null)
                                                {

                                                    mLastPos = mStream.BaseStream.Position;
                                                    TotalDone = (ulong)mStream.BaseStream.Position;
                                                    percentDone = (int)(((float)mLastPos / (float)mStream.BaseStream.Length) * 100.0f);
                                                    if ((percentDone >= 0) && (!(percentDone > 100)))
                                                        OnProgressChange(percentDone, TotalDone, TotalSize);

                                                    if (StopLoading)
                                                        break;

                                                    FileCountChange(FileCount, newNode);
                                                }
                                            }
                                            break;

                                        }

                                    // These block types add no node and are passed over.
                                    case DataSetBlockType.MTF_ESPB:
                                    case DataSetBlockType.MTF_TAPE:
                                    case DataSetBlockType.MTF_CFIL:
                                    case DataSetBlockType.MTF_SFMB:
                                    case DataSetBlockType.MTF_EOTM:
                                    case DataSetBlockType.MTF_ESET:
                                        break;

                                    // Any other block type reports 100% and sets StopLoading, so
                                    // the walk ends after this block.
                                    default:
                                        OnProgressChange(100, TotalDone, TotalSize);
                                        StopLoading = true;
                                        break;
                                }

                                // Predicts the next block's type for the next iteration's switch.
                                blockType = mStream.PeekNextBlockType();
                                mLastPos = mStream.BaseStream.Position;
                                TotalDone = (ulong)mStream.BaseStream.Position;

                                // Percentage of the stream length; position 52,428,800 in a
                                // 104,857,600-byte file gives 50.
                                percentDone = (int)(((float)mLastPos / (float)mStream.BaseStream.Length) * 100.0f);

                                WriteLog(mStream.BaseStream.Position.ToString() + "," + blockType.ToString() + "==" + percentDone.ToString());

                                if ((percentDone >= 0) && (!(percentDone > 100)))
                                    OnProgressChange(percentDone, TotalDone, TotalSize);

                                // With PartialScanValue 40, the walk stops after the first block
                                // that brings the position to 40% or more, and the check after the
                                // inner loop also ends the outer walk.
                                if (PartialScanValue > 0)
                                {
                                    if (percentDone >= PartialScanValue)
                                        break;
                                }

                                if (StopLoading)
                                    break;

                            }
                            catch (Exception ex)
                            {
                                // A failure while handling a block that was read discards the
                                // whole tree; the caller gets null.
                                WriteLog(ex.Message);
                                return null;
                            }
                        }
                        finally
                        {
                        }
                    }
                    // Moves on to the next segment's start offset.
                    loopcount++;
                    if (StopLoading || (PartialScanValue > 0 && percentDone >= PartialScanValue))
                        break;
                }
            }
            return tape;
        }

        /// <summary>
        /// The volume for a block that comes before any volume block: a recovered volume, in a recovered set
        /// when no set block came before it either.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private TapesSection RecoveredVolume(TapesSection tape, ref TapesSection currentSet)
        {
            // A set is created and announced only when currentSet is null; the ref parameter hands
            // it back so the caller's current set changes too.
            if (currentSet == null)
            {
                currentSet = tape.AddSet("Recovered Set" + setCount.ToString() + " -  ", 0);
                currentSet.Name = "Set-" + setCount.ToString();
                currentSet.MediaName = MediaName;
                if (SetCountChange != null)
                    SetCountChange(setCount, currentSet);
                setCount++;
            }
            // Adds a new volume on every call; both callers reach this only when their volume is
            // null.
            TapesSection volume = currentSet.AddVolume("Recovered Volume " + VolumeCount.ToString() + " ", 0);
            volume.MediaName = MediaName;
            WriteLog("Volume::Recovered Volume");
            VolumeCount++;
            if (VolumeCountChange != null)
                VolumeCountChange(VolumeCount, volume);
            return volume;
        }

        /// <summary>
        /// Passes the stream's percentage on, together with the current position and length in
        /// bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void mStream_PercentDone(ref int percentDone)
        {
            if (OnProgressChange != null)
                OnProgressChange(percentDone, (ulong)mStream.BaseStream.Position, (ulong)mStream.BaseStream.Length);
        }

        /// <summary>
        /// Only sets a flag. ReadBKFFile stops reading blocks at its next loop check, runs through
        /// the remaining entries without reading, and returns the tree built so far.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelRead()
        {
            mCancel = true;
        }

        /// <summary>
        /// Must run before ReadBKFFile; it sets TotalSize to the stream length, which bounds every
        /// scan and the block walk.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open(string Filename)
        {
            mStream = new NTBackupStream(Filename);
            mIncrement = mStream.BaseStream.Length / 100;
            mLastPos = 0;
            mCancel = false;
            TotalSize = (ulong)mStream.BaseStream.Length;
        }

        /// <summary>
        /// Does nothing when no stream was opened; the finalizer also calls this.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            if (mStream != null)
                mStream.Close();
        }

        /// <summary>
        /// Event to notify the GUI to refresh the refresh list view
        /// </summary>
        public event OnRefreshUI RefreshUI;

        /// <summary>
        /// Event to notify the GUI to refresh the progress bar
        /// </summary>
        public event ProgressChange OnProgressChange;
        /// <summary>
        /// When raised, its list replaces SSETList through the handler that the filename
        /// constructor attaches.
        /// </summary>
        public event OnThreadOver ssetArray;
    }
}
