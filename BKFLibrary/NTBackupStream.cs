/*
 * Reads a tape-format backup file block by block. NTBackupStream is a BinaryReader that peeks at
 * the next four-byte block tag without consuming it. It then builds the matching block object, and
 * each block class takes the reader and reads itself from the current position. It also offers
 * helpers for strings located through size/offset descriptors, for packed dates and for
 * OS-specific block data. When the bytes at the current position are not a known block tag,
 * PeekNextBlockType scans forward for the next recognisable tag, sets GlobalData.Corrupted and
 * resumes there. The NTBackupDataStream classes read the data streams inside a block: a header,
 * then data that is skipped, saved to disk or loaded, then a jump to the next four-byte boundary,
 * or, while GlobalData.Corrupted is set, a search for the next stream tag.
 */
using System;
using System.IO;
using System.Text;

namespace PrinoVex.Product.BKFRepair
{
    /// <summary>
    /// Every block and stream class in this document receives this one reader and reads from
    /// wherever its position stands, so the order of calls decides which bytes each object sees;
    /// the file is opened read-only with FileShare.Read, so other readers may open it at the same
    /// time.
    /// </summary>
    public class NTBackupStream : System.IO.BinaryReader
    {
        /// <summary>
        /// Raised during a corruption scan with the percentage passed by reference; the scan does
        /// not use the value after the handler returns.
        /// </summary>
        public delegate void OnPercentDone(ref int percentDone);
        public event OnPercentDone PercentDone;

        public NTBackupStream(string fileName)
            : base(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
        }

        /// <summary>
        /// Peeks the tag, which leaves the position at the block's first byte, and lets the
        /// matching constructor read the whole block. Returns null both at end of data (type 0) and
        /// for a tag without a case. PeekNextBlockType may already have moved the position past
        /// corrupt bytes before the switch runs.
        /// </summary>
        public TapeBlockData ReadDBLK()
        {
            DataSetBlockType Type = this.PeekNextBlockType();
            switch (Type)
            {
                case DataSetBlockType.MTF_TAPE://TAPE
                    return new HeaderDescriptorBlock(this);
                case DataSetBlockType.MTF_SSET://SSET
                    return new BODataSetBlock(this);
                case DataSetBlockType.MTF_VOLB:
                    return new VolumeBlock(this);
                case DataSetBlockType.MTF_DIRB://DIRB
                    return new FolderBlock(this);
                case DataSetBlockType.MTF_FILE://FILE
                    return new FileBlock(this);
                case DataSetBlockType.MTF_CFIL://CORRUPT
                    return new CorruptBlock(this);
                case DataSetBlockType.MTF_ESPB:
                    return new EOPadSetBlock(this);
                case DataSetBlockType.MTF_ESET://ESET
                    return new EODataSetBlock(this);
                case DataSetBlockType.MTF_EOTM://EOFTapeMarkerBlock
                    return new EOFTapeMarkerBlock(this);
                case DataSetBlockType.MTF_SFMB://SFMB
                    return new FilemarkBlock(this);
                default:
                    break;

            }
            return null;
        }

        /// <summary>
        /// Returns the Data Block As it is and saves file
        /// </summary>
        /// <param name="TargetPath"> Save the file at Targetpath</param>
        /// <returns></returns>
        public TapeBlockData ReadFileDBLK(string TargetPath,TapesSection.OnSave FileSave)
        {
            // Same dispatch as ReadDBLK, except that a FILE block receives TargetPath and the save
            // callback, so its contents are written out while it is read.
            DataSetBlockType Type = this.PeekNextBlockType();
            switch (Type)
            {                
                case DataSetBlockType.MTF_TAPE://TAPE
                    return new HeaderDescriptorBlock(this);
                case DataSetBlockType.MTF_SSET://SSET
                    return new BODataSetBlock(this);
                case DataSetBlockType.MTF_VOLB:
                    return new VolumeBlock(this);
                case DataSetBlockType.MTF_DIRB://DIRB
                    return new FolderBlock(this);
                case DataSetBlockType.MTF_FILE://FILE
                    return new FileBlock(this, TargetPath,FileSave);
                case DataSetBlockType.MTF_CFIL://CORRUPT
                    return new CorruptBlock(this);
                case DataSetBlockType.MTF_ESPB:
                    return new EOPadSetBlock(this);
                case DataSetBlockType.MTF_ESET://ESET
                    return new EODataSetBlock(this);
                case DataSetBlockType.MTF_EOTM://EOFTapeMarkerBlock
                    return new EOFTapeMarkerBlock(this);
                case DataSetBlockType.MTF_SFMB://SFMB
                    return new FilemarkBlock(this);
                default:                    
                    break;
            }
            return null;
        }


