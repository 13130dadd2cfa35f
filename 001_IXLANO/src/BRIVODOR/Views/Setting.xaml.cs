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
    }
}
