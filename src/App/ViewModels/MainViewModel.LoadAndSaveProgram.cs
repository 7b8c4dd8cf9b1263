/*
 * Loads a parsed program binary into the view model's base state and sequence host, saves the
 * current sequence back to a zip archive, and routes document-changed messages from the sequence
 * host. Loading first validates the checksum and program version and only then clears the hosts
 * and rebuilds them through a Mapper fed with the available blocks, inputs, outputs, states,
 * constants and parameters. Saving zips the block file content, a freshly generated sequence
 * binary and the metadata XML. The programVersion field links the two: loading sets it, and saving
 * reads it when the drive is virtualized.
 */
namespace Dravevio.NextGenAP.App.ViewModels
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using Dravevio.NextGenAP.Controls.Abstract;
    using Dravevio.NextGenAP.Controls.BlockElements;
    using Dravevio.NextGenAP.Controls.Hosts;
    using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
    using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
    using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider.ProgramEntities.ProgramSection;
    using Dravevio.NextGenAP.Controls.Messages.AppMessages;
    using Dravevio.NextGenAP.Controls.SequenceElements;
    using Dravevio.NextGenAP.Core.Converters;
    using Dravevio.NextGenAP.Core.Models;
    using Dravevio.Tools.Common.Messaging;

    using global::Core.Lib.Interface;

    using Ionic.Zip;

    using Microsoft.Practices.Prism;

    #endregion

    /// <summary>
    ///     The main view model.
    /// </summary>
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        #region Interface Implementations

        /// <summary>
        ///     Loads the program.
        /// </summary>
        /// <param name="programBinaryParser">The program binary parser.</param>
        /// <returns>True if the program was loaded, otherwise false.</returns>
        private bool LoadProgram(ProgramBinaryParser programBinaryParser)
        {
            // Captured before the hosts are rebuilt so the expander state can be restored at the
            // end when sequence programming is supported.
            bool expanderIsExpanded = this.BaseProgramExpanderIsExpanded;

            var programVersion = programBinaryParser.HeaderSection.ProgramVersion;
            // Programs with a major version above 1 use the version-aware checksum overload, so a
            // 2.x program calls CalculateChecksum(programVersion) while a 1.x program calls the
            // parameterless one.
            uint checksum = programVersion.GetMajorVersion() > 1
                ? programBinaryParser.CalculateChecksum(programVersion)
                : programBinaryParser.CalculateChecksum();

            // On a mismatch the progress indicator is hidden before the dialog and the method
            // returns false without touching any host, so the currently loaded program stays as it
            // was.
            if (programBinaryParser.Checksum != checksum)
            {
                this.HideProgress();
                MessageBox.Show(LocalizationProvider.GetString("MainViewModelProgramChecksumMismatch"),
                    LocalizationProvider.GetString("Error"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return false;
            }

            // Virtualized drives skip this check; otherwise a program with major version 3 is
            // rejected on a drive reporting major version 2, while equal or lower majors pass.
            if (!this.DriveSettings.IsVirtualized
                && programVersion.GetMajorVersion() > this.DriveSettings.ProgramVersion.GetMajorVersion())
            {
                this.HideProgress();
                MessageBox.Show(LocalizationProvider.GetString("MainViewModelProgramVersionNotSupported"),
                    LocalizationProvider.GetString("Error"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return false;
            }

            // Stored only after both checks pass; SaveProgram passes this value to the generator
            // for virtualized drives.
            this.programVersion = programVersion;

            var sequenceStateConverter =
                new Mapper<SequenceStateContainer, SequenceStateElement>(programBinaryParser.GetType().Assembly);

            // These Select/OfType queries are deferred, so they are evaluated against the
            // Available collections as they stand whenever the mapper enumerates them.
            sequenceStateConverter.Properties.Add(
                "Blocks",
                this.AvailableBlocks.Select(group => group.Element).OfType<BlockElement>());
            sequenceStateConverter.Properties.Add(
                "Inputs",
                this.AvailableInputs.Select(group => group.Element).OfType<BaseBlockIoElement>());
            sequenceStateConverter.Properties.Add(
                "Outputs",
                this.AvailableOutputs.Select(group => group.Element).OfType<BaseDiagramOutputElement>());
            sequenceStateConverter.Properties.Add(
                "States",
                this.AvailableStates.Select(group => group.Element).OfType<SequenceStateElement>());
            sequenceStateConverter.Properties.Add("Constants", programBinaryParser.ConstantSection);
            sequenceStateConverter.Properties.Add("Parameters", programBinaryParser.ParameterSection);

            // Clearing happens only after validation, so a rejected file never leaves the view
            // empty.
            this.BaseState.BlockHost.Elements.Clear();
            this.SequenceHost.Elements.Clear();
            this.AvailableStateTransitionOutputs.Clear();

            SequenceHost?.UpdateDisplayMetrics(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var programSection = programBinaryParser.ProgramSection;

            // Top-level block containers are wrapped in one synthetic SequenceStateContainer so
            // the same converter can build the base state; with no block containers the existing
            // BaseState object is kept with its block host already cleared.
            if (programSection.BlockContainers != null && programSection.BlockContainers.Any())
            {
                var baseStateContainer = new SequenceStateContainer();
                baseStateContainer.BlockContainers.AddRange(programSection.BlockContainers);

                var baseStateContainers = new List<SequenceStateContainer> { baseStateContainer };
                var baseStates = baseStateContainers.Select(sequenceStateConverter.ConvertFrom).ToList();

                if (baseStates.Any())
                {
                    baseStates.ForEach(this.InitializeBaseState);
                    BaseState = baseStates.FirstOrDefault();
                }
            }

            // Each sequence state container becomes one state element, which is initialized and
            // then added to the host in file order; the first one becomes the selected state.
            if (programSection.SequenceStateContainers != null && programSection.SequenceStateContainers.Any())
            {
                var sequenceStates = programSection.SequenceStateContainers
                    .Select(sequenceStateConverter.ConvertFrom).ToList();

                if (sequenceStates.Any())
                {
                    sequenceStates.ForEach(this.InitializeSequenceState);

                    foreach (var stateElement in sequenceStates)
                    {
                        this.SequenceHost.Elements.Add(stateElement);
                    }

                    SelectedSequenceState = SequenceHost.Elements.OfType<SequenceStateElement>().FirstOrDefault();

                    // One transition output is created per loaded state, each targeting that
                    // state, so every state is offered as a transition target.
                    var stateTransitionOutputs = new List<StateTransitionDiagramOutput>();
                    foreach (var stateElement in sequenceStates)
                    {
                        var stateTransitionOutput = new StateTransitionDiagramOutput();
                        stateTransitionOutput.TargetState = stateElement;
                        stateTransitionOutputs.Add(stateTransitionOutput);
                    }

                    this.AvailableStateTransitionOutputs.AddRange(
                        stateTransitionOutputs.Select(this.ToLastTransitionViewModel));

                    // Listeners are told the output list changed only after
                    // AvailableStateTransitionOutputs has been refilled.
                    Messager.Publish(new DiagramOutputListChangedMessage());

                    // Runs after the outputs exist so the host can relate them to the states that
                    // own them.
                    SequenceHost.UpdateParentStateForStOutputs(sequenceStates);
                }
            }

            // Forcing layout makes ActualWidth current; a width of 0 means the host has not been
            // laid out yet, so zooming is deferred through ZoomToFitOnLoad instead.
            this.SequenceHost.UpdateLayout();
            if (this.SequenceHost.ActualWidth > 0d)
            {
                this.SequenceHost.ZoomToFit();
            }
            else
            {
                this.SequenceHost.ZoomToFitOnLoad = true;
            }

            this.SequenceHost.RefreshView();

            // Without sequence programming the base program expander is forced open, since the
            // base state is then the only editable part.
            if (this.SequenceProgrammingSupported)
            {
                this.BaseProgramExpanderIsExpanded = expanderIsExpanded;
            }
            else
            {
                this.BaseProgramExpanderIsExpanded = true;
            }

            // Progress is hidden here only when the expander is closed or the base state has no
            // connections; otherwise this method leaves the indicator showing.
            if (!this.BaseProgramExpanderIsExpanded || !this.BaseState.BlockHost.Connections.Any())
            {
                this.HideProgress();
            }

            return true;
        }

        /// <summary>
        ///     Saves the program.
        /// </summary>
        /// <param name="path">The path.</param>
        private void SaveProgram(string path)
        {
            // A null or empty path returns silently and writes nothing.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // The archive is built in memory; nothing reaches disk until Save succeeds.
            var zipFile = new ZipFile();
            zipFile.UpdateEntry(this.blockFileName, this.blockFileContent);

            // Virtualized drives build the header from blockSourceId and the version read at load
            // time, while real drives use the drive's creation date and the drive's own program
            // version.
            ProgramBinaryGenerator programBinaryGenerator = this.DriveSettings.IsVirtualized
                ? new ProgramBinaryGenerator(1, this.blockSourceId, this.availableDriveMemorySize, this.programVersion)
                : new ProgramBinaryGenerator(
                    1,
                    DriveSettings.DriveCreationDate,
                    this.availableDriveMemorySize,
                    DriveSettings.ProgramVersion);

            // If generation throws, the user is told, the archive is disposed and the method
            // returns before any file is written.
            try
            {
                var sequenceBinary = programBinaryGenerator.GenerateSequenceBinaryFormat(this.SequenceHost);
                zipFile.UpdateEntry(this.programFileName, sequenceBinary);
            }
            catch (Exception)
            {
                MessageBox.Show(LocalizationProvider.GetString("MainViewModelSaveProgramBinaryFailure"),
                    LocalizationProvider.GetString("Error"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                zipFile.Dispose();
                return;
            }

            // Metadata loaded with the program takes priority over the drive's, except on an
            // online, non-virtualized drive, where the drive's metadata is always used.
            var meta = this.programMetadata ?? this.driveProgramMetadata;

            if (this.DriveSettings.IsOnline && !this.DriveSettings.IsVirtualized)
            {
                meta = this.driveProgramMetadata;
            }

            var metadataContent = meta.ToXmlString();
            zipFile.UpdateEntry(this.metadataFileName, metadataContent);

            // A failed save shows an error, and the finally block disposes the archive whether the
            // save succeeded or not.
            try
            {
                zipFile.Save(path);
            }
            catch (Exception)
            {
                MessageBox.Show(LocalizationProvider.GetString("MetadataZipFileAddEntryFailed"),
                    LocalizationProvider.GetString("Error"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                zipFile.Dispose();
            }
        }
        #endregion

        #region EventHandlers

        /// <summary>
        ///     Updates the selected element document when the message belongs to the sequence host.
        /// </summary>
        /// <param name="message">The message.</param>
        private void UpdateSelectedElementDocumentEventHandler(SelectedElementDocumentChangedMessage message)
        {
            var sequenceHost = this.SequenceHost;
            // Messages are matched by comparing the host's Id in string form with the message Id;
            // a missing host or another host's message is ignored.
            if (sequenceHost == null || sequenceHost.Id.ToString() != message.Id)
            {
                return;
            }

            this.SelectedElementDocument = message.Document;
        }
        #endregion
    }
}
