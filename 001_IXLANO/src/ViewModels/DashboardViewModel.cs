/*
 * Backs the dashboard screen: it holds bindable state for the product choice, localized labels,
 * the game catalogue, search and category filtering, the intensity slider and the seat connection,
 * and keeps nearly all of it in one shared DashboardModel instance. The constructor loads the
 * labels, builds eight seat motors and starts a background attempt to open the seat. getApiData
 * then fills the categories and games, either from the API while caching games into the local
 * database, or from constants and that database when offline. Filtering reads allGameList through
 * categoryList[categoryIndex] and searchBoxText, and a search text equal to searchLabel counts as
 * no search. Device events from vibroPadObject update the mode, the slider and motor states,
 * slider handlers save to settings and the database, and TestMotorWithEffectGain drives the
 * device.
 */
using JalreRex;
using IXLANO.Common;
using IXLANO.Games;
using IXLANO.Models.Dashboard;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Timer = System.Timers.Timer;


namespace IXLANO.ViewModels
{
    /// <summary>
    /// Derives from BaseViewModel, whose OnPropertyChanged every setter below uses to notify
    /// bindings, and also implements SeatStatus; the constructor hands this instance to
    /// UsbConnector.
    /// </summary>
    public class DashboardViewModel : BaseViewModel, SeatStatus
    {
        #region Properties

        /// <summary>
        /// Declaration order gives the underlying values 0 to 3 (BRIVODOR 0, HF8Pro 1, ES1 2, ERS3
        /// 3), which are the integers selectProduct accepts from its command parameter.
        /// </summary>
        public enum ProductType
        {
            BRIVODOR,
            HF8Pro,
            ES1,
            ERS3
        }

        /// <summary>
        /// Kept as a plain field rather than in dashboardModel like the other properties; it stays
        /// BRIVODOR until selectProduct assigns a valid choice.
        /// </summary>
        ProductType _selectedProduct = ProductType.BRIVODOR;
        public ProductType SelectedProduct
        {
            get { return _selectedProduct; }
            // Unlike the pass-through setters below, this one returns early on an equal value, so
            // re-selecting the same product raises no notifications. The four productIs flags are
            // computed, so their change events have to be raised here by hand or bound views would
            // keep showing the old product.
            set
            {
                if (_selectedProduct == value)
                    return;
                _selectedProduct = value;
                OnPropertyChanged(nameof(SelectedProduct));
                OnPropertyChanged(nameof(productIsBRIVODOR));
                OnPropertyChanged(nameof(productIsHF8Pro));
                OnPropertyChanged(nameof(productIsES1));
                OnPropertyChanged(nameof(productIsERS3));
            }
        }
        /// <summary>
        /// Each flag is recomputed from SelectedProduct on every read, so exactly one is true at
        /// any time; bindings only refresh them through the events raised in the SelectedProduct
        /// setter.
        /// </summary>
        public bool productIsBRIVODOR => SelectedProduct == ProductType.BRIVODOR;
        public bool productIsHF8Pro => SelectedProduct == ProductType.HF8Pro;
        public bool productIsES1 => SelectedProduct == ProductType.ES1;
        public bool productIsERS3 => SelectedProduct == ProductType.ERS3;

        /// <summary>
        /// Static handle to the most recently constructed view model, assigned at the end of the
        /// constructor; it is null until then and is overwritten if another instance is built.
        /// </summary>
        public static DashboardViewModel instance { get; set; }
        /// <summary>
        /// Each command is a RelayCommand created in the constructor around the handler of matching
        /// name; the private setters keep bindings from swapping them out.
        /// </summary>
        public ICommand optionButtonCommand { get; private set; }
        public ICommand feedBackButtonCommand { get; private set; }
        public ICommand helpButtonCommand { get; private set; }

        public ICommand sortGameByTypeSelectionChangedCommand { get; private set; }
        public ICommand searchBoxTextChangedCommand { get; private set; }
        public ICommand selectedGameCommand { get; private set; }
        public ICommand updateVersionPopupUpdateButtonCommand { get; private set; }
        public ICommand updateVersionPopupCancleButtonCommand { get; private set; }
        public ICommand hyperLinkCommand { get; private set; }
        public ICommand searchBoxGotFocusCommand { get; private set; }
        public ICommand searchBoxLostFocusCommand { get; private set; }
        public ICommand audioModeButtonCommand { get; private set; }
        public ICommand usbModeButtonCommand { get; private set; }
        public ICommand gameMouseEnterCommand { get; private set; }
        public ICommand gameMouseLeaveCommand { get; private set; }
        public ICommand gameMouseMoveCommand { get; private set; }
        public ICommand intensitySliderPreviewMouseUpCommand { get; private set; }
        public ICommand intensitySliderValueChangedCommand { get; private set; }
        public ICommand selectProductCommand { get; private set; }
        public ICommand openProductSelectionCommand { get; private set; }

        /// <summary>
        /// From here to selectProductLabel, every property except imageLoaderSource stores its
        /// value in dashboardModel and raises PropertyChanged under its own name on every set, even
        /// when the value is unchanged. dashboardModel must therefore exist before any of them is
        /// read or written, which is why the constructor creates it first.
        /// </summary>
        public bool popupUpdateVisibility
        {
            get
            {
                return dashboardModel.popupUpdateVisibility;
            }
            set
            {
                dashboardModel.popupUpdateVisibility = value;
                OnPropertyChanged(nameof(popupUpdateVisibility));
            }
        }

        public string popupUpdateVersionNote
        {
            get
            {
                return dashboardModel.popupUpdateVersionNote;
            }
            set
            {
                dashboardModel.popupUpdateVersionNote = value;
                OnPropertyChanged(nameof(popupUpdateVersionNote));
            }
        }

        public string gameVersion
        {
            get
            {
                return dashboardModel.gameVersion;
            }
            set
            {
                dashboardModel.gameVersion = value;
                OnPropertyChanged(nameof(gameVersion));
            }
        }

        /// <summary>
        /// Doubles as a placeholder: when it equals searchLabel, the filter methods treat the
        /// search as empty, so searchBoxGotFocus clears it and searchBoxLostFocus puts the label
        /// back.
        /// </summary>
        public string searchBoxText
        {
            get
            {
                return dashboardModel.searchBoxText;
            }
            set
            {
                dashboardModel.searchBoxText = value;
                OnPropertyChanged(nameof(searchBoxText));
            }
        }

        /// <summary>
        /// Intensity as a percentage for the slider: padSettingsUpdated derives it from the device
        /// value by dividing by 2.55, and TestMotorWithEffectGain clamps it to 0..100 before use.
        /// updateSeatStatus zeroes it when the seat disconnects.
        /// </summary>
        public int sliderValue
        {
            get
            {
                return dashboardModel.sliderValue;
            }
            set
            {
                dashboardModel.sliderValue = value;
                OnPropertyChanged(nameof(sliderValue));
            }
        }

