/*
 * Backs the per-game control screen: getListData loads the current game's effect rows from the
 * local database into gameControl, one ListDataClass per effect, and user actions (toggles,
 * sliders, motor switches, IP and port, import and export) write straight back to that database.
 * It also opens and closes telemetry connections by game id through connectGame. Each connection's
 * handler passes packets to the shared GameControlEffects object and reports arrival through
 * TelemetryRecieved. refreshView has to run after any change of Settings.Default.currentGameId,
 * because loading, connection switching and the help text all read that setting.
 */
using BRIVODOR;
using BRIVODOR.Properties;
using BRIVODOR.Views;
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Database;
using IXLANO.Games;
using IXLANO.Games.AssettoCorsa;
using IXLANO.Games.AssettoCorsaCompetizione;
using IXLANO.Games.Automobilista;
using IXLANO.Games.BeamNgDrive;
using IXLANO.Games.CounterStrike2;
using IXLANO.Games.CounterStrike2.Nodes;
using IXLANO.Games.DCS;
using IXLANO.Games.DirtRally;
using static IXLANO.Games.DirtRally.DirtRallyEnum;
using IXLANO.Games.F12020;
using IXLANO.Games.F12021;
using IXLANO.Games.F12022;
using IXLANO.Games.F12023;
using IXLANO.Games.F12024;
using IXLANO.Games.F12025;
using IXLANO.Games.Forza;
using IXLANO.Games.GTAV;
using IXLANO.Games.IL_2_Sturmovik;
using IXLANO.Games.IL_2_Sturmovik.Motion;
using IXLANO.Games.IL_2_Sturmovik.State;
using IXLANO.Games.IRacing;
using IXLANO.Games.MSFS2020;
using IXLANO.Games.Minecraft;
using IXLANO.Games.RaceRoom;
using IXLANO.Games.RaceRoom.Data;
using IXLANO.Games.WRC;
using IXLANO.Games.WarThunder;
using IXLANO.Games.XPlane;
using IXLANO.Games.kartkraft;
using IXLANO.Games.rFactor2;
using IXLANO.Games.rFactor2.Structs;
using IXLANO.Models.GameControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;

