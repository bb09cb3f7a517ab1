using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Cymemex.Common.ICFDataManager.Models;
using Group = Cymemex.Common.ICFDataManager.Models.Group;
using static Cymemex.Common.CentralError.CentralConsoleAndErrorManager;

namespace CommsManager
{
    /// <summary>
    /// Group FTPCOMMANDS: files over FTP and the device's commands over Telnet (a TcpClient on port 23)
    /// with the same server and credentials. Every option the server offers is refused (plain line
    /// mode); after the login each command is followed by an echo of its exit status, which marks the
    /// end of its output.
    /// </summary>
    internal class TelnetHandler : CommandsHandler
    {
        private const int TelnetPort = 23;
        private const byte IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240;
        // Quoted in the command sent, so the echo of the line sent never reads as the status.
        private const string EndMark = "@@EXIT:";
        private static readonly Regex EndOfCommand = new Regex(EndMark + @"(\d+)\r?\n");
        private static readonly Regex ShellPrompt = new Regex(@"[$#>]\s*$");

        private TcpClient client;
        private NetworkStream stream;

        public TelnetHandler(Group telnetGroup, WinSCP.Protocol protocolToUse) : base(telnetGroup, protocolToUse)
        {
        }

        protected override int OpenCommands()
        {
            try
            {
                var timeout = (int)TimeSpan.FromSeconds(Convert.ToUInt16(AuthTout._value)).TotalMilliseconds;
                client = new TcpClient();
                if (!client.ConnectAsync(ServerIP._value, TelnetPort).Wait(timeout))
                {
                    throw new TimeoutException(ServerIP._value + ":" + TelnetPort);
                }
                stream = client.GetStream();
                stream.ReadTimeout = timeout;

                ReadUntil(text => EndsWithPrompt(text, "login:") || EndsWithPrompt(text, "username:"));
                WriteLine(User._value);
                ReadUntil(text => EndsWithPrompt(text, "password:"));
                WriteLine(Password._value);
                // A refused login says so ("Login incorrect"); else the shell's prompt comes, and the
                // answer to a first echo passes whatever it wrote before.
                var answer = ReadUntil(text => text.IndexOf("incorrect", StringComparison.OrdinalIgnoreCase) >= 0 || ShellPrompt.IsMatch(text));
                if (!ShellPrompt.IsMatch(answer))
                {
                    AddToLogs(ErrorType.Error, answer.Trim());
                    return 3;
                }
                WriteLine("echo \"" + EndMark + "\"0");
                ReadUntil(text => EndOfCommand.IsMatch(text));
                stream.ReadTimeout = (int)CommandsTimeout.TotalMilliseconds;
                return 0;
            }
            catch (Exception ex) when (ex is SocketException || ex is IOException || ex is TimeoutException || ex is AggregateException
                                       || ex is FormatException || ex is OverflowException)
            {
                AddToLogs(ErrorType.Error, ex.GetBaseException().Message);
                return 2;
            }
        }

        protected override bool RunCommand(string command, out string output)
        {
            WriteLine(command + "; echo \"" + EndMark + "\"$?");
            var text = ReadUntil(t => EndOfCommand.IsMatch(t));
            var end = EndOfCommand.Match(text);
            // What precedes the status is the command's output, after the echo of the line sent.
            var lines = new List<string>(text.Substring(0, end.Index).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
            if (lines.Count > 0 && lines[0].Contains(EndMark))
            {
                lines.RemoveAt(0);
            }
            if (lines.Count > 0)
            {
                lines.RemoveAt(lines.Count - 1);
            }
            output = string.Join(Environment.NewLine, lines);
            return end.Groups[1].Value == "0";
        }

        protected override void CloseCommands()
        {
            if (client != null)
            {
                client.Close();
                client = null;
                stream = null;
            }
        }

        private static bool EndsWithPrompt(string text, string prompt)
        {
            return text.TrimEnd().EndsWith(prompt, StringComparison.OrdinalIgnoreCase);
        }

        private void WriteLine(string line)
        {
            var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads the text the server sends until done holds for it (an IOException when the server is
        /// silent for the read timeout), answering its option negotiation on the way.
        /// </summary>
        private string ReadUntil(Func<string, bool> done)
        {
            var text = new StringBuilder();
            while (!done(text.ToString()))
            {
                int b = ReadByte();
                if (b != IAC)
                {
                    text.Append((char)b);
                    continue;
                }
                int verb = ReadByte();
                switch (verb)
                {
                    case DO:
                        Refuse(WONT, ReadByte());
                        break;
                    case WILL:
                        Refuse(DONT, ReadByte());
                        break;
                    case DONT:
                    case WONT:
                        // Already so: not answered.
                        ReadByte();
                        break;
                    case SB:
                        // Subnegotiation (of an option refused anyway): skipped up to IAC SE.
                        while (!(ReadByte() == IAC && ReadByte() == SE))
                        {
                        }
                        break;
                    case IAC:
                        text.Append((char)IAC);
                        break;
                }
            }
            return text.ToString();
        }

        private int ReadByte()
        {
            int b = stream.ReadByte();
            if (b < 0)
            {
                throw new IOException("Connection closed");
            }
            return b;
        }

        private void Refuse(byte answer, int option)
        {
            stream.Write(new[] { IAC, answer, (byte)option }, 0, 3);
        }
    }
}
