using System.Collections.Generic;

namespace Calranex.Pulse
{
    /// <summary>
    /// Defines a category where packets can fall.
    /// </summary>
    public interface IPacketCategory
    {
        /// <summary>
        /// Gets the accumulator for this category.
        /// </summary>
        IPacketCategoryAccumulator Accumulator { get; }

        /// <summary>
        /// Gets a value indicating if this is an exclusive category.  An exclusive
        /// category removes packets that have already been classified from other categorizers.
        /// </summary>
        bool IsExclusive { get; }

        /// <summary>
        /// Gets the name of the category.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the specification object for this category.
        /// </summary>
        IPacketCategorySpecification Specification { get; }

        /// <summary>
        /// Gets a collection of subcategories.  Not null, but could be an empty collection.
        /// </summary>
        IEnumerable<IPacketCategory> Subcategories { get; }
    }
}
