/*
 * Imports block-definition files and zipped program packages into the main view model and turns
 * the results into the lists the UI binds to. The two import methods read a plain block file or a
 * zip package. Any failure is reported with StopAllWaits, a log entry and a message box, and the
 * method returns null. The zip path also checks the needed AP engine version in the program binary
 * and compares the package metadata with the drive's. The two completion handlers take results of
 * those types, reject null or unsuitable ones, and refill the available blocks, inputs, outputs
 * and states through the Load helpers. The wait cursor is set while a handler works and is cleared
 * on each of its return paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Dravevio.NextGenAP.App.Messages;
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.Controls;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.Enums;
using Dravevio.NextGenAP.Controls.Io;
using Dravevio.NextGenAP.Controls.Io.ElementFactories;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
using Dravevio.NextGenAP.Controls.Models;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Core;
using Dravevio.NextGenAP.Core.Interfaces;
using Dravevio.NextGenAP.Core.Messages.APEngineStatus;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.Interface;
using Ionic.Zip;
using Microsoft.Practices.Prism;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        /// <summary>
        /// Rebuilds AvailableOutputs from the given outputs, creating the collection on first use
        /// and clearing it so a repeat import replaces the entries instead of appending. Null or
        /// empty input leaves the list empty and publishes nothing.
        /// </summary>
        private void LoadOutputElements(IEnumerable<BaseDiagramOutputElement> outputs)
        {
            if (AvailableOutputs == null) AvailableOutputs = new ObservableCollection<GroupedElementViewModel<BaseDiagramOutputElement>>();
            AvailableOutputs.Clear();
            if (outputs != null && outputs.Any())
            {
                AvailableOutputs.AddRange(outputs.Select(item => ToViewModel(item)));

                //Expand the output group with the smallest GroupOrder (#673)
                int smallestGroupOrder = outputs.Where(o => o.Visibility == IoElementVisibility.Visible).Min(o => (int?)o.GroupOrder) ?? 0;
                // The Min above runs over int?, so when no output is visible it yields null
                // instead of throwing, and the ?? turns that into 0. This line then picks the
                // first visible element in that lowest group. For example, visible orders 3, 1 and
                // 2 give 1, and the first visible element with order 1 supplies the group name.
                BaseDiagramOutputElement firstVisibleOutputElement = outputs.FirstOrDefault(o => o.Visibility == IoElementVisibility.Visible && o.GroupOrder == smallestGroupOrder);
                // No expand message is sent when the lowest visible order is 0 or less, which also
                // covers the case with no visible outputs.
                if (firstVisibleOutputElement != null && smallestGroupOrder > 0)
                {
                    Messager.Instance.Publish(new ExpandOutputExpanderMessage(DriveSettings.Channel, DriveSettings.DriveNode, firstVisibleOutputElement.GroupName));
                }
            }
        }

        /// <summary>
        /// Works the same way as LoadOutputElements but for AvailableInputs: it creates and clears
        /// the collection, adds one view model per input, and publishes an expand message for the
        /// lowest visible group only when that group's order is above 0.
        /// </summary>
        private void LoadInputElements(IEnumerable<BaseBlockIoElement> inputs)
        {
            if (AvailableInputs == null) AvailableInputs = new ObservableCollection<GroupedElementViewModel<BaseBlockIoElement>>();
            AvailableInputs.Clear();
            if (inputs != null && inputs.Any())
            {
                AvailableInputs.AddRange(inputs.Select(item => ToViewModel(item)));

                //Expand the input group with the smallest GroupOrder (#673)
                int smallestGroupOrder = inputs.Where(i => i.Visibility == IoElementVisibility.Visible).Min(i => (int?)i.GroupOrder) ?? 0;
                // For example, if the visible inputs have orders 2 and 2 and 5, the first input
                // with order 2 names the group to expand.
                BaseBlockIoElement firstVisibleInputElement = inputs.FirstOrDefault(i => i.Visibility == IoElementVisibility.Visible && i.GroupOrder == smallestGroupOrder);
                if (firstVisibleInputElement != null && smallestGroupOrder > 0)
                {
                    Messager.Instance.Publish(new ExpandInputExpanderMessage(DriveSettings.Channel, DriveSettings.DriveNode, firstVisibleInputElement.GroupName));
                }
            }
        }

        /// <summary>
        /// Rebuilds AvailableStates the same way through ConvertToViewModel, but no group is
        /// expanded for states.
        /// </summary>
        private void LoadStateElements(IEnumerable<SequenceStateElement> states)
        {
            if (AvailableStates == null) AvailableStates = new ObservableCollection<GroupedElementViewModel<SequenceStateElement>>();
            AvailableStates.Clear();
            if (states != null && states.Any())
            {
                AvailableStates.AddRange(states.Select(item => ConvertToViewModel(item)));
            }
        }

        /// <summary>
        /// Applies the result of a block-and-program package import. It rejects the result when it
        /// is null, when the drive type is unsupported, or when the AP engine versions differ.
        /// Otherwise it opens the program binary in the diagram.
        /// </summary>
        void ControlsToBlockAndProgramFileImportCompleted(object sender, BlockFileAndProgramFileImportResult e)
        {
            DisplayTestDialog(false);
            Mouse.OverrideCursor = Cursors.Wait;

            // A null result only restores the cursor. No warning is shown and StopAllWaits is not
            // called.
            if (e == null)
            {
                Mouse.OverrideCursor = null;
                return;
            }

            if (!e.IsDriveTypeSupported)
            {
                StopAllWaits();
                MessageBox.Show(Translate("#ProgramDownload_HeliosPlusAPENotSupported"), Translate("#ProgramDownload_Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                Mouse.OverrideCursor = null;
                return;
            }

            var currentApEngineVersion = DriveSettings.ApEngineVersion;
            var pgzApEngineVersion = e.NeededApEngineVersion;
            // Only the low byte of each version is compared, which is the part the import's
            // support check shows as the major number. For example, 0x0103 and 0x0203 both reduce
            // to 3 and pass.
            if ((byte)currentApEngineVersion != (byte)pgzApEngineVersion)
            {
                StopAllWaits();
                MessageBox.Show(Translate("#ProgramDownload_VersionsNotEqual"), Translate("#ProgramDownload_Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                Mouse.OverrideCursor = null;
                return;
            }

            // The block, input, output and state lists are replaced only in standalone mode.
            // Otherwise the import leaves those result fields unset and the current lists stay as
            // they are.
            if (DriveSettings.StandaloneApp)
            {
                AvailableBlocks.Clear();
                AvailableBlocks.AddRange(e.Blocks.Select(item => ToBlockElementViewModel(item)));
                LoadInputElements(e.SystemInputs);
                LoadOutputElements(e.SystemOutputs);
                LoadStateElements(e.States);
                SequenceProgrammingSupported = e.SequenceProgrammingSupported;
            }

            // Runs in both modes and hands the diagram the parser that already read the program
            // binary during the import.
            OpenBinaryFileStreamInDiagram(e.ProgramFileParser);
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Applies a block-file import result. It replaces all available lists, refreshes the UI
        /// and then publishes an unlock-password message for this drive's channel and node.
        /// </summary>
        void BlocksToUiImportCompleted(object sender, BlockFileImportResult e)
        {
            DisplayTestDialog(false);
            // StopAllWaits is called here only in standalone mode, and it runs before the null
            // check, so a null result still ends the waits there.
            if (StandaloneApp)
            {
                StopAllWaits();
            }

            if (e == null)
            {
                Mouse.OverrideCursor = null;
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            AvailableBlocks.Clear();
            AvailableBlocks.AddRange(e.Blocks.Select(item => ToBlockElementViewModel(item)));
            LoadInputElements(e.SystemInputs);
            LoadOutputElements(e.SystemOutputs);
            LoadStateElements(e.States);
            RefreshUserInterface();
            // Sent after the lists and the UI are refreshed, with null as the last argument.
            Messager.Instance.Publish(new UnlockPasswordMessage(DriveSettings.Channel, DriveSettings.DriveNode, null));
            SequenceProgrammingSupported = e.SequenceProgrammingSupported;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Puts the UI into a busy, cancellable state. It disables user input with the unlock text,
        /// shows the test dialog, enables cancelation and sets the wait cursor.
        /// </summary>
        private void HandleUnlockPasswordRequest(object sender, CommandCancelationToken e)
        {
            try
            {
                DisableUserInputs(this, Translate("#TryingToUnlockAp"));
                DisplayTestDialog(true);
                ProgressViewModel.EnableCancelationProcess(this);
                Mouse.OverrideCursor = Cursors.Wait;
            }
            catch (Exception ex)
            {
                // A failure in any of these steps is only logged under the translated message. It
                // is not rethrown, so the caller sees no error.
                var msg = Translate("#UnlockApHasFailed");
                Logger.Instance.Error(ex.ToString(), msg);
            }
        }

        /// <summary>
        /// Reads a plain block-definition file. The source text and line counter go into the view
        /// model's fields, and the parsed blocks go into the returned result. It returns null after
        /// reporting when reading fails.
        /// </summary>
        private BlockFileImportResult ImportBlockDefinitionFile(string fileName)
        {
            var factory = new BlockDefinitionFileBlockFactory();
            // A fixed group id is used here, unlike the package import, which takes it from the
            // drive settings or the binary.
            factory.OpenControlGroupId = 0x02000000;

            try
            {
                blockFileContent = factory.ReadSourceCodeFromFile(fileName);
                blockSourceId = factory.ProgramSourceLineCounter;
            }
            catch (Exception ex)
            {
                StopAllWaits();

                var msg = Translate("#FailedToReadSourceCode");
                Logger.Instance.Error(ex.ToString(), msg);
                MessageBox.Show(msg, Translate("#ProgramDownload_Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }

            // Runs only after a successful read, because the factory carries the source it just
            // read into ParseParsedProgram.
            return ParseParsedProgram(factory);
        }

        /// <summary>
        /// Reads a zip package whose program directory holds block definitions, a program binary
        /// and optional JSON metadata. It validates the binary's AP engine version and builds a
        /// result. It returns null after reporting on any failure.
        /// </summary>
        private BlockFileAndProgramFileImportResult ImportBlockDefinitionAndProgramFile(string fileName)
        {
            // Clears the field first so a failed or non-standalone import keeps no stale metadata
            // from an earlier package. Only the standalone branch sets the field again.
            this.programMetadata = null;

            try
            {
                using (var zip = ZipFile.Read(fileName))
                {
                    // Takes the first entry whose name starts with the program directory prefix,
                    // whichever entry that is.
                    var programDirectory = zip.Entries.FirstOrDefault(e => e.FileName.StartsWith($"{Constants.ProgramDirName}/")); // e.g. Programs/
                    var programFile = zip.Entries.FirstOrDefault(e => e.FileName.StartsWith($"{Constants.ProgramDirName}/") && e.FileName.EndsWith(Constants.ProgramFileExtension)); // e.g. Programs/*.nrg
                    var programMetadataFile = zip.Entries.FirstOrDefault(e => e.FileName.StartsWith($"{Constants.ProgramDirName}/") && e.FileName.EndsWith(Constants.ProgramMetadataFileExtension)); // e.g. Programs/*.json

                    bool pgzIsNewerVersion = false;
                    // Without a metadata file, pgzIsNewerVersion stays false and no metadata is
                    // stored.
                    if (programMetadataFile != null)
                    {
                        ProgramMetadata programMetadata = new ProgramMetadata();
                        // Load meta data file
                        using (MemoryStream memStream = new MemoryStream())
                        {
                            programMetadataFile.Extract(memStream);
                            // Extract leaves the position at the end of the stream, so without
                            // this rewind ReadToEnd would return an empty string.
                            memStream.Seek(0, SeekOrigin.Begin);
                            using (StreamReader reader = new StreamReader(memStream))
                            {
                                programMetadata = ProgramMetadata.Load(reader.ReadToEnd());
                            }
                        }

                        if (!DriveSettings.StandaloneApp)
                        {
                            // When the drive's metadata has a deprecation date, the package counts
                            // as newer when IsSameOrNewerDeprecationDate returns false for the
                            // drive date against the package date. Otherwise the assembly build
                            // dates are compared.
                            if (!string.IsNullOrEmpty(driveProgramMetadata.PGZVersionInformation.VersionDeprecationDate)) // new pgz version information
                            {
                                if (!IsSameOrNewerDeprecationDate(driveProgramMetadata.PGZVersionInformation.VersionDeprecationDate, programMetadata.PGZVersionInformation.VersionDeprecationDate))
                                {
                                    pgzIsNewerVersion = true;
                                }
                            }
                            else // use the old pgz version information in case of non existing new information
                            {
                                if (driveProgramMetadata.PGZVersionInformation.AssemblyBuildDate < programMetadata.PGZVersionInformation.AssemblyBuildDate)
                                {
                                    pgzIsNewerVersion = true;
                                }
                            }
                        }
                        else
                        {
                            // The local variable shadows the field, so this.programMetadata is
                            // needed to store it.
                            this.programMetadata = programMetadata;
                        }
                    }

                    using (MemoryStream memStreamBlocks = new MemoryStream())
                    using (MemoryStream memStreamSource = new MemoryStream())
                    {
                        // If no entry lies under the program directory, or none has the program
                        // extension, the variable is null. The resulting exception here is caught
                        // by the outer catch and reported as a file-open failure.
                        programDirectory.Extract(memStreamBlocks);
                        // Both streams are rewound after extraction so that the later ToArray
                        // calls and reads see complete data that starts at the beginning.
                        memStreamBlocks.Position = 0;
                        programFile.Extract(memStreamSource);
                        memStreamSource.Position = 0;

                        var factory = new BlockDefinitionFileBlockFactory();
                        factory.OpenControlGroupId = DriveSettings.ControlGroup;

                        var result = new BlockFileAndProgramFileImportResult();

                        var programBinaryParser = new ProgramBinaryParser();

                        // Analyze the program versions for ExProg detection in CreateBlocksFromFactory()
                        try
                        {
                            // The parser gets its own copy built from ToArray, so its reads do not
                            // move memStreamSource. The copy is disposed right after
                            // initialization.
                            using (MemoryStream memStreamVersions = new MemoryStream(memStreamSource.ToArray()))
                            {
                                programBinaryParser.InitializeFromPgzFile(memStreamVersions);
                            }
                        }
                        catch (Exception ex)
                        {
                            StopAllWaits();
                            
                            var msg = Translate("#FailedToReadBinaryCode");
                            Logger.Instance.Error(ex.ToString(), msg);
                            MessageBox.Show(msg, Translate("#ProgramDownload_Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);

                            return null;
                        }

                        // check supported AP Engine version
                        if (!BinaryHelper.IsVersionSupported(Constants.SupportedApEngineVersions, programBinaryParser.NeededApEngineVersion))
                        {
                            StopAllWaits();
                            
                            // The low byte is shown as the major number and the next byte as the
                            // minor number. For example, 0x0102 is shown with major 2 and minor 1.
                            var major = (byte)programBinaryParser.NeededApEngineVersion;
                            var minor = (byte)(programBinaryParser.NeededApEngineVersion >> 8);
                            
                            MessageBox.Show(string.Format(Translate("#Test_VersionNotSupported"), major, minor), Translate("#ProgramDownload_Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            
                            return null;
                        }

                        if (!DriveSettings.StandaloneApp)
                        {
                            // In non-standalone mode the factory is initialized from the block
                            // bytes, but no blocks, inputs, outputs or states are copied into the
                            // result.
                            factory.InitializeFromPgzFile(memStreamBlocks.ToArray());
                            blockSourceId = factory.ProgramSourceLineCounter;
                        }
                        else
                        {
                            BlockFileImportResult simulatorResult;

                            try
                            {
                                // In standalone mode the group id set from the drive settings is
                                // replaced by the needed AP engine version before the source is
                                // read.
                                factory.OpenControlGroupId = programBinaryParser.NeededApEngineVersion;
                                blockFileContent = factory.ReadProgramSourceCode(memStreamBlocks.ToArray());
                                blockSourceId = factory.ProgramSourceLineCounter;
                            }
                            catch (Exception ex)
                            {
                                StopAllWaits();

                                var msg = Translate("#FailedToReadSourceCode");
                                Logger.Instance.Error(ex.ToString(), msg);
                                MessageBox.Show(msg, Translate("#ProgramDownload_Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                                
                                return null;
                            }

                            // Copies the parsed lists and the sequence flag onto the combined
                            // result, because the completion handler reads them from there in
                            // standalone mode.
                            simulatorResult = ParseParsedProgram(factory);
                            result.Blocks = simulatorResult.Blocks;
                            result.SystemInputs = simulatorResult.SystemInputs;
                            result.SystemOutputs = simulatorResult.SystemOutputs;
                            result.States = simulatorResult.States;
                            result.SequenceProgrammingSupported = simulatorResult.SequenceProgrammingSupported;
                        }


                        result.ProgramFileParser = programBinaryParser;
                        result.ProgramSourceLineCounter = factory.ProgramSourceLineCounter;
                        result.UseDataDictionaryWithoutFile = factory.UseDataDictionaryWithoutFile;
                        // The flag is the inverse of pgzIsNewerVersion. Without metadata, or in
                        // standalone mode, it stays true. It becomes false only when the drive
                        // comparison marked the package newer.
                        result.IsVersionDeprecated = !pgzIsNewerVersion;

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches everything not handled by the inner catches, such as an unreadable zip,
                // a metadata load error or a missing entry, and reports it as a file-open failure.
                StopAllWaits();

                var msg = Translate("#FileOpenFailErrorMessage");
                Logger.Instance.Error(ex.ToString(), msg);
                MessageBox.Show(msg, Translate("#ProgramDownload_Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
        }
    }
}
