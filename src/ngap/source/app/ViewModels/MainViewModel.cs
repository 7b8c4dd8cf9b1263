using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using Dravevio.NextGenAP.App.Core;
using Dravevio.NextGenAP.App.Core.Helpers;
using Dravevio.NextGenAP.App.Models;
using Dravevio.NextGenAP.App.Views;
using Dravevio.NextGenAP.Controls.Core.Models.Binary.RobotProgram;
using Dravevio.NextGenAP.Controls.Core.Models.Binary.RobotProgram.Constants;
using Dravevio.NextGenAP.Controls.Core.Models.Binary.RobotProgram.Constants.Common;
using Dravevio.NextGenAP.Controls.Core.Models.Binary.RobotProgram.DiagramParts;
using Dravevio.NextGenAP.Controls.Core.Models.Binary.RobotProgram.Generic;
using Dravevio.NextGenAP.Controls.Io.Compression;
using Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider;
using Dravevio.NextGenAP.Core.Controls.Extensions;
using Dravevio.NextGenAP.Core.Controls.Helper;
using Dravevio.NextGenAP.Core.Controls.Infrastructure.Repositories;
using Dravevio.NextGenAP.Core.Controls.Models;
using Dravevio.NextGenAP.Core.Controls.Models.Events;
using Dravevio.NextGenAP.Core.Controls.Undo;
using Dravevio.NextGenAP.Core.Controls.ViewModels;
using Dravevio.NextGenAP.Core.Extensions;
using Dravevio.NextGenAP.Core.Factories;
using Dravevio.NextGenAP.Core.Helper;
using Dravevio.NextGenAP.Core.Interfaces;
using Dravevio.NextGenAP.Core.Interfaces.UI;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.NextGenAP.Core.Models.Event;
using Dravevio.NextGenAP.Core.Models.Workspace;
using Dravevio.NextGenAP.Core.Views;
using Dravevio.Tools.Common.Localization;
using Dravevio.Tools.Common.Messaging;
using Core.Lib.BaseClass;
using Core.Lib.Constants;
using Core.Lib.Constants.EventTopics;
using Core.Lib.Constants.ExceptionCodes;
using Core.Lib.Exceptions;
using Core.Lib.Exceptions.ImportBlockCoreException;
using Core.Lib.Extensions;
using Core.Lib.Extensions.EventAggregator;
using Core.Lib.Extensions.File;
using Core.Lib.ExternalServices.IUserInteractiveCallsService;
using Core.Lib.Helpers;
using Core.Lib.Interface;
using Core.Lib.Interface.Managers;
using Core.Lib.Io;
using Core.Lib.Managers.UnhandledException;
using Core.Lib.Model;
using Core.Lib.Model.BackupRestore;
using Core.Lib.Model.Error;
using Core.Lib.Model.Event;
using Core.Lib.Model.Export;
using Core.Lib.Model.ProgramList;
using Core.Lib.Model.Servicing;
using Core.Lib.Naming;
using Core.Lib.Persistence.EntityFramework;
using Core.Lib.Service;
using Core.Lib.Serviceability.Logging;
using Core.Lib.ViewModels;
using Ionic.Zip;
using Microsoft.Practices.Prism.Commands;

namespace Dravevio.NextGenAP.App.ViewModels
{
  public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection,
                                       IPrintableUserParameters
  {
    private void DriveAccessibilityChanged()
    {
      if (f8FOMd8oQ5)
      {
        DownloadButtonToolTip = Translator.Translate(Tokens.UnsupportedDeviceType);
      }
      else if (N9MO9u1Ld8.IsWritable())
      {
        DownloadButtonToolTip = string.Empty;
      }
      else
      {
        DownloadButtonToolTip = N9MO9u1Ld8.ToDescription();
      }
    }

    private void InitializeCommands()
    {
      InitializeEditCommands();

      ImportBlocksCommand =
        new AsyncCommandWithParameterAndResult<string, BlockFileImportResult>(ImportBlocksCommandExecute);
      ImportBlocksCommand.Preview = PreventBlockingImportIfDiagramLocked;
      ImportBlocksCommand.Completed = ImportBlocksCommandReportExecutionResult;

      ImportBlocksAndProgramFromZipCommand =
        new AsyncCommandWithParameterAndResult<string, BlockFileAndProgramFileImportResult>(ImportBlocksAndProgramFromZipCommandExecute);
      ImportBlocksAndProgramFromZipCommand.Preview = PreventBlockingImportIfDiagramLocked;
      ImportBlocksAndProgramFromZipCommand.Completed = ImportBlocksAndProgramFromZipCommandReportExecutionResult;

      ImportBlocksFromDriveCommand =
        new AsyncCommandWithParameterAndResult<byte[], BlockFileImportResult>(ImportBlocksFromDriveCommandExecute);
      ImportBlocksFromDriveCommand.Preview = PreventBlockingImportIfDiagramLocked;
      ImportBlocksFromDriveCommand.Completed = ImportBlocksCommandReportExecutionResult;

      SaveToZipCommand = new DelegateCommand<string>(SaveBlocksAndProgramToZip, CanSaveToZip);
      OpenDiagramBinaryCommand = new DelegateCommand<string>(OpenBlockAndProgramAssociatedDiagram, CanOpenDiagramBinary);

      InitializeViewCommands();
    }

    private void OpenBlockAndProgramAssociatedDiagram(string filename)
    {
      if (string.IsNullOrEmpty(filename))
      {
        return;
      }

      ZipFile zipFile = ZipFile.Read(filename);
      try
      {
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

        if (!BinaryCanBeOpened(binaryParser))
        {
          return;
        }
      }
      catch (Exception e)
      {
        DetachUndoRedoEventListener();
        string errorMessage = Translator.Translate(Tokens.FileOpenFailErrorMessage);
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

    private void OpenBinaryFileStreamInDiagram(ProgramBinaryParser binaryParser)
    {
      if (binaryParser == null)
      {
        return;
      }

      try
      {
        if (!BinaryCanBeOpened(binaryParser))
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
