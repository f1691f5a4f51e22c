/*
 * Builds the in-memory packet categories from category records, preferring a fresh download from
 * the data service and falling back to the locally cached copy. GetCategories asks the service for
 * records changed since the store's last update, saves any non-empty answer to the store, and
 * otherwise loads the cache; either set then goes through CreateCategories. CreateCategories walks
 * the records recursively, turning records with subcategories into composites and the rest into
 * leaf categories that share the process monitor and logger given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calranex.Pulse.Data;
using System.Net;
using System.ServiceModel;
using Calranex.Pulse.Extensions;

namespace Calranex.Pulse.Categories
{
    internal class CategoryBuilder : ICategoryBuilder
    {
        IDataService service;
        ICategoryStore store;
        IProcessMonitor monitor;
        ILogger log;

        public CategoryBuilder(IDataService dataService, ICategoryStore store, IProcessMonitor monitor, ILogger log)
        {
            if (dataService == null)
                throw new ArgumentNullException("dataService");
            if (store == null)
                throw new ArgumentNullException("store");
            if (monitor == null)
                throw new ArgumentNullException("monitor");
            if (log == null)
                throw new ArgumentNullException("log");

            this.service = dataService;
            this.store = store;
            this.monitor = monitor;
            this.log = log;
        }

        #region ICategoryBuilder Members

        public IEnumerable<IPacketCategory> GetCategories()
        {
            // With no recorded update time the request passes DateTime.MinValue.
            DateTime lastUpdated = (store.LastUpdated ?? DateTime.MinValue);

            // Starts empty, so a failed call below leaves an empty set and drops into the cache
            // branch.
            IEnumerable<DataCategory> dataCategories = new DataCategory[0];

            try
            {
                dataCategories = service.GetDataCategories(lastUpdated);
            }
            // Mono's client reports a refused connection as a WebException.
            catch (Exception ex) when (ex is CommunicationException || ex is WebException)
            {
                // Connection failures and timeouts are only logged; any other exception leaves the
                // method.
                log.LogWarning("Failed to connect to web service when retrieving data categories", ex);
            }
            catch (TimeoutException ex)
            {
                log.LogWarning("Failed to connect to web service when retrieving data categories", ex);
            }

            // An empty answer is treated like a failure: the cached records are used and the store
            // is not overwritten. A null from Load becomes an empty array, which CreateCategories
            // turns into no categories.
            if (dataCategories.Count() == 0)
            {
                dataCategories = store.Load() ?? new DataCategory[0];
                log.LogInfo("Loaded {0} cached categories.", dataCategories.Count());
            }
            else
            {
                log.LogInfo("Retrieved {0} categories from the web service.", dataCategories.Count());
                store.Save(dataCategories);
            }

            return CreateCategories(dataCategories);
        }

        #endregion

        private IEnumerable<IPacketCategory> CreateCategories(IEnumerable<DataCategory> dataCategories)
        {
            if (dataCategories == null || dataCategories.Count() == 0)
                return new IPacketCategory[0];

            List<IPacketCategory> categories = new List<IPacketCategory>();

            foreach (DataCategory cat in dataCategories)
            {
                IPAddressRangeCollection addressRanges = new IPAddressRangeCollection();

                foreach (AddressRange address in cat.AddressRanges)
                {
                    try
                    {
                        // An address pair that IPAddress.Parse cannot read is dropped on its own;
                        // the other ranges of the category are kept.
                        addressRanges.Add(new IPAddressRange(IPAddress.Parse(address.Lowest), IPAddress.Parse(address.Highest)));
                    }
                    catch (FormatException) { }
                }

                PortRangeCollection portRanges = new PortRangeCollection(cat.PortRanges);
                IPacketCategory category = null;

                // Example: a record with two leaf subcategories yields one composite holding two
                // leaf categories. A composite whose recursion yields nothing is left out of the
                // result entirely.
                if (cat.Subcategories.Length > 0)
                {
                    IEnumerable<IPacketCategory> subcategories = CreateCategories(cat.Subcategories);

                    if (subcategories.Count() > 0)
                    {
                        category = new CompositeCategory(cat.Name, subcategories);
                        categories.Add(category);
                    }
                }
                else
                {
                    // Leaf categories receive the parsed address and port collections; the debug
                    // lines below list only the non-empty ones.
                    category = new Category(cat.Name, cat.CategoryType, cat.ContentTypes, addressRanges, portRanges, cat.AppNames, monitor, log);

                    log.LogDebug("Category " + cat.Name);
                    if (cat.ContentTypes.Length > 0)
                        log.LogDebug("  Content types: " + cat.ContentTypes.ToCommaSeparatedString());

                    if (addressRanges.Count > 0)
                        log.LogDebug("  Addresses: " + addressRanges.Select(a => a.ToString()).ToCommaSeparatedString());
                    if (portRanges.Count > 0)
                        log.LogDebug("  Ports: " + portRanges.Select(p => p.ToString()).ToCommaSeparatedString());

                    if (cat.AppNames.Length > 0)
                        log.LogDebug("  Applications: " + cat.AppNames.ToCommaSeparatedString());

                    categories.Add(category);
                }
            }

            return categories;
        }
    }
}
