/*
 * Offers to unify casing variants of a string column. Each value is replaced with the most
 * frequent original spelling among values that are equal once uppercased, and optionally trimmed.
 * The two unique counts and the applyTrim flag come from ReduceUniqueStringCountInsightModule; the
 * counts feed the description and the flag chooses the grouping expression. Executing adds three
 * table transformations in order: a temporary calculated grouping column, a replacement of the
 * column by MostCommon over that group, and exclusion of the temporary column.
 */
using System;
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
    internal class ToMostCommonCasingInsight : DataActionInsight
    {
        private readonly DocumentNodeHandle<DataColumn> column;
        private readonly long uniqueCount;
        private readonly long uniqueCountAfterTransformation;
        private readonly bool applyTrim;

        public ToMostCommonCasingInsight(DataColumn column, long uniqueCount, long uniqueCountAfterTransformation,
            bool applyTrim)
            : base(new[] { column })
        {
            this.uniqueCount = uniqueCount;
            this.uniqueCountAfterTransformation = uniqueCountAfterTransformation;
            this.applyTrim = applyTrim;
            this.column = new DocumentNodeHandle<DataColumn>(column);
        }

        /// <summary>
        /// Returns 0 for any object, so this type adds no ordering of its own.
        /// </summary>
        protected override int CompareToCore(object obj)
        {
            return 0;
        }

        protected override int RankForType => 50;

        public override bool SameAs(Insight obj)
        {
            // Requires the same insight type in addition to the base comparison.
            return obj is ToMostCommonCasingInsight && base.SameAs(obj);
        }

        public override List<DocumentNodeHandle<DataColumn>> GetColumns()
        {
            return new List<DocumentNodeHandle<DataColumn>> { column };
        }

        protected override string GetDataActionSkeleton()
        {
            return "Images/Data/MostCommonCasingInsight.svg";
        }

        protected override string GetDisplayNameTitle()
        {
            return Resources.Insight_ToMostCommonCasing_DisplayNameTitle;
        }

        protected override string GetDisplayNameDescription()
        {
            return Localization.Format(Resources.Insight_ToMostCommonCasing_DisplayNameDescription,
                uniqueCount, uniqueCountAfterTransformation);
        }

        public override void ExecuteDataAction(JsonBundle insightBundle)
        {
            // A detached column gives a null table, and nothing is changed.
            DataColumn attachedColumn = column.AttachedLiveNode;
            var table = attachedColumn?.Context.GetAncestor<DataTable>();
            if (table == null)
            {
                return;
            }

            // A fresh GUID names the temporary column so it does not clash with existing column
            // names.
            var tempColumnName = Guid.NewGuid().ToString();
            // Works on the producer's column name rather than the node's display name.
            var columnName = attachedColumn.Source.ColumnProducerColumnName;
            
            var escapedColumnName = ExpressionUtilities.EscapeIdentifier(columnName);
            var trimAndUpperExpression = "Trim(Upper(" + escapedColumnName + "))";
            var upperExpression = "Upper(" + escapedColumnName + ")";

            /* Insight: Add Trim and Upper to the column.
                       Replace the column with the MostCommon of the transformed column.
                       Exclude the temporary column from the output.
                       An example, the input [Employee|Sex] string column with values, "Male", "male", "mAle" and "female", will
                       produce the following text:
 
                       AddCalculatedColumnTransform("7FEE0772-2E43-445F-A373-3072FD4491C2", Upper([Employee|Sex]));
                       ReplaceColumnTransformation("[Employee|Sex]", "MostCommon([Employee|Sex]) over ([7FEE0772-2E43-445F-A373-3072FD4491C2])");
                       ExcludeColumnsTransformation(["7FEE0772-2E43-445F-A373-3072FD4491C2"]);
             */
            var addTransformationText = new AddCalculatedColumnTransformation(tempColumnName,
                applyTrim
                    ? trimAndUpperExpression
                    : upperExpression);
            // Example: "Male", "male" and "mAle" all group under "MALE"; if "Male" appears most
            // often, every row in that group becomes "Male", while "female" forms its own group.
            var replaceColumnText = new ReplaceColumnTransformation(
                new DataColumnSignature(columnName, DataType.String), columnName,
                "MostCommon(" + escapedColumnName + ") over ([" + tempColumnName + "])");
            var excludeColumnText =
                new ExcludeColumnsTransformation(new[] { new DataColumnSignature(tempColumnName, DataType.String) });

            // Order matters: the replacement references the temporary column, so that column is
            // added first, and the exclusion comes last to drop it from the output.
            table.AddTransformations(new DataTransformation[]
            {
                addTransformationText, replaceColumnText, excludeColumnText
            });
            insightBundle["Description"] = Resources.Insight_ToMostCommonCasing_DescriptionApplied;
        }
    }
}
