using System.Windows;
using System.Windows.Controls;

namespace HRR.View
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The view model gets the window name, a Localization that loads the language
            // dictionary for the current culture, and the port list.
            DataContext = new ViewModel.MainWindowViewModel("MainWindow", new ViewModel.Localization(), new Model.ComPorts());
        }
        /// <summary>
        /// Lets the view model stop its work before the window closes; a DataContext that is not
        /// MainWindowViewModel would throw here. With a chiller connected the first close is
        /// cancelled: the broker ends the program once the unit has answered the disconnect.
        /// </summary>
        private void ClosingHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var viewModel = this.DataContext as ViewModel.MainWindowViewModel;
            if (viewModel.Chiller == null || !viewModel.Chiller.Broker.ShutDown)
            {
                e.Cancel = viewModel.Chiller != null;
                viewModel.ShutDown();
            }
        }
    }
}
