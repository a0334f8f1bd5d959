/*
 * Offers to clear coordinates at (0, 0). It holds handles to the two columns paired by its module.
 * When executed, it adds two replace-column transformations to their table that turn such points
 * into empty values, and records a description in the insight bundle.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Insights
{
    internal class LongitudeLatitudeZeroShouldBeNullInsight : DataActionInsight
    {
        private readonly DocumentNodeHandle<DataColumn> column1;
        private readonly DocumentNodeHandle<DataColumn> column2;

        public LongitudeLatitudeZeroShouldBeNullInsight(DataColumn column1, DataColumn column2) : base(new[] { column1, column2 })
        {
            this.column1 = new DocumentNodeHandle<DataColumn>(column1);
            this.column2 = new DocumentNodeHandle<DataColumn>(column2);
        }

        /// <summary>
        /// All insights of this type compare as equal to one another.
        /// </summary>
        protected override int CompareToCore(object obj)
        {
            return 0;
        }

        protected override int RankForType => -10;

        public override bool SameAs(Insight obj)
        {
            return obj is LongitudeLatitudeZeroShouldBeNullInsight && base.SameAs(obj);
        }

        public override List<DocumentNodeHandle<DataColumn>> GetColumns()
        {
            return new List<DocumentNodeHandle<DataColumn>> { this.column1, this.column2 };
        }

        protected override string GetDataActionSkeleton()
        {
            return "Images/Application/LightBulb_16x16.svg";
        }

        protected override string GetDisplayNameTitle()
        {
            return "Unlikely coordinates found";
        }

        protected override string GetDisplayNameDescription()
        {
            return "Data points at (0.0, 0.0) are extremely unlikely to be correct, these can be replaced with empty values.";
        }

        public override void ExecuteDataAction(JsonBundle insightBundle)
        {
            // column1 is whichever column the module checked, so it can hold the latitude column.
            // The first expression tests both columns for 0, so it behaves the same either way.
            DataColumn longColumn = column1.AttachedLiveNode;
            DataColumn latColumn = column2.AttachedLiveNode;
            DataTable table = longColumn?.Context.GetAncestor<DataTable>();

            // Check if something was removed before we reached out.
            if (table == null || latColumn == null) return;

            var longTransformation = new ReplaceColumnTransformation(new DataColumnSignature(longColumn), longColumn.Name, $"if ({longColumn.NameEscapedForExpression} = 0 and {latColumn.NameEscapedForExpression} = 0, null, {longColumn.NameEscapedForExpression})");
            // Latitude is emptied when it is 0 and the longitude is empty, which picks out the (0,
            // 0) rows if the longitude replacement applies first. Then (0, 0) becomes (empty,
            // empty), while (0, 5) is unchanged; a row with an empty longitude and latitude 0 also
            // loses its latitude.
            var latTransformation = new ReplaceColumnTransformation(new DataColumnSignature(latColumn), latColumn.Name, $"if ({latColumn.NameEscapedForExpression} = 0 and {longColumn.NameEscapedForExpression} is null, null, {latColumn.NameEscapedForExpression})");

            table.AddTransformations(new[] { longTransformation, latTransformation });

            // Records what was done in the bundle passed in by the caller.
            insightBundle["Description"] = "Added replace column transformations, to fix long/lat issue.";
        }
    }
}