        public void WriteLog(string Message)
        {
            BKFLibrary.BKFHelper.m_objLogFile.Error(Message);
        }

        /// <summary>
        /// For Volumes DataBLock
        /// </summary>
        /// <param name="TargetPath"></param>
        /// <returns></returns>
        public TapeBlockData ReadVolumneDBLK(string TargetPath)
        {
            // Differs from ReadDBLK in two places: VOLB is built with the extra false argument,
            // and there is no FILE case, so a FILE tag falls to default and yields null.
            DataSetBlockType Type = this.PeekNextBlockType();
            switch (Type)
            {
                case DataSetBlockType.MTF_TAPE://TAPE
                    return new HeaderDescriptorBlock(this);
                case DataSetBlockType.MTF_SSET://SSET
                    return new BODataSetBlock(this);  
                case DataSetBlockType.MTF_VOLB:
                    return new VolumeBlock(this,false);
                case DataSetBlockType.MTF_DIRB://DIRB
                    return new FolderBlock(this); 
                case DataSetBlockType.MTF_CFIL://CORRUPT
                    return new CorruptBlock(this);
                case DataSetBlockType.MTF_ESPB:
                    return new EOPadSetBlock(this);
                case DataSetBlockType.MTF_ESET://ESET
                    return new EODataSetBlock(this);
                case DataSetBlockType.MTF_EOTM://EOFTapeMarkerBlock
                    return new EOFTapeMarkerBlock(this);
                case DataSetBlockType.MTF_SFMB://SFMB
                    return new FilemarkBlock(this);
                default:
                    break;
            }
            return null;
        }



        /// <summary>
        /// Closes the reader and its FileStream if the object is collected without an explicit
        /// Close.
        /// </summary>
        ~NTBackupStream()
        {
            this.Close();
        }

        public NTBackupDataStream.BackupStreamHeader ReadStreamHeader()
        {
            return new NTBackupDataStream.BackupStreamHeader(this);
        }

