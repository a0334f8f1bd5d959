/*
 * Holds information model elements in memory for lookup by id, with column elements also indexed
 * by name. Both dictionaries are filled once in the constructor, and no member shown changes them
 * afterwards, so the id view and the name view stay consistent.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.InformationModel
{
	internal sealed class CachedInformationModelElements
	{
		private readonly IDictionary<Guid, InformationModelElement> elements;

		private readonly IDictionary<string, ColumnElement> columnsByName;

		/// <summary>
		/// Creates a new instance of <see cref="CachedInformationModelElements"/>.
		/// </summary>
		public CachedInformationModelElements()
		{
			elements = new Dictionary<Guid, InformationModelElement>();
			// Column names compare case-insensitively by ordinal, so "Sales" and "SALES" find the
			// same entry.
			columnsByName = new Dictionary<string, ColumnElement>(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Creates a new instance of <see cref="CachedInformationModelElements"/>.
		/// </summary>
		/// <param name="elements">The elements to cache.</param>
		public CachedInformationModelElements(IEnumerable<InformationModelElement> elements)
			: this()
		{
			foreach (var el in elements)
			{
				// Indexer assignment is used rather than Add, so a repeated id or column name
				// overwrites the earlier element instead of throwing, and the last one in the
				// sequence wins.
				this.elements[el.Id] = el;
				if (el is ColumnElement ce)
				{
					columnsByName[el.Name] = ce;
				}
			}
		}

		public IEnumerable<InformationModelElement> Values
		{
			get { return elements.Values; }
		}

		public InformationModelElement this[Guid id]
		{
			// Throws KeyNotFoundException for an unknown id; TryGetValue is the non-throwing
			// route.
			get { return elements[id]; }
		}

		public bool TryGetValue(Guid id, out InformationModelElement element)
		{
			return elements.TryGetValue(id, out element);
		}

		public bool TryGetColumnElement(string name, out ColumnElement element)
		{
			return columnsByName.TryGetValue(name, out element);
		}
	}
}
