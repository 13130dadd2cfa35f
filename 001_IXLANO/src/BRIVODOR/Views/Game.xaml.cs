using BRIVODOR.Properties;
using IXLANO.Common;
using IXLANO.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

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
            double verticalOffset = -20;
            // Point takes x first, so -20 shifts the popup left and the target height puts its top
            // at the image's bottom. A 32-pixel-high image gives (-20, 32).
            double horizontalOffset = targetSize.Height;
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[]{
                 new CustomPopupPlacement(new Point(verticalOffset, horizontalOffset), PopupPrimaryAxis.Horizontal)
                };

            return ttplaces;
        }

        public void refeshView()
        {
            // The null-conditional makes this a no-op if the public viewModel field has been
            // cleared.
            viewModel?.refreshView();
        }
    }
}
