/*
 * Backs the settings screen: the bound properties store their values in one shared settingModel
 * and raise change notifications, and the constructor wires each button to a handler. Setting
 * toggles are saved to the database, and the start-with-Windows toggle also adds or removes an
 * entry under the current user's Run registry key. A language change saves the choice, reloads the
 * settings and relabels the screen. Rollback loads a version list from the database, downloads the
 * chosen installer zip with progress, unpacks it through PowerShell, then writes and runs a batch
 * file that kills, uninstalls, reinstalls and relaunches the application.
 */
using Microsoft.Win32;
using IXLANO.Api;
using IXLANO.Common;
using System;
using IXLANO.Constants;
using IXLANO.Database;
using IXLANO.Models.Setting;
using System.Windows.Input;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using System.Windows;

namespace IXLANO.ViewModels
{
    public class SettingViewModel : BaseViewModel
    {
        /// <summary>
        /// Helper used for language files and for looking up localized label text by key.
        /// </summary>
        CommonFunctions commonFunctions;
        public Database.Database dataBase;
        public SettingModel settingModel;
        public Api.API api;
        /// <summary>
        /// Navigation target supplied by the constructor, used by back and logout to switch
        /// screens.
        /// </summary>
        ICallBack callBack;

        public ICommand backButtonCommand { get; private set; }
        public ICommand helpButtonCommand { get; private set; }
        public ICommand resetSettingButtonCommand { get; private set; }
        public ICommand logoutButtonCommand { get; private set; }
        public ICommand languageChangedCommand { get; private set; }
        public ICommand settingOnOffCommand { get; private set; }
        public ICommand hyperLinkCommand { get; private set; }
        public ICommand changeLogfilePathCommand { get; private set; }
        public ICommand gotofilePathCommand { get; private set; }
        public ICommand rollbackButtonCommand { get; private set; }
        public ICommand rollbackPopupUpdateButtonCommand { get; private set; }
        public ICommand rollbackPopupCancleButtonCommand { get; private set; }
        /// <summary>
        /// Each bound property below reads and writes a field of settingModel and then raises
        /// change notification, so settingModel has to exist before any of these setters runs.
        /// </summary>
        public ObservableCollection<string> languages
        {
            get
            {
                return settingModel.languages;
            }
            set
            {
                settingModel.languages = value;
                OnPropertyChanged(nameof(languages));
            }
        }
        public int comboBoxSelectedIndex
        {
            get
            {
                return settingModel.comboBoxSelectedIndex;
            }
            set
            {
                settingModel.comboBoxSelectedIndex = value;
                OnPropertyChanged(nameof(comboBoxSelectedIndex));
            }
        }
        public IEnumerable<SettingModel> ixlanoSettingList
        {
            get
            {
                return settingModel.ixlanoSettingList;
            }
            set
            {
                settingModel.ixlanoSettingList = value;
                OnPropertyChanged(nameof(ixlanoSettingList));
            }
        }

