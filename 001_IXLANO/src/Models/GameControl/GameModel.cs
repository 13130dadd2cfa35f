/*
 * Holds the game control screen's state and the bindable rows it displays. GameModel is a plain
 * holder of popup flags, localized labels, connection settings, a FlowDocument and two
 * collections: gameControl, made of ListDataClass rows, and vehicalSubTypeList, made of
 * VehicalTypeModel entries. Each ListDataClass row carries a control's name, image, grid
 * visibility, intensity and effect text, plus a list of GameSettingDetailsModel entries. Each of
 * those entries describes one setting with eight per-motor switches, intensities, an address and a
 * port. The three row types raise change notifications on every assignment; GameModel does not.
 */
using IXLANO.ViewModels;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;

namespace IXLANO.Models.GameControl
{
    /// <summary>
    /// GameModel's properties raise no change notifications, so a new value assigned here is not
    /// reported to bindings.
    /// </summary>
    public class GameModel
    {
        public string gameName { get; set; }
        public string gameImage { get; set; }
                /// <summary>
                /// The three import popups each have their own flag, and nothing here prevents more
                /// than one from being true at once.
                /// </summary>
                public bool importSettingPopupVisibility { get; set; }

        public bool importSettingValidationPopupVisibility {  get; set; }
        public bool importSettingSuceessPopupVisibility { get; set; }
        public bool gameSettingButtonVisibility { get; set; }

        public string gameDetailsLabel { get; set; }
        public string contectUsLabel { get; set; }
        public string importLabel { get; set; }
        public string exportLabel { get; set; }
        public string homeLabel { get; set; }
        public string optionsLabel { get; set; }
        public string helpLabel { get; set; }
        public string troubleshootLabel { get; set; }

        public string loadMaestroProfileLabel { get; set; }
        /// <summary>
        /// This is a bool rather than a Visibility value, so binding it to a Visibility property
        /// needs a converter, unlike ListDataClass.controlGridVisibility.
        /// </summary>
        public bool btnLoadMaestroProfileVisibility { get; set; }

        public bool vehicalSubtypeDropDownVisibility { get; set; }

        /// <summary>
        /// Both collections are created when the object is constructed, so they start empty rather
        /// than null, and they report adds and removes to bindings.
        /// </summary>
        public ObservableCollection<ListDataClass> gameControl { get; set; } = new ObservableCollection<ListDataClass>();
        public ObservableCollection<VehicalTypeModel> vehicalSubTypeList { get; set; } = new ObservableCollection<VehicalTypeModel>();

        public bool gameSettingPopupVisibility { get; set; }
        public bool actionRequiredButtonVisibility { get; set; }
        public string configureLabel { get; set; }
        public string configureButtonLabel { get; set; }
        public string enterIpLabel { get; set; }
        public string enterPortLabel { get; set; }
        public string pressToTestLabel { get; set; }
        public string importSuccessHeaderLabel { get; set; }
        public string importSuccessContentLine1 { get; set; }
        public string importSuccessContentLine2 { get; set; }
        public string importValidationHeader { get; set; }
        public string importValidationContentLine { get; set; }
        public string importHeader { get; set; }
        public string importContentLine1 { get; set; }
        public string importContentLine2 { get; set; }
        public string importContentLine3 { get; set; }
        public string okButtonLabel { get; set; }
        public string cancelLabel { get; set; }
        public string actionRequiredLabel { get; set; }
        public string gameSettingsLabel { get; set; }
        public string contactParagraphLabel { get; set; }
        public string soundCardLabel { get; set; }
        public string usbModeLabel { get; set; }
        /// <summary>
        /// ipAddress is free text and portNumber is an int with no range check, so values outside 0
        /// to 65535 pass through this class unchanged.
        /// </summary>
        public string ipAddress { get; set; }
        public int portNumber { get; set; }
        public string hyperlinkLabel { get; set; }
        public string contactLabel { get; set; }
        /// <summary>
        /// isAudioMode and isUsbMode are separate flags, and this class does not keep them mutually
        /// exclusive.
        /// </summary>
        public bool isAudioMode { get; set; }
        public bool isUsbMode { get; set; }
        /// <summary>
        /// A FlowDocument is a WPF DispatcherObject, so it must be created and used on the thread
        /// that owns it.
        /// </summary>
        public FlowDocument flowDocument { get; set; }
        public int sliderValue { get; set; }
        public string lowIntensityLabel { get; set; }
        public string highIntensityLabel { get; set; }

        /// <summary>
        /// This index is not checked against the size of vehicalSubTypeList.
        /// </summary>
        public int vehicalSubTypeIndex { get; set; }

        /// <summary>
        /// showActionRequiredPopup and actionRequiredButtonVisibility are separate flags, and
        /// neither is derived from the other here.
        /// </summary>
        public bool showActionRequiredPopup {  get; set; }