        /// <summary>
        /// Raw intensity reported by the device. padSettingsUpdated compares each report against it
        /// to skip reports that carry no change, and updateSeatStatus resets it to 0 on disconnect,
        /// so any nonzero report after reconnecting counts as a change.
        /// </summary>
        public uint vibrationIntensity
        {
            get
            {
                return dashboardModel.vibrationIntensity;
            }
            set
            {
                dashboardModel.vibrationIntensity = value;
                OnPropertyChanged(nameof(vibrationIntensity));
            }
        }

        /// <summary>
        /// Index into categoryList that both filter methods read; an index outside the list throws
        /// inside them and is logged by their catch blocks.
        /// </summary>
        public int categoryIndex
        {
            get
            {
                return dashboardModel.categoryIndex;
            }
            set
            {
                dashboardModel.categoryIndex = value;
                OnPropertyChanged(nameof(categoryIndex));
            }
        }

        public Models.Dashboard.DashboadGameListModel selectedGame
        {
            get
            {
                return dashboardModel.selectedGame;
            }
            set
            {
                dashboardModel.selectedGame = value;
                OnPropertyChanged(nameof(selectedGame));
            }
        }

        public ObservableCollection<Models.Dashboard.CategoryItemModel> categoryList
        {
            get
            {
                return dashboardModel.categoryList;
            }
            set
            {
                dashboardModel.categoryList = value;
                OnPropertyChanged(nameof(categoryList));
            }
        }

        /// <summary>
        /// What the game grid shows. After getAllGames it is the same instance as allGameList; the
        /// filter methods replace it with new collections rather than editing it, so the full
        /// catalogue is never trimmed.
        /// </summary>
        public ObservableCollection<Models.Dashboard.DashboadGameListModel> filteredList
        {
            get
            {
                return dashboardModel.filteredList;
            }
            set
            {
                dashboardModel.filteredList = value;
                OnPropertyChanged(nameof(filteredList));
            }
        }

        /// <summary>
        /// The eight motors built in the constructor. usbControlConnection replaces the whole
        /// collection after flagging each item, which raises a change for motors itself, while
        /// effectPlaybackEnded edits a single item in place.
        /// </summary>
        public ObservableCollection<Models.Common.SeatMotorModel> motors
        {
            get { return dashboardModel.motors; }
            set { dashboardModel.motors = value; OnPropertyChanged(nameof(motors)); }
        }

        public string contactParagraphLabel
        {
            get
            {
                return dashboardModel.contactParagraphLabel;
            }
            set
            {
                dashboardModel.contactParagraphLabel = value;
                OnPropertyChanged(nameof(contactParagraphLabel));
            }
        }

        public string lowIntensityLabel
        {
            get
            {
                return dashboardModel.lowIntensityLabel;
            }
            set
            {
                dashboardModel.lowIntensityLabel = value;
                OnPropertyChanged(nameof(lowIntensityLabel));
            }
        }

        public string highIntensityLabel
        {
            get
            {
                return dashboardModel.highIntensityLabel;
            }
            set
            {
                dashboardModel.highIntensityLabel = value;
                OnPropertyChanged(nameof(highIntensityLabel));
            }
        }
        public string soundCardLabel
        {
            get
            {
                return dashboardModel.soundCardLabel;
            }
            set
            {
                dashboardModel.soundCardLabel = value;
                OnPropertyChanged(nameof(soundCardLabel));
            }
        }
        public string usbModeLabel
        {
            get
            {
                return dashboardModel.usbModeLabel;
            }
            set
            {
                dashboardModel.usbModeLabel = value;
                OnPropertyChanged(nameof(usbModeLabel));
            }
        }
        public string searchLabel
        {
            get
            {
                return dashboardModel.searchLabel;
            }
            set
            {
                dashboardModel.searchLabel = value;
                OnPropertyChanged(nameof(searchLabel));
            }
        }
        public string optionsLabel
        {
            get
            {
                return dashboardModel.optionsLabel;
            }
            set
            {
                dashboardModel.optionsLabel = value;
                OnPropertyChanged(nameof(optionsLabel));
            }
        }
        public string feedbackLabel
        {
            get
            {
                return dashboardModel.feedbackLabel;
            }
            set
            {
                dashboardModel.feedbackLabel = value;
                OnPropertyChanged(nameof(feedbackLabel));
            }
        }
        public string helpLabel
        {
            get
            {
                return dashboardModel.helpLabel;
            }
            set
            {
                dashboardModel.helpLabel = value;
                OnPropertyChanged(nameof(helpLabel));
            }
        }
        public string intensityLabel
        {
            get
            {
                return dashboardModel.intensityLabel;
            }
            set
            {
                dashboardModel.intensityLabel = value;
                OnPropertyChanged(nameof(intensityLabel));
            }
        }
        public string gameLabel
        {
            get
            {
                return dashboardModel.gameLabel;
            }
            set
            {
                dashboardModel.gameLabel = value;
                OnPropertyChanged(nameof(gameLabel));
            }
        }
        public string chooseGameLabel
        {
            get
            {
                return dashboardModel.chooseGameLabel;
            }
            set
            {
                dashboardModel.chooseGameLabel = value;
                OnPropertyChanged(nameof(chooseGameLabel));
            }
        }
        public string hyperlinkLabel
        {
            get
            {
                return dashboardModel.hyperlinkLabel;
            }
            set
            {
                dashboardModel.hyperlinkLabel = value;
                OnPropertyChanged(nameof(hyperlinkLabel));
            }
        }
        public string cancelLabel
        {
            get
            {
                return dashboardModel.cancelLabel;
            }
            set
            {
                dashboardModel.cancelLabel = value;
                OnPropertyChanged(nameof(cancelLabel));
            }
        }
        public string updateLabel
        {
            get
            {
                return dashboardModel.updateLabel;
            }
            set
            {
                dashboardModel.updateLabel = value;
                OnPropertyChanged(nameof(updateLabel));
            }
        }
        public string popupUpdateFirstLine
        {
            get
            {
                return dashboardModel.popupUpdateFirstLine;
            }
            set
            {
                dashboardModel.popupUpdateFirstLine = value;
                OnPropertyChanged(nameof(popupUpdateFirstLine));
            }
        }
        public string popupUpdateSecondLine
        {
            get
            {
                return dashboardModel.popupUpdateSecondLine;
            }
            set
            {
                dashboardModel.popupUpdateSecondLine = value;
                OnPropertyChanged(nameof(popupUpdateSecondLine));
            }
        }
        public string popupUpdateThirdLine
        {
            get
            {
                return dashboardModel.popupUpdateThirdLine;
            }
            set
            {
                dashboardModel.popupUpdateThirdLine = value;
                OnPropertyChanged(nameof(popupUpdateThirdLine));
            }
        }
        public string updateAvailableLabel
        {
            get
            {
                return dashboardModel.updateAvailableLabel;
            }
            set
            {
                dashboardModel.updateAvailableLabel = value;
                OnPropertyChanged(nameof(updateAvailableLabel));
            }
        }

