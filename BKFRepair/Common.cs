/*
 * Holds process-wide static state: a flag that starts true, an empty file name, a named log4net
 * logger and a set of string settings that start empty. Creating an instance loads the log4net
 * configuration.
 */
using System;

using System.Windows.Forms;
using PrinoVex;
using log4net;

namespace PrinoVex.Product.BKFRepair
{
    class Common
    {
        internal static bool IsDemoVersion = true;
        internal static string m_PCF_File_Name = string.Empty;
        /// <summary>
        /// The logger is fetched once at type load, and its output follows whatever configuration
        /// the constructor loads.
        /// </summary>
        internal static ILog LogFile = log4net.LogManager.GetLogger("PrinoVex Exchange BKF Recovery");

        internal Common()
        {
            log4net.Config.XmlConfigurator.Configure();
        }

        internal class AppSettings
        {
            internal static string Company = "";
            internal static string Product = "";
            internal static string Version = "";
            internal static string VersionSequence = "";
            internal static string ProductWebsite = "";
            internal static string BuyWebsite = "";
            internal static string ReleaseBuild = "";
            internal static string AppDirPath = "";
            internal static string ScanFileExt = "";
            internal static string SupportWebsite = "";

        }

    }
}
