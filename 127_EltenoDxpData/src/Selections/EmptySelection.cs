using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Data.Selections
{
	/// <summary>
	/// A selection that is empty.
	/// </summary>	
	[Serializable, DoNotUseOutsideAssembly, Immutable, PersistenceVersion(11, 0)]
	internal sealed class EmptySelection : Selection, IObjectReference
	{
		/// <summary>
		/// Gets an instance of the <see cref="EmptySelection"/> class.
		/// </summary>
		public static readonly EmptySelection Instance = new EmptySelection();

		/// <summary>
		/// Private so that Instance stays the only instance created in code; Equals and GetHashCode
		/// treat every EmptySelection as equal anyway.
		/// </summary>
		private EmptySelection() { }

		/// <summary>
		/// Used by binary deserialization; GetRealObject then replaces the result with Instance.
		/// </summary>
		private EmptySelection(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		/// <inheritdoc/>
		public override int SelectionComplexity
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Reads a selection created in another session from an <see cref="XmlNode"/>.
		/// This method dynamically checks if the provided XML corresponds to this selection type.
		/// </summary>
		/// <param name="xmlNode">The XmlNode from which the selection should be deserialized.</param>
		/// <returns>Returns <see cref="Instance"/> if the xmlNode is an EmptySelection, or null otherwise.</returns>
		/// <seealso cref="IXmlSerializable"/>
		public static Selection CreateFromXmlCore(XmlNode xmlNode)
		{
			// Returns null, not an exception, so a caller can try each selection type in turn
			// until one accepts the node.
			if (xmlNode.LocalName != "EmptySelection")
				return null;
			return Instance;
		}

		/// <inheritdoc/>
		public override bool IsEmpty()
		{
			return true;
		}

		/// <inheritdoc/>
		public override bool ReferringToNonExistingTable(DataTableCollection dataTableCollection)
		{
			return false;
		}

		/// <inheritdoc/>
		public override bool CanEvaluateUsingOnlyColumnsFrom(List<ColumnExpressionTypeChecked> sourceColumnExpressions)
		{
			return true;
		}

		/// <inheritdoc/>
		public override IEnumerable<QualifiedName> GetReferredColumns()
		{
			yield break;
		}

		/// <inheritdoc/>
		public override IndexSet GetIndexSet(DataView2WithHierarchies dataView, PlotDataConfiguration plotDataConfiguration)
		{
			// A null view gives a zero-length set; every row in the set is unselected.
			return new IndexSet(dataView != null ? dataView.GetRowCount() : 0, false);
		}

		/// <inheritdoc/>
		public override string GetWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
		{
			// The condition text is the constant false, so no temporary columns are reported to
			// the handler and nothing is added to objectsToDispose.
			return "false";
		}

		/// <inheritdoc/>
		public override void Accept(SelectionVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			return obj is EmptySelection;
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			return 0;
		}

		/// <summary>
		/// Maps every deserialized copy back to the shared Instance.
		/// </summary>
		object IObjectReference.GetRealObject(StreamingContext context)
		{
			return Instance;
		}

		/// <inheritdoc />
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		/// <inheritdoc/>
		public override void WriteToXml(XmlWriter writer, CxxSession session)
		{
			// Writes an empty element with no attributes, which CreateFromXmlCore reads back by
			// name alone.
			writer.WriteStartElement("EmptySelection");
			writer.WriteEndElement();
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly, Protected]
		internal override IndexSet GetIndexSetWithoutTranslating(DataTable dataTable)
		{
			// Sized to the table's row count with no row selected, so it lines up with other sets
			// built for the same table.
			return new IndexSet(dataTable.RowCount, false);
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly, Protected]
		internal override string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose)
		{
			return "false";
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly, Protected]
		internal override bool ContainsWhereSelection()
		{
			return false;
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly, Protected]
		internal override DataTable GetDefinedForTable(DataTableCollection dataTableCollection)
		{
			// Null because this selection is not tied to any table.
			return null;
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly, Protected]
		internal override bool TryGetWhereQueryInternal(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler, out string whereQuery)
		{
			whereQuery = "false";
			// True means a where query was produced; it is always the constant false.
			return true;
		}

		/// <inheritdoc />
		protected override void AddToHashValueCore(HashValueBuilder builder, DataTable dataTable)
		{
			// Adds the same token as the query text, so every empty selection hashes the same for
			// any table.
			builder.Add("false");
		}

		/// <inheritdoc />
		protected override Selection RemoveSubSelectionCore(Selection selection)
		{
			// Nothing to remove from a selection with no parts.
			return this;
		}
	}
}
