/*
 * Wires the block import, zip save and diagram-open commands, and loads program data into the
 * diagram. A zip path is checked entry by entry and rejected with an error dialog before anything
 * is imported; otherwise it goes to the zip import command. Raw bytes or a prepared parser go
 * through LoadProgram. On success the file-opened event is raised, then undo and redo are
 * executed. Failures detach the undo/redo listener and show a translated error dialog.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.App.Views;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
using Dravevio.NextGenAP.Core.Factories;
using Dravevio.NextGenAP.Core.Interfaces;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.BaseClass;
using Core.Lib.Extensions;
using Core.Lib.Interface;
using Ionic.Zip;
using Microsoft.Practices.Prism.Commands;

namespace Dravevio.NextGenAP.App.ViewModels
{
  public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection,
                                       IPrintableUserParameters
  {
    /// <summary>
    /// An exceeded block count takes precedence over writability. A writable drive clears the
    /// tooltip. Otherwise the drive accessibility description explains why download is unavailable.
    /// </summary>
    private void DriveAccessibilityChanged()
    {
      if (isBlockCountExceeded)
      {
        DownloadButtonToolTip = Translator.Translate(Tokens.UnsupportedDeviceType);
      }
      else if (driveAccessibility.IsWritable())
      {
        DownloadButtonToolTip = string.Empty;
      }
      else
      {
        DownloadButtonToolTip = driveAccessibility.ToDescription();
      }
    }

    /// <summary>
    /// All three import commands share HandleUnlockPasswordRequest as their preview step. The file
    /// and drive block imports also share one completion handler. Edit commands are set up before
    /// these and view commands after.
    /// </summary>
    private void InitializeCommands()
    {
      InitializeEditCommands();

      ImportBlocksCommand =
        new AsyncCommandWithParameterAndResult<string, BlockFileImportResult>(ImportBlockDefinitionFile);
      ImportBlocksCommand.Preview = HandleUnlockPasswordRequest;
      ImportBlocksCommand.Completed = BlocksToUiImportCompleted;

      ImportBlocksAndProgramFromZipCommand =
        new AsyncCommandWithParameterAndResult<string, BlockFileAndProgramFileImportResult>(ImportBlockDefinitionAndProgramFile);
      ImportBlocksAndProgramFromZipCommand.Preview = HandleUnlockPasswordRequest;
      ImportBlocksAndProgramFromZipCommand.Completed = ControlsToBlockAndProgramFileImportCompleted;

      ImportBlocksFromDriveCommand =
        new AsyncCommandWithParameterAndResult<byte[], BlockFileImportResult>(ImportBlocks);
      ImportBlocksFromDriveCommand.Preview = HandleUnlockPasswordRequest;
      ImportBlocksFromDriveCommand.Completed = BlocksToUiImportCompleted;

      SaveToZipCommand = new DelegateCommand<string>(SaveProgram, CanSaveToZipExecute);
      OpenDiagramBinaryCommand = new DelegateCommand<string>(OpenBlockAndProgramAssociatedDiagram, CanOpenDiagramBinary);

      InitializeViewCommands();
    }

    /// <summary>
    /// Used as the diagram-open command; CanOpenDiagramBinary decides whether it can run.
    /// </summary>
    private void OpenBlockAndProgramAssociatedDiagram(string filename)
    {
      if (string.IsNullOrEmpty(filename))
      {
        return;
      }

      ZipFile zipFile;
      try
      {
        // Any failure to read the archive, such as a missing or malformed file, is reported as an
        // invalid file and nothing is imported.
        zipFile = ZipFile.Read(filename);
      }
      catch (Exception)
      {
        MessageBox.Show(
          Translator.Translate(Tokens.FileNotValidMessage),
          Translator.Translate(Tokens.FileOpenErrorDialogHeader),
          MessageBoxButton.OK,
          MessageBoxImage.Error);
        return;
      }

      try
      {
        // All returns true for an archive with no entries, so an empty zip is reported as not
        // valid.
        if (zipFile.Entries.All(IsUnsupportedEntry))
        {
          DetachUndoRedoEventListener();
          MessageBox.Show(
            Translator.Translate(Tokens.FileNotValidMessage),
            Translator.Translate(Tokens.FileOpenErrorDialogHeader),
            MessageBoxButton.OK,
            MessageBoxImage.Error);
          return;
        }

        // An archive holding only program-file entries and no other supported entry is rejected as
        // unsupported content.
        if (zipFile.Entries.All(IsProgramFileEntry))
        {
          DetachUndoRedoEventListener();
          MessageBox.Show(
            Translator.Translate(Tokens.UnsupportedZipContentMessage),
            Translator.Translate(Tokens.FileOpenErrorDialogHeader),
            MessageBoxButton.OK,
            MessageBoxImage.Error);
          return;
        }
      }
      finally
      {
        // Runs on every path, including the early returns, so the archive is closed before the
        // import command opens the file again by name.
        if (zipFile != null)
        {
          zipFile.Dispose();
        }
      }

      ImportBlocksAndProgramFromZipCommand.Execute(filename);
    }

    private void InitializeAndOpenBinaryFileStream(byte[] filesBytes)
    {
      ProgramBinaryParser binaryParser = new ProgramBinaryParser();

      try
      {
        using (MemoryStream msFile = new MemoryStream(filesBytes))
        {
          binaryParser.InitializeProgramBinary(msFile);
        }

        // A false result ends quietly: no error dialog, no file-opened event and no undo/redo.
        if (!LoadProgram(binaryParser))
        {
          return;
        }
      }
      catch (Exception e)
      {
        DetachUndoRedoEventListener();
        string errorMessage = Translator.Translate(Tokens.FileOpenFailErrorMessage);
        // Logs the exception message together with the translated text shown to the user.
        Logger.Error(e.Message, errorMessage);
        MessageBox.Show(
          errorMessage,
          Translator.Translate(Tokens.FileOpenErrorDialogHeader),
          MessageBoxButton.OK,
          MessageBoxImage.Error);
        return;
      }

      EmitFileOpenedEvent();
      UndoCommand.Execute();
      RedoCommand.Execute();
    }

    /// <summary>
    /// Takes an already initialized parser. A null parser is ignored, and exceptions are shown but
    /// not logged, unlike the byte-array variant.
    /// </summary>
    private void OpenBinaryFileStreamInDiagram(ProgramBinaryParser binaryParser)
    {
      if (binaryParser == null)
      {
        return;
      }

      try
      {
        if (!LoadProgram(binaryParser))
        {
          return;
        }
      }
      catch (Exception)
      {
        DetachUndoRedoEventListener();
        MessageBox.Show(
          Translator.Translate(Tokens.FileOpenFailErrorMessage),
          Translator.Translate(Tokens.FileOpenErrorDialogHeader),
          MessageBoxButton.OK,
          MessageBoxImage.Error);
        return;
      }

      EmitFileOpenedEvent();
      UndoCommand.Execute();
      RedoCommand.Execute();
    }
  }
}
