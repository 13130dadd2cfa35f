/*
 * Holds the feedback form's state: labels, sender name, email, product id, a progress flag, and a
 * list of QuestionAnswer items, each a bindable question with its choices and the user's response.
 * FeedbackModel is a plain internal holder without notifications, while QuestionAnswer raises a
 * change event on every assignment.
 */
using IXLANO.ViewModels;
using System.Collections.Generic;

namespace IXLANO.Models.Feedback
{
    internal class FeedbackModel
    {
        public string cancelLabel { get; set; }
        public string sendLabel { get; set; }
        public string headingLabel { get; set; }
        public string offerTextLabel { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string productId { get; set; }
        public string dontShowLabel { get; set; }
        public string headerLabel { get; set; }
        /// <summary>
        /// qaList has no initializer and is null until assigned; because it is a List, adding or
        /// removing items raises no notification.
        /// </summary>
        public List<QuestionAnswer> qaList { get; set; }
        public bool progressBarVisibility { get; set; }
    }



    public class QuestionAnswer : BaseViewModel
    {
        private string QuestionId;
        private string Question;
        /// <summary>
        /// answer and selectedAnswer are separate properties, and this class does not keep them in
        /// sync with each other or with choices.
        /// </summary>
        private List<string> Choices;
        private string SelectedAnswer;
        private string Answer;
        /// <summary>
        /// questionType is a bool, so it can distinguish only two kinds of question.
        /// </summary>
        private bool QuestionType;

        public string questionId
        {
            get { return QuestionId; }
            set { QuestionId = value; OnPropertyChanged("questionId"); }
        }
        public string question
        {
            get { return Question; }
            set { Question = value; OnPropertyChanged("question"); }
        }
        public List<string> choices
        {
            get { return Choices; }
            set { Choices = value; OnPropertyChanged("choices"); }
        }
        public string selectedAnswer
        {
            get { return SelectedAnswer; }
            set { SelectedAnswer = value; OnPropertyChanged("selectedAnswer"); }
        }
        public string answer
        {
            get { return Answer; }
            set { Answer = value; OnPropertyChanged("answer"); }
        }
        public bool questionType
        {
            get { return QuestionType; }
            set { QuestionType = value; OnPropertyChanged("questionType"); }
        }
    }
}
