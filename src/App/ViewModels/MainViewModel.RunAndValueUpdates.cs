/*
 * Handles the drive's replies to ending edit mode, requesting running mode and erasing the
 * program, and drives the background polling of block values. Every reply handler first drops
 * messages for another channel and node, then reports a null, empty or nonzero first result byte
 * with a localized error box. A zero reply to the running-mode request sets WorkMode to Running
 * and starts the background worker. The worker then requests values block by block until WorkMode
 * leaves Running or cancellation is requested. A successful erase publishes a request to read the
 * program file again, and SetElementsAdjustability switches block I/O display modes between
 * editable and view-only.
 */
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.IOElements;
using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements;
using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.BooleanIoElements;
using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.DoubleIoElements;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Core.Messages.APEngineStatus;
using Dravevio.NextGenAP.Core.Messages.BlockConnections;
using Dravevio.NextGenAP.Core.Messages.ProgramFile;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.Tools.Common;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Dravevio.NextGenAP.App.ViewModels
{
    using System.ComponentModel.Composition;

    using Dravevio.NextGenAP.Core.Interfaces;




    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection,
                                         IPrintableUserParameters
    {
        #region Message handlers

        /// <summary>
        /// Handles the result of ending the edit mode on the drive.
        /// </summary>
        /// <param name="message">The result message.</param>
        private void OnEndEditModeResult(EndEditModeResultMessage message)
        {
            // Reply messages are published to every subscriber, so this filter keeps a reply meant
            // for another drive from changing this view's state.
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            // With no result bytes there is no status code to read, and indexing Result[0] would
            // throw, so the handler reports the failure and stops here.
            if (message.Result == null || message.Result.Length == 0)
            {
                MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text5838"),
                                LocalizationManager.Instance.GetString(this, "Text1124"),
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Only the first byte is examined. Zero is the single success case, so only that case
            // changes WorkMode.
            if (message.Result[0] == 0)
            {
                // Setting Stopped also ends the polling loop in OnValueUpdatesDoWork, because that
                // loop rechecks WorkMode == Running at several points on each pass.
                WorkMode = ApWorkMode.Stopped;
                RefreshUserInterface();
                UpdateAllBlockElements();
            }
            else if (message.Result[0] == 1)
            {
                // Code 1 and any code not listed below show the same message. Code 41 is the only
                // other code that gets its own text.
                MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text5874"),
                                LocalizationManager.Instance.GetString(this, "Text1124"),
                                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (message.Result[0] == 41)
            {
                MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text5912"),
                                LocalizationManager.Instance.GetString(this, "Text1124"),
                                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text5874"),
                                LocalizationManager.Instance.GetString(this, "Text1124"),
                                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Requests the running mode from the drive.
        /// </summary>
        private void RequestRunningMode()
        {
            // No result is returned here. The reply arrives later as a
            // RequestRunningModeResultMessage and is handled by OnRequestRunningModeResult.
            Messager.Instance.Publish(new RequestRunningModeMessage(DriveSettings.Channel, DriveSettings.DriveNode));
        }

        /// <summary>
        /// Handles the result of the running mode request.
        /// </summary>
        /// <param name="message">The result message.</param>
        private void OnRequestRunningModeResult(RequestRunningModeResultMessage message)
        {
            // The same device filter as the other handlers, so a running-mode reply from another
            // drive never starts polling here.
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            // A null or empty result is reported with its own message, separate from the nonzero
            // codes in the switch below.
            if (message.Result == null || message.Result.Length == 0)
            {
                MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text5970"),
                                LocalizationManager.Instance.GetString(this, "Text1124"),
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Only 0 is success. Codes 2, 3 and 4 each have their own message, while 1 and every
            // unlisted code share one.
            switch (message.Result[0])
            {
                case 0:
                    // WorkMode must be Running before StartValueUpdates launches the worker;
                    // otherwise the worker's while condition is false at once and it exits without
                    // polling.
                    WorkMode = ApWorkMode.Running;
                    RefreshUserInterface();
                    StartValueUpdates();
                    break;
                case 1:
                    MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text6006"),
                                    LocalizationManager.Instance.GetString(this, "Text1124"),
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case 2:
                    MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text6044"),
                                    LocalizationManager.Instance.GetString(this, "Text1124"),
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case 3:
                    MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text6100"),
                                    LocalizationManager.Instance.GetString(this, "Text1124"),
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case 4:
                    MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text6162"),
                                    LocalizationManager.Instance.GetString(this, "Text1124"),
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                default:
                    MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text6006"),
                                    LocalizationManager.Instance.GetString(this, "Text1124"),
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
            }
        }

        /// <summary>
        /// Asks the user for confirmation and requests erasing the program on the drive.
        /// </summary>
        private void EraseProgram()
        {
            // Any answer other than Yes, including closing the dialog, returns without publishing,
            // so nothing is sent to the drive.
            if (MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text6220"),
                                LocalizationManager.Instance.GetString(this, "Text1124"),
                                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
            {
                return;
            }

            // The outcome is handled asynchronously by OnEraseProgramResult.
            Messager.Instance.Publish(new EraseProgramMessage(DriveSettings.Channel, DriveSettings.DriveNode));
        }

        /// <summary>
        /// Handles the result of erasing the program and reloads the program file on success.
        /// </summary>
        /// <param name="message">The result message.</param>
        private void OnEraseProgramResult(EraseProgramResultMessage message)
        {
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            if (message.Result == null || message.Result.Length == 0)
            {
                MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text6276"),
                                LocalizationManager.Instance.GetString(this, "Text1124"),
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // A nonzero first byte means the erase failed, so the program file is not read again.
            if (message.Result[0] != 0)
            {
                MessageBox.Show(LocalizationManager.Instance.GetString(this, "Text6314"),
                                LocalizationManager.Instance.GetString(this, "Text1124"),
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // After a successful erase, the program is read back using the drive and file ids from
            // DriveSettings, so the displayed program is rebuilt from what the drive now holds.
            Messager.Instance.Publish(new ProgramFileReadingRequestMessage(DriveSettings.Channel,
                                                                            DriveSettings.DriveNode,
                                                                            DriveSettings.DriveId,
                                                                            DriveSettings.ApFileId));
        }

        /// <summary>
        /// Starts or stops the value updates.
        /// </summary>
        /// <param name="message">The value updates message.</param>
        private void OnValueUpdates(ValueUpdatesMessage message)
        {
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
            {
                return;
            }

            // Disabling only requests cancellation, which is cooperative, so the worker may finish
            // part of its current pass first.
            if (!message.Enabled)
            {
                StopBackgroundWorkerForValueUpdates();
                return;
            }

            // Enabling goes through StartValueUpdates, so the request may be dropped or deferred
            // rather than started at once.
            StartValueUpdates();
        }

        #endregion

        #region Value updates

        /// <summary>
        /// Starts the background worker for value updates, or defers the start
        /// until the active sequence state is loaded.
        /// </summary>
        private void StartValueUpdates()
        {
            // With no active sequence state, this returns without starting the worker and without
            // setting the deferral flag.
            if (ActiveSequenceState == null)
            {
                return;
            }

            // BackgroundWorker.RunWorkerAsync throws InvalidOperationException while the worker is
            // busy. This guard makes repeated start requests harmless.
            if (backgroundWorker.IsBusy)
            {
                return;
            }

            // When steps exist, constant block values are pushed once and the worker starts. The
            // deferral flag is then cleared, so it stays true only while a start is still pending.
            if (ActiveSequenceState.Steps.Any())
            {
                UpdateConstantBlockValues();
                backgroundWorker.RunWorkerAsync();
                SequenceHost.StartValueUpdatesWhenActiveStateLoaded = false;
            }
            else
            {
                // With an empty step list the worker stays idle, and the flag on SequenceHost
                // records that a start is wanted.
                SequenceHost.StartValueUpdatesWhenActiveStateLoaded = true;
            }
        }

        /// <summary>
        /// Stops the background worker for value updates.
        /// </summary>
        public void StopBackgroundWorkerForValueUpdates()
        {
            // CancelAsync only sets CancellationPending. The loop reads that flag once, at the top
            // of each pass, so up to one full pass of block requests can still be sent after this
            // call.
            if (backgroundWorker.IsBusy)
            {
                backgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Requests the block values periodically while the drive is running.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
        private void OnValueUpdatesDoWork(object sender, DoWorkEventArgs e)
        {
            // This method runs on the worker thread. Dispatcher.Invoke runs OnActiveHostChanged on
            // the UI thread and blocks until it returns, so it finishes before polling starts.
            Application.Current.Dispatcher.Invoke(new Action(OnActiveHostChanged));

            // The loop runs only while WorkMode is Running. It also exits through cancellation, or
            // when another handler, such as OnEndEditModeResult, changes WorkMode.
            while (WorkMode == ApWorkMode.Running)
            {
                // A fresh empty array on each pass. The synchronous Invoke below overwrites it
                // before it is read.
                uint[] blockIds = new uint[0];

                if (backgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                // The block ids are gathered on the UI thread. Because Invoke blocks until the
                // lambda has run, the captured variable is already assigned when the next line
                // reads it.
                Application.Current.Dispatcher.Invoke(new Action(() => blockIds = GetBlockIdsForValueUpdates()));

                // WorkMode can change on the UI thread while this thread waits, so it is rechecked
                // after each blocking step. Setting e.Cancel marks the worker's result as
                // cancelled.
                if (WorkMode != ApWorkMode.Running)
                {
                    e.Cancel = true;
                    break;
                }

                // With no ids, the 100 ms sleep keeps the loop from spinning while it only
                // publishes sequence-state requests.
                if (!blockIds.Any())
                {
                    Thread.Sleep(100);
                }

                // Each block gets two requests, with 0u and then 1u as the third argument,
                // followed by a 100 ms pause. For example, 5 blocks give 10 requests and at least
                // 500 ms per pass.
                foreach (uint blockId in blockIds)
                {
                    if (WorkMode != ApWorkMode.Running)
                    {
                        e.Cancel = true;
                        // This break only leaves the foreach. The check after the loop then leaves
                        // the while loop.
                        break;
                    }

                    Messager.Instance.Publish(new BlockIoValueRequestMessage(DriveSettings.Channel,
                                                                             DriveSettings.DriveNode,
                                                                             0u,
                                                                             new uint[] { blockId }));
                    Messager.Instance.Publish(new BlockIoValueRequestMessage(DriveSettings.Channel,
                                                                             DriveSettings.DriveNode,
                                                                             1u,
                                                                             new uint[] { blockId }));
                    Thread.Sleep(100);
                }

                if (WorkMode != ApWorkMode.Running)
                {
                    e.Cancel = true;
                    break;
                }

                // The sequence state is requested once per pass, and only when sequence
                // programming is supported.
                if (SequenceProgrammingSupported)
                {
                    Messager.Instance.Publish(new ActiveSequenceStateRequestMessage(DriveSettings.Channel,
                                                                                    DriveSettings.DriveNode));
                }
            }

            // After the loop ends, the sequence output area is un-maximized on the UI thread only
            // if the mode is now Editing. A stop or a plain cancellation leaves it as it is.
            if (WorkMode == ApWorkMode.Editing)
            {
                Application.Current.Dispatcher.Invoke(new Action(UnMaximizeSequenceOutputAreaFromHost));
            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Enables or disables specific (parameter) elements
        /// </summary>
        /// <param name="canAdjustInputs">if set to <c>true</c> parameters can be adjusted by user.</param>
        /// <param name="elementsToChange">The elements to change.</param>
        private void SetElementsAdjustability(bool canAdjustInputs, IEnumerable<BlockElement> elementsToChange)
        {
            // An empty sequence skips all work. The sequence is enumerated again by the foreach.
            if (elementsToChange.Any())
            {
                foreach (BlockElement blockElement in elementsToChange)
                {
                    if (blockElement.InputPlaceholders.Any())
                    {
                        foreach (BlockIoPlaceholder inputPlaceholder in blockElement.InputPlaceholders)
                        {
                            // Placeholders without an element are skipped. The as and is checks
                            // both let only BaseBlockIoElement instances through.
                            if (inputPlaceholder.IoElement != null)
                            {
                                if (inputPlaceholder.IoElement as BaseBlockIoElement != null)
                                {
                                    if (inputPlaceholder.IoElement is BaseBlockIoElement currentBlockIoElement)
                                    {
                                        // GetType is compared for exact type equality, so a
                                        // subclass of these element types falls through to a later
                                        // branch. Constant elements become view-only whatever
                                        // canAdjustInputs is.
                                        if (currentBlockIoElement.GetType() == typeof(ConstantBooleanIoElement) ||
                                            currentBlockIoElement.GetType() == typeof(ConstantNumericIoElement))
                                        {
                                            currentBlockIoElement.DisplayMode =
                                                IoDisplayMode.VisualOnlyNoEnumerationAndTooltip;
                                        }
                                        else if (currentBlockIoElement.GetType() == typeof(ParameterBooleanIoElement) ||
                                                 currentBlockIoElement.GetType() == typeof(ParameterNumericIoElement))
                                        {
                                            // Parameter inputs become WriteOnly rather than
                                            // ReadWrite when adjustable, and view-only otherwise.
                                            currentBlockIoElement.DisplayMode = canAdjustInputs
                                                                                    ? IoDisplayMode.WriteOnly
                                                                                    : IoDisplayMode
                                                                                        .VisualOnlyNoEnumerationAndTooltip;
                                        }
                                        else
                                        {
                                            // Every other input element becomes ReadWrite when
                                            // adjustable, and view-only otherwise.
                                            currentBlockIoElement.DisplayMode = canAdjustInputs
                                                                                    ? IoDisplayMode.ReadWrite
                                                                                    : IoDisplayMode
                                                                                        .VisualOnlyNoEnumerationAndTooltip;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Unlike the inputs, the output element gets no per-type handling. It becomes
                    // ReadWrite or view-only purely from canAdjustInputs.
                    if (blockElement.OutputPlaceholder.IoElement as BaseBlockIoElement != null)
                    {
                        if (blockElement.OutputPlaceholder.IoElement is BaseBlockIoElement outputBlockIoElement)
                        {
                            outputBlockIoElement.DisplayMode = canAdjustInputs
                                                                   ? IoDisplayMode.ReadWrite
                                                                   : IoDisplayMode
                                                                       .VisualOnlyNoEnumerationAndTooltip;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