        public string generalSettingLabel
        {
            get
            {
                return settingModel.generalSettingLabel;
            }
            set
            {
                settingModel.generalSettingLabel = value;
                OnPropertyChanged(nameof(generalSettingLabel));
            }
        }
        public string resetToDefaultLabel
        {
            get
            {
                return settingModel.resetToDefaultLabel;
            }
            set
            {
                settingModel.resetToDefaultLabel = value;
                OnPropertyChanged(nameof(resetToDefaultLabel));
            }
        }
        public string rollbackLabel
        {
            get
            {
                return settingModel.rollbackLabel;
            }
            set
            {
                settingModel.rollbackLabel = value;
                OnPropertyChanged(nameof(rollbackLabel));
            }
        }
        public string cancelLabel
        {
            get
            {
                return settingModel.cancelLabel;
            }
            set
            {
                settingModel.cancelLabel = value;
                OnPropertyChanged(nameof(cancelLabel));
            }
        }
        public string rollbackInstructionLabel
        {
            get
            {
                return settingModel.rollbackInstructionLabel;
            }
            set
            {
                settingModel.rollbackInstructionLabel = value;
                OnPropertyChanged(nameof(rollbackInstructionLabel));
            }
        }
        public string selectLanguageLabel
        {
            get
            {
                return settingModel.selectLanguageLabel;
            }
            set
            {
                settingModel.selectLanguageLabel = value;
                OnPropertyChanged(nameof(selectLanguageLabel));
            }
        }
        public string backLabel
        {
            get
            {
                return settingModel.backLabel;
            }
            set
            {
                settingModel.backLabel = value;
                OnPropertyChanged(nameof(backLabel));
            }
        }
        public string contactParagraphLabel
        {
            get
            {
                return settingModel.contactParagraphLabel;
            }
            set
            {
                settingModel.contactParagraphLabel = value;
                OnPropertyChanged(nameof(contactParagraphLabel));
            }
        }
        public string settingLabel
        {
            get
            {
                return settingModel.settingLabel;
            }
            set
            {
                settingModel.settingLabel = value;
                OnPropertyChanged(nameof(settingLabel));
            }
        }
        public string hyperlinkLabel
        {
            get
            {
                return settingModel.hyperlinkLabel;
            }
            set
            {
                settingModel.hyperlinkLabel = value;
                OnPropertyChanged(nameof(hyperlinkLabel));
            }
        }
        public string logFilePathLabel
        {
            get
            {
                return settingModel.logFilePathLabel;
            }
            set
            {
                settingModel.logFilePathLabel = value;
                OnPropertyChanged(nameof(logFilePathLabel));
            }
        }
        public string logFilePath
        {
            get
            {
                return settingModel.logFilePath;
            }
            set
            {
                settingModel.logFilePath = value;
                OnPropertyChanged(nameof(logFilePath));
            }
        }
        /// <summary>
        /// Index into versionList for the rollback popup. The constructor sets -1, which
        /// rollbackUpdateClicked treats as "no version chosen".
        /// </summary>
        public int versionSelectedIndex
        {
            get
            {
                return settingModel.versionSelectedIndex;
            }
            set
            {
                settingModel.versionSelectedIndex = value;
                OnPropertyChanged(nameof(versionSelectedIndex));
            }
        }
        /// <summary>
        /// Shows or hides the rollback popup. rollbackButtonClicked sets it to true and
        /// rollbackCancelClicked sets it to false.
        /// </summary>
        public bool popupRollBackVisisbility
        {
            get
            {
                return settingModel.popupRollBackVisisbility;
            }
            set
            {
                settingModel.popupRollBackVisisbility = value;
                OnPropertyChanged(nameof(popupRollBackVisisbility));
            }
        }
        /// <summary>
        /// Shown while the rollback installer downloads and hidden when the download ends or fails.
        /// </summary>
        public bool progressbarVisisbility
        {
            get
            {
                return settingModel.progressbarVisisbility;
            }
            set
            {
                settingModel.progressbarVisisbility = value;
                OnPropertyChanged(nameof(progressbarVisisbility));
            }
        }
        public string selectedVersionLabel
        {
            get
            {
                return settingModel.selectedVersionLabel;
            }
            set
            {
                settingModel.selectedVersionLabel = value;
                OnPropertyChanged(nameof(selectedVersionLabel));
            }
        }
        public ObservableCollection<RollbackVersionModel> versionList
        {
            get
            {
                return settingModel.versionList;
            }
            set
            {
                settingModel.versionList = value;
                OnPropertyChanged(nameof(versionList));
            }
        }
        /// <summary>
        /// Download progress as a percentage from 0 to 100, written by DownloadFileAsync after each
        /// chunk.
        /// </summary>
        public double progressBarValue
        {
            get
            {
                return settingModel.progressBarValue;
            }
            set
            {
                settingModel.progressBarValue = value;
                OnPropertyChanged(nameof(progressBarValue));
            }
        }
        public string unbleAccessLabel
        {
            get
            {
                return settingModel.unbleAccessLabel;
            }
            set
            {
                settingModel.unbleAccessLabel = value;
                OnPropertyChanged(nameof(unbleAccessLabel));
            }
        }
        /// <summary>
        /// These three localized strings are not bound to the view. Only the rollback message boxes
        /// use them, and getLabelsByLanguage fills them.
        /// </summary>
        string rollbackAlertTextLabel = string.Empty;
        string rollbackAlretParaLabel = string.Empty;
        string versionSelectWarningTextLabel = string.Empty;
        /// <summary>
        /// The order matters: settingModel is created before languages and ixlanoSettingList are
        /// assigned, because their setters write into it. The commands are bound to handlers before
        /// the log path and labels are loaded.
        /// </summary>
        public SettingViewModel(ICallBack callBack)
        {
            this.dataBase = new Database.Database();
            this.commonFunctions = new CommonFunctions();
            settingModel = new SettingModel();
            languages = new ObservableCollection<string>();
            ixlanoSettingList = new List<SettingModel>();
            this.api = new Api.API();

            this.backButtonCommand = new RelayCommand<object>(this.backButtonClicked);
            this.helpButtonCommand = new RelayCommand<object>(this.helpButtonClicked);
            this.resetSettingButtonCommand = new RelayCommand<object>(resetSettingButtonClicked);
            logoutButtonCommand = new RelayCommand<object>(this.logoutButtonClicked);
            languageChangedCommand = new RelayCommand<ComboBox>(this.languageChanged);
            settingOnOffCommand = new RelayCommand<object>(this.settingOnOffClicked);
            hyperLinkCommand = new RelayCommand<object>(this.helpButtonClicked);
            changeLogfilePathCommand = new RelayCommand<object>(this.changeLogfilePathClicked);
            gotofilePathCommand = new RelayCommand<object>(this.gotoLogfilePathClicked);
            rollbackButtonCommand = new RelayCommand<object>(rollbackButtonClicked);
            rollbackPopupUpdateButtonCommand = new RelayCommand<object>(rollbackUpdateClicked);
            rollbackPopupCancleButtonCommand = new RelayCommand<object>(rollbackCancelClicked);

            // Starts from the saved log folder so the screen shows the path the logger was given.
            logFilePath = BRIVODOR.Properties.Settings.Default.logFilePath;
            // Fills every label, including the three message-box strings, in the current language.
            getLabelsByLanguage();
            versionSelectedIndex = -1;
            this.callBack = callBack;
        }
        /// <summary>
        /// Lets the user pick a parent folder. Log.folderName is appended to it, and the result is
        /// validated before anything is stored. An invalid path shows the validator's message and
        /// leaves the bound property, the saved setting and the logger unchanged.
        /// </summary>
        private void changeLogfilePathClicked(object obj)
        {
            try
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dialog.Description = "Select a folder for log files";
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        var folderPath = dialog.SelectedPath;
                        if (!string.IsNullOrWhiteSpace(folderPath))
                        {
                            // Append the log folder name to the chosen folder
                            var fullLogPath = System.IO.Path.Combine(folderPath, Log.folderName);
                            var (isValid, errorMsg) = Log.validateLogPath(fullLogPath);
                            if (!isValid)
                            {
                                System.Windows.MessageBox.Show(errorMsg, "Invalid Path",
                                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                                return;
                            }

                            // Updates the on-screen path, persists it to application settings and
                            // points the logger at the new folder, then confirms to the user.
                            logFilePath = fullLogPath;
                            BRIVODOR.Properties.Settings.Default.logFilePath = fullLogPath;
                            BRIVODOR.Properties.Settings.Default.Save();
                            Api.Log.setLogFile(fullLogPath);
                            System.Windows.MessageBox.Show(Constants.Constant.logFilePathSetSuccess, "Success", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("changeLogfilePathClicked", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Opens the saved log folder only when the logger reports that its file can be reached. It
        /// reads the path from application settings, which changeLogfilePathClicked keeps equal to
        /// the bound logFilePath.
        /// </summary>
        private void gotoLogfilePathClicked(object obj)
        {
            try
            {
                if (!Api.Log.isLogFileAccessible())
                {
                    System.Windows.MessageBox.Show("Log file is not accessible. Please check the log file settings.", "Log File Not Accessible", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return;
                }
                Process.Start(BRIVODOR.Properties.Settings.Default.logFilePath);
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("gotoLogfilePathClicked", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Reloads the rollback versions from the database each time the popup opens, so the list
        /// matches the stored data.
        /// </summary>
        private void rollbackButtonClicked(object obj)
        {
            versionList = dataBase.getVersionList();
            popupRollBackVisisbility = true;
        }
        /// <summary>
        /// Runs the rollback flow. It checks the internet connection first, then requires a
        /// selected version, then asks for confirmation. Only after OK does it create the degrade
        /// folder, download the zip, hide the progress bar and hand over to createBatFile. A failed
        /// download is logged by DownloadFileAsync and rethrown, then logged again here, and the
        /// progress bar is hidden.
        /// </summary>
        private async void rollbackUpdateClicked(object obj)
        {
            try
            {
                if (BRIVODOR.MainPage.Instance.isInternetConnected())
                {
                    if (versionSelectedIndex != -1)
                    {
                        if (MessageBox.Show(rollbackAlertTextLabel, rollbackAlretParaLabel, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                        {
                            progressbarVisisbility = true;
                            Directory.CreateDirectory(Constant.DegradeFolderPath);
                            // This file name must match the zip path that createBatFile rebuilds
                            // on its own.
                            var installerZipPath = System.IO.Path.Combine(Constant.DegradeFolderPath, "IXLANO_Setup.Zip");
                            await DownloadFileAsync(versionList[versionSelectedIndex].VersionUrl, installerZipPath);
                            progressbarVisisbility = false;
                            createBatFile();
                        }
                    }
                    else
                    {
                        progressbarVisisbility = false;
                        MessageBox.Show(versionSelectWarningTextLabel);
                    }
                }
                else
                {
                    MessageBox.Show("Please connect the internet.", "Alert", MessageBoxButton.OKCancel);
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("rollbackUpdateClicked", ex, Api.Log.LogLeval.ERROR, true);
                progressbarVisisbility = false;
            }
        }
        /// <summary>
        /// Streams the response to disk in 8 KB chunks instead of buffering the whole body. With
        /// ResponseHeadersRead the headers are available before the body is read, so the content
        /// length can size the progress. A non-success status throws before any file is created.
        /// </summary>
        private async Task DownloadFileAsync(string url, string destinationFilePath)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    using (var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();

                        // A missing Content-Length becomes -1, which turns progress reporting off
                        // while the file is still written.
                        var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                        var canReportProgress = totalBytes != -1;

                        using (var contentStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var fileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                            {
                                var totalRead = 0L;
                                var buffer = new byte[8192];
                                var bytesRead = 0;

                                while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                {
                                    await fileStream.WriteAsync(buffer, 0, bytesRead);
                                    totalRead += bytesRead;

                                    if (canReportProgress)
                                    {
                                        // Progress is the share read so far, scaled to 100. For
                                        // example, 4096 of 8192 bytes gives 0.5 * 100 = 50.
                                        progressBarValue = (totalRead * 1d / (totalBytes * 1d)) * 100;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("DownloadFileAsync", ex, Api.Log.LogLeval.ERROR, true);
                // Rethrows after logging so the caller can hide the progress bar and stop before
                // extraction.
                throw;
            }
        }
        /// <summary>
        /// Unpacks the downloaded installer and writes the batch script that swaps the installed
        /// version, then starts it. Any exception along the way, including a failed extraction, is
        /// logged and the batch file is not run.
        /// </summary>
        private void createBatFile()
        {
            try
            {
                // Define file paths
                string bat = System.IO.Path.Combine(Constant.DegradeFolderPath, "DegradeProject.bat"); // path of bat file
                string installerZipPath = System.IO.Path.Combine(Constant.DegradeFolderPath, "IXLANO_Setup.Zip"); // IXLANO setup zip file path
                string extractedFolderPath = System.IO.Path.Combine(Constant.DegradeFolderPath, "Extracted"); // folder containing extracted installer files
                string uninstallerPath = System.IO.Path.Combine(Constant.ApplicationFolderPath, "unins000.exe"); // Uninstaller path of IXLANO

                // Check if bat file already exists and remove it
                if (File.Exists(bat))
                {
                    File.Delete(bat);
                }

                // Remove extracted directory if it exists
                if (Directory.Exists(extractedFolderPath))
                {
                    Directory.Delete(extractedFolderPath, true);
                }

                // PowerShell command to extract the installer zip file
                string Command = $"Expand-Archive -LiteralPath '{installerZipPath.Replace("'", "''")}' -DestinationPath '{extractedFolderPath.Replace("'", "''")}'";
                executePowerShellCommand(Command, installerZipPath);


                // Find the installer .exe file
                string installerPath = Directory.GetFiles(extractedFolderPath, "*.exe").FirstOrDefault();
                // The script kills the running application, silently uninstalls it through
                // unins000.exe in the application folder and silently runs the extracted
                // installer. It relaunches from LocalApplicationData\IXLANO only if that
                // executable exists, and finally deletes the whole degrade folder, which also
                // removes this script and the extracted files.
                var batCommands = new[]
                {
                    "@echo off",
                    "taskkill /F /IM IXLANO.exe",
                    $"\"{uninstallerPath}\" /S /v /qn /VERYSILENT /SUPPRESSMSGBOXES /NORESTART", // uninstall ixlano
                    $"\"{installerPath}\" /S /v\"/qn\"", // run the extracted installer silently
                    $"if exist \"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\IXLANO\\IXLANO.exe\" (", // Relaunch only if IXLANO.exe exists
                    $"    start \"\" \"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\IXLANO\\IXLANO.exe\"",
                    ")",
                    $"rmdir /S /Q \"{Constant.DegradeFolderPath}\"",
                    "pause"
                };

                // Write the batch commands to the batch file
                File.WriteAllLines(bat, batCommands);

                // Run the batch file
                runBatFile(bat);
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("createBatFile", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Runs one PowerShell command with no window and captures its output. A nonzero exit code
        /// throws with the captured error text. On success the zip is deleted, since its contents
        /// are already extracted.
        /// </summary>
        void executePowerShellCommand(string command, string installerZipPath)
        {
            using (var process = new Process())
            {
                process.StartInfo.FileName = "powershell.exe";
                process.StartInfo.Arguments = $"-Command \"{command}\"";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                // Both pipes are read before waiting, so a full pipe cannot block the extraction.
                Task<string> errorTask = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                string error = errorTask.Result;
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"Error executing PowerShell command: {error}");
                }
                else
                {
                    if (process.ExitCode == 0)
                    {
                        File.Delete(installerZipPath);
                    }
                    
                }
            }
        }
        /// <summary>
        /// Starts the batch file and blocks the calling thread until it exits. A start or wait
        /// failure is logged rather than passed on.
        /// </summary>
        private void runBatFile(string batFilePath)
        {
            using (var process = new Process())
            {
                process.StartInfo.FileName = batFilePath;
                process.StartInfo.Arguments = "";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.Verb = "runas";
                try
                {
                    process.Start();
                    process.WaitForExit();                    
                }
                catch (Exception ex)
                {
                    Api.Log.writeLog("runBatFile", ex, Api.Log.LogLeval.ERROR, true);
                }
            }
        }
        private void rollbackCancelClicked(object obj)
        {
            popupRollBackVisisbility = false;
        }
        /// <summary>
        /// This method gets all languages from the mappings and adds them to the 'languages' list.
        /// </summary>
        public void getLanguages()
        {
            foreach (var pair in settingModel.languageMappings)
            {
                languages.Add(pair.Key);
            }
        }
        /// <summary>
        /// Reverse lookup: finds the mapping whose language value equals the saved StartLanguage
        /// and selects that mapping's combo box index.
        /// </summary>
        public void setLastSelectedLanguage()
        {
            comboBoxSelectedIndex = settingModel.languageMappings.FirstOrDefault(pair => pair.Value.Item1 == BRIVODOR.Properties.Settings.Default.StartLanguage).Value.Item2;
        }




        /// <summary>
        /// This method navigates back to the dashboard.
        /// </summary>
        /// <param name="parameter"></param>
        private void backButtonClicked(object parameter)
        {
            // The analytics event runs on a background task so navigation does not wait for it.
            Task.Run(() => api?.googleAds("SettingControl_Back"));
            callBack.changePage(ScreenName.DASHBOARD);
        }
        /// <summary>
        /// This method opens the contact link in the default browser.
        /// </summary>
        /// <param name="parameter"></param>
        private void helpButtonClicked(object parameter)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                FileName = hyperlinkLabel,
                UseShellExecute = true
            };
            Process.Start(processStartInfo);
        }
        /// <summary>
        /// This method resets all settings to default by updating database
        /// </summary>
        /// <param name="parameter"></param>
        public void resetSettingButtonClicked(object parameter)
        {
            comboBoxSelectedIndex = 0;
            try
            {
                foreach (var data in ixlanoSettingList)
                {
                    if (data.ID != IXLANOSetting.START_WITH_WINDOWS.GetHashCode())
                    {
                        dataBase.updateAppSettings(data.ID, false);
                    }
                    else
                    {
                        dataBase.updateAppSettings(data.ID, true);
                    }
                }
                ixlanoSettingList = dataBase.getIXLANOSetting();
                BRIVODOR.Properties.Settings.Default.logFilePath = "";
                BRIVODOR.Properties.Settings.Default.Save();
                logFilePath = Api.Log.checkLogfilePath();
                Api.Log.setLogFile(BRIVODOR.Properties.Settings.Default.logFilePath);
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("resetSettingButtonClicked", ex, Api.Log.LogLeval.ERROR, true);
            }
        }
        /// <summary>
        /// Removes the stored login token first, so the session is gone before the analytics call
        /// is awaited and the login screen is shown.
        /// </summary>
        private async void logoutButtonClicked(object parameter)
        {
            dataBase.deleteLoginUserToken();
            await api.googleAds("LogOut");
            callBack.changePage(ScreenName.LOGIN);
        }
        /// <summary>
        /// This method updates the selected language in the combo box.
        /// </summary>
        /// <param name="parameter"></param>
        public void languageChanged(ComboBox parameter)
        {
            try
            {
                if (comboBoxSelectedIndex >= 0)
                {
                    var matchingLanguage = settingModel.languageMappings.FirstOrDefault(pair => pair.Value.Item2 == comboBoxSelectedIndex).Value;
                    commonFunctions.createLanguageFile(matchingLanguage.Item1);
                    commonFunctions.addLanguageToList(matchingLanguage.Item1);
                    CommonFunctions.notifyLanguageChange();
                    BRIVODOR.Properties.Settings.Default.StartLanguage = matchingLanguage.Item1;
                    BRIVODOR.Properties.Settings.Default.Save();
                    getSettings();
                    getLabelsByLanguage();
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("languageChanged", ex, Api.Log.LogLeval.ERROR, true);
            }
        }


        /// <summary>
        /// Reloads the toggle list from the database. When the list is non-empty, the first entry's
        /// settingValue decides whether the Run registry entry is added or removed.
        /// </summary>
        public void getSettings()
        {
            ixlanoSettingList = dataBase.getIXLANOSetting();
            if (ixlanoSettingList != null && ixlanoSettingList.ToList().Count > 0)
            {
                autoLaunch(ixlanoSettingList.ToList()[0].settingValue);
            }
        }
        /// <summary>
        /// This method updates the value inn Database for all listed options.
        /// </summary>
        public async void settingOnOffClicked(object parameter)
        {
            try
            {
                var settingToggle = (ToggleButton)parameter;
                int settingId = (int)settingToggle.Tag;
                if (settingToggle is not null)
                {
                    if (settingId == (int)IXLANOSetting.START_WITH_WINDOWS)
                    {
                        bool checkValue = settingToggle.IsChecked.Value;
                        dataBase.updateAppSettings(settingId, checkValue);
                        autoLaunch(checkValue);
                    }
                    else if (settingId == (int)IXLANOSetting.MINIMIZE_IN_TRAY)
                    {
                        bool checkValue = settingToggle.IsChecked.Value;
                        dataBase.updateAppSettings(settingId, checkValue);
                        BRIVODOR.MainPage.Instance.WindowState = System.Windows.Forms.FormWindowState.Minimized;
                    }
                    else if (settingId == (int)IXLANOSetting.CLOSE_IN_TRAY)
                    {
                        bool checkValue = settingToggle.IsChecked.Value;
                        dataBase.updateAppSettings(settingId, checkValue);
                        BRIVODOR.MainPage.Instance?.SetCloseInTray(checkValue);
                    }
                    else if (settingId == (int)IXLANOSetting.AGREE_DATA_COLLECT)
                    {
                        bool checkValue = settingToggle.IsChecked.Value;
                        dataBase.updateAppSettings(settingId, checkValue);
                    }
                    else if (settingId == (int)IXLANOSetting.AERO_DYNAMIC_ALERT)//aerodynamic warning off/on value updated
                    {
                        bool checkValue = settingToggle.IsChecked.Value;
                        dataBase.updateAppSettings(settingId, checkValue);
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("settingOnOffClicked", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Registers the running executable under HKCU\...\CurrentVersion\Run, using its file name
        /// without extension as the value name, so Windows starts it at sign-in. Deleting passes
        /// false for throwOnMissingValue, so disabling an entry that is absent does not throw.
        /// Other registry errors are logged.
        /// </summary>
        private void autoLaunch(bool enabled)
        {
            try
            {
                string runValueName = System.IO.Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);
                string exePath = System.Windows.Forms.Application.ExecutablePath;
                RegistryKey runKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (enabled)
                {
                    runKey.SetValue(runValueName, exePath);
                }
                else
                {
                    runKey.DeleteValue(runValueName, false);
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("autoLaunch", ex, Api.Log.LogLeval.ERROR, true);
            }
        }


        /// <summary>
        /// Looks up each label by key in the current language. It also sets the main page's version
        /// label to the localized title followed by " v " and the product version, using two
        /// assignments where the second appends to the first.
        /// </summary>
        public void getLabelsByLanguage()
        {
            generalSettingLabel = commonFunctions.getTitleFromKey("GeneralSettings");
            resetToDefaultLabel = commonFunctions.getTitleFromKey("ResetToDefault");
            rollbackLabel = commonFunctions.getTitleFromKey("RollBackPara");
            rollbackAlertTextLabel = commonFunctions.getTitleFromKey("RollbackAlertTextPara");
            rollbackAlretParaLabel = commonFunctions.getTitleFromKey("RollbackAlretPara");
            cancelLabel = commonFunctions.getTitleFromKey("CancelPara");
            versionSelectWarningTextLabel = commonFunctions.getTitleFromKey("VersionSelectWarningPara");
            rollbackInstructionLabel = commonFunctions.getTitleFromKey("RollbackInstructionPara");
            selectLanguageLabel = commonFunctions.getTitleFromKey("Language");
            backLabel = commonFunctions.getTitleFromKey("BackPara");
            contactParagraphLabel = commonFunctions.getTitleFromKey("ContactSupportParaNew");
            settingLabel = commonFunctions.getTitleFromKey("OPTIONS");
            hyperlinkLabel = commonFunctions.getTitleFromKey("ContactusLinkPara");
            logFilePathLabel = commonFunctions.getTitleFromKey("LogfilepathPara");
            selectedVersionLabel = commonFunctions.getTitleFromKey("SelectVersionPara");
            unbleAccessLabel = commonFunctions.getTitleFromKey("UnbleAccessPara");
            BRIVODOR.MainPage.Instance.labelAppVersion.Text = commonFunctions.getTitleFromKey("Title");
            BRIVODOR.MainPage.Instance.labelAppVersion.Text = BRIVODOR.MainPage.Instance.labelAppVersion.Text + " v " + System.Windows.Forms.Application.ProductVersion;
        }

    }


}
