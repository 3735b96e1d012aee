using System;
using System.IO;
using System.ServiceProcess;

namespace TTCleanStates.Utility
{
    /// <summary>
    /// The folders the tool works in, and the file, folder and service operations of the clean-up.
    /// </summary>
    public static class Helpers
    {
        private static readonly string startUpTimeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");

        public static string ApplicationDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// The time the tool started, the same for the whole run, in a form fit for a file name.
        /// </summary>
        public static string StartUpTimeStampAsFileName
        {
            get { return startUpTimeStamp; }
        }

        public static string UserAppData
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
        }

        public static string UserDesktop
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); }
        }

        public static string ProgramData
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
        }

        /// <summary>
        /// Returns true when the folder was there and is deleted, false when it was absent. A
        /// failure to delete is thrown to the caller.
        /// </summary>
        public static bool DeleteDirRecursively(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                return false;
            }
            Directory.Delete(dirPath, true);
            Logger.Instance.Info("Deleted " + dirPath);
            return true;
        }

        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                Logger.Instance.Info("Deleted " + filePath);
            }
        }

        public static void MoveDir(string sourceDirPath, string destinationDirPath)
        {
            Directory.Move(sourceDirPath, destinationDirPath);
        }

        public static bool StopService(string serviceName, int timeoutMilliseconds)
        {
            return ChangeServiceStatus(serviceName, timeoutMilliseconds, ServiceControllerStatus.Stopped);
        }

        public static bool StartService(string serviceName, int timeoutMilliseconds)
        {
            return ChangeServiceStatus(serviceName, timeoutMilliseconds, ServiceControllerStatus.Running);
        }

        /// <summary>
        /// Stops or starts the service and waits for it to reach that status; false, logged, when
        /// it can't be done within the time given.
        /// </summary>
        private static bool ChangeServiceStatus(string serviceName, int timeoutMilliseconds, ServiceControllerStatus status)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (status == ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                    }
                    else
                    {
                        service.Start();
                    }
                    service.WaitForStatus(status, TimeSpan.FromMilliseconds(timeoutMilliseconds));
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "Unable to bring service " + serviceName + " to " + status);
                return false;
            }
        }

        public static void DumpEnvDetails()
        {
            Logger.Instance.Info("OS: " + Environment.OSVersion);
            Logger.Instance.Info("64-bit OS: " + Environment.Is64BitOperatingSystem + ", 64-bit process: " + Environment.Is64BitProcess);
            Logger.Instance.Info("CLR: " + Environment.Version);
            Logger.Instance.Info("Machine: " + Environment.MachineName);
            Logger.Instance.Info("User: " + Environment.UserDomainName + "\\" + Environment.UserName);
            Logger.Instance.Info("Application directory: " + ApplicationDirectory);
        }
    }
}
