/*
 * Declares the shell32 SHGetFileInfo call, the SHFILEINFO structure it fills and the two flags the
 * window passes to it.
 */
using System;
using System.Runtime.InteropServices;

namespace PrinoVex.Product.BKFRepair
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        /// <summary>
        /// The 260 and 80 character buffers match the fixed arrays of the native structure, so the
        /// marshalled size agrees with what shell32 writes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    [Flags]
    enum SHGFI : uint
    {
        /// <summary>
        /// Combined with ICON, this flag asks for the small icon instead of the large one.
        /// </summary>
        SMALLICON = 0x000000001,
        ICON = 0x000000100
    }

    /// <summary>
    /// The shell32 calls that the window makes.
    /// </summary>
    class Win32
    {
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);
    }
}