        public DataSetBlockType PeekNextBlockType()
        {
            // Set only when the scan below finds a tag; it decides between resuming at that tag
            // and giving up at end of file.
            bool blnBlockFound = false;
            // Returns type 0 without reading unless more than four bytes remain; the Read*DBLK
            // methods turn type 0 into null.
            if ((this.BaseStream.Position + 4) >= this.BaseStream.Length) return (DataSetBlockType)0;
            // Reads the tag as a little-endian UInt32 and seeks back, so a known tag leaves the
            // position unchanged for the block constructor.
            DataSetBlockType blockType = (DataSetBlockType)this.ReadUInt32();
            this.BaseStream.Seek(-4, SeekOrigin.Current);

            // Known block types fall through to the final return; any other value means the bytes
            // here are not a block header, and the default branch searches forward.
            switch (blockType)
            {
                case DataSetBlockType.MTF_VOLB:
                    break;
                case DataSetBlockType.MTF_SFMB:
                    break;
                case DataSetBlockType.MTF_ESPB:
                    break;
                case DataSetBlockType.MTF_DIRB:
                    break;
                case DataSetBlockType.MTF_FILE:
                    break;
                case DataSetBlockType.MTF_TAPE:
                    break;
                case DataSetBlockType.MTF_CFIL:
                    break;
                case DataSetBlockType.MTF_EOTM:
                    break;
                case DataSetBlockType.MTF_ESET:
                    break;
                case DataSetBlockType.MTF_SSET:
                    break;
                default:
                    // Each buffer is decoded as ASCII and searched for a tag framed by two NULs on
                    // each side. The +2 on each IndexOf skips the leading NULs so the index points
                    // at the tag's first letter. Only these five tags are searched, so the scan
                    // can only resume at one of them.
                    byte[] tempBytes = new byte[GlobalData.BufferSize];
                    this.BaseStream.Read(tempBytes, 0, GlobalData.BufferSize);
                    while (this.BaseStream.Position < this.BaseStream.Length)
                    {
                        if (GlobalData.StopProcessing)
                        {
                            blnBlockFound = false;
                            break;
                        }

                        Int32 tempIndex = 0;
                        Int32 blockIndex = 0;

                        String tempBufferString = String.Empty;
                        try
                        {
                            // BufferSize + 1 is the not-found sentinel, and each Math.Min keeps
                            // the earliest tag. Example: DIRB framed at 40 and SSET framed at 300
                            // give 42 and 302, so 42 is kept.
                            blockIndex = GlobalData.BufferSize + 1;
                            tempBufferString = Encoding.ASCII.GetString(tempBytes);
                            if (tempBufferString.Contains("\0\0ETED\0\0"))
                                blockIndex = tempBufferString.IndexOf("\0\0ETED\0\0", StringComparison.Ordinal) + 2;
                            if (tempBufferString.Contains("\0\0VOLB\0\0"))
                            {
                                tempIndex = tempBufferString.IndexOf("\0\0VOLB\0\0", StringComparison.Ordinal) + 2;
                                blockIndex = Math.Min(blockIndex, tempIndex);
                            }
                            if (tempBufferString.Contains("\0\0DIRB\0\0"))
                            {
                                tempIndex = tempBufferString.IndexOf("\0\0DIRB\0\0", StringComparison.Ordinal) + 2;
                                blockIndex = Math.Min(blockIndex, tempIndex);
                            }
                            if (tempBufferString.Contains("\0\0SSET\0\0"))
                            {
                                tempIndex = tempBufferString.IndexOf("\0\0SSET\0\0", StringComparison.Ordinal) + 2;
                                blockIndex = Math.Min(blockIndex, tempIndex);
                            }
                            if (tempBufferString.Contains("\0\0SFMB\0\0"))
                            {
                                tempIndex = tempBufferString.IndexOf("\0\0SFMB\0\0", StringComparison.Ordinal) + 2;
                                blockIndex = Math.Min(blockIndex, tempIndex);
                            }

                            // After a full read the position is BufferSize bytes past the buffer
                            // start, so seeking back BufferSize - blockIndex lands on the tag.
                            // With a 4096-byte buffer, a hit at 42 seeks back 4054.
                            if (blockIndex >= 0 && blockIndex < GlobalData.BufferSize + 1)
                            {
                                blnBlockFound = true;
                                GlobalData.Corrupted = true;
                                this.BaseStream.Seek(-(GlobalData.BufferSize - blockIndex), SeekOrigin.Current);
                                break;
                            }

                            this.BaseStream.Seek(-7, SeekOrigin.Current); // a tag with its four NULs may lie across two reads
                            this.BaseStream.Read(tempBytes, 0, GlobalData.BufferSize);

                            // Progress is position over length; at 512 of 2048 bytes, per is 25.
                            if (PercentDone != null)
                            {
                                Int64 posn = this.BaseStream.Position;

                                Int32 per = (Int32)(((float)posn / (float)BaseStream.Length) * 100f);
                                this.PercentDone(ref per);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw;
                        }
                    }

                    // On a hit the peek runs again from the tag, so the returned type is read at
                    // the new position where the caller's block constructor will start.
                    if (blnBlockFound)
                    {
                        blockType = PeekNextBlockType();
                    }
                    else
                    {
                        // With no tag found before the end, or when GlobalData.StopProcessing
                        // interrupts the scan, the reader moves to the end of the file, so this
                        // and later peeks return 0.
                        this.BaseStream.Seek(0, SeekOrigin.End);
                        return (DataSetBlockType)0;
                    }

                    break;
            }
            return blockType;
        }

        /// <summary>
        /// Same four-byte peek as PeekNextBlockType, but it returns whatever value is there,
        /// recognised or not, and never scans or sets GlobalData.Corrupted.
        /// </summary>
        public DataSetBlockType ReadAfterCorrupt()
        {
            if ((this.BaseStream.Position + 4) >= this.BaseStream.Length) return (DataSetBlockType)0;
            DataSetBlockType blockType = (DataSetBlockType)this.ReadUInt32();
            this.BaseStream.Seek(-4, SeekOrigin.Current);
            return blockType;
        }

        /// <summary>
        /// For Peeking of names like ,SPAD,NACL,CSUM
        /// </summary>
        /// <returns></returns>
        public string GetNextDataStreamType()
        {
            // Unlike a peek, this consumes the four bytes; it returns an empty string when four or
            // fewer bytes remain.
            if ((this.BaseStream.Position + 4) >= this.BaseStream.Length) return "";
            return this.ReadFixedSizeString(4, StringCodeType.ANSI);
        }

        /// <summary>
        /// Reads a four-byte descriptor at the current position (a size, not used here, then an
        /// offset) and jumps to the OS-specific data it points to. The OS id, the version and the
        /// block type together choose the class that parses it.
        /// </summary>
        public OSBaseData ReadOsSpecificData(long StartPosition, OSData OSID, byte OSVersion, DataSetBlockType Type)
        {
            long StartAt = this.BaseStream.Position;

            ushort DataSize = this.ReadUInt16();
            ushort Offset = this.ReadUInt16();
            // Offset counts from StartPosition: StartPosition 8192 with offset 0x34 seeks to 8244.
            this.BaseStream.Seek(StartPosition + Offset, SeekOrigin.Begin);
            // Each match returns at once and leaves the position wherever the OS-specific
            // constructor stopped, not back after the descriptor.
            if (OSID == OSData.NetWare && OSVersion == 0)
            {
                if (Type == DataSetBlockType.MTF_DIRB) return new NetwareDirB(this);
                if (Type == DataSetBlockType.MTF_FILE) return new NetwareFile(this);
            }
            if (OSID == OSData.NetWare_SMS && OSVersion == 1)
            {
                if (Type == DataSetBlockType.MTF_DIRB) return new NetwareSMSDirB(this);
                if (Type == DataSetBlockType.MTF_FILE) return new NetwareSMSFile(this);
            }
            if (OSID == OSData.NetWare_SMS && OSVersion == 2)
            {
                if (Type == DataSetBlockType.MTF_DIRB) return new NetwareSMEDirB(this);
                if (Type == DataSetBlockType.MTF_FILE) return new NetwareSMEFile(this);
            }
            if (OSID == OSData.Windows_NT && OSVersion == 0)
            {
                if (Type == DataSetBlockType.MTF_DIRB) return new WindowsNT0DirB(this);
                if (Type == DataSetBlockType.MTF_FILE) return new WindowsNT0File(this);
            }
            if (OSID == OSData.Windows_NT && OSVersion == 1)
            {
                if (Type == DataSetBlockType.MTF_VOLB) return new WindowsNT1VolB(this);
                if (Type == DataSetBlockType.MTF_DIRB) return new WindowsNT1DirB(this);
                if (Type == DataSetBlockType.MTF_FILE) return new WindowsNT1File(this);
            }
            if (OSID == OSData.OS_2 && OSVersion == 0)
            {
                if (Type == DataSetBlockType.MTF_DIRB) return new OS2DirB(this);
                if (Type == DataSetBlockType.MTF_FILE) return new OS2File(this);
            }
            if (OSID == OSData.Windows_95 && OSVersion == 0)
            {
                if (Type == DataSetBlockType.MTF_DIRB) return new Windows95DirB(this);
                if (Type == DataSetBlockType.MTF_FILE) return new Windows95File(this);
            }
            if (OSID == OSData.Macintosh && OSVersion == 0)
            {
                if (Type == DataSetBlockType.MTF_VOLB) return new MacintoshVolB(this);
                if (Type == DataSetBlockType.MTF_DIRB) return new MacintoshDirB(this);
                if (Type == DataSetBlockType.MTF_FILE) return new MacintoshFile(this);
            }
            // With no matching combination, the reader returns to just after the descriptor and an
            // empty OSBaseData is returned, so reading of the block can continue field by field.
            this.BaseStream.Seek(StartAt + 4, SeekOrigin.Begin);
            return new OSBaseData();
        }

        /// <summary>
        /// Reads length bytes at an absolute position as UTF-16 little-endian, two bytes per
        /// character. It then seeks to four bytes past where it started, the same end point as the
        /// descriptor overload, whether or not a descriptor sits there.
        /// </summary>
        public string ReadString(long position, int length)
        {
            long StartAt = this.BaseStream.Position;
            this.BaseStream.Seek(position, SeekOrigin.Begin);
            string value;
            byte[] buff = this.ReadBytes(length);
            Encoding enc = new System.Text.UnicodeEncoding();
            value = enc.GetString(buff);
            this.BaseStream.Seek(StartAt + 4, SeekOrigin.Begin);
            return value;
        }
        /// <summary>
        /// Reads a size/offset descriptor at the current position and decodes DataSize bytes found
        /// at StartPosition plus the offset. Example: StartPosition 1000, size 10 and offset 64
        /// read bytes 1064 to 1073, which gives five UTF-16 characters or ten ASCII ones.
        /// </summary>
        public string ReadString(long StartPosition, StringCodeType Type)
        {
            long StartAt = this.BaseStream.Position;

            ushort DataSize = this.ReadUInt16();
            long Offset = StartPosition + this.ReadUInt16();
            this.BaseStream.Seek(Offset, SeekOrigin.Begin);
            string value;
            if (Type == StringCodeType.ANSI)
            {
                // ASCIIEncoding turns bytes above 127 into '?'.
                byte[] buff = this.ReadBytes(DataSize);
                Encoding enc = new System.Text.ASCIIEncoding();
                value = enc.GetString(buff);
            }
            else if (Type == StringCodeType.Unicode)
            {
                byte[] buff = this.ReadBytes(DataSize);
                Encoding enc = new System.Text.UnicodeEncoding();
                value = enc.GetString(buff);
            }
            else
            {
                value = "";
            }

            // Returns to just after the four-byte descriptor, so the caller's next read is the
            // field that follows it; this happens for every type, including those that give an
            // empty string.
            this.BaseStream.Seek(StartAt + 4, SeekOrigin.Begin);
            return value;
        }

        /// <summary>
        /// Consumes exactly Size bytes; for Unicode, Size counts bytes, so 8 bytes give four
        /// characters. Other types return an empty string without reading anything.
        /// </summary>
        public string ReadFixedSizeString(int Size, StringCodeType Type)
        {
            string value;
            if (Type == StringCodeType.ANSI)
            {
                byte[] buff = this.ReadBytes(Size);
                Encoding enc = new ASCIIEncoding();
                value = enc.GetString(buff);
            }
            else if (Type == StringCodeType.Unicode)
            {
                byte[] buff = this.ReadBytes(Size);
                Encoding enc = new UnicodeEncoding();
                value = enc.GetString(buff);
            }
            else
            {
                value = "";
            }
            return value;

        }

        /// <summary>
        /// Unpacks a 40-bit date stored high bits first: 14 bits of year, then 4 of month, 5 of
        /// day, 5 of hour, 6 of minute and 6 of second. All five bytes are always consumed.
        /// </summary>
        public DateTime ReadDate()
        {
            byte b1 = this.ReadByte();
            byte b2 = this.ReadByte();
            byte b3 = this.ReadByte();
            byte b4 = this.ReadByte();
            byte b5 = this.ReadByte();

            // All-zero bytes mean no date, and the result is DateTime.MinValue.
            if (b1 == 0 && b2 == 0 && b3 == 0 && b4 == 0 && b5 == 0)
                return new DateTime();
            else
            {
                try
                {
                    // The year takes all of b1 and the top six bits of b2: b1 0x1F and b2 0x40
                    // give (31 << 6) + 16 = 2000. The low two bits of b2 are the top of the month.
                    int iYear = (b1 << 6) + (b2 >> 2);
                    int iMonth = ((b2 & 3) << 2) + (b3 >> 6);
                    int iDay = (b3 & 0x3E) >> 1;
                    int iHour = ((b3 & 0x01) << 4) + (b4 >> 4);
                    int iMinute = ((b4 & 0xF) << 2) + (b5 >> 6);
                    int iSecond = b5 & 0x3F;
                    return new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);
                }
                catch (Exception)
                {
                    // Fields that DateTime rejects, such as month 0 or 13 or day 31 in April, are
                    // reported as the fixed value 1901-01-01 01:01:01.
                    return new DateTime(1901, 1, 1, 1, 1, 1);
                }
            }
        }
    }

