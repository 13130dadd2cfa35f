/*
 * Drives a diagnostics panel of four checks, each a TroubleshootItemModel found by title in
 * sectionList. The constructor loads labels, builds the items as idle and hides the issues banner.
 * The full-diagnostic command runs the USB, haptic motor, software version and game integration
 * checks in that order, awaiting each before the next. Each check moves its item through status
 * strings such as running, ok, warning and error and rewrites its detail lines. refreshIssuesFound
 * derives the banner from those statuses. The motor and game checks read shared state from
 * DashboardViewModel.instance and MainPage.Instance.
 */
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Models.Dashboard;
using IXLANO.Models.Troubleshoot;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IXLANO.ViewModels
{
    public class TroubleshootViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds all panel state, and the bindable properties below only forward to it, so it must
        /// be created before any of them is read or set.
        /// </summary>
        public TroubleshootModel troubleshootModel;
        public CommonFunctions commonFunctions;

        /// <summary>
        /// Created on the first full diagnostic and reused on later runs. It is used only for the
        /// USB presence check, while the motor test uses the dashboard's own device object.
        /// </summary>
        private JalreRex.JalreRex_Class vibroPadObject;

        public ICommand closeTroubleshoot { get; private set; }
        public ICommand runFullDiagnosticCommand { get; private set; }
        public ICommand retryItemCommand { get; private set; }
        public ICommand controlMouseDownCommand { get; private set; }

        /// <summary>
        /// Each bindable property writes through to troubleshootModel and then raises
        /// PropertyChanged with its name spelled out, so renaming a property means updating its
        /// string too.
        /// </summary>
        public Visibility troubleshootVisibility
        {
            get { return troubleshootModel.troubleshootVisibility; }
            set
            {
                troubleshootModel.troubleshootVisibility = value;
                OnPropertyChanged("troubleshootVisibility");
            }
        }

        public Visibility issuesFoundVisibility
        {
            get { return troubleshootModel.issuesFoundVisibility; }
            set
            {
                troubleshootModel.issuesFoundVisibility = value;
                OnPropertyChanged("issuesFoundVisibility");
            }
        }

        public string troubleshootLabel
        {
            get { return troubleshootModel.troubleshootLabel; }
            set
            {
                troubleshootModel.troubleshootLabel = value;
                OnPropertyChanged("troubleshootLabel");
            }
        }

        public string closeLabel
        {
            get { return troubleshootModel.closeLabel; }
            set
            {
                troubleshootModel.closeLabel = value;
                OnPropertyChanged("closeLabel");
            }
        }

        public string runFullDiagnosticLabel
        {
            get { return troubleshootModel.runFullDiagnosticLabel; }
            set
            {
                troubleshootModel.runFullDiagnosticLabel = value;
                OnPropertyChanged("runFullDiagnosticLabel");
            }
        }

        public string issuesFoundLabel
        {
            get { return troubleshootModel.issuesFoundLabel; }
            set
            {
                troubleshootModel.issuesFoundLabel = value;
                OnPropertyChanged("issuesFoundLabel");
            }
        }

        /// <summary>
        /// Replacing the whole collection raises a change notification here, while items added to
        /// or removed from it notify through the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<TroubleshootSectionModel> sectionList
        {
            get { return troubleshootModel.sectionList; }
            set
            {
                troubleshootModel.sectionList = value;
                OnPropertyChanged("sectionList");
            }
        }

        /// <summary>
        /// Order matters: the model comes first because every property setter writes into it, and
        /// the sections must exist before refreshIssuesFound scans them.
        /// </summary>
        public TroubleshootViewModel()
        {
            troubleshootModel = new TroubleshootModel();
            commonFunctions = new CommonFunctions();

            sectionList = new ObservableCollection<TroubleshootSectionModel>();

            closeTroubleshoot = new RelayCommand<object>(closeTroubleshootPopupClick, null);
            runFullDiagnosticCommand = new RelayCommand<object>(runFullDiagnosticClicked, null);
            retryItemCommand = new RelayCommand<object>(retryItemClicked, null);
            controlMouseDownCommand = new RelayCommand<Grid>(controlMouseDown, null);

            getLabelsByLanguage();
            buildDefaultSections();
            // All items start as idle, so this leaves the issues banner collapsed.
            refreshIssuesFound();
        }

        /// <summary>
        /// Only hides the panel. Item statuses and details are kept, so reopening the panel shows
        /// the last results.
        /// </summary>
        private void closeTroubleshootPopupClick(object parameter)
        {
            troubleshootVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Expects the clicked Grid's DataContext to be a TroubleshootItemModel and flips that
        /// item's details open or closed.
        /// </summary>
        public void controlMouseDown(Grid parameter)
        {
            var itemModel = (TroubleshootItemModel)parameter.DataContext;
            if (itemModel != null)
            {
                // Any value other than Visible, including Hidden, becomes Visible, and Visible
                // becomes Collapsed.
                itemModel.detailsVisibility =
                    itemModel.detailsVisibility != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

                // The arrow image follows the new state: collapsed shows expand.png and open shows
                // expand_less.png.
                itemModel.dropDownImage = itemModel.detailsVisibility == Visibility.Collapsed
                    ? "/IXLANO;component/Images/expand.png"
                    : "/IXLANO;component/Images/expand_less.png";
            }
        }

        /// <summary>
        /// Runs the four checks one after another. It is async void because it serves as a command
        /// handler, so callers such as retryItemClicked cannot await it. Items are found by title,
        /// so each title used here must match buildDefaultSections exactly or that item is not
        /// updated.
        /// </summary>
        private async void runFullDiagnosticClicked(object parameter)
        {
            // --- Run USB diagnostics immediately (UI + checks) ---
            var usbItem = sectionList
                .SelectMany(s => s.itemList)
                .FirstOrDefault(i => i.title == "USB Connection");

            if (usbItem != null)
            {
                usbItem.status = "running";
                usbItem.retryVisibility = Visibility.Collapsed;
                usbItem.detailsList.Clear();
                usbItem.detailsList.Add("• Scanning for BRIVODOR USB device...");
            }

            try
            {
                // Created lazily on first use and kept in the field for later runs.
                if (vibroPadObject == null)
                    vibroPadObject = new JalreRex.JalreRex_Class(true);

                // Awaiting the delay yields to the dispatcher, so the running status and scanning
                // line can render before the synchronous CheckIfDevConnected call.
                await Task.Delay(150);

                bool connected = vibroPadObject.CheckIfDevConnected();

                if (usbItem != null)
                {
                    if (connected)
                    {
                        usbItem.status = "ok";
                        usbItem.retryVisibility = Visibility.Collapsed;
                        usbItem.detailsList.Clear();
                        usbItem.detailsList.Add("• BRIVODOR detected on USB.");
                        usbItem.detailsList.Add("• Device appears connected (COM/PID detected).");
                    }
                    else
                    {
                        usbItem.status = "error";
                        usbItem.retryVisibility = Visibility.Visible;
                        usbItem.detailsList.Clear();
                        usbItem.detailsList.Add("• BRIVODOR not detected on USB.");
                        usbItem.detailsList.Add("• Check cable, try another USB port, avoid hubs.");
                        usbItem.detailsList.Add("• If still failing: check Device Manager for COM device.");
                    }
                }
            }
            catch
            {
                // Any exception from creating the device object or checking it lands here and
                // marks the item as error with retry shown.
                if (usbItem != null)
                {
                    usbItem.status = "error";
                    usbItem.retryVisibility = Visibility.Visible;
                    usbItem.detailsList.Clear();
                    usbItem.detailsList.Add("• USB detection failed due to an unexpected error.");
                    usbItem.detailsList.Add("• Retry, or restart IXLANO.");
                }
            }

            // --- Run Haptic Motors test ---
            var motorItem = sectionList.SelectMany(s => s.itemList).FirstOrDefault(i => i.title == "Haptic Motors");
            // If the item is missing, the motor test is not run at all.
            if (motorItem != null)
            {
                await TestHapticMotorsOneByOneAsync(motorItem);
            }

            // --- Update status ---
            await CheckAppUpdateStatusAsync();

            // --- Check Game connection + telemetry ---
            await CheckGameConnectionStatus();

            // Final recount after all four checks. The version and game checks also refresh on
            // their own, so the banner already updates as each of them finishes.
            refreshIssuesFound();

        }

        /// <summary>
        /// Retry buttons pass their own item. USB Connection, Haptic Motors and Software Version
        /// all rerun the whole diagnostic, while Game Integration reruns only its own check.
        /// </summary>
        private void retryItemClicked(object parameter)
        {
            var item = parameter as TroubleshootItemModel;
            if (item == null) return;

            if (item.title == "USB Connection")
            {
                runFullDiagnosticClicked(null);
                return;
            }

            if (item.title == "Haptic Motors")
            {
                runFullDiagnosticClicked(null);
                return;
            }

            if (item.title == "Software Version")
            {
                runFullDiagnosticClicked(null);
                return;
            }

            if (item.title == "Game Integration")
            {
                // Started without awaiting, so this handler returns at once; the check calls
                // refreshIssuesFound itself when it finishes.
                CheckGameConnectionStatus();
                return;
            }

            // Reached only for a title outside the four known ones: nothing is rerun and the
            // banner is just recomputed.
            refreshIssuesFound();
        }

        /// <summary>
        /// Reads each label from the localization lookup by key. Empty or whitespace results fall
        /// back to English text for three of the labels, while the close label is kept as returned.
        /// </summary>
        public void getLabelsByLanguage()
        {
            troubleshootLabel = commonFunctions.getTitleFromKey("TroubleshootPara");
            closeLabel = commonFunctions.getTitleFromKey("ClosePara");
            runFullDiagnosticLabel = commonFunctions.getTitleFromKey("RunFullDiagnosticPara");
            issuesFoundLabel = commonFunctions.getTitleFromKey("IssuesFoundPara");

            if (string.IsNullOrWhiteSpace(troubleshootLabel)) troubleshootLabel = "Troubleshoot";
            if (string.IsNullOrWhiteSpace(runFullDiagnosticLabel)) runFullDiagnosticLabel = "Run Full Diagnostic";
            if (string.IsNullOrWhiteSpace(issuesFoundLabel)) issuesFoundLabel = "Issues Found";
        }

        /// <summary>
        /// Clears the list and rebuilds four sections with one item each, all idle. The detail
        /// lines set here are what the panel shows until a check runs, because every check clears
        /// detailsList before writing its own lines.
        /// </summary>
        private void buildDefaultSections()
        {
            sectionList.Clear();

            sectionList.Add(new TroubleshootSectionModel
            {
                sectionTitle = "CONNECTION STATUS",
                itemList = new ObservableCollection<TroubleshootItemModel>
        {
            new TroubleshootItemModel
            {
                title = "USB Connection",
                subtitle = "Checking USB device connectivity",
                status = "idle",
                retryVisibility = Visibility.Collapsed,
                detailsList = new ObservableCollection<string>
                {
                    "• Device detected on USB.",
                    "• Driver status: OK.",
                    "• If this fails: try another port, remove hubs, and reconnect."
                }
            }
        }
            });

            // Retry starts visible for this item and for Game Integration, but collapsed for the
            // other two.
            sectionList.Add(new TroubleshootSectionModel
            {
                sectionTitle = "HARDWARE STATUS",
                itemList = new ObservableCollection<TroubleshootItemModel>
        {
            new TroubleshootItemModel
            {
                title = "Haptic Motors",
                subtitle = "Testing all haptic motor responses",
                status = "idle",
                retryVisibility = Visibility.Visible,
                detailsList = new ObservableCollection<string>
                {
                    "• Some zones responding outside expected range.",
                    "• Try a motor test at 60% intensity.",
                    "• Check seating/cabling if a zone is dead."
                }
            }
        }
            });

            sectionList.Add(new TroubleshootSectionModel
            {
                sectionTitle = "SOFTWARE STATUS",
                itemList = new ObservableCollection<TroubleshootItemModel>
        {
            new TroubleshootItemModel
            {
                title = "Software Version",
                subtitle = "Verifying Software is up to date",
                status = "idle",
                retryVisibility = Visibility.Collapsed,
                detailsList = new ObservableCollection<string>
                {
                    "• Current firmware: (hook to device).",
                    "• Channel: Stable."
                }
            }
        }
            });

            sectionList.Add(new TroubleshootSectionModel
            {
                sectionTitle = "GAME INTEGRATION",
                itemList = new ObservableCollection<TroubleshootItemModel>
        {
            new TroubleshootItemModel
            {
                title = "Game Integration",
                subtitle = "Verifying game connection status",
                status = "idle",
                retryVisibility = Visibility.Visible,
                detailsList = new ObservableCollection<string>
                {
                    "• No active game telemetry detected.",
                    "• Ensure the game is running and telemetry is enabled.",
                    "• Check firewall/permissions and plugin status."
                }
            }
        }
            });
        }

        /// <summary>
        /// Any item at warning or error shows the banner, while idle, running and ok do not. For
        /// example, the version item alone at warning is enough to show it.
        /// </summary>
        private void refreshIssuesFound()
        {
            bool anyIssue = sectionList.SelectMany(s => s.itemList).Any(i => i.status == "warning" || i.status == "error");
            issuesFoundVisibility = anyIssue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Sends a single pulse to each of the eight channels on the dashboard's open device. It
        /// needs DashboardViewModel.instance with a device object and seatStatus true, otherwise
        /// the item goes to error. If the device exists but DeviceCommunicationActive is false, the
        /// item goes to warning. Neither case touches the hardware.
        /// </summary>
        private async Task TestHapticMotorsOneByOneAsync(TroubleshootItemModel motorItem)
        {
            // Needs the device opened by the Dashboard
            var dash = DashboardViewModel.instance;
            if (dash == null || dash.vibroPadObject == null || dash.seatStatus == false)
            {
                motorItem.status = "error";
                motorItem.retryVisibility = Visibility.Visible;
                motorItem.detailsList.Clear();
                motorItem.detailsList.Add("• Cannot run motor test (BRIVODOR not connected/open in Dashboard).");
                motorItem.detailsList.Add("• Connect BRIVODOR in Dashboard (USB mode) then retry.");
                return;
            }

            // The dashboard's device object is used as it is; it is not created, opened or closed
            // here.
            var pad = dash.vibroPadObject;

            // Ensure device communication is active
            if (!pad.DeviceCommunicationActive)
            {
                motorItem.status = "warning";
                motorItem.retryVisibility = Visibility.Visible;
                motorItem.detailsList.Clear();
                motorItem.detailsList.Add("• BRIVODOR detected, but device communication is not active.");
                motorItem.detailsList.Add("• Make sure Dashboard has opened the device (USB mode).");
                return;
            }

            motorItem.status = "running";
            motorItem.retryVisibility = Visibility.Collapsed;
            motorItem.detailsList.Clear();
            motorItem.detailsList.Add("• Running haptic motor test (channels 0–7)...");

            // Use current slider intensity, capped at 100
            uint gain = (uint)dash.sliderValue;
            // Example: a slider value of 130 is sent as gain 100, while 60 stays 60. The gain is
            // applied to each effect after it starts, separately from the fixed intensity of 255.
            if (gain > 100) gain = 100;

            // Stop anything else first so we can hear clean pulses
            try { pad.StopVibration(); } catch { }

            // Eight iterations for channels 0 to 7, each waiting 320 ms, so the loop takes about
            // 2.6 seconds plus the time of the device calls.
            for (int ch = 0; ch < 8; ch++)
            {
                motorItem.detailsList.Add($"• Testing motor {ch + 1}/8 (Channel {ch})");

                // One bit per channel: channel 0 gives 1, channel 3 gives 8 and channel 7 gives
                // 128.
                uint flags = 1u << ch;      // one channel bit
                uint[] durations = new uint[] { 250 }; // 250ms pulse
                uint[] intensities = new uint[] { 255 }; // full power test

                // Channels 0 to 7 use effect IDs 9000 to 9007, one per pulse, so SetEffectGain
                // targets only the pulse just started.
                int effectId = 9000 + ch; // unique effect id per channel test

                bool started;
                try
                {
                    // Gain is set only when PlayVibration reports that the pulse started. A false
                    // return or any exception counts as not started.
                    started = pad.PlayVibration(flags, false, durations, intensities, effectId, null);
                    if (started)
                        pad.SetEffectGain(effectId, gain);
                }
                catch
                {
                    started = false;
                }

                // With a 250 ms pulse, the 320 ms wait leaves roughly 70 ms of quiet before the
                // next channel.
                await Task.Delay(320); // small gap so surges are distinguishable

                if (!started)
                    motorItem.detailsList.Add($"  - Warning: failed to start Channel {ch}");
            }

            // The item ends as ok whenever the loop completes; per-channel start failures appear
            // only as warning lines in the details.
            motorItem.status = "ok";
            motorItem.retryVisibility = Visibility.Collapsed;
            motorItem.detailsList.Add("• Motor test complete.");
        }

        /// <summary>
        /// Asks the API for version info and compares it with the running product version. The item
        /// ends as ok, as warning with an update available, or as warning when the check cannot
        /// complete. Errors are logged, and the banner is recomputed at the end on every path that
        /// finds the item.
        /// </summary>
        private async Task CheckAppUpdateStatusAsync()
        {
            var versionItem = sectionList
                .SelectMany(s => s.itemList)
                .FirstOrDefault(i => i.title == "Software Version");

            if (versionItem == null) return;

            versionItem.status = "running";
            versionItem.retryVisibility = Visibility.Collapsed;
            versionItem.detailsList.Clear();
            versionItem.detailsList.Add("• Checking for updates...");

            try
            {
                await Task.Delay(150);

                var api = new IXLANO.Api.API();
                var response = api.sendRequest(BRIVODOR.Properties.Settings.Default.game, null, false);

                // A null response, a code other than OK or an empty appversion all throw into the
                // catch, which gives the could-not-verify warning.
                if (response == null || response.code != (int)APICodes.OK || string.IsNullOrWhiteSpace(response.appversion))
                    throw new Exception("Update check failed");

                // appversion is itself a JSON string and is deserialized into ApiVersionModel.
                var apiVersion = JsonSerializer.Deserialize<ApiVersionModel>(response.appversion);

                if (apiVersion == null || string.IsNullOrWhiteSpace(apiVersion.appVersion))
                    throw new Exception("Invalid app version response");

                // Build versions for comparison
                var currentVersion = new Version(System.Windows.Forms.Application.ProductVersion);
                // Strips everything but digits and dots, so v2.1.0 becomes 2.1.0. System.Version
                // throws on a result it cannot parse, such as an empty string or a single number,
                // and that also ends in the catch.
                var cleaned = System.Text.RegularExpressions.Regex.Replace(apiVersion.appVersion, @"[^0-9.]", "");
                var latestVersion = new Version(cleaned);

                versionItem.detailsList.Clear();
                versionItem.detailsList.Add("• Current version: " + System.Windows.Forms.Application.ProductVersion);
                versionItem.detailsList.Add("• Latest version: " + apiVersion.appVersion);

                // Example: a current version of 1.4.2 against a latest of 1.5.0 compares below
                // zero, so an update is reported. Equal or newer current versions report up to
                // date.
                if (currentVersion.CompareTo(latestVersion) < 0)
                {
                    versionItem.status = "warning";
                    versionItem.retryVisibility = Visibility.Visible;
                    versionItem.detailsList.Add("• Update available.");

                    if (!string.IsNullOrWhiteSpace(apiVersion.notes))
                        versionItem.detailsList.Add("• Notes: " + apiVersion.notes);

                    // Set only when an update is available and a link is given; otherwise the
                    // existing shared value stays.
                    if (!string.IsNullOrWhiteSpace(apiVersion.appUrl))
                        Constant.updateUrl = apiVersion.appUrl;
                }
                else
                {
                    versionItem.status = "ok";
                    versionItem.retryVisibility = Visibility.Collapsed;
                    versionItem.detailsList.Add("• You are up to date.");
                }
            }
            catch (Exception ex)
            {
                // Also reached for exceptions from version parsing or the API call. The item is
                // set to warning rather than error, but it still counts as an issue for the
                // banner.
                versionItem.status = "warning";
                versionItem.retryVisibility = Visibility.Visible;
                versionItem.detailsList.Clear();
                versionItem.detailsList.Add("• Could not verify update status.");
                versionItem.detailsList.Add("• Check internet connection and retry.");

                Api.Log.writeLog("CheckAppUpdateStatusAsync", ex, Api.Log.LogLeval.ERROR, true);
            }

            refreshIssuesFound();
        }

        /// <summary>
        /// Reads connection state from the game view model held by MainPage.Instance rather than
        /// from a connection of its own. The flags are read only after TelemetryRecieved(false) is
        /// called and a further 1200 ms pass, so the whole check takes at least about 1.35 seconds.
        /// </summary>
        private async Task CheckGameConnectionStatus()
        {
            var item = sectionList
                .SelectMany(s => s.itemList)
                .FirstOrDefault(i => i.title == "Game Integration");

            if (item == null) return;

            item.status = "running";
            item.retryVisibility = Visibility.Collapsed;
            item.detailsList.Clear();
            item.detailsList.Add("• Checking game connection...");
            item.detailsList.Add("• Waiting for telemetry...");

            await Task.Delay(150);

            // Get current GameViewModel from MainPage (source of truth)
            var gameVm = BRIVODOR.MainPage.Instance?.game?.viewModel;
            // A null MainPage.Instance, game member or view model all end here as error.
            if (gameVm == null)
            {
                item.status = "error";
                item.retryVisibility = Visibility.Visible;
                item.detailsList.Clear();
                item.detailsList.Add("• Game view model not available.");
                refreshIssuesFound();
                return;
            }

            // Re-check current state
            gameVm.TelemetryRecieved(false);

            await Task.Delay(1200);

            bool connected = gameVm.isGameConnected;
            bool telemetry = gameVm.isTelemetryRecieved;

            // Falls back to the saved current game name when the view model has none.
            string gameName =
                !string.IsNullOrWhiteSpace(gameVm.connectedGameName)
                    ? gameVm.connectedGameName
                    : BRIVODOR.Properties.Settings.Default.currentGameName;

            item.detailsList.Clear();
            item.detailsList.Add($"• Game: {gameName}");
            item.detailsList.Add($"• Connection established: {(connected ? "YES" : "NO")}");
            item.detailsList.Add($"• Telemetry received: {(telemetry ? "YES" : "NO")}");

            // Only a connected game with telemetry counts as ok. Connected without telemetry and
            // not connected are both error, each with its own hint.
            if (connected && telemetry)
            {
                item.status = "ok";
                item.retryVisibility = Visibility.Collapsed;
                item.detailsList.Add("• Game integration working.");
            }
            else
            {
                item.status = "error";
                item.retryVisibility = Visibility.Visible;

                if (!connected)
                    item.detailsList.Add("• Not connected. Open the Game page and click Connect.");
                else
                    item.detailsList.Add("• Connected, but no telemetry detected. Start the game and enable telemetry.");
            }

            refreshIssuesFound();
        }
    }
}
