/*
 * Copies the business code-to-GUID map from ProductGuidsHelper into its own dictionary at
 * construction. It then exposes that map by key, as a key set, or whole, and MainViewModel uses
 * the whole map.
 */
using System.Collections.Generic;
using TTCleanStates.Utility;

namespace TTCleanStates.ViewModel.Repository
{
    class BusinessGUIDs
    {
        private Dictionary<string, string> productGUIDs; //key is the state MSI code, value is GUID

        public BusinessGUIDs()
        {
            Logger.Instance.Info("BusinessGUIDs");
            productGUIDs = new Dictionary<string, string>();
            ProductGuidsHelper productGuidsHelper = new ProductGuidsHelper();
            var productGuids = productGuidsHelper.GetBizProductGuids(false);
            foreach (var keyValuePair in productGuids)
            {
                // Add throws on a duplicate key, so construction fails if the source repeats a
                // code.
                productGUIDs.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }

        public string GetGUIDs(string key)
        {
            Logger.Instance.Info("BusinessGUIDs:GetGUIDs() - " + key);
            // Throws KeyNotFoundException for an unknown code.
            return productGUIDs[key];
        }

        public Dictionary<string, string>.KeyCollection GetStateID()
        {
            Logger.Instance.Info("BusinessGUIDs:GetGUIDs()");
            return productGUIDs.Keys;
        }

        public Dictionary<string, string> GetGUIDs()
        {
            Logger.Instance.Info("BusinessGUIDs:GetGUIDs()");
            // Returns the dictionary itself, so changes made by callers affect later lookups.
            return productGUIDs;
        }
    }
}
