namespace Calranex.Pulse.Data
{
    /// <summary>
    /// Returns a Pulse data service.
    /// </summary>
    public static class DataServiceFactory
    {
        ///<summary>
        /// Returns a Pulse data service.
        ///</summary>
        ///<returns>A data service.</returns>
        public static IDataService GetDataService()
        {
            // Always returns the live web implementation; the test service is never returned here.
            // The fixed service address stands unless PULSE_SERVICE_URL names another one.
            return new WebDataService(System.Environment.GetEnvironmentVariable("PULSE_SERVICE_URL") ?? "http://203.0.113.10/Service.svc");
        }
    }
}
