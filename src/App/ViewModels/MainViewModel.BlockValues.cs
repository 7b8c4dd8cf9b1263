/*
 * Pushes live runtime values from the drive onto the diagram of the active sequence and marks
 * which sequence state is active. Block I/O result messages first pass three guards: running mode,
 * matching channel and drive node, and a non-null pin map. Each listed block id is then matched to
 * a diagram block and routed by pin type to the input or the output updater. Active-sequence
 * messages pass similar guards and flag the first state element whose index matches. The two
 * constant-block methods gather constants the same way; one applies the user-entered values, and
 * the other, a background worker completion handler, sends them to the data layer.
 */
using System.Linq;
using Dravevio.NextGenAP.Controls;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements;
using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.BooleanIoElements;
using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.DoubleIoElements;
using Dravevio.NextGenAP.Core;
using Dravevio.NextGenAP.Core.Messages;
using System.ComponentModel.Composition;
using Dravevio.NextGenAP.Core.Messages.APEngineStatus;
using Dravevio.NextGenAP.Core.Messages.BlockConnections;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.Interface;

using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.Tools.Common.Localization;
using Core;
using Core.Lib;
using Ionic.Zip;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        private void OnProgramOutputsUpdatedGuarded(BlockIoValueResultMessage message)
        {
            if (WorkMode != ApWorkMode.Running)
                return;

            if (!IsCorrectDevice(message.Channel, message.DriveNode))
                return;

            if (message.Pins == null)
                return;

            // Collect block elements for the active sequence
            var blockElements = ((DiagramHost)ActiveSequenceState.GetUiSequenceState()).GetBlockElements().ToList();
            // BlockIds only decides which diagram blocks are visited; the values themselves are
            // looked up in the Pins dictionary by block id, not by this index.
            uint[] blockIdsForIndexes = message.BlockIds;

            for (int index = 0; index < blockIdsForIndexes.Length; index++)
            {
                uint blockId = blockIdsForIndexes[index];

                // help for lambda capturing
                BlockElement blockElement = blockElements.FirstOrDefault(x => x.BlockId == blockId);
                if (blockElement == null)
                    continue;

                switch (message.PinType)
                {
                    // Pin type 0 feeds the block's input placeholders and 1 feeds its single
                    // output placeholder; any other pin type is ignored.
                    case 0:
                        UpdateInputBlockElement(message, blockElement);
                        break;
                    case 1:
                        UpdateOutputBlockElement(message, blockElement);
                        break;
                    default:
                        break;
                }
            }
        }

        private void OnActiveSequenceStateGuarded(ActiveSequenceStateResultMessage message)
        {
            if (WorkMode != ApWorkMode.Running)
                return;
            if (!IsCorrectDevice(message.Channel, message.DriveNode))
                return;

            if (message.Result == null)
                return;
            if (!message.Result.Any())
                return;
            if (SequenceHost == null)
                return;

            // Only the first entry of Result is used as the active state index, and any further
            // entries are ignored.
            ushort index = message.Result.FirstOrDefault();

            // Collect all sequence state elements of the selected program
            var sequenceStateElements = SequenceHost.GetSequenceStates().ToList();
            var statusElement =
                sequenceStateElements.FirstOrDefault(x => x.SequenceStateIndex == index);

            // If no element has that index, the current flags stay as they are; otherwise all
            // flags are cleared before one is set, so at most one element is marked active.
            if (statusElement != null)
            {
                // Set to false all sequence state elements
                sequenceStateElements
                    .ForEach(x => x.IsActiveSequence = false);

                statusElement.IsActiveSequence = true;
            }
        }

        private void UpdateInputBlockElement(BlockIoValueResultMessage message,
                                             BlockElement blockElement)
        {
            if (message.Pins == null)
                return;

            if (!message.Pins.ContainsKey(blockElement.BlockId))
                return;

            var inputStructs = message.Pins[blockElement.BlockId];
            if (inputStructs == null)
                return;

            // Values are matched to placeholders by position, so value i goes to input placeholder
            // i. A placeholder that is neither numeric nor boolean, or that lies past the end of
            // the value list, is skipped but still advances i. Example: values [2.5, null, 1.0]
            // with numeric, numeric and boolean placeholders give 2.5 for the first, no change for
            // the second and true for the third.
            var i = 0;
            foreach (var ioElement in blockElement.InputPlaceholders)
            {
                var numericIo    = ioElement as NumericIoElement;
                var booleanIo    = ioElement as BooleanIoElement;

                if (numericIo != null && i < inputStructs.Count)
                {
                    double? doubleValue = inputStructs[i];
                    if (doubleValue.HasValue)
                        numericIo.Value = doubleValue.Value;
                }
                else if (booleanIo != null && i < inputStructs.Count)
                {
                    double? doubleValue = inputStructs[i];
                    if (doubleValue.HasValue)
                        booleanIo.Value = (int)doubleValue.Value == 1;
                }

                i++;
            }
        }

        private void UpdateOutputBlockElement(BlockIoValueResultMessage message,
                                              BlockElement blockElement)
        {
            if (message.Pins == null)
                return;

            if (message.Pins.Count == 0)
                return;

            if (!message.Pins.ContainsKey(blockElement.BlockId))
                return;

            // The output side writes only to the block's single I/O placeholder. If that
            // placeholder is neither numeric nor boolean, nothing is written.
            var dataElement = blockElement.BlockIoPlaceholder as BaseBlockIoElement;


            var value = message.Pins[blockElement.BlockId];
            if (value == null)
                return;

            if (value.Count == 0)
                return;

            var firstValue = value[0];

            if (dataElement is NumericIoElement numericIo && firstValue.HasValue)
            {
                numericIo.Value = value[0].Value;
            }
            else if (dataElement is BooleanIoElement booleanIo && firstValue.HasValue)
            {
                // This uses exact equality with 1 and no truncation, so 1.7 gives false here,
                // although it gives true on the input side.
                booleanIo.Value = value[0].Value == 1;
            }
        }

        /// <summary>
        /// Updates the constant blocks on the diagram where the user can change values manually.
        /// </summary>
        private void UpdateConstantBlockValues()
        {
            // Collect block elements of the entire active sequence
            var blockElements = ((DiagramHost)ActiveSequenceState.GetUiSequenceState()).GetBlockElements();
            // The exact type comparison leaves out subclasses of the constant types; OfType then
            // only performs the cast.
            var numericConstants = blockElements
                .SelectMany(x => x.InputPlaceholders)
                .Where(x => x.GetType() == typeof(ConstantNumericIoElement))
                .OfType<ConstantNumericIoElement>()
                .ToList();
            var boolConstants = blockElements
                .SelectMany(x => x.InputPlaceholders)
                .Where(x => x.GetType() == typeof(ConstantBooleanIoElement))
                .OfType<ConstantBooleanIoElement>()
                .ToList();

            // Numeric constants are updated before boolean ones.
            numericConstants.ForEach(c => c.SetUserValue());
            boolConstants.ForEach(c => c.SetUserValue());
        }

        /// <summary>
        /// This is the final step for updating the constant blocks on the diagram when AP is in operator mode.
        /// All user modified values will be transfered to the IOs on the data layer.
        /// </summary>
        private void UpdateConstantBlockValues_RunWorkerCompleted(object                            sender,
                                                                  System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Collect block elements of the entire active sequence
            var blockElements = ((DiagramHost)ActiveSequenceState.GetUiSequenceState()).GetBlockElements();
            // The constants are collected again at completion instead of being reused from the
            // earlier step, so this sends whatever the diagram holds when the worker finishes.
            var numericConstants = blockElements
                .SelectMany(x => x.InputPlaceholders)
                .Where(x => x.GetType() == typeof(ConstantNumericIoElement))
                .OfType<ConstantNumericIoElement>()
                .ToList();
            var boolConstants = blockElements
                .SelectMany(x => x.InputPlaceholders)
                .Where(x => x.GetType() == typeof(ConstantBooleanIoElement))
                .OfType<ConstantBooleanIoElement>()
                .ToList();


            // Each constant pushes its current value to the data layer, numeric ones first and
            // then boolean ones.
            numericConstants.ForEach(c => c.SendToDataLayer());
            boolConstants.ForEach(c => c.SendToDataLayer());
        }
    }
}
