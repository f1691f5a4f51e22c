namespace Calranex.Pulse.Commands
{
    /// <summary>
    /// A command that changes the configuration of the application, etc.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// CommandRunner calls this on the thread that raised CommandAvailable.
        /// </summary>
        void Execute();
    }
}
