using IXLANO.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace BRIVODOR.Views
{
    /// <summary>
    /// Interaction logic for Troubleshoot.xaml
    /// </summary>
    public partial class Troubleshoot : UserControl
    {
        public TroubleshootViewModel viewModel;

        /// <summary>
        /// The Game view model adds a new Troubleshoot to a Grid; it builds its own view model, and
        /// closing it collapses the control through troubleshootVisibility.
        /// </summary>
        public Troubleshoot()
        {
            InitializeComponent();
            viewModel = new TroubleshootViewModel();
            DataContext = viewModel;
        }

        /// <summary>
        /// The view model takes the clicked check row, a Grid whose DataContext is the
        /// TroubleshootItemModel, as the command parameter.
        /// </summary>
        private void itemGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.controlMouseDownCommand.Execute(sender);
        }
    }
}
