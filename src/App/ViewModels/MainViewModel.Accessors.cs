/*
 * Gives MainViewModel a set of untyped entry points: each static helper takes its targets as
 * object, casts them to one concrete type and forwards to a single property, method, event or
 * library call, returning reference results as object and value results typed. The helpers declare
 * no fields and share no state, so their order matters only where the forwarded API needs one, as
 * with enumerators and streams. A wrong runtime type makes a cast throw InvalidCastException. A
 * null target passes the cast and then throws NullReferenceException on member access, except in
 * the few helpers noted below that accept null. The groups cover block file import, program
 * metadata, drive connection settings, diagram hosts, undo and redo, printing and WPF visual tree
 * calls.
 */
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.App.ViewModels.Printing;
using Dravevio.NextGenAP.Controls;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.Io;
using Dravevio.NextGenAP.Controls.Io.ElementFactories;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
using Dravevio.NextGenAP.Controls.Messages.AppMessages;
using Dravevio.NextGenAP.Controls.SequenceElements;
using Dravevio.NextGenAP.Core.Messages.DriveConnection;
using Dravevio.NextGenAP.Core.Models;
using Core.Lib.BaseClass;
using Core.Lib.Interface;
using Core.Utils;
using Ionic.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        /// <summary>
        /// message must be a string or null; any other type fails the cast rather than being
        /// converted through ToString.
        /// </summary>
        internal static void SetBusyMessage(object viewModel, object message)
        {
            ((ProgressViewModel)viewModel).BusyMessage = (string)message;
        }

        internal static void ShowProgressReport(object viewModel)
        {
            ((ProgressViewModel)viewModel).ShowProgressReportDialog();
        }

        /// <summary>
        /// The engine version is stored on the factory instance, and the factory getters below read
        /// values that the factory itself holds.
        /// </summary>
        internal static void SetFactoryApEngineVersion(object factory, uint version)
        {
            ((BlockDefinitionFileBlockFactory)factory).ApEngineVersion = version;
        }

        /// <summary>
        /// The string cast picks the path overload of ParseBlockFile, while ParseBlockFileFromBytes
        /// picks the byte[] overload. The parsed result is returned untyped for the caller to cast.
        /// </summary>
        internal static object ParseBlockFileFromPath(object factory, object path)
        {
            return ((BlockDefinitionFileBlockFactory)factory).ParseBlockFile((string)path);
        }

        internal static uint GetBlockLibraryVersion(object factory)
        {
            return ((BlockDefinitionFileBlockFactory)factory).BlockLibraryVersion;
        }

        /// <summary>
        /// Extracting writes the entry's content into the stream and moves its position past the
        /// written bytes. Code that reads the same stream afterwards has to move it back first, for
        /// example with SeekStream or SetStreamPosition.
        /// </summary>
        internal static void ExtractZipEntry(object entry, object stream)
        {
            ((ZipEntry)entry).Extract((Stream)stream);
        }

        /// <summary>
        /// Returns the new absolute position. Offset 0 from SeekOrigin.Begin gives 0, and offset -4
        /// from SeekOrigin.End on a 10-byte stream gives 6. A stream that cannot seek throws
        /// NotSupportedException.
        /// </summary>
        internal static long SeekStream(object stream, long offset, SeekOrigin origin)
        {
            return ((Stream)stream).Seek(offset, origin);
        }

        /// <summary>
        /// Reads from the reader's current position to the end, so the text covers only what has
        /// not been consumed yet. A reader already at its end gives an empty string.
        /// </summary>
        internal static object ReadAllText(object reader)
        {
            return ((TextReader)reader).ReadToEnd();
        }

        /// <summary>
        /// The XML text goes to ProgramMetadata.FromXml, and the returned object is the type that
        /// GetMetadataDriveProperties and the metadata setters cast to.
        /// </summary>
        internal static object ParseProgramMetadata(object xml)
        {
            return ProgramMetadata.FromXml((string)xml);
        }

        internal static object GetMetadataDriveProperties(object metadata)
        {
            return ((ProgramMetadata)metadata).DriveProperties;
        }

        internal static object GetLoadingPackageVersion(object driveProperties)
        {
            return ((DriveProperties)driveProperties).LoadingPackageVersion;
        }

        /// <summary>
        /// Accepts null: a null argument passes the cast and gives true, so callers need no
        /// separate null check.
        /// </summary>
        internal static bool IsNullOrEmptyText(object text)
        {
            return string.IsNullOrEmpty((string)text);
        }

        internal static object GetProductFamily(object driveProperties)
        {
            return ((DriveProperties)driveProperties).ProductFamily;
        }

        /// <summary>
        /// Uses the string inequality operator, which is ordinal, case-sensitive and accepts nulls.
        /// Two nulls count as equal, a single null differs, and "Ab" differs from "ab".
        /// </summary>
        internal static bool TextsDiffer(object first, object second)
        {
            return (string)first != (string)second;
        }

        /// <summary>
        /// Setting Position is the absolute form of SeekStream with SeekOrigin.Begin.
        /// </summary>
        internal static void SetStreamPosition(object stream, long position)
        {
            ((Stream)stream).Position = position;
        }

        /// <summary>
        /// ToArray copies the whole stream contents whatever the current Position is, so no rewind
        /// is needed before this call.
        /// </summary>
        internal static object MemoryStreamToArray(object stream)
        {
            return ((MemoryStream)stream).ToArray();
        }

        /// <summary>
        /// The byte comes from BinaryHelper.GetMinor; how it is taken from the version value is
        /// decided there.
        /// </summary>
        internal static byte GetMinorVersion(uint version)
        {
            return BinaryHelper.GetMinor(version);
        }

        /// <summary>
        /// arguments must be an object[], and a string[] also passes through array covariance.
        /// Format "{0}-{1}" with arguments {"A", 7} gives "A-7". A placeholder index beyond the
        /// array throws FormatException.
        /// </summary>
        internal static object FormatText(object format, object arguments)
        {
            return string.Format((string)format, (object[])arguments);
        }

        /// <summary>
        /// Only forwards the byte array; whatever the factory reads from it is kept in the factory
        /// instance.
        /// </summary>
        internal static void ParseFactoryBlockFileVersion(object factory, object data)
        {
            ((BlockDefinitionFileBlockFactory)factory).ParseBlockFileVersion((byte[])data);
        }

        internal static object ParseBlockFileFromBytes(object factory, object data)
        {
            return ((BlockDefinitionFileBlockFactory)factory).ParseBlockFile((byte[])data);
        }

        /// <summary>
        /// This setter and the next three fill a BlockFileAndProgramFileImportResult one property
        /// at a time. parser must be a ProgramBinaryParser or null.
        /// </summary>
        internal static void SetImportProgramFileParser(object result, object parser)
        {
            ((BlockFileAndProgramFileImportResult)result).ProgramFileParser = (ProgramBinaryParser)parser;
        }

        internal static void SetImportBlockFileVersion(object result, uint value)
        {
            ((BlockFileAndProgramFileImportResult)result).BlockFileVersion = value;
        }

        internal static bool GetFactorySequenceProgrammingSupported(object factory)
        {
            return ((BlockDefinitionFileBlockFactory)factory).SequenceProgrammingSupported;
        }

        internal static void SetImportSequenceProgrammingSupported(object result, bool value)
        {
            ((BlockFileAndProgramFileImportResult)result).SequenceProgrammingSupported = value;
        }

        internal static void SetImportMetadataMatched(object result, bool value)
        {
            ((BlockFileAndProgramFileImportResult)result).MetadataMatched = value;
        }

        /// <summary>
        /// A null text throws NullReferenceException here, unlike IsNullOrEmptyText.
        /// </summary>
        internal static int GetTextLength(object text)
        {
            return ((string)text).Length;
        }

        /// <summary>
        /// Follows string.Substring. For "abcdef", start 2 with length 3 gives "cde", while start 4
        /// with length 3 runs past the end and throws ArgumentOutOfRangeException.
        /// </summary>
        internal static object GetSubstring(object text, int startIndex, int length)
        {
            return ((string)text).Substring(startIndex, length);
        }

        /// <summary>
        /// Equals is called on the first string, so a null first argument throws, while a null
        /// second argument just gives false. The comparison is ordinal, like TextsDiffer.
        /// </summary>
        internal static bool TextsEqual(object first, object second)
        {
            return ((string)first).Equals((string)second);
        }

        internal static void SetBlocksLoaded(object settings, bool value)
        {
            ((DriveSettings)settings).BlocksLoaded = value;
        }

        /// <summary>
        /// Application.Current is null when the process has no WPF Application object, so callers
        /// receive null here instead of an exception.
        /// </summary>
        internal static object GetCurrentApplication()
        {
            return Application.Current;
        }

        /// <summary>
        /// Accepts any DispatcherObject, including the Application returned by
        /// GetCurrentApplication.
        /// </summary>
        internal static object GetDispatcher(object dispatcherObject)
        {
            return ((DispatcherObject)dispatcherObject).Dispatcher;
        }

        /// <summary>
        /// The factory limits come back as uint, so callers need no further cast.
        /// </summary>
        internal static uint GetAvailableDriveMemorySize(object factory)
        {
            return ((BlockDefinitionFileBlockFactory)factory).AvailableDriveMemorySize;
        }

        internal static uint GetBlockLimit(object factory)
        {
            return ((BlockDefinitionFileBlockFactory)factory).BlockLimit;
        }

        /// <summary>
        /// Casts to BlockFileImportResult, not to BlockFileAndProgramFileImportResult, which
        /// SetImportSequenceProgrammingSupported uses.
        /// </summary>
        internal static void SetBlockImportSequenceProgrammingSupported(object result, bool value)
        {
            ((BlockFileImportResult)result).SequenceProgrammingSupported = value;
        }

        internal static bool GetBlocksLoaded(object settings)
        {
            return ((DriveSettings)settings).BlocksLoaded;
        }

        internal static object GetGroupedElement(object groupedElement)
        {
            return ((GroupedElementViewModel)groupedElement).Element;
        }

        /// <summary>
        /// outputElement must be a BaseDiagramOutputElement and linkedElement a BaseIoElement.
        /// IsValidForBlockOutput makes the whole decision.
        /// </summary>
        internal static bool OutputAcceptsElement(object outputElement, object linkedElement)
        {
            return ((BaseDiagramOutputElement)outputElement).IsValidForBlockOutput((BaseIoElement)linkedElement);
        }

        /// <summary>
        /// VisualTreeHelper.HitTest returns the topmost visual at a point given in the coordinates
        /// of reference, or null when nothing is hit.
        /// </summary>
        internal static object HitTestVisual(object reference, Point point)
        {
            return VisualTreeHelper.HitTest((Visual)reference, point);
        }

        /// <summary>
        /// A null result from HitTestVisual passes the cast and then throws here, so a miss has to
        /// be checked before this call.
        /// </summary>
        internal static object GetVisualHit(object hitTestResult)
        {
            return ((HitTestResult)hitTestResult).VisualHit;
        }

        /// <summary>
        /// The value may be inherited from an ancestor element and may be null.
        /// </summary>
        internal static object GetDataContext(object element)
        {
            return ((FrameworkElement)element).DataContext;
        }

        /// <summary>
        /// Together with MoveEnumeratorNext and GetEnumeratorCurrent, this walks any non-generic
        /// sequence. Call MoveEnumeratorNext first and read Current only while it returns true.
        /// Reading Current before the first move or after the end is undefined or throws, depending
        /// on the collection.
        /// </summary>
        internal static object GetEnumeratorOf(object enumerable)
        {
            return ((IEnumerable)enumerable).GetEnumerator();
        }

        internal static object GetEnumeratorCurrent(object enumerator)
        {
            return ((IEnumerator)enumerator).Current;
        }

        /// <summary>
        /// object.Equals accepts null on either side and otherwise uses the first argument's
        /// Equals. Two separately boxed 3s therefore count as equal, although they are different
        /// objects.
        /// </summary>
        internal static bool AreEqual(object first, object second)
        {
            return object.Equals(first, second);
        }

        internal static bool MoveEnumeratorNext(object enumerator)
        {
            return ((IEnumerator)enumerator).MoveNext();
        }

        /// <summary>
        /// description must be a string or null. The two ints reach the manager unchanged.
        /// </summary>
        internal static void UndoManagerSaveState(object undoRedoManager, object description, int orderNumber, int nextGenSeqTypeProgIndex)
        {
            ((IUndoRedoManager)undoRedoManager).SaveStateToUndoStack((string)description, orderNumber, nextGenSeqTypeProgIndex);
        }

        internal static bool GetMessageIsMaximized(object message)
        {
            return ((IsMaximizedChangedMessage)message).IsMaximized;
        }

        internal static object GetHostActiveSequenceState(object sequenceHost)
        {
            return ((SequenceHost)sequenceHost).ActiveSequenceState;
        }

        internal static bool GetHostIsMaximized(object host)
        {
            return ((BaseHost)host).IsMaximized;
        }

        internal static void SetHostIsMaximized(object host, bool value)
        {
            ((BaseHost)host).IsMaximized = value;
        }

        internal static object GetRequestedSequenceState(object message)
        {
            return ((DeleteSequenceStateRequestMessage)message).SelectedSequenceState;
        }

        internal static object HostPrintCopy(object host)
        {
            return ((DiagramHost)host).GetPrintHostCopy();
        }

        internal static object GetPanelChildren(object panel)
        {
            return ((Panel)panel).Children;
        }

        /// <summary>
        /// UIElementCollection.Add returns the index of the inserted element, for example 0 on an
        /// empty panel. An element that already has a parent throws InvalidOperationException.
        /// </summary>
        internal static int AddChildElement(object children, object element)
        {
            return ((UIElementCollection)children).Add((UIElement)element);
        }

        /// <summary>
        /// action must be a plain Action delegate; a delegate of another type with the same
        /// signature fails the cast.
        /// </summary>
        internal static void SetRefreshPrintPreviewAction(object printSettings, object action)
        {
            ((PrintSettingsViewModel)printSettings).RefreshPrintPreviewAction = (Action)action;
        }

        internal static void SetDataContext(object element, object dataContext)
        {
            ((FrameworkElement)element).DataContext = dataContext;
        }

        internal static PrintingScale GetSelectedScale(object printSettings)
        {
            return ((PrintSettingsViewModel)printSettings).SelectedScale;
        }

        /// <summary>
        /// GetPattern returns null when the peer does not support the pattern, and InvokeProvider
        /// then throws on that null.
        /// </summary>
        internal static object GetAutomationPattern(object peer, PatternInterface patternInterface)
        {
            return ((AutomationPeer)peer).GetPattern(patternInterface);
        }

        /// <summary>
        /// Invoke triggers the control's invoke action through UI Automation, the way a click does
        /// for a button.
        /// </summary>
        internal static void InvokeProvider(object provider)
        {
            ((IInvokeProvider)provider).Invoke();
        }

        internal static void SetStateSequenceHost(object sequenceState, object sequenceHost)
        {
            ((SequenceStateElement)sequenceState).SequenceHost = (SequenceHost)sequenceHost;
        }

        internal static void SetElementOrder(object element, int order)
        {
            ((BaseElement)element).Order = order;
        }

        /// <summary>
        /// Takes no target, unlike most helpers here; DiagramHostHelper.Resolve supplies the
        /// instance.
        /// </summary>
        internal static object ResolveDiagramHost()
        {
            return DiagramHostHelper.Resolve();
        }

        internal static void SetHelperHost(object helper, object host)
        {
            ((DiagramHostHelper)helper).SetHost((DiagramHost)host);
        }

        internal static void HostUpdateElementInspector(object host)
        {
            ((DiagramHost)host).UpdateElementInspector();
        }

        internal static void SetBaseProgramSequenceState(object sequenceHost, object sequenceState)
        {
            ((SequenceHost)sequenceHost).BaseProgramSequenceState = (SequenceStateElement)sequenceState;
        }

        /// <summary>
        /// FindResource searches the element, its ancestors and the application resources, and
        /// throws ResourceReferenceKeyNotFoundException when the key is absent. A brush found this
        /// way must be a SolidColorBrush to pass through SetOnlineModeBackgroundBrush.
        /// </summary>
        internal static object FindElementResource(object element, object resourceKey)
        {
            return ((FrameworkElement)element).FindResource(resourceKey);
        }

        internal static void SetOnlineModeBackgroundBrush(object host, object brush)
        {
            ((BaseHost)host).OnlineModeBackgroundBrush = (SolidColorBrush)brush;
        }

        internal static void SetHostActiveSequenceState(object sequenceHost, object sequenceState)
        {
            ((SequenceHost)sequenceHost).ActiveSequenceState = (SequenceStateElement)sequenceState;
        }

        /// <summary>
        /// Both gesture helpers act on the given host's delete command, which the host itself
        /// manages.
        /// </summary>
        internal static void ClearDeleteInputGestures(object host)
        {
            ((BaseHost)host).ClearInputGesturesFromDeleteCommand();
        }

        internal static void AddDeleteInputGestures(object host)
        {
            ((BaseHost)host).AddInputGesturesToDeleteCommand();
        }

        /// <summary>
        /// handler must be exactly an EventHandler. Each call adds one more subscription, so
        /// subscribing twice makes the handler run twice for each event; the same holds for the
        /// Undone and Redone helpers.
        /// </summary>
        internal static void AddUndoStateSavedHandler(object undoRedoManager, object handler)
        {
            ((IUndoRedoManager)undoRedoManager).UndoStateSaved += (EventHandler)handler;
        }

        internal static void AddUndoneHandler(object undoRedoManager, object handler)
        {
            ((IUndoRedoManager)undoRedoManager).Undone += (EventHandler)handler;
        }

        internal static void AddRedoneHandler(object undoRedoManager, object handler)
        {
            ((IUndoRedoManager)undoRedoManager).Redone += (EventHandler)handler;
        }

        /// <summary>
        /// Returns the int that the manager reports for its redo stack without running the redo;
        /// UndoManagerRedo is the separate call that does that.
        /// </summary>
        internal static int PeekRedoStateOrder(object undoRedoManager)
        {
            return ((IUndoRedoManager)undoRedoManager).PeekSequenceStateOrderFromRedoStack();
        }

        /// <summary>
        /// The cast needs a List&lt;SequenceStateElement&gt; or a subclass of it; an array or any
        /// other IList fails.
        /// </summary>
        internal static int GetSequenceStateCount(object sequenceStates)
        {
            return ((List<SequenceStateElement>)sequenceStates).Count;
        }

        internal static void UndoManagerRedo(object undoRedoManager)
        {
            ((IUndoRedoManager)undoRedoManager).RedoState();
        }

        /// <summary>
        /// Channel and DriveNode are read from the host here, while SetSettingsChannel and
        /// SetSettingsDriveNode write the same pair into DriveSettings.
        /// </summary>
        internal static int GetHostChannel(object host)
        {
            return ((BaseHost)host).Channel;
        }

        internal static int GetHostDriveNode(object host)
        {
            return ((BaseHost)host).DriveNode;
        }

        internal static int PeekUndoStateOrder(object undoRedoManager)
        {
            return ((IUndoRedoManager)undoRedoManager).PeekSequenceStateOrderFromUndoStack();
        }

        internal static void UndoManagerUndo(object undoRedoManager)
        {
            ((IUndoRedoManager)undoRedoManager).UndoState();
        }

        internal static object GetLockAccessibility(object message)
        {
            return ((DriveWritingLockMessage)message).Accessibility;
        }

        /// <summary>
        /// action must be an Action; scheduling and priority handling are left to ThreadUtil.
        /// </summary>
        internal static void RunInUiThread(object action, DispatcherPriority priority)
        {
            ThreadUtil.ExecuteInUiThread((Action)action, priority);
        }

        internal static object GetConnectedDriveName(object message)
        {
            return ((DriveConnectedMessage)message).DriveName;
        }

        /// <summary>
        /// driveName must be a string or null.
        /// </summary>
        internal static void SetSettingsDriveName(object settings, object driveName)
        {
            ((DriveSettings)settings).DriveName = (string)driveName;
        }

        internal static void SetSettingsChannel(object settings, int value)
        {
            ((DriveSettings)settings).Channel = value;
        }

        internal static void SetSettingsDriveNode(object settings, int value)
        {
            ((DriveSettings)settings).DriveNode = value;
        }

        internal static void SetSettingsIsConnected(object settings, bool value)
        {
            ((DriveSettings)settings).IsConnected = value;
        }

        internal static bool GetConnectedIsDemo(object message)
        {
            return ((DriveConnectedMessage)message).IsDemo;
        }

        internal static uint GetConnectedApEngineVersion(object message)
        {
            return ((DriveConnectedMessage)message).ApEngineVersion;
        }

        internal static void SetSettingsApEngineVersion(object settings, uint value)
        {
            ((DriveSettings)settings).ApEngineVersion = value;
        }

        internal static void SetSettingsBlockLibVersion(object settings, uint value)
        {
            ((DriveSettings)settings).BlockLibVersion = value;
        }

        internal static void SetHostChannel(object host, int channel)
        {
            ((BaseHost)host).Channel = channel;
        }

        internal static void SetHostDriveNode(object host, int driveNode)
        {
            ((BaseHost)host).DriveNode = driveNode;
        }

        internal static object GetConnectedDriveProperties(object message)
        {
            return ((DriveConnectedMessage)message).DriveProperties;
        }

        internal static void SetMetadataDriveProperties(object metadata, object driveProperties)
        {
            ((ProgramMetadata)metadata).DriveProperties = (DriveProperties)driveProperties;
        }

        /// <summary>
        /// The metadata keeps engine and library versions as strings, while DriveSettings takes
        /// them as uint, so the values must be converted between the two forms.
        /// </summary>
        internal static void SetMetadataEngineVersion(object metadata, object version)
        {
            ((ProgramMetadata)metadata).APEngineVersion = (string)version;
        }

        internal static void SetMetadataLibraryVersion(object metadata, object version)
        {
            ((ProgramMetadata)metadata).APLibraryVersion = (string)version;
        }

        internal static void SetMetadataVersion(object metadata, object version)
        {
            ((ProgramMetadata)metadata).Version = (string)version;
        }

        internal static void SetMetadataIsDemoMode(object metadata, bool value)
        {
            ((ProgramMetadata)metadata).IsDemoMode = value;
        }

        /// <summary>
        /// GetExecutingAssembly returns the assembly that contains MainViewModel, not the one that
        /// contains the caller.
        /// </summary>
        internal static object GetExecutingAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        internal static object GetAssemblyLocation(object assembly)
        {
            return ((Assembly)assembly).Location;
        }

        /// <summary>
        /// Path.GetDirectoryName returns null for a root path such as C:\. Chaining it with
        /// GetAssemblyLocation and GetExecutingAssembly gives the folder that holds the assembly
        /// file.
        /// </summary>
        internal static object GetDirectoryName(object path)
        {
            return Path.GetDirectoryName((string)path);
        }
    }
}
