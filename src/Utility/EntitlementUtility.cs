/*
 * Locates an installed edition through the machine's Uninstall entries, and reads or rewrites that
 * edition's entitlement file, which is kept under ProgramData and protected with DPAPI in machine
 * scope. Both entitlement methods follow the same path. They build the file path from the edition
 * flag, decrypt and parse the file in LoadEntitlementFile, then pick root children by their Type
 * attribute in GetItems. Reading turns each picked Item into an installed state or upgrade.
 * Repairing edits Value attributes in the parsed document and writes it back, encrypted, over the
 * same file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using Microsoft.Win32;
using TTCleanStates.Model;
using TTCleanStates.Model.Interface;

namespace TTCleanStates.Utility
{
    /// <summary>
    /// Finds the installed product and reads and repairs its entitlement file, an XML document
    /// encrypted for the machine with DPAPI whose root holds one Item element per entitlement.
    /// </summary>
    public static class EntitlementUtility
    {
        private const string UninstallRegKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        /// <summary>
        /// The install folder of the Uninstall entry whose DisplayName is applicationName, or an
        /// empty string when there is none.
        /// </summary>
        public static string GetInstallConfigFilePath(string applicationName)
        {
            // The 32-bit view is opened explicitly, so on a 64-bit system only the Uninstall
            // entries of 32-bit programs are searched.
            using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey uninstallKey = regKey.OpenSubKey(UninstallRegKey))
            {
                // A missing Uninstall key gives an empty loop, so the method falls through to the
                // log and returns an empty string.
                foreach (string productKeyName in uninstallKey?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey productKey = uninstallKey.OpenSubKey(productKeyName))
                    {
                        // string.Equals(object) is false for a null or non-string DisplayName, so
                        // unopenable subkeys and unnamed entries are skipped; the match is exact
                        // and case-sensitive.
                        if (applicationName.Equals(productKey?.GetValue("DisplayName")))
                        {
                            // The first matching entry wins; an entry without InstallLocation
                            // yields an empty string.
                            return productKey.GetValue("InstallLocation", string.Empty).ToString();
                        }
                    }
                }
            }
            Logger.Instance.Error("EntitlementUtility:GetInstallConfigFilePath() - Unable to find " + applicationName);
            return string.Empty;
        }

        /// <summary>
        /// The entitlement items of the given Type, as InstalledState for "tt_state" and as
        /// InstalledUpgrade otherwise; empty when the edition has no entitlement file.
        /// </summary>
        public static ObservableCollection<IEntitlementInstalledItem> GetEntitlementInstalledItems(string itemType, bool isBiz)
        {
            var installedItems = new ObservableCollection<IEntitlementInstalledItem>();
            string entitlementFilePath = GetEntitlementFilePath(isBiz);
            if (!File.Exists(entitlementFilePath))
            {
                Logger.Instance.Info("EntitlementUtility:GetEntitlementInstalledItems() - No entitlement file at " + entitlementFilePath);
                return installedItems;
            }

            // Attributes missing on an Item come back as empty strings, so a partial Item still
            // yields an entry.
            foreach (XmlElement item in GetItems(LoadEntitlementFile(entitlementFilePath), itemType))
            {
                string name = item.GetAttribute("Name");
                string value = item.GetAttribute("Value");
                string paymentMethod = item.GetAttribute("PaymentMethod");
                // Only the exact type "tt_state" gives InstalledState; any other type, such as
                // "tt_upgrade", gives InstalledUpgrade.
                installedItems.Add(itemType == "tt_state"
                    ? (IEntitlementInstalledItem)new InstalledState(name, value, paymentMethod)
                    : new InstalledUpgrade(name, value, paymentMethod));
            }
            return installedItems;
        }

        /// <summary>
        /// Rewrites every state entitlement that holds the formset's MCT in place of its formset id.
        /// </summary>
        public static void EncryptAndSavePersonalEntitlementFile(string mct, string formsetId, bool isBiz)
        {
            string entitlementFilePath = GetEntitlementFilePath(isBiz);
            // Unlike the reader, this method does not check that the file exists, so a missing
            // file throws here.
            XmlDocument entitlement = LoadEntitlementFile(entitlementFilePath);
            foreach (XmlElement item in GetItems(entitlement, "tt_state"))
            {
                // The comparison ignores case, so a Value of "CAI" matches an mct of "cai"; every
                // matching item is changed, not just the first.
                if (item.GetAttribute("Value").Equals(mct, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Instance.Info("EntitlementUtility:EncryptAndSavePersonalEntitlementFile() - " + item.GetAttribute("Name") + " set to " + formsetId);
                    item.SetAttribute("Value", formsetId);
                }
            }

            using (MemoryStream stream = new MemoryStream())
            {
                entitlement.Save(stream);
                // The whole document is saved and re-encrypted over the original file, so items of
                // other types are written back unchanged.
                File.WriteAllBytes(entitlementFilePath, ProtectedData.Protect(stream.ToArray(), null, DataProtectionScope.LocalMachine));
            }
        }

        private static string GetEntitlementFilePath(bool isBiz)
        {
            return Path.Combine(Helpers.ProgramData, "Intuit\\TurboTax\\TY21", isBiz ? "Business" : "Personal", "Entitlement.dat");
        }

        private static XmlDocument LoadEntitlementFile(string entitlementFilePath)
        {
            // Unprotect throws a CryptographicException when the bytes were not protected on this
            // machine in machine scope.
            byte[] xml = ProtectedData.Unprotect(File.ReadAllBytes(entitlementFilePath), null, DataProtectionScope.LocalMachine);
            XmlDocument entitlement = new XmlDocument();
            using (MemoryStream stream = new MemoryStream(xml))
            {
                entitlement.Load(stream);
            }
            return entitlement;
        }

        private static IEnumerable<XmlElement> GetItems(XmlDocument entitlement, string itemType)
        {
            // Only direct children of the root are considered; comments and text nodes are dropped
            // by OfType, and the Type match is exact.
            return entitlement.DocumentElement.ChildNodes.OfType<XmlElement>().Where(item => item.GetAttribute("Type") == itemType);
        }
    }
}
