namespace TTCleanStates.Utility
{
    /// <summary>
    /// Knows which edition is worked on and where that edition's forms are installed.
    /// </summary>
    public class InstallHelper
    {
        private static readonly InstallHelper instance = new InstallHelper();

        private bool isTTBiz = false;

        public static InstallHelper Instance
        {
            get { return instance; }
        }

        public void setTTBiz(bool isBiz)
        {
            isTTBiz = isBiz;
        }

        /// <summary>
        /// The edition's install folder, which ends with a separator, followed by "Forms".
        /// </summary>
        public string FormsInstallDir
        {
            get
            {
                string applicationName = isTTBiz ? "TurboTax Business 2021" : "TurboTax 2021";
                return EntitlementUtility.GetInstallConfigFilePath(applicationName) + "Forms";
            }
        }
    }
}
