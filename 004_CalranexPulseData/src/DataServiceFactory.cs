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
            // Always returns the live web implementation with a fixed service address; the test
            // service is never returned here.
            return new WebDataService("http://203.0.113.10/Service.svc");
        }
    }
}
