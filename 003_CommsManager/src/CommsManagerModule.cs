using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommsManager.ViewModels;
using CommsManager.Views;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace CommsManager
{
    /// <summary>
    /// Communications with a device. CommsManagerEvent (the menu) opens the communications window;
    /// CommsManagerCLIModeEvent (command line GETS, GETFILES, SETFILES, with the model's profile already
    /// open) runs one transfer with the address and credentials given, and the handler that runs it ends
    /// the run through FinCLIModeEvent.
    /// </summary>
    [Module(ModuleName = "CommsManager")]
    public class CommsManagerModule : IModule
    {
        public static IEventAggregator EventAggregator;

        // The command-line run's view model: events hold their subscribers weakly, so it stays here
        // until the run ends.
        private MainViewModel cliViewModel;

        public CommsManagerModule()
        {
            EventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            EventAggregator.GetEvent<CommsManagerEvent>().Subscribe(Launch, ThreadOption.UIThread, true);
            EventAggregator.GetEvent<CommsManagerCLIModeEvent>().Subscribe(LaunchCLIMode, ThreadOption.PublisherThread, true);
        }

        public void Initialize()
        {
        }

        private void Launch(object obj)
        {
            var mainView = new MainView(new MainViewModel()) { Owner = Application.Current.MainWindow };
            mainView.ShowDialog();
        }

        private void LaunchCLIMode(CLIModeInfo info)
        {
            // As choosing a model by hand: the placeholder device takes the model's profile, so every
            // file to send is the one the user names.
            cliViewModel = new MainViewModel();
            cliViewModel.SelectedIED = cliViewModel.IEDList[0];
            cliViewModel.SelectedModel = info.model;

            var handler = GetHandler(cliViewModel.SelectedIED.ProtocolList, info.commandType);
            if (handler == null)
            {
                FinishCLIMode(info, 5);
                return;
            }

            handler.ServerIP.Value = info.ipAddress;
            handler.User.Value = info.username;
            handler.Password.Value = info.password;
            if (!string.IsNullOrEmpty(info.nPort))
                handler.Port.Value = info.nPort;
            if (!string.IsNullOrEmpty(info.authTout))
                handler.AuthTout.Value = info.authTout;
            if (!string.IsNullOrEmpty(info.commsTout))
                handler.CommsTout.Value = info.commsTout;
            handler.ErrorCode = 0;

            switch (info.commandType)
            {
                case "GETS":
                    var command = handler.CommandListRX.FirstOrDefault(c => string.Equals(c.Id, info.varName, StringComparison.OrdinalIgnoreCase));
                    if (command == null)
                    {
                        FinishCLIMode(info, 1014);
                        return;
                    }
                    command.IsSelected = true;
                    handler.ReceiveParameter();
                    break;

                case "GETFILES":
                    var filesRX = handler.CompleteFileListRX.Where(f => IsFileType(f, info.fileType)).ToList();
                    if (!filesRX.Any())
                    {
                        FinishCLIMode(info, 17);
                        return;
                    }
                    foreach (var file in filesRX)
                    {
                        file.IsSelected = true;
                        file.LocalFilePath = !string.IsNullOrEmpty(info.destinationFolder) ? info.destinationFolder : info.fileFullName;
                    }
                    handler.ReceiveData();
                    break;

                case "SETFILES":
                    var fileTX = handler.CompleteFileListTX.FirstOrDefault(f => IsFileType(f, info.fileType));
                    if (fileTX == null)
                    {
                        FinishCLIMode(info, 17);
                        return;
                    }
                    fileTX.IsSelected = true;
                    fileTX.FileNameSelected = info.fileFullName;
                    handler.CompileAndSendData();
                    // Nothing was handed to the transfer (the file could not be taken): no handler will
                    // end the run.
                    if (!handler.SelectedFileListTX.Any(f => f.IsCompiled == true))
                    {
                        FinishCLIMode(info, 102);
                    }
                    break;
            }
        }

        /// <summary>
        /// The device's first protocol that carries the command's list: commands for GETS (only the
        /// handlers with a command channel run them), files to receive for GETFILES, files to send for
        /// SETFILES.
        /// </summary>
        private static SFTPHandler GetHandler(IEnumerable<ProtocolHandler> protocols, string commandType)
        {
            var handlers = (protocols ?? Enumerable.Empty<ProtocolHandler>()).OfType<SFTPHandler>();
            switch (commandType)
            {
                case "GETS":
                    return handlers.OfType<CommandsHandler>().FirstOrDefault(h => h.CommandListRXVisible);
                case "GETFILES":
                    return handlers.FirstOrDefault(h => h.FileListRXVisible);
                default:
                    return handlers.FirstOrDefault(h => h.FileListTXVisible);
            }
        }

        /// <summary>
        /// The file entry of the command line's file type: by its id, or by the format it is built in
        /// (mustBuild) or its extension (fileExt).
        /// </summary>
        private static bool IsFileType(FileVM file, string fileType)
        {
            return string.Equals(file.Id, fileType, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(file.FileExtentension, fileType, StringComparison.OrdinalIgnoreCase)
                   || file.Attribs.Any(at => at.Name == "mustBuild" && string.Equals(at.Value.ToString(), fileType, StringComparison.OrdinalIgnoreCase));
        }

        private static void FinishCLIMode(CLIModeInfo info, int errorCode)
        {
            CentralConsoleAndErrorManager.AddErrorCLIMode("[" + errorCode + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[errorCode]),
                                                          CentralConsoleAndErrorManager.ErrorType.Error);
            info.returnCode = errorCode;
            EventAggregator.GetEvent<FinCLIModeEvent>().Publish(errorCode);
        }
    }
}
