/*
 * Offers to replace a string column with its trimmed values, so entries that differ only by
 * leading or trailing whitespace become one. The counts before and after trimming are checked at
 * construction and shown in the description. Executing adds a single replace-column transformation
 * that applies Trim to the producer's column name.
 */
using System.Collections.Generic;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Insights.ReduceUniqueStringCount
{
    internal class TrimInsight : DataActionInsight
    {
        private readonly DocumentNodeHandle<DataColumn> column;
        private readonly long uniqueCount;
        private readonly long uniqueCountWithTrim;

        public TrimInsight(DataColumn column, long uniqueCount, long uniqueCountWithTrim)
            : base(new[] { column })
        {
            // Rejects a trimmed count that is not strictly lower, for example 3 before and 3
            // after.
            Robustness.Validate(uniqueCountWithTrim < uniqueCount, "Invalid Trim insight");
            this.uniqueCount = uniqueCount;
            this.uniqueCountWithTrim = uniqueCountWithTrim;
            this.column = new DocumentNodeHandle<DataColumn>(column);
        }

        protected override int CompareToCore(object obj)
        {
            return 0;
        }

        /// <summary>
        /// Ranks at -10, above TrimAndReplaceSpaceInsight's -20 and below
        /// ToMostCommonCasingInsight's 50.
        /// </summary>
        protected override int RankForType => -10;

        public override bool SameAs(Insight obj)
        {
            // Matching also needs the same insight type besides the base comparison.
            return obj is TrimInsight && base.SameAs(obj);
        }

        public override List<DocumentNodeHandle<DataColumn>> GetColumns()
        {
            return new List<DocumentNodeHandle<DataColumn>> { column };
        }

        protected override string GetDataActionSkeleton()
        {
            return "Images/Data/TrimInsight.svg";
        }

        protected override string GetDisplayNameTitle()
        {
            return Resources.Insight_Trim_DisplayNameTitle;
        }

        protected override string GetDisplayNameDescription()
        {
            return Localization.Format(Resources.Insight_Trim_DisplayNameDescription, uniqueCount,
                uniqueCountWithTrim);
        }

        public override void ExecuteDataAction(JsonBundle insightBundle)
        {
            var attachedColumn = column.AttachedLiveNode;
            // If the column is detached the table is null and nothing is done.
            var table = attachedColumn?.Context.GetAncestor<DataTable>();
            if (table == null)
            {
                return;
            }

            var columnName = attachedColumn.Source.ColumnProducerColumnName;
            // Example: "  abc " becomes "abc"; the column keeps its name and string type.
            var transform = new ReplaceColumnTransformation(
                new DataColumnSignature(columnName, DataType.String), columnName,
                "Trim(" + ExpressionUtilities.EscapeIdentifier(columnName) + ")");
            table.AddTransformation(transform);
            insightBundle["Description"] = Resources.Insight_Trim_DescriptionApplied;
        }
    }
}
