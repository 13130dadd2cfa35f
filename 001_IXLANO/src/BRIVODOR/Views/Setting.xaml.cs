using IXLANO.Common;
using IXLANO.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BRIVODOR.Views
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl,ICallBack
    {
        SettingViewModel viewModel;
        private ICallBack callBack;

        public Setting(ICallBack callBack)
        {
            InitializeComponent();
            viewModel = new SettingViewModel(this);
            DataContext = viewModel;
            viewModel.getSettings();
            viewModel.getLanguages();
            viewModel.setLastSelectedLanguage();
            // This is assigned last, so getSettings, getLanguages and setLastSelectedLanguage must
            // not call changePage, because callBack is still null then.
            this.callBack = callBack;
        }
        public void changePage(ScreenName screenName)
        {
            this.callBack.changePage(screenName);
        }

        /// <summary>
        /// The view model takes the combo box and reads the bound index. Selections made while the
        /// view is being built (the list filling, the saved language being set) are not language
        /// changes, so only those after the view is loaded are passed on.
        /// </summary>
        private void selectLanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selectLanguageComboBox.IsLoaded)
            {
                viewModel.languageChangedCommand.Execute(sender);
            }
        }
    }
}
