/*
 * Offers to replace a string column with a version that is trimmed and has every run of spaces or
 * tabs shrunk to its first character. The constructor rejects a count after transformation that is
 * not below the original count. Both counts are kept only for the description. Executing adds a
 * single replace-column transformation to the column's table.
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
    internal class TrimAndReplaceSpaceInsight : DataActionInsight
    {
        private readonly DocumentNodeHandle<DataColumn> column;
        private readonly long uniqueCount;
        private readonly long uniqueCountAfterTransformation;

        public TrimAndReplaceSpaceInsight(DataColumn column, long uniqueCount, long uniqueCountAfterTransformation)
            : base(new[] { column })
        {
            // Enforces that the transformation lowers the unique count; equal counts are rejected
            // too.
            Robustness.Validate(uniqueCountAfterTransformation < uniqueCount, "Invalid TrimAndReplaceSpace insight");
            this.uniqueCount = uniqueCount;
            this.uniqueCountAfterTransformation = uniqueCountAfterTransformation;
            this.column = new DocumentNodeHandle<DataColumn>(column);
        }

        protected override int CompareToCore(object obj)
        {
            return 0;
        }

        /// <summary>
        /// Ranks at -20, below TrimInsight's -10.
        /// </summary>
        protected override int RankForType => -20;

        public override bool SameAs(Insight obj)
        {
            return obj is TrimAndReplaceSpaceInsight && base.SameAs(obj);
        }

        public override List<DocumentNodeHandle<DataColumn>> GetColumns()
        {
            return new List<DocumentNodeHandle<DataColumn>> { column };
        }

        protected override string GetDataActionSkeleton()
        {
            return "Images/Data/TrimAndReplaceSpaceInsight.svg";
        }

        protected override string GetDisplayNameTitle()
        {
            return Resources.Insight_TrimAndReplaceSpace_DisplayNameTitle;
        }

        protected override string GetDisplayNameDescription()
        {
            return Localization.Format(Resources.Insight_TrimAndReplaceSpace_DisplayNameDescription,
                uniqueCount, uniqueCountAfterTransformation);
        }

        public override void ExecuteDataAction(JsonBundle insightBundle)
        {
            var attachedColumn = column.AttachedLiveNode;
            // A detached column gives a null table, and nothing is changed.
            var table = attachedColumn?.Context.GetAncestor<DataTable>();
            if (table == null)
            {
                return;
            }

            var columnName = attachedColumn.Source.ColumnProducerColumnName;
            var escapedColumnName = ExpressionUtilities.EscapeIdentifier(columnName);

            // Replace the column by itself too modified.
            var transformText = "RXReplace(Trim(" + escapedColumnName + "),\"([ \\\\t])[ \\\\t]+\",\"$1\",\"g\")";
            // Example: " New York " with a space, a tab and a space between the words becomes "New
            // York". The pattern captures one space or tab followed by more, replaces the whole
            // run with the captured character, and "g" applies this to every run.
            var transform = new ReplaceColumnTransformation(
                new DataColumnSignature(columnName, DataType.String), columnName, transformText);
            table.AddTransformations(new DataTransformation[]
            {
                transform
            });
            insightBundle["Description"] = Resources.Insight_TrimAndReplaceSpace_DescriptionApplied;
        }
    }
}
