// The host's part of the shell: composes the view through MEF, shows it in a window under a bar of the shell's drive
// controls (connection, protection, writing lock of the drive stand-in, print) and answers the parameter browser request.
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Core.Lib.BaseClass;
using Core.Lib.Interface;
using Core.Lib.Localization;
using Dravevio.NextGenAP.App.ErrorHandling;
using Dravevio.NextGenAP.App.ViewModels;
using Dravevio.NextGenAP.App.Views;
using Dravevio.NextGenAP.Core.Messages.Parameters;
using Dravevio.Stubs.Drive;
using Dravevio.Tools.Common.Messaging;
using Microsoft.Practices.Prism.Commands;

namespace NextGenAP.Example
{
    /// <summary>
    /// The start: an Application and a Window that show the NextGenAP view connected to the drive stand-in.
    /// </summary>
    public partial class App : Application
    {
        private const string AppName = "NextGenAP";

        /// <summary>The shell's print page template, copied beside the executable.</summary>
        private const string PageTemplate = "PrintPage.xaml";

        private readonly DriveStandIn drive = new DriveStandIn();

        private void OnStartup(object sender, StartupEventArgs e)
        {
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            InstanceContainer.Localization = new LocalizationProvider();

            var container = new CompositionContainer(new AssemblyCatalog(typeof(MainView).Assembly));
            var view = container.GetExportedValue<IView>();
            ((IMainView)view).ShowImportBlocksButton();
            var viewModel = (MainViewModel)view.DataContext;
            viewModel.PrintCommand = new DelegateCommand(() => Print(viewModel), () => viewModel.AvailableBlocks.Any());
            Messager.Instance.Subscribe<ParameterSelectionWindowRequestMessage>(OnParameterSelectionWindowRequest);

            var connected = Toggle("Connected", on => { if (on) drive.Start(); else drive.Stop(); });
            var bar = new ToolBar
            {
                Items =
                {
                    connected,
                    Toggle("Protected", on => drive.IsProtected = on),
                    Toggle("Writing locked", on => drive.Accessibility = on ? new DriveAccessibility(true, false, "The drive is locked for writing.") : DriveAccessibility.Unlocked),
                    new Button { Content = "Print", Command = viewModel.PrintCommand }
                }
            };
            DockPanel.SetDock(bar, Dock.Top);

            var window = new Window { Title = AppName, Width = 1280, Height = 800, Content = new DockPanel { Children = { bar, view.ToUserControl() } } };
            window.Loaded += (s, args) => connected.IsChecked = true;
            view.HasFocus = true;
            view.IsActive = true;
            window.Show();
        }

        /// <summary>
        /// A toggle of the bar that calls changed with its new state.
        /// </summary>
        private static ToggleButton Toggle(string text, Action<bool> changed)
        {
            var toggle = new ToggleButton { Content = text };
            toggle.Checked += (s, e) => changed(true);
            toggle.Unchecked += (s, e) => changed(false);
            return toggle;
        }

        /// <summary>
        /// Shows the content in a small dialog with OK and Cancel; true on OK.
        /// </summary>
        private bool ShowOkCancel(string title, UIElement content)
        {
            var ok = new Button { Content = "OK", IsDefault = true };
            var dialog = new Window
            {
                Title = title,
                Owner = MainWindow,
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = new StackPanel { Margin = new Thickness(8), Children = { content, ok, new Button { Content = "Cancel", IsCancel = true } } }
            };
            ok.Click += (s, e) => dialog.DialogResult = true;
            return dialog.ShowDialog() == true;
        }

        /// <summary>
        /// The shell's parameter browser: the drive's parameters of the requested type, the current one selected;
        /// OK answers with the chosen parameter.
        /// </summary>
        private void OnParameterSelectionWindowRequest(ParameterSelectionWindowRequestMessage m)
        {
            var parameters = drive.Parameters.Keys.Where(p => p.ParameterType == m.DataType).ToList();
            var list = new ListBox { ItemsSource = parameters, DisplayMemberPath = "Name", SelectedItem = parameters.FirstOrDefault(p => p.Name == m.ParameterName) };
            if (ShowOkCancel("Parameters", list) && list.SelectedItem is DriveParameter parameter)
            {
                Messager.Instance.Publish(new DriveParameterSelectedMessage(m.Channel, m.DriveNode, parameter,
                    parameter.ParameterType == typeof(bool) ? DriveParameterType.ConstantBit : DriveParameterType.Constant, 0));
            }
        }

        /// <summary>
        /// The shell's print: the view model's content selection in a dialog, the print dialog, then each page of the view model.
        /// </summary>
        private void Print(MainViewModel viewModel)
        {
            var printDialog = new PrintDialog();
            if (!ShowOkCancel("Print", new Grid { Children = { viewModel.GetPrintContentSelection() } }) || printDialog.ShowDialog() != true)
            {
                return;
            }

            if (viewModel.ForceLandscape())
            {
                printDialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
            }

            var area = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
            var pages = viewModel.GetVisuals(area, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PageTemplate), "");
            foreach (Control page in pages)
            {
                // Lays out the page count that GetVisuals set once all pages were made.
                page.UpdateLayout();
                printDialog.PrintVisual(page, AppName);
            }
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ExceptionNotifyer.ShowNotification("Unexpected error", e.Exception, AppName, typeof(MainView).Assembly.GetVersion());
            e.Handled = true;
        }
    }
}
