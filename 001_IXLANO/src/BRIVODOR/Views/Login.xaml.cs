using IXLANO.Common;
using IXLANO.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BRIVODOR.Views
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : UserControl, ICallBack
    {
        private ICallBack callBack;
        public LoginViewModel viewModel;

        public Login(ICallBack callBack)
        {
            InitializeComponent();
            viewModel = new LoginViewModel(this);
            DataContext = viewModel;
            viewModel.getLabelsByLanguage();
            this.callBack = callBack;
        }

        public void changePage(ScreenName screenName)
        {
            this.callBack.changePage(screenName);
        }

        /// <summary>
        /// The view model takes the text box and the password box themselves as command parameters.
        /// </summary>
        private void emailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.emailTextChangedCommand.Execute(sender);
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.passwordChangedCommand.Execute(sender);
        }
    }
}
