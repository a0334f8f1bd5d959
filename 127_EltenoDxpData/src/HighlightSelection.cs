using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents the highlight selection of a document via the <see cref="Elteno.Dxp.Data.Document.Highlight">DataDocument.Highlight</see>
	/// property.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class HighlightSelection : DocumentNode
	{
		private readonly HighlightProperty<CurrentHighlightSelection> highlight;

		[DoNotUseOutsideAssembly]
		internal HighlightSelection()
		{
			// The highlight lives in a document property so changes go through the property
			// mechanism; the held value is marked NotPersisted.
			CreateHighlightProperty(PropertyNames.Selection, out highlight);
		}

		private HighlightSelection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Selection, out highlight);
		}

		private CurrentHighlightSelection Highlight
		{
			get { return highlight.Value; }
			set { highlight.Value = value; }
		}

		///<summary>
		/// Gets the selection of data rows being selected in the form of a RowSelection object.
		/// </summary>
		/// <param name="dataTable">The Data Table.</param>
		/// <returns>The selected rows of data. It is the responsibility of the caller to dispose the RowSelection when finished.</returns>
		[ApiVersion("2.0")]
		public RowSelection GetSelection(DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);

			CurrentHighlightSelection currentHighlight = Highlight;
			if (currentHighlight == null)
			{
				// With no highlight the result is an all-false index set sized to the table, so
				// callers still get one entry per row.
				return new RowSelection(new IndexSet(dataTable.RowCount, false));
			}

			return new RowSelection(GetSelection(currentHighlight, dataTable).GetIndexSet(dataTable));
		}

		/// <summary>
		/// Sets the selection of data rows to be selected.
		/// </summary>
		/// <param name="rowMask">The RowSelection mask.</param>
		/// <param name="dataTable">The Data Table.</param>
		[ApiVersion("2.0")]
		public void SetSelection(RowSelection rowMask, DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNull("rowMask", rowMask);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);

			// The mask must cover exactly the rows of the given table, otherwise its indexes could
			// not be mapped through the views.
			if (rowMask.TotalRowCount != dataTable.RowCount)
			{
				throw new ArgumentException("The number of rows in the selection does not match the data table.");
			}

			IndexSet indexSet = rowMask.AsIndexSet();

			DataTable table = dataTable;

			// Views may be nested, so the row indexes are mapped down one view at a time until a
			// base table is reached; the stored highlight then always refers to base-table rows.
			while (table is DataView)
			{
				indexSet = ((DataView)table).BaseMap.GetBaseRowIndexes(indexSet);
				table = ((DataView)table).BaseTable;
			}

			Selection newSelection = Selection.CreateFromIndexSet(indexSet, table);
			SetSelection(newSelection, table);
		}

		/// <summary>
		/// Clears the selection of data rows to be selected.
		/// </summary>
		internal void ClearHighlight(DataTable dataTable)
		{
			// Clearing goes through SetSelection with an empty selection, which stores null.
			SetSelection(Selection.CreateEmpty(), dataTable);
		}

		internal Selection GetSelection2(DataTable dataTable)
		{
			CurrentHighlightSelection currentHighlight = Highlight;
			if (currentHighlight == null)
			{
				return Selection.CreateEmpty();
			}
			return GetSelection(currentHighlight, dataTable);
		}

		internal void SetSelection(Selection selection, DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNull("selection", selection);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);

			// An empty selection is stored as null, so "nothing highlighted" has a single
			// representation that GetSelection and GetSelection2 both test for.
			if (selection.IsEmpty())
			{
				Highlight = null;
				return;
			}

			// The table is held through a node handle, so a table removed from the document later
			// yields a null Table and reads fall back to an empty selection.
			Highlight = new CurrentHighlightSelection(selection, new DocumentNodeHandle<DataTable>(dataTable));
		}

		/// <summary>
		/// Gets the object data for the specified serialization info and context.
		/// </summary>
		/// <param name="info">Specifies where the serialized data is stored and how it is formatted.</param>
		/// <param name="context">The serialization context, which describes the source or destination of the
		/// serialized stream that is associated with the object that triggers the serialization.</param>
		[SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "This is no security issue.")]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, highlight);
		}

		/// <summary>
		/// Gets the selection from a dataTable by using the current highlight selection.
		/// </summary>
		/// <param name="dataTable">The Data Table.</param>
		/// <returns>The highlight selection. It is assumed that the caller will dispose the object when finished.</returns>
		private Selection GetSelection(CurrentHighlightSelection currentHighlightSelection, DataTable dataTable)
		{
			if (dataTable == null)
			{
				return Selection.CreateEmpty();
			}

			DataManager dataManager = dataTable.Context.GetService<DataManager>();
			if (dataManager == null)
			{
				return Selection.CreateEmpty();
			}

			if (currentHighlightSelection == null)
			{
				return Selection.CreateEmpty();
			}

			//We just have dataTable as input, so we will only return a selection if it is in the same table group as the highlight.
			DataTableGroup tableGroup = dataTable.TableGroup;

			DataTable highlightTable = currentHighlightSelection.Table;
			if (highlightTable == null)
			{
				return Selection.CreateEmpty();
			}

			// A highlight table whose context no longer provides a DataManager is treated as
			// detached, and no highlight is reported.
			DataManager recoveredDataManager = highlightTable.Context.GetService<DataManager>();
			if (recoveredDataManager == null)
			{
				return Selection.CreateEmpty();
			}

			DataTableGroup groupOfHighlightTable = highlightTable.TableGroup;
			// A highlight is only reported for tables in the same table group as the table it was
			// set on; any other table sees no highlight.
			if (tableGroup != groupOfHighlightTable)
			{
				return Selection.CreateEmpty();
			}

			try
			{
				Selection transformedSelection = GetTransformedSelection(currentHighlightSelection, dataTable);

				// The translated selection may name where queries that no longer resolve; such a
				// selection is treated as no highlight rather than returned.
				InvalidWhereQueryVisitor visitor = new InvalidWhereQueryVisitor(Context.GetService<DataManager>());
				transformedSelection.Accept(visitor);
				if (visitor.IsInvalid)
				{
					return Selection.CreateEmpty();
				}

				return transformedSelection;
			}
			catch (Data.Exceptions.ExpressionException)
			{
				//Selection will become invalid if there is an exception when validating the where queries.
				//this can happen if the selection refers to a where query on a table
				//that has been removed in the data function.
				return Selection.CreateEmpty();
			}
		}

		private Selection GetTransformedSelection(CurrentHighlightSelection currentHighlightSelection, DataTable dataTable)
		{
			// A view is resolved to its root table so routing runs between base tables; the
			// highlight is always stored against a non-view table by SetSelection.
			DataTable actualTable = dataTable;
			if (actualTable is DataView)
			{
				actualTable = ((DataView)actualTable).RootTable;
			}

			DataTable left = currentHighlightSelection.Table;
			System.Collections.Generic.IList<DataTableCollection.Edge> path;
			// GetRoute finds a chain of edges from the highlighted table to the requested one;
			// when no route exists the highlight does not apply and an empty selection is
			// returned.
			if (Context.GetService<DataManager>().Tables.GetRoute(left, actualTable, null, out path))
			{
				Selection result = currentHighlightSelection.Selection;
				foreach (DataTableCollection.Edge edge in path)
				{
					// Each edge maps the selection one step further along the route; a null result
					// means that step cannot carry the selection, so the whole translation yields
					// empty.
					result = edge.Translate(result);
					if (result == null)
					{
						return Selection.CreateEmpty();
					}
				}
				return result;
			}
			return Selection.CreateEmpty();
		}

		///<summary>
		/// This class represents the property names on the HighlightSelection.
		///</summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Prevents a default instance of the <see cref="HighlightSelection.PropertyNames" /> class from being created.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// A property which represents the highlight selection of the associated document.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Selection = CreatePropertyName("Selection");
		}

		/// <summary>
		/// Class for keeping record of the highlight.
		/// </summary>
		[NotPersisted]
		private class CurrentHighlightSelection
		{
			private readonly Selection selection;
			private readonly DocumentNodeHandle<DataTable> tableReference;

			public CurrentHighlightSelection(Selection selection, DocumentNodeHandle<DataTable> tableReference)
			{
				this.selection = selection;
				this.tableReference = tableReference;
			}

			public Selection Selection
			{
				get { return selection; }
			}

			public DataTable Table
			{
				get { return tableReference.Node; }
			}

			public override bool Equals(object obj)
			{
				CurrentHighlightSelection other = obj as CurrentHighlightSelection;
				if (other == null)
				{
					return false;
				}

				// Tables are compared by reference to the node the handle currently points to,
				// while the hash uses the handle itself.
				if (!ReferenceEquals(tableReference.Node, other.tableReference.Node))
				{
					return false;
				}

				if (!selection.Equals(other.selection))
				{
					return false;
				}

				return true;
			}

			public override int GetHashCode()
			{
				// Hash mixing with the primes 23 and 37: start at 851, add the selection hash,
				// then multiply by 37 and add the table handle hash.
				int code = unchecked(23 * 37);
				code += selection.GetHashCode();
				code = (code * 37) + tableReference.GetHashCode();
				return code;
			}
		}
	}
}
