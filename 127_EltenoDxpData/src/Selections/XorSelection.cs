using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Selections {
	/// <summary>
	/// A selection that selects whatever is selected in one (but not both) of two input selections.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[Immutable]
	[PersistenceVersion(11, 0)]
	internal sealed class XorSelection : Selection {
		/// <summary>
		/// Both inputs are set once at construction and never replaced, which the Immutable
		/// attribute on the class relies on.
		/// </summary>
		private readonly Selection first;
		private readonly Selection second;

		/// <param name="first">The first selection.</param>
		/// <param name="second">The second selection.</param>
		public XorSelection(Selection first, Selection second) {
			// Every other member dereferences both children without a null check, so a null input
			// is rejected here instead of failing later.
			Robustness.ValidateArgumentNotNull("first", first);
			Robustness.ValidateArgumentNotNull("second", second);
			this.first = first;
			this.second = second;
		}

		#region serializer
		/// <summary>
		/// Reads the same "first" and "second" keys that GetObjectData writes; renaming either key
		/// on one side breaks reading earlier persisted selections.
		/// </summary>
		public XorSelection(SerializationInfo info, StreamingContext context) : base(info, context) {
			this.first = (Selection)info.GetValue("first", typeof(Selection));
			this.second = (Selection)info.GetValue("second", typeof(Selection));
		}
		#endregion

		/// <summary>
		/// Gets the complexity of the selection expression tree. A complex tree will be more expensive to parse and evaluate than a simple one.
		/// </summary>
		public override int SelectionComplexity {
			// The cost adds both subtrees, so a xor of children costing 3 and 4 reports 7; the xor
			// node itself adds nothing.
			get { return this.first.SelectionComplexity + this.second.SelectionComplexity; }
		}

		/// <summary>
		/// Returns the number of child selections that this selection has.
		/// </summary>
		public override int ChildCount {
			get { return 2; }
		}

		/// <summary>
		/// Returns the first input selection
		/// </summary>
		public Selection First {
			get { return this.first; }
		}

		/// <summary>
		/// Returns the second input selection
		/// </summary>
		public Selection Second {
			get { return this.second; }
		}

		/// <summary>
		/// Returns null for any other element name, so a caller can try each selection type in turn
		/// until one accepts the node.
		/// </summary>
		public static Selection CreateFromXmlCore(XmlNode xmlNode) {
			if (xmlNode.LocalName != "XorSelection") return null;

			XmlNode firstChildHolder = xmlNode.SelectSingleNode("First");
			XmlNode secondChildHolder = xmlNode.SelectSingleNode("Second");
			// Only the first child node of each holder is read, so a holder that holds just text
			// or whitespace still counts as present.
			if (firstChildHolder?.FirstChild == null || secondChildHolder?.FirstChild == null) {
				throw new ArgumentException("Invalid xml. XorSelection must have 'First' and 'Second' child entries.");
			}

			// Child order is preserved on reading, which keeps round-tripped instances equal under
			// Equals and GetHashCode, since both depend on order.
			Selection first = CreateFromXml(firstChildHolder.FirstChild);
			Selection second = CreateFromXml(secondChildHolder.FirstChild);
			return new XorSelection(first, second);
		}

		/// <summary>
		/// This method is generally used when working with DisconnectedDataTables. <para/>
		/// Consider the situation when we have a selection which are created with using a where query over an AddColumns with a CustomExpression.
		/// If you have a selection containing names for tables which does not exist in the dataTable, you will not be able to translate he where expression.
		/// Instead you will get an <see cref="Elteno.Dxp.Data.DisconnectedDataWarning"/>, and you avoid this by checking the selection if it contains tables which 
		/// does not exist. If such tables are found you should re-create the selection before using it.
		/// </summary>
		/// <param name="dataTableCollection">A dataTableCollection to check against.</param>
		/// <returns>True if this object is a selection that contains a table name that does not exist within dataTableCollection</returns>
		public override bool ReferringToNonExistingTable(DataTableCollection dataTableCollection) {
			// The check short-circuits, so the second child is not visited once the first already
			// names a missing table.
			return this.first.ReferringToNonExistingTable(dataTableCollection) || this.second.ReferringToNonExistingTable(dataTableCollection);
		}

		/// <summary>
		/// Create a Sbin filter expression tree form the selection tree. May fail with ArgumentException if the Selection tree can not be translated.
		/// </summary>
		public override string GetWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler) {
			// Both children share the same dispose collection and column handler, so the temporary
			// objects of both sides are released and reported together.
			string firstString = this.first.GetWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler);
			string secondString = this.second.GetWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler);
			// Each operand is wrapped in parentheses, so an OR or AND inside a child query cannot
			// bind more tightly than the XOR.
			return Localization.FormatInvariant("({0}) XOR ({1})", firstString, secondString);
		}

		/// <summary>
		/// Accept a visitor of a selection.
		/// </summary>
		/// <param name="visitor"></param>
		public override void Accept(SelectionVisitor visitor) {
			visitor.Visit(this);
		}

		/// <summary>
		/// Determines whether the <see cref="XorSelection"/> specified is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="XorSelection"/> to compare with this instance.</param>
		/// <returns>
		/// 	<c>true</c> if the <see cref="XorSelection"/> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(XorSelection other) {
			if (other == null) {
				return false;
			}
			if (ReferenceEquals(this, other)) {
				return true;
			}
			// Order matters: xor(a, b) and xor(b, a) select the same rows but do not compare equal
			// here.
			return object.Equals(other.first, this.first) && object.Equals(other.second, this.second);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Object"/> is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="Object"/> to compare with this instance.</param>
		/// <returns>
		/// 	<c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj) {
			return Equals(obj as XorSelection);
		}

		/// <summary>
		/// Method used to check if this selection can be evaluated using only columns from the specified list of source expressions.
		/// </summary>
		/// <param name="sourceColumnExpressions">a list of expressions defining the source of a selection</param>
		/// <returns>True if evaluation using the specified expressions is possible</returns>
		public override bool CanEvaluateUsingOnlyColumnsFrom(List<ColumnExpressionTypeChecked> sourceColumnExpressions) {
			// Both children are always evaluated, even when the first already returns false.
			bool firstResult = this.first.CanEvaluateUsingOnlyColumnsFrom(sourceColumnExpressions);
			bool secondResult = this.second.CanEvaluateUsingOnlyColumnsFrom(sourceColumnExpressions);

			return firstResult && secondResult;
		}

		/// <summary>
		/// Gets all the columns that this selection is relevantly referring to.
		/// </summary>
		public override IEnumerable<QualifiedName> GetReferredColumns() {
			// Columns named by both children are yielded twice; the sequence is not deduplicated.
			foreach (QualifiedName name in this.first.GetReferredColumns()) {
				yield return name;
			}
			foreach (QualifiedName name in this.second.GetReferredColumns()) {
				yield return name;
			}
		}

		/// <summary>
		/// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode() {
			// Multiplying the first hash by 397 makes the result depend on order, matching Equals.
			// The product may overflow, which wraps silently in the default unchecked context.
			return this.first.GetHashCode()*397 + this.second.GetHashCode();
		}

		/// <summary>
		/// A GetObjectData method
		/// </summary>
		/// 
		/// <remarks>
		/// <para>
		/// The GetObjectData method is required for all types that are to be serialized.
		/// </para>
		/// <para>
		/// All types that will be serialized need attributes as follows:<br/>
		/// [Serializable]<br/>
		/// [PersistenceVersion(<i>Version</i>)]
		/// </para>
		/// <para>
		/// One constructor for each type needs to be added as well. The constructor shall 
		/// have the following signature and shall call the corresponding base constructor:
		/// <br/>
		/// 
		/// <code>
		///    public DerivedClassName(SerializationInfo info, StreamingContext context) :
		///    base(info, context)
		///    {
		///    }
		/// </code>
		/// 
		/// </para>
		/// <para>
		/// For performance reasons, it is advised that one implements the ISerializable 
		/// interface in all subclasses that add fields that are to be serialized.
		/// <br/>
		/// </para>
		/// </remarks>
		/// <param name="info">Object to populate with data.</param>
		/// <param name="context">Context of the serialization.</param>
		public override void GetObjectData( SerializationInfo info, StreamingContext context ) {
			// These keys must match the ones read by the serialization constructor.
			info.AddValue( "first", first );
			info.AddValue( "second", second );
		}

		/// <summary>
		/// Writes the XML representation of the current object to the specified <see cref="XmlWriter"/>.
		/// </summary>
		public override void WriteToXml(XmlWriter writer, CxxSession session) {
			// Layout: XorSelection holding First and Second, each holding one child selection
			// element, which is the shape CreateFromXmlCore expects on reading.
			writer.WriteStartElement("XorSelection");
			writer.WriteStartElement("First");
			this.first.WriteToXml(writer, session);
			writer.WriteEndElement();
			writer.WriteStartElement("Second");
			this.second.WriteToXml(writer, session);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		#region Experimental API - subject to change or removal

		/// <summary>
		/// Gets an IndexSet representing the rows selected by exactly one of the two selections without translating possibly needed internal information. It is up to the caller to translate the result to the data table if needed.
		/// </summary>
		/// <param name="dataTable">DataTable to produce the rows for.</param>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		[Elteno.Dxp.Internal.Protected]
		internal override IndexSet GetIndexSetWithoutTranslating(DataTable dataTable) {
			// A row is kept when exactly one child's index set contains it.
			return IndexSet.Xor(this.first.GetIndexSetWithoutTranslating(dataTable), this.second.GetIndexSetWithoutTranslating(dataTable));
		}

		[DoNotUseOutsideAssembly]
		[Elteno.Dxp.Internal.Protected]
		internal override string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose) {
			// Same query shape as GetWhereQuery, but each child is asked for its untranslated
			// form.
			string firstString = this.first.GetWhereQueryWithoutTranslating(dataTable, objectsToDispose);
			string secondString = this.second.GetWhereQueryWithoutTranslating(dataTable, objectsToDispose);
			return Localization.FormatInvariant("({0}) XOR ({1})", firstString, secondString);
		}

		[DoNotUseOutsideAssembly]
		[Elteno.Dxp.Internal.Protected]
		internal override bool ContainsWhereSelection() {
			return this.first.ContainsWhereSelection() || this.second.ContainsWhereSelection();
		}

		[DoNotUseOutsideAssembly]
		[Elteno.Dxp.Internal.Protected]
		internal override DataTable GetDefinedForTable(DataTableCollection dataTableCollection) {
			// The whole tree must target one table. A child that returns null defers to the other
			// child; two different non-null tables are rejected.
			DataTable first = this.first.GetDefinedForTable(dataTableCollection);
			DataTable second = this.second.GetDefinedForTable(dataTableCollection);
			if (first != null) {
				// A null second table is accepted, so the first table wins.
				if (!ReferenceEquals(first, second) && second != null) {
					throw ExceptionHelper.InvalidOperation("The entire selection tree should be defined for the same data table");
				}
				return first;
			}
			return second;
		}

		/// <summary>
		/// Creates a where query (in the <see cref="CustomExpressionFunctions.Where{T}(T,bool)"/> syntax) for this selection using a dataview
		/// </summary>
		/// <param name="dataView"> DataView specifying the data table and potentially trellis</param>
		/// <param name="plotDataConfiguration">Used to specify potential trellis or which axis configuration the where should be created for</param>
		/// <param name="temporaryColumnHandler">This parameter is used to return back the information about the internal columns Elteno has created during the translation</param>
		/// <param name="whereQuery">The resulting where query</param>
		[DoNotUseOutsideAssembly]
		[Elteno.Dxp.Internal.Protected]
		internal override bool TryGetWhereQueryInternal(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose,
		                                                Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler,
		                                                out string whereQuery) {
			string firstQuery;
			// If either child cannot be translated, the result is false and whereQuery is null.
			// The second child is not tried when the first fails.
			if (!this.first.TryGetWhereQueryInternal(dataView, plotDataConfiguration, objectsToDispose, temporaryColumnHandler, out firstQuery)) {
				whereQuery = null;
				return false;
			}

			string secondQuery;
			if (!this.second.TryGetWhereQueryInternal(dataView, plotDataConfiguration, objectsToDispose, temporaryColumnHandler, out secondQuery)) {
				whereQuery = null;
				return false;
			}
			whereQuery = Localization.FormatInvariant("({0}) XOR ({1})", firstQuery, secondQuery);
			return true;
		}

		/// <summary>
		/// The "XOR" token separates the two children, so this node hashes differently from other
		/// combinations of the same children. Child order changes the hash.
		/// </summary>
		protected override void AddToHashValueCore(HashValueBuilder builder, DataTable dataTable) {
			this.first.AddToHashValue(builder, dataTable);
			builder.Add("XOR");
			this.second.AddToHashValue(builder, dataTable);
		}

		protected override Selection RemoveSubSelectionCore(Selection selection) {
			// Removal is applied to both branches, and the results are recombined with Xor instead
			// of constructing a new XorSelection directly.
			return this.first.RemoveSubSelection(selection).Xor(this.second.RemoveSubSelection(selection));
		}
		#endregion
	}
}
