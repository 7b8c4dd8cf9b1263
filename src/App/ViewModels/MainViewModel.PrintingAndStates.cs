/*
 * Manages sequence states and printing for the main view model. A delete request for a sequence
 * state is confirmed with the user and then answered by a published result message. For printing,
 * GetPrintContentSelection builds the settings control and records the chosen scale in
 * printingScale, and a callback keeps that field current. GetVisuals then reads printingScale and
 * a XAML page template to split the active sequence state's presentation into page-sized tiles.
 * The SelectedSequenceState and BaseState setters both end in ActiveSequenceState, which updates
 * the host, publishes a diagram-output message, expands a panel and clears step highlights.
 */
using Dravevio.NextGenAP.App.ViewModels.Printing;
using Dravevio.NextGenAP.App.Views.Printing;
using Dravevio.NextGenAP.Controls;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.Io;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.BaseClass;
using Core.Lib.Interface;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        #region Private Methods

        private void DeleteSequenceStateRequest(DeleteSequenceStateRequestMessage input)
        {
            // Requests are dropped unless IsCorrectDevice accepts the message's channel and drive
            // node.
            if (!IsCorrectDevice(input.Channel, input.DriveNode)) return;
            // Any answer other than Yes cancels, and nothing is published.
            if (MessageBox.Show(Localization.GetResource("MsgDeleteSequenceState"), Localization.GetResource("Msg_Warning"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            // The state is not removed here; the result message carries it with a true flag, and
            // subscribers act on it.
            Messager.Publish(new DeleteSequenceStateResultMessage(input.SequenceState, true));
        }

        #endregion Private Methods

        #region Printing

        /// <summary>
        /// Gets or sets the <see cref="PrintSettings"/> property.
        /// </summary>
        public PrintSettingsViewModel PrintSettings
        {
            get { return printSettingsViewModel; }
            set { printSettingsViewModel = value; }
        }

        /// <summary>
        /// Used to render multiple pages
        /// </summary>
        private Visual GetMultiPagePrintingContent()
        {
            // The presentation element is wrapped in a new Grid because GetVisuals casts the
            // result to Grid, then measures it and sets its render transform.
            var element = SequencePresentationHelper.GetPresentationElement(this.ActiveSequenceState);
            Grid grid = new Grid();
            grid.Children.Add(element);
            return grid;
        }

        /// <summary>
        /// Method is executed before printing process start to change trigger need of landscape view.
        /// </summary>
        /// <returns></returns>
        public bool ForceLandscape()
        {
            // Landscape is requested unconditionally, which is why GetVisuals swaps the printable
            // area's width and height when it sizes each page.
            return true;
        }

        /// <summary>
        /// Returns the user control which is used to ask the user which content should be printed.
        /// </summary>
        /// <returns></returns>
        public UserControl GetPrintContentSelection()
        {
            // A new settings view model and control are created on every call, replacing the
            // previous ones that printSettingsControl and PrintSettings referred to.
            PrintSettings = new PrintSettingsViewModel();
            PrintSettings.SelectFirstButton(new Action(CallPrintSelectFirstButtonAutomationPeerMethods));
            PrintSettings.ScaleChangedAction = new Action<PrintingScale>(OnPrintSettingsScaleChanged);
            printSettingsControl = new PrintSettingsControl();
            printSettingsControl.DataContext = PrintSettings;
            // Seeds printingScale with the settings' current scale, so GetVisuals has a value even
            // if the user never changes the selection.
            printingScale = PrintSettings.GetPrintingScale();
            return printSettingsControl;
        }

        /// <summary>
        /// Finds the printing scale button in PrintSettingsControl and invokes it through its AutomationPeer,
        /// so that the print preview presents the selected scale.
        /// </summary>
        private void CallPrintSelectFirstButtonAutomationPeerMethods()
        {
            // Goes up to the control's parent Grid and searches its visual tree for a button whose
            // Name equals the scale enum's ToString text, for example "FitPage" or "_25".
            Grid parent = printSettingsControl.GetParent<Grid>();
            Button printScale = parent
                .GetAllVisualChildrenOfType<Button>()
                .FirstOrDefault(x => (x.Name == PrintSettings.GetPrintingScale().ToString()));
            // If no button carries that name, the preselection is skipped.
            if (printScale == null) return;

            // Invoking through the button's automation peer raises its Click as if the user had
            // pressed it, so the preview shows the selected scale.
            ButtonAutomationPeer buttonPeer = new ButtonAutomationPeer(printScale);
            IInvokeProvider invokeProvider = buttonPeer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            invokeProvider.Invoke();
        }

        /// <summary>
        /// Method is called upon Selection of Scale Method changes in PrintSettings
        /// </summary>
        /// <param name="scale"></param>
        private void OnPrintSettingsScaleChanged(PrintingScale scale)
        {
            // Keeps printingScale in step with the settings control; GetVisuals reads this field
            // rather than asking PrintSettings.
            printingScale = scale;
        }

        /// <summary>
        /// Method should return true if we have message which needs to be shown to the user before print job is started.
        /// </summary>
        /// <returns></returns>
        public bool ShowPreNotificationMessage()
        {
            // No pre-print message is ever requested, so GetPrintProgressControl returning null is
            // never shown.
            return false;
        }

        /// <summary>
        /// In case <see cref="ShowPreNotificationMessage"/> returns true then method willl be called by prism and returned control will be shown interruption request to the user.
        /// </summary>
        /// <returns></returns>
        public UserControl GetPrintProgressControl()
        {
            return null;
        }

        /// <summary>
        /// Fixed to false; the setter discards assigned values.
        /// </summary>
        public bool HasPrePrintNotification
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Fixed to true so the content selection from GetPrintContentSelection is offered;
        /// assignments are ignored.
        /// </summary>
        public bool HasContentSelection
        {
            get { return true; }
            set { }
        }
        #endregion
        /// <summary>
        /// Builds one template page per tile of the presentation and returns them in print order.
        /// Example at scale 50% with a 2000×900 presentation and an 800×500 placeholder: the tile
        /// counts are ceil(1000/800)=2 and ceil(450/500)=1. Two pages result, with TotalPages=2.
        /// </summary>
        public List<Visual> GetVisuals(Size printableArea, string templateFile, string customData)
        {
            List<Visual> contents = new List<Visual>();
            // page counts pages built so far, and pageIndexX/pageIndexY pick the tile column and
            // row for the current page.
            var page = 0;
            bool hasPages = true;
            var pageIndexX = 0;
            var pageIndexY = 0;

                do
                {
                    PrintablePageData data = new PrintablePageData();
                    data.CustomInfo = customData;
                    data.ReportName = "Bulk Sequence App";
                    // The version comes from the entry assembly, not from this library.
                    data.DriveUserVersion = "BulkApp " + Assembly.GetEntryAssembly().GetName().Version;
                    data.PrintDate = DateTime.Now;
                    page++;
                    data.PageNumber = page;
                    // Every page is marked as not the first page.
                    data.IsFirstPage = false;

                    // The template is read again for each page, so each page gets its own control
                    // tree and data context.
                    using (FileStream stream = new FileStream(templateFile, FileMode.Open, FileAccess.Read))
                    {
                        Control page2Print = (Control)XamlReader.Load(stream);
                        page2Print.BeginInit();
                        // We want to control the printing layout, so we use landscape.
                        page2Print.Width = printableArea.Height;
                        // Height takes the area's width to complete the landscape swap started on
                        // the previous line.
                        page2Print.Height = printableArea.Width;
                        page2Print.DataContext = data;
                        page2Print.EndInit();
                        page2Print.Measure(printableArea);
                        // Arranging with the swapped size makes the placeholder's ActualWidth and
                        // ActualHeight valid for the scale and tile calculations below.
                        page2Print.Arrange(new Rect(0.0, 0.0, printableArea.Height, printableArea.Width));
                        page2Print.UpdateLayout();

                        // The template must contain a ContentControl named PagePlaceholder.
                        ContentControl contentPlaceHolder = page2Print.FindName("PagePlaceholder") as ContentControl;

                        if (contentPlaceHolder == null)
                        {
                            // Without the placeholder, the pages built so far are returned as they
                            // are, and their TotalPages is never set.
                            return contents;
                        }

                        var printPresentation = (Grid)GetMultiPagePrintingContent();
                        printPresentation.InvalidateMeasure();
                        // Measuring with unbounded space gives the presentation's natural
                        // DesiredSize, which drives the fit scale, the tile counts and the edge
                        // trimming.
                        printPresentation.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                        var scale = new ScaleTransform(1, 1);
                        var group = new TransformGroup();
                        group.Children.Add(scale);

                        // A render transform does not change layout, so DesiredSize stays unscaled
                        // after the scale is applied.
                        printPresentation.RenderTransform = group;

                        double scaleValue = 0.0;
                        switch (printingScale)
                        {
                            case PrintingScale._25:
                                scaleValue = 0.25;
                                break;
                            case PrintingScale._50:
                                scaleValue = 0.5;
                                break;
                            case PrintingScale._75:
                                scaleValue = 0.75;
                                break;
                            case PrintingScale.FitPage:
                                // Fit-to-page only shrinks. For a 1600×600 presentation in an
                                // 800×500 placeholder, min(0.5, 0.833) gives 0.5; content that
                                // already fits keeps scale 1.
                                if (printPresentation.DesiredSize.Width > contentPlaceHolder.ActualWidth || printPresentation.DesiredSize.Height > contentPlaceHolder.ActualHeight)
                                {
                                    scaleValue = Math.Min(contentPlaceHolder.ActualWidth / printPresentation.DesiredSize.Width, contentPlaceHolder.ActualHeight / printPresentation.DesiredSize.Height);
                                }
                                else
                                {
                                    scaleValue = 1;
                                }
                                break;
                            case PrintingScale.OriginalSize:
                                scaleValue = 1;
                                break;
                            // Unlisted scale values print at original size.
                            default:
                                scaleValue = 1;
                                break;
                        }
                        scale.ScaleX = scaleValue;
                        scale.ScaleY = scaleValue;
                        scale.CenterX = scaleValue;
                        scale.CenterY = scaleValue;

                        var stackPanel = new StackPanel()
                        {
                            Orientation = Orientation.Vertical
                        };

                        stackPanel.Children.Add(printPresentation);
                        stackPanel.InvalidateMeasure();
                        stackPanel.UpdateLayout();

                        var scrollViewer = new ScrollViewer();
                        scrollViewer.Content = stackPanel;
                        scrollViewer.Height = contentPlaceHolder.ActualHeight;
                        scrollViewer.Width = contentPlaceHolder.ActualWidth;
                        scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                        scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                        int xCount = 0;
                        int yCount = 0;

                        if (printingScale == PrintingScale.FitPage)
                        {
                            // A fitted presentation occupies exactly one page.
                            xCount = 1;
                            yCount = 1;
                        }
                        else
                        {
                            // Ceiling gives a partly filled last column or row a page of its own;
                            // the scaled size is divided by the placeholder size.
                            xCount = (int)Math.Ceiling(printPresentation.DesiredSize.Width * scaleValue / contentPlaceHolder.ActualWidth);
                            yCount = (int)Math.Ceiling(printPresentation.DesiredSize.Height * scaleValue / contentPlaceHolder.ActualHeight);
                        }

                        // On a tile that runs past the presentation's right edge, the viewer is
                        // narrowed by the overhang. With an 800 placeholder and 2000 desired
                        // width, column 2 ends at 2400, so the width drops by 400.
                        if (pageIndexX * contentPlaceHolder.ActualWidth + contentPlaceHolder.ActualWidth > printPresentation.DesiredSize.Width)
                        {
                            var height = (int)(pageIndexX * contentPlaceHolder.ActualWidth + contentPlaceHolder.ActualWidth - printPresentation.DesiredSize.Width);
                            scrollViewer.Width = scrollViewer.Width - height;
                        }

                        // The same trimming applies vertically for a tile that runs past the
                        // bottom edge.
                        if (pageIndexY * contentPlaceHolder.ActualHeight + contentPlaceHolder.ActualHeight > printPresentation.DesiredSize.Height)
                        {
                            var width = (int)(pageIndexY * contentPlaceHolder.ActualHeight + contentPlaceHolder.ActualHeight - printPresentation.DesiredSize.Height);
                            scrollViewer.Height = scrollViewer.Height - width;
                        }

                        // Offsets step in whole placeholder sizes, so column n starts at n times
                        // the placeholder width.
                        scrollViewer.ScrollToHorizontalOffset(pageIndexX * contentPlaceHolder.ActualWidth);
                        scrollViewer.ScrollToVerticalOffset(pageIndexY * contentPlaceHolder.ActualHeight);

                        contentPlaceHolder.Content = scrollViewer;
                        contents.Add(page2Print);

                        // Tiles are visited row by row: X runs to xCount-1, then resets while Y
                        // advances. Because page was already incremented, the loop ends once page
                        // reaches xCount*yCount.
                        if (page < xCount * yCount)
                        {
                            if (pageIndexX < xCount - 1)
                            {
                                pageIndexX++;
                            }
                            else
                            {
                                pageIndexX = 0;
                                if (pageIndexY < yCount - 1)
                                {
                                    pageIndexY++;
                                }
                            }
                        }
                        else
                        {
                            hasPages = false;
                        }

                        scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                        scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                        // After the page is added, the viewer is resized to the placeholder
                        // divided by the scale (800/0.5=1600), matching the unscaled content area
                        // that the scaled tile covers.
                        scrollViewer.Width = contentPlaceHolder.ActualWidth / scaleValue;
                        scrollViewer.Height = contentPlaceHolder.ActualHeight / scaleValue;
                        // This is a bit of a hack to make sure the scrollviewer repositions itself.
                        scrollViewer.InvalidateMeasure();
                        // The viewer is remeasured so it repositions at its new size.
                        scrollViewer.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    
                }
            }
            while (hasPages);

            // Now we need to set the page count correctly on all the pages.
            foreach (var contentVisual in contents)
            {
                // Each loop pass adds exactly one page before it can stop, so page equals the page
                // count here; it can only be filled in after the loop ends.
                var control = contentVisual as Control;

                if (control != null)
                {
                    var data = control.DataContext as PrintablePageData;

                    if (data != null)
                    {
                        data.TotalPages = page;
                    }
                }
            }

            return contents;
        }

        #region Properties

        public DelegateCommand UndoCommand
        {
            get { return undoCommand; }
            set { undoCommand = value; }
        }

        public DelegateCommand RedoCommand
        {
            get { return redoCommand; }
            set { redoCommand = value; }
        }

        public SequenceHost SequenceHost
        {
            get { return sequenceHost; }
            set { sequenceHost = value; }
        }

        #endregion Properties

        #region Private Methods

        private void OnSequenceHostLoaded(SequenceHost host)
        {
            // The base state is named "BaseState" and registered in the host's name scope with a
            // safety occupation of 0.
            var baseState = new SequenceStateElement("BaseState");
            baseState.RegisterName(host);
            baseState.SafetyOccupation = 0;
            // Assigning through BaseState stores the state on SequenceHost, not on the host
            // argument, so nothing is stored while SequenceHost is null.
            BaseState = baseState;
        }

        #region Active and Selected Sequence State

        /// <summary>
        /// Gets or sets the sequence state selected by the user.
        /// </summary>
        public SequenceStateElement SelectedSequenceState
        {
            get { return selectedState; }
            set
            {
                // Null is accepted here, but ActiveSequenceState ignores null, so the previous
                // active state stays in place.
                selectedState = value;
                if (selectedState != null)
                {
                    SequenceSelectionService.Instance.Select(selectedState.Sequence);
                    selectedState.Sequence.BringIntoView();
                }
                ActiveSequenceState = selectedState;
                RaisePropertyChanged("SelectedSequenceState");
            }
        }

        /// <summary>
        /// Gets or sets the base (end) state of the sequence, which is always present.
        /// </summary>
        public SequenceStateElement BaseState
        {
            // Not stored in this class: the value lives in the host's SequenceStateGroup, and
            // reads return null while there is no host.
            get { return SequenceHost?.SequenceStateGroup; }

            set
            {
                if (SequenceHost == null) return;
              
                SequenceHost.SequenceStateGroup = value;
                if (SequenceHost.SequenceStateGroup != null)
                {
                    SequenceSelectionService.Instance.Select(SequenceHost.SequenceStateGroup.Sequence);
                    SequenceHost.SequenceStateGroup.Sequence.BringIntoView();
                    // The brush is found through the base state's resource lookup; a resource of
                    // another type yields a null brush through the as cast.
                    SequenceHost.SequenceStateGroup.Sequence.HighlightBrush = BaseState.FindResource("BaseStateHighlightBrush") as SolidColorBrush;
                }
                ActiveSequenceState = SequenceHost.SequenceStateGroup;
                RaisePropertyChanged("BaseState");
            }
        }

        /// <summary>
        /// Gets the sequence state which is currently active.
        /// </summary>
        public SequenceStateElement ActiveSequenceState
        {
            get { return activeState; }
            private set
            {
                // Null assignments are ignored entirely, with no message and no highlight
                // clearing.
                if (value == null) return;

                // The host is told only when the state actually changes, while the message,
                // expander and highlight steps below run on every non-null assignment, even for
                // the same state.
                if (activeState == null || !activeState.Equals(value))
                {
                    activeState = value;
                    if (SequenceHost != null)
                    {
                        SequenceHost.SetActiveState(value);
                    }
                }
                Messager.Publish(new DiagramOutputListChangedMessage());

                if (activeState == null) return;
                // Only the matching expander is opened here; the other one is left as it is.
                if (!activeState.Equals(BaseState))
                {
                    SequenceProgramExpanderIsExpanded = true;
                }
                else
                {
                    BaseProgramExpanderIsExpanded = true;
                }
                ClearAllHighlightedSteps();
            }
        }

        private void ClearAllHighlightedSteps()
        {
            if (BaseState?.Sequence != null)
            {
                BaseState.Sequence.ClearHighlightedSteps();
            }
            // Clears each state's highlights on a list copy of the host's SequenceStateElement
            // entries, skipping states that have no sequence.
            foreach (var state in SequenceHost.SequenceStates.OfType<SequenceStateElement>().ToList())
            {
                if (state.Sequence == null) continue;
                state.Sequence.ClearHighlightedSteps();
            }
            // The active sequence's active-step highlights are cleared last, after every step
            // highlight has been removed.
            if (ActiveSequenceState?.Sequence != null)
            {
                ActiveSequenceState.Sequence.ClearActiveHighlightedSteps();
            }
        }

        #endregion Active and Selected Sequence State
        #endregion Private Methods
    }
}