        public bool progressBarVisibility
        {
            get
            {
                return dashboardModel.progressBarVisibility;
            }
            set
            {
                dashboardModel.progressBarVisibility = value;
                OnPropertyChanged(nameof(progressBarVisibility));
            }
        }
        /// <summary>
        /// Fixed path to the loading animation; the setter discards whatever is assigned, so
        /// bindings can only read it.
        /// </summary>
        public string imageLoaderSource
        {
            get
            {
                return @"/Images/progress_ring.gif";
            }
            set
            {

            }
        }
        public bool isAudioMode
        {
            get
            {
                return dashboardModel.isAudioMode;
            }
            set
            {
                dashboardModel.isAudioMode = value;
                OnPropertyChanged(nameof(isAudioMode));
            }
        }
        public bool isUsbMode
        {
            get
            {
                return dashboardModel.isUsbMode;
            }
            set
            {
                dashboardModel.isUsbMode = value;
                OnPropertyChanged(nameof(isUsbMode));
            }
        }

        public string gameTooltipText
        {
            get
            {
                return dashboardModel.gameTooltipText;
            }
            set
            {
                dashboardModel.gameTooltipText = value;
                OnPropertyChanged(nameof(gameTooltipText));
            }
        }
        /// <summary>
        /// True while the seat is known to be open; usbControlConnection sets it from the device
        /// check, and TestMotorWithEffectGain refuses to play unless it is true.
        /// </summary>
        public bool seatStatus
        {
            get
            {
                return dashboardModel.seatStatus;
            }
            set
            {
                dashboardModel.seatStatus = value;
                OnPropertyChanged(nameof(seatStatus));
            }
        }
        public string connectedLabel
        {
            get
            {
                return dashboardModel.connectedLabel;
            }
            set
            {
                dashboardModel.connectedLabel = value;
                OnPropertyChanged(nameof(connectedLabel));
            }
        }
        public string disConnectedLabel
        {
            get
            {
                return dashboardModel.disConnectedLabel;
            }
            set
            {
                dashboardModel.disConnectedLabel = value;
                OnPropertyChanged(nameof(disConnectedLabel));
            }
        }

        /// <summary>
        /// Set true by the tooltip timer 650 ms after the pointer enters a game name, and set false
        /// again on leave or on any movement.
        /// </summary>
        public bool canShowTooltip
        {
            get
            {
                return dashboardModel.canShowTooltip;
            }
            set
            {
                dashboardModel.canShowTooltip = value;
                OnPropertyChanged(nameof(canShowTooltip));
            }
        }

        public bool showFeedback
        {
            get
            {
                return dashboardModel.showFeedback;
            }
            set
            {
                dashboardModel.showFeedback = value;
                OnPropertyChanged(nameof(showFeedback));
            }
        }

        /// <summary>
        /// Index into filteredList used by selectedGameClick; it refers to the filtered view, not
        /// allGameList, so applying a new filter changes which game a given index points to.
        /// </summary>
        public int selectedGameIndex
        {
            get
            {
                return dashboardModel.selectedGameIndex;
            }
            set
            {
                dashboardModel.selectedGameIndex = value;
                OnPropertyChanged(nameof(selectedGameIndex));
            }
        }
        /// <summary>
        /// Starts true in the constructor so the product selector is shown first; selectProduct
        /// clears it after a valid choice and openProductSelection sets it again.
        /// </summary>
        public bool showProductSelection
        {
            get { return dashboardModel.showProductSelection; }
            set { dashboardModel.showProductSelection = value; OnPropertyChanged(nameof(showProductSelection)); }
        }
        public string selectProductLabel
        {
            get { return dashboardModel.selectProductLabel; }
            set { dashboardModel.selectProductLabel = value; OnPropertyChanged(nameof(selectProductLabel)); }
        }

        #endregion
        /// <summary>
        /// Holds nearly all bindable state; created first in the constructor because the property
        /// wrappers read and write through it.
        /// </summary>
        public DashboardModel dashboardModel;
        /// <summary>
        /// Full catalogue loaded from the local database by getAllGames; the filters build their
        /// views from it and never add to or remove from it.
        /// </summary>
        public ObservableCollection<DashboadGameListModel> allGameList;

        public CommonFunctions commonFunctions;
        Database.Database dataBase;
        /// <summary>
        /// Created by fillGameCategories on every call and reused by SetGameListData. It stays null
        /// when getApiData takes the offline path, which is why selectedGameClick calls it with ?.
        /// </summary>
        Api.API api;
        /// <summary>
        /// Navigation target supplied by the caller; optionButtonClicked and selectedGameClick ask
        /// it to change page.
        /// </summary>
        ICallBack callBack;

        /// <summary>
        /// Created in the constructor with this view model, and recreated by usbControlConnection
        /// only if it has been set to null.
        /// </summary>
        private UsbConnector usbConnector;

        //USB Control
        JalreRex_Class.PlaybackEventHandler EffectPlaybackEndedHandler;
        /// <summary>
        /// Assigned in getSeatStatus before the connection thread starts; usbControlConnection
        /// attaches these same delegate instances to the device events and detaches them when
        /// tearing down.
        /// </summary>
        JalreRex_Class.OnSettingsUpdatedHandler PadSettingsUpdatedHandler;

        /// <summary>
        /// Device handle. It is null until usbControlConnection creates it on a connect
        /// notification and is set back to null when a disconnect is confirmed, so callers check
        /// for null or use ?. before touching it.
        /// </summary>
        public JalreRex_Class vibroPadObject;


        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread and, with AutoReset at its
        /// default of true, keeps firing every 650 ms until gameMouseLeaved stops it.
        /// </summary>
        private Timer tooltipTimer;

