/*
 * Holds a static log4net logger, reassigned on each construction, that BKFFile.WriteLog writes
 * through.
 */
using log4net;

namespace BKFLibrary
{
    class BKFHelper
    {
        #region Decalarations
        public static ILog m_objLogFile;
        #endregion
        #region Methods
        public BKFHelper()
        {
            m_objLogFile = LogManager.GetLogger("BKF Library");
        }
        #endregion
    }
}
