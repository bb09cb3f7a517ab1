using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CommsManager.ViewModels;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Group = Cymemex.Common.ICFDataManager.Models.Group;
using static Cymemex.Common.CentralError.CentralConsoleAndErrorManager;

namespace CommsManager
{
    /// <summary>
    /// Files over SFTP/FTP (the base handler's sessions) with the device's shell commands around them,
    /// over a command channel that SSHHandler and TelnetHandler open. Each file runs its preCommands, is
    /// transferred, then runs its postCommands; "suffixId" in a command stands for SuffixID. The device's
    /// applyFile command is given the remote path of the file sent, its hash (or -noCheck) and, like
    /// generate, "-r" with the results file, whose first number is the device's answer code. The command
    /// list (CommandListRX) gives parameters: the output of each selected entry's commands.
    /// </summary>
    internal abstract class CommandsHandler : SFTPHandler
    {
        private static readonly Regex AnswerCode = new Regex(@"-?\d+");

        protected CommandsHandler(Group group, WinSCP.Protocol protocolToUse) : base(group, protocolToUse)
        {
        }

        /// <summary>Connects and logs in: 0, 2 (the device can't be reached) or 3 (credentials refused).</summary>
        protected abstract int OpenCommands();

        /// <summary>Runs one command; false when it fails. output holds what it wrote.</summary>
        protected abstract bool RunCommand(string command, out string output);

        protected abstract void CloseCommands();

        protected TimeSpan CommandsTimeout
        {
            get { return TimeSpan.FromSeconds(Convert.ToUInt16(CommsTout._value)); }
        }

        public override void SendData()
        {
            RunAsync(SendFiles);
        }

        public override void ReceiveData()
        {
            RunAsync(ReceiveFiles);
        }

        public override void ReceiveParameter()
        {
            RunAsync(ReceiveParameters);
        }

        /// <summary>
        /// Opens the command channel and runs the work in the background; its code ends a command-line
        /// run.
        /// </summary>
        private void RunAsync(Func<int> work)
        {
            IsBusy = true;
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (o, ea) =>
            {
                try
                {
                    ErrorCode = OpenCommands();
                    if (ErrorCode == 0)
                    {
                        ErrorCode = work();
                    }
                    AddToLogs(ErrorCode);
                }
                catch (Exception ex)
                {
                    ErrorCode = 1;
                    AddToLogs(ErrorType.Error, ex.Message);
                }
                finally
                {
                    CloseCommands();
                    SessionFileEnded();
                    UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<FinCLIModeEvent>().Publish(ErrorCode);
                }
            };
            backgroundWorker.RunWorkerAsync();
        }

        private int SendFiles()
        {
            foreach (var file in SelectedFileListTX.Where(f => f.IsCompiled == true))
            {
                int code = RunCommands(file.PreCommand, file);
                if (code == 0)
                {
                    code = TransferFiles(PutFile, file);
                }
                if (code == 0)
                {
                    code = RunCommands(file.PostCommand, file);
                }
                if (code != 0)
                {
                    AddToLogs(ErrorType.Error, UITextLookupConverter.Traduccion(Constants.ErrorCodes[102]) + ": " + file.Desc);
                    return code;
                }
            }
            return 0;
        }

        private int ReceiveFiles()
        {
            foreach (var file in SelectedFileListRX.ToList())
            {
                int code = RunCommands(file.PreCommand, file);
                if (code == 0)
                {
                    code = TransferFiles(GetFile, file);
                }
                if (code == 0)
                {
                    code = RunCommands(file.PostCommand, file);
                }
                if (code != 0)
                {
                    AddToLogs(ErrorType.Error, UITextLookupConverter.Traduccion(Constants.ErrorCodes[101]) + ": " + file.Desc);
                    return code;
                }
                TakeFileName(file);
            }
            return 0;
        }

        private int ReceiveParameters()
        {
            foreach (var parameter in CommandListRX.Where(c => c.IsSelected))
            {
                string output = string.Empty;
                foreach (var command in parameter.Command.Where(c => !string.IsNullOrWhiteSpace(c)))
                {
                    if (Run(command, parameter, out output) != 0)
                    {
                        AddToLogs(ErrorType.Error, UITextLookupConverter.Traduccion(Constants.ErrorCodes[105]) + ": " + parameter.Desc);
                        return 105;
                    }
                }
                parameter.ResultVarInfo = output.Trim();
                AddToLogs(ErrorType.Resumen, parameter.Id + " = " + parameter.ResultVarInfo);
            }
            return 0;
        }

        /// <summary>Runs the commands in order and stops at the first that doesn't answer 0.</summary>
        private int RunCommands(string[] commands, FileVM file)
        {
            string output;
            foreach (var command in commands.Where(c => !string.IsNullOrWhiteSpace(c)))
            {
                int code = Run(command, file, out output);
                if (code != 0)
                {
                    return code;
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs one command for the file: 24 when the device rejects it, else the code of the results
        /// file when the command writes one, else 0.
        /// </summary>
        private int Run(string command, FileVM file, out string output)
        {
            var line = command.Trim().Replace("suffixId", SuffixID);
            var name = line.Split(' ')[0];
            var fileTX = file as TXFileVM;
            if (name == ApplyFileCmd && fileTX != null)
            {
                line += " " + string.Join(" ", fileTX.RemotePath) + " " + (fileTX.IsMustbeCheck ? fileTX.fileHash32.ToString("X8") : NOCheck);
            }
            bool answers = (name == ApplyFileCmd || name == GenerateFileCmd) && ResultRemotePath != null;
            if (answers)
            {
                line += " " + Result + " " + ResultRemotePath;
            }

            AddToLog(line);
            if (!RunCommand(line, out output))
            {
                AddToLogs(ErrorType.Error, line + ": " + output);
                return 24;
            }
            return answers ? ReadResult() : 0;
        }

        private string ResultRemotePath
        {
            get { return FileResultRX == null ? null : FileResultRX.RemotePath.FirstOrDefault(p => !string.IsNullOrEmpty(p)); }
        }

        /// <summary>
        /// Fetches the results file and gives the code it holds (its first number; what follows it is
        /// the device's message). 33 when it holds none.
        /// </summary>
        private int ReadResult()
        {
            int code = TransferFiles(GetFile, FileResultRX);
            if (code != 0)
            {
                return code;
            }
            var localFile = Path.Combine(FileResultRX.LocalFilePath, Path.GetFileName(ResultRemotePath));
            var text = File.Exists(localFile) ? File.ReadAllText(localFile) : string.Empty;
            File.Delete(localFile);
            var match = AnswerCode.Match(text);
            if (!match.Success)
            {
                return 33;
            }
            var message = text.Substring(match.Index + match.Length).Trim();
            if (message.Length > 0)
            {
                AddToLog(message);
            }
            return int.Parse(match.Value);
        }
    }
}
