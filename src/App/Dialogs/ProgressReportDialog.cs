using Dravevio.NextGenAP.Core.Factories;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;

namespace Dravevio.NextGenAP.App.Dialogs
{
    [ViewDialogExport(typeof(Core.Models.ProgressViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ProgressReportDialog : Window, Core.Interfaces.IDialogWindow, IComponentConnector
    {
        private bool _contentLoaded;

        public ProgressReportDialog()
        {
            InitializeComponent();
            ((System.Windows.Controls.Button)FindName("CancelButton")).Click += Cancel_Click;
            MouseLeftButtonDown += Window_MouseDown;
            Closing += Window_Closing;
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, RoutedEventArgs e)
        {
            DragMove();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (MessageBox.Show(this, Dravevio.Tools.Common.Localization.LocalizationManager.Instance[this, "AboutWindowClosingMessage"], Dravevio.Tools.Common.Localization.LocalizationManager.Instance[this, "AboutWindowClosingTitle"], MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
            {
                e.Cancel = true;
            }
        }

        public bool? ShowDialog<TViewModel>(TViewModel dataContext) where TViewModel : class
        {
            DataContext = dataContext;
            return base.ShowDialog();
        }

        public bool? ShowDialog<TViewModel>(TViewModel dataContext, double centerx, double centery) where TViewModel : class
        {
            Left = centerx - (Width / 2.0);
            Top = centery - (MinHeight / 2.0);

            DataContext = dataContext;
            return base.ShowDialog();
        }

        public void Show<TViewModel>(TViewModel dataContext) where TViewModel : class
        {
            DataContext = dataContext;
            base.Show();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!_contentLoaded)
            {
                _contentLoaded = true;
                Uri resourceLocator = new Uri("/Ngap.Application;component/app/dialogs/progressreport.xaml", UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }

        void Core.Interfaces.IDialogWindow.Close()
        {
            Closing -= Window_Closing;
            Close();
        }
    }
}