    //************************************************************************************

    public class NTBackupDataStream
    {
        public delegate void OnPercentDone(out long positionRead, out long length, out int perDone);
        public event OnPercentDone PercentDone;

        /// <summary>
        /// The base constructor that takes a reader fills Header but leaves Data null; the file and
        /// volume subclasses set Data.
        /// </summary>
        public BackupStreamHeader Header;
        public byte[] Data;

        /// <summary>
        /// Leaves Header and Data unset, so the subclasses can read the stream in their own way.
        /// </summary>
        public NTBackupDataStream()
        {
        }

        /// <summary>
        /// Reads a header and then skips the stream's data without loading it. StartPosition
        /// records where the data begins so it can be found again.
        /// </summary>
        public NTBackupDataStream(NTBackupStream Reader)
        {
            this.Header = new BackupStreamHeader(Reader);
            this.Header.StartPosition = Reader.BaseStream.Position;
            // StreamLength is unsigned 64-bit. The first check keeps the cast to long
            // non-negative. The second skips only when the data ends before the file does;
            // otherwise the position stays at the data start.
            if (this.Header.StreamLength <= Int64.MaxValue)
                if ((Reader.BaseStream.Position + (long)this.Header.StreamLength < Reader.BaseStream.Length))
                    Reader.BaseStream.Position += (long)this.Header.StreamLength;
            // Streams start on four-byte boundaries: at position 1030 the pad is (4 - 2) % 4 = 2,
            // and at 1032 it is 0.
            long AddOffset = ((4 - (Reader.BaseStream.Position % 4)) % 4);

            // The pad is applied only while no corruption has been found. Once
            // GlobalData.Corrupted is set, the code searches for the next stream tag instead,
            // except after an SPAD stream, where the position is left as it is.
            if (!GlobalData.Corrupted)
                Reader.BaseStream.Seek(AddOffset, SeekOrigin.Current);
            else if (this.Header.StreamID != "SPAD")
            {
                GlobalData.Corrupted = true;

                // Searches for unframed four-letter tags, unlike the NUL-framed block scan, and
                // keeps the earliest; BufferSize + 1 again means none was found.
                byte[] tempBytes = new byte[GlobalData.BufferSize];
                Reader.BaseStream.Read(tempBytes, 0, GlobalData.BufferSize);
                while (Reader.BaseStream.Position < Reader.BaseStream.Length)
                {
                    Int32 tempIndex = 0;
                    Int32 streamIndex = GlobalData.BufferSize + 1;

                    String tempBufferString = Encoding.ASCII.GetString(tempBytes);
                    if (tempBufferString.Contains("CSUM"))
                        streamIndex = tempBufferString.IndexOf("CSUM");
                    if (tempBufferString.Contains("STAN"))
                    {
                        tempIndex = tempBufferString.IndexOf("STAN");
                        streamIndex = Math.Min(streamIndex, tempIndex);
                    }
                    if (tempBufferString.Contains("SPAD"))
                    {
                        tempIndex = tempBufferString.IndexOf("SPAD");
                        streamIndex = Math.Min(streamIndex, tempIndex);
                    }
                    if (tempBufferString.Contains("ETED"))
                    {
                        tempIndex = tempBufferString.IndexOf("ETED");
                        streamIndex = Math.Min(streamIndex, tempIndex);
                    }
                    if (streamIndex >= 0 && streamIndex < GlobalData.BufferSize + 1)
                    {
                        // Seeks back from the end of the buffer to the tag's first byte, as
                        // PeekNextBlockType does.
                        Reader.BaseStream.Seek(-(GlobalData.BufferSize - streamIndex), SeekOrigin.Current);
                        break;
                    }

                    // Stepping back three bytes overlaps the reads, so a four-letter tag split
                    // across two reads is still found. If no tag turns up, the loop ends with the
                    // reader at end of file.
                    Reader.BaseStream.Seek(-3, SeekOrigin.Current);
                    Reader.BaseStream.Read(tempBytes, 0, GlobalData.BufferSize);
                }
            }
        }

