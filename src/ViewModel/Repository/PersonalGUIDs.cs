/*
 * Copies the personal code-to-GUID map from ProductGuidsHelper at construction and hands out a
 * single GUID by key or the whole dictionary itself.
 */
using System.Collections.Generic;
using TTCleanStates.Utility;

namespace TTCleanStates.ViewModel.Repository
{
    class PersonalGUIDs
    {
        private Dictionary<string, string> productGUIDs; //key is the state MSI code, value is GUID

        public PersonalGUIDs()
        {
            Logger.Instance.Info("PersonalGUIDs");
            productGUIDs = new Dictionary<string, string>();
            ProductGuidsHelper productGuidsHelper = new ProductGuidsHelper();
            var productGuids = productGuidsHelper.GetPersonalProductGuids(false);
            foreach (var keyValuePair in productGuids)
            {
                // Add throws on a duplicate code, so construction fails if the source repeats one.
                productGUIDs.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }

        public string GetGUIDs(string key)
        {
            Logger.Instance.Info("PersonalGUIDs:GetGUIDs() - " + key);
            // Throws KeyNotFoundException for an unknown code.
            return productGUIDs[key];
        }

        public Dictionary<string, string> GetGUIDs()
        {
            Logger.Instance.Info("PersonalGUIDs:GetGUIDs()");
            return productGUIDs;
        }
    }
}
