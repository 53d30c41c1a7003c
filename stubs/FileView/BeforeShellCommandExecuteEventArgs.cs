// Stand-in for LogicNP's FileView control: a small working replacement, written from this project's calls.
using System;

namespace LogicNP.FileViewControl
{
    /// <summary>Names the command a <see cref="FileView"/> is about to run.</summary>
    public class BeforeShellCommandExecuteEventArgs : EventArgs
    {
        internal BeforeShellCommandExecuteEventArgs(ShellCommands command)
        {
            Command = command;
        }

        /// <summary>The command.</summary>
        public ShellCommands Command { get; }
    }
}
