/*
 * Plain holder for the dashboard screen's state: the selected game, category and filtered game
 * collections, seat motors, update popup text, intensity and mode settings, and many localized
 * labels. Its properties raise no change notifications, so only its ObservableCollection members
 * report anything, and they report only adds, removes and similar collection changes.
 */
using IXLANO.Models.Common;
using System.Collections.ObjectModel;

namespace IXLANO.Models.Dashboard
{
    public class DashboardModel
    {
        /// <summary>
        /// selectedGame, categoryList and filteredList are public fields rather than properties,
        /// and WPF bindings cannot target fields directly.
        /// </summary>
        public DashboadGameListModel selectedGame;
        /// <summary>
        /// Both collections start empty rather than null, so items can be added to them without
        /// creating them first.
        /// </summary>
        public ObservableCollection<CategoryItemModel> categoryList = new ObservableCollection<CategoryItemModel>();
        public ObservableCollection<DashboadGameListModel> filteredList = new ObservableCollection<DashboadGameListModel>();
        public bool popupUpdateVisibility { get; set; }
        public string popupUpdateVersionNote { get; set; }
        public string gameVersion { get; set; }
        public string searchBoxText { get; set; }
        /// <summary>
        /// sliderValue is an int and vibrationIntensity is a uint, so moving a value between them
        /// needs a cast; a negative slider value would either wrap around or throw, depending on
        /// the checked context.
        /// </summary>
        public int sliderValue { get; set; }
        public uint vibrationIntensity { get; set; }
        public string contactParagraphLabel { get; set; }
        public string lowIntensityLabel { get; set; }
        public string highIntensityLabel { get; set; }
        public string soundCardLabel { get; set; }
        public string usbModeLabel { get; set; }
        public string searchLabel { get; set; }
        public string optionsLabel { get; set; }
        public string feedbackLabel { get; set; }
        public string helpLabel { get; set; }
        public string intensityLabel { get; set; }
        public string gameLabel { get; set; }
        public string chooseGameLabel { get; set; }
        public int categoryIndex { get; set; }
        public bool progressBarVisibility { get; set; }
        public string hyperlinkLabel { get; set; }
        /// <summary>
        /// isAudioMode and isUsbMode are separate flags, and nothing here keeps them mutually
        /// exclusive.
        /// </summary>
        public bool isAudioMode { get; set; }
        public bool isUsbMode { get; set; }
        public string cancelLabel { get; set; }
        public string updateLabel { get; set; }
        public string updateAvailableLabel { get; set; }
        public string popupUpdateFirstLine { get; set; }
        public string popupUpdateSecondLine { get; set; }
        public string popupUpdateThirdLine { get; set; }
        public string gameTooltipText { get; set; }
        public bool seatStatus { get; set; }
        public string connectedLabel { get; set; }
        public string disConnectedLabel { get; set; }
        public bool canShowTooltip { get; set; }
        /// <summary>
        /// Unlike the two collections above, motors has no initializer and stays null until it is
        /// assigned.
        /// </summary>
        public ObservableCollection<SeatMotorModel> motors { get; set; }
        public bool showFeedback { get; set; }
        /// <summary>
        /// selectedGameIndex and categoryIndex are plain ints with no range check against their
        /// collections.
        /// </summary>
        public int selectedGameIndex { get; set; }

        public bool showProductSelection { get; set; }
        public bool productIsHF8Pro { get; set; }
        public string selectProductLabel { get; set; }
    }
}
