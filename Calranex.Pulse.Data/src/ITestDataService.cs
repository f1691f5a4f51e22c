/*
 * Extends the data service with a settable response delay and the name of the file that supplies
 * its data.
 */
using System;

namespace Calranex.Pulse.Data
{
    public interface ITestDataService : IDataService
    {
        TimeSpan AsyncDelay
        {
            get;
            set;
        }

        string FileName
        {
            get;
            set;
        }
    }
}
