/*
 * Shows a modal error window whose data context holds the header, the exception, and the
 * application's name and version.
 */
using System;

namespace Dravevio.NextGenAP.App.ErrorHandling
{
	public static class ExceptionNotifyer
	{
		public static void ShowNotification(string header, Exception error, string applicationName, string applicationVersion)
		{
			var notififyer = new ExceptionMessageWindow();
			notififyer.DataContext = new ExceptionNotifyerViewModel(header, error, applicationName, applicationVersion);
			// This call blocks until the window closes, which also closes the main window.
			notififyer.ShowDialog();
	    }
    }
}
