using System;
using System.Collections.Generic;

namespace Calranex.Pulse.Categories
{
    /// <summary>
    /// An object that can load and store information about categories.
    /// </summary>
    public interface ICategoryStore
    {
        /// <summary>
        /// Null until a stored file has loaded; CategoryStore loads on first read.
        /// </summary>
        DateTime? LastUpdated { get; }
        IEnumerable<DataCategory> Load();
        void Save(IEnumerable<DataCategory> categories);
    }
}
