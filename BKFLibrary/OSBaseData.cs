/*
 * Stands for the OS-specific part of a backup block: an empty base type and one subclass for each
 * operating system and block kind (directory, file and, for two systems, volume).
 * NTBackupStream.ReadOsSpecificData picks the subclass. The caller gets only the type back,
 * because no class here holds a field.
 */
namespace PrinoVex.Product.BKFRepair
{
    /// <summary>
    /// OS specific data of a block, as NTBackupStream.ReadOsSpecificData finds it.
    /// </summary>
    public class OSBaseData
    {
    }

    /// <summary>
    /// Every subclass has an empty body and a constructor that takes the reader but never touches
    /// it. Building one reads no bytes and leaves the stream position where it was.
    /// </summary>
    public class NetwareDirB : OSBaseData { public NetwareDirB(NTBackupStream Reader) { } }
    public class NetwareFile : OSBaseData { public NetwareFile(NTBackupStream Reader) { } }
    public class NetwareSMSDirB : OSBaseData { public NetwareSMSDirB(NTBackupStream Reader) { } }
    public class NetwareSMSFile : OSBaseData { public NetwareSMSFile(NTBackupStream Reader) { } }
    public class NetwareSMEDirB : OSBaseData { public NetwareSMEDirB(NTBackupStream Reader) { } }
    public class NetwareSMEFile : OSBaseData { public NetwareSMEFile(NTBackupStream Reader) { } }
    public class WindowsNT0DirB : OSBaseData { public WindowsNT0DirB(NTBackupStream Reader) { } }
    public class WindowsNT0File : OSBaseData { public WindowsNT0File(NTBackupStream Reader) { } }
    /// <summary>
    /// Only WindowsNT1 and Macintosh have a VolB type; the other systems have only directory and
    /// file types.
    /// </summary>
    public class WindowsNT1VolB : OSBaseData { public WindowsNT1VolB(NTBackupStream Reader) { } }
    public class WindowsNT1DirB : OSBaseData { public WindowsNT1DirB(NTBackupStream Reader) { } }
    public class WindowsNT1File : OSBaseData { public WindowsNT1File(NTBackupStream Reader) { } }
    public class OS2DirB : OSBaseData { public OS2DirB(NTBackupStream Reader) { } }
    public class OS2File : OSBaseData { public OS2File(NTBackupStream Reader) { } }
    public class Windows95DirB : OSBaseData { public Windows95DirB(NTBackupStream Reader) { } }
    public class Windows95File : OSBaseData { public Windows95File(NTBackupStream Reader) { } }
    public class MacintoshVolB : OSBaseData { public MacintoshVolB(NTBackupStream Reader) { } }
    public class MacintoshDirB : OSBaseData { public MacintoshDirB(NTBackupStream Reader) { } }
    public class MacintoshFile : OSBaseData { public MacintoshFile(NTBackupStream Reader) { } }
}
