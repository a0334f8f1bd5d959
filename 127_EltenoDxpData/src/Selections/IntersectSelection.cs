using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using QualifiedName = Elteno.Dxp.Data.Expressions.QualifiedName;
using ColumnExpressionTypeChecked = Elteno.Dxp.Data.Expressions.ColumnExpressionTypeChecked;
using ExpressionUtilities = Elteno.Dxp.Data.Expressions.ExpressionUtilities;
using PlotDataConfiguration = Elteno.Dxp.Data.Visuals.PlotDataConfiguration;
using HashValueBuilder = Elteno.Dxp.Data.Collections.HashValueBuilder;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Data.Selections
{
	/// <summary>
	/// Selection holding zero or more sub selections which should all be evaluated for a given row.
	/// </summary>
	/// <remarks>
	/// <see cref="IntersectSelection"/> is the lazy evaluation pendent to the <c>AND</c> operator in SQL 
	/// and should be used for optimizing selections with many <c>AND</c> operations e.g. when selections 
	/// are easily created from combinations of several filters or click events.
	/// </remarks>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[Immutable]
	[PersistenceVersion(11, 0)]
	internal sealed class IntersectSelection : Selection
	{
		/// <summary>
		/// Flattened, free of duplicates and of full selections, and never empty. A list with
		/// nothing left holds a single full selection.
		/// </summary>
		private readonly ImmutableList<Selection> selections;

		/// <summary>
		/// Creates an <see cref="IntersectSelection"/> instance based on the supplied sub-<see cref="Selection"/> instances.
		/// </summary>
		/// <param name="selections">A <see cref="Selection"/> instance representing a sub-selection.</param>
		public IntersectSelection(params Selection[] selections)
			: this((IEnumerable<Selection>)selections)
		{
		}

		/// <summary>
		/// Creates an <see cref="IntersectSelection"/> instance based on the supplied sub-<see cref="Selection"/> instances.
		/// </summary>
		/// <param name="selections">An enumerable of <see cref="Selection"/> instances representing the sub-selections.</param>
		public IntersectSelection(IEnumerable<Selection> selections)
		{
			var selectionBuilder = new ImmutableListBuilder<Selection>(Array.Empty<Selection>());

			// Nested intersections are spliced in. For example, building from Intersect(A, B) and
			// C gives children A, B, C.
			foreach (Selection selection in selections.SelectMany(Flatten)) // flatten the selections so we are left with one single IntersectSelection.
			{
				// Contains uses equality, so the first of two equal children is kept. Full
				// children are dropped, because ANDing with everything has no effect.
				if (!selection.IsFull() && !selectionBuilder.Contains(selection))
				{
					selectionBuilder.Add(selection); // skip any full and duplicated selections.
				}
			}

			if (selectionBuilder.Count == 0)
			{
				// Keeps the list non-empty. The query builders would otherwise produce an empty
				// string, and the index set would be all rows only by accident.
				selectionBuilder.Add(CreateFull()); // If no selection remains, we represent the IntersectSelection as a FullSelection.
			}

			this.selections = selectionBuilder.Build();
		}

		static IEnumerable<Selection> Flatten(Selection selection)
		{
			IntersectSelection intersectSelection = selection as IntersectSelection;
			if (intersectSelection != null)
			{
				return intersectSelection.Children;
			}
			else
			{
				return new[] { selection };
			}
		}

		#region Serialization

		/// <summary>
		/// Implements <see cref="ISerializable"/>.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Destination for this serialization.</param>
		public IntersectSelection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			selections = (ImmutableList<Selection>)info.GetValue("selections", typeof(ImmutableList<Selection>));
		}

		#endregion

		/// <summary>
		/// Gets the computational complexity of this selection.
		/// </summary>
		public override int SelectionComplexity
		{
			// Cost adds up over children, since every child must be evaluated.
			get { return selections.Sum(s => s.SelectionComplexity); }
		}

		/// <summary>
		/// Gets the number of child selections.
		/// </summary>
		public override int ChildCount
		{
			get { return selections.Count; }
		}

		/// <summary>
		/// Gets a list of child expressions of this selection.
		/// </summary>
		public IEnumerable<Selection> Children
		{
			get { return this.selections; }
		}

		public static Selection CreateFromXmlCore(XmlNode xmlNode)
		{
			if (xmlNode.LocalName != "IntersectSelection")
			{
				return null;
			}

			// An element with no children is rejected, although building from an empty list in
			// code is allowed.
			if (!xmlNode.HasChildNodes)
			{
				throw new ArgumentException("Invalid Xml. IntersectSelection must have child entries.");
			}

			List<Selection> list = new List<Selection>();
			foreach (XmlNode child in xmlNode)
			{
				list.Add(CreateFromXml(child));
			}

			return new IntersectSelection(list);
		}

		/// <summary>
		/// Returns <c>true</c> if this selection refers to a table not present in the supplied DataTableCollection
		/// </summary>
		/// <param name="dataTableCollection">A <see cref="DataTableCollection"/> instance that might be owning a <see cref="DataTable"/> instance with the ID referred to by this selection.</param>
		/// <returns>True if this selection refers to a non-existing table.</returns>
		public override bool ReferringToNonExistingTable(DataTableCollection dataTableCollection)
		{
			return selections.Any(delegate(Selection selection)
				{
					return selection.ReferringToNonExistingTable(dataTableCollection);
				});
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
			// True only if every child can be evaluated from the given columns. With no children,
			// TrueForAll would return true.
			return selections.All(delegate(Selection selection)
				{
					return selection.CanEvaluateUsingOnlyColumnsFrom(sourceColumnExpressions);
				});
		}

		/// <summary>
		/// Gets an enumerator for all columns used in the selection.
		/// </summary>
		/// <returns>An enumerator of all columns used in the selection.</returns>
		public override IEnumerable<QualifiedName> GetReferredColumns()
		{
			return this.selections.SelectMany(selection => selection.GetReferredColumns());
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
			StringBuilder query = new StringBuilder();
			string andSymbol = String.Empty;
			foreach (Selection selection in this.selections)
			{
				query.Append(andSymbol);
				// The separator is set after the first append, so " AND " appears only between
				// clauses and never in front of the first.
				andSymbol = " AND ";
				query.Append('(');
				query.Append(selection.GetWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler));
				query.Append(')');
			}
			return query.ToString();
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
		/// <param name="other">The object to compare with the current object. </param>
		/// <returns><c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>. </returns>
		public bool Equals(IntersectSelection other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			if (other.selections.Count != this.selections.Count)
			{
				return false;
			}

			// Equality depends on order, so A AND B is not equal to B AND A, even though they
			// select the same rows.
			for (int i = 0; i < this.selections.Count; i++)
			{
				if (!this.selections[i].Equals(other.selections[i]))
				{
					return false;
				}
			}

			return true;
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
			return Equals(obj as IntersectSelection);
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is the hash code for this instance.
		/// </returns>
		public override int GetHashCode()
		{
			// Relies on the list's own hash. This is consistent with Equals only if that hash is
			// based on the elements in order.
			return this.selections.GetHashCode();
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
			info.AddValue("selections", this.selections);
		}

		#endregion

		/// <summary>
		/// Writes the <see cref="Selection"/> as XML.
		/// </summary>
		/// <param name="writer">An <see cref="XmlWriter"/> instance.</param>
		/// <param name="session">A <see cref="CxxSession"/> instance to be used by the CIX columns.</param>
		public override void WriteToXml(XmlWriter writer, CxxSession session)
		{
			writer.WriteStartElement("IntersectSelection");

			foreach (Selection child in this.selections)
			{
				child.WriteToXml(writer, session);
			}

			writer.WriteEndElement();
		}

		#region Protected members

		/// <summary>
		/// Returns the underlying index set for this <c>IntersectSelection</c>, and in particular does not 
		/// perform a translation of the index set.
		/// </summary>
		/// <param name="dataTable">Data table instance to which the selection applies.</param>
		/// <returns>An index set.</returns>
		/// <remarks>A new instance is always created.</remarks>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override IndexSet GetIndexSetWithoutTranslating(DataTable dataTable)
		{
			// Starts from all rows, the identity for AND, and narrows it down with each child.
			IndexSet res = new IndexSet(dataTable.RowCount, true);
			foreach (Selection selection in selections)
			{
				res.And(selection.GetIndexSetWithoutTranslating(dataTable));
			}

			return res;
		}

		/// <summary>
		/// Gets the SQL Where clause for this selection, but without the rewriting made by the wrapping method.
		/// </summary>
		/// <param name="dataTable">The table which the clause will refer to.</param>
		/// <param name="objectsToDispose">An object to store IDisposable objects for cleanup.</param>
		/// <returns>A SQL Where clause for the selection.</returns>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose)
		{
			StringBuilder sb = new StringBuilder();
			string andSymbol = String.Empty;
			foreach (Selection selection in selections)
			{
				sb.Append(andSymbol);
				sb.Append('(');
				sb.Append(selection.GetWhereQueryWithoutTranslating(dataTable, objectsToDispose));
				sb.Append(')');
				andSymbol = " AND ";
			}

			return sb.ToString();
		}

		/// <summary>
		/// Determines if the given <see cref="Selection"/> instance is or contains a <see cref="WhereSelection"/> instance
		/// </summary>
		/// <returns><c>true</c> if this instance contains a <see cref="WhereSelection"/> instance.</returns>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal override bool ContainsWhereSelection()
		{
			foreach (Selection child in selections)
			{
				if (child.ContainsWhereSelection())
				{
					return true;
				}
			}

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
			DataTable result = null;
			foreach (Selection selection in selections)
			{
				DataTable thisResult = selection.GetDefinedForTable(dataTableCollection);
				// Children that are not tied to a table return null and are skipped. Two children
				// tied to different tables make this throw.
				if (result == null)
				{
					result = thisResult;
				}
				else
				{
					if (result != thisResult && thisResult != null)
					{
						throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("The entire selection tree should be defined for the same data table");
					}
				}
			}

			return result;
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
			StringBuilder sb = new StringBuilder();
			string andSymbol = String.Empty;
			foreach (Selection selection in selections)
			{
				sb.Append(andSymbol);
				sb.Append('(');
				string innerQuery;
				// All or nothing: if any child cannot produce a clause, the whole intersection
				// reports failure with an empty query.
				if (!selection.TryGetWhereQueryInternal(dataView, plotDataConfiguration, objectsToDispose, temporaryColumnHandler, out innerQuery))
				{
					whereQuery = String.Empty;
					return false;
				}

				sb.Append(innerQuery);
				sb.Append(')');
				andSymbol = " AND ";
			}

			whereQuery = sb.ToString();
			return true;
		}

		/// <summary>
		/// When implemented in a derived class, returns the hash value of this selection 
		/// relative to specified <see cref="DataTable"/> and synchronization context.
		/// </summary>
		/// <param name="builder">The value to be used on the left side of the binary operator.</param>
		/// <param name="dataTable">Selection instance to operate on.</param>
		protected override void AddToHashValueCore(HashValueBuilder builder, DataTable dataTable)
		{
			foreach (Selection selection in selections)
			{
				// A marker goes before each child, so the same children in a different order or a
				// different grouping give a different hash.
				builder.Add("AND (");
				selection.AddToHashValue(builder, dataTable);
			}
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
			// Rebuilt through And, starting from the full selection, so an empty remainder gives a
			// full selection and same-table index sets may merge.
			Selection result = Selection.CreateFull();
			IEnumerable<Selection> removedSelections = Selection.RemoveSubSelectionMany(this.selections, selection);
			foreach (var s in removedSelections)
			{
				result = result.And(s);
			}

			return result;
		}

		#endregion
	}
}
