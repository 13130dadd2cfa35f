using IXLANO.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BRIVODOR.Views
{
    /// <summary>
    /// Interaction logic for Feedback.xaml
    /// </summary>
    public partial class Feedback : UserControl
    {
        public FeedbackViewModel viewModel;

        /// <summary>
        /// The Dashboard hosts this form in its feedBackForm panel, shown while showFeedback is set.
        /// </summary>
        public Feedback()
        {
            InitializeComponent();
            viewModel = new FeedbackViewModel();
            DataContext = viewModel;
        }

        /// <summary>
        /// The view model takes the focus event itself; its OriginalSource is the text box named
        /// name, email or productID whose placeholder is cleared or put back.
        /// </summary>
        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            viewModel.gotFocusCommand.Execute(e);
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            viewModel.lostFocusCommand.Execute(e);
        }

        /// <summary>
        /// The view model reads the check box from the click's OriginalSource.
        /// </summary>
        private void dontShowCheckBox_Click(object sender, RoutedEventArgs e)
        {
            viewModel.dontShowFeedbackCommand.Execute(e);
        }
    }
}
