using Dravevio.NextGenAP.Core.Models;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Dravevio.NextGenAP.App.ViewModels.Printing
{
    /// <summary>
    /// Represents the ViewModel for printing settings
    /// </summary>
    public class PrintSettingsViewModel : ViewModelBase
    {
        #region fields

        private bool isLandscape;
        private PrintingScale selectedScale;
        private ObservableCollection<PrintingScale> scales;

        private Action<PrintingScale> scaleChangedAction;

        private DelegateCommand refreshCommand;

        private Action refreshPrintPreviewAction;

        #endregion fields

        #region properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance is landscape.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is landscape; otherwise, <c>false</c>.
        /// </value>
        public bool IsLandscape
        {
            get
            {
                return isLandscape;
            }
            set
            {
                isLandscape = value;
                RaisePropertyChanged(nameof(this.IsLandscape));
            }
        }

        /// <summary>
        /// Gets or sets the scales.
        /// </summary>
        /// <value>
        /// The scales.
        /// </value>
        public ObservableCollection<PrintingScale> Scales
        {
            get
            {
                return scales;
            }
            set
            {
                scales = value;
            }
        }

        /// <summary>
        /// Gets or sets the scale changed action.
        /// </summary>
        /// <value>
        /// The scale changed action.
        /// </value>
        public Action<PrintingScale> ScaleChangedAction
        {
            get
            {
                return scaleChangedAction;
            }
            set
            {
                scaleChangedAction = value;
            }
        }

        /// <summary>
        /// Gets or sets the refresh command.
        /// </summary>
        /// <value>
        /// The refresh command.
        /// </value>
        public DelegateCommand RefreshCommand
        {
            get
            {
                return refreshCommand;
            }
            set
            {
                refreshCommand = value;
            }
        }

        /// <summary>
        /// Gets or sets the refresh print preview action.
        /// </summary>
        /// <value>
        /// The refresh print preview action.
        /// </value>
        public Action RefreshPrintPreviewAction
        {
            get
            {
                return refreshPrintPreviewAction;
            }
            set
            {
                refreshPrintPreviewAction = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected scale.
        /// </summary>
        /// <value>
        /// The selected scale.
        /// </value>
        public PrintingScale SelectedScale
        {
            get
            {
                return selectedScale;
            }
            set
            {
                selectedScale = value;
                RaisePropertyChanged(nameof(this.SelectedScale));

                if (ScaleChangedAction != null)
                    ScaleChangedAction(SelectedScale);
            }
        }

        #endregion properties

        #region constructor


        /// <summary>
        /// Initializes a new instance of the <see cref="PrintSettingsViewModel" /> class.
        /// </summary>
        public PrintSettingsViewModel()
        {
            this.IsLandscape = true;

            Scales = new ObservableCollection<PrintingScale>();
            foreach (PrintingScale scale in Enum.GetValues(typeof(PrintingScale)))
                Scales.Add(scale);

            SelectedScale = Scales[0];

            RefreshCommand = new DelegateCommand(() =>
            {
                if (RefreshPrintPreviewAction != null)
                    RefreshPrintPreviewAction();
            });
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// Runs the action that selects the button of the current scale once the settings control is loaded.
        /// </summary>
        /// <param name="selectAction">The action that invokes the scale button.</param>
        public void SelectFirstButton(Action selectAction)
        {
            Application.Current.Dispatcher.BeginInvoke(selectAction, System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Gets the selected printing scale.
        /// </summary>
        public PrintingScale GetPrintingScale()
        {
            return SelectedScale;
        }

        #endregion methods
    }
}
