using System.Windows.Forms;

namespace PrinoVex.Product.BKFRepair
{
    /// <summary>
    /// The splash window.
    /// </summary>
    class PrinoVexSplash : Form
    {
    }
}
