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
	/// A selection that includes all rows in a filtering and does not affect any external filtering.
	/// </summary>
	[Serializable, DoNotUseOutsideAssembly, Immutable, PersistenceVersion(21, 0), PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class GhostSelection : Selection
	{
		private readonly Selection wrappedSelection;

		/// <summary>
		/// Initializes a new instance of ghost selection.
		/// </summary>
		public GhostSelection(Selection wrappedSelection)
		{
			this.wrappedSelection = wrappedSelection;
		}

		/// <summary>
		/// Initializes a new instance of ghost selection.
		/// </summary>
		public GhostSelection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Key must match the one written by GetObjectData.
			wrappedSelection = (Selection)info.GetValue("wrapped", typeof(Selection));
		}

		/// <inheritdoc/>
		public override int SelectionComplexity
		{
			get
			{
				// Adds no complexity of its own.
				return wrappedSelection.SelectionComplexity;
			}
		}

		/// <summary>
		/// Gets the child to this selection.
		/// </summary>
		public Selection Child
		{
			get
			{
				return wrappedSelection;
			}
		}

		/// <inheritdoc/>
		public override int ChildCount
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Reads a selection created in another session from an <see cref="XmlNode"/>.
		/// This method dynamically checks if the provided XML corresponds to this selection type.
		/// </summary>
		/// <param name="xmlNode">The XmlNode from which the selection should be deserialized.</param>
		/// <returns>Returns a newly created GhostSelection object if the xmlNode is an GhostSelection, or null otherwise.</returns>
		/// <seealso cref="IXmlSerializable"/>
		public static Selection CreateFromXmlCore(XmlNode xmlNode)
		{
			if (xmlNode.LocalName != "GhostSelection")
				return null;

			// A ghost with no wrapped selection is rejected here, since every other member reads
			// the child.
			if (xmlNode.FirstChild == null)
				throw new ArgumentException("Invalid xml. 'GhostSelection' must have a child entry.");

			// Only the first child is read; WriteToXml writes exactly one.
			return new GhostSelection(Selection.CreateFromXml(xmlNode.FirstChild));
		}

		/// <inheritdoc/>
		public override void Accept(SelectionVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc/>
		public override bool CanEvaluateUsingOnlyColumnsFrom(List<ColumnExpressionTypeChecked> sourceColumnExpressions)
		{
			return wrappedSelection.CanEvaluateUsingOnlyColumnsFrom(sourceColumnExpressions);
		}

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			return Equals(obj as GhostSelection);
		}

		/// <summary>
		/// Returns whether this selection is equal to a specified one.
		/// </summary>
		/// <param name="other">The selection to compare this instance to.</param>
		/// <returns><c>true</c> if this selection is equal to a specified one; <c>false</c> otherwise.</returns>
		public bool Equals(GhostSelection other)
		{
			if (other == null)
				return false;

			if (object.ReferenceEquals(this, other) == true)
				return true;

			return object.Equals(wrappedSelection, other.wrappedSelection);
		}

		/// <inheritdoc/>
		public override bool ReferringToNonExistingTable(DataTableCollection dataTableCollection)
		{
			return wrappedSelection.ReferringToNonExistingTable(dataTableCollection);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// The offset keeps a ghost from hashing the same as its wrapped selection, though the
			// two are never equal.
			return wrappedSelection.GetHashCode() + 101;
		}

		/// <inheritdoc/>
		public override IndexSet GetIndexSet(DataView2WithHierarchies dataView, PlotDataConfiguration plotDataConfiguration)
		{
			var values = wrappedSelection.GetIndexSet(dataView, plotDataConfiguration);
			// A non-empty result from the wrapped selection passes through unchanged.
			if (!values.IsEmpty)
				return values;

			// Same length as the empty result, with every row set. For example, a wrapped set of 5
			// rows with none selected becomes 5 selected rows.
			return new IndexSet(values.Count, true);
		}

		/// <inheritdoc />
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Streams for versions before 21.0 have no ghost type. The ghost is written as
			// FullSelection, the wrapped selection is dropped, and it reads back as a plain full
			// selection.
			if (context.GetPersistingVersion().IsLessThan(21, 0))
			{
				info.SetType(typeof(FullSelection));
				return;
			}

			info.AddValue("wrapped", wrappedSelection);
		}

		/// <inheritdoc/>
		public override IEnumerable<QualifiedName> GetReferredColumns()
		{
			return wrappedSelection.GetReferredColumns();
		}

		/// <inheritdoc/>
		public override string GetWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
		{
			return GetGhostWhereQuery(wrappedSelection.GetWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler));
		}

		/// <inheritdoc/>
		public override void WriteToXml(XmlWriter writer, CxxSession session)
		{
			writer.WriteStartElement("GhostSelection");
			// Exactly one child element, which CreateFromXmlCore expects.
			wrappedSelection.WriteToXml(writer, session);
			writer.WriteEndElement();
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly, Protected]
		internal override bool ContainsWhereSelection()
		{
			return wrappedSelection.ContainsWhereSelection();
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly, Protected]
		internal override DataTable GetDefinedForTable(DataTableCollection dataTableCollection)
		{
			return wrappedSelection.GetDefinedForTable(dataTableCollection);
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly, Protected]
		internal override IndexSet GetIndexSetWithoutTranslating(DataTable dataTable)
		{
			var values = wrappedSelection.GetIndexSetWithoutTranslating(dataTable);
			// A non-empty result from the wrapped selection passes through unchanged.
			if (!values.IsEmpty)
				return values;

			// Same length as the empty result, with every row set.
			return new IndexSet(values.Count, true);
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly, Protected]
		internal override string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose)
		{
			return GetGhostWhereQuery(wrappedSelection.GetWhereQueryWithoutTranslating(dataTable, objectsToDispose));
		}

		/// <inheritdoc />
		internal override bool TryGetWhereQueryInternal(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler, out string whereQuery)
		{
			bool referringToNonExistingTable = wrappedSelection.TryGetWhereQueryInternal(dataView, plotDataConfiguration, objectsToDispose, temporaryColumnHandler, out whereQuery);
			// Wrapped after the call so the result matches what GetWhereQuery builds. The returned
			// flag comes from the wrapped selection unchanged.
			whereQuery = GetGhostWhereQuery(whereQuery);
			return referringToNonExistingTable;
		}

		/// <inheritdoc />
		protected override void AddToHashValueCore(HashValueBuilder builder, DataTable dataTable)
		{
			// The prefix keeps a ghost's hash apart from that of its wrapped selection.
			builder.Add("Ghost(");
			wrappedSelection.AddToHashValue(builder, dataTable);
		}

		/// <inheritdoc />
		protected override Selection RemoveSubSelectionCore(Selection selection)
		{
			// Removal applies to the wrapped selection, and the result is ghosted again so the
			// wrapper stays in place.
			return wrappedSelection.RemoveSubSelection(selection).Ghost();
		}

		private static string GetGhostWhereQuery(string wrappedQuery)
		{
			// Max over the wrapped condition is true if any row matches, so this part is true only
			// when no row matches.
			string noneSelected = Localization.FormatInvariant("Not(Max({0}))", new object[] { wrappedQuery });
			// When no row matches, the condition is True for every row; otherwise it is the
			// wrapped condition. This is the query form of the index-set fallback.
			return Localization.FormatInvariant("(if ({0}, True, {1}))", new object[] { noneSelected, wrappedQuery });
		}
	}
}
