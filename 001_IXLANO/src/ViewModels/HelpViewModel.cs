/*
 * Drives a help panel: the constructor reads localized strings through
 * CommonFunctions.getTitleFromKey, stores them in one HelpModel, and turns a single
 * marker-delimited FAQ text into FaqsModel items. Every bindable property reads and writes a field
 * of that HelpModel and then calls OnPropertyChanged with its own name, so the model holds all
 * state the view sees. Four relay commands handle input: two launch external targets through the
 * shell, one collapses the panel, and one expands or collapses a single FAQ entry and swaps its
 * arrow image. The HelpModel and CommonFunctions must exist before any label or list is set.
 */
using IXLANO.Common;
using IXLANO.Models.Help;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace IXLANO.ViewModels
{
    public class HelpViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing store for every bound property below; the properties keep no state of their own.
        /// </summary>
        public HelpModel helpModel;
        /// <summary>
        /// Source of localized text; both getLabelsByLanguage and setListData look up keys through
        /// it.
        /// </summary>
        public CommonFunctions commonFunctions;

        #region Icommands
        /// <summary>
        /// Set once in the constructor; the private setters keep the view from swapping a command
        /// out.
        /// </summary>
        public ICommand closeHelp { get; private set; }
        public ICommand tutorialButtonCommand { get; private set; }
        public ICommand supportButtonCommand { get; private set; }
        public ICommand controlMouseDownCommand { get; private set; }
        #endregion

        #region Constructor
        public HelpViewModel()
        {
            // Created first because the faqsList setter on the next line writes into helpModel and
            // would fail on a null model.
            this.helpModel = new HelpModel();
            this.faqsList = new ObservableCollection<FaqsModel>();
            // Must be set before getLabelsByLanguage and setListData, which both call it.
            commonFunctions = new CommonFunctions();

            this.closeHelp = new RelayCommand<object>(this.closeHelpPopupClick);
            this.tutorialButtonCommand = new RelayCommand<object>(this.tutorialButtonClicked);
            this.supportButtonCommand = new RelayCommand<object>(this.supportButtonClicked);
            // This command takes the clicked Grid itself, whose DataContext carries the FAQ item
            // to toggle.
            this.controlMouseDownCommand = new RelayCommand<System.Windows.Controls.Grid>(controlMouseDown);

            // Labels load before the FAQ list, and the hyperlinkLabel set here is what the support
            // command later opens; assigning faqsList through its property then replaces the empty
            // collection and notifies the view.
            getLabelsByLanguage();
            faqsList = setListData();
        }

        public ObservableCollection<FaqsModel> setListData()
        {
            ObservableCollection<FaqsModel> faqsCollection = new ObservableCollection<FaqsModel>();
            string modifiedValue = commonFunctions.getTitleFromKey("faqQuestionAns");
            // Numbered markers lose their number and trailing space, so '@q1 ' and '@q ' both
            // become '@q'; the @ans pass below works the same way.
            modifiedValue = Regex.Replace(modifiedValue, @"@q[0-9]+ ", "@q").Replace("@q ", "@q");
            modifiedValue = Regex.Replace(modifiedValue, @"@ans[0-9]+ ", "@ans").Replace("@ans ", "@ans");

            // Example: '@q1 What? @ans1 Yes. @q2 Why? @ans2 No.' becomes '@qWhat? @ansYes. @qWhy?
            // @ansNo.' and splits into 'What?', 'Yes. ', 'Why?', 'No.', so an answer followed by
            // another @q keeps its trailing space. An @ans marker splits only when a space
            // precedes it, and empty pieces such as the one before the first @q are dropped.
            string[] values = modifiedValue.Split(new string[] { "@q", " @ans" }, StringSplitOptions.RemoveEmptyEntries);
            // Pieces are read in pairs, question at the even index and answer at the next, so the
            // text has to yield an even count of pieces.
            for (int i = 0; i < values.Length; i += 2)
            {
                var question = values[i];
                var ans = values[i + 1];

                // Each item starts collapsed with the expand icon, which is the state
                // controlMouseDown first toggles away from.
                faqsCollection.Add(new FaqsModel()
                {
                    controlGridVisibility = Visibility.Collapsed,
                    dropDownImage = "/IXLANO;component/Images/expand.png",
                    question = question,
                    answer = ans,
                });
            }

            return faqsCollection;
        }
        #endregion

        #region Functions
        private void tutorialButtonClicked(object parameter)
        {
            // UseShellExecute lets the operating system open the web address in its default
            // handler rather than run it as a program.
            Process.Start(new ProcessStartInfo()
            {
                FileName = "https://www.youtube.com/watch?v=3wQS3jOJqwQ",
                UseShellExecute = true
            });
        }

        private void supportButtonClicked(object parameter)
        {
            // Opens whatever text the ContactusLinkPara key supplied, so that value must be
            // something the shell can open.
            Process.Start(new ProcessStartInfo
            {
                FileName = hyperlinkLabel,
                UseShellExecute = true
            });
        }

        private void closeHelpPopupClick(object parameter)
        {
            // Only hides the panel through the model property; the view model and its data stay as
            // they are.
            this.helpVisibility = Visibility.Collapsed;
        }

        public void controlMouseDown(System.Windows.Controls.Grid parameter)
        {
            // A DataContext of another type makes the cast throw; a null DataContext leaves model
            // null and the click does nothing.
            FaqsModel model = (FaqsModel)parameter.DataContext;
            if (model != null)
            {
                // Any state other than Visible, Hidden included, counts as closed and is opened.
                if (model.controlGridVisibility == Visibility.Visible)
                {
                    model.controlGridVisibility = Visibility.Collapsed;
                    model.dropDownImage = "/IXLANO;component/Images/expand.png";
                }
                else
                {
                    model.controlGridVisibility = Visibility.Visible;
                    model.dropDownImage = "/IXLANO;component/Images/expand_less.png";
                }

            }
        }

        /// <summary>
        /// setting control based on language selection
        /// </summary>
        public void getLabelsByLanguage()
        {
            // Each label is stored through its property so the view refreshes, and each key string
            // must match a key getTitleFromKey can resolve.
            this.helpLabel = commonFunctions.getTitleFromKey("HELPPara");
            this.closeLabel = commonFunctions.getTitleFromKey("ClosePara");
            this.leftUpperTitleLabel = commonFunctions.getTitleFromKey("FirstTimePara");
            this.leftUpperParaLabel = commonFunctions.getTitleFromKey("CheckOutPara");
            this.tutorailLabel = commonFunctions.getTitleFromKey("TutorialPara");
            this.leftBelowTitleLabel = commonFunctions.getTitleFromKey("NeedPara");
            this.leftBelowParaLabel = commonFunctions.getTitleFromKey("NeedTextPara");
            this.supportLabel = commonFunctions.getTitleFromKey("SupportPara");
            this.rightParaTitleLabel = commonFunctions.getTitleFromKey("FAQPara");
            this.hyperlinkLabel = commonFunctions.getTitleFromKey("ContactusLinkPara");
        }

        #endregion

        #region Properties
        /// <summary>
        /// Every property below follows this pattern: the value lives in helpModel, and the setter
        /// passes the property's own name to OnPropertyChanged, which must stay equal to the name
        /// the view binds to.
        /// </summary>
        public Visibility helpVisibility
        {
            get
            {
                return this.helpModel.helpVisibility;
            }
            set
            {
                this.helpModel.helpVisibility = value;
                OnPropertyChanged("helpVisibility");
            }
        }

        public string helpLabel
        {
            get
            {
                return this.helpModel.helpLabel;
            }
            set
            {
                this.helpModel.helpLabel = value;
                OnPropertyChanged("helpLabel");
            }
        }

        public string closeLabel
        {
            get
            {
                return this.helpModel.closeLabel;
            }
            set
            {
                this.helpModel.closeLabel = value;
                OnPropertyChanged("closeLabel");
            }
        }

        public string leftUpperTitleLabel
        {
            get
            {
                return this.helpModel.leftUpperTitleLabel;
            }
            set
            {
                this.helpModel.leftUpperTitleLabel = value;
                OnPropertyChanged("leftUpperTitleLabel");
            }
        }

        public string leftUpperParaLabel
        {
            get
            {
                return this.helpModel.leftUpperParaLabel;
            }
            set
            {
                this.helpModel.leftUpperParaLabel = value;
                OnPropertyChanged("leftUpperParaLabel");
            }
        }

        public string tutorailLabel
        {
            get
            {
                return this.helpModel.tutorailLabel;
            }
            set
            {
                this.helpModel.tutorailLabel = value;
                OnPropertyChanged("tutorailLabel");
            }
        }
        

        public string leftBelowTitleLabel
        {
            get
            {
                return this.helpModel.leftBelowTitleLabel;
            }
            set
            {
                this.helpModel.leftBelowTitleLabel = value;
                OnPropertyChanged("leftBelowTitleLabel");
            }
        }

        public string leftBelowParaLabel
        {
            get
            {
                return this.helpModel.leftBelowParaLabel;
            }
            set
            {
                this.helpModel.leftBelowParaLabel = value;
                OnPropertyChanged("leftBelowParaLabel");
            }
        }

        public string supportLabel
        {
            get
            {
                return this.helpModel.supportLabel;
            }
            set
            {
                this.helpModel.supportLabel = value;
                OnPropertyChanged("supportLabel");
            }
        }

        public string rightParaTitleLabel
        {
            get
            {
                return this.helpModel.rightParaTitleLabel;
            }
            set
            {
                this.helpModel.rightParaTitleLabel = value;
                OnPropertyChanged("rightParaTitleLabel");
            }
        }


        /// <summary>
        /// Besides any display use, this value is the target the support command opens.
        /// </summary>
        public string hyperlinkLabel
        {
            get
            {
                return this.helpModel.hyperlinkLabel;
            }
            set
            {
                this.helpModel.hyperlinkLabel = value;
                OnPropertyChanged("hyperlinkLabel");
            }
        }

        /// <summary>
        /// Replacing the list notifies the view once; adding to or removing from the existing
        /// ObservableCollection raises its own collection events instead.
        /// </summary>
        public ObservableCollection<FaqsModel> faqsList
        {
            get
            {
                return this.helpModel.faqsList;
            }
            set
            {
                this.helpModel.faqsList = value;
                OnPropertyChanged("faqsList");
            }
        }

        #endregion
    }
}
