using IXLANO.Common;
using IXLANO.ViewModels;
using System.Windows.Controls;

namespace BRIVODOR.Views
{
    /// <summary>
    /// Interaction logic for ForgotPassword.xaml
    /// </summary>
    public partial class ForgotPassword : UserControl, ICallBack
    {
        private ICallBack callBack;
        public ForgotPasswordViewModel viewModel;

        public ForgotPassword(ICallBack callBack)
        {
            InitializeComponent();
            viewModel = new ForgotPasswordViewModel(this);
            DataContext = viewModel;
            this.callBack = callBack;
        }

        public void changePage(ScreenName screenName)
        {
            this.callBack.changePage(screenName);
        }

        /// <summary>
        /// The view model takes the text box itself as the command parameter.
        /// </summary>
        private void emailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.emailTextChangedCommand.Execute(sender);
        }
    }
}
