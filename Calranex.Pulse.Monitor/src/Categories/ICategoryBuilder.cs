using System.Collections.Generic;

namespace Calranex.Pulse.Categories
{
    /// <summary>
    /// An object that knows how to create a category from known properties.
    /// </summary>
    public interface ICategoryBuilder
    {
        /// <summary>
        /// Each returned category supplies its own specification and accumulator.
        /// </summary>
        IEnumerable<IPacketCategory> GetCategories();
    }
}
