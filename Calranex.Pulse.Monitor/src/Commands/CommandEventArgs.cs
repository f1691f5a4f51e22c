/*
 * Event data carrying the command an event reports. The constructor rejects null, so handlers can
 * read Command without checking it.
 */
using System;

namespace Calranex.Pulse.Commands
{
    public class CommandEventArgs : System.EventArgs
    {
        private ICommand command;

        public ICommand Command
        {
            get { return command; }
        }

        public CommandEventArgs(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            this.command = command;
        }
    }
}
