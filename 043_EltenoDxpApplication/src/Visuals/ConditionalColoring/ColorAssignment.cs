/*
 * Keeps an immutable map from category keys to colors together with the order of those categories,
 * and saves and loads both through standard .NET ISerializable serialization. The public
 * constructor stores the given collections as they are, while the private serialization
 * constructor rebuilds them from the same two named entries that GetObjectData writes.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
    /// <summary/>
    [Serializable]
    [Immutable]
	[PersistenceVersion(10, 10)]
	[DoNotUseOutsideAssembly]
	internal class ColorAssignment : ISerializable
    {
	    private readonly ImmutableDictionary<CategoryKey, Color> mapping;
	    private readonly ImmutableList<CategoryKey> orderedCategories;

	    /// <summary/>
	    public ColorAssignment(ImmutableDictionary<CategoryKey, Color> mapping, ImmutableList<CategoryKey> orderedCategories)
		{
			this.mapping = mapping;
			this.orderedCategories = orderedCategories;
		}

	    private ColorAssignment(SerializationInfo info, StreamingContext context)
		{
			// The key and the declared type must match those in GetObjectData. Renaming either
			// side would stop data stored earlier from loading.
			mapping = (ImmutableDictionary<CategoryKey, Color>)info.GetValue("Mapping", typeof(ImmutableDictionary<CategoryKey, Color>));
			orderedCategories = (ImmutableList<CategoryKey>)info.GetValue("OrderedCategories", typeof(ImmutableList<CategoryKey>));
		}

		/// <summary/>
		public ImmutableDictionary<CategoryKey, Color> Mapping => mapping;
		/// <summary/>
		public ImmutableList<CategoryKey> OrderedCategories => orderedCategories;
		/// <summary/>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
	    {
			// Writes under "Mapping" and "OrderedCategories", the two keys the private constructor
			// reads back.
			info.AddValue("Mapping", mapping, typeof(ImmutableDictionary<CategoryKey, Color>));
			info.AddValue("OrderedCategories", orderedCategories, typeof(ImmutableList<CategoryKey>));
		}
	}
}
