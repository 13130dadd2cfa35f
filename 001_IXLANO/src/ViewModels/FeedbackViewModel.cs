/*
 * Backs a feedback form view: it holds localized labels, placeholder text and a list of rating and
 * free-text questions, and posts the answers to a feedback endpoint. The constructor loads
 * localized strings through getLabelsByLanguage, which also resets the form, and that method runs
 * again whenever CommonFunctions raises languageChanged. Question texts and choice sets arrive as
 * '@'-separated strings, which populateChoiceList, fillChoices and populateDescriptiveList split
 * into QuestionAnswer items. On send, validateForm checks name, email and product id in that
 * order. The answers are then keyed by list position as answer_one to answer_ten and posted, and
 * the response code decides which message appears and whether the form is reset and the panel
 * hidden.
 */
using BRIVODOR;
using BRIVODOR.Properties;
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Models.Api;
using IXLANO.Models.Feedback;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IXLANO.ViewModels
{
    public class FeedbackViewModel : BaseViewModel
    {
        /// <summary>
        /// Every bindable property below reads and writes straight through this model, so it has to
        /// exist before any property is touched; the constructor creates it first for that reason.
        /// </summary>
        FeedbackModel feedBackModel;
        API api;
        /// <summary>
        /// Supplies the localized strings by key and the email format check used by validateForm.
        /// </summary>
        CommonFunctions commonFunctions;


        /// <summary>
        /// These hold localized placeholder text. A field whose value equals its placeholder counts
        /// as empty in validateForm and in the focus handlers.
        /// </summary>
        public string namePlaceholder;
        public string emailPlaceholder;
        public string productIdPlaceholder;
        /// <summary>
        /// Both question strings hold several questions joined by '@'; each piece becomes one
        /// QuestionAnswer.
        /// </summary>
        public string allChoiceBasedQuestions;
        public string allDescriptiveBasedQuestions;
        /// <summary>
        /// Each choice string holds the options of one rating scale joined by '@'; fillChoices
        /// decides which question gets which scale.
        /// </summary>
        public string choicesEasyToDifficult;
        public string choicesUnsatisfiedToSatisfied;
        public string choicesPoorToExcepcional;
        public string choicesNotAtAllToRecommend;




        /// <summary>
        /// The view binds to these commands; the constructor wires each one to its private handler
        /// through RelayCommand.
        /// </summary>
        public ICommand sendButtonCommand { get; set; }
        public ICommand cancelButtonCommand { get; set; }
        public ICommand hyperLinkCommand { get; private set; }
        public ICommand gotFocusCommand { get; set; }
        public ICommand lostFocusCommand { get; set; }
        public ICommand dontShowFeedbackCommand { get; set; }



        /// <summary>
        /// used to track user experience cancel label by language
        /// </summary>
        public string cancelLabel
        {
            get { return feedBackModel.cancelLabel; }
            set
            {
                feedBackModel.cancelLabel = value;
                OnPropertyChanged("cancelLabel");
            }
        }

        /// <summary>
        /// used to track user experience send label by language
        /// </summary>
        public string sendLabel
        {
            get { return feedBackModel.sendLabel; }
            set
            {
                feedBackModel.sendLabel = value;
                OnPropertyChanged("sendLabel");
            }
        }

        /// <summary>
        /// used to track user experience heading label by language
        /// </summary>
        public string headingLabel
        {
            get { return feedBackModel.headingLabel; }
            set
            {
                feedBackModel.headingLabel = value;
                OnPropertyChanged("headingLabel");
            }
        }

        /// <summary>
        /// used to track user experience offer text label by language
        /// </summary>
        public string offerTextLabel
        {
            get { return feedBackModel.offerTextLabel; }
            set
            {
                feedBackModel.offerTextLabel = value;
                OnPropertyChanged("offerTextLabel");
            }
        }
        /// <summary>
        /// used to track user experience name
        /// </summary>
        public string name
        {
            get { return feedBackModel.name; }
            set
            {
                feedBackModel.name = value;
                OnPropertyChanged("name");
            }
        }
        /// <summary>
        /// used to track user experience email
        /// </summary>
        public string email
        {
            get { return feedBackModel.email; }
            set
            {
                feedBackModel.email = value;
                OnPropertyChanged("email");
            }
        }

        /// <summary>
        /// used to track user experience productID
        /// </summary>
        public string productId
        {
            get { return feedBackModel.productId; }
            set
            {
                feedBackModel.productId = value;
                OnPropertyChanged("productId");
            }
        }

        /// <summary>
        /// used to track dont show Feedback checkbox label by language
        /// </summary>
        public string dontShowLabel
        {
            get { return feedBackModel.dontShowLabel; }
            set
            {
                feedBackModel.dontShowLabel = value;
                OnPropertyChanged("dontShowLabel");
            }
        }

        /// <summary>
        /// used to track feedback header label by language
        /// </summary>
        public string headerLabel
        {
            get { return feedBackModel.headerLabel; }
            set
            {
                feedBackModel.headerLabel = value;
                OnPropertyChanged("headerLabel");
            }
        }






        /// <summary>
        /// used to track user experience feedback list
        /// </summary>
        public List<QuestionAnswer> qaList
        {
            // Assigning a new list raises PropertyChanged, but Clear or AddRange on the existing
            // List raises nothing. That is why resetFeedbackForm ends by assigning a freshly built
            // list.
            get { return feedBackModel.qaList; }
            set
            {
                feedBackModel.qaList = value;
                OnPropertyChanged("qaList");
            }
        }

        /// <summary>
        /// used to track user experience progressbar control visibility
        /// </summary>
        public bool progressBarVisibility
        {
            // Set to true just before the feedback request and back to false after it, on both the
            // normal path and the exception path.
            get { return feedBackModel.progressBarVisibility; }
            set
            {
                feedBackModel.progressBarVisibility = value;
                OnPropertyChanged("progressBarVisibility");
            }
        }


        /// <summary>
        /// Maps a question's position in qaList to its answer field suffix: position 0 becomes
        /// "answer_one" and position 9 becomes "answer_ten". There are ten entries, matching the
        /// ten answer fields in FeedbackApiModel.
        /// </summary>
        private List<String> numberList = new List<String>() { "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten" };

        /// <summary>
        /// Constructor
        /// </summary>
        public FeedbackViewModel()
        {
            feedBackModel = new FeedbackModel();
            api = new API();
            // resetFeedbackForm, reached through getLabelsByLanguage below, calls qaList.Clear(),
            // so a list has to be in place first.
            qaList = new List<QuestionAnswer>();
            commonFunctions = new CommonFunctions();
            // On each language change the labels reload and the form resets, which discards
            // anything the user has typed.
            CommonFunctions.languageChanged += getLabelsByLanguage;

            sendButtonCommand = new RelayCommand<object>(sendButtonClicked);
            cancelButtonCommand = new RelayCommand<object>(cancelButtonClicked);
            gotFocusCommand = new RelayCommand<Object>(gotFocus);
            lostFocusCommand = new RelayCommand<Object>(lostFous);
            dontShowFeedbackCommand = new RelayCommand<Object>(dontShowFeedbackChecked);
            hyperLinkCommand = new RelayCommand<Object>(hyperLinkClicked);


            // This has to run before the populate calls below, because it fills the '@'-separated
            // question and choice strings that they split.
            getLabelsByLanguage();

            // getLabelsByLanguage has already built the list through resetFeedbackForm; these
            // lines build it again from the same strings and replace it.
            qaList = populateChoiceList();
            qaList.AddRange(populateDescriptiveList());
        }

        private void dontShowFeedbackChecked(object parameter)
        {
            // Only a RoutedEventArgs whose OriginalSource is a CheckBox changes anything; any
            // other parameter is ignored.
            RoutedEventArgs obj = parameter as RoutedEventArgs;
            if (obj != null)
            {
                CheckBox checkBox = obj.OriginalSource as CheckBox;
                if (checkBox != null)
                {
                    // The flag is written to the in-memory settings here. In this class,
                    // Settings.Default.Save() runs only after a successful send.
                    Settings.Default.dontShowFeedback = checkBox.IsChecked.Value;
                }
            }
        }




        /// <summary>
        /// To Populate the list of rating based questions
        /// </summary>
        /// <returns></returns>
        public List<QuestionAnswer> populateChoiceList()
        {
            try
            {
                // For example, "Q1@Q2@Q3" gives three questions with ids "1", "2" and "3", and
                // question i gets its options from fillChoices(i).
                string[] questions = allChoiceBasedQuestions.Split('@');
                List<QuestionAnswer> questionsList = new List<QuestionAnswer>();
                for (int i = 0; i < questions.Length; i++)
                {
                    // fillChoices returns null for positions 7 and above; the fallback gives those
                    // questions an empty choice list.
                    List<string> choices = fillChoices(i) ?? new List<string>();
                      questionsList.Add(new QuestionAnswer()
                      {
                          questionId = (i + 1).ToString(),
                          question = questions[i],
                          choices = choices,
                          selectedAnswer = "",
                          questionType = false
                      });
                }
                return questionsList;
            }
            catch (Exception ex)
            {
                // Any exception raised while splitting or building, such as a null question
                // string, makes the method return null instead of a list.
                return null;
            }
        }

        /// <summary>
        /// open the giveaway terms and conditions page
        /// </summary>
        /// <param name="parameter"></param>

        private void hyperLinkClicked(object parameter)
        {
            // UseShellExecute lets the shell open the address with the default browser instead of
            // treating it as an executable to launch.
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://racing-gear.example/giveaway-terms-and-conditions/",
                UseShellExecute = true
            });
        }

        /// <summary>
        /// to fill choices for rating/option based question
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private List<string> fillChoices(int index)
        {
            // Positions 0 to 2 use the easy-to-difficult scale, 3 poor-to-exceptional, 4
            // unsatisfied-to-satisfied, 5 not-at-all-to-recommend, and 6 the easy-to-difficult
            // scale reversed.
            if (index < 3)
            {
                return choicesEasyToDifficult.Split('@').ToList();
            }
            else if (index == 3)
            {
                return choicesPoorToExcepcional.Split('@').ToList();
            }
            else if (index == 4)
            {
                return choicesUnsatisfiedToSatisfied.Split('@').ToList();
            }
            else if (index == 5)
            {
                return choicesNotAtAllToRecommend.Split('@').ToList();
            }
            else if (index == 6)
            {
                // Reversing flips the scale's order; for example, "A@B@C" becomes C, B, A.
                return choicesEasyToDifficult.Split('@').Reverse().ToList();
            }
            else
            {
                // The caller swaps this null for an empty list.
                return null;
            }
        }



        /// <summary>
        /// To Populate the list of descriptive based questions
        /// </summary>
        /// <returns></returns>
        private List<QuestionAnswer> populateDescriptiveList()
        {
            string[] questions = allDescriptiveBasedQuestions.Split('@');
            List<QuestionAnswer> questionsList = new List<QuestionAnswer>();
            for (int i = 0; i < questions.Length; i++)
            {
               // Ids start at "8" whatever the number of choice questions, and they are marked
               // questionType true, so sendButtonClicked reads answer rather than selectedAnswer.
               // The answer keys still come from list position, not from these ids.
               questionsList.Add(new QuestionAnswer() { questionId = (i+8).ToString(), question = questions[i], answer = "" , questionType = true });
            }
            return questionsList;
        }


        /// <summary>
        /// To make placeholder label visible
        /// </summary>
        /// <param name="parameter"></param>
        private void lostFous(object parameter)
        {
            RoutedEventArgs obj = parameter as RoutedEventArgs;
            if (obj != null)
            {
                // The handler tells the three info fields apart by the TextBox Name. Other names
                // fall through with no change.
                TextBox textBox = (TextBox)obj.OriginalSource;
                if (textBox != null)
                {
                    if (textBox.Name == "name")
                    {
                        // An empty field, or one still showing its placeholder, gets the
                        // placeholder written back into both the TextBox and the bound property,
                        // in grey.
                        if (string.IsNullOrEmpty(textBox.Text) || textBox.Text == namePlaceholder)
                        {
                            name = textBox.Text = namePlaceholder;
                            // The grey set here (ARGB 255,186,186,186) marks placeholder text;
                            // gotFocus restores black when the placeholder is cleared.
                            textBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 186, 186, 186));
                        }
                    }
                    else if (textBox.Name == "email")
                    {
                        if (string.IsNullOrEmpty(textBox.Text) || textBox.Text == emailPlaceholder)
                        {
                            email = textBox.Text = emailPlaceholder;
                            textBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 186, 186, 186));
                        }
                    }
                    else if (textBox.Name == "productID")
                    {
                        if (string.IsNullOrEmpty(textBox.Text) || textBox.Text == productIdPlaceholder)
                        {
                            productId = textBox.Text = productIdPlaceholder;
                            textBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 186, 186, 186));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To make info text box clear when focused
        /// </summary>
        /// <param name="parameter"></param>
        private void gotFocus(object parameter)
        {
            RoutedEventArgs obj = parameter as RoutedEventArgs;
            if (obj != null)
            {
                TextBox textBox = (TextBox)obj.OriginalSource;
                if (textBox != null)
                {
                    if (textBox.Name == "name")
                    {
                        // The text is cleared only while it matches the placeholder, so anything
                        // the user typed is kept when the field gains focus again.
                        if (textBox.Text == namePlaceholder)
                        {
                            textBox.Text = "";
                            textBox.Foreground = Brushes.Black;
                        }
                    }
                    else if (textBox.Name == "email")
                    {
                        if (textBox.Text == emailPlaceholder)
                        {
                            textBox.Text = "";
                            textBox.Foreground = Brushes.Black;
                        }
                    }
                    else if (textBox.Name == "productID")
                    {
                        if (textBox.Text == productIdPlaceholder)
                        {
                            textBox.Text = "";
                            textBox.Foreground = Brushes.Black;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// clear the feedback data and hide the submenu
        /// </summary>
        /// <param name="parameter"></param>

        private void cancelButtonClicked(object parameter)
        {
            // The form is reset before the panel hides, so the next time it opens it starts with
            // placeholders and unanswered questions.
            resetFeedbackForm();

            // The feedback panel is hidden only when the dashboard's view model exists.
            if (MainPage.Instance.dashboard.viewModel != null)
            {
                MainPage.Instance.dashboard.viewModel.showFeedback = false;
            }
        }

        /// <summary>
        /// clear the data in feedback form
        /// </summary>
        private void resetFeedbackForm()
        {
            // Placeholders go back in as values, so validateForm treats these fields as empty
            // until the user types.
            name = namePlaceholder;
            email = emailPlaceholder;
            productId = productIdPlaceholder;

            qaList.Clear();
            var questionsList = populateChoiceList();
            questionsList.AddRange(populateDescriptiveList());
            // Assigning the new list, rather than only clearing the old one, is what raises the
            // qaList change notification.
            qaList = questionsList;
        }

        /// <summary>
        /// To sent feedback api request when user clicked on send button
        /// </summary>
        /// <param name="parameter"></param>
        private void sendButtonClicked(object parameter)
        {
            // Nothing is sent if any required field fails validation; validateForm has already
            // shown the message by then.
            if (validateForm())
            {
                try
                {
                    // The dictionary collects every field by its API name and is then read back
                    // key by key into FeedbackApiModel.
                    Dictionary<string, string> feedBackFields = new Dictionary<string, string>()
        {
            {"name",name},{"email", email}, {"product_id", productId},{"product_version", System.Windows.Forms.Application.ProductVersion }
        };
                    // Choice questions (questionType false) contribute selectedAnswer and
                    // descriptive ones contribute answer, each keyed by position through
                    // numberList.
                    for (int i = 0; i < qaList.Count; i++)
                    {
                        if (qaList[i].questionType == false)
                        {
                            feedBackFields.Add("answer_" + numberList[i], qaList[i].selectedAnswer);
                        }
                        else
                        {
                            feedBackFields.Add("answer_" + numberList[i], qaList[i].answer);
                        }
                    }

                    if (feedBackFields != null)
                    {
                        progressBarVisibility = true;
                        // Each of the ten answer keys is looked up by name, so every key from
                        // answer_one to answer_ten must have been added by the loop above. A
                        // missing key throws, and the catch below handles it.
                        ResponseReturn response = api.sendRequest(Settings.Default.feedback, new FeedbackApiModel()
                        {
                            name = feedBackFields["name"],
                            email = feedBackFields["email"],
                            product_id = feedBackFields["product_id"],
                            product_version = feedBackFields["product_version"],
                            answer_one = feedBackFields["answer_one"],
                            answer_two = feedBackFields["answer_two"],
                            answer_three = feedBackFields["answer_three"],
                            answer_four = feedBackFields["answer_four"],
                            answer_five = feedBackFields["answer_five"],
                            answer_six = feedBackFields["answer_six"],
                            answer_seven = feedBackFields["answer_seven"],
                            answer_eight = feedBackFields["answer_eight"],
                            answer_nine = feedBackFields["answer_nine"],
                            answer_ten = feedBackFields["answer_ten"]
                        }, true);

                        // A null response shows no message, and the code below still hides the
                        // progress bar.
                        if (response != null)
                        {
                            switch (response.code)
                            {
                                // On success the server message is shown, the form resets, the
                                // panel hides and the settings are saved, which persists the
                                // don't-show choice.
                                case (int)APICodes.OK:
                                    MessageBox.Show(response.msg, "Alert", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    resetFeedbackForm();

                                    //feedback sent successfully, hide the feedback panel
                                    if (MainPage.Instance.dashboard.viewModel != null)
                                    {
                                        MainPage.Instance.dashboard.viewModel.showFeedback = false;
                                    }
                                    Settings.Default.Save();
                                    break;
                                // For these codes the server message is shown, but the form and
                                // the panel are left as they are, so the user can retry.
                                case (int)APICodes.NO_CONTENT:
                                case (int)APICodes.CUSTOM:
                                case (int)APICodes.UNPROCESSABLE_ENTITIES:
                                case (int)APICodes.PRECONDITION_FAILED:
                                case (int)APICodes.INTERNAL_SERVER_ERROR:
                                    MessageBox.Show(response.msg, "Alert", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    break;
                                // For these codes and any code not listed, a message appears only
                                // when the server sent non-empty text.
                                case (int)APICodes.NOT_FOUND:
                                case (int)APICodes.BAD_REQUEST:
                                default:
                                    if (!string.IsNullOrEmpty(response.msg))
                                    {
                                        MessageBox.Show(response.msg, "Alert", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    }
                                    break;
                            }
                        }
                    }
                    // This only runs when no exception was thrown; if the send or the dictionary
                    // lookups throw, the catch below hides the progress bar.
                    progressBarVisibility = false;
                }

                catch (Exception ex)
                {
                    // The exception is logged at error level, and the user sees no message box
                    // from this handler.
                    Log.writeLog("sendButtonClicked", ex, Log.LogLeval.ERROR, true);
                    progressBarVisibility = false;
                }
            }
        }


        /// <summary>
        /// to check if all details present properly in the appropriate form
        /// </summary>
        /// <returns></returns>
        private bool validateForm()
        {
            // Checks run in order (name, then email, then product id), and only the first failure
            // is reported.
            if (string.IsNullOrEmpty(name) || name == namePlaceholder)
            {
                MessageBox.Show("Please Enter Name.", "Alert", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            else if (string.IsNullOrEmpty(email) || email == emailPlaceholder || !commonFunctions.checkEmailFormate(email))
            {
                // For example, a value that is not the placeholder and fails the format check
                // shows "Valid E-Mail", while the untouched placeholder shows "Enter E-Mail".
                if (!commonFunctions.checkEmailFormate(email) && email != emailPlaceholder)
                {
                    MessageBox.Show("Please Enter Valid E-Mail.", "Alert", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                MessageBox.Show("Please Enter E-Mail.", "Alert", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            else if (string.IsNullOrEmpty(productId) || productId == productIdPlaceholder)
            {
                MessageBox.Show("Please Enter BRIVODOR Product ID.", "Alert", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            // Product id is only checked for presence, with no format rule.
            return true;
        }

        /// <summary>
        /// used to get language labels based language button clicked in settings page
        /// </summary>
        public void getLabelsByLanguage()
        {
            // Each string is looked up by key through CommonFunctions, so a language switch
            // reloads questions, choice scales, placeholders and labels together.
            allDescriptiveBasedQuestions = commonFunctions.getTitleFromKey("FeedbackDescriptionQuestionPara");
            allChoiceBasedQuestions = commonFunctions.getTitleFromKey("FeedbackChoiceQuestionPara");
            choicesEasyToDifficult = commonFunctions.getTitleFromKey("QuestionChoicesPara");
            choicesUnsatisfiedToSatisfied = commonFunctions.getTitleFromKey("QuestionChoicesPara1");
            choicesNotAtAllToRecommend = commonFunctions.getTitleFromKey("QuestionChoicesPara2");
            choicesPoorToExcepcional = commonFunctions.getTitleFromKey("QuestionChoicesPara3");


            // The placeholder text is also stored as the value itself, so an untouched field holds
            // the placeholder, and validateForm treats that as empty.
            name = namePlaceholder = commonFunctions.getTitleFromKey("NamePara");
            email = emailPlaceholder = commonFunctions.getTitleFromKey("EmailPara");
            productId = productIdPlaceholder = commonFunctions.getTitleFromKey("ProductIdPara");
            // The button and heading labels only raise PropertyChanged, so the view updates
            // without further work.
            cancelLabel = commonFunctions.getTitleFromKey("CancelPara");
            sendLabel = commonFunctions.getTitleFromKey("SendPara");
            headingLabel = commonFunctions.getTitleFromKey("FeedbackPara");
            dontShowLabel = commonFunctions.getTitleFromKey("DontShowFeedbackPara");
            headerLabel = commonFunctions.getTitleFromKey("FeedbackHeadingPara");

            // Resetting rebuilds the question list from the strings just loaded, so the questions
            // and choices show in the new language.
            resetFeedbackForm();
        }
    }
}
