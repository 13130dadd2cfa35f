/*
 * Describes the troubleshoot panel as a tree: TroubleshootModel holds sections and each section
 * holds check items. Only the items raise change notices, so a running check can update its title,
 * status, retry button, details and arrow while shown, whereas changes to the panel and section
 * objects are not announced.
 */
using IXLANO.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;

namespace IXLANO.Models.Troubleshoot
{
    /// <summary>
    /// Troubleshoot panel state and labels.
    /// </summary>
    public class TroubleshootModel
    {
        public Visibility troubleshootVisibility { get; set; } = Visibility.Visible;
        /// <summary>
        /// With no initializer this takes the enum's default, Visible, the same value
        /// troubleshootVisibility sets explicitly.
        /// </summary>
        public Visibility issuesFoundVisibility { get; set; }
        public string troubleshootLabel { get; set; }
        public string closeLabel { get; set; }
        public string runFullDiagnosticLabel { get; set; }
        public string issuesFoundLabel { get; set; }
        public ObservableCollection<TroubleshootSectionModel> sectionList { get; set; }
    }

    /// <summary>
    /// A titled group of checks.
    /// </summary>
    public class TroubleshootSectionModel
    {
        public string sectionTitle { get; set; }
        public ObservableCollection<TroubleshootItemModel> itemList { get; set; }
    }

    /// <summary>
    /// One check; its status ("idle", "running", "ok", "warning", "error") and details change while shown.
    /// </summary>
    public class TroubleshootItemModel : BaseViewModel
    {
        private string Title;
        private string Subtitle;
        private string Status;
        /// <summary>
        /// Also starts at Visibility's default, Visible, unlike DetailsVisibility, which starts
        /// Collapsed.
        /// </summary>
        private Visibility RetryVisibility;
        private Visibility DetailsVisibility = Visibility.Collapsed;
        private string DropDownImage = "/IXLANO;component/Images/expand.png";
        /// <summary>
        /// Starts as an empty collection, so lines can be added without assigning one first;
        /// additions are announced by the collection itself, while replacing it goes through
        /// detailsList and its OnPropertyChanged.
        /// </summary>
        private ObservableCollection<string> DetailsList = new ObservableCollection<string>();

        public string title { get { return Title; } set { Title = value; OnPropertyChanged(); } }
        public string subtitle { get { return Subtitle; } set { Subtitle = value; OnPropertyChanged(); } }
        /// <summary>
        /// Free text; nothing in this class limits it to the listed values.
        /// </summary>
        public string status { get { return Status; } set { Status = value; OnPropertyChanged(); } }
        public Visibility retryVisibility { get { return RetryVisibility; } set { RetryVisibility = value; OnPropertyChanged(); } }
        public Visibility detailsVisibility { get { return DetailsVisibility; } set { DetailsVisibility = value; OnPropertyChanged(); } }
        public string dropDownImage { get { return DropDownImage; } set { DropDownImage = value; OnPropertyChanged(); } }
        public ObservableCollection<string> detailsList { get { return DetailsList; } set { DetailsList = value; OnPropertyChanged(); } }
    }
}
