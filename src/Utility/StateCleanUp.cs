using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TTCleanStates.Model;

namespace TTCleanStates.Utility
{
    /// <summary>
    /// Runs the clean-up steps in a fixed order: the forms cache, then the update service's download
    /// cache, then the uninstall, then the leftover forms folder. Each step runs only if the step
    /// before it succeeded.
    /// </summary>
    public static class StateCleanUp
    {
        private const string intuitUpdaterSvcName = "IntuitUpdateServiceV4";

        private const int MaxAttempts = 5;

        /// <summary>
        /// 1. Clean up TTD cache
        /// 2. Stop a service and clean up ESD Local Cache
        /// 3. Start the service
        /// 4. Uninstall the state
        /// 5. Clean up state forms, if present after uninstalling state
        /// </summary>
        public static bool PerformCleanUp(FormsetInfo stateFSInfo, string stateMSICode, string stateGUID, string currentSKU)
        {
            // step 1: clean up ttd cache
            if (CleanUpTTDCacheFolder(currentSKU, stateFSInfo.Abbreviation))
            {
                // step 2: try deleting ESDCache
                bool success = CleanUpESDCache();

                // if failed stop service and try deleting ESDCache
                if (!success)
                {
                    // The download cache may fail to delete while the update service is running.
                    // The service is stopped, the delete is retried, and the service is started
                    // again, waiting up to 60000 ms for each stop and start.
                    if (Helpers.StopService(intuitUpdaterSvcName, 60000))
                    {
                        //try again
                        success = CleanUpESDCache();
                        //step 3: start service, whether or not the retried delete succeeded
                        if (Helpers.StartService(intuitUpdaterSvcName, 60000))
                        {
                            Logger.Instance.Info("Service restart success");
                        }
                        else
                        {
                            // success ends up true only if the retried delete and the restart both
                            // succeeded, so a service left stopped also skips the uninstall.
                            success = false;
                            Logger.Instance.Info("Unable to start service");
                        }
                    }
                    else
                    {
                        // success stays false here, so the uninstall and the folder handling below
                        // are skipped.
                        Logger.Instance.Info("Unable to stop service");
                    }
                }

                //proceed with uninstalling state forms, if the caches were cleared
                if (success)
                {
                    //step 4: Uninstall the state forms
                    bool uninstallSucceeded = UninstallState(stateGUID, stateFSInfo.DisplayName);
                    //step 5: clean up forms folder

                    string formsPathPattern = Path.Combine(InstallHelper.Instance.FormsInstallDir, stateFSInfo.MCT + "_");
                    // Takes the first forms folder whose name begins with the formset's MCT plus
                    // an underscore, or an empty string if there is none. Any other matches are
                    // left untouched.
                    string stateFormsDir = Directory.GetDirectories(InstallHelper.Instance.FormsInstallDir).Where(s => s.StartsWith(formsPathPattern)).FirstOrDefault() ?? "";


                    if (!string.IsNullOrWhiteSpace(stateFormsDir) && Directory.Exists(stateFormsDir))
                    {
                        // If the uninstall succeeded, a folder that is still present is leftover
                        // and gets deleted. If the uninstall failed, the folder may still hold the
                        // user's forms, so it is moved to the desktop instead.
                        if (uninstallSucceeded)
                        {
                            Logger.Instance.Info($"Dir {stateFormsDir} exists even after uninstallation; Forcing removal.");
                            Helpers.DeleteDirRecursively(stateFormsDir);
                        }
                        else
                        {
                            //back up form folder to desktop
                            try
                            {
                                // The startup timestamp in the name keeps this backup from
                                // colliding with backups made on earlier runs.
                                string dirName = new DirectoryInfo(stateFormsDir).Name + "_BackUp_" + Helpers.StartUpTimeStampAsFileName;
                                string backUpFormFolderinDesktop = Path.Combine(Helpers.UserDesktop, dirName);
                                Helpers.MoveDir(stateFormsDir, backUpFormFolderinDesktop);
                                Logger.Instance.Info("Your " + stateFSInfo.DisplayName + " forms are backed up at:  " + backUpFormFolderinDesktop);
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.Error(ex, "Unable to back up Forms.");
                                return false;
                            }
                        }
                    }
                    return uninstallSucceeded;
                }
            }
            // A cache that could not be cleared ends here, before the uninstall.
            return false;
        }


