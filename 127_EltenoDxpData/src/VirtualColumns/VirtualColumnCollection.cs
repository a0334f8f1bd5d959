/*
 * Keeps the ordered, undoable list of virtual columns that belongs to a column producer, and
 * brings that list in line with a new description of the columns wanted. UpdateColumns does all of
 * its work inside one internal transaction. It gives each incoming column a unique name, then
 * matches existing columns to incoming ones by external id, data type and content type. Matched
 * columns are updated in place, unmatched existing columns are removed, and unmatched inputs
 * become new columns. The items list is the only serialized state, stored under the Items property
 * name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.VirtualColumns
{
	[Serializable]
	[PersistenceVersion(4, 0)]
    [ApiVersion("2.2.0")]
	public sealed class VirtualColumnCollection : DocumentNode, IEnumerable<VirtualColumn>
	{
		#region Serialized properties
		private readonly UndoableList<VirtualColumn> items;
		#endregion

		[DoNotUseOutsideAssembly]
		internal VirtualColumnCollection()
		{
			CreateProperty(PropertyNames.Items, out items);
		}

		internal int Count
		{
			get { return items.Count; }
		}
		
		[DoNotUseOutsideAssembly]
		internal void UpdateColumns(IEnumerable<Pair<DataColumnProperties, VirtualColumnInputIdentifier>> cols)
		{
			InternalTransaction(delegate 
			{
				// The names are made unique against the producer's existing column names before
				// any signature is built, and the signature ignores the name, so renaming here
				// never affects matching.
				var nameGenerator = new UniqueNameGenerator(Context.GetAncestor<VirtualColumnProducer>().ColumnNames);
				
				var dict = new Dictionary<VirtualColumnSignature, Pair<DataColumnProperties, VirtualColumnInputIdentifier>>();
				foreach (var colInfo in cols)
				{
					var newPr = colInfo.First;
					newPr.Name = nameGenerator.CreateUniqueName(newPr.Name);
					// Dictionary.Add throws ArgumentException when two inputs share the same
					// external id, data type and content type, so the incoming columns must be
					// distinct by signature.
					dict.Add(new VirtualColumnSignature(newPr), colInfo);
				}
	
				// Reference equality makes each input pair count separately, even if two pairs
				// compare equal by value. The set starts with every input and loses each pair that
				// matches an existing column.
				var notUpdated = new HashSet<Pair<DataColumnProperties, VirtualColumnInputIdentifier>>(ReferenceEqualityComparer<Pair<DataColumnProperties, VirtualColumnInputIdentifier>>.Default);
				notUpdated.AddRange(cols);
				
				var toBeRemoved = new HashSet<VirtualColumn>(ReferenceEqualityComparer<VirtualColumn>.Default);
				foreach (VirtualColumn vc in this)
				{
					Pair<DataColumnProperties, VirtualColumnInputIdentifier> pair = null;
					// If two existing columns share one signature, both are updated from the same
					// input pair and neither is removed.
					if (dict.TryGetValue(new VirtualColumnSignature(vc), out pair))
					{
						vc.Update(pair.First, pair.Second);
						notUpdated.Remove(pair);
					}
					else
					{
						toBeRemoved.Add(vc);
					}
				}
				
				// Removal waits until after the loop because the loop enumerates this collection,
				// and changing the list during that enumeration would invalidate it.
				items.RemoveAll(toBeRemoved.Contains);
				foreach (var pair in notUpdated)
				{
					// Only inputs that matched no existing column reach this point. Each one
					// becomes a new column named with its already unique name, for example a
					// second input whose name was changed by the generator.
					VirtualColumn vc = new VirtualColumn(pair.First.Name);
					items.Add(vc);
					vc.Update(pair.First, pair.Second);
				}
			});
		}
		
		/// <summary>
		/// The matching key for UpdateColumns. The constructor stores a null content type as empty,
		/// so a null and an empty content type are treated as the same signature.
		/// </summary>
		private class VirtualColumnSignature : IEquatable<VirtualColumnSignature>
		{
			private readonly string externalId;
			private readonly DataType dataType;
			private readonly string contentType;
			
			public VirtualColumnSignature(string externalId, DataType dataType, string contentType)
			{
				this.externalId = externalId;
				this.dataType = dataType;
				this.contentType = contentType != null ? contentType : string.Empty;
			}

			public VirtualColumnSignature(DataColumnProperties properties)
				: this(properties.ExternalId, properties.DataType, properties.ContentType)
			{
			}

			public VirtualColumnSignature(VirtualColumn col)
				: this(col.ExternalId, col.DataType, col.ContentType)
			{
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as VirtualColumnSignature);
			}

			public override int GetHashCode()
			{
				// The hash combines the fields as 23, then times 37 plus each field's hash. This
				// stays consistent with Equals because the content type stored in the signature is
				// never null.
				int result = 23;
				result = result * 37 + this.externalId.GetHashCode();
				result = result * 37 + this.dataType.GetHashCode();
				result = result * 37 + (this.contentType != null ? this.contentType.GetHashCode() : 0);
				return result;
			}
			
			public bool Equals(VirtualColumnSignature other)
			{
				if (other == null)
					return false;

				return
					this.externalId.Equals(other.externalId) &&
					this.dataType.Equals(other.dataType) &&
					(
						(this.contentType != null && this.contentType.Equals(other.contentType)) ||
						(this.contentType == null && other.contentType == null)
					);
			}
		}


        [DoNotUseOutsideAssembly]
		internal bool Remove(VirtualColumn vc)
		{
			return items.Remove(vc);
		}

		#region IEnumerable<VirtualColumn> Members

		/// <summary>
		/// Gets the <see cref="IEnumerable"/> enumerator for this instance.
		/// </summary>
        [ApiVersion("2.2.0")]
        public IEnumerator<VirtualColumn> GetEnumerator()
		{
            return this.items.GetEnumerator();
		}
		#endregion

		#region IEnumerable Members

		[ApiVersion("2.2.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion

		#region Serialization
		/// <summary>
		/// Internal constructor for serialization purposes.
		/// </summary>
		/// <param name="info">SerializationInfo needed to construct.</param>
		/// <param name="context">StreamingContext needed to construct.</param>
		private VirtualColumnCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Set properties on the provided SerializationInfo for a GetObjectData call.
		/// </summary>
		/// <param name="info">SerializationInfo to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		/// <exception cref="System.Security.SecurityException">The caller does not have the required permission.</exception>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.items);
		}
		#endregion

		[ApiVersion("2.2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			internal static readonly PropertyName Items = CreatePropertyName("Items");
		}
	}
}