        /// <summary>
        /// A 22-byte stream header: a four-character ID, two 16-bit attribute fields, a 64-bit data
        /// length, then encryption, compression and checksum words.
        /// </summary>
        public class BackupStreamHeader
        {
            public String StreamID;
            public FileStreamAttribute StreamFileSystemAttributes;
            public MediaAttributes StreamMediaFormatAttributes;
            public UInt64 StreamLength;
            public UInt16 DataEncryptionAlgorithm;
            public UInt16 DataCompressionAlgorithm;
            public UInt16 Checksum;
            /// <summary>
            /// Set by the NTBackupDataStream constructor after the header is read, not by this
            /// constructor.
            /// </summary>
            public Int64 StartPosition;

            public BackupStreamHeader(NTBackupStream Reader)
            {
                // With 22 or fewer bytes left, the header is not read: StreamID is empty, the
                // other fields stay zero and the position does not move.
                if ((Reader.BaseStream.Position + 22) >= Reader.BaseStream.Length)
                {
                    this.StreamID = "";
                    return;
                }

                this.StreamID = Reader.ReadFixedSizeString(4, StringCodeType.ANSI);
                // ETED is a marker, not a full header. Its fields are zeroed and the four ID bytes
                // are unread, so the reader stays on the tag for whatever reads next.
                if (this.StreamID == "ETED")
                {
                    this.StreamFileSystemAttributes = 0;
                    this.StreamMediaFormatAttributes = 0;
                    this.StreamLength = 0;
                    this.DataEncryptionAlgorithm = 0;
                    this.DataCompressionAlgorithm = 0;
                    this.Checksum = 0;
                    Reader.BaseStream.Seek(-4, SeekOrigin.Current);
                }
                else
                {
                    this.StreamFileSystemAttributes = (FileStreamAttribute)Reader.ReadUInt16();
                    this.StreamMediaFormatAttributes = (MediaAttributes)Reader.ReadUInt16();
                    this.StreamLength = Reader.ReadUInt64();
                    this.DataEncryptionAlgorithm = Reader.ReadUInt16();
                    this.DataCompressionAlgorithm = Reader.ReadUInt16();
                    this.Checksum = Reader.ReadUInt16();
                }
            }


