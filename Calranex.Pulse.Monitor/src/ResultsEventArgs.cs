/*
 * Event data carrying a batch of test results from a device monitor. The sequence reference is
 * stored as given, not copied, and is enumerated whenever a handler reads it.
 */
using System;
using System.Collections.Generic;

namespace Calranex.Pulse
{
    internal class ResultsEventArgs : System.EventArgs
    {
        private IEnumerable<TestResultPC> results;

        public IEnumerable<TestResultPC> Results
        {
            get { return results; }
        }

        public ResultsEventArgs(IEnumerable<TestResultPC> results)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            this.results = results;
        }
    }
}
