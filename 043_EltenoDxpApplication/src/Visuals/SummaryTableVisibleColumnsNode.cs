using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Holds the collection of visible columns of a summary table.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(2, 0)]
	internal sealed class SummaryTableVisibleColumnsNode : DocumentNode
	{
		private readonly SummaryTableVisibleColumnCollection columns;

		/// <summary>
		/// Base class for all properties used by <see cref="SummaryTableVisibleColumnsNode"/> in event handlers, bindings and
		/// undo/redo descriptions. <seealso cref="DocumentNode.PropertyNames"/>.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Base constructor for implicitly derived classes.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The collection of visible columns.
			/// </summary>
			public static readonly PropertyName AllColumns = CreatePropertyName("AllColumns");

			protected PrivatePropertyNames()
			{
			}
		}

		/// <summary>
		/// The main constructor, called when creating new <see cref="SummaryTableVisibleColumnsNode"/>.
		/// </summary>
		public SummaryTableVisibleColumnsNode()
		{
			// The collection is created once and exposed read-only; only its contents change,
			// never the instance.
			CreateReadOnlyProperty(PrivatePropertyNames.AllColumns, new SummaryTableVisibleColumnCollection(), out columns);
		}

		/// <summary>
		/// Instance constructor called during deserialization.
		/// </summary>
		private SummaryTableVisibleColumnsNode(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Must use the same property name as the constructor and GetObjectData, or a saved
			// document will not restore its columns.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.AllColumns, out columns);
		}

		/// <summary>
		/// Returns the current columns for the data table.
		/// </summary>
		public SummaryTableVisibleColumnCollection Columns
		{
			get { return columns; }
		}

		/// <summary>
		/// Called when objects are being constructed during serialization.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The nested collection is persisted through its own GetObjectData.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.AllColumns, columns);
		}
	}
}