        /// <summary>
        /// This flag is independent of GameSettingDetailsModel.ConfigRequired, and nothing in this
        /// class copies one into the other.
        /// </summary>
        public bool configRequired { get; set; }
        public string configureSuccessLabel {  get; set; }

        public string configureErrorLabel { get; set; }

        public int gameId { get; set; }
        public string launchGameLabel { get; set; }

    }
    /// <summary>
    /// One game setting as a bindable object: identifiers for the game, the setting and its detail
    /// row, the control it belongs to, eight boolean motor switches, two intensities, an address
    /// and port, a description, a subtype, an effect mode and a configuration flag. Every setter
    /// stores the value and raises a notification named after the property.
    /// </summary>
    public  class GameSettingDetailsModel : BaseViewModel
    {
        private string rowHeader;
        public string RowHeader
        {
            get { return rowHeader; }
            set { rowHeader = value; OnPropertyChanged(nameof(RowHeader)); }
        }
        private string game_Name;
        public string Game_Name
        {
            get { return game_Name; }
            set { game_Name = value; OnPropertyChanged(nameof(Game_Name)); }
        }
        private string setting_name;
        public string Setting_Name
        {
            get { return setting_name; }
            set { setting_name = value; OnPropertyChanged(nameof(Setting_Name)); }
        }
        /// <summary>
        /// Game_Setting_Id and Game_SD_Id are two distinct integer identifiers, and nothing here
        /// checks them against each other.
        /// </summary>
        private int game_Setting_Id;
        public int Game_Setting_Id
        {
            get { return game_Setting_Id; }
            set { game_Setting_Id = value; OnPropertyChanged(nameof(Game_Setting_Id)); }
        }
        private int game_SD_Id;
        public int Game_SD_Id
        {
            get { return game_SD_Id; }
            set { game_SD_Id = value; OnPropertyChanged(nameof(Game_SD_Id)); }
        }
        private string controlName;
        public string ControlName
        {
            get { return controlName; }
            set { controlName = value; OnPropertyChanged(nameof(ControlName)); }
        }
        /// <summary>
        /// The eight motor flags are independent bools numbered by name from first to eighth; no
        /// array ties them together, so code that walks over the motors must name each property.
        /// </summary>
        private bool isFirstMotorOn;
        public bool IsFirstMotorOn
        {
            get { return isFirstMotorOn; }
            set { isFirstMotorOn = value; OnPropertyChanged(nameof(IsFirstMotorOn)); }
        }
        private bool isSecondMotorOn;
        public bool IsSecondMotorOn {
            get { return isSecondMotorOn; }
            set { isSecondMotorOn = value; OnPropertyChanged(nameof(IsSecondMotorOn)); }
        }
        private bool isThirdMotorOn;
        public bool IsThirdMotorOn {
            get { return isThirdMotorOn; }
            set { isThirdMotorOn = value; OnPropertyChanged(nameof(IsThirdMotorOn)); }
        }
        private bool isFourthMotorOn;
        public bool IsFourthMotorOn {
            get { return isFourthMotorOn; }
            set { isFourthMotorOn = value; OnPropertyChanged(nameof(IsFourthMotorOn)); }
        }
        private bool isFifthMotorOn;
        public bool IsFifthMotorOn { 
            get { return isFifthMotorOn; }
            set { isFifthMotorOn = value; OnPropertyChanged(nameof(IsFifthMotorOn)); }
        }
        private bool isSixethMotorOn;
        public bool IsSixethMotorOn {
            get { return isSixethMotorOn; }
            set { isSixethMotorOn = value; OnPropertyChanged(nameof(IsSixethMotorOn)); }
        }
        private bool isSeventhMotorOn;
        public bool IsSeventhMotorOn {
            get { return isSeventhMotorOn; }
            set { isSeventhMotorOn = value; OnPropertyChanged(nameof(IsSeventhMotorOn)); }
        }
        private bool isEightMotorOn;
        public bool IsEightMotorOn {
            get { return isEightMotorOn; }
            set { isEightMotorOn = value; OnPropertyChanged(nameof(IsEightMotorOn)); }
        }
        /// <summary>
        /// VibrationIntensity and Intensity are two separate ints with no range limit, and this
        /// class keeps no relation between them.
        /// </summary>
        private int vibrationIntensity;
        public int VibrationIntensity
        {
            get { return vibrationIntensity; }
            set { vibrationIntensity = value; OnPropertyChanged(nameof(VibrationIntensity)); }
        }
        /// <summary>
        /// Backing field for the lowercase value property; the two names differ only in case.
        /// </summary>
        private bool Value;
        public bool value
        {
            get { return Value; }
            // Inside this setter, value is the implicit parameter, so Value = value assigns the
            // field. nameof(value) names that parameter and yields "value", which matches the
            // property name, so bindings to value are still notified.
            set { Value = value; OnPropertyChanged(nameof(value)); }
        }
        private string ipAddress;
        public string IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; OnPropertyChanged(nameof(IpAddress)); }
        }
        /// <summary>
        /// Any integer is accepted here, with no port range check.
        /// </summary>
        private int portNumber;
        public int PortNumber
        {
            get { return portNumber; }
            set { portNumber = value; OnPropertyChanged(nameof(PortNumber)); }
        }
        private int intensity;
        public int Intensity
        {
            get { return intensity; }
            set { intensity = value; OnPropertyChanged(nameof(Intensity)); }
        }
        private string description;
        public string Description
        {
            get { return description; }
            set { description = value; OnPropertyChanged(nameof(Description)); }
        }
        private int subTypeId;
        public int SubTypeId
        {
            get { return subTypeId; }
            set { subTypeId = value; OnPropertyChanged(nameof(SubTypeId)); }
        }
        /// <summary>
        /// EffectMode is stored as a plain int, and no enumeration limits its values.
        /// </summary>
        private int effectMode;
        public int EffectMode
        {
            get { return effectMode; }
            set { effectMode = value; OnPropertyChanged(nameof(EffectMode)); }
        }
        private bool configRequired;

        public bool ConfigRequired
        {
            get { return configRequired; }
            set { configRequired = value; OnPropertyChanged(nameof(ConfigRequired)); }
        }
    }
    /// <summary>
    /// One control row in the game control list: its name, setting id, image, grid visibility,
    /// intensity, effect description and warning, toggle and active-image flags, and the settings
    /// behind it. Each public setter raises a notification under its lowercase name.
    /// </summary>
    public class ListDataClass : BaseViewModel
    {
        private string ControlName;
        private int GameSettingId;
        private string ControlImage;
        /// <summary>
        /// Starts as Collapsed, so a row's detail grid stays hidden until controlGridVisibility is
        /// set to Visible.
        /// </summary>
        private Visibility ControlGridVisibility = Visibility.Collapsed;
        private int VibrationIntensity;
        private string EffectDescription;
        private string EffectWarning;
        private bool IsToggleCheck;
        private bool IsImageActive;

        /// <summary>
        /// A private auto-property initialized to an empty list, so controlSettings is not null on
        /// a new row; because it is a List, changes to its items raise no notification.
        /// </summary>
        private List<GameSettingDetailsModel> ControlSettings { get; set; } = new List<GameSettingDetailsModel>();

        public string controlName
        {
            get { return ControlName; }
            set { ControlName = value; OnPropertyChanged("controlName"); }
        }
        public int gameSettingId
        {
            get { return GameSettingId; }
            set { GameSettingId = value; OnPropertyChanged("gameSettingId"); }
        }
        public string controlImage
        {
            get { return ControlImage; }
            set { ControlImage = value; OnPropertyChanged("controlImage"); }
        }
        public Visibility controlGridVisibility
        {
            get { return ControlGridVisibility; }
            set { ControlGridVisibility = value; OnPropertyChanged("controlGridVisibility"); }
        }
        /// <summary>
        /// isToggleCheck and isImageActive are independent, and setting one does not change the
        /// other.
        /// </summary>
        public bool isToggleCheck
        {
            get { return IsToggleCheck; }
            set { IsToggleCheck = value; OnPropertyChanged("isToggleCheck"); }
        }
        public bool isImageActive
        {
            get { return IsImageActive; }
            set { IsImageActive = value; OnPropertyChanged("isImageActive"); }
        }
        public int vibrationIntensity
        {
            get { return VibrationIntensity; }
            set { VibrationIntensity = value; OnPropertyChanged("vibrationIntensity"); }
        }
        /// <summary>
        /// Assigning a new list raises a notification, but adding to the current list does not.
        /// </summary>
        public List<GameSettingDetailsModel> controlSettings
        {
            get { return ControlSettings; }
            set { ControlSettings = value; OnPropertyChanged("controlSettings"); }
        }
        public string effectDescription
        {
            get { return EffectDescription; }
            set { EffectDescription = value; OnPropertyChanged("effectDescription"); }
        }
        public string effectWarning
        {
            get { return EffectWarning; }
            set { EffectWarning = value; OnPropertyChanged("effectWarning"); }
        }
    }
    /// <summary>
    /// A vehicle subtype choice made of an id, the owning game's id and a display value, each
    /// raising a change notification when set.
    /// </summary>
    public class VehicalTypeModel : BaseViewModel
    {
        /// <summary>
        /// These lowercase private auto-properties are the storage behind the public Id, GameId and
        /// VehicalValue.
        /// </summary>
        private int id { get; set; }
        private int gameid { get;set; }
        private string vehicalValue { get; set; }

        public int Id
        {
            get { return id; }
            set { id = value; OnPropertyChanged(nameof(Id)); }
        }
        public int GameId
        {
            get { return gameid; }
            set { gameid = value; OnPropertyChanged(nameof(GameId)); }
        }
        public string VehicalValue
        {
            get { return vehicalValue; }
            set { vehicalValue = value; OnPropertyChanged(nameof(VehicalValue)); }
        }
    }
}
