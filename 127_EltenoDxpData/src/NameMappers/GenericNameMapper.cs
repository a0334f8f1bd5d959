using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.NameMappers
{
	/// <summary>
	/// A basic name mapper.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6)]
	internal sealed class GenericNameMapper : DocumentNodeDictionary<string, MapperReference>
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public GenericNameMapper()
		{
		}

		private GenericNameMapper(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
		}

		/// <summary>
		/// Called when serializing the node.
		/// </summary>
		/// <param name="info">the serialization info.</param>
		/// <param name="context">the streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		internal SignableGenericNameMapper CreateSignable()
		{
			// Keys are copied as they are, so the signable mapper keeps the same selection names.
			Dictionary<string, SignableMapperReference> result = new Dictionary<string, SignableMapperReference>();
			foreach (KeyValuePair<string, MapperReference> item in this)
			{
				SelectionMapperReference derivedRef = item.Value as SelectionMapperReference;
				// Every entry must be a selection reference; a single other kind makes the whole
				// conversion fail, and nothing is returned.
				if(derivedRef == null)
				{
					throw new InvalidOperationException("Unexpected mapper reference");
				}

				SignableSelectionMapperReference signableReference = derivedRef.CreateSignable();
				result.Add(item.Key, signableReference);
			}
			return new SignableGenericNameMapper(
				new Framework.ImmutableCollections.ImmutableDictionary<string, SignableMapperReference>(result));
		}
		
		/// <summary>
		/// Appends the names of selection entries whose target is gone; entries are never removed
		/// here, and entries that are not selections are skipped.
		/// </summary>
		internal void VerifySelections(List<string> removedSelections)
		{
			foreach (KeyValuePair<string, MapperReference> item in this)
			{
				SelectionMapperReference mapperReference = item.Value as SelectionMapperReference;
				// A null result from the cast means the entry is not a selection reference, and
				// such entries are left out of the check.
				if (mapperReference != null && !mapperReference.HasReference)
				{
					removedSelections.Add(item.Key);
				}
			}
		}

		/// <summary>
		/// Provides names of properties available in instances of <see cref="GenericNameMapper"/>.
		/// </summary>
		public new abstract class PropertyNames : DocumentNodeDictionary<string, MapperReference>.PropertyNames
		{
			/// <summary>
			/// Don't instantiate these.
			/// </summary>
			protected PropertyNames()
			{
			}
		}
	}
}
