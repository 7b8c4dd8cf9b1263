// Stand-in for the shell's SDK (Core.Lib.* and Core.Utils): the interfaces a module implements for the shell,
// its event args, localization provider, drive access description, drive properties, print page data and helpers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Core.Lib.Events;
using Dravevio.Tools.Common.Localization;

namespace Core.Lib.Interface
{
    /// <summary>
    /// A module's view that the shell hosts (exported through MEF).
    /// </summary>
    public interface IView
    {
        event EventHandler<ContentActiveEventArgs> ActivityChanged;

        Func<object> Dispose { get; set; }

        object DataContext { get; set; }

        bool HasFocus { get; set; }

        bool IsActive { get; set; }

        string ModuleName { get; set; }

        Func<object> ReconnectDataSource { get; set; }

        UserControl ToUserControl();
    }

    /// <summary>
    /// The module's main view: actions the shell's menu calls.
    /// </summary>
    public interface IMainView
    {
        void ShowImportBlocksButton();

        void SaveFile();
    }

    /// <summary>
    /// Content the shell can print.
    /// </summary>
    public interface IPrintable
    {
        List<Visual> GetVisuals(Size printableArea, string templateFile, string customData);

        bool ForceLandscape();
    }

    /// <summary>
    /// Printable content with a selection control.
    /// </summary>
    public interface IPrintableContentSelection
    {
        bool HasContentSelection { get; set; }

        UserControl GetPrintContentSelection();
    }

    /// <summary>
    /// Printable content that asks the user before and while printing.
    /// </summary>
    public interface IPrintableUserParameters
    {
        bool HasPrePrintNotification { get; set; }

        bool ShowPreNotificationMessage();

        UserControl GetPrintProgressControl();
    }
}

namespace Core.Lib.Events
{
    /// <summary>
    /// A view became active or inactive.
    /// </summary>
    public class ContentActiveEventArgs : EventArgs
    {
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// The shell's language changes.
    /// </summary>
    public class LanguageChangedEventArgs : EventArgs
    {
    }
}

namespace Core.Lib.Localization
{
    /// <summary>
    /// The shell's localization: texts by key, and the language change event.
    /// </summary>
    public class LocalizationProvider
    {
        public event EventHandler<LanguageChangedEventArgs> LanguageChanging;

        public string GetTranslation(object owner, string key)
        {
            return LocalizationManager.Instance[owner, key];
        }

        public string GetString(string key)
        {
            return LocalizationManager.Instance[key];
        }
    }

    /// <summary>
    /// The shell's shared instances (null when no shell set them).
    /// </summary>
    public static class InstanceContainer
    {
        public static LocalizationProvider Localization { get; set; }
    }
}

namespace Core.Lib.BaseClass
{
    /// <summary>
    /// What access the drive grants: accessible at all, writable, and a text why not.
    /// </summary>
    public class DriveAccessibility
    {
        public static readonly DriveAccessibility Unlocked = new DriveAccessibility(true, true, string.Empty);

        private readonly bool isWritable;

        public DriveAccessibility(bool isAccessible, bool isWritable, string description)
        {
            IsAccessible = isAccessible;
            this.isWritable = isWritable;
            Description = description;
        }

        public bool IsAccessible { get; }

        public string Description { get; }

        public bool IsWritable()
        {
            return IsAccessible && isWritable;
        }

        public string ToDescription()
        {
            return Description;
        }

        /// <summary>
        /// True when the drive may be written.
        /// </summary>
        public static explicit operator bool(DriveAccessibility accessibility)
        {
            return accessibility != null && accessibility.IsWritable();
        }
    }

    /// <summary>
    /// Properties of the connected drive, stored in the program metadata.
    /// </summary>
    public class DriveProperties
    {
        public string LoadingPackageVersion { get; set; }

        public string ProductFamily { get; set; }
    }

    /// <summary>
    /// The data a print page template binds to; TotalPages, set once all pages are made, tells its bindings.
    /// </summary>
    public class PrintablePageData : INotifyPropertyChanged
    {
        private int totalPages;

        public event PropertyChangedEventHandler PropertyChanged;

        public string CustomInfo { get; set; }

        public string ReportName { get; set; }

        public string DriveUserVersion { get; set; }

        public DateTime PrintDate { get; set; }

        public int PageNumber { get; set; }

        public int TotalPages
        {
            get { return totalPages; }
            set
            {
                totalPages = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TotalPages)));
            }
        }

        public bool IsFirstPage { get; set; }
    }
}

namespace Core.Lib.Extensions
{
    /// <summary>
    /// Extensions of visuals.
    /// </summary>
    public static class VisualExtensions
    {
        public static double GetPixelsPerDip(this Visual visual)
        {
            return VisualTreeHelper.GetDpi(visual).PixelsPerDip;
        }
    }
}

namespace Core.Utils
{
    /// <summary>
    /// Runs code on the UI thread.
    /// </summary>
    public static class ThreadUtil
    {
        /// <summary>
        /// Runs the action on the application's dispatcher; directly when there is none or when already on it.
        /// </summary>
        public static void ExecuteInUiThread(Action action, DispatcherPriority priority)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;

            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action, priority);
            }
        }
    }
}
