using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a partial selection.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	abstract class PartialSelection : DocumentNode
	{
		/// <summary>
		/// Fixed at construction and persisted under the key "Operation"; it cannot change
		/// afterwards.
		/// </summary>
		readonly DataSelectionOperation operation;
		readonly UndoableCrossReferenceProperty<DataTable> table;

		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() { }

			public static readonly PropertyName Operation = CreatePropertyName("Operation");
			public static readonly PropertyName Selection = CreatePropertyName("Selection");
			public static readonly PropertyName Table = CreatePropertyName("Table");
		}

		/// <summary>
		/// Gets the selection (data), defining the tuples that are selected.
		/// </summary>
		public abstract Selection Selection
		{
			get;
		}

		public abstract bool TryGetSelectionValidInLive(out Selection selection);

		protected PartialSelection(DataTable table, DataSelectionOperation operation)
		{
			this.operation = operation;
			CreateProperty(PropertyNames.Table, out this.table, table);
		}

		protected PartialSelection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Read back under the same key that GetObjectData writes; renaming either side breaks
			// loading saved documents.
			operation = (DataSelectionOperation)info.GetValue("Operation", typeof(DataSelectionOperation));
			DeserializeProperty(info, context, PropertyNames.Table, out this.table);
		}

		/// <summary>
		/// Gets the selection operation for this partial selection, defining how this partial selection
		/// should be combined together with other partial selections.
		/// </summary>
		public DataSelectionOperation SelectionOperation
		{
			get
			{
				return operation;
			}
		}

		/// <summary>
		/// Gets the table this selection applies to.
		/// </summary>
		public DataTable Table
		{
			get { return table.Value; }
		}

		/// <summary>
		/// Gets the table group this selection applies to.
		/// </summary>
		public DataTableGroup TableGroup
		{
			// Throws when the table reference is null, which is the state IsBroken reports.
			get { return table.Value.TableGroup; }
		}

		[DoNotUseOutsideAssembly]
		internal virtual bool IsBroken()
		{
			// A null table means the cross reference no longer resolves, for example after the
			// table was removed.
			return Table == null;
		}

		/// <summary>
		/// Creates a duplicate of this selection.
		/// </summary>
		/// <returns>The new partial selection</returns>
		[DoNotUseOutsideAssembly]
		internal PartialSelection Duplicate()
		{
			return DuplicateSubtree<PartialSelection>();
		}

		public virtual void SubscribeToStreamingData(IList<StreamingSubscriptionHandle> handles)
		{
		}

		/// <summary>
		/// Default for selections without streaming input; callers always get a handle they can
		/// dispose.
		/// </summary>
		public virtual StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			return new DummyStreamingSubscriptionHandle();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Operation", operation, typeof(DataSelectionOperation));
			SerializeProperty(info, context, table);
		}

		[DoNotUseOutsideAssembly]
		internal virtual void GetDependencies(ICollection<PartialSelection> dependencies)
		{
			// Leaf selections report only themselves; composite subclasses can add what they
			// depend on.
			dependencies.Add(this);
		}

		internal virtual bool DependsOnStreamingData()
		{
			return false;
		}
	}
}
