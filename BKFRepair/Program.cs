using System;
using System.Windows.Forms;

namespace PrinoVex.Product.BKFRepair
{
    static class Program
    {
        /// <summary>
        /// The main entry point: the demo edition of the window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before the first window is made, or WinForms throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new BKFRepair("DEMO", "100"));
        }
    }
}
