using BRIVODOR.Properties;
using IXLANO.Common;
using IXLANO.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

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
        public void refreshView()
        {
            viewModel.setSearchToInitial();
            viewModel.setSelectedMode(Properties.Settings.Default.Mode);
        }

        public void changePage(ScreenName screenName)
        {
            this.callBack.changePage(screenName);
        }

        /// <summary>
        /// The slider commands take the mouse and value-changed events themselves; the view model
        /// reads the slider from their Source.
        /// </summary>
        private void intensitySlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            viewModel.intensitySliderPreviewMouseUpCommand.Execute(e);
        }

        private void intensitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            viewModel.intensitySliderValueChangedCommand.Execute(e);
        }

        /// <summary>
        /// The filter and search commands read the bound index and search text, so they are raised
        /// after the bindings have written them.
        /// </summary>
        private void sortGameByType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.sortGameByTypeSelectionChangedCommand.Execute(sender);
        }

        private void searchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.searchBoxTextChangedCommand.Execute(sender);
        }

        private void searchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            viewModel.searchBoxGotFocusCommand.Execute(sender);
        }

        private void searchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            viewModel.searchBoxLostFocusCommand.Execute(sender);
        }

        /// <summary>
        /// A click on a game opens it; the item is already selected on mouse down, so
        /// selectedGameIndex names the clicked game.
        /// </summary>
        private void gameListViewItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            viewModel.selectedGameCommand.Execute(sender);
        }

        /// <summary>
        /// The tooltip commands take the game name's text block on entry and the mouse events on
        /// leave and move.
        /// </summary>
        private void gameName_MouseEnter(object sender, MouseEventArgs e)
        {
            viewModel.gameMouseEnterCommand.Execute(sender);
        }

        private void gameName_MouseLeave(object sender, MouseEventArgs e)
        {
            viewModel.gameMouseLeaveCommand.Execute(e);
        }

        private void gameName_MouseMove(object sender, MouseEventArgs e)
        {
            viewModel.gameMouseMoveCommand.Execute(e);
        }
    }
}