        public DashboardViewModel(ICallBack callBack)
        {
            // Must come first: every bindable property below reads or writes through
            // dashboardModel.
            dashboardModel = new DashboardModel();
            showProductSelection = true; // show selector first time
            allGameList = new ObservableCollection<DashboadGameListModel>();
            optionButtonCommand = new RelayCommand<object>(optionButtonClicked);
            feedBackButtonCommand = new RelayCommand<object>(feedbackButtonClicked);
            helpButtonCommand = new RelayCommand<object>(helpButtonClicked);
            sortGameByTypeSelectionChangedCommand = new RelayCommand<object>(sortGameByTypeSelectionChanged);
            searchBoxTextChangedCommand = new RelayCommand<object>(searchBoxTextChanged);
            selectedGameCommand = new RelayCommand<object>(selectedGameClick);
            updateVersionPopupUpdateButtonCommand = new RelayCommand<object>(updateVersionPopupUpdateButtonClicked);
            updateVersionPopupCancleButtonCommand = new RelayCommand<object>(updateVersionPopupCancleButtonClicked);
            hyperLinkCommand = new RelayCommand<object>(hyperLinkClicked);
            searchBoxLostFocusCommand = new RelayCommand<object>(searchBoxLostFocus);
            searchBoxGotFocusCommand = new RelayCommand<object>(searchBoxGotFocus);
            audioModeButtonCommand = new RelayCommand<object>(audioModeButtonClicked);
            usbModeButtonCommand = new RelayCommand<object>(usbModeButtonClicked);
            gameMouseEnterCommand = new RelayCommand<object>(gameMouseEntered);
            gameMouseLeaveCommand = new RelayCommand<object>(gameMouseLeaved);
            gameMouseMoveCommand = new RelayCommand<object>(gameMouseMoved);
            intensitySliderPreviewMouseUpCommand = new RelayCommand<object>(intensitySliderPreviewMouseUp);
            intensitySliderValueChangedCommand = new RelayCommand<object>(intensitySliderValueChanged);
            selectProductCommand = new RelayCommand<object>(selectProduct);
            openProductSelectionCommand = new RelayCommand<object>(openProductSelection);
            // commonFunctions has to exist before getLabelsByLanguage, which looks up every label
            // through it. Subscribing to the static languageChanged event makes later language
            // switches refresh the labels too.
            commonFunctions = new CommonFunctions();
            CommonFunctions.languageChanged += getLabelsByLanguage;
            // The updateFilterList call inside runs on categoryList as DashboardModel initialises
            // it; if that list is null, the loop throws and the catch in updateFilterList logs it.
            // Loaded categories are translated again when getApiData fills them.
            getLabelsByLanguage();
            dataBase = new Database.Database();
            this.callBack = callBack;
            // One motor per SeatMotors member. Each id comes from the member's GetHashCode and is
            // the value effectPlaybackEnded matches against motorId, so motors are found by id,
            // not by position.
            motors = new ObservableCollection<Models.Common.SeatMotorModel>
            {
                new Models.Common.SeatMotorModel(Common.SeatMotors.BackHR.GetHashCode()),
                new Models.Common.SeatMotorModel(Common.SeatMotors.BackHL.GetHashCode()),
                new Models.Common.SeatMotorModel(Common.SeatMotors.BackLR.GetHashCode()),
                new Models.Common.SeatMotorModel(Common.SeatMotors.BackLL.GetHashCode()),
                new Models.Common.SeatMotorModel(Common.SeatMotors.SeatRL.GetHashCode()),
                new Models.Common.SeatMotorModel(Common.SeatMotors.SeatRR.GetHashCode()),
                new Models.Common.SeatMotorModel(Common.SeatMotors.SeatFR.GetHashCode()),
                new Models.Common.SeatMotorModel(Common.SeatMotors.SeatFL.GetHashCode()),
            };
            usbConnector = new UsbConnector(this);
            // getSeatStatus(true) starts a background attempt to open the seat right away, while
            // setSelectedMode applies the saved audio or USB mode until the device reports its
            // own.
            getSeatStatus(true);
            setSelectedMode(BRIVODOR.Properties.Settings.Default.Mode);
            instance = this;
            tooltipTimer = new Timer();
            tooltipTimer.Elapsed += showTooltip;
            // Hover delay of 650 ms before the tooltip may show.
            tooltipTimer.Interval = 650;
            // Restores the last saved slider percentage; a later device report in
            // padSettingsUpdated may overwrite it with a value derived from the device.
            sliderValue = BRIVODOR.Properties.Settings.Default.sliderValue;
        }

