/*
 * Recommends linking two tables through a pair of same-named, same-typed columns and, when the
 * user acts on it, adds a data relation whose expression equates the two columns' escaped
 * qualified names. Both columns are held through document node handles. The left column name and
 * the right table name are copied at construction, so sorting and the description still work after
 * the live nodes disappear. IsValidInLiveCore withdraws the recommendation once either column is
 * detached, the tables are already connected by any route, or the columns stop matching.
 * ExecuteDataAction runs AddRelation against whatever is still attached.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Insights.DataRelation
{
    internal class DataRelationInsight : DataActionInsight
    {
        private readonly DocumentNodeHandle<DataColumn> leftColumn;
        private readonly DocumentNodeHandle<DataColumn> rightColumn;

        private readonly string leftColumnNameCached;
        private readonly string rightTableNameCached;

        public DocumentNodeHandle<DataColumn> LeftColumn => leftColumn;

        public DocumentNodeHandle<DataColumn> RightColumn => rightColumn;

        /// <summary>
        /// Passes an empty column array to the base; the two columns are reported through
        /// GetColumns instead.
        /// </summary>
        public DataRelationInsight(DataColumn leftColumn, DataColumn rightColumn)
            : base(Array.Empty<DataColumn>())
        {
            this.leftColumn = new DocumentNodeHandle<DataColumn>(leftColumn);
            this.rightColumn = new DocumentNodeHandle<DataColumn>(rightColumn);

            // Keep the name of the column for comparisions if the original DataColumn has been removed.
            leftColumnNameCached = leftColumn.Name;
            rightTableNameCached = rightColumn.QualifiedName.TableName;
        }

        /// <summary>
        /// Any insight that is not a relation makes this return -1. Otherwise left column names are
        /// compared ordinally, using the cached name for a side whose node is gone, so "ID" sorts
        /// before "id" because 'I' (0x49) is below 'i' (0x69).
        /// </summary>
        protected override int CompareToCore(object obj)
        {
            var otherAsRelation = obj as DataRelationInsight;
            if (otherAsRelation == null)
            {
                return -1;
            }

            return string.Compare(leftColumn.Node?.Name ?? leftColumnNameCached, otherAsRelation.leftColumn.Node?.Name ?? otherAsRelation.leftColumnNameCached,
                StringComparison.Ordinal);
        }

        public override bool SameAs(Insight obj)
        {
            var other = obj as DataRelationInsight;
            if (other != null)
            {
                // Both pairs of live nodes must exist and be equal; a missing live node on this
                // insight yields false even if the other insight's is missing too.
                return leftColumn.LiveNode?.Equals(other.leftColumn.LiveNode) == true &&
                       rightColumn.LiveNode?.Equals(other.rightColumn.LiveNode) == true;
            }

            return false;
        }
        
        protected override int RankForType => 100;

        public static bool IsValidInsight(DataColumn left, DataColumn right)
        {
            // Names match ignoring case with invariant culture, so "CustomerId" and "customerid"
            // qualify, but only when the data types are also identical.
            if (!left.Name.Equals(right.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            // The Column Type has been modified.
            if (left.DataType != right.DataType)
            {
                return false;
            }

            return true;
        }

        private void AddRelation()
        {
            // If either column is detached the call does nothing and no relation is added.
            var leftTable = leftColumn.AttachedLiveNode?.Context.GetAncestor<DataTable>();
            var rightTable = rightColumn.AttachedLiveNode?.Context.GetAncestor<DataTable>();
            if (leftTable == null || rightTable == null)
            {
                return;
            }

            // Escaped, since the table names may have weird characters
            leftTable.Context.GetAncestor<DataManager>().Relations.Add(
                leftTable, rightTable,
                leftColumn.Node.EscapedQualifiedName + " = " +
                rightColumn.Node.EscapedQualifiedName);
        }

        public override List<DocumentNodeHandle<DataColumn>> GetColumns()
        {
            return new List<DocumentNodeHandle<DataColumn>>() { leftColumn, rightColumn };
        }

        protected override bool IsValidInLiveCore()
        {
            var currentLeftColumn = leftColumn.AttachedLiveNode;
            var currentRightColumn = rightColumn.AttachedLiveNode;

            if (currentLeftColumn == null || currentRightColumn == null)
            {
                return false;
            }

            // The other table has a relation that includes one of this insights tables.
            var dataManager = currentLeftColumn.Context.GetAncestor<Document>().Data;
            var leftTable = currentLeftColumn.Context.GetAncestor<DataTable>();
            var rightTable = currentRightColumn.Context.GetAncestor<DataTable>();
            
            // An existing route between the two tables, counting invalid relations, means they are
            // already linked; the route itself is discarded.
            if (dataManager.Tables.GetRouteIncludingInvalidRelations(leftTable, rightTable, (DataSelection)null, out var _))
            {
                return false;
            }

            if (!IsValidInsight(currentLeftColumn, currentRightColumn))
            {
                return false;
            }

            return true;
        }

        protected override string GetDataActionSkeleton()
        {
            return "Images/Application/Link_192x176.svg";
        }

        protected override string GetDisplayNameTitle()
        {
            return Resources.AddDataRelationRecommendation_Title;
        }

        protected override string GetDisplayNameDescription()
        {
            // Uses the cached table name so the text can still be built after the right column is
            // removed.
            return StringExtensionMethods.Printf(Resources.AddDataRelationRecommendation_Description,
                rightTableNameCached);
        }

        public override void ExecuteDataAction(JsonBundle insightBundle)
        {
            AddRelation();
            insightBundle["Description"] = Resources.AddDataRelationRecommendation_RelationAddedDescription;
        }
    }
}
