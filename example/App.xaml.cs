// The host's part of the shell: composes the view through MEF, shows it in a window and starts the drive stand-in.
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Threading;
using Core.Lib.Interface;
using Core.Lib.Localization;
using Dravevio.NextGenAP.App.ErrorHandling;
using Dravevio.NextGenAP.App.Views;
using Dravevio.Stubs.Drive;

namespace NextGenAP.Example
{
    /// <summary>
    /// The start: an Application and a Window that show the NextGenAP view connected to the drive stand-in.
    /// </summary>
    public partial class App : Application
    {
        private const string AppName = "NextGenAP";

        private void OnStartup(object sender, StartupEventArgs e)
        {
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            InstanceContainer.Localization = new LocalizationProvider();

            var container = new CompositionContainer(new AssemblyCatalog(typeof(MainView).Assembly));
            var view = container.GetExportedValue<IView>();
            ((IMainView)view).ShowImportBlocksButton();

            var window = new Window { Title = AppName, Width = 1280, Height = 800, Content = view.ToUserControl() };
            window.Loaded += (s, args) => new DriveStandIn().Start();
            view.HasFocus = true;
            view.IsActive = true;
            window.Show();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ExceptionNotifyer.ShowNotification("Unexpected error", e.Exception, AppName, typeof(MainView).Assembly.GetVersion());
            e.Handled = true;
        }
    }
}
