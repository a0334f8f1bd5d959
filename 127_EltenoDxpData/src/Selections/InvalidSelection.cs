namespace Elteno.Dxp.Data.Selections
{
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Xml;
	using PlotDataConfiguration = Elteno.Dxp.Data.Visuals.PlotDataConfiguration;
	using HashValueBuilder = Elteno.Dxp.Data.Collections.HashValueBuilder;

	/// <summary>
	/// Value object representing an invalid and serializable selection.
	/// </summary>
	[Serializable]
	[NotPersisted]
	internal class InvalidSelection : Selection
	{
		private readonly SelectionValidity validity;
		/// <summary>
		/// Every query, index-set and hashing operation is passed on to this selection. It must not
		/// be null.
		/// </summary>
		private readonly Selection fallbackSelection;

		/// <summary>
		/// Creates and initializes an <see cref="InvalidSelection"/> instance representing 
		/// an invalid <see cref="Selection"/>.
		/// </summary>
		/// <param name="validity">The <see cref="SelectionValidity"/> of this <see cref="InvalidSelection"/> instance.</param>
		/// <param name="fallbackSelection">A most similar <see cref="Selection"/> instance representing an assumed valid state of the invalid selection.</param>
		public InvalidSelection(SelectionValidity validity, Selection fallbackSelection) 
		{
			this.fallbackSelection = fallbackSelection;
			this.validity = validity;
		}

		private InvalidSelection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.validity = info.GetValue<SelectionValidity>("Validity");
			// Validity and fallback are only read from non-persistence streams, because
			// persistence writes the fallback in its place.
			this.fallbackSelection = info.GetValue<Selection>("FallbackSelection");
		}

		/// <summary>
		/// Gets the computational complexity of this selection.
		/// </summary>
		public override int SelectionComplexity
		{
			get { return this.fallbackSelection.SelectionComplexity; }
		}
		/// <summary>
		/// Gets the <see cref="SelectionValidity"/> of this selection.
		/// </summary>
		public override SelectionValidity Validity
		{
			get { return this.validity; }
		}

		/// <summary>
		/// Returns the most similar full <see cref="Selection"/> representing this selection.
		/// </summary>
		public Selection FallbackSelection
		{
			get { return this.fallbackSelection; }
		}

		/// <summary>
		/// Returns <c>true</c> if this selection refers to a table not present in the supplied DataTableCollection.
		/// </summary>
		/// <param name="dataTableCollection">A <see cref="DataTableCollection"/> instance that might be owning a <see cref="DataTable"/> instance with the ID referred to by this selection.</param>
		/// <returns><c>True</c> if this selection refers to a non-existing table.</returns>
		public override bool ReferringToNonExistingTable(DataTableCollection dataTableCollection)
		{
			return this.fallbackSelection.ReferringToNonExistingTable(dataTableCollection);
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
			return this.fallbackSelection.CanEvaluateUsingOnlyColumnsFrom(sourceColumnExpressions);
		}

		/// <summary>
		/// Gets an enumerator for all columns used in the selection.
		/// </summary>
		/// <returns>An enumerator of all columns used in the selection.</returns>
		public override IEnumerable<QualifiedName> GetReferredColumns()
		{
			return this.fallbackSelection.GetReferredColumns();
		}
		/// <summary>
		/// Gets a <c>where</c> <see cref="Expression"/> corresponding to this selection.
		/// </summary>
		/// <param name="dataTable">The table to use as input.</param>
		/// <param name="objectsToDispose">An object to store IDisposable objects for cleanup.</param>
		/// <param name="temporaryColumnHandler">A callback method that are invoked on each new kind of temporary <see cref="Column"/> that are created. If <c>null</c>, temporary columns are disposed immediately.</param>
		/// <returns>An expression string for query input table <c>WHERE</c> in CIX.</returns>
		public override string GetWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
		{
			return this.fallbackSelection.GetWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler);
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the 
		/// target object.
		/// </summary>
		/// <param name="context">The destination for this serialization.</param>
		/// <param name="info">The serialization information.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (context.IsPersistenceSerialization())
			{
				// On persistence the object is stored as its fallback type, so a saved document
				// holds only the fallback selection and never this wrapper.
				info.SetType(this.fallbackSelection.GetType());
				this.fallbackSelection.GetObjectData(info, context);
			}
			else
			{
				info.AddValue("Validity", this.validity);
				info.AddValue("FallbackSelection", this.fallbackSelection);
			}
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
		/// Writes the <see cref="Selection"/> as XML.
		/// </summary>
		/// <param name="writer">An <see cref="XmlWriter"/> instance.</param>
		/// <param name="session">A <see cref="CxxSession"/> instance to be used by the CIX columns.</param>
		public override void WriteToXml(XmlWriter writer, CxxSession session)
		{
			// XML also stores only the fallback, so the invalid state is lost when the document is
			// written and read back.
			this.fallbackSelection.WriteToXml(writer, session);
		}

		/// <summary>
		/// Gets the DataTable instance this instance is defined for, within the supplied <see cref="DataTableCollection"/>.
		/// </summary>
		/// <param name="dataTableCollection">A <see cref="DataTableCollection"/>.</param>
		/// <returns>The <see cref="DataTable"/> instance this selection is defined for or <c>null</c> if the selection is not defined for this table.</returns>
		internal override DataTable GetDefinedForTable(DataTableCollection dataTableCollection)
		{
			return this.fallbackSelection.GetDefinedForTable(dataTableCollection);
		}

		internal override bool TryGetWhereQueryInternal(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler, out string whereQuery)
		{
			return this.fallbackSelection.TryGetWhereQueryInternal(dataView, plotDataConfiguration, objectsToDispose, temporaryColumnHandler, out whereQuery);
		}
		internal override IndexSet GetIndexSetWithoutTranslating(DataTable dataTable)
		{
			return this.fallbackSelection.GetIndexSetWithoutTranslating(dataTable);
		}
		internal override string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose)
		{
			return this.fallbackSelection.GetWhereQueryWithoutTranslating(dataTable, objectsToDispose);
		}
		internal override bool ContainsWhereSelection()
		{
			return this.fallbackSelection.ContainsWhereSelection();
		}
		protected override void AddToHashValueCore(HashValueBuilder builder, DataTable dataTable)
		{
			// Validity is part of the hash, so an invalid wrapper hashes differently from its bare
			// fallback.
			builder.Add(this.validity.ToString());
			this.fallbackSelection.AddToHashValue(builder, dataTable);
		}
		protected override Selection RemoveSubSelectionCore(Selection selection)
		{
			Selection fb = this.fallbackSelection.RemoveSubSelection(selection);
			// If the fallback did not change, the same instance is returned, so callers can use a
			// reference check to see that nothing was removed.
			if (ReferenceEquals(this.fallbackSelection, fb))
			{
				return this;
			}

			return new InvalidSelection(validity, fb);
		}
	}
}