        /// <summary>
        /// Accepts either a boxed int or anything whose ToString parses as an int. For example, the
        /// string "2" becomes ES1, while "7" or "abc" leaves both the selection and the selector
        /// unchanged. Only a defined value closes the selector.
        /// </summary>
        private void selectProduct(object parameter)
        {
            try
            {
                if (parameter == null)
                    return;
                int val;
                if (parameter is int)
                    val = (int)parameter;
                else if (!int.TryParse(parameter.ToString(), out val))
                    return;
                // Enum.IsDefined checks against the underlying values 0..3; casting an undefined
                // int to ProductType would otherwise succeed without error.
                if (!Enum.IsDefined(typeof(ProductType), val))
                    return;
                SelectedProduct = (ProductType)val;
                showProductSelection = false;
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("selectProduct", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        private void openProductSelection(object parameter)
        {
            showProductSelection = true;
        }
        /// <summary>
        /// Stopping the timer matters because it repeats: without Stop, a pending tick would turn
        /// the tooltip back on after the pointer left.
        /// </summary>
        private void gameMouseLeaved(object obj)
        {
            tooltipTimer.Stop();
            canShowTooltip = false;
        }
        /// <summary>
        /// Runs on a thread-pool thread from the timer; it only flips the flag and leaves the
        /// binding to pick up the change notification.
        /// </summary>
        private void showTooltip(object sender, EventArgs e)
        {
            canShowTooltip = true;
        }
        /// <summary>
        /// Any pointer movement hides the tooltip again. The timer keeps running, so the next tick
        /// shows it once more within 650 ms.
        /// </summary>
        private void gameMouseMoved(object parameter)
        {
            if (parameter is MouseEventArgs)
            {
                canShowTooltip = false;
            }
        }
        /// <summary>
        /// Only a TextBlock parameter starts the delay; the tooltip is the localized prefix, a
        /// space, and the block's Text, which is the game name.
        /// </summary>
        private void gameMouseEntered(object parameter)
        {
            if (parameter is TextBlock textBlock)
            {
                gameTooltipText = commonFunctions.getTitleFromKey("GameNameToolTipPara") + " " + textBlock.Text;
                tooltipTimer.Start();
            }
        }
        /// <summary>
        /// Both mode buttons only send the mode to the device when one exists. The UI flags are not
        /// touched here; they change when padSettingsUpdated receives a mode that differs from the
        /// saved one.
        /// </summary>
        public void audioModeButtonClicked(object parameter)
        {
            vibroPadObject?.SetAudioMode(true);
        }
        public void usbModeButtonClicked(object parameter)
        {
            vibroPadObject?.SetAudioMode(false);
        }
        /// <summary>
        ///  bind data to category list and games list from api
        /// </summary>
        public async Task getApiData()
        {
            // When online, categories load first and then games; neither method awaits anything,
            // so both finish before this returns. When offline, the constant categories are
            // translated and games come straight from the local database, which holds whatever
            // SetGameListData last stored.
            if (BRIVODOR.MainPage.Instance.isInternetConnected())
            {
                fillGameCategories();
                SetGameListData();
            }
            else
            {
                categoryList = Constants.Constant.categoryList;
                updateFilterList(Constants.Constant.categoryList);
                getAllGames();
            }
        }
        /// <summary>
        /// Search set to initila
        /// </summary>
        public void setSearchToInitial()
        {
            // Puts the placeholder text in the box, which the filter methods read as no search.
            searchBoxText = searchLabel;
        }

        /// <summary>
        /// search gotfocus event
        /// </summary>
        /// <param name="parameter"></param>
        public void searchBoxGotFocus(object parameter)
        {
            // Clears the box only while it still shows the placeholder, so text the user typed
            // survives focus changes.
            if (searchBoxText == searchLabel)
            {
                searchBoxText = string.Empty;
            }

        }

        /// <summary>
        /// search lost focus event
        /// </summary>
        /// <param name="parameter"></param>
        public void searchBoxLostFocus(object parameter)
        {
            // Any blank text, whether empty or whitespace, becomes the placeholder again, so the
            // filters keep treating it as no search.
            if (string.IsNullOrEmpty(searchBoxText) || string.IsNullOrWhiteSpace(searchBoxText))
            {
                searchBoxText = searchLabel;
            }
        }

        /// <summary>
        /// show settings
        /// </summary>
        /// <param name="parameter"></param>
        private void optionButtonClicked(object parameter)
        {
            callBack.changePage(Common.ScreenName.SETTINGS);
        }

        /// <summary>
        /// show feedback
        /// </summary>
        /// <param name="parameter"></param>
        private void feedbackButtonClicked(object parameter)
        {
            showFeedback = true;
        }

        /// <summary>
        /// show help popup
        /// </summary>
        /// <param name="parameter"></param>
        private void helpButtonClicked(object parameter)
        {
            // Adds a Help view only when the grid is empty or every FrameworkElement child is
            // collapsed, so repeated clicks do not stack copies while one is visible. A parameter
            // that is not a Grid does nothing, and children that are not FrameworkElement do not
            // count as visible.
            Grid helpGrid = parameter as Grid;
            if (helpGrid != null)
            {
                bool allHidden = true;

                foreach (UIElement child in helpGrid.Children)
                {
                    if (child is FrameworkElement fe && fe.Visibility != Visibility.Collapsed)
                    {
                        allHidden = false;
                        break;
                    }
                }

                if (allHidden || helpGrid.Children.Count == 0)
                {
                    BRIVODOR.Views.Help helpView = new BRIVODOR.Views.Help();
                    helpGrid.Children.Add(helpView);
                }
            }

        }

        /// <summary>
        /// open hyper link
        /// </summary>
        /// <param name="parameter"></param>
        private void hyperLinkClicked(object parameter)
        {
            // UseShellExecute lets the shell open the localized link text with its default
            // handler, such as a browser for a web address.
            Process.Start(new ProcessStartInfo
            {
                FileName = hyperlinkLabel,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// open update url
        /// </summary>
        /// <param name="parameter"></param>
        public void updateVersionPopupUpdateButtonClicked(object parameter)
        {
            // Opens the address only when it parses as an absolute http or https URI; updateUrl is
            // set by checkForGreaterVersion. The popup closes in every case, even if nothing was
            // opened.
            if (Uri.TryCreate(Constants.Constant.updateUrl, UriKind.Absolute, out Uri updateUri)
                && (updateUri.Scheme == Uri.UriSchemeHttp || updateUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(updateUri.AbsoluteUri);
            }
            popupUpdateVisibility = false;
        }

        /// <summary>
        /// close the popup if any update is no needed
        /// </summary>
        /// <param name="parameter"></param>
        public void updateVersionPopupCancleButtonClicked(object parameter)
        {
            popupUpdateVisibility = false;
        }

        /// <summary>
        /// get game categories from api and fill the category list
        /// </summary>
        /// <returns></returns>
        public async Task fillGameCategories()
        {
            try
            {
                // A new Api.API is made on each call and kept in api for SetGameListData to reuse.
                api = new Api.API();
                Models.Api.ResponseReturn response = api.sendRequest(BRIVODOR.Properties.Settings.Default.category);
                // No response falls back to the built-in categories, which are translated as
                // usual.
                if (response == null)
                {
                    categoryList = Constants.Constant.categoryList;
                    updateFilterList(Constants.Constant.categoryList);
                    return;
                }

                if (response != null)
                {
                    switch (response.code)
                    {
                        case (int)APICodes.OK:
                            // A successful body replaces categoryList; a null result skips
                            // translation and leaves categoryList null.
                            categoryList = JsonSerializer.Deserialize<ObservableCollection<CategoryItemModel>>(response.data);
                            if (categoryList == null) break;
                            updateFilterList(categoryList);
                            break;
                        // These codes always show the server message. BAD_REQUEST and NOT_FOUND
                        // below show only a non-empty message, and any other code is ignored.
                        case (int)APICodes.NO_CONTENT:
                        case (int)APICodes.CUSTOM:
                        case (int)APICodes.UNPROCESSABLE_ENTITIES:
                        case (int)APICodes.PRECONDITION_FAILED:
                        case (int)APICodes.INTERNAL_SERVER_ERROR:
                            commonFunctions.showAlertMessage(response.msg, "Alert", MessageBoxImage.Warning);
                            break;
                        case (int)APICodes.BAD_REQUEST:
                        case (int)APICodes.NOT_FOUND:
                            if (!string.IsNullOrEmpty(response.msg))
                            {
                                commonFunctions.showAlertMessage(response.msg, "Alert", MessageBoxImage.Warning);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("fillGameCategories", ex, Api.Log.LogLeval.ERROR, true);
            }

        }

        /// <summary>
        /// get game list from api and fill database with that games and call dashboard page create method
        /// </summary>
        public async Task SetGameListData()
        {
            try
            {
                if (api == null)
                {
                    api = new Api.API();
                }
                Models.Api.ResponseReturn response = api.sendRequest(BRIVODOR.Properties.Settings.Default.game);
                if (response != null)
                {
                    switch (response.code)
                    {
                        case (int)APICodes.OK:
                            // The version is parsed before the game list. If this deserialization
                            // throws, for instance on a null appversion string, control jumps to
                            // the catch and the stored games are not replaced.
                            Models.Dashboard.ApiVersionModel apiVersionModel = JsonSerializer.Deserialize<Models.Dashboard.ApiVersionModel>(response.appversion);
                            popupUpdateVisibility = checkForGreaterVersion(apiVersionModel);

                            List<GameItemModel> games = JsonSerializer.Deserialize<List<GameItemModel>>(response.data);

                            if (games != null)
                            {
                                // The database is cleared only after the new list parsed to a
                                // non-null value, so a null or unparsable body keeps the previous
                                // games.
                                dataBase.removeAllGames();
                                foreach (Models.Dashboard.GameItemModel game in games)
                                {
                                    dataBase.addGame(game);
                                }
                            }
                            break;
                        case (int)APICodes.NO_CONTENT:
                        case (int)APICodes.CUSTOM:
                        case (int)APICodes.UNPROCESSABLE_ENTITIES:
                        case (int)APICodes.PRECONDITION_FAILED:
                        case (int)APICodes.INTERNAL_SERVER_ERROR:
                            commonFunctions.showAlertMessage(response.msg, "Alert", MessageBoxImage.Warning);
                            break;
                        case (int)APICodes.BAD_REQUEST:
                        case (int)APICodes.NOT_FOUND:
                            if (!string.IsNullOrEmpty(response.msg))
                            {
                                commonFunctions.showAlertMessage(response.msg, "Alert", MessageBoxImage.Warning);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("SetGameListData", ex, Api.Log.LogLeval.ERROR, true);
            }
            // Runs after the try on every path, so the grid is rebuilt from the database even when
            // the request failed.
            getAllGames();
        }

        /// <summary>
        /// check the app version using current version and new version which is coming from API
        /// </summary>
        /// <param name="apiVersionModel"></param>
        /// <returns></returns>
        private bool checkForGreaterVersion(Models.Dashboard.ApiVersionModel apiVersionModel)
        {
            try
            {
                if (!string.IsNullOrEmpty(apiVersionModel.appVersion))
                {
                    Version currentVersion = Version.Parse(System.Windows.Forms.Application.ProductVersion);
                    Version newVersion = Version.Parse(Regex.Replace(apiVersionModel.appVersion, "[^0-9.]", ""));

                    if (currentVersion.CompareTo(newVersion) < 0)
                    {
                        gameVersion = apiVersionModel.appVersion;
                        popupUpdateVersionNote = apiVersionModel.notes + "\n";
                        Constants.Constant.updateUrl = apiVersionModel.appUrl;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A null model or an unparsable version string lands here and counts as no update.
                Api.Log.writeLog("checkForGreaterVersion", ex, Api.Log.LogLeval.ERROR, true);
            }
            return false;
        }

        /// <summary>
        /// get all games from database
        /// </summary>
        private void getAllGames()
        {
            // Both names point to the same collection after this line, and the filters later
            // replace filteredList with new collections. Each game is marked active when its iD
            // equals the saved currentGameId, so the last chosen game stays highlighted across
            // restarts.
            filteredList = allGameList = dataBase.getAllGames();
            int currentGameId = BRIVODOR.Properties.Settings.Default.currentGameId;
            foreach (var game in allGameList)
            {
                game.IsActive = game.iD == currentGameId;
            }
        }

        public void sortGameByTypeSelectionChanged(object parameter)
        {
            try
            {
                // Category id 1 is treated as the whole catalogue. A placeholder search applies no
                // name filter; otherwise names are matched case-insensitively, so "ra" keeps
                // "Racing" and "Drag Race".
                if (categoryList[categoryIndex].id == 1) // if category is all
                {
                    if (searchBoxText != searchLabel)
                    { // take the category all as well as search option as well
                        filteredList = new ObservableCollection<DashboadGameListModel>(allGameList.Where(x => x.gameName.ToLower().Contains(searchBoxText.ToLower())));
                    }
                    else // if search is not applied only display the category wise
                    {
                        filteredList = new ObservableCollection<DashboadGameListModel>(allGameList);
                    }
                }
                else // other than all category simply remove them according to category
                {
                    // For any other category, a game stays when its categoryId list contains the
                    // selected id, and its name must also contain the search text unless the box
                    // shows the placeholder.
                    filteredList = new ObservableCollection<DashboadGameListModel>(searchBoxText == searchLabel ? allGameList.Where(x => x.categoryId.Contains(categoryList[categoryIndex].id)) : allGameList.Where(x => x.categoryId.Contains(categoryList[categoryIndex].id) && x.gameName.ToLower().Contains(searchBoxText.ToLower())));
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("sortGameByTypeSelectionChanged", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        public void searchBoxTextChanged(object parameter)
        {
            try
            {
                // Calling Trim on a null text throws, and the catch logs it. Blank text or the
                // placeholder goes to the else branch, which restores the category's full list.
                if (!(string.IsNullOrEmpty(searchBoxText.Trim()) || searchBoxText == searchLabel))
                {
                    if (categoryList[categoryIndex].id == 1)
                    {
                        filteredList = new ObservableCollection<DashboadGameListModel>(allGameList.Where(x => x.gameName.ToLower().Contains(searchBoxText.ToLower().Trim()) || x.categoryId.Contains(categoryList[categoryIndex].id)));
                    }
                    else
                    {
                        // Outside the all category, a game must match both the trimmed,
                        // lower-cased text and the selected category.
                        filteredList = new ObservableCollection<DashboadGameListModel>(allGameList.Where(x => x.gameName.ToLower().Contains(searchBoxText.ToLower().Trim()) && x.categoryId.Contains(categoryList[categoryIndex].id)));
                    }
                }
                else
                {
                    // Restores only when the current view is smaller than the category's full
                    // list, so clearing the search after narrowing it widens the grid again. For
                    // example, with 40 games in all and 3 shown after a search, clearing gives 3 <
                    // 40, and filteredList becomes allGameList itself.
                    ObservableCollection<DashboadGameListModel> filteredTempList = new ObservableCollection<DashboadGameListModel>(allGameList.Where(x => x.categoryId.Contains(categoryList[categoryIndex].id)));
                    if ((categoryList[categoryIndex].id == 1 && filteredList.Count < allGameList.Count) || (filteredList.Count < filteredTempList.Count))
                    { // binding if search box empty sort by recently played games as per selected category.
                        // when category is all then, filteredList.Count < allGameCount / when category is any other then, filteredList.Count < filteredTempList.Count
                        filteredList = categoryList[categoryIndex].id == 1 ? allGameList : filteredTempList;
                    }
                }

            }
            catch (Exception ex)
            {
                Api.Log.writeLog("searchBoxTextChanged", ex, Api.Log.LogLeval.ERROR, true);
            }
        }
        public void selectedGameClick(object parameter)
        {
            try
            {
                // Clears every visible highlight first, so only the clicked game ends up active.
                foreach (var game in filteredList)
                {
                    game.IsActive = false;
                }
                // A selectedGameIndex of -1 or past the end throws here; the catch logs it and the
                // page does not change, although the highlights are already cleared.
                selectedGame = filteredList[selectedGameIndex];
                if (selectedGame != null)
                {
                    selectedGame.IsActive = true;
                    // The id and name are saved so getAllGames can restore the highlight, and so
                    // the background call can read the name after this method returns.
                    BRIVODOR.Properties.Settings.Default.currentGameId = selectedGame.iD;
                    BRIVODOR.Properties.Settings.Default.currentGameName = selectedGame.gameName;
                    BRIVODOR.Properties.Settings.Default.Save();
                    // The googleAds call runs on an unawaited task so navigation is not held up;
                    // it is skipped when api is still null.
                    var task = new Task(() =>
                    {

                        api?.googleAds(BRIVODOR.Properties.Settings.Default.currentGameName);
                    });
                    task.Start();
                    callBack.changePage(Common.ScreenName.GAMEDETAIL);
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("selectedGameClick", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        public void updateSeatStatus(bool isConnected)
        {
            // On disconnect, the slider and the stored intensity are reset to zero before the
            // status changes, so the next device report is compared against 0.
            if (!isConnected)
            {
                sliderValue = 0;
                vibrationIntensity = 0;
            }
            seatStatus = isConnected;
            getSeatStatus(isConnected);
        }

        /// <summary>
        /// check if seat is connect or not
        /// </summary>
        /// <param name="isConnected"></param>
        private void getSeatStatus(bool isConnected)
        {
            // Stores the handler delegates before starting the thread, because
            // usbControlConnection attaches these exact instances and later detaches them. The
            // connection work runs on a new thread, so the 500 ms wait and the device calls do not
            // start on the caller's thread.
            EffectPlaybackEndedHandler = effectPlaybackEnded;
            PadSettingsUpdatedHandler = padSettingsUpdated;
            Thread thread = new Thread(async () => await usbControlConnection(isConnected));
            thread.Start();

        }
        public async Task usbControlConnection(bool isConnected)
        {
            try
            {
                if (isConnected)
                {
                    // The device object is created once, after a 500 ms pause, and its events are
                    // wired at creation; later connect notifications reuse it.
                    if (vibroPadObject == null)
                    {
                        await Task.Delay(500);
                        vibroPadObject = new JalreRex_Class(true);
                        vibroPadObject.OnSettingsUpdated += PadSettingsUpdatedHandler;
                        vibroPadObject.OnPlayCompleted += EffectPlaybackEndedHandler;
                    }
                    if (usbConnector == null)
                    {
                        usbConnector = new UsbConnector(this);
                    }
                    // Only an opened device switches to USB mode: the device, the UI flag and the
                    // saved Mode all become USB, and then every motor is marked connected.
                    if (vibroPadObject.CheckIfDevConnected())
                    {
                        if (vibroPadObject.Open())
                        {
                            vibroPadObject.SetAudioMode(false);
                            setSelectedMode(false);
                            BRIVODOR.Properties.Settings.Default.Mode = false;
                            BRIVODOR.Properties.Settings.Default.Save();
                            seatStatus = true;
                            // Select changes each motor as the new collection enumerates it, and
                            // assigning a new collection raises a change for motors so bound views
                            // refresh.
                            motors = new ObservableCollection<Models.Common.SeatMotorModel>(motors.Select(x => { x.IsConnected = true; return x; }));
                            vibroPadObject.LogFile_Control(false); // set log disable
                        }
                    }
                    else
                    {
                        // When no device is detected, the seat and every motor show as
                        // disconnected, but vibroPadObject is kept for the next attempt.
                        seatStatus = false;
                        motors = new ObservableCollection<Models.Common.SeatMotorModel>(motors.Select(x => { x.IsConnected = false; return x; }));
                    }
                }
                else
                {
                    // A disconnect notice tears down only when the device object exists and
                    // confirms that no device is present. The handlers are then detached and the
                    // object is dropped, so the next connect creates a fresh one.
                    if (vibroPadObject != null && vibroPadObject.CheckIfDevConnected() == false)
                    {
                        seatStatus = false;
                        motors = new ObservableCollection<Models.Common.SeatMotorModel>(motors.Select(x => { x.IsConnected = false; return x; }));
                        vibroPadObject.OnSettingsUpdated -= PadSettingsUpdatedHandler;
                        vibroPadObject.OnPlayCompleted -= EffectPlaybackEndedHandler;
                        vibroPadObject = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("usbControlConnection", ex, Api.Log.LogLeval.ERROR, true);
            }
        }
        /// <summary>
        /// Know which motor is vibrating and set its state in model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="id"></param>
        private void effectPlaybackEnded(object sender, int id)
        {
            // Finds the motor whose motorId equals the reported id; TestMotorWithEffectGain passes
            // the motor channel as that id. First throws InvalidOperationException when no motor
            // matches.
            motors.First(x => x.motorId == id).IsVibrating = false;
        }
        /// <summary>
        /// Serializes padSettingsUpdated so two overlapping reports cannot interleave their
        /// compare-then-set steps on mode and intensity.
        /// </summary>
        private readonly object lockIntensity = new object();

        /// <summary>
        /// it is handler for getting mode and intensity of seat.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="audioCaptureMode"></param>
        /// <param name="vibrationIntensity"></param>
        private void padSettingsUpdated(object sender, bool audioCaptureMode, uint vibrationIntensity)
        {
            try
            {
                lock (lockIntensity)
                {
                    // Mode is written to the UI and settings only when it differs from the saved
                    // value, which avoids a settings save on every report.
                    if (BRIVODOR.Properties.Settings.Default.Mode != audioCaptureMode)
                    {
                        setSelectedMode(audioCaptureMode);
                        BRIVODOR.Properties.Settings.Default.Mode = audioCaptureMode;
                        BRIVODOR.Properties.Settings.Default.Save();
                    }
                    if (this.vibrationIntensity != vibrationIntensity)
                    {
                        double intensityValue = (int)vibrationIntensity;
                        // After the user releases the slider, the first changed report restores
                        // the user's saved percentage once and clears the flag; later reports take
                        // the device's value.
                        if (BRIVODOR.Properties.Settings.Default.lastSliderValueChanged)
                        {
                            sliderValue = BRIVODOR.Properties.Settings.Default.sliderValue;
                            BRIVODOR.Properties.Settings.Default.lastSliderValueChanged = false;
                            BRIVODOR.Properties.Settings.Default.Save();
                        }
                        else
                        {
                            // Maps the device value onto the slider percentage: 255 / 2.55 gives
                            // 100, and 128 / 2.55 = 50.2 rounds to 50.
                            sliderValue = Convert.ToInt32(intensityValue / 2.55);
                        }
                        // Storing the raw value last means a following report with the same value
                        // is skipped by the comparison above.
                        this.vibrationIntensity = vibrationIntensity;
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("padSettingsUpdated", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// set selected mode from settings(sound card or usb)
        /// </summary>
        /// <param name="audioMode"></param>
        public void setSelectedMode(bool audioMode)
        {
            // Only the flag matching the requested mode is written, and always to true: false sets
            // isUsbMode, and true sets isAudioMode.
            if (!audioMode)
            {
                isUsbMode = !audioMode;
            }
            else
            {
                isAudioMode = audioMode;
            }

        }

        /// <summary>
        /// get label according to current language
        /// </summary>
        public void getLabelsByLanguage()
        {
            // Called from the constructor and on every languageChanged event; each label is looked
            // up by its resource key, and the category names are retranslated at the end.
            contactParagraphLabel = commonFunctions.getTitleFromKey("ContactSupportParaNew");
            lowIntensityLabel = commonFunctions.getTitleFromKey("LowPara");
            highIntensityLabel = commonFunctions.getTitleFromKey("HighPara");
            soundCardLabel = commonFunctions.getTitleFromKey("AudioMode");
            usbModeLabel = commonFunctions.getTitleFromKey("USBMode");
            searchLabel = commonFunctions.getTitleFromKey("Search");
            optionsLabel = commonFunctions.getTitleFromKey("Options");
            feedbackLabel = commonFunctions.getTitleFromKey("FeddbackLabelPara");
            helpLabel = commonFunctions.getTitleFromKey("Help");
            intensityLabel = commonFunctions.getTitleFromKey("IntensityPara");
            gameLabel = commonFunctions.getTitleFromKey("GamesPara");
            chooseGameLabel = commonFunctions.getTitleFromKey("SupportedGamePara");
            hyperlinkLabel = commonFunctions.getTitleFromKey("ContactusLinkPara");
            cancelLabel = commonFunctions.getTitleFromKey("CancelPara");
            updateLabel = commonFunctions.getTitleFromKey("UpdatePara");
            updateAvailableLabel = commonFunctions.getTitleFromKey("UpdateAvailablePara");
            popupUpdateFirstLine = commonFunctions.getTitleFromKey("UpdatePopUpLine1");
            popupUpdateSecondLine = commonFunctions.getTitleFromKey("UpdatePopUpLine2");
            popupUpdateThirdLine = commonFunctions.getTitleFromKey("UpdatePopUpLine3");
            connectedLabel = commonFunctions.getTitleFromKey("ConnectedPara");
            disConnectedLabel = commonFunctions.getTitleFromKey("DisconnectedPara");
            selectProductLabel = commonFunctions.getTitleFromKey("selectProductPara");
            updateFilterList(categoryList);
        }

        /// <summary>
        /// update category list if language changed
        /// </summary>
        /// <param name="categories"></param>
        public void updateFilterList(ObservableCollection<CategoryItemModel> categories)
        {
            try
            {
                foreach (var item in categories)
                {
                    // The lookup key is the category name with spaces removed, so "Racing Games"
                    // becomes "RacingGames"; a null or empty translation falls back to the name
                    // itself. A null list or a null name throws and is logged.
                    string translatedName = commonFunctions.getTitleFromKey(item.name.Replace(" ", "").Trim());
                    item.translatedName = !string.IsNullOrEmpty(translatedName) ? translatedName : item.name;
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("updateFilterList", ex, Api.Log.LogLeval.ERROR, true);
            }

        }

        /// <summary>
        /// slider value changed or not. If chnaged then update database value of intensity
        /// </summary>
        /// <param name="parameter"></param>
        public void intensitySliderPreviewMouseUp(object parameter)
        {
            if (parameter is MouseButtonEventArgs mouseArgs)
            {
                // The value comes from the Slider that raised the event and is truncated, so 42.7
                // is stored as 42.
                double sliderValue = (mouseArgs.Source as Slider).Value;
                BRIVODOR.Properties.Settings.Default.sliderValue = (int)sliderValue;
                BRIVODOR.Properties.Settings.Default.Save();
                // Marks that the user set the level, so padSettingsUpdated keeps this percentage
                // on the next changed device report instead of the device's.
                BRIVODOR.Properties.Settings.Default.lastSliderValueChanged = true;

                dataBase.updateIntensity((int)sliderValue);

            }
        }
        public void intensitySliderValueChanged(object parameter)
        {
            if (parameter is RoutedPropertyChangedEventArgs<double> sliderArgs)
            {
                // Saves and stores every value change, but does not set lastSliderValueChanged;
                // only the mouse-up handler sets that flag.
                double sliderValue = (sliderArgs.Source as Slider).Value;
                BRIVODOR.Properties.Settings.Default.sliderValue = (int)sliderValue;
                BRIVODOR.Properties.Settings.Default.Save();

                dataBase.updateIntensity((int)sliderValue);
            }
        }


        /// <summary>
        /// sending data to the seat to test the individual motor
        /// </summary>
        /// <param name="motorChannel"></param>
        public void TestMotorWithEffectGain(int motorChannel)
        {
            try
            {
                // Does nothing unless a device object exists and the seat is open.
                if (vibroPadObject == null || !seatStatus)
                    return;
                int sliderInt = sliderValue;
                // Clamps the slider to 0..100, so a stray value such as 130 becomes 100 before the
                // unsigned cast.
                if (sliderInt < 0) sliderInt = 0;
                if (sliderInt > 100) sliderInt = 100;
                uint intensity = (uint)sliderInt;
                // Bit mask with one bit per channel: channel 3 gives 1 << 3 = 8.
                uint inputChannels = (uint)(1 << motorChannel);
                // A single 250 ms pulse at 255; the slider percentage is applied separately
                // through SetEffectGain.
                uint[] durations = { 250 }; // 250 ms pulse
                uint[] intensities = { 255 };
                int id = motorChannel;

                // The gain is set only when PlayVibration reports success, with the channel as the
                // effect id. For example, channel 2 at slider 70 plays mask 4 and then sets gain
                // 70.
                if (vibroPadObject.PlayVibration(inputChannels, false, durations, intensities, id, null))
                {
                    vibroPadObject.SetEffectGain(id, intensity);
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("TestMotorWithEffectGain", ex, Api.Log.LogLeval.ERROR, true);
            }
        }
    }



}
