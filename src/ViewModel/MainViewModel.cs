/*
 * Drives the single window. On construction, whenever IsBizSKU is set, and after a repair,
 * RefreshProductDetails picks the application name, formset list and state code-to-GUID map for
 * that SKU, then reads the installed product's Config.xml and entitlement items and raises change
 * notifications. Three commands act on that state: one removes every state listed under the SKU's
 * registry key, one removes the formset chosen in the view, and one repairs an installed state
 * flagged in error. Removals first check for a running process, then ask the view to confirm
 * through StatesRemoveConfirmEvent and bracket the work with start and end notices. Failures go
 * back through StatesRemoveErrorEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using TTCleanStates.Mediator;
using TTCleanStates.Model;
using TTCleanStates.Model.Interface;
using TTCleanStates.Utility;
using TTCleanStates.ViewModel.Repository;

namespace TTCleanStates.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts each refresh as the install directory returned by EntitlementUtility, then is
        /// rewritten to the Installer\Config.xml path under it.
        /// </summary>
        private string installConfigFilePath = null;
        /// <summary>
        /// Taken from the Product entry of prd.ini in Config.xml and not cleared between refreshes.
        /// </summary>
        private string currentSKU = null;
        private string purchasedSKU = null;
        private string purchaseProductName = null;
        private string productVersion = null;
        private string installDir = null;
        private string formsPath = null;
        /// <summary>
        /// Free-state flags read by IsFreeStates; each refresh that finds an install directory
        /// resets all of them to false.
        /// </summary>
        private bool isFreeStates = false;
        private bool isFreeStatesDeluxe = false;
        private bool isFreeStatesPremier = false;
        private bool isFreeStatesHomeAndBusiness = false;
        private string purchaseProductTitle = null;
        private string productChannel = null;
        private bool isBizSKU = false;
        private string applicationName = null;

        /// <summary>
        /// Field initializers run before the constructor, so both maps exist when its
        /// RefreshProductDetails call reads them.
        /// </summary>
        private PersonalGUIDs personalGUIDs = new PersonalGUIDs();
        private BusinessGUIDs businessGUIDs = new BusinessGUIDs();
        /// <summary>
        /// RefreshProductDetails replaces these collection instances rather than filling them, so
        /// NotifyProductDetails must raise their names for bindings to pick up the new lists.
        /// </summary>
        private ObservableCollection<IEntitlementInstalledItem> installedStates = new ObservableCollection<IEntitlementInstalledItem>();
        private ObservableCollection<IEntitlementInstalledItem> installedUpgrades = new ObservableCollection<IEntitlementInstalledItem>();
        private ObservableCollection<FormsetInfo> formsetInfoList = new ObservableCollection<FormsetInfo>();

        /// <summary>
        /// Refers to the current SKU holder's dictionary, keyed by codes such as "wcaiper";
        /// single-state removal looks codes up here.
        /// </summary>
        private Dictionary<string, string> allStateGUIDs = null;
        private XmlDocument productConfiguration;
        private FormsetInfo selectedFormsetInfo;
        private InstalledState selectedInstalledState = null;
        /// <summary>
        /// Cleared while the all-states removal waits for confirmation and runs, and set again
        /// afterwards.
        /// </summary>
        private bool _isPerStatesRemoveEnabled = false;

        /// <summary>
        /// Plain delegate fields set by the view; when StatesRemoveConfirmEvent is null every
        /// confirmation counts as declined, so no removal or repair runs.
        /// </summary>
        public Func<string, bool> StatesRemoveConfirmEvent;
        public Action<string> StatesRemoveErrorEvent;
        public Action StatesRemoveStartEvent;
        public Action StatesRemoveEndEvent;

        private RelayCommand _perStatesRemoveCommand;
        private RelayCommand _repairStateCommand;
        private ICommand _removeSingleStateCommand;

        public string PurchaseProductName
        {
            get
            {
                return purchaseProductName;
            }
        }
        public ObservableCollection<FormsetInfo> FormsetInfoList
        {
            get
            {
                return formsetInfoList;
            }
            set
            {
                formsetInfoList = value;
                this.OnPropertyChanged("FormsetInfoList");
            }
        }

        public FormsetInfo SelectedFormsetInfo
        {
            get
            {
                return this.selectedFormsetInfo;
            }
            set
            {
                this.selectedFormsetInfo = value;
                this.OnPropertyChanged("SelectedFormsetInfo");
            }
        }

        public string PurchaseProductTitle
        {
            get
            {
                return purchaseProductTitle;
            }
        }

        public string CurrentProductTitle
        {
            get
            {
                if (string.IsNullOrWhiteSpace(currentSKU))
                {
                    return string.Empty;
                }

                // Business ignores currentSKU; otherwise the case-sensitive "HomeAndBusiness"
                // gains spaces and any other SKU, such as "Premier", is inserted as is before "
                // 2021".
                return "TurboTax " + (IsBizSKU ? "Business" : currentSKU.Equals("HomeAndBusiness") ? "Home and Business" : currentSKU) + " 2021";
            }
        }
        public string InstallDir
        {
            get
            {
                return installDir;
            }
        }
        public string FormsPath
        {
            get
            {
                return formsPath;
            }
        }
        /// <summary>
        /// Gives "Yes" when the general flag is set or when the flag for the current SKU is set,
        /// comparing the SKU without regard to case. For example, SKU "premier" with only
        /// isFreeStatesPremier set gives "Yes", while SKU "Deluxe" with only that same flag set
        /// gives "No".
        /// </summary>
        public string IsFreeStates
        {
            get
            {
                if (string.IsNullOrWhiteSpace(currentSKU))
                {
                    return "No";
                }
                var isFreeState = isFreeStates ? "Yes" : "No";
                if (currentSKU.ToLower().Equals("homeandbusiness") && isFreeStatesHomeAndBusiness)
                {
                    isFreeState = "Yes";
                }
                if (currentSKU.ToLower().Equals("premier") && isFreeStatesPremier)
                {
                    isFreeState = "Yes";
                }
                if (currentSKU.ToLower().Equals("deluxe") && isFreeStatesDeluxe)
                {
                    isFreeState = "Yes";
                }
                return isFreeState;
            }
        }

        public string ProductChannel
        {
            get
            {
                return productChannel;
            }
        }
        public ObservableCollection<IEntitlementInstalledItem> InstalledStates
        {
            get
            {
                return installedStates;
            }
        }
        public ObservableCollection<IEntitlementInstalledItem> InstalledUpgrades
        {
            get
            {
                return installedUpgrades;
            }
        }
        public InstalledState SelectedInstalledState
        {
            get
            {
                return this.selectedInstalledState;
            }
            set
            {
                this.selectedInstalledState = value;
                this.OnPropertyChanged("SelectedInstalledState");
            }
        }
        /// <summary>
        /// Setting this writes the field only: unlike IsBizSKU it neither calls setTTBiz nor
        /// refreshes nor raises a change.
        /// </summary>
        public bool IsPerSKU
        {
            get
            {
                return !this.isBizSKU;
            }
            set
            {
                isBizSKU = !value;
            }
        }
        public bool IsBizSKU
        {
            get
            {
                return this.isBizSKU;
            }
            set
            {
                this.isBizSKU = value;
                // Each change runs a full refresh, so the formset list, GUID map and product
                // details switch to the other SKU straight away.
                InstallHelper.Instance.setTTBiz(value);
                RefreshProductDetails();
            }
        }

        public bool IsPerStatesRemoveEnabled
        {
            get
            {
                return this._isPerStatesRemoveEnabled;
            }
            set
            {
                this._isPerStatesRemoveEnabled = value;
                this.OnPropertyChanged("IsPerStatesRemoveEnabled");
            }
        }
        /// <summary>
        /// Each command is created on first read and cached, so bindings get the same instance
        /// every time.
        /// </summary>
        public ICommand PerStatesRemoveCommand
        {
            get
            {
                if (this._perStatesRemoveCommand == null)
                {
                    this._perStatesRemoveCommand = new RelayCommand(
                        () => this.ExecutePerStatesRemoveCommand(),
                        () => this.CanExecutePerStatesRemoveCommand()
                    );
                }

                return this._perStatesRemoveCommand;
            }
        }

        public ICommand RepairStateCommand
        {
            get
            {
                if (this._repairStateCommand == null)
                {
                    this._repairStateCommand = new RelayCommand(
                        () => this.ExecuteRepairStateCommand(),
                        () => this.CanExecuteRepairStateCommand()
                    );
                }

                return this._repairStateCommand;
            }
        }

        public ICommand RemoveSingleState
        {
            get
            {
                if (_removeSingleStateCommand == null)
                {
                    // The parameter reaches only the execute path; the can-execute check reads
                    // SelectedFormsetInfo instead.
                    _removeSingleStateCommand = new RelayCommand<FormsetInfo>(
                        p => ExecuteSingleStatesRemoveCommand(p),
                        p => CanExecuteSingleStateRemoveCommand());
                }

                return _removeSingleStateCommand;
            }
        }

        /// <summary>
        /// Perform Per states removal 
        /// </summary>
        #region "Per States Removal"

        private void ExecutePerStatesRemoveCommand()
        {
            Utility.Logger.Instance.Info("MainViewModel:ExecutePerStatesRemoveCommand() : Perform States Removal");
            try
            {
                // If the process is running, IsProcessOpen has already shown the error, and
                // IsPerStatesRemoveEnabled is left as it was.
                if (!IsProcessOpen("TurboTax"))
                {
                    // Disabled before the confirmation and re-enabled afterwards, whether the user
                    // accepts or declines.
                    this.IsPerStatesRemoveEnabled = false;
                    if (StatesRemoveConfirmEvent != null && StatesRemoveConfirmEvent("Are you sure you want to uninstall ALL the States of " + applicationName + "?"))
                    {
                        this.NotifyPerStatesRemoveProgressEvent(true);
                        // Opens the 32-bit view of HKLM, so on a 64-bit system the key is read
                        // from the WOW6432Node branch.
                        using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
                        {
                            var pathofRegKey = IsBizSKU ? "SOFTWARE\\Intuit\\TY21\\BIZSTATES" : "SOFTWARE\\Intuit\\TY21\\PERSTATES";
                            using (Microsoft.Win32.RegistryKey rk = regKey.OpenSubKey(pathofRegKey))
                            {
                                if (rk == null)
                                {
                                    Utility.Logger.Instance.Debug("Unable to find Installed states");

                                }
                                else
                                {
                                    // Each value name is a state's MSI code, and its data is the
                                    // product GUID passed on to the clean-up.
                                    foreach (string stateMSICode in rk.GetValueNames())
                                    {
                                        var value = rk.GetValue(stateMSICode);
                                        if (value == null)
                                        {
                                            Utility.Logger.Instance.Debug("Unable to find TT Installation reg value");
                                        }
                                        else
                                        {
                                            string mctCode = "";
                                            // The code is the three characters after the first
                                            // one, read only when the name is longer than four
                                            // characters; for example "wcaiper" gives "cai".
                                            // Shorter names keep an empty code, which may match no
                                            // formset.
                                            if (stateMSICode.Length > 4)
                                            {
                                                mctCode = stateMSICode.Substring(1, 3);
                                            }

                                            // SingleOrDefault gives null when no formset has the
                                            // code and throws when two do, which ends the loop in
                                            // the catch below.
                                            var stateFormsetInfo = FormsetInfoList.SingleOrDefault(x => x.MCT == mctCode);
                                            if (stateMSICode != null)
                                            {
                                                UninstallOrCleanUpState(stateFormsetInfo, stateMSICode, value.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Reached only when the loop finished without an exception, including when
                        // the registry key was missing; otherwise the catch raises the end notice.
                        this.NotifyPerStatesRemoveProgressEvent(false);
                    }

                    this.IsPerStatesRemoveEnabled = true;
                }
            }
            catch (Exception e)
            {
                // Any failure, whether in registry access, the formset match or the clean-up, is
                // logged, reported to the view, ends the progress and re-enables the command.
                Utility.Logger.Instance.Error("MainViewModel:ExecutePerStatesRemoveCommand() - " + e.Message);
                StatesRemoveErrorEvent?.Invoke("Unable to remove the States of " + applicationName + ": " + e.Message);
                this.NotifyPerStatesRemoveProgressEvent(false);
                this.IsPerStatesRemoveEnabled = true;
            }

            // Flushes on every path, including when the process check stopped the command.
            Utility.Logger.Instance.FlushIt();
        }

        /// <summary>
        /// Uninstalls one product quietly. The value must parse as a GUID, which is formatted in
        /// braces ("B") for msiexec /x with /qn, and the call blocks until msiexec exits. A value
        /// that does not parse is logged and skipped.
        /// </summary>
        private static void ClearStateFromRegistry(KeyValuePair<string, string> stateGUID)
        {
            Utility.Logger.Instance.Info("MainViewModel:ClearStateFromRegistry() - Clean " + stateGUID.Key + " State");
            Guid productCode;
            if (!Guid.TryParse(stateGUID.Value, out productCode))
            {
                Utility.Logger.Instance.Error("MainViewModel:ClearStateFromRegistry() - Invalid product code for " + stateGUID.Key);
                return;
            }
            Process p = new Process();
            p.StartInfo.FileName = "msiexec.exe";
            p.StartInfo.Arguments = @"/x " + productCode.ToString("B") + " /qn";
            p.Start();
            p.WaitForExit();
            Utility.Logger.Instance.Info("MainViewModel:ClearStateFromRegistry() - Removed  " + stateGUID.Key + " State");
        }

        /// <summary>
        /// Always enabled; the running-process check and the confirmation happen inside the execute
        /// path.
        /// </summary>
        private bool CanExecutePerStatesRemoveCommand()
        {
            return true;
        }

        /// <summary>
        /// Hands the work to StateCleanUp.PerformCleanUp along with currentSKU. stateFSInfo is null
        /// when the all-states loop found no formset for the code, and it is passed on as is.
        /// </summary>
        private void UninstallOrCleanUpState(FormsetInfo stateFSInfo, string stateMSICode, string stateGUID)
        {
            Utility.Logger.Instance.Info("MainViewModel:UninstallState() - Begin " + stateFSInfo + " GUID: " + stateGUID);
            TTCleanStates.Utility.StateCleanUp.PerformCleanUp(stateFSInfo, stateMSICode, stateGUID, currentSKU);
            Utility.Logger.Instance.Info("MainViewModel:UninstallState() - End  " + stateFSInfo);
        }

        /// <summary>
        /// Compares each process name exactly and case-sensitively with name; process names carry
        /// no .exe suffix. On a match it shows the error itself and returns true. An enumeration
        /// failure is logged and reported as not running.
        /// </summary>
        private bool IsProcessOpen(string name)
        {
            Utility.Logger.Instance.Info("MainViewModel:IsProcessOpen() - Check for TurboTax Process");
            try
            {
                foreach (Process clsProcess in Process.GetProcesses())
                {
                    if (clsProcess.ProcessName.Equals(name))  //Checking with the process name
                    {
                        Utility.Logger.Instance.Info("MainViewModel:IsProcessOpen() - TurboTax is running");
                        StatesRemoveErrorEvent?.Invoke("Please Close All TurboTax and try again!");
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Utility.Logger.Instance.Error("MainViewModel:IsProcessOpen() - " + e.Message);
            }
            return false;
        }
        #endregion
        #region "Repair State Command"

        private void ExecuteRepairStateCommand()
        {
            // The confirmation text and the formset match both read SelectedInstalledState, which
            // the can-execute check requires to be non-null and in error.
            if (StatesRemoveConfirmEvent != null && StatesRemoveConfirmEvent("Are you sure you want to repair " + SelectedInstalledState.State + " the State of " + applicationName + "?"))
            {
                // Matches the installed state to a formset by MCT, ignoring case; with no match
                // nothing is written or refreshed.
                var stateFormsetInfo = FormsetInfoList.FirstOrDefault(o => o.MCT != null && o.MCT.ToUpper().Equals(SelectedInstalledState.State.ToUpper()));
                if (stateFormsetInfo != null)
                {
                    EntitlementUtility.EncryptAndSavePersonalEntitlementFile(stateFormsetInfo.MCT, stateFormsetInfo.FormsetId, this.IsBizSKU);
                    // Refreshing reloads the installed items, so the repaired state's entry in the
                    // list is rebuilt.
                    RefreshProductDetails();
                }
            }
        }

        private bool CanExecuteRepairStateCommand()
        {
            return SelectedInstalledState != null && SelectedInstalledState.IsError;
        }

        /// <summary>
        /// Unlike the all-states path, this neither disables the command nor reads the registry; it
        /// looks the code up in the GUID map loaded at the last refresh.
        /// </summary>
        private void ExecuteSingleStatesRemoveCommand(FormsetInfo stateFSInfo)
        {
            Utility.Logger.Instance.Info("MainViewModel:ExecuteSingleStatesRemoveCommand() - Perform " + stateFSInfo + " Removal");
            try
            {
                if (!IsProcessOpen("TurboTax"))
                {
                    // Builds the key for the state product code: "w", the lowercase code, then
                    // "bpm" for business or "per" for personal, for example "wcaiper".
                    string stateMSICode = String.Format("w{0}{1}", stateFSInfo.MCT.ToLower(), this.IsBizSKU ? "bpm" : "per");
                    Utility.Logger.Instance.Info("StateMSICode:  " + stateMSICode);
                    // A code missing from the current SKU's map is only logged; nothing is removed
                    // and the user sees no message.
                    if (allStateGUIDs.ContainsKey(stateMSICode))
                    {
                        if (StatesRemoveConfirmEvent != null && StatesRemoveConfirmEvent("Are you sure you want to uninstall " + stateFSInfo.DisplayName + ", a state installed for " + applicationName + "?"))
                        {
                            this.NotifyPerStatesRemoveProgressEvent(true);
                            UninstallOrCleanUpState(stateFSInfo, stateMSICode, allStateGUIDs[stateMSICode]);
                            this.NotifyPerStatesRemoveProgressEvent(false);
                        }
                        else
                        {
                            Utility.Logger.Instance.Error("Either unable to confirm uninstallation from user or user declined.");
                        }
                    }
                    else
                    {
                        Utility.Logger.Instance.Error("Unable to find state details for MSICode:  " + stateMSICode);
                    }
                }
            }
            catch (Exception e)
            {
                Utility.Logger.Instance.Error("MainViewModel:ExecuteSingleStatesRemoveCommand() - " + e.Message);
                // DisplayName is read through ?., so the message still builds when the parameter
                // is null, which throws earlier at the MCT access.
                StatesRemoveErrorEvent?.Invoke("Unable to remove " + stateFSInfo?.DisplayName + ": " + e.Message);
                this.NotifyPerStatesRemoveProgressEvent(false);
            }
            Utility.Logger.Instance.FlushIt();
        }

        private bool CanExecuteSingleStateRemoveCommand()
        {
            // Enabled for any selection except the placeholder entry whose DisplayName is
            // "Select..."; the command parameter is not consulted.
            return !SelectedFormsetInfo.DisplayName.Equals("Select...");
        }
        #endregion
        public MainViewModel()
        {
            Utility.Logger.Instance.Info("MainViewModel - Initialized");
            // isBizSKU starts false, so the first load is for the personal SKU.
            RefreshProductDetails();
        }

        private void RefreshProductDetails()
        {
            // Set first because GetInstallConfigFilePath is given this name to locate the install
            // directory.
            applicationName = IsBizSKU ? "TurboTax Business 2021" : "TurboTax 2021";
            this.FormsetInfoList = FormsetInfoMapUtility.GetFormsetInfoList(IsBizSKU);
            // Selects the first entry so the single-state command has a selection; a null or empty
            // list keeps the previous SelectedFormsetInfo.
            if (this.FormsetInfoList != null && this.FormsetInfoList.Any())
            {
                this.SelectedFormsetInfo = this.FormsetInfoList.FirstOrDefault();
            }

            this.IsPerStatesRemoveEnabled = true;
            if (IsBizSKU)
            {
                // allStateGUIDs refers to the holder's own dictionary, not a copy.
                allStateGUIDs = this.businessGUIDs.GetGUIDs();
            }
            else
            {
                allStateGUIDs = this.personalGUIDs.GetGUIDs();
            }

            // For example, a directory of D:\App\ gives FormsPath D:\App\Forms by plain
            // concatenation and a config path of D:\App\Installer\Config.xml.
            installConfigFilePath = EntitlementUtility.GetInstallConfigFilePath(applicationName);
            installDir = installConfigFilePath;
            formsPath = installConfigFilePath + "Forms";
            installConfigFilePath = System.IO.Path.Combine(installConfigFilePath, "Installer\\Config.xml");

            // With no install directory, the product details, installed items and notifications
            // below are skipped and the earlier values stay.
            if (!string.IsNullOrWhiteSpace(installDir))
            {
                productConfiguration = GetProductConfiguration(installConfigFilePath);
                // The root ProductConfiguration element must carry name and version attributes; a
                // missing one throws out of the refresh.
                XmlNode nodeProduct = productConfiguration.SelectSingleNode("ProductConfiguration");
                purchaseProductName = nodeProduct.Attributes["name"].Value;
                productVersion = nodeProduct.Attributes["version"].Value;

                XmlNode nodeIniFiles = nodeProduct.SelectSingleNode("INIFiles");
                // Flags, titles and the selection are cleared before reading; currentSKU is not,
                // so it keeps its last value if prd.ini has no Product entry.
                isFreeStates = isFreeStatesDeluxe = isFreeStatesPremier = isFreeStatesHomeAndBusiness = false;
                purchaseProductTitle = productChannel = purchasedSKU = string.Empty;
                selectedInstalledState = null;

                // Scans INIFiles for prd.ini and takes the Value of its Product FileEntry; if
                // several Product entries exist, the last one wins.
                foreach (XmlNode nodeIniFile in nodeIniFiles)
                {
                    if (nodeIniFile.Attributes["name"].Value.Equals("prd.ini"))
                    {
                        foreach (XmlNode fileEntry in nodeIniFile.SelectNodes("FileEntry"))
                        {
                            if (fileEntry["Key"].InnerText.Equals("Product"))
                            {
                                currentSKU = fileEntry["Value"].InnerText;
                            }
                        }
                    }
                }

                // These calls return new collections, replacing the ones the view was bound to.
                installedStates = EntitlementUtility.GetEntitlementInstalledItems("tt_state", this.IsBizSKU);
                installedUpgrades = EntitlementUtility.GetEntitlementInstalledItems("tt_upgrade", this.IsBizSKU);

                NotifyProductDetails();
            }
        }

        /// <summary>
        /// With XmlResolver set to null, the reader resolves no external DTDs or entities while
        /// loading.
        /// </summary>
        private XmlDocument GetProductConfiguration(string filePath)
        {
            XmlDocument productConfiguration = new XmlDocument();
            using (XmlTextReader reader = new XmlTextReader(filePath))
            {
                reader.XmlResolver = null;
                productConfiguration.Load(reader);
                return productConfiguration;
            }
        }

        /// <summary>
        /// Raises changes for the read-only properties, which have no setters of their own to
        /// announce the refreshed fields.
        /// </summary>
        private void NotifyProductDetails()
        {
            this.OnPropertyChanged("PurchaseProductName");
            this.OnPropertyChanged("PurchaseProductTitle");
            this.OnPropertyChanged("CurrentProductTitle");
            this.OnPropertyChanged("InstallDir");
            this.OnPropertyChanged("FormsPath");
            this.OnPropertyChanged("ProductChannel");
            this.OnPropertyChanged("IsFreeStates");
            this.OnPropertyChanged("InstalledStates");
            this.OnPropertyChanged("InstalledUpgrades");
            this.OnPropertyChanged("FormsetInfoList");
            this.OnPropertyChanged("SelectedFormsetInfo");
        }

        /// <summary>
        /// true raises StatesRemoveStartEvent and false raises StatesRemoveEndEvent; each call also
        /// flushes the log.
        /// </summary>
        private void NotifyPerStatesRemoveProgressEvent(bool isStarted)
        {
            if (isStarted)
            {
                Utility.Logger.Instance.Info("MainViewModel:NotifyPerStatesRemoveProgressEvent() - State remove start");
                //Notify View
                StatesRemoveStartEvent?.Invoke();
            }
            else
            {
                Utility.Logger.Instance.Info("MainViewModel:NotifyPerStatesRemoveProgressEvent() - State remove end");
                //Notify View
                StatesRemoveEndEvent?.Invoke();
            }
            Utility.Logger.Instance.FlushIt();
        }
    }
}
