namespace Calranex.Pulse.Data
{
    /// <summary>
    /// Interface for a data loader object.
    /// </summary>
    internal interface IDataLoader
    {
        /// <summary>
        /// Loads data into a PulseTestData instance.
        /// </summary>
        /// <param name="testData">The test data instance to load.</param>
        void Load(PulseTestData testData);
    }
}
