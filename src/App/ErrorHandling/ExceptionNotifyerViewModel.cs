using System;
using Dravevio.NextGenAP.App.Diagnostics;

namespace Dravevio.NextGenAP.App.ErrorHandling
{
	/// <summary>
	/// What the <see cref="ExceptionMessageWindow"/> shows: a header and the error report.
	/// </summary>
	public class ExceptionNotifyerViewModel
	{
		public ExceptionNotifyerViewModel(string header, Exception error, string applicationName, string applicationVersion)
		{
			Header = header;
			// Report text is built once here, so its memory and OS figures reflect this moment.
			Details = new ErrorReport(header, error, applicationName, applicationVersion).ToString();
		}

		public string Header { get; }

		public string Details { get; }
	}
}
