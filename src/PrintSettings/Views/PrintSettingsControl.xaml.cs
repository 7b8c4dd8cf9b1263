using System.Runtime.CompilerServices;

namespace Dravevio.NextGenAP.App.Views.Printing
{
    /// <summary>
    /// Interaction logic for PrintSettingsControl.xaml
    /// </summary>
    public partial class PrintSettingsControl
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PrintSettingsControl()
        {
            InitializeComponent();
        }
    }
}