            /// <summary>
            /// Returns the earliest offset in buff of CSUM, STAN, SPAD, NACL or SSET, or BufferSize
            /// + 1 when none of them occurs.
            /// </summary>
            private static Int32 getIndex(byte[] buff)
            {
                Int32 tempIndex = 0;

                int retValue = GlobalData.BufferSize + 1;
                String tempBufferString = Encoding.ASCII.GetString(buff);
                if (tempBufferString.Contains("CSUM")) retValue = tempBufferString.IndexOf("CSUM");
                if (tempBufferString.Contains("STAN"))
                {
                    tempIndex = tempBufferString.IndexOf("STAN");
                    retValue = Math.Min(retValue, tempIndex);
                }
                if (tempBufferString.Contains("SPAD"))
                {
                    tempIndex = tempBufferString.IndexOf("SPAD");
                    retValue = Math.Min(retValue, tempIndex);
                }
                if (tempBufferString.Contains("NACL"))
                {
                    tempIndex = tempBufferString.IndexOf("NACL");
                    retValue = Math.Min(retValue, tempIndex);
                }
                if (tempBufferString.Contains("SSET"))
                {
                    tempIndex = tempBufferString.IndexOf("SSET");
                    retValue = Math.Min(retValue, tempIndex);
                }
                return retValue;
            }

