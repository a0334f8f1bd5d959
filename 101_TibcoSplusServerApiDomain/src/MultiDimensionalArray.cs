/*
 * S-PLUS array with any number of dimensions. The items are kept in a single Vector and the shape
 * in a .Dim attribute, with an optional .Dimnames list. DimAttribute and DimnamesAttribute look up
 * Attrs by name and are ignored by XML serialization, so they only read what the constructor or
 * deserialization put into Attrs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class MultiDimensionalArray : SplusObject
	{
		private List<Attr> attrs = new List<Attr>();

		public MultiDimensionalArray()
		{
		}

		public MultiDimensionalArray(Array items, int[] dimensions, String[][] dimNamesArray)
		{
			// Computes the product of the dimension sizes. For {2,3,4} it is 24, so items must
			// hold exactly 24 elements; an empty dimensions array gives 1.
			var numElements = 1;

			for (int i = 0; i < dimensions.Length; i++)
			{
				numElements = numElements * dimensions[i];
			}

			if (numElements != items.Length)
			{
				throw new ArgumentException("Invalid array - number of elements not as expected given the dimensions.");
			}

			Vector = new Vector(items);
			Attrs.Add(new Attr(".Dim", new Vector(dimensions)));
			if (dimNamesArray != null)
			{
				Attrs.Add(new Attr(".Dimnames", new List(dimNamesArray)));
			}
		}


		[XmlIgnore]
		public Vector DimAttribute
		{
			get
			{
				// Returns the value of the first .Dim attribute, or null if there is none; a .Dim
				// value that is not a Vector throws InvalidCastException.
				foreach (Attr attr in Attrs)
				{
					if (".Dim".Equals(attr.Name))
					{
						return (Vector)attr.Value;
					}
				}
				return null;
			}
		}

		[XmlIgnore]
		public List DimnamesAttribute
		{
			get
			{
				foreach (Attr attr in Attrs)
				{
					if (".Dimnames".Equals(attr.Name))
					{
						return (List)attr.Value;
					}
				}
				return null;
			}
		}

		public Dimension Dimension { get; set; }

		public Vector Vector { get; set; }

		public List<Attr> Attrs
		{
			get
			{
				return attrs;
			}
			set
			{
				attrs = value;
			}
		}

	}
}
