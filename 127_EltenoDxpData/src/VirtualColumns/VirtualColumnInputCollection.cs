using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.VirtualColumns
{
	/// <summary>
	/// A collection of column signatures that signifies the column inputs to a
	/// virtual column.
	/// </summary>
	[Serializable]
    [ApiVersion("2.2.0")]
	[PersistenceVersion(4, 20)]
	public sealed class VirtualColumnInputCollection : DocumentNode, IEnumerable<DataColumnSignature>
	{
		#region Serialized properties
		/// <summary>
		/// This is an undoable list held as a document property, so changes can be undone and are
		/// saved with the document.
		/// </summary>
		private readonly UndoableList<DataColumnSignature> items;
		#endregion

		internal VirtualColumnInputCollection()
		{
			CreateProperty(PropertyNames.Items, out items);
		}

		/// <summary>
		/// Gets the number of contained <see cref="DataColumnSignature"/>s.
		/// </summary>
        public int Count
        {
            [ApiVersion("2.2.0")]
            get { return this.items.Count; }
        }

        /// <summary>
		/// Gets the <see cref="DataColumnSignature"/> at the provided index.
		/// </summary>
        public DataColumnSignature this[int index]
        {
            // Throws for an index below zero or not less than Count.
            [ApiVersion("2.2.0")]
            get { return this.items[index]; }
        }

        /// <summary>
        /// Swaps the whole contents as one list change instead of a sequence of separate removals
        /// and insertions.
        /// </summary>
        internal void ReplaceAll(IEnumerable<DataColumnSignature> sigs)
        {
            this.items.ReplaceAll(sigs);
        }

		#region IEnumerable<DataColumnSignature> Members

		/// <summary>
		/// Gets the <see cref="IEnumerable"/> enumerator for this instance.
		/// </summary>
        [ApiVersion("2.2.0")]
        public IEnumerator<DataColumnSignature> GetEnumerator()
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
		private VirtualColumnInputCollection(SerializationInfo info, StreamingContext context) : base(info, context)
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
			[ApiVersion("2.2.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
		}
	}
}