            /// <summary>
            /// Returns false for any of the thirteen known block and stream tags and true for every
            /// other ID.
            /// </summary>
            private bool isStreamProper(String streamID)
            {
                if ((streamID == "FILE") || (streamID == "DIRB") || (streamID == "VOLB") || (streamID == "SSET") ||
                   (streamID == "SPAD") || (streamID == "CSUM") || (streamID == "NACL") || (streamID == "TAPE") ||
                   (streamID == "CFIL") || (streamID == "ESET") || (streamID == "SFMB") || (streamID == "ESPB") || (streamID=="EOTM"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }


    /// <summary>
    /// Copies one stream's data into a file on disk instead of holding it in memory, then positions
    /// the reader for the next stream.
    /// </summary>
    public class NTBackupFileDataStream : NTBackupDataStream
    {
        public delegate void OnRefreshUI();
        /// <summary>
        /// Static, so one subscription receives the refresh calls from every file being copied.
        /// </summary>
        public static event OnRefreshUI RefreshUI;

        /// <summary>
        /// Private; reads a header and skips the data through the base class.
        /// </summary>
        NTBackupFileDataStream(NTBackupStream Reader) : base(Reader) { }

        /// <summary>
        /// Reads no stream header itself, so the caller must already have consumed it and must pass
        /// the data size. The output path is TargetPath and FileName joined as plain strings, so
        /// TargetPath needs its trailing separator. An existing file at that path is overwritten.
        /// </summary>
        public NTBackupFileDataStream(NTBackupStream Reader, string TargetPath, string FileName, UInt64 DisplayableSize)
        {
            Int64 Limit = 0;
            Int64 BytesLeft = 0;
            Int64 AddSize = 0;
            System.IO.FileStream fs = null;

            try
            {
                fs = new System.IO.FileStream(TargetPath + FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);

                // Data of up to 1 MiB (1048576 bytes) is copied in one read; larger data goes in 1
                // MiB chunks, so Data never holds more than one chunk.
                UInt64 DividendLimit = 1048576;

                if (DisplayableSize <= DividendLimit)
                {
                    Data = Reader.ReadBytes((Int32)DisplayableSize);
                    fs.Write(Data, 0, (Int32)DisplayableSize);
                }
                else
                {
                    BytesLeft = (Int64)DisplayableSize;
                    Int32 iCnt = 0;
                    Limit = (Int64)DividendLimit;
                    // Example for 2621440 bytes: two full chunks leave 524288, which is less than
                    // a chunk, so Limit drops to 524288. After the third read BytesLeft is 0,
                    // Limit becomes 0 and the loop stops.
                    while (Limit > 0 && (Data = Reader.ReadBytes((Int32)Limit)) != null)
                    {
                        // iCnt cycles from 0 to 99, so RefreshUI fires on chunks 1, 101, 201 and
                        // so on.
                        if (iCnt == 0)
                        {
                            RefreshUI();
                            iCnt++;
                        }
                        else
                        {
                            iCnt++;
                            iCnt %= 100;
                        }
                        fs.Write(Data, 0, Data.Length);
                        BytesLeft = BytesLeft - Limit;
                        if (BytesLeft < Data.Length) Limit = BytesLeft;
                    }
                }
                fs.Close();
            }
            catch
            {
                // On any failure the output file is closed before the exception is rethrown; the
                // partly written file stays on disk.
                if (fs != null)
                    fs.Close();
                throw;
            }
            // Alignment and the corruption search work as in the base constructor, but here the
            // tags are CSUM, ETED, STAN and SPAD, and there is no SPAD exception.
            if (!GlobalData.Corrupted)
            {
                AddSize = (4 - (Reader.BaseStream.Position % 4)) % 4;
                Reader.BaseStream.Seek(AddSize, System.IO.SeekOrigin.Current);
            }
            else
            {
                byte[] tempBytes = new byte[GlobalData.BufferSize];
                Reader.BaseStream.Read(tempBytes, 0, GlobalData.BufferSize);
                while (Reader.BaseStream.Position < Reader.BaseStream.Length)
                {
                    Int32 tempIndex = 0;
                    Int32 streamIndex = GlobalData.BufferSize + 1;

                    String tempBufferString = Encoding.ASCII.GetString(tempBytes);
                    if (tempBufferString.Contains("CSUM"))
                        streamIndex = tempBufferString.IndexOf("CSUM");
                    if (tempBufferString.Contains("ETED"))
                    {
                        tempIndex = tempBufferString.IndexOf("ETED");
                        streamIndex = Math.Min(streamIndex, tempIndex);
                    }
                    if (tempBufferString.Contains("STAN"))
                    {
                        tempIndex = tempBufferString.IndexOf("STAN");
                        streamIndex = Math.Min(streamIndex, tempIndex);
                    }
                    if (tempBufferString.Contains("SPAD"))
                    {
                        tempIndex = tempBufferString.IndexOf("SPAD");
                        streamIndex = Math.Min(streamIndex, tempIndex);
                    }
                    if (streamIndex >= 0 && streamIndex < GlobalData.BufferSize + 1)
                    {
                        Reader.BaseStream.Seek(-(GlobalData.BufferSize - streamIndex), SeekOrigin.Current);
                        break;
                    }

                    Reader.BaseStream.Seek(-3, SeekOrigin.Current);
                    Reader.BaseStream.Read(tempBytes, 0, GlobalData.BufferSize);
                }
            }
        }
    }

    public class NTBackupVolumeDataStream : NTBackupDataStream
    {
        /// <summary>
        /// Loads the whole stream into Data instead of skipping it, then pads to the next four-byte
        /// boundary. There is no corruption search here, so the position depends on StreamLength
        /// being correct.
        /// </summary>
        public NTBackupVolumeDataStream(NTBackupStream Reader)
        {
            Header = new BackupStreamHeader(Reader);

            // An ETED or short header has length 0, so Data becomes an empty array.
            Data = Reader.ReadBytes((Int32)this.Header.StreamLength);
            long AddSize = ((4 - (Reader.BaseStream.Position % 4)) % 4);
            Reader.BaseStream.Seek(AddSize, System.IO.SeekOrigin.Current);
        }
    }
}
