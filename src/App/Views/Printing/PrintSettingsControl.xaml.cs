/*
 * Code-behind for the print settings view that sets the chosen print scale.
 */
namespace Dravevio.NextGenAP.App.Views.Printing
{
    /// <summary>
    /// Interaction logic for PrintSettingsControl.xaml
    /// </summary>
    public partial class PrintSettingsControl
    {
        public PrintSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The clicked button's Tag must hold a PrintingScale and DataContext must be a
        /// PrintSettingsViewModel, or the casts throw.
        /// </summary>
        private void OnScaleButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ((Dravevio.NextGenAP.App.ViewModels.Printing.PrintSettingsViewModel)DataContext).SelectedScale = (Dravevio.NextGenAP.App.ViewModels.Printing.PrintingScale)((System.Windows.FrameworkElement)sender).Tag;
        }
    }
}
