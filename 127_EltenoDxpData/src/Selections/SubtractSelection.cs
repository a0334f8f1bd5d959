/*
 * Models the rows matched by a first selection minus those matched by a second, and offers that
 * result as an index set, a where-query string, XML, binary serialization data and a hash. Each
 * member delegates to the two operands and combines their results: index sets through
 * IndexSet.Subtract, and queries through one fixed pattern that ANDs the first query with the
 * negated, SN-wrapped second query. The operands are set once and never replaced. Their order
 * matters everywhere, from equality and hashing to the XML elements First and Second, which
 * CreateFromXmlCore reads back in the shape WriteToXml writes.
 */
namespace Elteno.Dxp.Data.Selections
{
    using System;
    using System.Collections.Generic;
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

    /// <summary>
    /// Represents the rows of one selection that are not in another selection.
    /// </summary>
    [Serializable]
    [PersistenceVersion(11, 0)]
    [DoNotUseOutsideAssembly]
    [Immutable]
    internal sealed class SubtractSelection : Selection
    {
        /// <summary>
        /// Selection whose rows are kept unless the second also matches them; never null once built
        /// by the public constructor.
        /// </summary>
        private readonly Selection first;
        /// <summary>
        /// Selection whose rows are removed from the first.
        /// </summary>
        private readonly Selection second;

        /// <summary>
        /// Constructs a new <see cref="SubtractSelection"/>
        /// </summary>
        /// <param name="first">The selection to subtract from.</param>
        /// <param name="second">The selection to subtract.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="first"/> is null.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="second"/> is null.</exception>
        public SubtractSelection(Selection first, Selection second)
        {
            // Both operands are required; unlike the filtering in SelectionWithIndexSet, neither
            // gets a default when null.
            Robustness.ValidateArgumentNotNull("first", first);
            Robustness.ValidateArgumentNotNull("second", second);

            this.first = first;
            this.second = second;
        }

        /// <summary>
        /// Constructs a new <see cref="SubtractSelection"/> from deserialization
        /// </summary>
        /// <param name="info">The SerializationInfo instance.</param>
        /// <param name="context">The StreamingContext instance.</param>
        public SubtractSelection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the keys "first" and "second" that GetObjectData writes; renaming either key
            // on one side alone breaks the round trip.
            this.first = (Selection)info.GetValue("first", typeof(Selection));
            this.second = (Selection)info.GetValue("second", typeof(Selection));
        }

        /// <inheritdoc />
        public override int SelectionComplexity
        {
            // Complexity adds the operands' values, so 2 and 5 give 7.
            get { return this.first.SelectionComplexity + this.second.SelectionComplexity; }
        }

        /// <inheritdoc />
        public override int ChildCount
        {
            // There are always two children, first and second, matching the two operands.
            get { return 2; }
        }

        /// <summary>
        /// Gets the first selection in this selection operation.
        /// </summary>
        public Selection First
        {
            get { return this.first; }
        }

        /// <summary>
        /// Gets the second selection in this selection operation.
        /// </summary>
        public Selection Second
        {
            get { return this.second; }
        }

        /// <summary>
        /// Creates a selection from private core xml data.
        /// </summary>
        public static Selection CreateFromXmlCore(XmlNode xmlNode)
        {
            // A node with any other local name yields null instead of an exception.
            if (xmlNode.LocalName != "SubtractSelection")
            {
                return null;
            }

            var firstOperand = xmlNode.SelectSingleNode("First");
            var secondOperand = xmlNode.SelectSingleNode("Second");

            // Both wrappers must exist and hold a first child node; a missing First, a missing
            // Second or an empty wrapper throws ArgumentException.
            if (firstOperand?.FirstChild == null || secondOperand?.FirstChild == null)
            {
                throw new ArgumentException("Invalid xml. SubtractSelection must have 'First' and 'Second' child entries.");
            }

            // Only the first child of each wrapper is parsed; any further children are ignored.
            var first = Selection.CreateFromXml(firstOperand.FirstChild);
            var second = Selection.CreateFromXml(secondOperand.FirstChild);

            return new SubtractSelection(first, second);
        }

        /// <inheritdoc />
        public override bool ReferringToNonExistingTable(DataTableCollection dataTableCollection)
        {
            return this.first.ReferringToNonExistingTable(dataTableCollection) ||
                   this.second.ReferringToNonExistingTable(dataTableCollection);
        }

        /// <inheritdoc />
        public override string GetWhereQuery(
            DataTable dataTable,
            DisposableCollection objectsToDispose,
            Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
        {
            // Both operand queries are built before formatting, first and then second, so both may
            // add to objectsToDispose and call temporaryColumnHandler even though only one string
            // results.
            string firstQuery = this.first.GetWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler);
            string secondQuery = this.second.GetWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler);

