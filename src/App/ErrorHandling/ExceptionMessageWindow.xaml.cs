/*
 * Code-behind for an error dialog. Its close button shuts the dialog, and closing the dialog also
 * closes the application's main window.
 */
using System;
using System.Windows;

namespace Dravevio.NextGenAP.App.ErrorHandling
{
	/// <summary>
	/// Interaction logic for ExceptionMessageWindow.xaml
	/// </summary>
	public partial class ExceptionMessageWindow : Window
	{
		public ExceptionMessageWindow()
		{
			InitializeComponent();
		}

		private void OnCloesButtonClickHandler(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// The null-conditional skips this call when no main window has been set.
			Application.Current.MainWindow?.Close();
		}
	}
}
