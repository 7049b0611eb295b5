using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
namespace PrinoVex.Product.BKFRepair
{
    /// <summary>
    /// Class used for Tape Block Data.
    /// </summary>
    public class TapeBlockData
    {
        /// <summary>
        /// A start position of the block.
        /// </summary>
        public long StartPosition;

        /// <summary>
        /// enum variable for block type in the Tape Block.
        /// </summary>
        public DataSetBlockType BlockType;

        /// <summary>
        /// Attribute of the block.
        /// </summary>
        public BlockAttributes Attributes;

        /// <summary>
        /// An offset to first event in the block.
        /// </summary>
        public long OffsetToFirstEvent;

        /// <summary>
        /// enum variable for a OS.
        /// </summary>
        public OSData OSID;
        public byte OSVersion;

        public ulong DisplayableSize;

        public ulong FormatLogicalAddress;

        public ushort ReservedMBC;

        public ushort Reserved1;

        public ushort Reserved2;

        public ushort Reserved3;

        public uint ControlBlock;

        public uint Reserved4;

        /// <summary>
        /// OS specific data.
        /// </summary>
        public OSBaseData OsSpecificData;
        public StringCodeType StringType;

        public byte Reserved5;

        public ushort HeaderChecksum;

        // progress for read stream pass
        /// <summary>
        /// OnPercentDone:
        /// </summary>
        /// <param name="Reader"></param>
        public delegate void OnPercentDone(NTBackupStream Reader);
        public event OnPercentDone PercentDone;

        // progress for UI
        /// <summary>
        /// OnRefreshUI
        /// </summary>
        public delegate void OnRefreshUI();
        public static event OnRefreshUI RefreshUI;
        public List<NTBackupDataStream> Streams;

        /// <summary>
        /// Read a Tape Block Data
        /// </summary>
        /// <param name="Reader"></param>
        protected void ReadData(NTBackupStream Reader)
        {
            try
            {
                // Offset to the current block from the start of the tape file
                StartPosition = Reader.BaseStream.Position;
                Streams = new List<NTBackupDataStream>();
                // Fields are read in their on-disk order, and each read moves the stream forward.
                // Reordering a read or changing its width shifts every field after it. The reads
                // up to Reserved4 cover bytes 0-43 from StartPosition.
                BlockType = (DataSetBlockType)Reader.ReadUInt32();
                Attributes = (BlockAttributes)Reader.ReadUInt32();
                OffsetToFirstEvent = Reader.ReadUInt16();
                OSID = (OSData)Reader.ReadByte();
                OSVersion = Reader.ReadByte();
                DisplayableSize = Reader.ReadUInt64();
                FormatLogicalAddress = Reader.ReadUInt64();
                ReservedMBC = Reader.ReadUInt16();
                Reserved1 = Reader.ReadUInt16();
                Reserved2 = Reader.ReadUInt16();
                Reserved3 = Reader.ReadUInt16();
                ControlBlock = Reader.ReadUInt32();
                Reserved4 = Reader.ReadUInt32();
                // Called with the stream at StartPosition + 44. The next line resets the position,
                // whatever this call leaves.
                OsSpecificData = Reader.ReadOsSpecificData(StartPosition,OSID, OSVersion, BlockType);
                Reader.BaseStream.Seek(StartPosition + 48, SeekOrigin.Begin); // past the OS data address, whatever the OS class read
                // StringType, Reserved5 and HeaderChecksum take bytes 48-51, so after ReadData the
                // stream is at StartPosition + 52.
                StringType = (StringCodeType)Reader.ReadByte();
                Reserved5 = Reader.ReadByte();
                HeaderChecksum = Reader.ReadUInt16();
                
            }
            catch (Exception Excp)
            {
                throw Excp;
            }
        }
      
