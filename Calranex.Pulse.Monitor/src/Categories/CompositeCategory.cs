/*
 * Groups several categories under one name as a single category that always reports itself
 * exclusive. The subcategory list is copied once to an array. That same array is shared by the
 * composite specification, the accumulator and the Subcategories property. The accumulator is
 * built with the specification instance, which records which subcategory matched each packet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calranex.Pulse.Categories
{
    class CompositeCategory : IPacketCategory
    {
        private string name;
        private CompositeSpec spec;
        private CompositeAccumulator accum;
        private IPacketCategory[] subCategories;

        public CompositeCategory(string name, IEnumerable<IPacketCategory> subCategories)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name == "")
            {
                throw new ArgumentException("name");
            }
            if (subCategories == null)
            {
                throw new ArgumentNullException("subCategories");
            }
            if (subCategories.Count() == 0)
            {
                throw new ArgumentException("subCategories");
            }

            // Copy the list of subcategories 
            //   because categories are Enumerable, 
            //   and our constructors take Enumerable instances, 
            //   we know the list won't change 
            //   if we make a copy.
            this.name = name;
            // The specification and accumulator are built after this copy, so both see the array
            // and not the caller's sequence.
            this.subCategories = subCategories.ToArray();

            // Build the specification.
            this.spec = new CompositeSpec(this.subCategories);

            // Build the accumulator.
            this.accum = new CompositeAccumulator(this.subCategories, spec);
        }

        #region IPacketCategory Members

        public IPacketCategoryAccumulator Accumulator
        {
            get { return this.accum; }
        }

        public bool IsExclusive
        {
            // Always true, whatever the subcategories themselves report.
            get { return true; }
        }

        public string Name
        {
            get { return this.name; }
        }

        public IPacketCategorySpecification Specification
        {
            get { return this.spec; }
        }

        public IEnumerable<IPacketCategory> Subcategories
        {
            // Returns the internal array itself rather than a new copy.
            get { return subCategories; }
        }

        #endregion
    }  
}
