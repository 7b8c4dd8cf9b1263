/*
 * Content control whose look comes from its XAML markup, which InitializeComponent loads in the
 * constructor before any of its elements exist.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dravevio.NextGenAP.App.Controls.Primitives
{
	/// <summary>
	/// Interaction logic for BubbleToolTip.xaml
	/// </summary>
	public partial class BubbleToolTip : ContentControl
	{
		#region Constructors

		public BubbleToolTip()
		{
			InitializeComponent();
		}

		#endregion

		#region Private Methods

		private void OnGridLoaded(object sender, RoutedEventArgs e)
		{
		}

		#endregion
	}
}
