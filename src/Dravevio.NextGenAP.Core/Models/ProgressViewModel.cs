using System;
using System.Linq;
using System.Reflection;
using Core.Lib.Localization;
using Dravevio.NextGenAP.Core.Factories;
using Dravevio.NextGenAP.Core.Interfaces;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Microsoft.Practices.Prism.Commands;

namespace Dravevio.NextGenAP.Core.Models
{
    /// <summary>
    /// Base of the module's view models: busy state with its progress dialog, messenger, texts and logging.
    /// </summary>
    public class ProgressViewModel : ViewModelBase, IDisposable
    {
        #region Fields

        private string busyMessage;

        private bool isUserInputEnabled = true;

        private bool isCancelationEnabled;

        private IDialogWindow progressDialog;

        #endregion

        #region Properties

        /// <summary>
        /// Text of the running work, shown by the progress dialog.
        /// </summary>
        public string BusyMessage
        {
            get { return busyMessage; }
            set
            {
                busyMessage = value;
                OnPropertyChanged(nameof(BusyMessage));
            }
        }

        /// <summary>
        /// False while DisableUserInputs holds the inputs until StopAllWaits.
        /// </summary>
        public bool IsUserInputEnabled
        {
            get { return isUserInputEnabled; }
            private set
            {
                isUserInputEnabled = value;
                OnPropertyChanged(nameof(IsUserInputEnabled));
            }
        }

        /// <summary>
        /// True when the running work may be canceled (EnableCancelationProcess) until StopAllWaits.
        /// </summary>
        public bool IsCancelationEnabled
        {
            get { return isCancelationEnabled; }
            private set
            {
                isCancelationEnabled = value;
                OnPropertyChanged(nameof(IsCancelationEnabled));
            }
        }

        public DelegateCommand PrintCommand { get; set; }

        protected Messager Messager => Messager.Instance;

        protected Logger Logger => Logger.Instance;

        protected LocalizationProvider LocalizationProvider { get; } = new LocalizationProvider();

        #endregion

        #region Progress

        /// <summary>
        /// Shows the dialog exported (ViewDialogExport) for this view model's type, without blocking.
        /// </summary>
        public void ShowProgressReportDialog()
        {
            HideProgress();
            Type dialogType = FindDialogType(GetType());

            if (dialogType != null)
            {
                progressDialog = (IDialogWindow)Activator.CreateInstance(dialogType);
                progressDialog.Show(this);
            }
        }

        /// <summary>
        /// Closes the progress dialog.
        /// </summary>
        public void HideProgress()
        {
            if (progressDialog is System.Windows.Threading.DispatcherObject dialog && !dialog.CheckAccess())
            {
                dialog.Dispatcher.Invoke(HideProgress);
                return;
            }

            progressDialog?.Close();
            progressDialog = null;
        }

        /// <summary>
        /// Shows or hides the progress dialog.
        /// </summary>
        public void DisplayTestDialog(bool show)
        {
            if (show)
            {
                ShowProgressReportDialog();
            }
            else
            {
                HideProgress();
            }
        }

        /// <summary>
        /// Holds the user inputs while the work that the message names runs.
        /// </summary>
        public void DisableUserInputs(object sender, string message)
        {
            BusyMessage = message;
            IsUserInputEnabled = false;
        }

        /// <summary>
        /// Lets the user cancel the running work of the view model.
        /// </summary>
        public static void EnableCancelationProcess(ProgressViewModel viewModel)
        {
            viewModel.IsCancelationEnabled = true;
        }

        /// <summary>
        /// Ends every wait: closes the progress dialog and releases the inputs.
        /// </summary>
        public void StopAllWaits()
        {
            HideProgress();
            BusyMessage = null;
            IsCancelationEnabled = false;
            IsUserInputEnabled = true;
        }

        private static Type FindDialogType(Type viewModelType)
        {
            string coreName = typeof(ViewDialogExportAttribute).Assembly.GetName().Name;

            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic && assembly.GetReferencedAssemblies().Any(name => name.Name == coreName))
                .SelectMany(assembly => assembly.GetTypes())
                .FirstOrDefault(type => typeof(IDialogWindow).IsAssignableFrom(type)
                    && type.GetCustomAttributes<ViewDialogExportAttribute>().Any(export => export.ViewModelType.IsAssignableFrom(viewModelType)));
        }

        #endregion

        #region Texts

        /// <summary>
        /// Text of a key ("#Key" or "Key") from the registered resources.
        /// </summary>
        public string Translate(string key)
        {
            return Translator.Translate(key);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Texts by key.
        /// </summary>
        protected static class Translator
        {
            public static string Translate(string key)
            {
                return LocalizationManager.Instance[key.TrimStart('#')];
            }
        }

        /// <summary>
        /// Texts by key.
        /// </summary>
        protected static class Localization
        {
            public static string GetResource(string key)
            {
                return Translator.Translate(key);
            }
        }

        /// <summary>
        /// Keys of the file dialogs' texts.
        /// </summary>
        protected static class Tokens
        {
            public const string UnsupportedDeviceType = "UnsupportedDeviceType";
            public const string FileNotValidMessage = "FileNotValidMessage";
            public const string FileOpenErrorDialogHeader = "FileOpenErrorDialogHeader";
            public const string UnsupportedZipContentMessage = "UnsupportedZipContentMessage";
            public const string FileOpenFailErrorMessage = "FileOpenFailErrorMessage";
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Ends the waits before the view goes away.
        /// </summary>
        public virtual void Cleanup()
        {
            StopAllWaits();
        }

        /// <summary>
        /// Closes the progress dialog.
        /// </summary>
        public virtual void Dispose()
        {
            HideProgress();
        }

        #endregion
    }
}
