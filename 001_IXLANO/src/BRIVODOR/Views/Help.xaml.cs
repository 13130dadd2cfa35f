using IXLANO.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace BRIVODOR.Views
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : UserControl
    {
        public HelpViewModel viewModel;

        /// <summary>
        /// The Dashboard and Game view models add a new Help to a Grid; it builds its own view model,
        /// and closing it collapses the control through helpVisibility.
        /// </summary>
        public Help()
        {
            InitializeComponent();
            viewModel = new HelpViewModel();
            DataContext = viewModel;
        }

        /// <summary>
        /// The view model takes the clicked FAQ row, a Grid whose DataContext is the FaqsModel, as
        /// the command parameter.
        /// </summary>
        private void faqGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.controlMouseDownCommand.Execute(sender);
        }
    }
}
