using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using TTCleanStates.Utility;
using TTCleanStates.ViewModel;
using Xunit;

// The tests share the host's places (the registry, /usr/share, the process environment).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TTCleanStates.Tests
{
    /// <summary>
    /// Builds the host's places in temporary folders: the registry under MONO_REGISTRY_PATH, the
    /// install folders, the caches and the entitlement files. Dispose removes them.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public readonly string Root = CreateTempDir();

        static TestHost()
        {
            // Mono reads MONO_REGISTRY_PATH once, at the first registry call.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", CreateTempDir());
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public TestHost()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "AppData"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Desktop);
            Directory.CreateDirectory(Desktop);
        }

        public string Desktop
        {
            get { return Path.Combine(Root, "Desktop"); }
        }

        /// <summary>
        /// The edition's Uninstall entry, its Installer/Config.xml whose prd.ini Product is the SKU,
        /// and its Forms folder. Returns the install folder, which ends with a separator.
        /// </summary>
        public string Install(bool isBiz, string sku)
        {
            string installDir = Path.Combine(Root, isBiz ? "Business" : "Personal") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(installDir, "Forms"));
            Directory.CreateDirectory(Path.Combine(installDir, "Installer"));
            File.WriteAllText(Path.Combine(installDir, "Installer", "Config.xml"),
                "<ProductConfiguration name=\"Tax " + sku + "\" version=\"21.0\"><INIFiles><INIFile name=\"prd.ini\">" +
                "<FileEntry><Key>Channel</Key><Value>Retail</Value></FileEntry>" +
                "<FileEntry><Key>Product</Key><Value>" + sku + "</Value></FileEntry></INIFile></INIFiles></ProductConfiguration>");
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + sku))
            {
                entry.SetValue("DisplayName", isBiz ? "TurboTax Business 2021" : "TurboTax 2021");
                entry.SetValue("InstallLocation", installDir);
            }
            return installDir;
        }

        /// <summary>
        /// The state's forms folder and, unless productCode is null, its value in the state key.
        /// Returns the forms folder.
        /// </summary>
        public string AddState(bool isBiz, string mct, string productCode)
        {
            if (productCode != null)
            {
                using (RegistryKey states = Registry.LocalMachine.CreateSubKey(isBiz ? "SOFTWARE\\Intuit\\TY21\\BIZSTATES" : "SOFTWARE\\Intuit\\TY21\\PERSTATES"))
                {
                    states.SetValue("w" + mct + (isBiz ? "bpm" : "per"), productCode);
                }
            }
            string formsDir = Path.Combine(Root, isBiz ? "Business" : "Personal", "Forms", mct + "_2021");
            Directory.CreateDirectory(formsDir);
            File.WriteAllText(Path.Combine(formsDir, "forms.dat"), mct);
            return formsDir;
        }

        /// <summary>
        /// The edition folder's forms cache (Cache, perwin.ini, the state's FAXML file), then the
        /// update service's download cache (Global, Data), each holding a file. Returns their paths.
        /// </summary>
        public string[] AddCaches(string editionFolder, string abbreviation)
        {
            string edition = Path.Combine(Root, "AppData", "Intuit", "TurboTax", "TY21", editionFolder);
            string download = Path.Combine(Helpers.ProgramData, "Intuit", "Common", "Update Service", "v4");
            string[] caches =
            {
                Path.Combine(edition, "Cache"), Path.Combine(edition, "perwin.ini"), Path.Combine(edition, "FAXML", "S2021Z" + abbreviation + ".xml"),
                Path.Combine(download, "Global"), Path.Combine(download, "Data")
            };
            foreach (string cache in caches)
            {
                string file = Path.HasExtension(cache) ? cache : Path.Combine(cache, "cached.dat");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, editionFolder);
            }
            return caches;
        }

        public static bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public static string EntitlementFile(bool isBiz)
        {
            return Path.Combine(Helpers.ProgramData, "Intuit", "TurboTax", "TY21", isBiz ? "Business" : "Personal", "Entitlement.dat");
        }

        public void WriteEntitlement(bool isBiz, string items)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(EntitlementFile(isBiz)));
            byte[] xml = Encoding.UTF8.GetBytes("<Entitlements>" + items + "</Entitlements>");
            File.WriteAllBytes(EntitlementFile(isBiz), ProtectedData.Protect(xml, null, DataProtectionScope.LocalMachine));
        }

        public string ReadEntitlement(bool isBiz)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(EntitlementFile(isBiz)), null, DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// The log that the uninstall of the state writes, as StateCleanUp names it.
        /// </summary>
        public static string UninstallLog(string stateName)
        {
            return Path.Combine(Helpers.ApplicationDirectory, Helpers.StartUpTimeStampAsFileName + "_SU_" + stateName + ".log");
        }

        /// <summary>
        /// Sets the view model's events as MainWindow does, answering the confirmation with consent,
        /// and records what they were given.
        /// </summary>
        public static List<string> WireWindow(MainViewModel viewModel, bool consent)
        {
            var events = new List<string>();
            viewModel.StatesRemoveConfirmEvent += message => { events.Add("confirm"); return consent; };
            viewModel.StatesRemoveErrorEvent += error => events.Add("error: " + error);
            viewModel.StatesRemoveStartEvent += () => events.Add("start");
            viewModel.StatesRemoveEndEvent += () => events.Add("end");
            return events;
        }

        public void Dispose()
        {
            // A view model that switched to the business edition leaves the process-wide helper there.
            InstallHelper.Instance.setTTBiz(false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            if (Directory.Exists(Path.Combine(Helpers.ProgramData, "Intuit")))
            {
                Directory.Delete(Path.Combine(Helpers.ProgramData, "Intuit"), true);
            }
            foreach (string log in Directory.GetFiles(Helpers.ApplicationDirectory, "*_SU_*.log"))
            {
                File.Delete(log);
            }
            Directory.Delete(Root, true);
        }

        private static string CreateTempDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TTCleanStates.Tests", Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
