using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using QualifiedName = Elteno.Dxp.Data.Expressions.QualifiedName;
using ColumnExpressionTypeChecked = Elteno.Dxp.Data.Expressions.ColumnExpressionTypeChecked;
using ExpressionException = Elteno.Dxp.Data.Exceptions.ExpressionException;
using ExpressionUtilities = Elteno.Dxp.Data.Expressions.ExpressionUtilities;
using PlotDataConfiguration = Elteno.Dxp.Data.Visuals.PlotDataConfiguration;
using HashValueBuilder = Elteno.Dxp.Data.Collections.HashValueBuilder;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Data.Selections
{
	/// <summary>
	/// Selection represented by an index set. 
	/// </summary>
	/// <remarks>
	/// <para>
	/// The <see cref="IndexSetSelection"/> class uses an index set object to keep track of
	/// which rows are selected and which are not. The index set contains one "bit" of
	/// information for each row. Since the selection needs to keep track of selected and
	/// unselected rows, an uncompressed index set could theoretically hold the selection state
	/// using about 1 MB for each million rows in the data table. However, the structure of the
	/// index set can often be compressed so that the number of bytes needed to hold the state of
	/// a selection is much smaller than one 1 MB per million rows.
	/// </para>
	/// <para>
	/// If the data table contains separators, then the number of bytes needed to hold an index
	/// set is roughly proportional to the number of separators. This means that a set of rows
	/// which make up no more than a few percent of the whole data table are typically stored
	/// using less than 20 000 bytes in an index set. There are also cases when the index set
	/// takes much less space than this. For example, when the set of rows is empty the index
	/// set holding the state can be reduced to almost nothing.
	/// </para>
	/// <para>
	/// However, for data tables that do not contain separators, the index set often needs to
	/// use 1 bit per row. This means that 1 MB of memory is needed for each million rows. This
	/// memory is used no matter how many rows that are actually selected. So if the data table
	/// has no separators, plus one million rows, one little selection may take 1 MB of memory
	/// and a medium sized selection takes 1 MB of memory, but no matter how many more rows
	/// get selected, the took needed for the index set is not likely to increase in size.
	/// </para>
	/// </remarks>
	[Serializable]
	[Immutable]
	[PersistenceVersion(11, 0)]
	[DebuggerDisplay("IndexSet = {indexSet.ToString()}")]
	internal sealed class IndexSetSelection : Selection
	{
		/// <summary>
		/// Held read-only and never changed after construction. It is null when the selection was
		/// rebuilt from XML or restored by persistence serialization, since neither of those stores
		/// the row bits.
		/// </summary>
		private readonly IndexSet indexSet;
		/// <summary>
		/// Identifies the owning table by id rather than by reference, so that the selection can be
		/// stored and resolved again against a table collection later.
		/// </summary>
		private readonly Guid dataTableGuid;

		#region Construction

		/// <summary>
		/// Creates an <see cref="IndexSetSelection"/> instance based on a specified <see cref="IndexSet"/> instance and a specified <see cref="DataTable"/> instance.
		/// </summary>
		/// <param name="indexSet">An <see cref="IndexSet"/> instance representing the set of rows for the new selection.</param>
		/// <param name="dataTable">A <see cref="DataTable"/> instance that owns the rows that the created selection will refer to.</param>
		public IndexSetSelection(IndexSet indexSet, DataTable dataTable)
			: this(dataTable.Id)
		{
			Debug.Assert(indexSet != null);
			// Stored as a read-only view so that later changes to the caller's index set cannot
			// alter this selection, which is marked immutable.
			this.indexSet = indexSet.AsReadOnly();
		}

		/// <summary>
		/// Used by the set operations so that a result keeps the same table id as its source
		/// selection.
		/// </summary>
		public IndexSetSelection(IndexSet indexSet, IndexSetSelection selection)
			: this(selection.dataTableGuid)
		{
			Debug.Assert(indexSet != null);
			this.indexSet = indexSet.AsReadOnly();
		}

		/// <summary>
		/// Implements <see cref="ISerializable"/>. 
		/// </summary>
		public IndexSetSelection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The table id is always serialized. The index set is only present outside persistence
			// serialization, which matches GetObjectData.
			dataTableGuid = (Guid)info.GetValue("dataTableGuid", typeof(Guid));
			if (!context.IsPersistenceSerialization())
			{
				indexSet = (IndexSet)info.GetValue("IndexSet", typeof(IndexSet));
			}
		}

		/// <summary>
		/// Leaves the index set null. Every reader of indexSet then treats the selection as
		/// invalid: empty row sets, a "false" clause, or a fall back to the base operation.
		/// </summary>
		internal IndexSetSelection(Guid tableId)
		{
			dataTableGuid = tableId;
		}

		#endregion

		/// <summary>
		/// Gets the computational complexity of this selection.
		/// </summary>
		public override int SelectionComplexity => 0;

		/// <summary>
		/// For use within this solution.
		/// </summary>
		public IndexSet InternalIndexSet
		{
			get
			{
				return indexSet;
			}
		}
		public static Selection CreateFromXmlCore(XmlNode xmlNode)
		{
			if (xmlNode.LocalName != "IndexSetSelection")
			{
				return null;
			}

			// Exactly one attribute is accepted and it must be DataTableGuid. Any extra attribute,
			// even a harmless one, is rejected.
			if (xmlNode.Attributes == null || xmlNode.Attributes.Count != 1 || xmlNode.Attributes[0].LocalName != "DataTableGuid")
			{
				throw new ArgumentException("Invalid xml. 'IndexSetSelection' expects a 'DataTableGuid' attribute.");
			}

			// XML carries no row data, so the rebuilt selection has a null index set and selects
			// nothing until it is replaced.
			return new IndexSetSelection(XmlConvert.ToGuid(xmlNode.Attributes[0].Value));
		}

		/// <summary>
		/// Returns the reverse of this selection. Rows that were selected in this selection
		/// will not be selected in the returned selection, and rows that were deselected in
		/// this selection will be considered selected in the returned selection.
		/// </summary>
		/// <returns>The reverse of this selection.</returns>
		public override Selection Not()
		{
			// A selection without an index set cannot be inverted locally, so the base class
			// builds the result instead.
			if (indexSet != null)
			{
				return new IndexSetSelection(IndexSet.Not(indexSet).SetReadOnly(), this);
			}

			return base.Not();
		}

		/// <summary>
		/// Subtract the supplied selection from this selection and return the result. 
		/// The <see cref="Selection.Subtract"/> method returns a <see cref="Selection"/> 
		/// object containing only the rows which are selected in this selection but
		/// not selected in the supplied <c>selection</c>. In a mathematical context, this
		/// is equivalent to the set difference this minus selection, also known as set minus.
		/// </summary>
		/// <param name="selection">The Selection to subtract from this one.</param>
		/// <returns>The result of the operation.</returns>
		public override Selection Subtract(Selection selection)
		{
			IndexSetSelection other = selection as IndexSetSelection;
			// Fast path only when both sides belong to the same table and both have index sets.
			// Index sets from different tables cannot be combined bit by bit.
			if (other != null && dataTableGuid == other.dataTableGuid && indexSet != null && other.indexSet != null)
			{
				return new IndexSetSelection(IndexSet.Subtract(indexSet, other.indexSet).SetReadOnly(), this);
			}

			return base.Subtract(selection);
		}

		/// <summary>
		/// Returns only those rows that are selected in both this selection and the supplied
		/// <c>selection</c>. In a mathematical context this is equivalent to the set theory
		/// intersection of this selection and <c>selection</c>. 
		/// </summary>
		/// <param name="selection">The selection to perform the operation with. </param>
		/// <returns>The result of the operation. </returns>
		public override Selection And(Selection selection)
		{
			IndexSetSelection other = selection as IndexSetSelection;
			// Same conditions as Subtract: same table and both index sets present. Otherwise the
			// base class combines the two selections.
			if (other != null && dataTableGuid == other.dataTableGuid && indexSet != null && other.indexSet != null)
			{
				return new IndexSetSelection(IndexSet.And(indexSet, other.indexSet).SetReadOnly(), this);
			}

			return base.And(selection);
		}

		/// <summary>
		/// Returns all rows that are selected in either this selection or the supplied
		/// <c>selection</c>. In a mathematical context this is equivalent to the set 
		/// theory union of this selection and <c>selection</c>. 
		/// </summary>
		/// <param name="selection">The selection to perform the operation with. </param>
		/// <returns>The result of the operation. </returns>
		public override Selection Or(Selection selection)
		{
			IndexSetSelection other = selection as IndexSetSelection;
			// Same conditions as Subtract: same table and both index sets present. Otherwise the
			// base class combines the two selections.
			if (other != null && dataTableGuid == other.dataTableGuid && indexSet != null && other.indexSet != null)
			{
				return new IndexSetSelection(IndexSet.Or(indexSet, other.indexSet).SetReadOnly(), this);
			}

			return base.Or(selection);
		}

		/// <summary>
		/// Returns <c>true</c> if this selection refers to a table not present in the supplied DataTableCollection
		/// </summary>
		/// <param name="dataTableCollection">A <see cref="DataTableCollection"/> instance that might be owning a <see cref="DataTable"/> instance with the ID referred to by this selection.</param>
		/// <returns>True if this selection refers to a non-existing table.</returns>
		public override bool ReferringToNonExistingTable(DataTableCollection dataTableCollection)
		{
			return !dataTableCollection.Contains(dataTableGuid);
		}

		/// <summary>
		/// Returns only those rows that are selected in either this selection and the supplied
		/// <c>selection</c>, but not in both selections.
		/// </summary>
		/// <param name="selection">The selection to perform the operation with. </param>
		/// <returns>The result of the operation. </returns>
		public override Selection Xor(Selection selection)
		{
			IndexSetSelection other = selection as IndexSetSelection;
			// Same conditions as Subtract: same table and both index sets present. Otherwise the
			// base class combines the two selections.
			if (other != null && dataTableGuid == other.dataTableGuid && indexSet != null && other.indexSet != null)
			{
				return new IndexSetSelection(IndexSet.Xor(indexSet, other.indexSet).SetReadOnly(), this);
			}

			return base.Xor(selection);
		}

		/// <summary>
		/// Returns <c>true</c> if this selection can be evaluated only using columns from the specified
		/// set of columns.
		/// </summary>
		/// <param name="sourceColumnExpressions">The set of columns that we allow the selection to depend on.</param>
		/// <returns><c>true</c> if only <paramref name="sourceColumnExpressions"/> is needed to evaluate this <see cref="Selection"/>.</returns>
		/// <seealso cref="Selection.CanEvaluateUsingOnlyColumnsFrom"/>
		public override bool CanEvaluateUsingOnlyColumnsFrom(List<ColumnExpressionTypeChecked> sourceColumnExpressions)
		{
			// Row membership is held in the index set, so no column is ever needed to evaluate
			// this selection.
			return true;
		}

		/// <summary>
		/// Gets an enumerator for all columns used in the selection.
		/// </summary>
		/// <returns>An enumerator of all columns used in the selection.</returns>
		public override IEnumerable<QualifiedName> GetReferredColumns()
		{
			yield break; // This selection does not depend on any column.
		}

		/// <summary>
		/// Returns the internal index set for this selection. The index set is only valid if the 
		/// number of rows in the supplied <see cref="DataTable"/> is the same as the number of
		/// rows in the data table that was originally used to create the
		/// selection.
		/// </summary>
		/// <param name="dataTable">Data table instance to which the selection applies.</param>
		/// <returns>An index set.</returns>
		/// <remarks>
		/// <para>
		/// The created <see cref="IndexSetSelection"/> remembers the number of rows in the
		/// data table. The index set that holds the state of the selection cannot be used for
		/// another data table with a different number of rows. In such cases, e.g. when an
		/// attempt is made to apply an <see cref="IndexSetSelection"/> to a data table with
		/// a different number of rows, this method is likely to fail with an exception.
		/// </para>
		/// <para>
		/// The purpose of the <see cref="GetIndexSetEvenIfInvalid"/> is to
		/// return the underlying index set in such cases, while the <see cref="Selection.GetIndexSet(DataTable)"/>
		/// method does not. This can be useful in cases when an application wants to create an exact copy
		/// of the underlying index set and wishes to apply it to another data table.
		/// </para>
		/// </remarks>
		public IndexSet GetIndexSetEvenIfInvalid(DataTable dataTable)
		{
			// When the given table is not the one this selection was built on, the normal
			// translating path is used. The raw index set is returned only for the owning table,
			// even if its row count no longer matches.
			if (dataTable != GetDataTable(dataTable.Context.GetService<DataManager>().Tables))
			{
				return GetIndexSet(dataTable);
			}

			return indexSet;
		}

		/// <summary>
		/// Returns the matching index set.
		/// </summary>
		/// <param name="dataView"><see cref="DataView2WithHierarchies"/> instance for which the index set is required.</param>
		/// <param name="plotDataConfiguration">Defines how the selection is to be applied when plots are configured to be aggregated.</param>
		/// <returns>The matching index set.</returns>
		/// <remarks>
		/// No computations are performed if the selection is not related directly to the table that the view uses as data source.
		/// </remarks>
		public override IndexSet GetIndexSet(DataView2WithHierarchies dataView, PlotDataConfiguration plotDataConfiguration)
		{
			DataTable tableOfSelection = GetDataTable(dataView.Context.GetService<DataManager>().Tables);
			// A capacity that differs from the table's current row count means rows were added or
			// removed since the set was built. The bits can then no longer be mapped to rows, so
			// nothing is selected.
			if (indexSet == null || tableOfSelection.RowCount != indexSet.Capacity)
			{
				// The index set is not valid any longer.
				return new IndexSet(dataView.GetRowCount(), false);
			}

			try
			{
				// Row indexes are translated from the selection's table to the view's root table
				// before the interactive rows are picked.
				IndexSet sourceIndexSet = GetDerivedRowIndexes(tableOfSelection, dataView.GetRootTable(), indexSet, dataView);
				return dataView.GetInteractiveRows(sourceIndexSet);
			}
			catch (ExpressionException)
			{
				// If the translation throws an expression error, the view gets an empty set
				// instead of the exception.
				return new IndexSet(dataView.GetRowCount(), false);
			}
		}

		/// <summary>
		/// Gets a <c>where</c> <see cref="Expression"/> corresponding to this selection.
		/// </summary>
		/// <param name="inputTable">The table to use as input.</param>
		/// <param name="objectsToDispose">An object to store IDisposable objects for cleanup.</param>
		/// <param name="temporaryColumnHandler">A callback method that are invoked on each new kind of temporary <see cref="Column"/> that are created. If <c>null</c>, temporary columns are disposed immediately.</param>
		/// <returns>An expression string for query input table <c>WHERE</c> in CIX.</returns>
		public override string GetWhereQuery(DataTable inputTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
		{
			DataTable selectionTable = GetDataTable(inputTable.Context.GetService<DataManager>().Tables);
			// The empty, null and stale cases all become the literal "false", so no table column
			// is created for them.
			if (indexSet == null || indexSet.IsEmpty || selectionTable.RowCount != indexSet.Capacity)
			{
				return "false";
			}
			else if (indexSet.IsFull)
			{
				return "true";
			}

			// If this selection is directly on the dataTable requested then pass it through w/o wrapping.
			if (selectionTable == inputTable)
			{
				// For a single row, emit an equality test. For example, with row 7 the clause is
				// "_InternalRowIndex() = 7".
				if (indexSet.Count == 1)
				{
					return Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("_InternalRowIndex() = {0}", indexSet.First);
				}
				else if (indexSet.First + indexSet.Count - 1 == indexSet.Last)
				{
					return Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("{0} <= _InternalRowIndex() AND _InternalRowIndex() <= {1}", indexSet.First, indexSet.Last);
				}
				else if (CxxIndexSetUtilities.UseQueryForIndexSet(indexSet))
				{
					// An explicit IN list, used only when the utility decides that listing the
					// rows is acceptable.
					StringBuilder expression = new StringBuilder();

					expression.Append("_InternalRowIndex() IN (");
					foreach (int rowIndex in indexSet)
					{
						expression.Append(ExpressionUtilities.FormatValue(rowIndex));
						expression.Append(',');
					}
					// Drops the trailing comma. The set is known to be non-empty here, so at least
					// one comma was appended.
					expression.Remove(expression.Length - 1, 1);
					expression.Append(')');

					return expression.ToString();
				}
			}

			// Project selection so we can pass it up to CIX.
			CxxSession cxxSession = inputTable.Context.GetService<CxxSession>();
			// Reached for other tables, or for large scattered sets. The rows are projected onto
			// inputTable and a helper column is used in the query.
			IndexSet tableIndexSet = GetIndexSet(inputTable);

			CxxIndexSetUtilities cxUtil = new CxxIndexSetUtilities(cxxSession, tableIndexSet, inputTable.LowLevelId, inputTable.Name);

			// The handler is optional in this method. When it is null, the created column is not
			// reported.
			if (temporaryColumnHandler != null && cxUtil.ColumnCreated)
			{
				QualifiedName name = cxUtil.ColumnName;
				temporaryColumnHandler(name, DataType.Boolean, cxUtil.ColumnId, ColumnOrigin.IndexSet);
			}

			// The helper is owned by the caller's disposal collection. It must stay alive while
			// the returned query is in use.
			objectsToDispose.Add(cxUtil);

			return cxUtil.HighLevelQuery;
		}

		/// <summary>
		/// Returns <c>true</c> if the selection is known to be empty.
		/// </summary>
		/// <returns><c>true</c> if the selection is known to be empty.</returns>
		/// <seealso cref="IsEmpty"/>
		public override bool IsEmpty()
		{
			if (indexSet != null)
			{
				return indexSet.IsEmpty;
			}

			// Without an index set, emptiness is unknown, so this reports false rather than true.
			return false;
		}

		/// <summary>
		/// Returns <c>true</c> if the selection is known to be full.
		/// </summary>
		/// <returns><c>true</c> if the selection is known to be full.</returns>
		/// <seealso cref="IsFull"/>
		public override bool IsFull()
		{
			if (indexSet != null)
			{
				return indexSet.IsFull;
			}

			return false;
		}

		/// <summary>
		/// Performs case dependent logic based on the type of the current <see cref="Selection"/> instance.
		/// </summary>
		/// <param name="visitor">The <see cref="SelectionVisitor"/> that has a specialized method based on the type of the current <see cref="Selection"/> instance.</param>
		/// <seealso cref="SelectionVisitor"/>
		public override void Accept(SelectionVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <returns>
		/// true if the specified object  is equal to the current object; 
		/// otherwise, false.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param>
		public override bool Equals(object obj)
		{
			IndexSetSelection selection = obj as IndexSetSelection;
			if (selection == null)
			{
				return false;
			}

			if (ReferenceEquals(this, selection))
			{
				return true;
			}

			if (dataTableGuid != selection.dataTableGuid)
			{
				return false;
			}

			// Uses static object.Equals, so two null index sets on the same table compare equal.
			return Equals(selection.indexSet, indexSet);
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is the hash code for this instance.
		/// </returns>
		public override int GetHashCode()
		{
			int res = dataTableGuid.GetHashCode();
			if (indexSet != null)
			{
				// The multiplier 397 mixes the index set hash with the table id. This keeps the
				// hash consistent with Equals, which compares both values.
				res = (res * 397) + indexSet.GetHashCode();
			}

			return res;
		}

		#region ISerializable Members

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the 
		/// target object.
		/// </summary>
		/// <param name="context">The destination for this serialization.</param>
		/// <param name="info">The serialization information.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("dataTableGuid", dataTableGuid);
			if (!context.IsPersistenceSerialization())
			{
				// Row bits are left out of persisted documents. After a reload the index set is
				// null, and the selection acts as empty until it is recomputed.
				info.AddValue("IndexSet", indexSet, typeof(IndexSet));
			}
		}

		#endregion

		/// <summary>
		/// Writes the <see cref="Selection"/> as XML.
		/// </summary>
		/// <param name="writer">An <see cref="XmlWriter"/> instance.</param>
		/// <param name="session">A <see cref="CxxSession"/> instance to be used by the CIX columns.</param>
		public override void WriteToXml(XmlWriter writer, CxxSession session)
		{
			writer.WriteStartElement("IndexSetSelection");
			// Only the table id is written. Row membership is not part of the XML form.
			writer.WriteAttributeString("DataTableGuid", XmlConvert.ToString(dataTableGuid));
			writer.WriteEndElement();
		}

		#region Protected members

		/// <summary>
		/// Returns the internal index set for this Selection. The index set is only valid if the 
		/// number of rows in the supplied DataTable is the same as the number of rows in the 
		/// data table that was originally used to create the Selection. The actual index represents 
		/// the rows that are selected. 
		/// </summary>
		/// <param name="inputTable">A DataTable instance that the Selection is applied to.</param>
		/// <returns>The matching index set.</returns>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override IndexSet GetIndexSetWithoutTranslating(DataTable inputTable)
		{
			// This path does no translation, so the index set is only returned if its size matches
			// the input table exactly.
			if (indexSet == null || inputTable.RowCount != indexSet.Capacity)
			{
				// The index set is not valid any longer.
				return new IndexSet(inputTable.RowCount, false);
			}

			return indexSet;
		}

		/// <summary>
		/// Gets the SQL Where clause for this selection, but without the rewriting made by the wrapping method.
		/// </summary>
		/// <param name="inputTable">The table which the clause will refer to.</param>
		/// <param name="objectsToDispose">An object to store IDisposable objects for cleanup.</param>
		/// <returns>A SQL Where clause for the selection.</returns>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override string GetWhereQueryWithoutTranslating(DataTable inputTable, DisposableCollection objectsToDispose)
		{
			// Unlike GetWhereQuery, this takes the row count from inputTable itself, because no
			// translation to another table happens here.
			if (indexSet == null || inputTable.RowCount != indexSet.Capacity || indexSet.IsEmpty)
			{
				// The index set is not valid any longer so return an always false where clause.
				return "false";
			}

			// if index set is full, return "true"
			if (indexSet.IsFull)
			{
				return "true";
			}

			// Project selection so we can pass it up to CIX.
			CxxSession cxxSession = inputTable.Context.GetService<CxxSession>();

			CxxIndexSetUtilities cxUtil = new CxxIndexSetUtilities(cxxSession, indexSet, inputTable.LowLevelId, inputTable.Name);

			objectsToDispose.Add(cxUtil);

			return cxUtil.HighLevelQuery;
		}

		/// <summary>
		/// Determines if the given <see cref="Selection"/> instance is or contains a <see cref="WhereSelection"/> instance
		/// </summary>
		/// <returns><c>true</c> if this instance contains a <see cref="WhereSelection"/> instance.</returns>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override bool ContainsWhereSelection()
		{
			return false;
		}

		/// <summary>
		/// Gets the DataTable instance this instance is defined for, within the supplied <see cref="DataTableCollection"/>.
		/// </summary>
		/// <param name="dataTableCollection">A <see cref="DataTableCollection"/>.</param>
		/// <returns>The DataTable instance this selection is defined for or <c>null</c> if the selection is not defined for this table.</returns>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override DataTable GetDefinedForTable(DataTableCollection dataTableCollection)
		{
			DataTable table;
			return dataTableCollection.TryGetValue(dataTableGuid, out table) ? table : null;
		}

		/// <summary>
		/// If all refereed columns and data reductions are taken into account when requesting
		/// index sets, then all related resources are also automatically disposed of. The supplied boolean
		/// is only used to indicate that something went wrong, and at the place for disposal of the index
		/// set the supplied boolean indicates if an exception has been thrown. 
		/// </summary>
		/// <param name="dataView">A <see cref="DataView2"/> instance for which the produced expression will be used.</param>
		/// <param name="plotDataConfiguration">An <see cref="PlotDataConfiguration"/> instance for which the produced expression will be used.</param>
		/// <param name="objectsToDispose">An object to store IDisposable objects for cleanup.</param>
		/// <param name="temporaryColumnHandler">A callback method that are invoked on each new kind of temporary <see cref="Column"/> that are created. If <c>null</c>, temporary columns are disposed immediately.</param>
		/// <param name="whereQuery">The created string.</param>
		/// <returns>A boolean indication if the operation was successful.</returns>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override bool TryGetWhereQueryInternal(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler, out string whereQuery)
		{
			whereQuery = String.Empty;

			DataTable rootTable = dataView.GetRootTable();
			// A plain WHERE over row ids cannot represent a selection across multiple tables or on
			// external tables. Returning false lets the caller choose another strategy.
			if (plotDataConfiguration.HasMultipleTables || plotDataConfiguration.DataTable == null || plotDataConfiguration.DataTable.IsExternal || rootTable.IsExternal)
			{
				return false; // Not possible to use WHERE on all data.
			}

			// The selection must be on the view's root table itself, since the row ids in the
			// clause refer to that table.
			if (rootTable != GetDataTable(rootTable.Context.GetService<DataManager>().Tables))
			{
				return false; // Not valid anyway
			}

			DataViewType viewType = dataView.ViewType;
			if (viewType != DataViewType.Outer && viewType != DataViewType.Inner)
			{
				return false;
			}

			// Aggregated, multi-configuration or distinct views change what a row means, so a
			// row-id filter would be incorrect for them.
			if (!plotDataConfiguration.IsUnaggregated(dataView.ViewType) || plotDataConfiguration.AdditionalDataConfigurations.Count > 0 || plotDataConfiguration.DistinctColumns.Count > 0)
			{
				return false; // Cannot use simple WHERE clauses when data aggregations are used.
			}

			if (indexSet == null)
			{
				return false;
			}

			if (indexSet.IsEmpty)
			{
				whereQuery = "false";
				return true;
			}

			if (indexSet.IsFull)
			{
				whereQuery = "true";
				return true;
			}

			// A size mismatch is reported as success with "false". The filter is valid; it simply
			// selects nothing, and does not fall back.
			if (indexSet.Capacity != rootTable.RowCount) // Some index set we are not able to understand.
			{
				whereQuery = "false";
				return true;
			}

			// Rows are referred to through the view's row id column, escaped with the view name,
			// and not through _InternalRowIndex().
			string rowidAlias = ExpressionUtilities.EscapeQualifiedName("__RowId__", dataView.GetName());

			if (indexSet.Count == 1)
			{
				whereQuery = Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("{0} = {1}",
					rowidAlias,
					indexSet.First);
				return true;
			}
			else if (indexSet.First + indexSet.Count - 1 == indexSet.Last)
			{
				// Format argument {1} appears twice to give the form "first <= id AND id <= last".
				// For example, rows 3..5 give "3 <= id AND id <= 5".
				whereQuery = Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("{0} <= {1} AND {1} <= {2}",
					indexSet.First,
					rowidAlias,
					indexSet.Last);
				return true;
			}
			else if (CxxIndexSetUtilities.UseQueryForIndexSet(indexSet))
			{
				StringBuilder res = new StringBuilder();

				res.Append(rowidAlias);
				res.Append(" IN (");
				foreach (int rowIndex in indexSet)
				{
					res.Append(ExpressionUtilities.FormatValue(rowIndex));
					res.Append(',');
				}
				res.Remove(res.Length - 1, 1);
				res.Append(')');

				whereQuery = res.ToString();
				return true;
			}
			else
			{
				CxxSession cxxSession = rootTable.Context.GetService<CxxSession>();
				// Create column containing selection index set
				var cxxUtilities = new CxxIndexSetUtilities(cxxSession, indexSet, rootTable.LowLevelId, rootTable.Name);
				objectsToDispose.Add(cxxUtilities);

				if (temporaryColumnHandler != null && cxxUtilities.ColumnCreated)
				{
					// As in GetWhereQuery, the handler is optional. When it is null, the created
					// column is not reported.
					temporaryColumnHandler(cxxUtilities.ColumnName, DataType.Boolean, cxxUtilities.ColumnId, ColumnOrigin.IndexSet);
				}

				// Typical where clause look like:
				// __RowId__ IN ((SELECT _InternalRowIndex() FROM <table> WHERE <placeholder>))

				StringBuilder sb = new StringBuilder();
				sb.Append(rowidAlias);
				sb.Append(" IN ((SELECT _InternalRowIndex() FROM ");
				Elteno.Dxp.Data.Computations.Internals.Utilities.AppendIdentifier(sb, rootTable.Name);
				sb.Append(" WHERE (");
				sb.Append(cxxUtilities.HighLevelQuery);
				sb.Append(")))");

				whereQuery = sb.ToString();
				return true;
			}
		}

		/// <summary>
		/// When implemented in a derived class, returns the hash value of this selection 
		/// relative to specified <see cref="DataTable"/> and synchronization context.
		/// </summary>
		/// <param name="builder">The value to be used on the left side of the binary operator.</param>
		/// <param name="dataTable">Selection instance to operate on.</param>
		protected override void AddToHashValueCore(HashValueBuilder builder, DataTable dataTable)
		{
			// Hashes the translated row set for the given table, not the table id, so equal row
			// sets on the same table hash the same.
			GetIndexSet(dataTable).AddToHashValue(builder);
		}

		/// <summary>
		/// Removes selection from current instance.
		/// </summary>
		/// <param name="selection">Selection to remove.</param>
		/// <returns>Result of operation.</returns>
		/// <remarks>
		/// <para>Subselections can only be removed if any of <see cref="WhereSelection"/>, <see cref="IndexSetSelection"/> or <see cref="InvalidSelection"/> are involved.</para>
		/// </remarks>
		protected override Selection RemoveSubSelectionCore(Selection selection)
		{
			// Holds no sub-selections, so there is nothing to remove.
			return this;
		}

		#endregion

		private DataTable GetDataTable(DataTableCollection tableCollection)
		{
			// Indexing by id. Callers use the result directly, so this selection's table is
			// expected to be in the collection.
			return tableCollection[dataTableGuid];
		}
	}
}
