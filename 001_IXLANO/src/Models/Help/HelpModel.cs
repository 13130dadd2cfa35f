/*
 * Holds what the help panel binds to: HelpModel is a plain bag of labels and a visibility whose
 * setters raise no change notice, while each FaqsModel in faqsList raises one on every set of its
 * visibility or arrow image, so a question can open or close in place without rebuilding the list.
 */
using IXLANO.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;

namespace IXLANO.Models.Help
{
    /// <summary>
    /// Help panel state and labels.
    /// </summary>
    public class HelpModel
    {
        public Visibility helpVisibility { get; set; } = Visibility.Visible;
        public string helpLabel { get; set; }
        public string closeLabel { get; set; }
        public string leftUpperTitleLabel { get; set; }
        public string leftUpperParaLabel { get; set; }
        public string tutorailLabel { get; set; }
        public string leftBelowTitleLabel { get; set; }
        public string leftBelowParaLabel { get; set; }
        public string supportLabel { get; set; }
        public string rightParaTitleLabel { get; set; }
        public string hyperlinkLabel { get; set; }
        public ObservableCollection<FaqsModel> faqsList { get; set; }
    }

    /// <summary>
    /// One question of the FAQ list; it opens and closes in place.
    /// </summary>
    public class FaqsModel : BaseViewModel
    {
        private Visibility ControlGridVisibility;
        private string DropDownImage;

        public string question { get; set; }
        public string answer { get; set; }

        public Visibility controlGridVisibility
        {
            get { return ControlGridVisibility; }
            // Raises the notice on every set, even when the value is unchanged; question and
            // answer raise none, so a change to them after display is not announced.
            set { ControlGridVisibility = value; OnPropertyChanged(); }
        }

        public string dropDownImage
        {
            get { return DropDownImage; }
            set { DropDownImage = value; OnPropertyChanged(); }
        }
    }
}
