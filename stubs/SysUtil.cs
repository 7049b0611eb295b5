// Stand-in for the maker's SysFramework.Tools library (its about box), which can't be had here.
// It shows the values the program hands it in a plain message box.
using System.Windows.Forms;

namespace SysFramework.Tools
{
    public static class SysUtil
    {
        public static void ShowAboutUs(string company, string product, string version, string buyWebsite)
        {
            MessageBox.Show(product + "\nVersion " + version + "\n" + company + "\n" + buyWebsite, "About " + product);
        }
    }
}
