using System.Collections;

namespace PrinoVex.Product.BKFRepair
{
    /// <summary>
    /// What BKFFile.f_AnalysingSet works on: the archive, its size and the list it fills with SSET positions.
    /// </summary>
    public class ThreadData
    {
        public ulong TotalSize;
        public NTBackupStream mStream;
        /// <summary>
        /// The list is kept by reference, so positions added during the analysis are seen by
        /// whoever passed it in.
        /// </summary>
        public ArrayList SSETList;

        public ThreadData(ulong TotalSize, NTBackupStream mStream, ArrayList SSETList)
        {
            this.TotalSize = TotalSize;
            this.mStream = mStream;
            this.SSETList = SSETList;
        }
    }
}
