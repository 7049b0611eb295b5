using System.Configuration;

namespace PrinoVex.Product.BKFRepair.Classes
{
    /// <summary>
    /// Reads the program's settings (appSettings of BKFRepair.exe.config).
    /// </summary>
    internal static class Settings
    {
        internal static string GetSettingValue(string key)
        {
            // Gives null when the key is missing from appSettings.
            return ConfigurationManager.AppSettings[key];
        }
    }
}
