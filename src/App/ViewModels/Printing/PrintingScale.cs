/*
 * Print scale choices numbered 0 to 4, each tagged with a Description string such as
 * PrintingFitPage.
 */
using System.ComponentModel;

namespace Dravevio.NextGenAP.App.ViewModels.Printing
{
	public enum PrintingScale
	{
		[Description( "PrintingFitPage" )]		FitPage = 0,
		[Description( "PrintingOriginalSize" )]		OriginalSize = 1,
		[Description( "Printing75" )]		_75 = 2,
		[Description( "Printing50" )]		_50 = 3,
		[Description( "Printing25" )]		_25	= 4
	};
}