namespace IXLANO.ViewModels
{
    /// <summary>
    /// Most bound properties below are thin wrappers over one GameModel instance. Each getter reads
    /// the matching gameModel member, and each setter stores into it and raises PropertyChanged
    /// with the property's name as a literal string. Renaming a property therefore also means
    /// changing that string, or bindings stop seeing updates. The exceptions are the
    /// connection-status properties, which have their own backing fields, and the product flags and
    /// ProductImageSource, which read the dashboard view model directly.
    /// </summary>
    public class GameViewModel :
        BaseViewModel
    {
        #region Variable_Declarations
        /// <summary>
        /// Shared helper for localized text: getTitleFromKey turns resource keys such as "Import"
        /// or "GameID" plus an id into display strings. The same object also validates imported
        /// JSON, makes the export file name file-safe and writes the bundled default profile to
        /// disk.
        /// </summary>
        CommonFunctions commonFunctions;
        /// <summary>
        /// Per-game setup helper. Several connect methods call one of its initialize methods before
        /// or while opening a connection, and configureGameButtonClicked awaits configureGameById
        /// for the current game.
        /// </summary>
        private InitializeGames initializeGames;
        /// <summary>
        /// Local settings store. The constructor creates it and calls createDatabase before any
        /// query. Most reads of effect rows, subtypes and intensities, and the writes from buttons,
        /// sliders and imports, go through this instance. importButtonClicked also reads the static
        /// Database.gameSettingDetails cache.
        /// </summary>
        private Database.Database dataBase;

        //Local variable for model class||Property
        GameModel gameModel;
        /// <summary>
        /// Each per-game connection field, from this one down to minecraftConnection, follows one
        /// rule. Its connect method creates and wires it only while it is null, and on disconnect
        /// unhooks it, shuts it down and sets it back to null. A second connect(true) for the same
        /// game is therefore a no-op, and a non-null field marks that game's connection as open.
        /// </summary>
        private ClsRSDKWrapper clsRSDKWrapper;
        private AssettoCorsa assettoCorsa;

        //F1 2020,F1 2021,Forza
        private GameControlEffects effects;

        //AC
        AcUdpConnection acUdpConnection;

        //DirtRally
        DirtRallyConnection dirtRallyConnection;

        //F1 2020
        ClsF12020Connection clsF12020Connection;

        //F1 2021
        private ClsF12021Connection clsF12021Connection;
        //F1 2022
        ClsF12022Connection clsF12022Connection;

        //F1 2023
        ClsF12023Connection clsF12023Connection;

        //F1 2024
        ClsF12024Connection clsF12024Connection;

        //F1 2025
        ClsF12025Connection clsF12025Connection;

        //Automobilista
        ClsAutomobilistaConnection autoPC2PC3Connection;

        //KartKraft
        Clskartkraft kartKraftConnection;

        //Forza
        ClsForza forzaConnection;

        //rFactor2
        RFactor2Connection rFactor2Connection;

        //Dcs
        DCSConnection dCSConnection;
        //MSFS
        MSFSConnection mSFSConnection;

        //Sound card with usb mode

        VirtualSoundCard clsSoundCard;

        //XPlane
        XplaneConnection xplaneConnection;

        //WRC
        WRCConnection wRCConnection;

        // War Thunder
        WarThunderConnection warThunderConnection;

        // IL-2 Sturmovik
        IL2Connection iL2Connection;

        // RaceRoom
        RaceRoomConnection raceRoomConnection;

        //CounterStrike2
        CounterStrike2Connector counterStrike2Connection;

        //GTA5
        GtaVConnection gta5Connection;

        private BeamNgDriveConnection beamNgDriveConnection;

        private MinecraftConnection minecraftConnection;
        #endregion
        /// <summary>
        /// Path chosen in the open dialog by importSettingClicked and read by importButtonClicked
        /// once the user confirms the import popup. It is reset to empty after an import whose game
        /// id matched or mismatched, but it is kept when the file failed the JSON check or reading
        /// threw.
        /// </summary>
        private string ImportFileName = string.Empty;


        /// <summary>
        /// Last on/off state written by getRowHeaderImage for the four corner positions and for
        /// single-position rows; allImageCheck and getControlImage read them. They belong to the
        /// instance, not to an effect, so an image reflects whatever rows were processed most
        /// recently. That is why row headers are recomputed before any control image is chosen.
        /// </summary>
        public bool FL=false, FR=false, RR=false, RL=false, AllS=false;
        /// <summary>
        /// Same scheme for two-position layouts. R is written by both "RIGHT" and "REAR" rows and
        /// read by both twoLeftRightImageCheck and twoFrontRearImageCheck, so whichever of those
        /// rows was processed last decides R.
        /// </summary>
        public bool L = false, R = false, F = false;

        public System.Windows.Visibility Visibility { get; private set; }
        /// <summary>
        /// Page navigator handed to the constructor. backButtonClicked and optionsButtonClicked
        /// call changePage on it after saving state.
        /// </summary>
        ICallBack callBack;
        /// <summary>
        /// Raw text of the port box, updated on every keystroke by portNumberTextChanged. It is
        /// kept apart from the int portNumber so that gameSettingPopUpConfigureClicked can check
        /// the typed text against the port pattern before parsing it. getListData reseeds it from
        /// the stored port on every reload.
        /// </summary>
        public string portNum;
        /// <summary>
        /// Hand-off flag between warThunderIndicatorData and warThunderStateData. The first sets it
        /// when the reported vehicle type changes, and the second runs its own per-effect
        /// availability pass once and then clears it.
        /// </summary>
        public bool vehicleTypeChanged;
        #region Game model properties

        #region Commands


        /// <summary>
        /// Every command below is assigned once in the constructor as a RelayCommand whose second
        /// argument is null. The type argument tells which parameter the view must pass: most take
        /// object, controlMouseDownCommand expects the row's Grid, the intensity command expects
        /// the Slider, and the two text-changed commands expect the TextBox. The handlers then cast
        /// further, for example to ToggleButton or MouseButtonEventArgs.
        /// </summary>
        public ICommand backButtonCommand { get; private set; }

        public ICommand gameSettingButtonCommand { get; private set; }

        public ICommand optionsButtonCommand { get; private set; }

        public ICommand troubleshootButtonCommand { get; private set; }

        public ICommand gameSettingPopUpCloseButtonCommand { get; private set; }

        public ICommand gameSettingPopUpConfigureButtonCommand { get; private set; }

        public ICommand helpButtonCommand { get; private set; }

        public ICommand importSettingCommand { get; private set; }

        public ICommand importButtonCommand { get; private set; }

        public ICommand cancelButtonCommand { get; private set; }

        public ICommand importValidationOkButtonCommand { get; private set; }

        public ICommand importSuccessOkButtonCommand { get; private set; }

        public ICommand exportSettingCommand { get; private set; }

        /// <summary>
        /// Bound on an effect row; the Grid's DataContext must be that row's ListDataClass.
        /// </summary>
        public ICommand controlMouseDownCommand { get; private set; }

        public ICommand controlIntensitySliderPreviewMouseUpCommand { get; private set; }

        public ICommand intensitySliderPreviewMouseUpCommand { get; private set; }

        public ICommand effectOnButtonCommand { get; private set; }

        public ICommand testMotorCommand { get; private set; }

        public ICommand onOffMotorButtonCommand { get; private set; }

        public ICommand loadMaestroProfileCommand { get; private set; }

        public ICommand hyperLinkCommand { get; private set; }

        public ICommand ipAddressTextChangedCommand { get; private set; }

        public ICommand portNumberTextChangedCommand { get; private set; }

        public ICommand actionRequireMouseEnterCommand { get; private set; }

        public ICommand actionRequireMouseLeaveCommand { get; private set; }

        public ICommand effectTooltipOpeningCommand { get; private set; }

        public ICommand audioModeButtonCommand { get; private set; }

        public ICommand usbModeButtonCommand { get; private set; }

        /// <summary>
        /// Receives the raw MouseWheelEventArgs so childListViewScroll can hand the wheel movement
        /// to the outer list.
        /// </summary>
        public ICommand childListViewScrollCommand { get; private set; }

        public ICommand configureGameButtonCommand { get; private set; }

        public ICommand launchGameCommand { get; private set; }
        #endregion
        public ICommand vehicalSubTypeSelectionChangedCommand { get; private set; }

        private bool _isGameConnected;
        /// <summary>
        /// True after the current game's connect method ran with connect set to true, and false
        /// after a disconnect. UpdateGameConnectionStatus sets it, and the constructor starts it at
        /// false.
        /// </summary>
        public bool isGameConnected
        {
            get { return _isGameConnected; }
            set { _isGameConnected = value; OnPropertyChanged("isGameConnected"); }
        }

        private bool _isTelemetryRecieved;
        /// <summary>
        /// Goes true with the first packet a connection delivers after it opened. It stays true
        /// until the next connect or disconnect resets it, so it separates a connection that is
        /// merely open from one that is actually delivering packets.
        /// </summary>
        public bool isTelemetryRecieved
        {
            get { return _isTelemetryRecieved; }
            set { _isTelemetryRecieved = value; OnPropertyChanged("isTelemetryRecieved"); }
        }

        private string _connectedGameName = "";
        public string connectedGameName
        {
            get { return _connectedGameName; }
            set { _connectedGameName = value; OnPropertyChanged("connectedGameName"); }
        }

        /// <summary>
        /// Called at the end of each connect method except connectSoundCard, and skipped when that
        /// method throws first. The name always comes from Settings.Default.currentGameName, not
        /// from the game being closed. When getListData switches from game A to game B, it runs
        /// disconnect for A and then connect for B, and both calls show B's name. The final state
        /// is connected true and telemetry false until B sends data.
        /// </summary>
        public void UpdateGameConnectionStatus(bool isConnected)
        {
            connectedGameName = Settings.Default.currentGameName;
            isGameConnected = isConnected;
            isTelemetryRecieved = false;
        }

        /// <summary>
        /// Called once per received packet. The guard makes only the first packet after a reset
        /// raise PropertyChanged and hide the action-required button, and later packets return at
        /// once. Passing false never clears the flag; only UpdateGameConnectionStatus does that.
        /// </summary>
        public void TelemetryRecieved(bool isReceived)
        {
            if (isReceived && !_isTelemetryRecieved)
            {
                isTelemetryRecieved = true;

                actionRequiredButtonVisibility = false;
            }
        }

        /// <summary>
        /// When no dashboard exists yet, the product defaults to BRIVODOR and all other product flags
        /// read false.
        /// </summary>
        public bool productIsBRIVODOR => DashboardViewModel.instance?.productIsBRIVODOR ?? true;
        public bool productIsHF8Pro => DashboardViewModel.instance?.productIsHF8Pro ?? false;
        public bool productIsES1 => DashboardViewModel.instance?.productIsES1 ?? false;
        public bool productIsERS3 => DashboardViewModel.instance?.productIsERS3 ?? false;



        public string gameName
        {
            get { return gameModel.gameName; }
            set { gameModel.gameName = value; OnPropertyChanged("gameName"); }
        }

        public string gameImage
        {
            get { return gameModel.gameImage; }
            set { gameModel.gameImage = value; OnPropertyChanged("gameImage"); }
        }

        public bool importSettingPopupVisibility
        {
            get { return gameModel.importSettingPopupVisibility; }
            set { gameModel.importSettingPopupVisibility = value; OnPropertyChanged("importSettingPopupVisibility"); }
        }

        public bool importSettingValidationPopupVisibility
        {
            get { return gameModel.importSettingValidationPopupVisibility; }
            set { gameModel.importSettingValidationPopupVisibility = value; OnPropertyChanged("importSettingValidationPopupVisibility"); }
        }

        public bool importSettingSuceessPopupVisibility
        {
            get { return gameModel.importSettingSuceessPopupVisibility; }
            set { gameModel.importSettingSuceessPopupVisibility = value; OnPropertyChanged("importSettingSuceessPopupVisibility"); }
        }

        public bool gameSettingPopupVisibility
        {
            get { return gameModel.gameSettingPopupVisibility; }
            set { gameModel.gameSettingPopupVisibility = value; OnPropertyChanged("gameSettingPopupVisibility"); }
        }

        public string gameDetailsLabel
        {
            get { return gameModel.gameDetailsLabel; }
            set { gameModel.gameDetailsLabel = value; OnPropertyChanged("gameDetailsLabel"); }
        }

        public string contectUsLabel
        {
            get { return gameModel.contectUsLabel; }
            set { gameModel.contectUsLabel = value; OnPropertyChanged("contectUsLabel"); }
        }

        /// <summary>
        /// One entry per effect id, each holding that effect's rows in controlSettings. getListData
        /// clears and refills this same collection rather than assigning a new one, so bindings
        /// keep pointing at the same instance.
        /// </summary>
        public ObservableCollection<ListDataClass> gameControl
        {
            get { return gameModel.gameControl; }
            set { gameModel.gameControl = value; OnPropertyChanged("gameControl"); }
        }

        /// <summary>
        /// Selected row of vehicalSubTypeList, or -1 when the game has no subtypes. Besides the
        /// combo box, iL2ConnectionEventDataReceived and warThunderIndicatorData assign it directly
        /// from telemetry.
        /// </summary>
        public int vehicalSubTypeIndex
        {
            get { return gameModel.vehicalSubTypeIndex; }
            set { gameModel.vehicalSubTypeIndex = value; OnPropertyChanged("vehicalSubTypeIndex"); }
        }

        public ObservableCollection<VehicalTypeModel> vehicalSubTypeList
        {
            get { return gameModel.vehicalSubTypeList; }
            set { gameModel.vehicalSubTypeList = value; OnPropertyChanged("vehicalSubTypeList"); }
        }

        public string importLabel
        {
            get { return gameModel.importLabel; }
            set { gameModel.importLabel = value; OnPropertyChanged("importLabel"); }
        }

        public string exportLabel
        {
            get { return gameModel.exportLabel; }
            set { gameModel.exportLabel = value; OnPropertyChanged("exportLabel"); }
        }

        public string homeLabel
        {
            get { return gameModel.homeLabel; }
            set { gameModel.homeLabel = value; OnPropertyChanged("homeLabel"); }
        }

        public string optionsLabel
        {
            get { return gameModel.optionsLabel; }
            set { gameModel.optionsLabel = value; OnPropertyChanged("optionsLabel"); }
        }

        public string helpLabel
        {
            get { return gameModel.helpLabel; }
            set { gameModel.helpLabel = value; OnPropertyChanged("helpLabel"); }
        }

        public string troubleshootLabel
        {
            get { return gameModel.troubleshootLabel; }
            set { gameModel.troubleshootLabel = value; OnPropertyChanged("troubleshootLabel"); }
        }

        public string loadMaestroProfileLabel
        {
            get { return gameModel.loadMaestroProfileLabel; }
            set { gameModel.loadMaestroProfileLabel = value; OnPropertyChanged("loadMaestroProfileLabel"); }
        }

        public bool btnLoadMaestroProfileVisibility
        {
            get { return gameModel.btnLoadMaestroProfileVisibility; }
            set { gameModel.btnLoadMaestroProfileVisibility = value; OnPropertyChanged("btnLoadMaestroProfileVisibility"); }
        }

        public bool vehicalSubtypeDropDownVisibility
        {
            get { return gameModel.vehicalSubtypeDropDownVisibility; }
            set { gameModel.vehicalSubtypeDropDownVisibility = value; OnPropertyChanged("vehicalSubtypeDropDownVisibility"); }
        }

        public string configureLabel
        {
            get { return gameModel.configureLabel; }
            set { gameModel.configureLabel = value; OnPropertyChanged("configureLabel"); }
        }

        public string configureButtonLabel
        {
            get { return gameModel.configureButtonLabel; }
            set { gameModel.configureButtonLabel = value; OnPropertyChanged("configureButtonLabel"); }
        }

        public string enterIpLabel
        {
            get { return gameModel.enterIpLabel; }
            set { gameModel.enterIpLabel = value; OnPropertyChanged("enterIpLabel"); }
        }

        public string enterPortLabel
        {
            get { return gameModel.enterPortLabel; }
            set { gameModel.enterPortLabel = value; OnPropertyChanged("enterPortLabel"); }
        }

        public string pressToTestLabel
        {
            get { return gameModel.pressToTestLabel; }
            set { gameModel.pressToTestLabel = value; OnPropertyChanged("pressToTestLabel"); }
        }

        public string actionRequiredLabel
        {
            get { return gameModel.actionRequiredLabel; }
            set { gameModel.actionRequiredLabel = value; OnPropertyChanged("actionRequiredLabel"); }
        }

        /// <summary>
        /// Returns the appropriate product image based on the current product
        /// </summary>
        public string ProductImageSource
        {
            // Checks the dashboard flags in a fixed order: HF8Pro, then ES1, then ERS3, so if more
            // than one were true the earlier one wins. When there is no dashboard yet, or none of
            // the three flags is set, the default seat image is returned.
            // DashboardViewModelPropertyChanged raises this property again whenever the dashboard
            // reports a product change.
            get
            {
                var dashboardViewModel = DashboardViewModel.instance;
                
                if (dashboardViewModel == null)
                {
                    return "/IXLANO;component/Images/seat_image_game.png";
                }
                else if (dashboardViewModel.productIsHF8Pro)
                {
                    return "/IXLANO;component/Images/HHR.png";
                }
                else if (dashboardViewModel.productIsES1)
                {
                    return "/Images/es1Game.png";
                }
                else if (dashboardViewModel.productIsERS3)
                {
                    return "/Images/ers3Game.png";
                }
                else
                {
                    return "/IXLANO;component/Images/seat_image_game.png";
                }
            }
        }

        public string gameSettingsLabel
        {
            get { return gameModel.gameSettingsLabel; }
            set { gameModel.gameSettingsLabel = value; OnPropertyChanged("gameSettingsLabel"); }
        }

        public string contactParagraphLabel
        {
            get { return gameModel.contactParagraphLabel; }
            set { gameModel.contactParagraphLabel = value; OnPropertyChanged("contactParagraphLabel"); }
        }

        public string importSuccessHeaderLabel
        {
            get { return gameModel.importSuccessHeaderLabel; }
            set { gameModel.importSuccessHeaderLabel = value; OnPropertyChanged("importSuccessHeaderLabel"); }
        }

        public string importSuccessContentLine1
        {
            get { return gameModel.importSuccessContentLine1; }
            set { gameModel.importSuccessContentLine1 = value; OnPropertyChanged("importSuccessContentLine1"); }
        }

        public string importSuccessContentLine2
        {
            get { return gameModel.importSuccessContentLine2; }
            set { gameModel.importSuccessContentLine2 = value; OnPropertyChanged("importSuccessContentLine2"); }
        }

        public string importValidationHeader
        {
            get { return gameModel.importValidationHeader; }
            set { gameModel.importValidationHeader = value; OnPropertyChanged("importValidationHeader"); }
        }

        public string importValidationContentLine
        {
            get { return gameModel.importValidationContentLine; }
            set { gameModel.importValidationContentLine = value; OnPropertyChanged("importValidationContentLine"); }
        }

        public string okButtonLabel
        {
            get { return gameModel.okButtonLabel; }
            set { gameModel.okButtonLabel = value; OnPropertyChanged("okButtonLabel"); }
        }

        public string importContentLine3
        {
            get { return gameModel.importContentLine3; }
            set { gameModel.importContentLine3 = value; OnPropertyChanged("importContentLine3"); }
        }

        public string importContentLine2
        {
            get { return gameModel.importContentLine2; }
            set { gameModel.importContentLine2 = value; OnPropertyChanged("importContentLine2"); }
        }

        public string importContentLine1
        {
            get { return gameModel.importContentLine1; }
            set { gameModel.importContentLine1 = value; OnPropertyChanged("importContentLine1"); }
        }

        public string importHeader
        {
            get { return gameModel.importHeader; }
            set { gameModel.importHeader = value; OnPropertyChanged("importHeader"); }
        }

        public string cancelLabel
        {
            get { return gameModel.cancelLabel; }
            set { gameModel.cancelLabel = value; OnPropertyChanged("cancelLabel"); }
        }

        public string soundCardLabel
        {
            get { return gameModel.soundCardLabel; }
            set { gameModel.soundCardLabel = value; OnPropertyChanged("soundCardLabel"); }
        }

        public string usbModeLabel
        {
            get { return gameModel.usbModeLabel; }
            set { gameModel.usbModeLabel = value; OnPropertyChanged("usbModeLabel"); }
        }

        public string hyperlinkLabel
        {
            get { return gameModel.hyperlinkLabel; }
            set { gameModel.hyperlinkLabel = value; OnPropertyChanged("hyperlinkLabel"); }
        }


        /// <summary>
        /// Holds whatever is typed in the IP box, because ipAddressTextChanged writes each change.
        /// It can therefore differ from the saved Settings.Default.gameIpAddress until
        /// gameSettingPopUpConfigureClicked accepts it. Closing the popup copies the saved value
        /// back.
        /// </summary>
        public string ipAddress
        {
            get
            {
                return gameModel.ipAddress;
            }
            set
            {
                gameModel.ipAddress = value;
                OnPropertyChanged("ipAddress");
            }
        }

        /// <summary>
        /// Numeric port as loaded or as last accepted. The typed text lives in portNum until
        /// validation parses it into this property.
        /// </summary>
        public int portNumber
        {
            get
            {
                return gameModel.portNumber;
            }
            set
            {
                gameModel.portNumber = value;
                OnPropertyChanged("portNumber");
            }
        }

        public bool gameSettingButtonVisibility
        {
            get { return gameModel.gameSettingButtonVisibility; }
            set { gameModel.gameSettingButtonVisibility = value; OnPropertyChanged("gameSettingButtonVisibility"); }
        }

        public bool actionRequiredButtonVisibility
        {
            get { return gameModel.actionRequiredButtonVisibility; }
            set { gameModel.actionRequiredButtonVisibility = value; OnPropertyChanged("actionRequiredButtonVisibility"); }
        }

        public string contactLabel
        {
            get { return gameModel.contactLabel; }
            set { gameModel.contactLabel = value; OnPropertyChanged("contactLabel"); }
        }

        /// <summary>
        /// isAudioMode and isUsbMode are set from Settings.Default.Mode by setSelectedMode.
        /// backButtonClicked copies them to the dashboard view model when leaving the page.
        /// </summary>
        public bool isAudioMode
        {
            get
            {
                return gameModel.isAudioMode;
            }
            set
            {
                gameModel.isAudioMode = value;
                OnPropertyChanged("isAudioMode");
            }
        }
        public bool isUsbMode
        {
            get
            {
                return gameModel.isUsbMode;
            }
            set
            {
                gameModel.isUsbMode = value;
                OnPropertyChanged("isUsbMode");
            }
        }

        public FlowDocument flowDocument
        {
            get
            {
                return gameModel.flowDocument;
            }
            set
            {
                gameModel.flowDocument = value;
                OnPropertyChanged("flowDocument");
            }
        }

        /// <summary>
        /// Global intensity shown on this page. getListData loads it from the first settings row,
        /// and DashboardViewModelPropertyChanged keeps it in step with the dashboard slider.
        /// </summary>
        public int sliderValue
        {
            get { return gameModel.sliderValue; }
            set { gameModel.sliderValue = value; OnPropertyChanged("sliderValue"); }
        }

        public string lowIntensityLabel
        {
            get { return gameModel.lowIntensityLabel; }
            set { gameModel.lowIntensityLabel = value; OnPropertyChanged("lowIntensityLabel"); }
        }

        public string highIntensityLabel
        {
            get { return gameModel.highIntensityLabel; }
            set { gameModel.highIntensityLabel = value; OnPropertyChanged("highIntensityLabel"); }
        }

        /// <summary>
        /// Opened by actionRequireMouseEntered and closed by the filtered checks in
        /// actionRequireMouseLeaved.
        /// </summary>
        public bool showActionRequiredPopup
        {
            get
            {
                return gameModel.showActionRequiredPopup;
            }
            set
            {
                gameModel.showActionRequiredPopup = value;
                OnPropertyChanged("showActionRequiredPopup");
            }
        }

        public bool configRequired
        {
            get { return gameModel.configRequired; }
            set { gameModel.configRequired = value; OnPropertyChanged("configRequired"); }
        }

        public string configureSuccessLabel
        {
            get { return gameModel.configureSuccessLabel; }
            set { gameModel.configureSuccessLabel = value; OnPropertyChanged("configureSuccessLabel"); }
        }

        public string configureErrorLabel
        {
            get { return gameModel.configureErrorLabel; }
            set { gameModel.configureErrorLabel = value; OnPropertyChanged("configureErrorLabel"); }
        }

        public string launchGameLabel
        {
            get { return gameModel.launchGameLabel; }
            set
            {
                gameModel.launchGameLabel = value;
                OnPropertyChanged("launchGameLabel");
            }
        }

        /// <summary>
        /// Game id that connectGame dispatches on. It normally equals
        /// Settings.Default.currentGameId, but getListData briefly sets it to previousGameId so
        /// that connectGame(false) closes the old game's connection, then sets it back.
        /// </summary>
        public int gameId
        {
            get { return gameModel.gameId; }
            set { gameModel.gameId = value; OnPropertyChanged("gameId"); }
        }
        #endregion Game model properties
        #region constructor
        /// <summary>
        /// Last vehicle type seen by warThunderIndicatorData. A different type that is not
        /// "dummy_plane" triggers the per-effect availability pass.
        /// </summary>
        public string currenVehicleName = "";
        /// <summary>
        /// Builds the helpers, the model and all commands, then creates the database before
        /// anything can query it. It subscribes to a static language event and to the dashboard
        /// view model's PropertyChanged, so MainPage.Instance.dashboard.viewModel must already
        /// exist when this view model is built. No game data is loaded here; that waits for
        /// refreshView.
        /// </summary>
        public GameViewModel(ICallBack callBack)
        {
            //Define instances
            commonFunctions = new CommonFunctions();
            // Static event: any language change re-runs getLabelsByLanguage on this instance, even
            // while the page is not shown.
            CommonFunctions.languageChanged += this.getLabelsByLanguage;
            initializeGames = new InitializeGames();
            //Model cass object
            gameModel = new GameModel();
            //Item touch methods class object
            effects = new GameControlEffects();
            // Assigned through the property so gameModel holds the collection that getListData
            // later clears and refills.
            gameControl = new ObservableCollection<ListDataClass>();
            //Button commnds
            backButtonCommand = new RelayCommand<object>(backButtonClicked, null);
            gameSettingButtonCommand = new RelayCommand<object>(gameSettingButtonClicked, null);
            optionsButtonCommand = new RelayCommand<object>(optionsButtonClicked, null);
            gameSettingPopUpCloseButtonCommand = new RelayCommand<object>(gameSettingPopUpCloseClicked, null);
            gameSettingPopUpConfigureButtonCommand = new RelayCommand<object>(gameSettingPopUpConfigureClicked, null);
            helpButtonCommand = new RelayCommand<object>(helpButtonClicked, null);
            troubleshootButtonCommand = new RelayCommand<object>(troubleshootButtonClicked, null);
            importSettingCommand = new RelayCommand<object>(importSettingClicked, null);
            importButtonCommand = new RelayCommand<object>(importButtonClicked, null);
            cancelButtonCommand = new RelayCommand<object>(cancelButtonClicked, null);
            importValidationOkButtonCommand = new RelayCommand<object>(importValidationOkButtonClicked, null);
            importSuccessOkButtonCommand = new RelayCommand<object>(importSuccessOkButtonClicked, null);
            exportSettingCommand = new RelayCommand<object>(exportSettingClicked, null);
            controlMouseDownCommand = new RelayCommand<Grid>(controlMouseDown, null);
            controlIntensitySliderPreviewMouseUpCommand = new RelayCommand<System.Windows.Controls.Slider>(controlIntensitySliderPreviewMouseUp, null);
            intensitySliderPreviewMouseUpCommand = new RelayCommand<object>(intensitySliderPreviewMouseUp, null);
            effectOnButtonCommand = new RelayCommand<object>(effectOnButtonClicked, null);
            testMotorCommand = new RelayCommand<object>(testMotorClicked, null);
            onOffMotorButtonCommand = new RelayCommand<object>(onOffMotorButtonClicked, null);
            loadMaestroProfileCommand = new RelayCommand<object>(loadMaestroProfileClicked, null);
            hyperLinkCommand = new RelayCommand<object>(hyperLinkClicked, null);
            portNumberTextChangedCommand = new RelayCommand<System.Windows.Controls.TextBox>(portNumberTextChanged, null);
            ipAddressTextChangedCommand = new RelayCommand<System.Windows.Controls.TextBox>(ipAddressTextChanged, null);
            actionRequireMouseEnterCommand = new RelayCommand<object>(actionRequireMouseEntered, null);
            actionRequireMouseLeaveCommand = new RelayCommand<object>(actionRequireMouseLeaved, null);
            effectTooltipOpeningCommand = new RelayCommand<object>(effectTooltipOpening, null);
            audioModeButtonCommand = new RelayCommand<object>(audioModeButtonClicked, null);
            usbModeButtonCommand = new RelayCommand<object>(usbModeButtonClicked, null);
            childListViewScrollCommand = new RelayCommand<object>(childListViewScroll, null);
            //Combobox selection changed event
            vehicalSubTypeSelectionChangedCommand = new RelayCommand<object>(vehicalSubTypeSelectionChanged, null);
            configureGameButtonCommand = new RelayCommand<object>(configureGameButtonClicked, null);
            launchGameCommand = new RelayCommand<object>(launchGameClicked, null);
            dataBase = new Database.Database();
            dataBase.createDatabase();

            MainPage.Instance.dashboard.viewModel.PropertyChanged += DashboardViewModelPropertyChanged;
            this.callBack = callBack;
            // Starts disconnected with no game name; the first connect call replaces these values.
            isGameConnected = false;
            isTelemetryRecieved = false;
            connectedGameName = string.Empty;
        }

        /// <summary>
        /// Reloads the page for Settings.Default.currentGameId. The order matters:
        /// vehicalSubtypeData runs getListData, which saves the game's IP and port into settings
        /// and may reconnect, and only afterwards does fillActionRequiredContent read those
        /// settings for its help text. An exception stops the remaining steps and is only logged.
        /// </summary>
        public void refreshView()
        {
            try
            {
                vehicalSubtypeData();
                getLabelsByLanguage();
                showLoadMaestroProfile();
                fillActionRequiredContent();
                setSelectedMode(Settings.Default.Mode);
            }
            catch (Exception ex)
            {
                Log.writeLog("refreshView", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Async void command handler: it awaits the game configuration and reports success or
        /// failure with the localized labels. Exceptions, including ones thrown after the await,
        /// are caught and logged here, since nothing else observes this task.
        /// </summary>
        private async void configureGameButtonClicked(Object parameter)
        {
            try
            {
                if (await initializeGames.configureGameById(Settings.Default.currentGameId))
                {
                    MessageBox.Show(configureSuccessLabel, "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(configureErrorLabel, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("configureGameButtonClicked", ex, Log.LogLeval.ERROR, true);
            }
        }
        #region Dashboard Property Changed
        /// <summary>
        /// Mirrors dashboard changes into this page. A dashboard slider change is copied here and
        /// written twice, once as the game intensity and once to every control's vibration
        /// intensity, so both pages agree. nameof(sliderValue) yields "sliderValue", which matches
        /// only while the dashboard property keeps that same name.
        /// </summary>
        private void DashboardViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(sliderValue))
            {
                sliderValue = MainPage.Instance.dashboard.viewModel.sliderValue;
                // Game-level intensity first, then the per-control copies;
                // intensitySliderPreviewMouseUp does the same pair of writes.
                dataBase.updateIntensity(sliderValue);
                dataBase.updateVibrationIntensityForAllControls(sliderValue);
            }
            
            // Handle product changes to update the product images
            if (e.PropertyName == "SelectedProduct" || 
                e.PropertyName == "productIsBRIVODOR" || 
                e.PropertyName == "productIsHF8Pro" || 
                e.PropertyName == "productIsES1" || 
                e.PropertyName == "productIsERS3")
            {
                // Notify UI that the product image should be updated
                OnPropertyChanged(nameof(ProductImageSource));
                // Raised as well so bindings to the pass-through product flags, which read the
                // dashboard directly, refresh together with the image.
                OnPropertyChanged("productIsBRIVODOR");
                OnPropertyChanged("productIsHF8Pro");
                OnPropertyChanged("productIsES1");
                OnPropertyChanged("productIsERS3");
            }
        }
        #endregion
        /// <summary>
        /// Loads the subtypes and the list for the first one, asking getListData to reconnect if
        /// the game changed. For a game with three subtypes, the dropdown shows, the index becomes
        /// 0 and rows load for list[0].Id. With no subtypes, the dropdown hides, the index becomes
        /// -1 and rows load with subtype id 0.
        /// </summary>
        private void vehicalSubtypeData()
        {
            // Get subtype values based on current game selection.
            vehicalSubTypeList = dataBase.getGameSubType(Settings.Default.currentGameId);
            vehicalSubtypeDropDownVisibility = vehicalSubTypeList.Count > 0;
            vehicalSubTypeIndex = vehicalSubTypeList.Count > 0 ? 0 : -1;
            getListData(vehicalSubTypeList.Count > 0 ? vehicalSubTypeList[0].Id : 0, true);
        }
        #region Control_Methods
        /// <summary>
        /// Rebuilds gameControl for one subtype of the current game. It clears the list, fetches
        /// all rows, copies game-wide values (name, image, intensity, IP, port) from the first row,
        /// then groups the rows by effect id into ListDataClass entries. When needToConnectGame is
        /// set and the game differs from previousGameId, it also swaps telemetry connections. With
        /// no rows, the list stays empty and nothing else changes, connections included.
        /// </summary>
        public void getListData(int subTypeId, bool needToConnectGame = false)
        {
            try
            {
                // Cleared first, so if anything below throws, the page shows a partial or empty
                // list until the next reload.
                gameControl.Clear();

                gameId = Settings.Default.currentGameId;
                List<GameSettingDetailsModel> controlSettingsList = dataBase.getSingleGameSettings(Settings.Default.currentGameId, subTypeId);
                if (controlSettingsList != null && controlSettingsList.Count > 0)
                {
                    var firstSetting = controlSettingsList.FirstOrDefault();
                    gameName = firstSetting.Game_Name;
                    gameImage = getGameImagePath(Settings.Default.currentGameId);
                    sliderValue = firstSetting.Intensity;
                    // Once telemetry has arrived the button stays hidden; otherwise the database
                    // decides per game.
                    actionRequiredButtonVisibility = _isTelemetryRecieved ? false : dataBase.isActionRequiredButtonVisibility(Settings.Default.currentGameId);
                    configRequired = firstSetting.ConfigRequired;
                    ipAddress = firstSetting.IpAddress;
                    portNumber = firstSetting.PortNumber;
                    portNum = portNumber.ToString();
                    // Saved to settings here because the connection constructors reached through
                    // connectGame read Settings.Default.gameIpAddress and gamePortNumber.
                    // fillActionRequiredContent substitutes the same values into its help text, so
                    // this must happen before either runs.
                    Settings.Default.gameIpAddress = ipAddress;
                    Settings.Default.gamePortNumber = portNumber;
                    Settings.Default.Save();
                    // The gear button appears only when both values are present: an IP of "" or a
                    // port of 0 hides it.
                    gameSettingButtonVisibility = !(string.IsNullOrEmpty(ipAddress)) && portNumber != 0;

                    //validID 
                    var validEffectIds = Enum.GetValues(typeof(Common.Effects))
                        .Cast<Common.Effects>()
                        .Select(e => (int)e)
                        .ToHashSet();
                    // Keeps only the effect ids of this subtype that are defined in
                    // Common.Effects, sorted ascending and without duplicates. The list order
                    // therefore follows the numeric effect ids, and unknown ids from the database
                    // are dropped.
                    var effectIds = controlSettingsList
                        .Where(x => x.SubTypeId == subTypeId && validEffectIds.Contains(x.Game_Setting_Id))
                        .OrderBy(x => x.Game_Setting_Id)
                        .Select(x => x.Game_Setting_Id)
                    .Distinct()
                    .ToList();
                    foreach (var effectId in effectIds)
                    {
                        // All rows carrying this effect id, in Game_SD_Id order. This order
                        // decides which row creates the entry and which row's image is applied
                        // last.
                        var effectRows = controlSettingsList
                        .Where(x => x.Game_Setting_Id == effectId)
                        .OrderBy(x => x.Game_SD_Id).ToList();
                        foreach (var item in effectRows)
                        {
                            // The stored name with spaces removed is used as a resource key, so a
                            // stored name "Road Rumble" is looked up as "RoadRumble". The
                            // localized text replaces Setting_Name on the row and is what
                            // onOffMotorButtonClicked later matches against controlName.
                            item.Setting_Name = commonFunctions.getTitleFromKey(item.Setting_Name?.Replace(" ", ""));
                            // The header is computed from the row's eight motor switches and, as a
                            // side effect, updates the position flag that getControlImage reads
                            // two lines below.
                            item.RowHeader = getRowHeaderImage(item.ControlName.Trim().ToUpper(), isAnyButtonOn(item));
                            
                            
                            // The first row of an effect creates the entry through
                            // createNewListDataClass; later rows join that same entry.
                            var effectEntry = gameControl.FirstOrDefault(x => x.gameSettingId == effectId) ?? createNewListDataClass(item);
                            effectEntry.controlSettings.Add(item);
                            // Recomputed for every row with the entry's toggle state, so the image
                            // left after the loop is the one computed while the last row was
                            // processed.
                            effectEntry.controlImage = getControlImage(item, effectEntry.isToggleCheck);

                            if (!gameControl.Contains(effectEntry))
                            {
                                gameControl.Add(effectEntry);
                            }
                        }
                    }
                    // Only vehicalSubtypeData passes true. Subtype changes, imports, the default
                    // profile and engine-mode updates reload rows without touching connections.
                    if (needToConnectGame)
                    {
                        // Reconnects only on a real game change. For example, previousGameId 5 and
                        // currentGameId 7 closes game 5's connection and opens game 7's, while 7
                        // and 7 keeps the existing one. gameId is swapped around the calls because
                        // connectGame dispatches on gameId, not on settings.
                        if (Settings.Default.previousGameId != Settings.Default.currentGameId)
                        {
                            gameId = Settings.Default.previousGameId;
                            connectGame(false);
                            gameId = Settings.Default.currentGameId;
                            connectGame(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("getListData", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Seeds an effect entry from its first row: title, id, toggle state and vibration
        /// intensity come from that row, plus a localized warning and description. The image starts
        /// active except for one combination, ROAD_RUMBLE on IRACING subtype 0, which is shown
        /// inactive. The same combination gets its own warning text in getAdditionalNotes.
        /// </summary>
        private ListDataClass createNewListDataClass(GameSettingDetailsModel item)
        {

            var effectEntry = new ListDataClass
            {
                controlName = item.Setting_Name,
                gameSettingId = item.Game_Setting_Id,
                isToggleCheck = item.value,
                vibrationIntensity = item.VibrationIntensity,
                effectWarning = getAdditionalNotes(Settings.Default.currentGameId, item.Game_Setting_Id, item.SubTypeId),
                isImageActive = true,
                effectDescription = commonFunctions.getTitleFromKey(item.Description.Trim())
            };

            // GetHashCode on these enum members serves as their numeric id. For an int-backed enum
            // it returns the value itself, so the comparison matches the ids stored in the rows.
            if (item.Game_Setting_Id == Common.Effects.ROAD_RUMBLE.GetHashCode() &&
                    Settings.Default.currentGameId == Common.GameList.IRACING.GetHashCode() &&
                    item.SubTypeId == 0)
            {
                effectEntry.isImageActive = false;
            }

            return effectEntry;
        }

        /// <summary>
        /// Returns the generic "EffectWarningPara" text for every effect except ROAD_RUMBLE on
        /// IRACING subtype 0. That combination gets a key built from the three ids: for example,
        /// game id g, setting id s and subtype 0 give "G{g}SID{s}STI0".
        /// </summary>
        private string getAdditionalNotes(int gameId, int gameSettingId, int subtypeId)
        {
            var additionalNotes = string.Empty;
            if (gameSettingId == Common.Effects.ROAD_RUMBLE.GetHashCode())
            {
                if (gameId == Common.GameList.IRACING.GetHashCode() && subtypeId == 0)
                {
                    additionalNotes = commonFunctions.getTitleFromKey($"G{gameId}SID{gameSettingId}STI{subtypeId}");

                }
                else
                {
                    additionalNotes = commonFunctions.getTitleFromKey($"EffectWarningPara");
                }
            }
            else
            {
                additionalNotes = commonFunctions.getTitleFromKey($"EffectWarningPara");

            }
            return additionalNotes;
        }

        /// <summary>
        /// Picks the effect's summary image from the row's control name. "ALL" or "SOUND" use the
        /// single-position image, "LEFT" or "RIGHT" the two-way side image, "FRONT" or "REAR" the
        /// two-way front-rear image, and every other name the four-corner image. A switched-off
        /// effect gets the matching off image regardless of flags. A switched-on effect asks the
        /// flag-based pickers, so the flags must already hold the rows' current state.
        /// </summary>
        private string getControlImage(GameSettingDetailsModel item, bool isToggleCheck)
        {
            if (item.ControlName.Trim().ToUpper() == "ALL" || item.ControlName.Trim().ToUpper() == "SOUND")
            {
                if (!isToggleCheck)
                {
                    return "/IXLANO;component/Images/single_off.png";
                }
                else
                {
                    return AllS == false ? "/IXLANO;component/Images/single_off.png" : "/IXLANO;component/Images/single_on.png";
                }
            }
            else if (item.ControlName.Trim().ToUpper() == "LEFT" || item.ControlName.Trim().ToUpper() == "RIGHT")
            {
                if (!isToggleCheck)
                {
                    return "/IXLANO;component/Images/two_left_right_off.png";

                }
                else
                {
                    return twoLeftRightImageCheck();
                }
            }
            else if (item.ControlName.Trim().ToUpper() == "FRONT" || item.ControlName.Trim().ToUpper() == "REAR")
            {
                if (!isToggleCheck)
                {
                    return "/IXLANO;component/Images/two_front_rear_off.png";

                }
                else
                {
                    return twoFrontRearImageCheck();
                }
            }
            else
            {
                if (!isToggleCheck)
                {
                    return "/IXLANO;component/Images/all_off.png";

                }
                else
                {
                    return allImageCheck();


                }

            }
        }

        /// <summary>
        /// Looks on disk beside the executable for "Images/Game Profile Image/&lt;id&gt;.png"; for
        /// game id 12 that is ".../Game Profile Image/12.png". A missing file falls back to the
        /// packaged no_image resource, so games without artwork still show a placeholder.
        /// </summary>
        private string getGameImagePath(int gameId)
        {
            string gameImagePath = AppDomain.CurrentDomain.BaseDirectory + "/Images/Game Profile Image/" + gameId + ".png";
            return File.Exists(gameImagePath) ? gameImagePath : "/IXLANO;component/Images/no_image.png";
        }

        #region Control_Image
        /// <summary>
        /// Maps the four corner flags to one image. The fifteen explicit branches cover every
        /// combination with at least one corner on, and the final else is the all-off case, so all
        /// sixteen combinations have an image. With FL and RR on and FR and RL off, the result is
        /// frontleft_rearright_on; with all four on, it is all_on.
        /// </summary>
        public string allImageCheck()
        {
            if (FL == true && FR==false && RR == false && RL == false)
            {
                return "/IXLANO;component/Images/all_frontleft_on.png";

            }
            else if (FL == false && FR==true   && RR == false && RL == false)
            {
                return "/IXLANO;component/Images/all_frontright_on.png";

            }
            else if (FL == false && FR==false   && RR == true && RL == false)
            {
                return "/IXLANO;component/Images/all_rearright_on.png";

            }
            else if (FL == false && FR ==false  && RR == false && RL == true)
            {
                return "/IXLANO;component/Images/all_rearleft_on.png";

            }
            else if (FL == true && FR==true   && RR == false && RL == false)
            {
                return "/IXLANO;component/Images/frontleft_frontright_on.png";

            }
            else if (FL == true && FR==true   && RR == false && RL == true)
            {
                return "/IXLANO;component/Images/frontleft_frontright_rearleft_on.png";

            }
            else if (FL == true && FR==true   && RR == true && RL == false)
            {
                return "/IXLANO;component/Images/frontleft_frontright_rearright_on.png";

            }
            else if (FL == false && FR==false   && RR == true && RL == true)
            {
                return "/IXLANO;component/Images/rearleft_rearright_on.png";

            }
            else if (FL == false && FR==true   && RR == true && RL == true)
            {
                return "/IXLANO;component/Images/forntright_rearleft_rearright_on.png";

            }
            else if (FL == true && FR == false && RR == false && RL == true)
            {
                return "/IXLANO;component/Images/frontleft_rearleft_on.png";

            }
            else if (FL == false && FR == true && RR == true && RL == false)
            {
                return "/IXLANO;component/Images/frontright_rearright_on.png";
            }
            else if (FL == true && FR == false && RR == true && RL == false)
            {
                return "/IXLANO;component/Images/frontleft_rearright_on.png";

            }
            else if (FL == false && FR == true && RR == false && RL == true)
            {
                return "/IXLANO;component/Images/frontright_rearleft_on.png";

            }
            else if (FL == true && FR == true && RR == true && RL == true)
            {
                return "/IXLANO;component/Images/all_on.png";

            }
            else if (FL == true && FR == false && RR == true && RL == true)
            {
                return "/IXLANO;component/Images/frontleft_rearleft_rearright_on.png";

            }
            else
            {
                return "/IXLANO;component/Images/all_off.png";

            }
        }

        /// <summary>
        /// Covers both on, right only, left only, or neither. This picker reads L and R, and R may
        /// last have been written by a "REAR" row.
        /// </summary>
        public string twoLeftRightImageCheck()
        {
            if (L == true && R == true)
            {
                return "/IXLANO;component/Images/two_left_right_on.png";
            }
            else if (L == false && R == true)
            {
                return "/IXLANO;component/Images/two_right_on.png";
            }
            else if (L == true && R == false)
            {
                return "/IXLANO;component/Images/two_left_on.png";
            }
            else
            {
                return "/IXLANO;component/Images/two_left_right_off.png";
            }
        }

        /// <summary>
        /// The same four cases for F and R; when neither is on, it falls through to the off image
        /// after the branches.
        /// </summary>
        public string twoFrontRearImageCheck()
        {
            if (F == true && R == true)
            {
                return "/IXLANO;component/Images/two_front_rear_on.png";

            }
            else if (F == false && R == true)
            {
                return "/IXLANO;component/Images/two_rear_on.png";

            }
            else if (F == true && R == false)
            {
                return "/IXLANO;component/Images/two_front_on.png";

            }
            return "/IXLANO;component/Images/two_front_rear_off.png";
        }

        /// <summary>
        /// Returns the per-row header image and, as a side effect, records the row's on state in
        /// the flag for its position; the image pickers depend on that side effect. Names must
        /// arrive trimmed and upper-cased, as every caller in this class passes them. An unknown
        /// name returns an empty string and leaves every flag unchanged.
        /// </summary>
        public string getRowHeaderImage (string controlName, bool anyButtonIsOn) 
        {
            switch (controlName)
            {
                case "ALL":
                // ALL and SOUND share the AllS flag and the single-position images.
                case "SOUND":
                    AllS = anyButtonIsOn;
                    return AllS == false ? "/IXLANO;component/Images/single_off.png" : "/IXLANO;component/Images/single_on.png";

                case "FRONT LEFT":
                    FL = anyButtonIsOn;
                    return FL == false ? "/IXLANO;component/Images/frontleft_off.png" : "/IXLANO;component/Images/frontleft_on.png";

                case "FRONT RIGHT":
                    FR = anyButtonIsOn;
                    return FR == false ? "/IXLANO;component/Images/frontright_off.png" : "/IXLANO;component/Images/frontright_on.png";

                case "REAR RIGHT":
                    RR = anyButtonIsOn;
                    return RR == false ? "/IXLANO;component/Images/rearright_off.png" : "/IXLANO;component/Images/rearright_on.png";

                case "REAR LEFT":
                    RL = anyButtonIsOn;
                    return RL == false ? "/IXLANO;component/Images/rearleft_off.png" : "/IXLANO;component/Images/rearleft_on.png";

                case "LEFT":
                    L = anyButtonIsOn;
                    return L == false ? "/IXLANO;component/Images/left_off.png" : "/IXLANO;component/Images/left_on.png";

                case "RIGHT":
                    R = anyButtonIsOn;
                    return R == false ? "/IXLANO;component/Images/right_off.png" : "/IXLANO;component/Images/right_on.png";

                case "FRONT":
                    F = anyButtonIsOn;
                    return F == false ? "/IXLANO;component/Images/front_off.png" : "/IXLANO;component/Images/front_on.png";

                // REAR writes R, the same flag that RIGHT writes.
                case "REAR":
                    R = anyButtonIsOn;
                    return R == false ? "/IXLANO;component/Images/rear_off.png" : "/IXLANO;component/Images/rear_on.png";

                default:
                    return string.Empty;
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Translates the saved Mode into the page's toggles: false sets isUsbMode to true, and
        /// true sets isAudioMode to true. Only the matching property is assigned; the other keeps
        /// whatever value it already had in gameModel.
        /// </summary>
        private void setSelectedMode(bool mode)
        {
            if (!mode)
            {
                isUsbMode = !mode;
                return;
            }
            isAudioMode = mode;
        }

        #region Item_Touch_Methods
        /// <summary>
        /// Audio mode button command
        /// </summary>
        /// <param name="parameter"></param>
        private void audioModeButtonClicked(Object parameter)
        {
            // Only tells the device object to switch modes; isAudioMode and isUsbMode are not
            // changed here. The null-conditional chain makes the click do nothing if the page,
            // dashboard or device is missing.
            MainPage.Instance?.dashboard?.viewModel?.vibroPadObject?.SetAudioMode(true);
        }

        /// <summary>
        /// USB mode button command
        /// </summary>
        /// <param name="parameter"></param>
        private void usbModeButtonClicked(Object parameter)
        {
            MainPage.Instance?.dashboard?.viewModel?.vibroPadObject?.SetAudioMode(false);
        }

        /// <summary>
        /// Saves one effect's vibration intensity when the mouse is released rather than on every
        /// value change. The slider's DataContext is the effect entry, and the subtype id comes
        /// from its first row. The value is truncated to int, so 73.6 is stored as 73.
        /// </summary>
        public void controlIntensitySliderPreviewMouseUp(System.Windows.Controls.Slider parameter)
        {
            ListDataClass control = (ListDataClass)parameter.DataContext;
            if (control != null)
            {
                var subTypeId = control.controlSettings.FirstOrDefault().SubTypeId;
                dataBase.updateVibrationIntensity(control.gameSettingId, (int)parameter.Value, Settings.Default.currentGameId, subTypeId);
            }
        }

        /// <summary>
        /// Global intensity slider. On release, it pushes the value to the dashboard, saves it in
        /// settings with lastSliderValueChanged set, and writes it both as the game intensity and
        /// to every control. Arguments other than MouseButtonEventArgs are ignored, and the event
        /// Source must be the Slider or the cast throws.
        /// </summary>
        public void intensitySliderPreviewMouseUp(Object parameter)
        {
            if (parameter is MouseButtonEventArgs)
            {
                System.Windows.Controls.Slider slider = (System.Windows.Controls.Slider)(parameter as MouseButtonEventArgs).Source;
                var currentValue = slider.Value;
                MainPage.Instance.dashboard.viewModel.sliderValue = (int)currentValue;
                Settings.Default.sliderValue = (int)currentValue;
                Settings.Default.lastSliderValueChanged = true;
                Settings.Default.Save();
                dataBase.updateIntensity((int)currentValue);
                dataBase.updateVibrationIntensityForAllControls((int)currentValue);
            }
        }

        /// <summary>
        /// Clicking an effect row toggles its detail grid between Visible and Collapsed. Any state
        /// other than Visible, Hidden included, becomes Visible.
        /// </summary>
        public void controlMouseDown(Grid parameter)
        {
            ListDataClass control = (ListDataClass)parameter.DataContext;
            if (control != null)
            {
                control.controlGridVisibility = control.controlGridVisibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }
        #endregion
        #region Button_Methods
        /// <summary>
        /// Leaves for the dashboard without closing the game connection. Setting previousGameId to
        /// currentGameId means that reopening the same game finds no change in getListData and
        /// keeps that connection, while choosing a different game makes getListData close this one.
        /// The analytics call runs on a started Task that nothing awaits, and the static maxRpm is
        /// reset so the next session starts from zero.
        /// </summary>
        private void backButtonClicked(Object parameter)
        {
            new Task(() =>
            {
                IXLANO.Api.API _api = new IXLANO.Api.API();
                _api?.googleAds("GameControl_Back");
            })
            .Start();
            Settings.Default.previousGameId = Settings.Default.currentGameId;
            GameControlEffects.maxRpm = 0;
            MainPage.Instance.dashboard.viewModel.isUsbMode = isUsbMode;
            MainPage.Instance.dashboard.viewModel.isAudioMode = isAudioMode;
            callBack.changePage(ScreenName.DASHBOARD);
       }

        /// <summary>
        /// Opens the settings popup only when an IP and a non-zero port are already known;
        /// otherwise the click sets it to false.
        /// </summary>
        public void gameSettingButtonClicked(Object parameter)
        {
            gameSettingPopupVisibility = (ipAddress != "" && portNumber != 0) ? true : false;
        }

        private void optionsButtonClicked(Object parameter)
        {
            //Google ads
            new Task(() =>
            {
                API _api = new API();
                _api?.googleAds("SettingControl");
            })
            .Start();
            Settings.Default.previousGameId = Settings.Default.currentGameId;
            GameControlEffects.maxRpm = 0;
            callBack.changePage(ScreenName.SETTINGS);
        }

        /// <summary>
        /// Discards unsaved edits by restoring IP and port from settings. portNum is not reset
        /// here; the next reload or keystroke sets it.
        /// </summary>
        private void gameSettingPopUpCloseClicked(Object parameter)
        {
            gameSettingPopupVisibility = false;
            ipAddress = Settings.Default.gameIpAddress;
            portNumber = Settings.Default.gamePortNumber;
        }

        /// <summary>
        /// Validates in this order: IP present, IP parseable by IPAddress.TryParse, port text
        /// present, port text matching the pattern. The first failure shows a warning and stops. IP
        /// or port is reset from settings in the empty-IP and port cases, but an unparseable IP is
        /// left as typed. On success, the values go to settings and the database, and the
        /// connection restarts so it uses them.
        /// </summary>
        public void gameSettingPopUpConfigureClicked(Object parameter)
        {
            // Accepts a decimal port from 1 to 65535 with optional leading zeros and nothing else.
            // "0080" matches and later parses to 80, while "65536" and "80a" do not. A lone "0"
            // does not match either, and the explicit check below rejects it as well.
            string pattern = @"^(0*(?:[1-9]\d{0,3}|[1-5]\d{4}|6[0-4]\d{3}|65[0-4]\d{2}|655[0-2]\d|6553[0-5]))$";
            if (string.IsNullOrEmpty(ipAddress) || string.IsNullOrWhiteSpace(ipAddress))
            {
                MessageBox.Show("Please Enter IP Address", "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                ipAddress = Settings.Default.gameIpAddress;
            }
            else
            {
                IPAddress address;
                if (!IPAddress.TryParse(ipAddress, out address))
                {
                    MessageBox.Show("Please Enter Valid IP Address", "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (string.IsNullOrEmpty(portNum) || string.IsNullOrWhiteSpace(portNum))
                {
                    MessageBox.Show("Please Enter Port Number", "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                    portNumber = Settings.Default.gamePortNumber;
                }
                else if (!Regex.IsMatch(portNum, pattern) || portNum == "0")
                {
                    MessageBox.Show("Please Enter Valid Port Number", "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                    portNumber = Settings.Default.gamePortNumber;
                }
                else
                {
                    Settings.Default.gameIpAddress = ipAddress;
                    portNumber = Int32.Parse(portNum);
                    Settings.Default.gamePortNumber = portNumber;
                    Settings.Default.Save();
                    dataBase.updateIpAndPort(ipAddress, portNumber, Settings.Default.currentGameId);
                    // Close first, then open, because each connection reads IP and port from
                    // settings only when it is created. connectGame uses gameId, which equals the
                    // current game once getListData has run.
                    connectGame(false);
                    connectGame(true);
                    gameSettingPopupVisibility = false;
                }
            }
        }
        private void ipAddressTextChanged(System.Windows.Controls.TextBox parameter)
        {
            ipAddress = parameter.Text;
        }
        private void portNumberTextChanged(System.Windows.Controls.TextBox parameter)
        {
            portNum = parameter.Text;
        }

        /// <summary>
        /// Adds a Help view to the given Grid only when the grid has no children or all of its
        /// FrameworkElement children are Collapsed, so repeated clicks while help is visible do not
        /// stack views. Collapsed children are not removed here, so the grid can accumulate them.
        /// </summary>
        private void helpButtonClicked(Object parameter)
        {
            Grid grid = parameter as Grid;
            if (grid != null)
            {
                bool allChildrenCollapsed = true;
                foreach (UIElement child in grid.Children)
                {
                    if (child is FrameworkElement element && element.Visibility != System.Windows.Visibility.Collapsed)
                    {
                        allChildrenCollapsed = false;
                        break;
                    }
                }

                if (allChildrenCollapsed || grid.Children.Count == 0)
                {
                    Help helpView = new Help();
                    grid.Children.Add(helpView);
                }
            }
        }

        /// <summary>
        /// Same visibility rule as helpButtonClicked, adding a Troubleshoot view instead.
        /// </summary>
        private void troubleshootButtonClicked(Object parameter)
        {
            Grid grid = parameter as Grid;
            if (grid != null)
            {
                bool allChildrenCollapsed = true;
                foreach (UIElement child in grid.Children)
                {
                    if (child is FrameworkElement element && element.Visibility != System.Windows.Visibility.Collapsed)
                    {
                        allChildrenCollapsed = false;
                        break;
                    }
                }

                if (allChildrenCollapsed || grid.Children.Count == 0)
                {
                    Troubleshoot troubleshootView = new Troubleshoot();
                    grid.Children.Add(troubleshootView);
                }
            }
        }
        /// <summary>
        /// import backbone data (.backhfs) from external source
        /// </summary>
        /// <param name="parameter"></param>
        private void importSettingClicked(Object parameter)
        {
            // First step of an import: picks a .backhfs file, starting in the application folder.
            // Only when the dialog returns OK with a name does it store the path and show the
            // confirmation popup. Nothing is read until importButtonClicked.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.InitialDirectory = IXLANO.Constants.Constant.ApplicationFolderPath + "\\";
            openFileDialog.Title = "IXLANO";
            openFileDialog.DefaultExt = "backhfs";
            openFileDialog.Filter = "BackIXLANO Files (*.backhfs)|*.backhfs";
            var result = openFileDialog.ShowDialog();
            try
            {
                if (!String.IsNullOrWhiteSpace(openFileDialog.FileName) && result == System.Windows.Forms.DialogResult.OK)
                {
                    ImportFileName = openFileDialog.FileName;
                    importSettingPopupVisibility = true;
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("importSettingClicked", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Second step of the import. It reads ImportFileName as text, refuses it unless
        /// isValidJson accepts it, then deserializes it and requires Game_Map_Id to equal the
        /// current game. Each imported row is adjusted before the whole set is written, and the
        /// list then reloads for the selected subtype without reconnecting. A file for another game
        /// closes this popup and opens the validation popup instead.
        /// </summary>
        private void importButtonClicked(Object parameter)
        {
            try
            {
                // With no file chosen, ImportFileName is empty and ReadAllText throws; like any
                // other exception here, this is only logged and the popup stays open.
                string output = File.ReadAllText(ImportFileName);
                if (commonFunctions.isValidJson(output))
                {
                    ExportDataStructureModel jsonData = JsonSerializer.Deserialize<ExportDataStructureModel>(output);
                    if (jsonData.Game_Map_Id == Settings.Default.currentGameId)
                    {
                        foreach (var dataModel in jsonData.exportImportDatas)
                        {
                            // Existing row with the same Game_SD_Id, taken from the static
                            // gameSettingDetails cache. It is used only to keep its EffectMode.
                            var oldSettingsData = Database.Database.gameSettingDetails.Where(x => x.Game_SD_Id == dataModel.Game_SD_Id).FirstOrDefault();

                            // A row that carries neither IP nor port takes the saved settings
                            // values.
                            if (string.IsNullOrEmpty(dataModel.GameIp) && dataModel.GamePort == 0)
                            {
                                dataModel.GameIp = Settings.Default.gameIpAddress;
                                dataModel.GamePort = Settings.Default.gamePortNumber;
                            }

                            if (oldSettingsData != null)
                            {
                                // The stored effect mode always wins over the file's value for
                                // rows that already exist.
                                dataModel.EffectMode = oldSettingsData.EffectMode;
                            }

                            // A stored intensity of 0 is treated as unset and raised to 100.
                            if (dataModel.Intensity == 0)
                            {
                                dataModel.Intensity = 100;
                            }

                            var currentSettingsData = Database.Database.gameSettingDetails.FirstOrDefault();

                            // When the first cached row has an empty IP and port 0, every imported
                            // row takes the IP and port currently shown on the page, overriding
                            // the settings values assigned above.
                            if (currentSettingsData.IpAddress == "" && currentSettingsData.PortNumber == 0)
                            {
                                dataModel.GameIp = this.ipAddress;
                                dataModel.GamePort = this.portNumber;
                            }
                        }

                        dataBase.importGameSettings(jsonData.exportImportDatas);
                        importSettingPopupVisibility = false;
                        // Reloads the subtype that is selected now, so the list shows the imported
                        // values; with no subtypes, id 0 is used.
                        getListData(vehicalSubTypeList.Count > 0 ? vehicalSubTypeList[vehicalSubTypeIndex].Id : 0);
                        ImportFileName = string.Empty;
                        importSettingSuceessPopupVisibility = true;
                    }
                    else
                    {
                        importSettingPopupVisibility = false;
                        importSettingValidationPopupVisibility = true;
                        ImportFileName = string.Empty;
                    }

                }
                else
                {
                    MessageBox.Show("File is corrupted or edited outside the environment.", "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                    importSettingPopupVisibility = false;
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("importButtonClicked", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void cancelButtonClicked(Object parameter)
        {
            importSettingPopupVisibility = false;
        }

        private void importValidationOkButtonClicked(Object parameter)
        {
            importSettingValidationPopupVisibility = false;
        }

        private void importSuccessOkButtonClicked(Object parameter)
        {
            importSettingSuceessPopupVisibility = false;
        }

        /// <summary>
        /// export backbone data (.backhfs) to external source
        /// </summary>
        /// <param name="parameter"></param>
        public void exportSettingClicked(Object parameter)
        {
            try
            {
                // Writes the current game's settings, as returned by exportGameSettings, to a
                // user-chosen file as JSON; this is the format importButtonClicked reads back.
                // Cancelling the dialog writes nothing.
                System.Windows.Forms.SaveFileDialog savefile = new System.Windows.Forms.SaveFileDialog();
                savefile.InitialDirectory = IXLANO.Constants.Constant.ApplicationFolderPath + "\\";
                savefile.Title = "IXLANO";
                savefile.DefaultExt = "backhfs";
                // Suggested name is the game name made file-safe by makeValidFileName.
                savefile.FileName = commonFunctions.makeValidFileName(gameName);
                var dialogResult = savefile.ShowDialog();
                if (!String.IsNullOrWhiteSpace(savefile.FileName) && dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    //Database Query to get values
                    var data = JsonSerializer.Serialize<ExportDataStructureModel>(dataBase.exportGameSettings(Settings.Default.currentGameId));
                    // File.Create replaces an existing file of that name. GetBytes on UTF8Encoding
                    // adds no byte-order mark, so the file holds only the JSON text.
                    using (FileStream fs = File.Create(savefile.FileName))
                    {
                        byte[] info = new UTF8Encoding(true).GetBytes(data);
                        // Add some information to the file.
                        fs.Write(info, 0, info.Length);
                    };
                }

            }
            catch (Exception ex)
            {
                Log.writeLog("exportSettingClicked", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Item touch method to update touch effect
        /// </summary>
        /// <param name="parameter"></param>
        public void effectOnButtonClicked(Object parameter)
        {
            // Handles an effect's on/off toggle: the detail grid opens when checked and collapses
            // when unchecked, and headers and image are refreshed from the rows. The image loop
            // runs once per row with the button's state, so the last row's image stays. The
            // parameter must be a ToggleButton whose DataContext is the entry, or the cast throws
            // and is logged.
            try
            {
                ToggleButton toggleButton = (ToggleButton)parameter;
                ListDataClass control = (ListDataClass)toggleButton.DataContext;
                if (control != null)
                {
                    control.controlGridVisibility = toggleButton.IsChecked.Value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                    updateControlSettingsRowHeader(control.controlSettings);
                    foreach (GameSettingDetailsModel item in control.controlSettings)
                    {
                        control.controlImage = getControlImage(item, toggleButton.IsChecked.Value);
                    }

                    // The saved value is the entry's isToggleCheck, for this effect and the
                    // subtype of its first row. The button's IsChecked is only used for visibility
                    // and images above.
                    dataBase.updateSingleGameSettings(control.gameSettingId, control.isToggleCheck, Settings.Default.currentGameId, control.controlSettings.FirstOrDefault().SubTypeId);
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("effectOnButtonClicked", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void updateControlSettingsRowHeader(List<GameSettingDetailsModel> controlSettings)
        {
            // Recomputes every row's header, which also refreshes the shared position flags before
            // an image is chosen.
            foreach (GameSettingDetailsModel item in controlSettings)
            {
                item.RowHeader = getRowHeaderImage(item.ControlName.Trim().ToUpper(), isAnyButtonOn(item));
            }
        }

        public void vehicalSubTypeSelectionChanged(Object parameter)
        {
            // Reloads rows for the newly chosen subtype without reconnecting. A -1 index, as when
            // the list is empty, is ignored.
            try
            {
                if (vehicalSubTypeIndex > -1)
                    getListData(vehicalSubTypeList.Count > 0 ? vehicalSubTypeList[vehicalSubTypeIndex].Id : 0);
            }
            catch (Exception ex)
            {
                Log.writeLog("vehicalSubTypeSelectionChanged", ex, Log.LogLeval.ERROR, true);
            }
        }

        private bool isAnyButtonOn(GameSettingDetailsModel controlSetting)
        {
            // True if any of the row's eight motor switches is on; a row with all eight off shows
            // its position as off.
            return new[]
            {
                controlSetting.IsFirstMotorOn,
                controlSetting.IsSecondMotorOn,
                controlSetting.IsThirdMotorOn,
                controlSetting.IsFourthMotorOn,
                controlSetting.IsFifthMotorOn,
                controlSetting.IsSixethMotorOn,
                controlSetting.IsSeventhMotorOn,
                controlSetting.IsEightMotorOn
            }.Any(btn => btn);
        }


        private void hyperLinkClicked(Object parameter)
        {
            // Closes the popup if one was passed, then opens the localized contact link through
            // the shell, so the system's default handler for that link opens it.
            Popup popup = parameter as Popup;

            if (popup != null)
            {
                popup.IsOpen = false;
            }
            var psi = new ProcessStartInfo
            {
                FileName = hyperlinkLabel,
                UseShellExecute = true
            };

            Process.Start(psi);
        }

        private void actionRequireMouseEntered(Object parameter)
        {
            // Opening is immediate on hover; closing is filtered in actionRequireMouseLeaved.
            showActionRequiredPopup = true;
        }

        private void fillActionRequiredContent()
        {
            // Builds the action-required help from the resource "GameID<id>". The placeholders
            // "@iP" and "@pORT" are replaced with the saved IP and port, and the result is parsed
            // as XAML into a FlowDocument; with saved port 5000, "@pORT" becomes "5000". Missing
            // text leaves the previous document in place, and text that is not valid XAML throws
            // to refreshView.
            string contentStr = commonFunctions.getTitleFromKey("GameID" + Settings.Default.currentGameId);
            if (!string.IsNullOrEmpty(contentStr))
            {
                contentStr = contentStr.Replace("@iP", Settings.Default.gameIpAddress);
                contentStr = contentStr.Replace("@pORT", Settings.Default.gamePortNumber.ToString());
                flowDocument = XamlReader.Parse(contentStr) as FlowDocument;
                contectUsLabel = commonFunctions.getTitleFromKey("GameHelpContactUs");


            }
        }

        private void effectTooltipOpening(Object parameter)
        {
            // Switches an effect image's ToolTip to custom placement so customPopupPlacementMethod
            // positions it. Other parameters, or images whose ToolTip is not a ToolTip object, are
            // left alone.
            try
            {
                if (parameter != null)
                {
                    Image img = parameter as Image;
                    if (img != null)
                    {
                        ToolTip toolTip = img?.ToolTip as ToolTip;
                        if (toolTip != null)
                        {
                            toolTip.Placement = PlacementMode.Custom;
                            CustomPopupPlacementCallback customPopupPlacementCallback = new CustomPopupPlacementCallback(customPopupPlacementMethod);
                            if (customPopupPlacementCallback != null)
                            {
                                toolTip.CustomPopupPlacementCallback = customPopupPlacementCallback;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.writeLog("effectTooltipOpening", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Calculate the tooltip location
        /// </summary>
        /// <param name="popupSize"></param>
        /// <param name="targetSize"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private CustomPopupPlacement[] customPopupPlacementMethod(Size popupSize, Size targetSize, Point offset)
        {
            // Centres the popup horizontally under its target. For a target 100 wide and 40 high
            // with a popup 60 wide, the offset is (20, 40). A popup wider than the target gets a
            // negative x and overhangs both sides equally.
            try
            {
                double xOffset = (targetSize.Width - popupSize.Width) / 2;
                double yOffset = targetSize.Height;

                CustomPopupPlacement popupPlacement = new CustomPopupPlacement(new Point(xOffset, yOffset), PopupPrimaryAxis.Horizontal);
                return new CustomPopupPlacement[] { popupPlacement };
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion Button_Methods
        private void actionRequireMouseLeaved(Object parameter)
        {
            // Hides the popup when the pointer leaves the button through its top or sides, but not
            // through its bottom edge. For a button 30 high, leaving at y 29.5 keeps the popup
            // open, while leaving at y 5 hides it. A Popup passed as the parameter hides it at
            // once.
            if (parameter != null)
            {
                MouseEventArgs args = parameter as MouseEventArgs;
                if (args != null)
                {
                    Button element = args.Source as Button;
                    if (element != null)
                    {
                        Point localPosition = args.GetPosition(element);
                        double elementHeight = element.ActualHeight;
                        if (localPosition.Y < elementHeight - 1) // Subtracting 1 to avoid precision issues
                        {
                            showActionRequiredPopup = false;
                        }
                    }
                }
                else if (parameter is Popup)
                {
                    showActionRequiredPopup = false;
                }
            }
        }

        private async void testMotorClicked(Object parameter)
        {
            // Runs a test on the motor whose number is the button's Tag: a Tag of "3" tests motor
            // 3. Nothing happens when the Tag is not an integer, when no device object exists, or
            // when seatStatus is false.
            try
            {
                Button btnSender = parameter as Button;
                if (btnSender != null)
                {
                    int btnTag;
                    if
                      (int.TryParse(btnSender.Tag?.ToString(), out btnTag))
                    {
                        var dashboardViewModel = BRIVODOR.MainPage.Instance?.dashboard?.viewModel;
                        if (dashboardViewModel != null && dashboardViewModel.vibroPadObject != null && dashboardViewModel.seatStatus)
                        {
                            dashboardViewModel.TestMotorWithEffectGain(btnTag);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("testMotorClicked", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void onOffMotorButtonClicked(Object parameter)
        {
            // Saves one motor switch. Tag is passed as the first id, the button Name minus its
            // first character as the motor number (a Name like "M3" gives 3), and IsChecked as 1,
            // or 0 when false or unset. Then the effect entry whose title equals the row's
            // localized Setting_Name gets fresh headers and a fresh image. A Name whose remainder
            // is not a number throws before anything is saved, and the exception is logged.
            try
            {
                var toggleButton = parameter as ToggleButton;
                if (toggleButton != null)
                {
                    dataBase.setGameSettingDetailData(Convert.ToInt32(toggleButton.Tag), Convert.ToInt32(toggleButton.Name.Substring(1)), Convert.ToInt32(toggleButton.IsChecked));

                    var dataContext = toggleButton.DataContext;
                    if (dataContext is GameSettingDetailsModel settings)
                    {
                        var control = gameControl.FirstOrDefault(item => item.controlName == settings.Setting_Name);

                        if (control != null)
                        {
                            updateControlSettingsRowHeader(control.controlSettings);
                            control.controlImage = getControlImage(settings, control.isToggleCheck);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("onOffMotorButtonClicked", ex, Log.LogLeval.ERROR, true);
            }

        }

        private void loadMaestroProfileClicked(Object parameter)
        {
            // Imports the bundled default profile. It writes the embedded resource to the
            // application folder if that file is missing, reads it back, and imports it only when
            // its game id matches the current game. Unlike importButtonClicked, it skips the JSON
            // check and the per-row IP, port, effect-mode and intensity adjustments, and it
            // reloads the first subtype rather than the selected one.
            try
            {
                var filePath = Path.Combine(Constant.ApplicationFolderPath, "iracing_default.backhfs");
                commonFunctions.writeFileIfNotExists(filePath, BRIVODOR.Properties.Resources.iracing_default);
                string output = File.ReadAllText(filePath);
                ExportDataStructureModel jsonData = JsonSerializer.Deserialize<ExportDataStructureModel>(output);
                if (jsonData.Game_Map_Id == Settings.Default.currentGameId)
                {
                    dataBase.importGameSettings(jsonData.exportImportDatas);
                    getListData(vehicalSubTypeList.Count > 0 ? vehicalSubTypeList[0].Id : 0);
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("loadMaestroProfileClicked", ex, Log.LogLeval.ERROR, true);
            }
        }

        public void showLoadMaestroProfile()
        {
            // The button is shown only for the IRACING game id.
            btnLoadMaestroProfileVisibility = Settings.Default.currentGameId == Common.GameList.IRACING.GetHashCode() ? true : false;
        }

        public async void SetTestMotorOnOff(int motorId, bool onOff, uint amplitudes)
        {
            // Turning a motor off stops vibration on that id; turning it on runs the same test as
            // testMotorClicked. It needs a device object and seatStatus, otherwise nothing
            // happens, and errors are only logged.
            try
            {
                DashboardViewModel vm = BRIVODOR.MainPage.Instance?.dashboard?.viewModel;
                if (vm != null && vm.vibroPadObject != null && vm.seatStatus)
                {
                    if (!onOff)
                    {
                        vm.vibroPadObject.StopVibrationById(motorId);
                    }
                    else
                    {
                        vm.TestMotorWithEffectGain(motorId);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("SetTestMotorOnOff", ex, Log.LogLeval.ERROR, true);
            }
        }

        public void getLabelsByLanguage()
        {
            // Reloads every label from its resource key; this runs from refreshView and on each
            // language change. Only the launch label has a built-in English fallback for when its
            // key yields blank text.
            importLabel = commonFunctions.getTitleFromKey("Import");
            exportLabel = commonFunctions.getTitleFromKey("Export");
            lowIntensityLabel = commonFunctions.getTitleFromKey("LowPara");
            highIntensityLabel = commonFunctions.getTitleFromKey("HighPara");
            homeLabel = commonFunctions.getTitleFromKey("DisconnectBtnPara");
            optionsLabel = commonFunctions.getTitleFromKey("Options");
            helpLabel = commonFunctions.getTitleFromKey("Help");
            troubleshootLabel = commonFunctions.getTitleFromKey("TroubleshootPara");
            loadMaestroProfileLabel = commonFunctions.getTitleFromKey("LoadMaestroProfile");
            configureLabel = commonFunctions.getTitleFromKey("ConfigureSettingFor");
            configureButtonLabel = commonFunctions.getTitleFromKey("Configure");
            enterIpLabel = commonFunctions.getTitleFromKey("EnterIPAddress");
            enterPortLabel = commonFunctions.getTitleFromKey("EnterPortNumber");
            pressToTestLabel = commonFunctions.getTitleFromKey("PressPara");
            actionRequiredLabel = commonFunctions.getTitleFromKey("ActionPara");
            gameSettingsLabel = commonFunctions.getTitleFromKey("GameSettingTitlePara");
            contactParagraphLabel = commonFunctions.getTitleFromKey("ContactSupportParaNew");
            importSuccessHeaderLabel = commonFunctions.getTitleFromKey("ImportSuccessTitlePara");
            importSuccessContentLine1 = commonFunctions.getTitleFromKey("ImportSuccessFirstPara");
            importSuccessContentLine2 = commonFunctions.getTitleFromKey("ImportSuccessSecondPara");
            importValidationContentLine = commonFunctions.getTitleFromKey("ImportValidationFirstPara");
            importValidationHeader = commonFunctions.getTitleFromKey("ImportValidationTitlePara");
            importHeader = commonFunctions.getTitleFromKey("ImportDataTitlePara");
            importContentLine1 = commonFunctions.getTitleFromKey("ImportDataFirstPara");
            importContentLine2 = commonFunctions.getTitleFromKey("ImportDataSecondPara");
            importContentLine3 = commonFunctions.getTitleFromKey("ImportDataThirdPara");
            cancelLabel = commonFunctions.getTitleFromKey("CancelPara");
            okButtonLabel = commonFunctions.getTitleFromKey("OkPara");
            soundCardLabel = commonFunctions.getTitleFromKey("AudioMode");
            usbModeLabel = commonFunctions.getTitleFromKey("USBMode");
            hyperlinkLabel = commonFunctions.getTitleFromKey("ContactusLinkPara");
            contactLabel = commonFunctions.getTitleFromKey("ActionRequiredContactPara");
            configureSuccessLabel = commonFunctions.getTitleFromKey("ConfigureSuccessPara");
            configureErrorLabel = commonFunctions.getTitleFromKey("ConfigureErrorPara");

            launchGameLabel = commonFunctions.getTitleFromKey("LaunchGamePara");
            if (string.IsNullOrWhiteSpace(launchGameLabel))
            {
                launchGameLabel = "Launch Game";
            }
        }

        private void childListViewScroll(Object parameter)
        {
            // Forwards wheel movement from an inner ListView to the nearest outer ListView whose
            // template yields a ScrollViewer. The new offset is the current offset minus Delta,
            // clamped to the range 0 to ScrollableHeight: at offset 200, one notch up (delta 120)
            // gives 80, and scrolling down past the end stops at ScrollableHeight. The event is
            // marked handled only when an outer viewer was found; otherwise the inner list handles
            // it as usual.
            try
            {
                // Handling the mouse wheel event at the application level
                var mouseWheelEvent = parameter as MouseWheelEventArgs;
                if (mouseWheelEvent != null)
                {
                    ListView listView = mouseWheelEvent.Source as ListView;

                    if (listView != null)
                    {
                        // Find the parent ScrollViewer in the visual tree
                        DependencyObject parent = VisualTreeHelper.GetParent(listView);
                        while (parent != null)
                        {
                            if (parent is ListView)
                            {
                                // If the parent is found, perform the desired action
                                ListView parentListView = parent as ListView;
                                // Get the parent ScrollViewer
                                ScrollViewer parentScrollViewer = findParentScrollViewer(parentListView);

                                if (parentScrollViewer != null)
                                {
                                    // Adjust the parent ScrollViewer's vertical scroll position
                                    // Calculate the new vertical offset
                                    double scrollDelta = mouseWheelEvent.Delta; // Adjust the scroll speed here
                                    double newVerticalOffset = parentScrollViewer.VerticalOffset - scrollDelta;

                                    // Clamp the offset to valid values
                                    if (newVerticalOffset < 0)
                                        newVerticalOffset = 0;
                                    else if (newVerticalOffset > parentScrollViewer.ScrollableHeight)
                                        newVerticalOffset = parentScrollViewer.ScrollableHeight;
                                    // Set the new vertical offset for the ScrollViewer
                                    parentScrollViewer.ScrollToVerticalOffset(newVerticalOffset);
                                    mouseWheelEvent.Handled = true;
                                    break;
                                }
                            }
                            // Move up to the parent in the visual tree
                            parent = VisualTreeHelper.GetParent(parent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("childListViewScroll", ex, Log.LogLeval.ERROR, true);
            }
        }

        private ScrollViewer findParentScrollViewer(ListView listView)
        {
            // Finds the ScrollViewer only when the ListView's first visual child is a Border
            // wrapping it directly. Any other template gives null. A list with no visual children
            // yet throws inside GetChild, which is logged and also gives null, leaving the wheel
            // event unhandled.
            try
            {
                // Retrieve the first child of the ListView (the ScrollViewer is typically the first child)
                Border firstChild = VisualTreeHelper.GetChild(listView, 0) as Border;
                if (firstChild != null)
                {
                    // Check if the first child is a ScrollViewer
                    ScrollViewer scrollViewer = firstChild.Child as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        return scrollViewer;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("findParentScrollViewer", ex, Log.LogLeval.ERROR, true);
            }
            return null;
        }

        public void connectGame(bool connect)
        {
            // Dispatches on the gameId field, not on settings, so callers set gameId first when
            // closing a previous game. Several ids share one handler: the four ids sent to
            // connectACC, both FORZA ids, the three sent to connectAutoMobiPC2PC3, both X_PLANE
            // ids, both flight-simulator ids, and RFACTOR_2 with LE_MANS_ULTIMATE. The literal 53
            // selects connectSoundCard, and an id with no case does nothing.
            switch (gameId)
            {
                case (int)Common.GameList.ASSETO_CORSA:
                case (int)Common.GameList.ASETTO_CORSA_COMPETIZIONE:
                case (int)Common.GameList.ASSETTO_CORSA_EVO:
                case (int)Common.GameList.ASSETTO_CORSA_RALLY:
                    connectACC(connect);
                    break;
                case (int)Common.GameList.IRACING:
                    connectIRacing(connect);
                    break;
                case (int)Common.GameList.DIRT_RALLY_2:
                    connectDirtRally2(connect);
                    break;
                case (int)Common.GameList.F1_2020:
                    connectF12020(connect);
                    break;
                case (int)Common.GameList.F1_2021:
                    connectF12021(connect);
                    break;
                case (int)Common.GameList.F1_22:
                    connectF12022(connect);
                    break;
                case (int)Common.GameList.F1_23:
                    connectF12023(connect);
                    break;
                case (int)Common.GameList.FORZA_MOTORSPORT:
                case (int)Common.GameList.FORZA_HORIZON_5:
                    connectForza(connect);
                    break;
                case (int)Common.GameList.AMS_2:
                case (int)Common.GameList.PROJECT_CARS_2:
                case (int)Common.GameList.PROJECT_CARS_3:
                    connectAutoMobiPC2PC3(connect);
                    break;
                case (int)Common.GameList.X_PLANE_11:
                case (int)Common.GameList.X_PLANE_12:
                    connectXPlane(connect);
                    break;
                case (int)Common.GameList.MICROSOFT_FLIGHT_SIMULATOR:
                case (int)Common.GameList.MICROSOFT_FLIGHT_SIMULATOR_2024:
                    connectMSFS(connect);
                    break;
                case (int)Common.GameList.KARTKRAFT:
                    connectKartKraft(connect);
                    break;
                case 53:
                    connectSoundCard(connect);
                    break;
                case (int)Common.GameList.RFACTOR_2:
                case (int)Common.GameList.LE_MANS_ULTIMATE:
                    connectRFactor2(connect);
                    break;
                case (int)Common.GameList.DCS_WORLD:
                    connectDCS(connect);
                    break;
                case (int)Common.GameList.WRC:
                    connectWRC(connect);
                    break;
                case (int)Common.GameList.F1_24:
                    connectF12024(connect);
                    break;
                case (int)Common.GameList.WAR_THUNDER:
                    connectWarThunder(connect);
                    break;
                case (int)Common.GameList.IL_2_STURMOVIK_BATTLE_OF_STALINGRAD:
                    connectIL2Sturmovik(connect);
                    break;
                case (int)Common.GameList.RACE_ROOM:
                    connectRaceRoom(connect);
                    break;
                case (int)Common.GameList.COUNTER_STRIKE_2:
                    connectCounterStrike2(connect);
                    break;
                case (int)Common.GameList.F1_25:
                    connectF12025(connect);
                    break;
                case (int)Common.GameList.GTA_5:
                    connectGTA5(connect);
                    break;
                case (int)Common.GameList.BEAMNG_DRIVE:
                    connectBeamNgDrive(connect);
                    break;
                case (int)Common.GameList.MINECRAFT:
                    connectMinecraft(connect);
                    break;
            }
        }

        private void connectBeamNgDrive(bool connect)
        {
            // Runs initializeBeamNgDrive only when creating a new connection, then builds the
            // connection with the saved IP and port. This method has no try/catch, so an exception
            // reaches the caller, such as getListData's catch.
            if (connect)
            {
                if (beamNgDriveConnection == null)
                {
                    initializeGames.initializeBeamNgDrive();
                    beamNgDriveConnection = new BeamNgDriveConnection(Settings.Default.gameIpAddress, Settings.Default.gamePortNumber);
                    beamNgDriveConnection.receiveBeamNgData += receiveBeamNgData;
                }
            }
            else
            {
                if (beamNgDriveConnection != null)
                {
                    beamNgDriveConnection.receiveBeamNgData -= receiveBeamNgData;
                    beamNgDriveConnection.disConnect();
                    beamNgDriveConnection = null;
                }
            }
            UpdateGameConnectionStatus(connect);
        }

        private void receiveBeamNgData(BeamNGTelemetryPacket e)
        {
            // Forwards the packet to the effects and marks telemetry as received.
            effects.beamNgDriveTelemetry(e);
            TelemetryRecieved(true);
        }

        private void connectF12025(bool connect)
        {
            // Listens on the saved port. One connection raises three events, and its
            // extended-motion event uses the handler that also accepts older packet versions.
            // Handlers are unhooked before disconnecting and disposing, and there is no try/catch
            // here.
            if (connect)
            {
                if (clsF12025Connection == null)
                {
                    clsF12025Connection = new ClsF12025Connection(Settings.Default.gamePortNumber);
                    clsF12025Connection.OnCarTelemetryDataReceive += carTelemetryDataF12025;
                    clsF12025Connection.OnMotionExDataReceive += motionExTelemetryDataF120252423;
                    clsF12025Connection.OnMotionDataReceive += motionTelemetryDataF12025;
                }
            }
            else
            {
                if (clsF12025Connection != null)
                {
                    clsF12025Connection.OnCarTelemetryDataReceive -= carTelemetryDataF12025;
                    clsF12025Connection.OnMotionExDataReceive -= motionExTelemetryDataF120252423;
                    clsF12025Connection.OnMotionDataReceive -= motionTelemetryDataF12025;
                    clsF12025Connection.DisconnectUDP();
                    clsF12025Connection.Dispose();
                    clsF12025Connection = null;
                }
            }
            UpdateGameConnectionStatus(connect);
        }

        private void connectGTA5(bool connect)
        {
            try
            {
                // initializeGTA5 runs on every call, disconnects included, before anything else.
                // connect() is called before the receive handler is hooked, and closing forces a
                // garbage collection after dropping the reference.
                initializeGames.initializeGTA5();

                if (connect)
                {
                    if (gta5Connection == null)
                    {
                        gta5Connection = new GtaVConnection();
                        gta5Connection.connect();
                        gta5Connection.receiveGTAVData += gta5ConnectiOnReceiveGTA5Data;
                    }
                }
                else
                {
                    if (gta5Connection != null)
                    {
                        gta5Connection.receiveGTAVData -= gta5ConnectiOnReceiveGTA5Data;

                        gta5Connection.disConnect();
                        gta5Connection = null;
                        GC.Collect();
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectGTA5", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void carTelemetryDataF12025(F1_2025.Packets.TelemetryPacket packet)
        {
            // A null packet skips the effects but still counts as telemetry received.
            if (packet != null)
            {
                effects.carTelemetryF12025(packet);
            }
            TelemetryRecieved(true);
        }

        private void motionExTelemetryDataF120252423(F1_2025.Packets.MotionExPacket f125Packet, F1_2024.MotionEx f124Packet, F1_2023.MotionEx f123Packet)
        {
            // Three packet versions arrive in one call, and one of them is expected to be set. The
            // first non-null in the order 2025, 2024, 2023 is used, and telemetry is marked even
            // if all are null.
            if (f125Packet != null)
            {
                effects.motionExTelemetryF12025(f125Packet);
            }
            else if (f124Packet != null)
            {
                effects.motionExtraTelemetryDataF12024(f124Packet);
            }
            else if (f123Packet != null)
            {
                effects.motionExtraTelemetryDataF12023(f123Packet);
            }
            TelemetryRecieved(true);
        }

        private void motionTelemetryDataF12025(F1_2025.Packets.MotionPacket packet)
        {
            if (packet != null)
            {
                effects.motionTelemetryF12025(packet);
            }
            TelemetryRecieved(true);
        }

        private void gta5ConnectiOnReceiveGTA5Data(object data)
        {
            // Dispatches the two payload types by runtime type. Other non-null payloads still
            // count as telemetry, and null is ignored entirely.
            if (data != null)
            {
                if (data is GTAVPlayerData)
                {
                    GTAVPlayerData playerData = (GTAVPlayerData)data;
                    effects.telemetryGTA5Player(playerData);
                }
                else if (data is GTAVVehicleData)
                {
                    GTAVVehicleData vehicleData = (GTAVVehicleData)data;
                    effects.telemetryGTA5Vehicle(vehicleData);
                }
                this.TelemetryRecieved(true);
            }
        }

        private void connectCounterStrike2(bool connect)
        {
            try
            {
                // initializeCounterStrike2 runs on every connect, even when a connection already
                // exists. The connector is started before its receive handler is attached.
                if (connect)
                {
                    initializeGames.initializeCounterStrike2();
                    if (counterStrike2Connection == null)
                    {
                        counterStrike2Connection = new CounterStrike2Connector();
                        counterStrike2Connection.connect();
                        counterStrike2Connection.receiveCs2Data += counterStrike2ConnectionreceiveCs2Data;
                    }
                }
                else
                {
                    if (counterStrike2Connection != null)
                    {
                        counterStrike2Connection.receiveCs2Data -= counterStrike2ConnectionreceiveCs2Data;
                        counterStrike2Connection.disConnect();
                        counterStrike2Connection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectRaceRoom", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void counterStrike2ConnectionreceiveCs2Data(GameState e)
        {
            effects.telemetryCounterStrike2(e);
            TelemetryRecieved(true);
        }

        private void connectRaceRoom(bool connect)
        {
            try
            {
                // No initialize step: connect() runs and then the handler is attached, and on
                // close the handler is removed before disconnect.
                if (connect)
                {
                    if (raceRoomConnection == null)
                    {
                        raceRoomConnection = new RaceRoomConnection();
                        raceRoomConnection.connect();
                        raceRoomConnection.onReceiveGameData += raceRoomConnectionOnReceiveGameData;
                    }
                }
                else
                {
                    if (raceRoomConnection != null)
                    {
                        raceRoomConnection.onReceiveGameData -= raceRoomConnectionOnReceiveGameData;
                        raceRoomConnection.disConnect();
                        raceRoomConnection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectRaceRoom", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void raceRoomConnectionOnReceiveGameData(Shared data)
        {
            effects.telemtryRaceRoom(data);
            TelemetryRecieved(true);
        }


        private void connectIRacing(bool connect)
        {
            try
            {
                // Sets the global Constant.IsiRacingScreen to the requested state first, whether
                // or not a wrapper exists. Closing unhooks and disposes the wrapper.
                Constant.IsiRacingScreen = connect;
                if (connect)
                {
                    if (clsRSDKWrapper == null)
                    {
                        clsRSDKWrapper = new ClsRSDKWrapper();
                        clsRSDKWrapper.OnReciveDataFromGame += telemetryDataIRacing;
                    }
                }
                else
                {
                    if (clsRSDKWrapper != null)
                    {
                        clsRSDKWrapper.OnReciveDataFromGame -= telemetryDataIRacing;
                        clsRSDKWrapper.Dispose();
                        clsRSDKWrapper = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectIRacing", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void telemetryDataIRacing(object sender, IRacingDataEventArgs e)
        {
            // A failure in the effects code is logged per packet. The TelemetryRecieved(false)
            // call that follows leaves the flag as it was, because that method only reacts to
            // true.
            if (e != null)
            {
                try
                {
                    effects.telemetryUpdateiRacing(e.gameData, e.varHeader);
                    TelemetryRecieved(true);
                }
                catch (Exception ex)
                {
                    Log.writeLog("telemetryDataIRacing", ex, Log.LogLeval.ERROR, true);
                    TelemetryRecieved(false);
                }
            }
        }

        private void connectACC(bool connect)
        {
            // One AssettoCorsa reader serves all four ids routed here. Only physics updates drive
            // effects; the graphics and static-info events are hooked to handlers that do nothing.
            // Closing unhooks all three, stops the reader and forces a garbage collection.
            try
            {
                if (connect)
                {
                    if (assettoCorsa == null)
                    {
                        Console.WriteLine("Connecting to ACC...");
                        assettoCorsa = new AssettoCorsa();
                        assettoCorsa.PhysicsUpdated += telemetryDataACC;
                        assettoCorsa.GraphicsUpdated += telemetryGraphicsDataAcc;
                        assettoCorsa.StaticInfoUpdated += telemetryStaticDataAcc;
                        assettoCorsa.Start();
                    }
                }
                else
                {
                    if (assettoCorsa != null)
                    {
                        assettoCorsa.PhysicsUpdated -= telemetryDataACC;
                        assettoCorsa.GraphicsUpdated -= telemetryGraphicsDataAcc;
                        assettoCorsa.StaticInfoUpdated -= telemetryStaticDataAcc;
                        assettoCorsa.Stop();
                        assettoCorsa = null;
                        GC.Collect();
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectACC", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void telemetryGraphicsDataAcc(object sender, GraphicsEventArgs e)
        {
            //Do nothing
        }

        private void telemetryStaticDataAcc(object sender, StaticInfoEventArgs e)
        {
            //Do nothing
        }

        private void telemetryDataACC(object sender, PhysicsEventArgs e)
        {
            effects.telemetryDataACC(e.Physics);
            TelemetryRecieved(true);
        }

        private void connectAC(bool connect)
        {
            // Builds a car-info connection to the saved IP and port. On close, the connection's
            // timer is stopped before Disconnect(false) runs. Its packets go to the RTCarInfo
            // overload of getDataFromGame, which does not call TelemetryRecieved.
            try
            {
                if (connect)
                {
                    if (acUdpConnection == null)
                    {
                        acUdpConnection = new AcUdpConnection(Settings.Default.gameIpAddress, AcUdpConnection.ConnectionType.CarInfo, Settings.Default.gamePortNumber);
                        acUdpConnection.CarUpdate += getDataFromGame;
                        acUdpConnection.StartConnection();
                    }
                }
                else
                {
                    if (acUdpConnection != null)
                    {
                        acUdpConnection.CarUpdate -= getDataFromGame;
                        acUdpConnection.timer.Stop();
                        acUdpConnection.Disconnect(false);
                        acUdpConnection = null;
                        GC.Collect();
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectAC", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void getDataFromGame(IXLANO.Games.AssettoCorsa.AcConverter.RTCarInfo carInfo)
        {
            effects.telemetryDataAC(carInfo);
        }

        private void connectDirtRally2(bool connect)
        {
            // initializeDirtRally runs on every connect. Closing calls DisconnectUDP before
            // unhooking and disposing. Packets go to the DirtRallGameData overload of
            // getDataFromGame, which does not mark telemetry as received.
            try
            {
                if (connect)
                {
                    initializeGames.initializeDirtRally();

                    if (dirtRallyConnection == null)
                    {
                        dirtRallyConnection = new DirtRallyConnection(Settings.Default.gamePortNumber);
                        dirtRallyConnection.GetDataFromGame += getDataFromGame;
                    }
                }
                else
                {
                    if (dirtRallyConnection != null)
                    {
                        dirtRallyConnection.DisconnectUDP();
                        dirtRallyConnection.GetDataFromGame -= getDataFromGame;
                        dirtRallyConnection.Dispose();
                        dirtRallyConnection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectDirtRally2", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void connectWRC(bool connect)
        {
            // Same order as connectDirtRally2, with initializeWRC, but its handler does mark
            // telemetry as received.
            try
            {
                if (connect)
                {
                    initializeGames.initializeWRC();

                    if (wRCConnection == null)
                    {
                        wRCConnection = new WRCConnection(Settings.Default.gamePortNumber);
                        wRCConnection.GetDataFromGame += getWRCDataFromGame;
                    }
                }
                else
                {
                    if (wRCConnection != null)
                    {
                        wRCConnection.DisconnectUDP();
                        wRCConnection.GetDataFromGame -= getWRCDataFromGame;
                        wRCConnection.Dispose();
                        wRCConnection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectWRC", ex, Log.LogLeval.ERROR, true);
            }
        }
        private void getWRCDataFromGame(WRCPacket packet)
        {
            //implementEFfects
            effects.telemetryDataWRC(packet);
            TelemetryRecieved(true);
        }

        private void getDataFromGame(DirtRallGameData packet)
        {
            //implementEFfects
            effects.telemetryDirtRally2(packet);
        }

        private void connectF12020(bool connect)
        {
            // Hooks six events, but only car telemetry and motion reach the effects; the lap,
            // classification, session and car-status handlers are empty. Closing calls
            // DisconnectUDP first, then unhooks and disposes.
            try
            {
                if (connect)
                {
                    if (clsF12020Connection == null)
                    {
                        clsF12020Connection = new ClsF12020Connection(Settings.Default.gamePortNumber);
                        clsF12020Connection.OnCarTelemetryDataReceive += carTelemetryData2020;
                        clsF12020Connection.OnLapDataReceive += lapTelemetryData2020;
                        clsF12020Connection.OnMotionDataReceive += motionTelemetryData2020;
                        clsF12020Connection.OnFinalClassificationDataReceive += finalClassificationTelemetryData2020;
                        clsF12020Connection.OnSessionDataReceive += sessionTelemetryData2020;
                        clsF12020Connection.OnCarStatusDataReceive += onCarStatusTelemetryData2020;
                    }
                }
                else
                {
                    if (clsF12020Connection != null)
                    {
                        clsF12020Connection.DisconnectUDP();
                        clsF12020Connection.OnCarTelemetryDataReceive -= carTelemetryData2020;
                        clsF12020Connection.OnLapDataReceive -= lapTelemetryData2020;
                        clsF12020Connection.OnMotionDataReceive -= motionTelemetryData2020;
                        clsF12020Connection.OnFinalClassificationDataReceive -= finalClassificationTelemetryData2020;
                        clsF12020Connection.OnSessionDataReceive -= sessionTelemetryData2020;
                        clsF12020Connection.OnCarStatusDataReceive -= onCarStatusTelemetryData2020;
                        clsF12020Connection.Dispose();
                        clsF12020Connection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectF12020", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void carTelemetryData2020(Codemasters.F1_2020.TelemetryPacket packet)
        {
            effects.updateCarTelemetryF12020(packet);
            TelemetryRecieved(true);
        }

        private void lapTelemetryData2020(Codemasters.F1_2020.LapPacket packet)
        {
            //Nothing
        }
        private void motionTelemetryData2020(Codemasters.F1_2020.MotionPacket packet)
        {
            effects.motionTelemetryDataF12020(packet);
            TelemetryRecieved(true);
        }

        private void finalClassificationTelemetryData2020(Codemasters.F1_2020.FinalClassificationPacket packet)
        {

        }
        private void sessionTelemetryData2020(Codemasters.F1_2020.SessionPacket packet)
        {
        }

        private void onCarStatusTelemetryData2020(Codemasters.F1_2020.CarStatusPacket.CarStatusData packet)
        {
        }

        private void connectF12021(bool connect)
        {
            // connectF12021 and connectF12022 differ only in the connection class; both feed the
            // same two handlers, carTelemetryData20212022 and carMotionData20212022.
            try
            {
                if (connect)
                {
                    if (clsF12021Connection == null)
                    {
                        clsF12021Connection = new ClsF12021Connection(Settings.Default.gamePortNumber);
                        clsF12021Connection.OnCarTelemetryDataReceive += carTelemetryData20212022;
                        clsF12021Connection.OnMotionDataReceive += carMotionData20212022;
                    }
                }
                else
                {
                    if (clsF12021Connection != null)
                    {
                        clsF12021Connection.DisconnectUDP();
                        clsF12021Connection.OnCarTelemetryDataReceive -= carTelemetryData20212022;
                        clsF12021Connection.OnMotionDataReceive -= carMotionData20212022;
                        clsF12021Connection.Dispose();
                        clsF12021Connection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectF12021", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void connectF12022(bool connect)
        {
            try
            {
                if (connect)
                {
                    if (clsF12022Connection == null)
                    {
                        clsF12022Connection = new ClsF12022Connection(Settings.Default.gamePortNumber);
                        clsF12022Connection.OnCarTelemetryDataReceive += carTelemetryData20212022;
                        clsF12022Connection.OnMotionDataReceive += carMotionData20212022;
                    }
                }
                else
                {
                    if (clsF12022Connection != null)
                    {
                        clsF12022Connection.DisconnectUDP();
                        clsF12022Connection.OnCarTelemetryDataReceive -= carTelemetryData20212022;
                        clsF12022Connection.OnMotionDataReceive -= carMotionData20212022;
                        clsF12022Connection.Dispose();
                        clsF12022Connection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectF12022", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void carTelemetryData20212022(Codemasters.F1_2021.TelemetryPacket packet)
        {
            effects.carTelemetryData20212022(packet);
            TelemetryRecieved(true);
        }

        private void carMotionData20212022(Codemasters.F1_2021.MotionPacket packet)
        {
            effects.carMotionTelemetryDataF12021(packet);
            TelemetryRecieved(true);
        }

        private void connectF12023(bool connect)
        {
            // Hooks eight events, but only car telemetry, motion and extended motion reach the
            // effects; the other five are empty handlers.
            try
            {
                if (connect)
                {
                    if (clsF12023Connection == null)
                    {
                        clsF12023Connection = new ClsF12023Connection(Settings.Default.gamePortNumber);
                        clsF12023Connection.OnCarTelemetryDataReceive += carTelemetryDataF12023;
                        clsF12023Connection.OnParticipantsDataReceive += participantsTelemetryDAtaF12023;
                        clsF12023Connection.OnMotionDataReceive += motionTelemetryDataF12023;
                        clsF12023Connection.OnLapDataReceive += lapTelemetryDataF12023;
                        clsF12023Connection.OnFinalClassificationDataReceive += classificationTelemetryDataF12023;
                        clsF12023Connection.OnConnectStatusChanged += connectStatusTelemetryF12023;
                        clsF12023Connection.OnSessionDataReceive += sessionTelemetryDataF12023;
                        clsF12023Connection.OnMotionExDataReceive += motionExTelemetryDataF12023;
                    }
                }
                else
                {
                    if (clsF12023Connection != null)
                    {
                        clsF12023Connection.DisconnectUDP();
                        clsF12023Connection.OnCarTelemetryDataReceive -= carTelemetryDataF12023;
                        clsF12023Connection.OnParticipantsDataReceive -= participantsTelemetryDAtaF12023;
                        clsF12023Connection.OnMotionDataReceive -= motionTelemetryDataF12023;
                        clsF12023Connection.OnLapDataReceive -= lapTelemetryDataF12023;
                        clsF12023Connection.OnFinalClassificationDataReceive -= classificationTelemetryDataF12023;
                        clsF12023Connection.OnConnectStatusChanged -= connectStatusTelemetryF12023;
                        clsF12023Connection.OnSessionDataReceive -= sessionTelemetryDataF12023;
                        clsF12023Connection.OnMotionExDataReceive -= motionExTelemetryDataF12023;
                        clsF12023Connection.Dispose();
                        clsF12023Connection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectF12023", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void carTelemetryDataF12023(F1_2023.TelemetryPacket packet, Codemasters.F1_2021.TelemetryPacket packet21)
        {
            // One of the two packet forms is expected to be set. A null 2023 packet sends the
            // 2021-format one to the effects, a null 2021 packet sends the 2023 one, and if both
            // are non-null neither branch runs. Telemetry is marked received in every case that
            // does not throw.
            try
            {
                if (packet == null)
                {
                    effects.carTelemetryData20212022(packet21);
                }
                else if (packet21 == null)
                {
                    effects.carTelemetryF12023(packet);
                }
                TelemetryRecieved(true);
            }
            catch (Exception ex)
            {
                Log.writeLog("carTelemetryDataF12023", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void sessionTelemetryDataF12023(F1_2023.SessionPacket packet)
        {
        }

        private void connectStatusTelemetryF12023(bool connected)
        {
            //Nothing
        }

        private void lapTelemetryDataF12023(F1_2023.LapPacket packet)
        {
            //Nothing
        }

        private void classificationTelemetryDataF12023(F1_2023.FinalClassificationPacket packet)
        {

        }

        private void participantsTelemetryDAtaF12023(F1_2023.ParticipantPacket packet)
        {
        }

        private void motionTelemetryDataF12023(F1_2023.MotionPacket packet, Codemasters.F1_2021.MotionPacket packet21)
        {
            // A non-null 2023 packet wins. Otherwise the 2021-format packet is passed on, even if
            // it is null as well.
            if (packet != null)
            {
                effects.carMotionTelemetryDataF12023(packet);
                TelemetryRecieved(true);
                return;
            }
            else
            {
                effects.carMotionTelemetryDataF12021(packet21);
                TelemetryRecieved(true);
                return;
            }
        }

        private void motionExTelemetryDataF12023(F1_2023.MotionEx packet)
        {
            effects.motionExtraTelemetryDataF12023(packet);
            TelemetryRecieved(true);
        }
        private void connectF12024(bool connect)
        {
            // Reuses motionTelemetryDataF12023 for its motion event, so motion packets go through
            // the same 2023/2021 selection. There is no try/catch here.
            if (connect)
            {
                if (clsF12024Connection == null)
                {
                    clsF12024Connection = new ClsF12024Connection(Settings.Default.gamePortNumber);
                    clsF12024Connection.OnCarTelemetryDataReceive += carTelemetryDataF12024;
                    clsF12024Connection.OnMotionExDataReceive += motionExTelemetryDataF12024;
                    clsF12024Connection.OnMotionDataReceive += motionTelemetryDataF12023;      
                }
            }
            else
            {
                if (clsF12024Connection != null)
                {
                    clsF12024Connection.OnCarTelemetryDataReceive -= carTelemetryDataF12024;
                    clsF12024Connection.OnMotionExDataReceive -= motionExTelemetryDataF12024;
                    clsF12024Connection.OnMotionDataReceive -= motionTelemetryDataF12023;
                    clsF12024Connection.DisconnectUDP();
                    clsF12024Connection.Dispose();
                    clsF12024Connection = null;
                }
            }
            UpdateGameConnectionStatus(connect);
        }

        private void carTelemetryDataF12024(F1_2024.TelemetryPacket packet, Codemasters.F1_2021.TelemetryPacket packet21)
        {
            // A non-null 2024 packet wins; otherwise the 2021-format packet is used.
            if (packet != null)
            {
                effects.carTelemetryF12024(packet);
            }
            else
            {
                effects.carTelemetryData20212022(packet21);
            }
            TelemetryRecieved(true);
        }

        private void motionExTelemetryDataF12024(F1_2024.MotionEx packet, F1_2023.MotionEx packet23)
        {
            if (packet != null)
            {
                effects.motionExtraTelemetryDataF12024(packet);
            }
            else
            {
                effects.motionExtraTelemetryDataF12023(packet23);
            }
            TelemetryRecieved(true);
        }
        // Global variable to remember previous NumberOfEngines value
        private int previousNumOfEngines;

        private void connectAutoMobiPC2PC3(bool connect)
        {
            // One listener on the saved port serves AMS_2, PROJECT_CARS_2 and PROJECT_CARS_3.
            try
            {
                if (connect)
                {
                    if (autoPC2PC3Connection == null)
                    {
                        autoPC2PC3Connection = new ClsAutomobilistaConnection(Settings.Default.gamePortNumber);
                        autoPC2PC3Connection.GetDataFromGame += telemetryDataAutoPC2PC3;
                    }
                }
                else
                {
                    if (autoPC2PC3Connection != null)
                    {
                        autoPC2PC3Connection.DisconnectUDP();
                        autoPC2PC3Connection.GetDataFromGame -= telemetryDataAutoPC2PC3;
                        autoPC2PC3Connection.Dispose();
                        autoPC2PC3Connection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectAutoMobiPC2PC3", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void telemetryDataAutoPC2PC3(UDPTelemetryData packet)
        {
            // Marks telemetry first, then hands each packet to a new thread, so the effects work
            // for consecutive packets can overlap and finish in any order. The receiving callback
            // returns at once.
            TelemetryRecieved(true);
            Thread t1 = new Thread(() =>
            {
                effects.telemetryDataAutoPC2PC3(packet);
            });
            t1.Start();
        }

        private void connectKartKraft(bool connect)
        {
            try
            {
                if (connect)
                {
                    if (kartKraftConnection == null)
                    {
                        kartKraftConnection = new Clskartkraft(Settings.Default.gamePortNumber);
                        kartKraftConnection.OnReciveDataFromGame += telemetryDataKartKraft;
                    }
                }
                else
                {
                    if (kartKraftConnection != null)
                    {
                        kartKraftConnection.DisconnectUDP();
                        kartKraftConnection.OnReciveDataFromGame -= telemetryDataKartKraft;
                        kartKraftConnection.Dispose();
                        kartKraftConnection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectKartKraft", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void telemetryDataKartKraft(object sender, KartKraftEventArgs e)
        {
            effects.telemetryDataKartKraft(e.gameData);
            TelemetryRecieved(true);
        }

        private void connectForza(bool connect)
        {
            try
            {
                // One listener serves both FORZA ids; its constructor takes the port before the
                // IP.
                if (connect)
                {
                    if (forzaConnection == null)
                    {
                        forzaConnection = new ClsForza(Settings.Default.gamePortNumber, Settings.Default.gameIpAddress);
                        forzaConnection.OnReceiveDataFromGame += telemetryDataForza;
                    }
                }
                else
                {
                    if (forzaConnection != null)
                    {
                        forzaConnection.DisconnectUDP();
                        forzaConnection.OnReceiveDataFromGame -= telemetryDataForza;
                        forzaConnection.Dispose();
                        forzaConnection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectForza", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void telemetryDataForza(object sender, ForzatEventArgs e)
        {
            // Picks the parser by Settings.Default.currentGameId at packet time. For any other id,
            // the packet is dropped but still counts as telemetry.
            switch (Settings.Default.currentGameId)
            {
                case (int)Common.GameList.FORZA_MOTORSPORT:
                    effects.telemetryDataForza7(e.gameData);
                    break;
                case (int)Common.GameList.FORZA_HORIZON_5:
                    effects.telemetryDataForza5(e.gameData);
                    break;
            }
            this.TelemetryRecieved(true);
        }

        private void connectRFactor2(bool connect)
        {
            try
            {
                // Chooses the initializer by game id: RFACTOR_2 runs initializeRFactor2, and any
                // other id, which from connectGame means LE_MANS_ULTIMATE, runs
                // initializeLeMansUltimate. Either one runs on every connect. Start() is called
                // before the handler is attached.
                if (connect)
                {
                    if (Settings.Default.currentGameId == Common.GameList.RFACTOR_2.GetHashCode())
                    {
                        initializeGames.initializeRFactor2();
                    }
                    else
                    {
                        initializeGames.initializeLeMansUltimate();
                    }

                    if (rFactor2Connection == null)
                    {
                        rFactor2Connection = new RFactor2Connection();
                        rFactor2Connection.Start();
                        rFactor2Connection.receiveRFactor2Data += telemetryDataRFactor2;
                    }
                }
                else
                {
                    if (rFactor2Connection != null)
                    {
                        rFactor2Connection.receiveRFactor2Data -= telemetryDataRFactor2;
                        rFactor2Connection.Stop();
                        rFactor2Connection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectRFactor2", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void telemetryDataRFactor2(VehicleTelemetry vehicleTelemetry)
        {
            // Forwards to the effects only; this handler does not mark telemetry as received.
            effects.telemetryDataRFactor2(vehicleTelemetry);
        }

        private void connectDCS(bool connect)
        {
            try
            {
                // initializeDCS runs on every connect. Closing calls DisconnectUDP and unhooks,
                // but there is no Dispose call. Its handler, like telemetryDataRFactor2, does not
                // mark telemetry as received.
                if (connect)
                {
                    initializeGames.initializeDCS();
                    if (dCSConnection == null)
                    {
                        dCSConnection = new DCSConnection();
                        dCSConnection.connect();
                        dCSConnection.receiveDCSData += telemetryDataDCS;
                    }
                }
                else
                {
                    if (dCSConnection != null)
                    {
                        dCSConnection.DisconnectUDP();
                        dCSConnection.receiveDCSData -= telemetryDataDCS;
                        dCSConnection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectDCS", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void telemetryDataDCS(object sender, DCSModel e)
        {
            effects.telemetryDataDCS(e);
        }

        private void connectMSFS(bool connect)
        {
            try
            {
                // Closing unhooks, calls closeConnection and disables both the receive and
                // reconnect timers before the object is dropped.
                if (connect)
                {
                    if (mSFSConnection == null)
                    {
                        mSFSConnection = new MSFSConnection();
                        mSFSConnection.receiveMSFSData += telemetryDataMSFS;
                    }
                }
                else
                {
                    if (mSFSConnection != null)
                    {
                        mSFSConnection.receiveMSFSData -= telemetryDataMSFS;
                        mSFSConnection.closeConnection();
                        mSFSConnection.receiveDataTimer.Enabled = false;
                        mSFSConnection.reconnectTimer.Enabled = false;
                        mSFSConnection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectMSFS", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void telemetryDataMSFS(object sender, MSFSConnection.StructData e)
        {
            // When the engine count differs from the last one seen, it picks an effect mode for
            // the ENGINE effect: 1 engine gives 3, 2 gives 1, 4 gives 0, and any other count gives
            // 1, then stores the count. previousNumOfEngines starts at 0 and is shared with
            // xPlaneConnectorOnDataRefReceived. The first packet with 2 engines writes mode 1 and
            // reloads the list, and later packets with 2 engines go straight to the effects.
            if (e.NumberOfEngines != previousNumOfEngines)
            {
                switch (e.NumberOfEngines)
                {
                    case 1:
                        updateEffectSettingsBasedOnEngine(3);
                        break;
                    case 2:
                        updateEffectSettingsBasedOnEngine(1);
                        break;
                    case 4:
                        updateEffectSettingsBasedOnEngine(0);
                        break;
                    default:
                        updateEffectSettingsBasedOnEngine(1);
                        break;
                }
                previousNumOfEngines = (int)e.NumberOfEngines;
            }
            effects.telemetryDataMSFS(e);
            TelemetryRecieved(true);
        }

        /// <summary>
        /// The list reloads for the first sub-type, whatever sub-type is selected.
        /// </summary>
        private void updateEffectSettingsBasedOnEngine(int effectMode)
        {
            // Writes the mode for the ENGINE entry's subtype in the current game, then reloads. If
            // the page has no ENGINE entry, nothing is written or reloaded. Because telemetry
            // handlers call this, each engine-count change costs a database write and a full
            // rebuild of gameControl.
            var item = gameControl.Where(x => x.gameSettingId == Common.Effects.ENGINE.GetHashCode()).FirstOrDefault();
            if (item != null)
            {
                var subTypeID = item.controlSettings.FirstOrDefault().SubTypeId;
                dataBase.updateEffectMode(Settings.Default.currentGameId, item.gameSettingId, subTypeID, effectMode);
                getListData(vehicalSubTypeList.Count > 0 ? vehicalSubTypeList[0].Id : 0);
            }
        }

        private void connectSoundCard(bool connect)
        {
            // Unlike the other connect methods, it never calls UpdateGameConnectionStatus, so the
            // connection and telemetry flags keep their previous values. Its handler does not mark
            // telemetry either.
            try
            {
                if (connect)
                {
                    if (clsSoundCard == null)
                    {
                        clsSoundCard = new VirtualSoundCard(1);
                        clsSoundCard.GetSoundCardData += telemetryDataSoundCard;
                    }
                }
                else
                {
                    if (clsSoundCard != null)
                    {
                        clsSoundCard.GetSoundCardData -= telemetryDataSoundCard;
                        clsSoundCard.Dispose();
                        clsSoundCard = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("connectSoundCard", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void telemetryDataSoundCard(object sender, SoundCardEventArgs packet)
        {
            effects.telemetryDataSoundCard(16, packet.gameData);
        }

        private void connectXPlane(bool connect)
        {
            // Passes MainPage.Instance together with the saved IP and port. Closing calls
            // disconnect(true) and then forces a garbage collection.
            try
            {
                if (connect)
                {
                    if (xplaneConnection == null)
                    {
                        xplaneConnection = new XplaneConnection(MainPage.Instance, Settings.Default.gameIpAddress, Settings.Default.gamePortNumber);
                        xplaneConnection.onDataReceived += xPlaneConnectorOnDataRefReceived;
                    }
                }
                else
                {
                    if (xplaneConnection != null)
                    {
                        xplaneConnection.onDataReceived -= xPlaneConnectorOnDataRefReceived;
                        xplaneConnection.disconnect(true);
                        xplaneConnection = null;
                        GC.Collect();
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectXPlane", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void xPlaneConnectorOnDataRefReceived(RefDataSubscription refDataSubscription, EffectType effectType)
        {
            // Handle number of engines change
            if (effectType == EffectType.NUMBER_OF_ENGINES && refDataSubscription.Value != previousNumOfEngines)
            {

                switch ((int)refDataSubscription.Value)
                {
                    case 1:
                        updateEffectSettingsBasedOnEngine(3);
                        break;
                    case 2:
                        updateEffectSettingsBasedOnEngine(1);
                        break;
                    case 4:
                        updateEffectSettingsBasedOnEngine(0);
                        break;
                    default:
                        updateEffectSettingsBasedOnEngine(0);
                        break;
                }

                previousNumOfEngines = (int)refDataSubscription.Value;
            }
            effects.telemetryDataXPlane(effectType, refDataSubscription);
            TelemetryRecieved(true);
        }

        private void connectWarThunder(bool connect)
        {
            // connect() runs before the indicator and state handlers are attached, and on close
            // disconnect() runs before they are removed.
            try
            {
                if (connect)
                {
                    if (warThunderConnection == null)
                    {
                        warThunderConnection = new WarThunderConnection();
                        warThunderConnection.connect();
                        warThunderConnection.OnReciveIndicatorsDataFromGame += warThunderIndicatorData;
                        warThunderConnection.OnReciveStateDataFromGame += warThunderStateData;
                    }
                }
                else
                {
                    if (warThunderConnection != null)
                    {
                        warThunderConnection.disconnect();
                        warThunderConnection.OnReciveIndicatorsDataFromGame -= warThunderIndicatorData;
                        warThunderConnection.OnReciveStateDataFromGame -= warThunderStateData;
                        warThunderConnection = null;
                    }
                }
                UpdateGameConnectionStatus(connect);
            }
            catch (Exception ex)
            {
                Log.writeLog("connectWarThunder", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void connectIL2Sturmovik(bool connect)
        {
            // initializeIl2Staurmovik runs on every connect. Three event streams are hooked, and
            // there is no try/catch here.
            if (connect)
            {
                initializeGames.initializeIl2Staurmovik();
                if (iL2Connection == null)
                {
                    iL2Connection = new IL2Connection(Settings.Default.gamePortNumber);
                    iL2Connection.MotionDataReceived += iL2ConnectionMotionDataReceived;
                    iL2Connection.StateDataReceived += iL2ConnectionStateDataReceived;
                    iL2Connection.EventDataReceived += iL2ConnectionEventDataReceived;
                }
            }
            else
            {
                if (iL2Connection != null)
                {
                    iL2Connection.DisconnectUDP();
                    iL2Connection.MotionDataReceived -= iL2ConnectionMotionDataReceived;
                    iL2Connection.StateDataReceived -= iL2ConnectionStateDataReceived;
                    iL2Connection.EventDataReceived -= iL2ConnectionEventDataReceived;
                    iL2Connection.Dispose();
                    iL2Connection = null;
                }
            }
            UpdateGameConnectionStatus(connect);
        }

        private void iL2ConnectionStateDataReceived(StateData obj)
        {
            effects.telemetryDataIL2SturmovicState(obj);
            TelemetryRecieved(true);
        }

        private void iL2ConnectionMotionDataReceived(MotionData obj)
        {
            effects.telemetryDataIL2SturmovicMotion(obj);
            TelemetryRecieved(true);
        }

        private void iL2ConnectionEventDataReceived(object obj)
        {
            // An aircraft-name event selects the subtype whose key equals the name once spaces are
            // removed from both, so "AB 1" and "AB1" match. No match leaves the index as it was,
            // and the event still reaches the effects.
            try
            {
                var aircraft = obj as IXLANO.Games.IL_2_Sturmovik.Events.AircraftNameEvent;
                if (aircraft != null)
                {
                    var matchingVehicleKeyValue = IL2Connection.vehiclesNameIl2.Where(name => name.Key.Replace(" ", "").Equals(aircraft.name.Replace(" ", ""))).FirstOrDefault();
                    // A default pair from FirstOrDefault has a null Key, which is how a missing
                    // match shows up.
                    if (matchingVehicleKeyValue.Key != null)
                    {
                        vehicalSubTypeIndex = matchingVehicleKeyValue.Value;
                    }
                }
                effects.telemetryDataIL2SturmovicEvent(obj);
                TelemetryRecieved(true);
            }
            catch (Exception ex)
            {
                Log.writeLog("iL2ConnectionEventDataReceived", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void warThunderIndicatorData(object sender, DataEventArgs e)
        {
            // Sets the subtype index from army: "air" or "tank" give 1, and any other non-null
            // value gives 0. Then it feeds the effects. On a new vehicle type other than
            // "dummy_plane", it marks each effect from getEffectStatusFromIndicators inactive when
            // every property of its projection is null. Setting vehicleTypeChanged asks
            // warThunderStateData to repeat that check for its own effects; seeing the same type
            // again clears the flag.
            if (e.gameData != null)
            {
                Indicators indicatorData = (Indicators)e.gameData;
                if (indicatorData.army != null)
                {
                    vehicalSubTypeIndex = (indicatorData.army == "air" || indicatorData.army == "tank") ? 1 : 0;
                }
                effects.telemetryDataWarThunderIndicators(indicatorData);
                if (currenVehicleName != indicatorData.type && indicatorData.type != "dummy_plane")
                {
                    currenVehicleName = indicatorData.type;
                    foreach (ListDataClass control in gameControl)
                    {
                        var matchingEffect = getEffectStatusFromIndicators(indicatorData).FirstOrDefault(effect => control.gameSettingId == effect.Key.GetHashCode());

                        // FirstOrDefault returns the default pair when this entry has no
                        // indicator-based effect, and such entries keep their current
                        // isImageActive.
                        if (!matchingEffect.Equals(default(KeyValuePair<Common.Effects, Indicators>)))
                        {
                            var isPropertiesAreNull = matchingEffect.Value.GetType().GetProperties().All(prop => prop.GetValue(matchingEffect.Value) == null);

                            control.isImageActive = !isPropertiesAreNull;

                        }

                    }

                    vehicleTypeChanged = true;
                }
                else
                {
                    vehicleTypeChanged = false;
                }
                TelemetryRecieved(true);
            }
        }

        private void warThunderStateData(object sender, DataEventArgs e)
        {
            // Only states with valid or IAS set reach the effects. After a vehicle change, it runs
            // one availability pass over the FLAPS, LANDING_GEAR, AFTER_BURNER, STALL and G_FORCE
            // entries and clears vehicleTypeChanged. This handler does not call TelemetryRecieved.
            if (e.gameData != null)
            {
                State stateData = (State)e.gameData;
                if (stateData.valid != null || stateData.IAS != null)
                {
                    effects.telemetryDataWarThunderState(stateData);

                    if (vehicleTypeChanged)
                    {
                        foreach (ListDataClass control in gameControl)
                        {
                            var matchingEffect = getEffectStatusFromState(stateData).FirstOrDefault(effect => control.gameSettingId == effect.Key.GetHashCode());

                            if (!matchingEffect.Equals(default(KeyValuePair<Common.Effects, State>)))
                            {
                                var isPropertiesAreNull = matchingEffect.Value.GetType().GetProperties().All(prop => prop.GetValue(matchingEffect.Value) == null);
                                control.isImageActive = !isPropertiesAreNull;
                            }
                        }
                        vehicleTypeChanged = false;
                    }
                }
            }
        }

        public Dictionary<Common.Effects, Indicators> getEffectStatusFromIndicators(Indicators indicatorData)
        {
            // Projects the indicator packet to one Indicators object per effect, copying only the
            // fields that effect uses. An all-null projection therefore means none of those fields
            // arrived in this packet.
            return new Dictionary<Common.Effects, Indicators>
            {
                { Common.Effects.SPEED, new Indicators { speed = indicatorData.speed } },
                { Common.Effects.SPEED_AIR_BREAK, new Indicators { airbrake_lever = indicatorData.airbrake_lever } },
                { Common.Effects.GUN_FIRE, new Indicators {
                weapon1 = indicatorData.weapon1,
                weapon2 = indicatorData.weapon2,
                weapon3 = indicatorData.weapon3,
                weapon4 = indicatorData.weapon4,
                weapon5 = indicatorData.weapon5,
                weapon6 = indicatorData.weapon6,
                weapon7 = indicatorData.weapon7,
                weapon8 = indicatorData.weapon8
            }}
            };
        }
        public Dictionary<Common.Effects, State> getEffectStatusFromState(State stateData)
        {
            // The same projection for state fields: flaps, gear, throttle, AoA and Ny each map to
            // one effect.
            return new Dictionary<Common.Effects, State>
        {
            { Common.Effects.FLAPS, new State { flaps = stateData.flaps } },
            { Common.Effects.LANDING_GEAR, new State { gear = stateData.gear } },
            { Common.Effects.AFTER_BURNER, new State { throttle = stateData.throttle } },
            { Common.Effects.STALL, new State { AoA = stateData.AoA } },
            { Common.Effects.G_FORCE, new State { Ny = stateData.Ny }}
        };
        }

        private void launchGameClicked(Object parameter)
        {
            try
            {
                int currentGameId = Settings.Default.currentGameId;

                // Try all candidate paths until one exists
                string[] candidatePaths = getGameCandidatePaths(currentGameId);
                foreach (string candidate in candidatePaths)
                {
                    if (File.Exists(candidate))
                    {
                        ProcessStartInfo psiDirect = new ProcessStartInfo();
                        psiDirect.FileName = candidate;
                        psiDirect.UseShellExecute = true;
                        Process.Start(psiDirect);
                        return;
                    }
                }

                // Last resort: Steam URL protocol if we know the AppID
                string appId = getSteamAppId(currentGameId);
                string launchUrl = getGameLaunchUrl(currentGameId);

                if (!string.IsNullOrEmpty(launchUrl))
                {
                    ProcessStartInfo psiUrl = new ProcessStartInfo();
                    psiUrl.FileName = launchUrl;
                    psiUrl.UseShellExecute = true;
                    Process.Start(psiUrl);
                    return;
                }

                if (!string.IsNullOrEmpty(appId))
                {
                    ProcessStartInfo psiSteam = new ProcessStartInfo();
                    psiSteam.FileName = "steam://rungameid/" + appId;
                    psiSteam.UseShellExecute = true;
                    Process.Start(psiSteam);
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("launchGameClicked", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Library roots tried in this order for every game that has a folder and an executable. A
        /// library installed anywhere else is not found through this list.
        /// </summary>
        private static readonly string[] steamCommonBases = new string[]
        {
            "C:\\Program Files (x86)\\Steam\\steamapps\\common",
            "C:\\Program Files\\Steam\\steamapps\\common",
            "D:\\Steam\\steamapps\\common",
            "D:\\SteamLibrary\\steamapps\\common",
            "E:\\Steam\\steamapps\\common",
            "E:\\SteamLibrary\\steamapps\\common",
            "F:\\Steam\\steamapps\\common",
            "F:\\SteamLibrary\\steamapps\\common",
        };

        private string[] getGameCandidatePaths(int gameId)
        {
            // Map each game to common Steam folder names and executables
            string steamFolderName = null;
            string steamExecutable = null;
            List<string> extraFullPaths = new List<string>();

            switch (gameId)
            {
                case (int)Common.GameList.ASSETO_CORSA:
                    steamFolderName = "assettocorsa";
                    steamExecutable = "AssettoCorsa.exe";
                    break;
                case (int)Common.GameList.ASETTO_CORSA_COMPETIZIONE:
                    steamFolderName = "Assetto Corsa Competizione";
                    steamExecutable = "AC2-Win64-Shipping.exe";
                    break;
                case (int)Common.GameList.ASSETTO_CORSA_EVO:
                    steamFolderName = "Assetto Corsa EVO";
                    steamExecutable = "AC Evo.exe";
                    break;
                case (int)Common.GameList.ASSETTO_CORSA_RALLY:
                    steamFolderName = "Assetto Corsa Rally";
                    steamExecutable = "AssettoCorsa_Rally.exe";
                    break;
                case (int)Common.GameList.IRACING:
                    steamFolderName = "iRacing";
                    steamExecutable = @"ui\iRacingUI.exe";
                    extraFullPaths.Add("C:\\Program Files (x86)\\iRacing\\ui\\iRacingUI.exe");
                    extraFullPaths.Add("C:\\Program Files\\iRacing\\ui\\iRacingUI.exe");
                    extraFullPaths.Add("D:\\iRacing\\ui\\iRacingUI.exe");
                    extraFullPaths.Add("E:\\iRacing\\ui\\iRacingUI.exe");
                    break;
                case (int)Common.GameList.DIRT_RALLY_2:
                    steamFolderName = "DiRT Rally 2.0";
                    steamExecutable = "dirtrally2.exe";
                    break;
                case (int)Common.GameList.F1_2020:
                    steamFolderName = "F1 2020";
                    steamExecutable = "F1_2020.exe";
                    break;
                case (int)Common.GameList.F1_2021:
                    steamFolderName = "F1 2021";
                    steamExecutable = "F1_2021.exe";
                    break;
                case (int)Common.GameList.F1_22:
                    steamFolderName = "F1 22";
                    steamExecutable = "F1_22.exe";
                    break;
                case (int)Common.GameList.F1_23:
                    steamFolderName = "F1 23";
                    steamExecutable = "F1_23.exe";
                    break;
                case (int)Common.GameList.F1_24:
                    steamFolderName = "F1 24";
                    steamExecutable = "F1_24.exe";
                    break;
                case (int)Common.GameList.F1_25:
                    steamFolderName = "F1 25";
                    steamExecutable = "F1_25.exe";
                    break;
                case (int)Common.GameList.FORZA_MOTORSPORT:
                    steamFolderName = "Forza Motorsport";
                    steamExecutable = "ForzaMotorsport.exe";
                    break;
                case (int)Common.GameList.FORZA_HORIZON_5:
                    steamFolderName = "Forza Horizon 5";
                    steamExecutable = "ForzaHorizon5.exe";
                    break;
                case (int)Common.GameList.AMS_2:
                    steamFolderName = "Automobilista 2";
                    steamExecutable = "AMS2AVX.exe";
                    break;
                case (int)Common.GameList.PROJECT_CARS_2:
                    steamFolderName = "Project CARS 2";
                    steamExecutable = "pCARS2AVX.exe";
                    break;
                case (int)Common.GameList.PROJECT_CARS_3:
                    steamFolderName = "Project CARS 3";
                    steamExecutable = "pCARS3.exe";
                    break;
                case (int)Common.GameList.X_PLANE_11:
                    steamFolderName = "X-Plane 11";
                    steamExecutable = "X-Plane.exe";
                    extraFullPaths.Add("C:\\X-Plane 11\\X-Plane.exe");
                    extraFullPaths.Add("D:\\X-Plane 11\\X-Plane.exe");
                    extraFullPaths.Add("E:\\X-Plane 11\\X-Plane.exe");
                    break;
                case (int)Common.GameList.X_PLANE_12:
                    steamFolderName = "X-Plane 12";
                    steamExecutable = "X-Plane.exe";
                    extraFullPaths.Add("C:\\X-Plane 12\\X-Plane.exe");
                    extraFullPaths.Add("D:\\X-Plane 12\\X-Plane.exe");
                    extraFullPaths.Add("E:\\X-Plane 12\\X-Plane.exe");
                    break;
                case (int)Common.GameList.KARTKRAFT:
                    steamFolderName = "KartKraft";
                    steamExecutable = "KartKraft.exe";
                    break;
                case (int)Common.GameList.EURO_TRUCK_SIMULATOR_2:
                    steamFolderName = "Euro Truck Simulator 2";
                    steamExecutable = @"bin\win_x64\eurotrucks2.exe";
                    break;
                case (int)Common.GameList.AMERICAN_TRUCK_SIMULATOR:
                    steamFolderName = "American Truck Simulator";
                    steamExecutable = @"bin\win_x64\amtrucks.exe";
                    break;
                case (int)Common.GameList.RFACTOR_2:
                    steamFolderName = "rFactor 2";
                    steamExecutable = @"Bin64\rFactor2.exe";
                    break;
                case (int)Common.GameList.DCS_WORLD:
                    steamFolderName = "DCS World";
                    steamExecutable = @"bin\DCS.exe";
                    extraFullPaths.Add("C:\\Program Files\\Eagle Dynamics\\DCS World\\bin\\DCS.exe");
                    extraFullPaths.Add("D:\\DCS World\\bin\\DCS.exe");
                    extraFullPaths.Add("E:\\DCS World\\bin\\DCS.exe");
                    // OpenBeta paths are added under every root, after the three fixed paths.
                    foreach (string baseDir in steamCommonBases)
                    {
                        extraFullPaths.Add(Path.Combine(baseDir, "DCS World OpenBeta", @"bin\DCS.exe"));
                    }
                    break;
                case (int)Common.GameList.WRC:
                    steamFolderName = "EA SPORTS WRC";
                    steamExecutable = "WRC.exe";
                    break;
                case (int)Common.GameList.WAR_THUNDER:
                    steamFolderName = "War Thunder";
                    steamExecutable = "launcher.exe";
                    break;
                case (int)Common.GameList.IL_2_STURMOVIK_BATTLE_OF_STALINGRAD:
                    steamFolderName = "IL-2 Sturmovik Battle of Stalingrad";
                    steamExecutable = @"bin\game\Il-2.exe";
                    break;
                case (int)Common.GameList.RACE_ROOM:
                    steamFolderName = "RaceRoom Racing Experience";
                    steamExecutable = @"Game\RRRE64.exe";
                    break;
                case (int)Common.GameList.COUNTER_STRIKE_2:
                    steamFolderName = "Counter-Strike Global Offensive";
                    steamExecutable = @"game\bin\win64\cs2.exe";
                    break;
                case (int)Common.GameList.GTA_5:
                    steamFolderName = "Grand Theft Auto V";
                    steamExecutable = "PlayGTAV.exe";
                    break;
                case (int)Common.GameList.LE_MANS_ULTIMATE:
                    steamFolderName = "Le Mans Ultimate";
                    steamExecutable = @"Bin64\LeMansUltimate.exe";
                    break;
                case (int)Common.GameList.BEAMNG_DRIVE:
                    steamFolderName = "BeamNG.drive";
                    steamExecutable = "BeamNG.drive.exe";
                    break;
                case (int)Common.GameList.MICROSOFT_FLIGHT_SIMULATOR:
                    steamFolderName = "MicrosoftFlightSimulator";
                    steamExecutable = "FlightSimulator.exe";
                    extraFullPaths.Add("C:\\MSFS\\FlightSimulator.exe");
                    extraFullPaths.Add("D:\\MSFS\\FlightSimulator.exe");
                    extraFullPaths.Add("C:\\XboxGames\\Microsoft Flight Simulator\\Content\\FlightSimulator.exe");                                  
                    break;
                case (int)Common.GameList.MICROSOFT_FLIGHT_SIMULATOR_2024:
                    steamFolderName = "Microsoft Flight Simulator 2024";
                    steamExecutable = "FlightSimulator2024.exe";
                    extraFullPaths.Add(@"C:\MSFS2024\FlightSimulator2024.exe");
                    extraFullPaths.Add(@"D:\MSFS2024\FlightSimulator2024.exe");
                    extraFullPaths.Add(@"C:\XboxGames\Microsoft Flight Simulator 2024\Content\FlightSimulator2024.exe");
                    break;
                case (int)Common.GameList.MINECRAFT:
                    // The first launcher path is per user, under the roaming application data
                    // folder.
                    string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    extraFullPaths.Add(Path.Combine(appData, ".minecraft", "MinecraftLauncher.exe"));
                    extraFullPaths.Add("C:\\Program Files (x86)\\Minecraft Launcher\\MinecraftLauncher.exe");
                    extraFullPaths.Add("C:\\XboxGames\\Minecraft Launcher\\Content\\MinecraftLauncher.exe");
                    break;
            }

            List<string> candidates = new List<string>();

            if (steamFolderName != null && steamExecutable != null)
            {
                foreach (string baseDir in steamCommonBases)
                {
                    candidates.Add(Path.Combine(baseDir, steamFolderName, steamExecutable));
                }
            }

            // Add explicit extra full paths
            candidates.AddRange(extraFullPaths);

            return candidates.ToArray();
        }

        private string getSteamAppId(int gameId)
        {
            switch (gameId)
            {
                case (int)Common.GameList.ASSETO_CORSA: return "244210";
                case (int)Common.GameList.ASETTO_CORSA_COMPETIZIONE: return "805550";
                case (int)Common.GameList.ASSETTO_CORSA_EVO: return "3058630";
                case (int)Common.GameList.ASSETTO_CORSA_RALLY: return "3917090";
                case (int)Common.GameList.DIRT_RALLY_2: return "690790";
                case (int)Common.GameList.F1_2020: return "1080110";
                case (int)Common.GameList.F1_2021: return "1134570";
                case (int)Common.GameList.F1_22: return "1692250";
                case (int)Common.GameList.F1_23: return "2108330";
                case (int)Common.GameList.F1_24: return "2488620";
                case (int)Common.GameList.F1_25: return "3059520";
                case (int)Common.GameList.FORZA_MOTORSPORT: return "2440510";
                case (int)Common.GameList.FORZA_HORIZON_5: return "1551360";
                case (int)Common.GameList.AMS_2: return "1066890";
                case (int)Common.GameList.PROJECT_CARS_2: return "378860";
                case (int)Common.GameList.PROJECT_CARS_3: return "958400";
                case (int)Common.GameList.X_PLANE_11: return "269950";
                case (int)Common.GameList.X_PLANE_12: return "2195180";
                case (int)Common.GameList.KARTKRAFT: return "406350";
                case (int)Common.GameList.EURO_TRUCK_SIMULATOR_2: return "227300";
                case (int)Common.GameList.AMERICAN_TRUCK_SIMULATOR: return "270880";
                case (int)Common.GameList.RFACTOR_2: return "365960";
                case (int)Common.GameList.DCS_WORLD: return "223750";
                case (int)Common.GameList.WRC: return "1849250";
                case (int)Common.GameList.WAR_THUNDER: return "236390";
                case (int)Common.GameList.IL_2_STURMOVIK_BATTLE_OF_STALINGRAD: return "307960";
                case (int)Common.GameList.RACE_ROOM: return "211500";
                case (int)Common.GameList.COUNTER_STRIKE_2: return "730";
                case (int)Common.GameList.GTA_5: return "271590";
                case (int)Common.GameList.LE_MANS_ULTIMATE: return "2399420";
                case (int)Common.GameList.BEAMNG_DRIVE: return "284160";
                case (int)Common.GameList.MICROSOFT_FLIGHT_SIMULATOR: return "1250410";
                case (int)Common.GameList.MICROSOFT_FLIGHT_SIMULATOR_2024: return "2537590";
                // Games where we still prefer executable or don't want Steam automatically
                case (int)Common.GameList.IRACING: return string.Empty;
                default: return string.Empty;
            }
        }

        private string getGameLaunchUrl(int gameId)
        {
            // Prefer concrete executables over URL protocols to avoid unknown protocol handlers
            return string.Empty;
        }

        private void connectMinecraft(bool connect)
        {
            // initializeMinecraftMods runs only when a new connection is created, which then
            // listens on the saved port. There is no try/catch here.
            if (connect)
            {
                if (minecraftConnection == null)
                {
                    initializeGames.initializeMinecraftMods();
                    minecraftConnection = new MinecraftConnection(Settings.Default.gamePortNumber);
                    minecraftConnection.OnTelemetryReceived += minecraftTelemetryData;
                    Console.WriteLine("[MinecraftConnection] Connected to Minecraft telemetry...");
                }
            }
            else
            {
                if (minecraftConnection != null)
                {
                    minecraftConnection.OnTelemetryReceived -= minecraftTelemetryData;
                    minecraftConnection.DisconnectUDP();
                    minecraftConnection.Dispose();
                    minecraftConnection = null;
                }
            }
            UpdateGameConnectionStatus(connect);
        }

        private void minecraftTelemetryData(MinecraftTelemetryData data)
        {
            // Forwards the packet to the effects and marks telemetry as received.
            effects.minecraftTelemetry(data);
            TelemetryRecieved(true);
        }
        #endregion
    }


}
