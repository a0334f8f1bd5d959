/*
 * Saves and restores one data marking as a context item that identifies the marking plus a list of
 * selection items. The live constructor builds one selection item per data table and one per
 * partial explicit selection. The XML constructor rebuilds the same shape from a Marking element.
 * Apply resolves the marking in the target document, then hands it to each selection in array
 * order. Writing needs a Cxx session, so only the two-argument WriteToXml writes and the base
 * write path throws.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Xml;

#endregion

namespace Elteno.Dxp.Application.AnalyticItems
{
    /// <summary>
    /// Represents the state of a data marking.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DataMarkingSelectionAnalyticItem : AnalyticItem
    {
        #region Constructors

        /// <summary>
        /// Creates a new state.
        /// </summary>
        /// <param name="selection">The data marking item to save.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public DataMarkingSelectionAnalyticItem(DataMarkingSelection selection)
        {
            // The context item lets Apply find this marking again in a document, by node id or by
            // name.
            this.markingContext = new DataMarkingSelectionContextItem(selection);

            // Both services come from the marking's own context: the data manager supplies the
            // tables, and the bookmark manager is passed to each partial selection item.
            var dataManager = selection.Context.GetService<DataManager>();
            var manager = selection.Context.GetService<BookmarkManager>();
            var selections = new List<SelectionAnalyticItem>();
            // Table items are added before partial selection items, so the array holds all tables
            // first and then all partial selections, which is also the order of writing and
            // applying.
            foreach (DataTable table in dataManager.Tables)
            {
                selections.Add(new SelectionAnalyticItem(table));
            }

            foreach (PartialExplicitSelection partialSelection in selection.GetPartialExplicitSelections())
            {
                selections.Add(new SelectionAnalyticItem(partialSelection, manager));
            }

            this.selections = selections.ToArray();
        }

        /// <summary>
        /// Creates a new state object from XML data.
        /// </summary>
        /// <param name="xmlElement">The XML to parse.</param>
        /// <param name="context">The serialization context.</param>
        public DataMarkingSelectionAnalyticItem(XmlElement xmlElement, AnalyticItemSerializationContext context)
        {
            // Only the first DataMarkingSelection child is used; if there is none, markingContext
            // stays null.
            var marking = xmlElement.SelectSingleNode("DataMarkingSelection") as XmlElement;
            if (marking != null)
            {
                this.markingContext = new DataMarkingSelectionContextItem(marking);
            }

            var selections = new List<SelectionAnalyticItem>();
            // RowSelection children are converted into ordinary selection items, so both element
            // kinds end up in one array, with converted row selections ahead of Selection
            // children.
            XmlNodeList xNode = xmlElement.SelectNodes("RowSelection");
            if (xNode != null)
            {
                foreach (object obj in xNode)
                {
                    var selection = obj as XmlElement;
                    if (selection != null)
                    {
                        var analyticItem = new RowSelectionAnalyticItem(selection, context);
                        selections.Add(analyticItem.ConvertToSelectionItem());
                    }
                }
            }
            XmlNodeList nodeList = xmlElement.SelectNodes("Selection");
            if (nodeList != null)
            {
                foreach (object obj in nodeList)
                {
                    var selection = obj as XmlElement;
                    if (selection != null)
                    {
                        selections.Add(new SelectionAnalyticItem(selection, context));
                    }
                }
            }
            this.selections = selections.ToArray();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Identifies the marking to bind to; set only in the constructors.
        /// </summary>
        private readonly DataMarkingSelectionContextItem markingContext;
        /// <summary>
        /// Per-table and partial selections, kept in the order they are written and applied.
        /// </summary>
        private readonly SelectionAnalyticItem[] selections;

        #endregion

        #region Methods

        /// <summary>
        /// Writes this state to XML.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <param name="session">Cxx session.</param>
        public void WriteToXml(XmlWriter writer, CxxSession session)
        {
            // The Marking element name is what the collection item selects when reading back, with
            // the marking context written first and the selections after it; only Selection-style
            // output is produced here.
            writer.WriteStartElement("Marking");
            this.markingContext.WriteToXml(writer);

            foreach (SelectionAnalyticItem selection in this.selections)
            {
                selection.WriteToXml(writer, session);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Applies this marking on the data manager.
        /// </summary>
        /// <param name="document">Document data.</param>
        /// <param name="context">Context.</param>
        public void Apply(Document document, BookmarkApplyContext context)
        {
            // When the marking can no longer be resolved, the issue is reported with the saved
            // name and none of the selections are applied.
            DataMarkingSelection selection = this.markingContext.GetObjectToBind(document, context);
            if (selection == null)
            {
                context.ReportIssue(Properties.Resources.BookmarkApplyIssueTheMarkingHasBeenRemoved, this.markingContext.Name);
                return;
            }
            foreach (SelectionAnalyticItem partialSelection in this.selections)
            {
                partialSelection.Apply(selection, context);
            }
        }

        /// <summary>
        /// Accepts the visitor.
        /// </summary>
        /// <param name="visitor">The visitor which will visit this analytic item.</param>
        public override void Accept(AnalyticItemVisitor visitor)
        {
            // Traversal is depth first: this item, then the marking context, then every selection
            // item.
            visitor.Visit(this);

            this.markingContext.Accept(visitor);

            foreach (SelectionAnalyticItem analyticItem in this.selections)
            {
                analyticItem.Accept(visitor);
            }
        }

        /// <summary>
        /// Writes this analytic item to XML.
        /// </summary>
        /// <param name="writer">Store.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // Selections need a CxxSession to write, which this signature cannot pass, so callers
            // must use the two-argument overload.
            throw new InvalidOperationException("DataMarkingSelectionAnalyticItem.WriteToXml(XmlWriter, CxxSession) should have been called.");
        }

        /// <summary>
        /// Determines whether another AnalyticItem equals this one, excluding differences in UI name.
        /// </summary>
        /// <param name="otherAnalyticItem">Another analytic item.</param>
        /// <returns>True if they are equal excluding differences in UI name.</returns>
        internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
        {
            if (otherAnalyticItem == null)
            {
                return false;
            }
            if (ReferenceEquals(this, otherAnalyticItem))
            {
                return true;
            }
            var other = otherAnalyticItem as DataMarkingSelectionAnalyticItem;
            return other != null && EqualsExcludingUiName(other);
        }

        /// <summary>
        /// Compares the marking context first, so items for different markings are unequal
        /// regardless of their selections.
        /// </summary>
        private bool EqualsExcludingUiName(DataMarkingSelectionAnalyticItem other)
        {
            if (!this.markingContext.EqualsExcludingUiName(other.markingContext))
            {
                return false;
            }
            // Empty selections are ignored on both sides: the counts of non-empty selections must
            // match, and each non-empty selection here must equal some non-empty one in other.
            // Example: this holds {A, empty} and other holds {A}; both counts are 1 and A is
            // found, so the items are equal.
            if (other.selections.Count(selection => selection.IsEmpty == false) !=
                this.selections.Count(selection => selection.IsEmpty == false))
            {
                return false;
            }
            foreach (SelectionAnalyticItem nonEmptyThisSelection in this.selections.Where(selection => selection.IsEmpty == false))
            {
                if (other.selections.Any(otherSelection => otherSelection.IsEmpty == false &&
                        otherSelection.EqualsExcludingUiName(nonEmptyThisSelection)) == false)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
