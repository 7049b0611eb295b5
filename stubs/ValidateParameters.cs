// Stand-in for the maker's licence helper SysStartUpHelper, which can't be had here.
// DeletePCFFile deletes the licence file it is given, so that the product asks for activation again.
using System.IO;

namespace SysStartUpHelper
{
    public static class ValidateParameters
    {
        public static void DeletePCFFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
