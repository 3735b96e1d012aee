using System.Collections.Generic;
using Microsoft.Win32;

namespace TTCleanStates.Utility
{
    /// <summary>
    /// Reads the installed states' product codes from the edition's state registry key: one value
    /// per state, named "w" + MCT + "per" or "bpm", whose data is the product code.
    /// </summary>
    public class ProductGuidsHelper
    {
        public Dictionary<string, string> GetPersonalProductGuids(bool is64BitView)
        {
            return GetProductGuids("SOFTWARE\\Intuit\\TY21\\PERSTATES", is64BitView);
        }

        public Dictionary<string, string> GetBizProductGuids(bool is64BitView)
        {
            return GetProductGuids("SOFTWARE\\Intuit\\TY21\\BIZSTATES", is64BitView);
        }

        /// <summary>
        /// Empty when the key is absent.
        /// </summary>
        private static Dictionary<string, string> GetProductGuids(string pathofRegKey, bool is64BitView)
        {
            var productGuids = new Dictionary<string, string>();
            using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, is64BitView ? RegistryView.Registry64 : RegistryView.Registry32))
            using (RegistryKey rk = regKey.OpenSubKey(pathofRegKey))
            {
                if (rk == null)
                {
                    Logger.Instance.Debug("ProductGuidsHelper:GetProductGuids() - Unable to find " + pathofRegKey);
                    return productGuids;
                }
                foreach (string valueName in rk.GetValueNames())
                {
                    productGuids[valueName] = rk.GetValue(valueName)?.ToString();
                }
            }
            return productGuids;
        }
    }
}
