using BRIVODOR.Properties;
using IXLANO.Common;
using IXLANO.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BRIVODOR.Views
{
    /// <summary>
    /// Interaction logic for Game.xaml
    /// </summary>
    public partial class Game : UserControl,ICallBack
    {
        private ICallBack callBack;
        public GameViewModel viewModel;
        public Game(ICallBack callBack)
        {
            InitializeComponent();
            // XAML cannot turn a method name into a delegate, so the placement callback is set here.
            popupActionRequired.CustomPopupPlacementCallback = interactivePopupCustomPopupPlacementCallback;
            viewModel = new GameViewModel(this);
            DataContext = viewModel;
            this.callBack = callBack;
        }

        public void changePage(ScreenName screenName)
        {
           this.callBack.changePage(screenName);
        }

        private CustomPopupPlacement[] interactivePopupCustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            double horizontalOffset = -20;
            // -20 shifts the popup left and the target height puts its top at the image's bottom.
            // A 32-pixel-high image gives (-20, 32).
            double verticalOffset = targetSize.Height;
            return new CustomPopupPlacement[]{
                 new CustomPopupPlacement(new Point(horizontalOffset, verticalOffset), PopupPrimaryAxis.Horizontal)
                };
        }

        public void refeshView()
        {
            // The null-conditional makes this a no-op if the public viewModel field has been
            // cleared.
            viewModel?.refreshView();
        }

        /// <summary>
        /// The action-required button opens its popup on entry; on leave the view model takes the
        /// mouse event (Source is the button) and keeps the popup open when the mouse goes down into
        /// it. Leaving the popup itself passes the popup.
        /// </summary>
        private void actionRequiredButton_MouseEnter(object sender, MouseEventArgs e)
        {
            viewModel.actionRequireMouseEnterCommand.Execute(e);
        }

        private void actionRequiredButton_MouseLeave(object sender, MouseEventArgs e)
        {
            viewModel.actionRequireMouseLeaveCommand.Execute(e);
        }

        private void popupActionRequired_MouseLeave(object sender, MouseEventArgs e)
        {
            viewModel.actionRequireMouseLeaveCommand.Execute(sender);
        }

        /// <summary>
        /// The intensity slider command reads the slider from the mouse event's Source.
        /// </summary>
        private void intensitySlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            viewModel.intensitySliderPreviewMouseUpCommand.Execute(e);
        }

        /// <summary>
        /// The sub-type command reads the bound index.
        /// </summary>
        private void vehicalSubtypeDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.vehicalSubTypeSelectionChangedCommand.Execute(sender);
        }

        /// <summary>
        /// An effect row's header grid, slider and tooltip image carry the effect (ListDataClass) as
        /// DataContext; the view model takes the element itself.
        /// </summary>
        private void controlGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.controlMouseDownCommand.Execute(sender);
        }

        private void controlIntensitySlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            viewModel.controlIntensitySliderPreviewMouseUpCommand.Execute(sender);
        }

        private void effectImage_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            viewModel.effectTooltipOpeningCommand.Execute(sender);
        }

        /// <summary>
        /// The wheel over an effect's motor list scrolls the effect list; the view model reads the
        /// inner list from the event's Source.
        /// </summary>
        private void childListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            viewModel.childListViewScrollCommand.Execute(e);
        }

        /// <summary>
        /// The IP and port commands take the text boxes themselves.
        /// </summary>
        private void ipAddressTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.ipAddressTextChangedCommand.Execute(sender);
        }

        private void portNumberTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.portNumberTextChangedCommand.Execute(sender);
        }
    }
}
