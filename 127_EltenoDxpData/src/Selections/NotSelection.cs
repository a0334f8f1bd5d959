using System;
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Selections {
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Runtime.Versioning;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.ApplicationModel;

	/// <summary>
	/// A selection that represents the not of another selection.
	/// </summary>
	[PersistenceVersion(11, 0)]
	[Serializable]
	[Immutable]
	[DoNotUseOutsideAssembly]
	internal sealed class NotSelection : Selection
	{
		/// <summary>
		/// The negated selection.
		/// </summary>
		private readonly Selection first;

		/// <summary>
		/// Creates a not selection.
		/// </summary>
		/// <param name="first">The negated selection.</param>
		public NotSelection(Selection first)
		{
			// The child is required; every member delegates to it without a null check.
			Robustness.ValidateArgumentNotNull("first", first);
			this.first = first;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">The serialization info</param>
		/// <param name="context">The serialization context</param>
		public NotSelection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.first = (Selection)info.GetValue("first", typeof(Selection));
		}

		/// <summary>
		/// Gets the complexity of the selection.
		/// @See ISelection.
		/// </summary>
		public override int SelectionComplexity
		{
			// Negation adds no complexity, so the complexity is the child's.
			get { return first.SelectionComplexity; }
		}

		/// <summary>
		/// Gets the child count
		/// @See ISelection.
		/// </summary>
		public override int ChildCount
		{
			get { return 1; }
		}

		/// <summary>
		/// Gets the child of the not selection.
		/// </summary>
		public Selection Child
		{
			get { return first; }
		}

		/// <summary>
		/// Creates a <see cref="NotSelection"/> from xml, taking a xml-node as input.
		/// </summary>
		/// <param name="xmlNode">The node containing the xml.</param>
		/// <returns>A selection or null if no <see cref="NotSelection"/> could be created.</returns>
		public static Selection CreateFromXmlCore(XmlNode xmlNode)
		{
			// Returns null for any other element name so callers can try other selection kinds on
			// the same node.
			if (xmlNode.LocalName != "NotSelection")
			{
				return null;
			}
			if (xmlNode.FirstChild == null)
			{
				// Only the first child node is read; further children are ignored.
				throw new ArgumentException("Invalid xml. 'NotSelection' must have a child entry.");
			}
			return new NotSelection(CreateFromXml(xmlNode.FirstChild));
		}

		/// <summary>
		/// Returns true if the selection refers to a table not existing in the data table collection.
		/// </summary>
		/// <param name="dataTableCollection">The DataTableCollection</param>
		/// <returns>True if the selection refers to a table not existing in the data table collection.</returns>
		public override bool ReferringToNonExistingTable(DataTableCollection dataTableCollection)
		{
			return first.ReferringToNonExistingTable(dataTableCollection);
		}

		/// <summary>
		/// Indicates if a selection can be evaluated using only the explicit columnexpressions specified.
		/// </summary>
		/// <param name="sourceColumnExpressions">The column expressions that may be used.</param>
		/// <returns>True if a selection can be evaluated using only the explicit columnexpressions specified.</returns>
		public override bool CanEvaluateUsingOnlyColumnsFrom(List<ColumnExpressionTypeChecked> sourceColumnExpressions)
		{
			return first.CanEvaluateUsingOnlyColumnsFrom(sourceColumnExpressions);
		}

		/// <summary>
		/// Gets the qualified names to the referred columns.
		/// </summary>
		/// <returns>The qualified names.</returns>
		public override IEnumerable<QualifiedName> GetReferredColumns()
		{
			return first.GetReferredColumns();
		}

		/// <summary>
		/// Returns the generated where query.
		/// </summary>
		/// <param name="dataTable">The data table</param>
		/// <param name="objectsToDispose">Disposable collection</param>
		/// <param name="temporaryColumnHandler">A temporary column reference handler</param>
		/// <returns>The constructed clause.</returns>
		public override string GetWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
		{
			// The inner clause is wrapped in SN(..., false) before negation, presumably so rows
			// where the inner result is null count as false and end up selected by NOT. The same
			// wrapping is used in every query builder here and must stay consistent with them.
			return "NOT (SN({0}, false))".FormatInvariant(this.first.GetWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler));
		}

		/// <summary>
		/// Accepts a visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public override void Accept(SelectionVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Compares 2 selections and checks if they are equal.
		/// </summary>
		/// <param name="other">The other selection.</param>
		/// <returns>True if they are the same.</returns>
		public bool Equals(NotSelection other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Equality and the hash code both depend only on the child, so a NotSelection equals
			// another one with an equal child.
			return Equals(other.first, first);
		}

		/// <summary>
		/// Compares 2 objects and checks if they are equal.
		/// </summary>
		/// <param name="obj">The other object.</param>
		/// <returns>True if they are the same.</returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as NotSelection);
		}

		/// <summary>
		/// Returns the hash code for this instance
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			// This uses the same hash as the child itself, so a selection and its negation collide
			// in hashed collections, although Equals still tells them apart.
			return this.first.GetHashCode();
		}

		/// <summary>
		/// Patches the serialization info.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The serialization context.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The key "first" must match the one read by the deserialization constructor.
			info.AddValue("first", this.first);
		}

		/// <summary>
		/// Write row selection to dxp.
		/// </summary>
		/// <param name="writer">The used xml writer.</param>
		/// <param name="session">The database used for entering indexsets.</param>
		public override void WriteToXml(XmlWriter writer, CxxSession session)
		{
			writer.WriteStartElement("NotSelection");
			// The child is written as the single nested element, which is what CreateFromXmlCore
			// expects when reading it back.
			first.WriteToXml(writer, session);
			writer.WriteEndElement();
		}

		/// <summary>
		/// METHOD IS PROTECTED.
		/// Gets the index set from the inner selection and returns the inverse of this.
		/// </summary>
		/// <param name="dataTable">The source data table.</param>
		/// <returns>The indexset.</returns>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override IndexSet GetIndexSetWithoutTranslating(DataTable dataTable)
		{
			// The row set is the complement of the child's set over the same table.
			return IndexSet.Not(first.GetIndexSetWithoutTranslating(dataTable));
		}

		/// <summary>
		/// METHOD IS PROTECTED.
		/// Returns the generated where query.
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		/// <param name="objectsToDispose">Disposable collection.</param>
		/// <returns>The constructed clause.</returns>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose)
		{
			return "NOT (SN({0}, false))".FormatInvariant(this.first.GetWhereQueryWithoutTranslating(dataTable, objectsToDispose));
		}

		[DoNotUseOutsideAssembly]
		[Protected]
		internal override bool ContainsWhereSelection()
		{
			return first.ContainsWhereSelection();
		}

		[DoNotUseOutsideAssembly]
		[Protected]
		internal override DataTable GetDefinedForTable(DataTableCollection dataTableCollection)
		{
			return first.GetDefinedForTable(dataTableCollection);
		}

		/// <summary>
		/// Gets the where query from the selection. If a table is not completely linked in, can return false.
		/// </summary>
		/// <param name="dataView">The data view.</param>
		/// <param name="plotDataConfiguration">Plot data configuration</param>
		/// <param name="objectsToDispose">Objects that needs to be disposed after query has run.</param>
		/// <param name="temporaryColumnHandler">A temporary column reference handler</param>
		/// <param name="whereQuery">The where query. Null if false is returned.</param>
		/// <returns>True if the where query could be created.</returns>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override bool TryGetWhereQueryInternal(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler, out string whereQuery)
		{
			string tmp;
			// If the child query cannot be built, neither can the negation, and whereQuery is set
			// to null.
			if (first.TryGetWhereQueryInternal(dataView, plotDataConfiguration, objectsToDispose, temporaryColumnHandler, out tmp))
			{
				whereQuery = "NOT (SN({0}, false))".FormatInvariant(tmp);
				return true;
			}
			whereQuery = null;
			return false;
		}

		///<summary>
		/// Updates the builder with more information from the deriving implementation.
		///</summary>
		protected override void AddToHashValueCore(HashValueBuilder builder, DataTable dataTable)
		{
			// The marker distinguishes the negation's hash from the child's; no closing token is
			// added.
			builder.Add("NOT (");
			this.first.AddToHashValue(builder, dataTable);
		}

		/// <summary>
		/// Implementation specific removal of a selection.
		/// </summary>
		/// <param name="selection">The selection to remove.</param>
		/// <returns>The resulting selection.</returns>
		protected override Selection RemoveSubSelectionCore(Selection selection)
		{
			// The sub-selection is removed from the child and the result is negated again, so the
			// negation wraps what remains.
			return first.RemoveSubSelection(selection).Not();
		}
	}
}