            // The second query is wrapped in SN(..., false) before negation.
            // TryGetWhereQueryInternal builds the same shape with that wrapper.
            return Localization.FormatInvariant("({0}) AND (NOT (SN({1}, false)))", firstQuery, secondQuery);
        }

        /// <inheritdoc />
        public override void Accept(SelectionVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc />
        public bool Equals(SubtractSelection other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Operand order counts: A minus B does not equal B minus A, since second is compared
            // with second and first with first.
            return Equals(other.second, this.second) && Equals(other.first, this.first);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as SubtractSelection);
        }

        /// <summary>
        /// Returns true if it can be determined whether an entry with the given column expressions satisfies the
        /// selection, false if not. If an entry satisfies the selection, entries with other column expressions will 
        /// also satisfy it.
        /// </summary>
        public override bool CanEvaluateUsingOnlyColumnsFrom(List<ColumnExpressionTypeChecked> sourceColumnExpressions)
        {
            // Both operands are asked even when the first already returns false; the result is
            // true only if both can be evaluated from the given columns.
            bool firstSel = this.first.CanEvaluateUsingOnlyColumnsFrom(sourceColumnExpressions);
            bool second = this.second.CanEvaluateUsingOnlyColumnsFrom(sourceColumnExpressions);

            return firstSel && second;
        }

        /// <summary>
        /// Returns an enumerable of all columns used in this selection
        /// </summary>
        public override IEnumerable<QualifiedName> GetReferredColumns()
        {
            // Yields lazily, the first operand's columns and then the second's; a column used by
            // both appears twice.
            foreach (QualifiedName name in this.first.GetReferredColumns())
            {
                yield return name;
            }

            foreach (QualifiedName name in this.second.GetReferredColumns())
            {
                yield return name;
            }
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Order-sensitive combination: second hash 2 and first hash 5 give 2*397+5 = 799,
            // while swapping them gives 5*397+2 = 1987.
            return ((this.second.GetHashCode() * 397) + this.first.GetHashCode());
        }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The operands are stored under the keys that the deserialization constructor reads
            // back.
            info.AddValue("first", this.first);
            info.AddValue("second", this.second);
        }

        /// <inheritdoc />
        public override void WriteToXml(XmlWriter writer, CxxSession session)
        {
            // Writes a SubtractSelection element holding First and Second wrappers, each
            // containing one operand's own XML, which is the layout CreateFromXmlCore expects.
            writer.WriteStartElement("SubtractSelection");

            writer.WriteStartElement("First");
            this.first.WriteToXml(writer, session);
            writer.WriteEndElement();

            writer.WriteStartElement("Second");
            this.second.WriteToXml(writer, session);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <inheritdoc />
        [DoNotUseOutsideAssembly]
        [Protected]
        internal override IndexSet GetIndexSetWithoutTranslating(DataTable dataTable)
        {
            // Works on untranslated index sets of the same table, keeping the rows in the first
            // set that are absent from the second.
            return IndexSet.Subtract(
                this.first.GetIndexSetWithoutTranslating(dataTable),
                this.second.GetIndexSetWithoutTranslating(dataTable));
        }

        /// <inheritdoc />
        [DoNotUseOutsideAssembly]
        [Protected]
        internal override string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose)
        {
            string firstQuery = this.first.GetWhereQueryWithoutTranslating(dataTable, objectsToDispose);
            string secondQuery = this.second.GetWhereQueryWithoutTranslating(dataTable, objectsToDispose);

            // Same shape as GetWhereQuery; first "A" and second "B" give "(A) AND (NOT (SN(B,
            // false)))".
            return Localization.FormatInvariant("({0}) AND (NOT (SN({1}, false)))", firstQuery, secondQuery);
        }

        /// <inheritdoc />
        [DoNotUseOutsideAssembly]
        [Protected]
        internal override bool ContainsWhereSelection()
        {
            // True if either operand contains a where selection.
            return this.first.ContainsWhereSelection() || this.second.ContainsWhereSelection();
        }

        /// <inheritdoc />
        [DoNotUseOutsideAssembly]
        [Protected]
        internal override DataTable GetDefinedForTable(DataTableCollection dataTableCollection)
        {
            // Table resolution follows the same rules as in SelectionWithIndexSet: one non-null
            // table wins, equal tables pass, two different non-null tables throw, and two nulls
            // give null.
            DataTable firstTable = this.first.GetDefinedForTable(dataTableCollection);
            DataTable secondTable = this.second.GetDefinedForTable(dataTableCollection);
            if (firstTable != null)
            {
                if (firstTable != secondTable && secondTable != null)
                {
                    throw ExceptionHelper.InvalidOperation("The entire selection tree should be defined for the same data table");
                }

                return firstTable;
            }

            return secondTable;
        }

        /// <inheritdoc />
        [DoNotUseOutsideAssembly]
        [Protected]
        internal override bool TryGetWhereQueryInternal(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler, out string whereQuery)
        {
            string firstQuery;
            // The second operand is tried only after the first succeeds; on any failure whereQuery
            // is set to null and false is returned, so a partial query never escapes.
            if (!this.first.TryGetWhereQueryInternal(dataView, plotDataConfiguration, objectsToDispose, temporaryColumnHandler, out firstQuery))
            {
                whereQuery = null;
                return false;
            }

            string secondQuery;
            if (!this.second.TryGetWhereQueryInternal(dataView, plotDataConfiguration, objectsToDispose, temporaryColumnHandler, out secondQuery))
            {
                whereQuery = null;
                return false;
            }

            // Success needs both operands to have produced a query.
            whereQuery = Localization.FormatInvariant("({0}) AND (NOT (SN({1}, false)))", firstQuery, secondQuery);
            return true;
        }

        /// <inheritdoc />
        protected override void AddToHashValueCore(Collections.HashValueBuilder builder, DataTable dataTable)
        {
            // Feeds the first operand's contribution, then the marker text, then the second
            // operand's, so operand order changes the hash input.
            this.first.AddToHashValue(builder, dataTable);
            builder.Add("AND (NOT(");
            this.second.AddToHashValue(builder, dataTable);
        }

        /// <inheritdoc />
        protected override Selection RemoveSubSelectionCore(Selection selection)
        {
            // Removes the sub-selection from each operand and recombines them through Subtract on
            // the reduced first operand, not by calling the constructor directly.
            return this.first.RemoveSubSelection(selection)
                       .Subtract(this.second.RemoveSubSelection(selection));
        }
    }
}