        /// <summary>
        /// Function to read streams
        /// </summary>
        /// <param name="Reader"></param>
        protected void ReadStreams(NTBackupStream Reader)
        {
            try
            {
                // Read Streams - Four Byte boundary alignment
                long CurrPos = (OffsetToFirstEvent + StartPosition);
                // Remainder is the padding up to the next multiple of 4, and the outer % 4 turns a
                // full 4 into 0. For example, CurrPos 1030 gives (4 - 2) % 4 = 2, so the stream
                // goes to 1032, while CurrPos 1032 gives 0.
                long Remainder = (4 - CurrPos % 4) % 4;

                // Offset to First Event is not consistent
                // Stream offset alignment ( 4 Byte )
                // Seek according to Bkf corruption factor
                if (GlobalData.Corrupted == false)
                    Reader.BaseStream.Seek(CurrPos + Remainder, SeekOrigin.Begin);
                else
                    Reader.BaseStream.Seek(CurrPos, SeekOrigin.Begin);

                string strtype = "";

                // The loop stops on a block id from CheckStreamtype, on ETED, on an empty id or on
                // SPAD. Any other id reads one more stream.
                do
                {
                    NTBackupDataStream Stream = new NTBackupDataStream(Reader);
                    strtype = Stream.Header.StreamID;
                    // The stream that ends the loop is added as well, so the last entry can carry
                    // a block id rather than data.
                    if (Streams != null)
                        Streams.Add(Stream);
                    // Check if TSPR block
                    bool ret = CheckStreamtype(strtype);
                    if (ret)
                        break;

                    if (strtype == "ETED")
                    {
                        // Only ETED rewinds before stopping. A block id stops the loop with the
                        // stream left where that stream's read ended.
                        Reader.BaseStream.Seek(-8, SeekOrigin.Current);
                        break;
                    }
                } while (strtype != "" && strtype != "SPAD");
            }
            catch (Exception Excp)
            {
                throw Excp;
            }
        }
        /// <summary>
        /// The listed ids end the stream loops. The switch matches exactly and is case-sensitive,
        /// so "file" returns false. ETED and SPAD are not listed, and the callers test them on
        /// their own.
        /// </summary>
        private bool CheckStreamtype(String StreamType )
        {
            switch (StreamType)
            {
                case "FILE":
                case "ESPB":
                case "SFMB":
                case "DIRB":
                case "VOLB":
                case "CFIL":
                case "SSET":
                case "EOTM":
                case "CSUM":
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Move to next block.
        /// </summary>
        /// <param name="Reader"></param>
        public void MoveToNextBlock(NTBackupStream Reader)
        {
            Reader.PeekNextBlockType();
        }
        // Can call from file block
        /// <summary>
        /// Read File Stream. 
        /// </summary>
        /// <param name="Reader"></param>
        /// <param name="TargetPath"></param>
        /// <param name="FileName"></param>
        /// <param name="FileSave"></param>
        protected void ReadFileStream(NTBackupStream Reader,string TargetPath, string FileName, TapesSection.OnSave FileSave)
        {
            // Calculate the number of bytes to skip
            long CurrPos = (OffsetToFirstEvent + StartPosition);
            long Remainder = (4 - CurrPos % 4) % 4;

            // Offset to First Event is not consistent
            // Stream offset alignment ( 4 Byte )
            // Seek according to Bkf corruption factor
            if (GlobalData.Corrupted == false)
                Reader.BaseStream.Seek(CurrPos + Remainder, SeekOrigin.Begin);
            else
                Reader.BaseStream.Seek(CurrPos, SeekOrigin.Begin);

            string strtype = "";

            // the FILE Data stream type Begins "FILE". 
            // Spare block begins with "SPAD"
            // Filemark Block begins with "SFMB"
            // Need to find out the alignment the streams are off by.
            do
            {
                // If a stream has no header, strtype keeps the previous id. On the first pass that
                // id is the empty string, so the loop ends after one stream. On later passes the
                // previous id was not a stop id, so reading goes on.
                NTBackupFileDataStream Stream = new NTBackupFileDataStream(Reader, TargetPath, FileName, DisplayableSize);
                // One file consists of many streams. May faced memory issue because of this.
                // Call the event here.
                stream_PercentDone(Reader);
                // Add all the streams within one file. Not required for logical recovery. Only meant for Fiel stream part.
                // Required for general backup recovery.
                if (Stream.Header != null)
                    strtype = Stream.Header.StreamID;

                if (Streams != null)
                    Streams.Add(Stream);
                bool ret = CheckStreamtype(strtype);
                // Here ETED is tested before the block ids, which is the reverse of ReadStreams.
                // The two sets share no id, so either order ends the loop the same way.
                if (strtype == "ETED")
                {
                    Reader.BaseStream.Seek(-8, SeekOrigin.Current);
                    break;
                }
                if (ret)
                    break;

            } while (strtype != "" && strtype != "SPAD");
            
        }
        private void stream_PercentDone(NTBackupStream Reader)
        {
            if (PercentDone != null)
            {
            }
        }
        /// <summary>
        /// Read Volume Stream.
        /// </summary>
        /// <param name="Reader"></param>
        protected void ReadVolumeStream(NTBackupStream Reader)
        {
            // Calculate the number of bytes to skip
            long CurrPos = (OffsetToFirstEvent + StartPosition);
            long Remainder = (4 - CurrPos % 4) % 4;

            // Unlike the other two readers, this one always aligns to 4 bytes, whatever
            // GlobalData.Corrupted holds. It also has no ETED check.
            Reader.BaseStream.Seek(CurrPos + Remainder, SeekOrigin.Begin);
            string strtype = "";

            do
            {
                NTBackupVolumeDataStream Stream = new NTBackupVolumeDataStream(Reader);
                strtype = Stream.Header.StreamID;
                // Streams must already exist. VolumeBlock runs ReadData, which creates the list,
                // before calling this.
                Streams.Add(Stream);
                bool ret = CheckStreamtype(strtype);
                if (ret)
                    break;

            } while (strtype != "" && strtype != "SPAD");
        }

        // Derived class from TapeBlock shud call following constructor
        /// <summary>
        /// Tape Block Data Constructor.
        /// </summary>
        public TapeBlockData() { }
        /// <summary>
        /// Tape Block Data Constructor.
        /// </summary>
        /// <param name="Reader">NTBackup Stream.</param>
        public TapeBlockData(NTBackupStream Reader)
        {
            // This constructor reads only the common header, not the streams.
            ReadData(Reader);
        }
    }

    // FILEMARK        // Only one byte in set block type field   0F SFMB Space Filemark
    // EOF MARK
    // Filmemark And EOF Markers have fields instead of TapeBLock headers.
    // This is a filemark block
    /// <summary>
    /// EOF Tape Marker Block.
    /// </summary>
    public class EOFTapeMarkerBlock : TapeBlockData
    {
        /// <summary>
        /// PBA of the last ESET.
        /// </summary>
        public ulong LastESETPBA;
        
        /// <summary>
        /// EOF Tape Marker Block Constructor.
        /// </summary>
        /// <param name="Reader">NTBackup Stream.</param>
        public EOFTapeMarkerBlock(NTBackupStream Reader):base()
        {
            ReadData(Reader);
            // Read at StartPosition + 52, right after the common header. ReadStreams then seeks
            // from OffsetToFirstEvent, so it does not rely on the position left here.
            LastESETPBA = Reader.ReadUInt64();
            ReadStreams(Reader);
        }
    }

    // FILE
    // format of the format logical binary address with corrupt media system file is unknown i.e formatting system file is corrupt

    // OEM 1 -Block has FILE data but
    // format of the format logical binary address with corrupt media system file is unknown 
    // i.e formatting system file is corrupt
    /// <summary>
    /// File block.
    /// </summary>
    class FileBlock : TapeBlockData
    {
        public EFileAttributes FileAttributes;

        public DateTime LastModificationDate;

        public DateTime CreationDate;

        public DateTime BackupDate;

        public DateTime LastAccessDate;

        /// <summary>
        /// DirectoryID
        /// </summary>
        public uint DirectoryID;

        /// <summary>
        /// FileID
        /// </summary>
        public uint FileID;

        /// <summary>
        /// File name.
        /// </summary>
        public string FileName;

        /// <summary>
        /// FileBlock Constructor.
        /// </summary>
        /// <param name="Reader">NTBackup Stream.</param>
        public FileBlock(NTBackupStream Reader):base()
        {
            // This entry is not read with ReadData. Its fixed part is 4 + 4 + 8 + 4 + 2 + 1 + 2 +
            // 1 = 26 bytes, and the name follows at StartPosition + 26.
            StartPosition = Reader.BaseStream.Position;
            BlockType = (DataSetBlockType)Reader.ReadUInt32();
            Attributes = (BlockAttributes)Reader.ReadUInt32();
            DisplayableSize = Reader.ReadUInt64();
            // Only 4 bytes are read here, against 8 in ReadData, and the value is widened to
            // ulong.
            FormatLogicalAddress = Reader.ReadUInt32();
            ReservedMBC = Reader.ReadUInt16();
            int Len = Reader.ReadByte();
            OffsetToFirstEvent = 4; // past the entry's own ETED: the search for its next event starts before its data, not inside it
            Reserved1 = Reader.ReadUInt16();
            ulong MaxFileSize = 1024 * 1024 * 1024;
            Reserved2 = Reader.ReadByte();
            if (Len != 0)
            {
                FileName = Reader.ReadString(Reader.BaseStream.Position, Len - 2);
                // Keeps the text after the last backslash. With no backslash, LastIndexOf gives -1
                // and the whole name is kept.
                FileName = FileName.Substring(FileName.LastIndexOf('\\') + 1);
            }
            // The limit is 2^30 * 4096 = 2^42 bytes (4 TiB), computed in ulong without overflow.
            // At or above it no streams are read, and the name only gets the "true " prefix.
            if (DisplayableSize >= (MaxFileSize * 4096))
            {
                FileName = "true " + FileName;
            }
            else
            {
                // The flag is global and stays set for every later block. The next ReadStreams
                // therefore seeks to the unaligned StartPosition + 4.
                GlobalData.Corrupted = true;
                // Read Streams
                ReadStreams(Reader);
            }
        }
        /// <summary>
        /// FileBlock Constructor.
        /// </summary>
        /// <param name="Reader">NTBackup Stream.</param>
        /// <param name="TargetPath"></param>
        /// <param name="FileSave"></param>
        public FileBlock(NTBackupStream Reader, string TargetPath,TapesSection.OnSave FileSave)
            : base()
        {
            StartPosition = Reader.BaseStream.Position;
            BlockType = (DataSetBlockType)Reader.ReadUInt32();
            Attributes = (BlockAttributes)Reader.ReadUInt32();
            DisplayableSize = Reader.ReadUInt64();
            FormatLogicalAddress = Reader.ReadUInt32();
            ReservedMBC = Reader.ReadUInt16();
            int Len = Reader.ReadByte();
            // The first event follows the name directly. For example, Len 20 puts it at
            // StartPosition + 46.
            OffsetToFirstEvent = 26 + Len;
            
            Reserved1 = Reader.ReadUInt16();
            Reserved2 = Reader.ReadByte();

            if (Len != 0)
            {
                FileName = Reader.ReadString(Reader.BaseStream.Position, Len - 2);
                FileName = FileName.Substring(FileName.LastIndexOf('\\') + 1);
            }

            // This is set before ReadFileStream so that its seek skips the 4-byte alignment. Like
            // the flag in the other constructor, it stays set for the blocks that follow.
            GlobalData.Corrupted = true;
            ReadFileStream(Reader,TargetPath, FileName, FileSave);
        }
    }

    // EOP SET     // Only one byte in set block type field    12 ESPB End of Padset
    class EOPadSetBlock : TapeBlockData
    {
        /// <param name="Reader">NTBackup Stream.</param>
        public EOPadSetBlock(NTBackupStream Reader):base()
        {
            ReadData(Reader);
            ReadStreams(Reader);
        }
    }

    // SPARE BLOCK
    // FILEMARK BLOCK
    // The Preceding block is always a spare block.
    /// <summary>
    /// Filemark Block.
    /// </summary>
    class FilemarkBlock : TapeBlockData
    {
        /// <summary>
        /// Number of filemark entries.
        /// </summary>
        public UInt32 NumberOfFilemarkEntries;

        public UInt32 FilemarkEntriesUsed;
        
        /// <summary>
        /// PBA of the previous FileMarkers array.
        /// </summary>
        public UInt32[] PBAofPreviousFilemarksArray;

        /// <summary>
        /// FilemarkBlock constructor.
        /// </summary>
        /// <param name="Reader">NTBackup Stream.</param>
        public FilemarkBlock(NTBackupStream Reader):base()
        {
            ReadData(Reader);
            NumberOfFilemarkEntries = Reader.ReadUInt32();
            FilemarkEntriesUsed = Reader.ReadUInt32();
            // Each entry is 4 bytes. A count larger than the rest of the stream can hold throws
            // before the array is made; for example, 100 bytes left allows at most 25 entries.
            long RemainingEntries = (Reader.BaseStream.Length - Reader.BaseStream.Position) / sizeof(UInt32);
            if (NumberOfFilemarkEntries > RemainingEntries || FilemarkEntriesUsed > RemainingEntries)
                throw new InvalidDataException("Filemark entry count exceeds the remaining archive data.");
            PBAofPreviousFilemarksArray = new UInt32[FilemarkEntriesUsed];
            // All NumberOfFilemarkEntries values are read so the stream ends after the whole
            // array. Only the first FilemarkEntriesUsed are kept, and if FilemarkEntriesUsed is
            // the larger count, the tail of the array stays zero.
            for (uint i = 0; i < NumberOfFilemarkEntries; i++)
            {
                UInt32 val = Reader.ReadUInt32();
                if (i < FilemarkEntriesUsed)
                    PBAofPreviousFilemarksArray.SetValue(val, i);
            }  
        }
    }

    // TAPE
    /// <summary>
    /// Tape header descriptor block.
    /// </summary>
    public class HeaderDescriptorBlock : TapeBlockData
    {
        public string MediaName;

        public DateTime MediaDate;

        /// <summary>
        /// Header Descriptor Block Constructor.
        /// </summary>
        /// <param name="Reader">NTBackup Stream.</param>
        public HeaderDescriptorBlock(NTBackupStream Reader) : base()
        {
            ReadData(Reader);
            // media family id, TAPE attributes, media sequence number, password encryption, soft filemark size, catalog type
            Reader.BaseStream.Seek(16, SeekOrigin.Current);
            MediaName = Reader.ReadString(StartPosition, StringType);
            // media description, media password, software name, format logical block size, software vendor id
            Reader.BaseStream.Seek(16, SeekOrigin.Current);
            MediaDate = Reader.ReadDate();
            ReadStreams(Reader);
        }
    }

    // SSET
    /// <summary>
    /// Start of data set block.
    /// </summary>
    public class BODataSetBlock : TapeBlockData
    {
        public ushort DataSetNumber;

        public string DataSetName;

        public string UserName;

        /// <summary>
        /// Start of Data Set Block Constructor.
        /// </summary>
        /// <param name="Reader">NTBackup Stream.</param>
        public BODataSetBlock(NTBackupStream Reader) : base()
        {
            ReadData(Reader);
            // SSET attributes, password encryption, software compression, software vendor id
            Reader.BaseStream.Seek(10, SeekOrigin.Current);
            DataSetNumber = Reader.ReadUInt16();
            DataSetName = Reader.ReadString(StartPosition, StringType);
            // data set description, data set password
            Reader.BaseStream.Seek(8, SeekOrigin.Current);
            UserName = Reader.ReadString(StartPosition, StringType);
            ReadStreams(Reader);
        }
    }

    // VOLB
    /// <summary>
    /// Volume block.
    /// </summary>
    public class VolumeBlock : TapeBlockData
    {
        public string DeviceName;

        /// <summary>
        /// Volume Block Constructor.
        /// </summary>
        /// <param name="Reader">NTBackup Stream.</param>
        public VolumeBlock(NTBackupStream Reader) : this(Reader, true)
        {
        }

        /// <summary>
        /// Volume Block Constructor.
        /// </summary>
        /// <param name="Reader">NTBackup Stream.</param>
        /// <param name="SkipStreamData">false to read the data of the volume streams too.</param>
        public VolumeBlock(NTBackupStream Reader, bool SkipStreamData) : base()
        {
            ReadData(Reader);
            // VOLB attributes
            Reader.BaseStream.Seek(4, SeekOrigin.Current);
            DeviceName = Reader.ReadString(StartPosition, StringType);
            // The one-argument constructor passes true, so ReadStreams is used unless a caller
            // passes false.
            if (SkipStreamData)
                ReadStreams(Reader);
            else
                ReadVolumeStream(Reader);
        }
    }

    // DIRB
    /// <summary>
    /// Folder block.
    /// </summary>
    class FolderBlock : TapeBlockData
    {
        public EDIRBAttributes DIRBAttributes;

        /// <summary>
        /// Directory name, with its terminator.
        /// </summary>
        public string DirectoryName;

        /// <summary>
        /// Folder Block Constructor.
        /// </summary>
        /// <param name="Reader">NTBackup Stream.</param>
        public FolderBlock(NTBackupStream Reader) : base()
        {
            ReadData(Reader);
            DIRBAttributes = (EDIRBAttributes)Reader.ReadUInt32();
            // last modification, creation, backup and last access dates, directory id
            Reader.BaseStream.Seek(24, SeekOrigin.Current);
            DirectoryName = Reader.ReadString(StartPosition, StringType);
            ReadStreams(Reader);
        }
    }

    // CFIL
    /// <summary>
    /// Corrupt file block.
    /// </summary>
    public class CorruptBlock : TapeBlockData
    {
        /// <param name="Reader">NTBackup Stream.</param>
        public CorruptBlock(NTBackupStream Reader) : base()
        {
            ReadData(Reader);
            ReadStreams(Reader);
        }
    }

    // ESET
    /// <summary>
    /// End of data set block.
    /// </summary>
    public class EODataSetBlock : TapeBlockData
    {
        /// <param name="Reader">NTBackup Stream.</param>
        public EODataSetBlock(NTBackupStream Reader) : base()
        {
            ReadData(Reader);
            ReadStreams(Reader);
        }
    }
}
