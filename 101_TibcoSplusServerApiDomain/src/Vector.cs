/*
 * Builds vectors from a type plus an item list, or directly from typed arrays. Each typed overload
 * fixes the DataType and builds the items with constructItemsList.
 */
using System;
using System.Collections.Generic;

namespace Tibco.SplusServer.Api.Domain
{
	/// <summary>
	/// A convenience embodiment of a Vector.
	/// </summary>
	public class Vector : VectorBase
	{
        /// <summary>
        /// A call with no arguments binds here rather than to a params overload, leaving Type and
        /// Items unset.
        /// </summary>
        public Vector()
        {
            // Make Serializer Happy
        }

        public Vector(DataType aType, List<Item> aItems)
		{
			Type = aType;
			Items = aItems;
		}

        /// <summary>
        /// Sets the inherited _name field directly instead of the Name property.
        /// </summary>
        public Vector(String aName, DataType aType, List<Attr> aAttrs, List<Item> aItems) {
            _name = aName;
            Type = aType;
            Attrs = aAttrs;
            Items = aItems;
        }

        public Vector(DataType aType, params Item[] aItems) {
            Type = aType;
            Items = new List<Item>(aItems);
        }

        /// <summary>
        /// The DataType comes from the array's runtime type.
        /// </summary>
        public Vector(Array array) : this(DataTypeConversion.DetermineDataTypeFromSystemType(array.GetType()), constructItemsList(array)) {
        }

        public Vector(params int[] aItems) : this(DataType.integer, constructItemsList(aItems)) {
        }


		public Vector(params double[] aItems) : this(DataType.numeric, constructItemsList(aItems)) {
        }


		public Vector(params string[] aItems) : this(DataType.character, constructItemsList(aItems)) {
        }


        /// <summary>
        /// A single string binds to this overload rather than the params one; it wraps the string
        /// in a one-element array, giving the same one-item character vector.
        /// </summary>
        public Vector(String aItem) : this(DataType.character, constructItemsList(new String[] { aItem })) {
        }


		public Vector(params bool[] aItems) : this(DataType.logical, constructItemsList(aItems)) {
        }

	}
}
