using BRIVODOR.Properties;
using IXLANO.Common;
using IXLANO.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BRIVODOR.Views
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class Dashboard : UserControl , ICallBack
    {
        private ICallBack callBack;
        public DashboardViewModel viewModel;
        /// <summary>
        /// The view model gets this view as its callback, so its page changes pass through
        /// changePage to the owning callback.
        /// </summary>
        public Dashboard(ICallBack callBack)
        {
            InitializeComponent();
            viewModel = new DashboardViewModel(this);
            DataContext = viewModel;
            // This is set before getApiData, so any navigation triggered there already has a
            // target.
            this.callBack = callBack;
            viewModel.progressBarVisibility = true;
            viewModel.getApiData();
            viewModel.progressBarVisibility = false;
        }
        public void getLables()
        {
            viewModel.setSearchToInitial();
            viewModel.setSelectedMode(Properties.Settings.Default.Mode);
        }

        public void changePage(ScreenName screenName)
        {
            this.callBack.changePage(screenName);
        }
    }
}