        /// <summary>
        /// Deletes the edition's Cache folder, perwin.ini and the state's FAXML file under the TY21
        /// app-data folder. If the edition folder is missing there is nothing to clear, and this
        /// counts as success.
        /// </summary>
        private static bool CleanUpTTDCacheFolder(string currentSKU, string stateTwoLetterCode)
        {
            string commonPath = Path.Combine(Helpers.UserAppData, "Intuit\\TurboTax", "TY21");
            //for home and business, it would be Home
            currentSKU = currentSKU.ToLower().Replace("homeandbusiness", "Home");

            // The edition name is lower-cased before it is used in the path; for example "Deluxe"
            // becomes "deluxe".
            string currentSKUPath = Path.Combine(commonPath, currentSKU);
            if (Directory.Exists(currentSKUPath))
            {
                try
                {

                    //check and delete cache directory
                    string cacheDirPath = Path.Combine(currentSKUPath, "Cache");
                    string perwin = Path.Combine(currentSKUPath, "perwin.ini");
                    // The file name is built from the two-letter code; for example "CA" gives
                    // S2021ZCA.xml.
                    string faxMLPath = Path.Combine(currentSKUPath, "FAXML", "S2021Z" + stateTwoLetterCode + ".xml");

                    Helpers.DeleteDirRecursively(cacheDirPath);
                    Helpers.DeleteFile(perwin);
                    Helpers.DeleteFile(faxMLPath);

                    Logger.Instance.Info("Successfully deleted the Forms cache folder.");
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ex, "Unable to clean up Forms Cache");
                    return false;
                }
            }
            else
            {
                Logger.Instance.Info("Cache dir " + currentSKUPath + " doesn't exist.");
            }
            return true;
        }

        /// <summary>
        /// The Data folder is cleared only when the Global folder is deleted first. Returns false
        /// only when a delete throws.
        /// </summary>
        private static bool CleanUpESDCache()
        {
            string commonpath = Path.Combine(Helpers.ProgramData, "Intuit\\Common\\Update Service\\v4\\");
            string globalESDCachePath = Path.Combine(commonpath, "Global");
            string dataESDCachePath = Path.Combine(commonpath, "Data");
            try
            {
                if (Helpers.DeleteDirRecursively(globalESDCachePath))
                    Helpers.DeleteDirRecursively(dataESDCachePath);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "Unable to clean up ESD Cache");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs a silent msiexec uninstall with a verbose log written to the application directory.
        /// Returns true only if the process exits with code 0.
        /// </summary>
        private static bool UninstallState(string stateGUID, string stateName)
        {
            int exitCode = -1;

            Guid productCode;
            // A GUID that does not parse is not passed to msiexec; the uninstall is reported as
            // failed.
            if (!Guid.TryParse(stateGUID, out productCode))
            {
                Logger.Instance.Info("Invalid product code for " + stateName + "; skipping uninstall.");
                return false;
            }

            string installLogfile = $"{Helpers.StartUpTimeStampAsFileName}_SU_{stateName}.log";
            string stateUninstallLogFilePath = Path.Combine(Helpers.ApplicationDirectory, installLogfile);
            // The "B" format wraps the GUID in braces, the form msiexec expects for a product
            // code.
            ProcessStartInfo startInfo = new ProcessStartInfo("msiexec.exe", "/uninstall " + productCode.ToString("B") + " /NORESTART /QN /L*V \"" + stateUninstallLogFilePath + "\"");
            Logger.Instance.Info("Uninstalling using:  " + startInfo.Arguments);
            startInfo.UseShellExecute = true;
            Process proc = Process.Start(startInfo);
            proc.WaitForExit(60 * 1000);//wait for a min and get status        
            int count = 0;
            // Waits up to 60 s, then polls up to 5 more times at 20 s each, so about 160 s in all.
            // If the process has not exited by then, the result is false.
            while (!proc.HasExited && count < MaxAttempts)
            {
                Logger.Instance.Info($"Status check on uninstall process - attempt [{count++}/{MaxAttempts}].");
                Thread.Sleep(20 * 1000);//20s
            }
            if (proc.HasExited) { exitCode = proc.ExitCode; }
            proc.Dispose();
            return exitCode == 0;
        }
    }
}
