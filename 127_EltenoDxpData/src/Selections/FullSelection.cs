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
	/// A selection that include all rows.
	/// </summary>
	[Serializable, DoNotUseOutsideAssembly, Immutable, PersistenceVersion(11, 0)]
	internal sealed class FullSelection : Selection, IObjectReference
	{
		/// <summary>
		/// Gets an instance of the <see cref="FullSelection"/> class.
		/// </summary>
		public static readonly FullSelection Instance = new FullSelection();

		/// <summary>
		/// Private so that Instance stays the only instance created in code; Equals and GetHashCode
		/// treat every FullSelection as equal anyway.
		/// </summary>
		private FullSelection() { }

		/// <summary>
		/// Used by binary deserialization; GetRealObject then replaces the result with Instance.
		/// </summary>
		private FullSelection(SerializationInfo info, StreamingContext context)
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
		/// <returns>Returns <see cref="Instance"/> if the xmlNode is an FullSelection, or null otherwise.</returns>
		/// <seealso cref="IXmlSerializable"/>
		public static Selection CreateFromXmlCore(XmlNode xmlNode)
		{
			// Returns null, not an exception, so a caller can try each selection type in turn
			// until one accepts the node.
			if (xmlNode.LocalName != "FullSelection")
				return null;
			return Instance;
		}

		/// <inheritdoc/>
		public override bool IsFull()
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
			// Unlike EmptySelection, dataView must not be null here. All rows are marked first,
			// then narrowed to the view's interactive rows, so the result can be smaller than the
			// row count.
			var indexSet = new IndexSet(dataView.GetRowCount(), true);
			return dataView.GetInteractiveRows(indexSet);
		}

		/// <inheritdoc/>
		public override string GetWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
		{
			//no tracking of temporary expression columns by this selection
			return "true";
		}
		

		/// <inheritdoc/>
		public override void Accept(SelectionVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			return obj is FullSelection;
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			return 0;
		}


		/// <summary>
		/// Maps every deserialized copy back to the shared Instance. GhostSelection also serializes
		/// as this type for older versions.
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
			writer.WriteStartElement("FullSelection");
			writer.WriteEndElement();
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly, Protected]
		internal override IndexSet GetIndexSetWithoutTranslating(DataTable dataTable)
		{
			// Marks every table row with no interactive-row filtering, unlike GetIndexSet.
			return new IndexSet(dataTable.RowCount, true);
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly, Protected]
		internal override string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose)
		{
			return "true";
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
			//no tracking of temporary expression columns by this selection
			whereQuery = "true";
			// True means a where query was produced; it is always the constant true.
			return true;
		}

		/// <inheritdoc />
		protected override void AddToHashValueCore(HashValueBuilder builder, DataTable dataTable)
		{
			// Adds the same token as the query text, so every full selection hashes the same for
			// any table.
			builder.Add("true");
		}

		/// <inheritdoc />
		protected override Selection RemoveSubSelectionCore(Selection selection)
		{
			// Nothing to remove from a selection with no parts.
			return this;
		}

	}
}
