namespace Calranex.Pulse.Commands
{
    /// <summary>
    /// Gets commands from providers and runs them.
    /// </summary>
    public interface ICommandRunner
    {
        void AddProvider(ICommandProvider provider);
        /// <summary>
        /// In CommandRunner, commands that arrive while it is stopped are discarded, not queued.
        /// </summary>
        void Start();
        void Stop();
    }
}
