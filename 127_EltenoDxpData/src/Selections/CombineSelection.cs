/*
 * A selection that is the OR of several child selections. The constructor flattens nested
 * CombineSelections, drops empty and duplicate children, and keeps the first-seen order. If
 * nothing remains it holds one empty selection, so the list is never empty. Queries are built by
 * joining each child's query in parentheses with " OR ", index sets by OR-ing the children's sets,
 * and most predicates by asking every child. Equality is order-sensitive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Elteno.Dxp.Data.Cxx;

using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.DocumentModel;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Selections
{
    [PersistenceVersion(11, 0), Serializable, Immutable]
    [DoNotUseOutsideAssembly]
    internal sealed class CombineSelection : Selection
    {
        private readonly ImmutableList<Selection> selections;

        public CombineSelection(params Selection[] selections) 
            : this((IEnumerable<Selection>)selections)
        {
        }

        public CombineSelection(IEnumerable<Selection> selections)
        {
            // Duplicates are found with Contains, which uses each child's Equals.
            var seenSelections = new ImmutableListBuilder<Selection>(Array.Empty<Selection>());

            // Flattening goes one level down. That is enough because a CombineSelection built here
            // never holds another CombineSelection as a child.
            foreach (Selection s in selections.SelectMany(Flatten))
            {
                if (!s.IsEmpty() && !seenSelections.Contains(s))
                {
                    seenSelections.Add(s);
                }
            }
            // If every input was empty, or there was no input, a single empty selection is kept,
            // so ChildCount is always at least 1.
            if (seenSelections.Count == 0)
            {
                seenSelections.Add(CreateEmpty());
            }

            this.selections = seenSelections.Build();
        }

        private static IEnumerable<Selection> Flatten(Selection selection)
        {
            if (selection is CombineSelection combineSelection)
            {
                return combineSelection.Children;
            }
            return new[] { selection };
        }

        public CombineSelection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Restores the list as it was serialized; the constructor's flattening and removal of
            // duplicates do not run again.
            selections = (ImmutableList<Selection>)info.GetValue("selections", typeof (ImmutableList<Selection>));
        }

        public override int SelectionComplexity
        {
            // The complexity is the sum over all children.
            get { return selections.Sum(s => s.SelectionComplexity); }
        }

        public override int ChildCount { get { return selections.Count; } }

        public IEnumerable<Selection> Children { get { return selections; } }

        /// <summary>
        /// Returns null when the element is not a CombineSelection, so other parsers can be tried.
        /// Every child node is parsed as a selection, and the result goes through the normal
        /// constructor, which flattens it and removes duplicates.
        /// </summary>
        public static Selection CreateFromXmlCore(XmlNode xmlNode)
        {
            if (xmlNode.LocalName != "CombineSelection")
            {
                return null;
            }

            if (!xmlNode.HasChildNodes)
            {
                throw new ArgumentException("Invalid Xml. CombineSelection must have child entries.");
            }

            var newSelections = new List<Selection>();
            foreach (XmlNode selection in xmlNode)
            {
                newSelections.Add(Selection.CreateFromXml(selection));
            }
            return new CombineSelection(newSelections);
        }

        public override bool ReferringToNonExistingTable(DataTableCollection dataTableCollection)
        {
            return selections.Any(selection => selection.ReferringToNonExistingTable(dataTableCollection));
        }

        public override string GetWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
        {
            // Two children A and B give "(A) OR (B)". The separator is empty before the first
            // child only.
            var sb = new StringBuilder();
            string separator = string.Empty;
            foreach (Selection selection in selections)
            {
                sb.Append(separator);
                separator = " OR ";
                sb.Append('(');
                sb.Append(selection.GetWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler));
                sb.Append(')');
            }
            return sb.ToString();
        }

        public override void Accept(SelectionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Equals(CombineSelection other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other.selections.Count != selections.Count)
            {
                return false;
            }
            // Children are compared in position order, so the same children in a different order
            // are not equal.
            for (int i = 0; i < selections.Count; i++)
            {
                if (!selections[i].Equals(other.selections[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CombineSelection);
        }

        public override bool CanEvaluateUsingOnlyColumnsFrom(List<ColumnExpressionTypeChecked> sourceColumnExpressions)
        {
            // True only when every child can be evaluated from the given columns; with one child
            // that cannot, the whole combination cannot.
            return selections.All(selection => selection.CanEvaluateUsingOnlyColumnsFrom(sourceColumnExpressions));
        }

        public override IEnumerable<QualifiedName> GetReferredColumns()
        {
            return selections.SelectMany(selection => selection.GetReferredColumns());
        }

        public override int GetHashCode()
        {
            return selections.GetHashCode();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("selections", selections);
        }

        public override void WriteToXml(XmlWriter writer, CxxSession session)
        {
            writer.WriteStartElement("CombineSelection");
            foreach (Selection selection in selections)
            {
                selection.WriteToXml(writer, session);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// This member has been deprecated. It's whereabouts will not be guarantied by after Tibco Elteno 6.5.
        /// Please do not depend on it, but leave it to the code owner to make further adaptions.
        /// Instead, use Elteno.Dxp.Data.Selections.SelectionVisitor.
        /// </summary>
        [DoNotUseOutsideAssembly, Protected]
        internal override IndexSet GetIndexSetWithoutTranslating(DataTable dataTable)
        {
            // Starts with no rows set and ORs in each child's rows, so a row is selected if any
            // child selects it.
            var indexSet = new IndexSet(dataTable.RowCount, false);
            foreach (Selection selection in selections)
            {
                indexSet.Or(selection.GetIndexSetWithoutTranslating(dataTable));
            }
            return indexSet;
        }

        /// <summary>
        /// This member has been deprecated. It's whereabouts will not be guarantied by after Tibco Elteno 6.5.
        /// Please do not depend on it, but leave it to the code owner to make further adaptions.
        /// Instead, use Elteno.Dxp.Data.Selections.SelectionVisitor.
        /// </summary>
        [DoNotUseOutsideAssembly, Protected]
        internal override string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose)
        {
            var sb = new StringBuilder();
            string separator = string.Empty;
            foreach (Selection selection in selections)
            {
                sb.Append(separator);
                separator = " OR ";
                sb.Append('(');
                sb.Append(selection.GetWhereQueryWithoutTranslating(dataTable, objectsToDispose));
                sb.Append(')');
            }
            return sb.ToString();
        }

        /// <summary>
        /// This member has been deprecated. It's whereabouts will not be guarantied by after Tibco Elteno 6.5.
        /// Please do not depend on it, but leave it to the code owner to make further adaptions.
        /// Instead, use Elteno.Dxp.Data.Selections.SelectionVisitor.
        /// </summary>
        [DoNotUseOutsideAssembly, Protected]
        internal override bool ContainsWhereSelection()
        {
            foreach (Selection selection in selections)
            {
                if (selection.ContainsWhereSelection())
                {
                    return true;
                }
            }
            return false;
        }

        [DoNotUseOutsideAssembly, Protected]
        internal override DataTable GetDefinedForTable(DataTableCollection dataTableCollection)
        {
            // Children that report no table are skipped. Two children that report different
            // non-null tables throw. The first non-null table found is returned, or null if there
            // is none.
            DataTable dataTable = null;
            foreach (Selection selection in selections)
            {
                DataTable tmpDataTable = selection.GetDefinedForTable(dataTableCollection);
                if (dataTable != null)
                {
                    if (dataTable != tmpDataTable && tmpDataTable != null)
                    {
                        throw ExceptionHelper.InvalidOperation("The entire selection tree should be defined for the same data table");
                    }
                }
                else
                {
                    dataTable = tmpDataTable;
                }
            }
            return dataTable;
        }

        [DoNotUseOutsideAssembly, Protected]
        internal override bool TryGetWhereQueryInternal(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler, out string whereQuery)
        {
            var sb = new StringBuilder();
            string separator = string.Empty;
            foreach (Selection selection in selections)
            {
                sb.Append(separator);
                separator = " OR ";
                sb.Append('(');
                string subQuery;
                // If any child cannot produce a query, the whole call fails with an empty query,
                // and no partial text is returned.
                if (!selection.TryGetWhereQueryInternal(dataView, plotDataConfiguration, objectsToDispose, temporaryColumnHandler, out subQuery))
                {
                    whereQuery = string.Empty;
                    return false;
                }
                sb.Append(subQuery);
                sb.Append(')');
            }
            whereQuery = sb.ToString();
            return true;
        }

        protected override void AddToHashValueCore(HashValueBuilder builder, DataTable dataTable)
        {
            foreach (Selection selection in selections)
            {
                // Each child adds an "OR (" marker before its own hash value, so the order of
                // children changes the hash.
                builder.Add("OR (");
                selection.AddToHashValue(builder, dataTable);
            }
        }

        protected override Selection RemoveSubSelectionCore(Selection selection)
        {
            // Starts from an empty selection and ORs in each remaining child. If nothing remains,
            // the result is the empty selection.
            Selection result = Selection.CreateEmpty();
            foreach (Selection it in RemoveSubSelectionMany(selections, selection))
            {
                result = result.Or(it);
            }
            return result;
        }
    }
}
