using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace PrinoVex.Product.BKFRepair
{
    /// <summary>
    /// Provides overall Environment variable and structure utilites
    /// </summary>
    public static class GlobalData
    {
        /// <summary>
        /// These are process-wide mutable flags with no synchronization, shared by every caller.
        /// </summary>
        public static bool Corrupted;
        public static bool StopProcessing;
        /// <summary>
        /// This is a const, so its value is compiled into each caller. Changing it needs dependent
        /// assemblies rebuilt.
        /// </summary>
        public const int BufferSize = 4096;
    }
    #region Enumerations

    /// <summary>
    /// Indicates the Data set types of the MTF Files
    /// </summary>
    public enum DataSetType
    {
        /// <summary>
        /// The values are implicit, 0 through 4. Reordering members changes any stored or compared
        /// integer.
        /// </summary>
        Root,
        Set,
        Volume,
        Folder,
        File
    }

    /// <summary>
    /// Provides string code types as per the MTF Standard.
    /// </summary>
    public enum StringCodeType : byte
    {
        /// <summary>
        /// The byte base type keeps this to the single byte used by the format field.
        /// </summary>
        None = 0,
        ANSI = 1,
        Unicode = 2
    }

    /// <summary>
    /// Provides OS indentifiers as per the MTF Standard.
    /// </summary>
    public enum OSData : byte
    {
        /// <summary>
        /// The codes are not contiguous. Casting an unlisted byte yields a value that is not a
        /// member, so callers should not assume a match.
        /// </summary>
        NetWare = 0x01,
        NetWare_SMS = 0x0D,
        Windows_NT = 0x0E,
        DOS_Windows_3X = 0x18,
        OS_2 = 0x19,
        Windows_95 = 0x1A,
        Macintosh = 0x1B,
        UNIX = 0x1C
    }

    /// <summary>
    /// Provides media attributes as per the MTF Standard.
    /// </summary>
    public enum MediaAttributes : ushort
    {
        /// <summary>
        /// These are single-bit flags without [Flags]. Test them with bitwise AND, and note that
        /// ToString on a combination prints a number.
        /// </summary>
        STREAM_CONTINUE = 0x0001,                                 // this is a continuation of previous medium
        STREAM_VARIABLE = 0x0002,                                 // this medium has variable block size
        STREAM_VAR_END = 0x0004,                                  // the block size in this medium is variable
        STREAM_ENCRYPTED = 0x0008,                                // logical blocks are encrypted in this medium
        STREAM_COMPRESSED = 0x0010,                               // logical blocks are compressed in this medium
        STREAM_CHECKSUMED = 0x0020,                               // block checksums are present in this medium
        STREAM_EMBEDDED_LENGTH = 0x0040,                          // length in bytes is embedded at start of every logical block

    }

    /// <summary>
    /// Provides file stream attibutes as per the MTF Standard.
    /// </summary>
    public enum FileStreamAttribute : ushort
    {
        /// <summary>
        /// These are single-bit flags; test each with bitwise AND rather than equality.
        /// </summary>
        STREAM_MODIFIED_BY_READ = 0x0001,       // this stream was modified as a result of opening the data set
        STREAM_CONTAINS_SECURITY = 0x0002,      // different from 0 -> this stream contains security-related data
        STREAM_IS_NON_PORTABLE = 0x0004,        // different from 0 -> this stream contains information that is not compatible among OSs
        STREAM_IS_SPARSE = 0x0008,              // different from 0 -> file is marked as sparse
    }

    /// <summary>
    /// Provides different MTF media based catalog types as per the standard.
    /// </summary>
    internal enum MediaBasedCatalogType : ushort
    {
        /// <summary>
        /// These are plain codes, not bits, so compare by equality.
        /// </summary>
        No_MBC = 0x0000,
        Type_1_MBC = 0x0001,    // an MBC is present, and only one type is stored per tape
        Type_2_MBC = 0x0002,    // an MBC is present, and multiple types are stored per tape
    }

    #endregion

    #region Block Attributes

    /// <summary>
    /// Provides different block attributes as per the standard.
    /// </summary>
    public enum BlockAttributes : UInt32
    {
        // Common Block Attributes
        MTF_CONTINUATION = 0x00000001,              // 1 if there are no more blocks in this data set
        /// <summary>
        /// Bit 0x00000002 is unused here.
        /// </summary>
        MTF_COMPRESSION = 0x00000004,               // 1 if data blocks in this data set are compressed
        MTF_EOS_AT_EOM = 0x00000008,                // 1 if the end of this media contained the end of a set

        // SSET/ESET Block Attributes
        MTF_SET_MAP_EXISTS = 0x00010000,            // 1 if an ESET has an ESPB block for a set map
        /// <summary>
        /// The bits 0x00010000 and 0x00020000 are reused with different meanings per block type, so
        /// the block type read decides which name applies. Because the values are duplicated,
        /// Enum.GetName may return any alias, and a switch cannot list two aliases.
        /// </summary>
        MTF_FDD_ALLOWED = 0x00020000,               // 1 if inclusion of FDD types is supported
        MTF_FDD_EXISTS = 0x00010000,                // 1 if this SSET contains one or more FDD files
        MTF_ENCRYPTION = 0x00020000,                // 1 if the data set is encrypted
        MTF_FDD_ABORTED = 0x00010000,               // 1 if the backup writing aborted
        MTF_END_OF_FAMILY = 0x00020000,             // 1 = last media in a media family

        /// <summary>
        /// 0x00040000 is the only value in the upper range without an alias.
        /// </summary>
        MTF_ABORTED_SET = 0x00040000,               // 1 = indicates the data was not written property (applicable to an SSET or EOTM block)
        /// <summary>
        /// These reuse the same two bits for the EOTM block.
        /// </summary>
        MTF_NO_ESET_PBA = 0x00010000,               // 1 = OTC ignores the last ESET PBA field in the EOTM's last media record
        MTF_INVALID_ESET_PBA = 0x00020000           // 1 = OTC treat last media record last ESET PBA field as a hint
    }

    #endregion

    #region Data Block Types

    /// <summary>
    /// Provides data block types as per the standard.
    /// </summary>
    public enum DataSetBlockType : uint
    {
        /// <summary>
        /// These are uint so a block type field can be compared directly. Unknown values are not
        /// members, so switches need a default.
        /// </summary>
        MTF_TAPE = 0x45504154, // Tape Descriptor Block;
        MTF_SSET = 0x54455353, // Start of Data Set Block
        MTF_VOLB = 0x424C4F56, // Volume Directory Block
        MTF_DIRB = 0x42524944, // Directory Directory Block
        MTF_FILE = 0x44455445, // File Directory Block
        MTF_CFIL = 0x4C494643, // Corrupt File Data Block
        MTF_ESPB = 0x42505345, // End of Set Pad Block
        MTF_ESET = 0x54455345, // End of Data Set Block
        MTF_EOTM = 0x4D544F45, // End of Tape Marker Block
        MTF_SFMB = 0x424D4653, // Soft Filemark Block
    }

    #endregion

    #region Tape Attributes

    internal enum TapeAttributes : uint
    {
        TAPE_SOFT_FILEMARK_BIT = 0x00000001,     // 1 if tape supports programmable filemarks
        TAPE_MEDIA_LABEL_BIT = 0x00000002,      // 1 if media label was requested by SaveMediaLabel bit
    }

    #endregion

    #region Volume Attributes

    internal enum EVOLBAttributes : uint
    {
        VOLB_NO_REDIRECT_RESTORE_BIT = 0x00000001,
        VOLB_NON_VOLUME_BIT = 0x00000002,
        VOLB_DEV_DRIVE_BIT = 0x00000004,
        VOLB_DEV_UNC_BIT = 0x00000008,
        VOLB_DEV_OS_SPEC_BIT = 0x00000010,
        VOLB_DEV_VEND_SPEC_BIT = 0x00000020
    }

    #endregion

    #region Directory Attributes

    internal enum EDIRBAttributes : uint
    {
        /// <summary>
        /// The bits start at 0x00000100. The low byte is left clear.
        /// </summary>
        DIRB_READ_ONLY_BIT = 0x00000100,
        DIRB_HIDDEN_BIT = 0x00000200,
        DIRB_SYSTEM_BIT = 0x00000400,
        DIRB_MODIFIED_BIT = 0x00000800,
        /// <summary>
        /// 0x00010000 here and FILE_IN_USE_BIT share a position, so interpret it with the enum that
        /// matches the block.
        /// </summary>
        DIRB_EMPTY_BIT = 0x00010000,
        DIRB_PATH_IN_STREAM_BIT = 0x00020000,
        DIRE_CORRUPT_BIT = 0x00040000
    }

    #endregion

    #region File Attributes

    /// <summary>
    /// This enum shares bit positions with EDIRBAttributes, so check the block type before testing.
    /// </summary>
    internal enum EFileAttributes : uint
    {
        FILE_READ_ONLY_BIT = 0x00000100,
        FILE_HIDDEN_BIT = 0x00000200,
        FILE_SYSTEM_BIT = 0x00000400,
        FILE_MODIFIED_BIT = 0x00000800,
        FILE_IN_USE_BIT = 0x00010000,           // 1 = file was in use when backed up
        FILE_NAME_IN_STREAM_BIT = 0x00020000,   // 1 = entire file name is stored in SPAD stream
        FILE_CORRUPT_BIT = 0x00040000,          // 1 = file data is corrupt according to BCRCs

    }

    #endregion

    #region Corrupt File Attributes

    internal enum ECFilAttributes : uint
    {
        /// <summary>
        /// The bits are independent, and more than one may be set.
        /// </summary>
        CFIL_LENGTH_CHANGE_BIT = 0x00010000,    // 1 = stream length was changed during backup
        CFIL_UNREADABLE_BLK_BIT = 0x00020000,   // 1 = OTC was unable to read a block from tape
        CFIL_DEADLOCK_BIT = 0x00040000          // 1 = OTC encountered an unexpected DBLK sequence
    }

    #endregion

    #region SSET Attributes

    internal enum ESSETAttributes : uint
    {
        /// <summary>
        /// Several set-type bits may appear together, so test each one separately.
        /// </summary>
        SSET_TRANSFER_BIT = 0x00000001,         // data set type = Full, incremental or differential
        SSET_COPY_BIT = 0x00000002,             // data set type = Copy
        SSET_NORMAL_BIT = 0x00000004,           // data set type = Normal
        SSET_DIFFERENTIAL_BIT = 0x00000008,     // data set type = Differential
        SSET_INCREMENTAL_BIT = 0x00000010,      // data set type = Incremental
        SSET_DAILY_BIT = 0x00000020,            // data set type = Daily
    }

    #endregion
}
