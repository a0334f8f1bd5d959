/*
 * Offers a fix for a text column whose values look like misread UTF-8. The insight keeps a handle
 * to the column and a sample value for its description. When executed, it adds one replace-column
 * transformation to the column's table and records a description in the bundle.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Insights
{
    /// <summary>
    /// Flags a text column whose values look like UTF-8 bytes that were decoded with the wrong
    /// encoding, and offers a DALDATRO conversion.
    /// </summary>
    internal class Utf8EncodingInsight : DataActionInsight
    {
        private readonly DocumentNodeHandle<DataColumn> column;
        /// <summary>
        /// Sample value shown at the end of the description text.
        /// </summary>
        private readonly string sampleText;

        public Utf8EncodingInsight(DataColumn column, string sampleText) : base(new[] { column })
        {
            this.column = new DocumentNodeHandle<DataColumn>(column);
            this.sampleText = sampleText;
        }

        /// <summary>
        /// All insights of this type compare as equal to one another.
        /// </summary>
        protected override int CompareToCore(object obj)
        {
            return 0;
        }

        /// <summary>
        /// Rank 5 for this type, against -10 for the long/lat insight.
        /// </summary>
        protected override int RankForType => 5;

        public override bool SameAs(Insight obj)
        {
            return obj is Utf8EncodingInsight && base.SameAs(obj);
        }

        public override List<DocumentNodeHandle<DataColumn>> GetColumns()
        {
            return new List<DocumentNodeHandle<DataColumn>> { this.column };
        }

        protected override string GetDataActionSkeleton()
        {
            return "Images/Application/LightBulb_16x16.svg";
        }

        protected override string GetDisplayNameTitle()
        {
            return "UTF-8 encoding error";
        }

        protected override string GetDisplayNameDescription()
        {
            return $"This column looks like it contains UTF-8 unicode, but was incorrectly imported. Click to apply a conversion transformation. For example: {this.sampleText}";
        }

        public override void ExecuteDataAction(JsonBundle insightBundle)
        {
            DataColumn dataColumn = this.column.AttachedLiveNode;
            DataTable table = dataColumn?.Context.GetAncestor<DataTable>();

            // Check if something was removed before we reached out.
            if (table == null)
            {
                return;
            }

            // Uses the name the column has in its producer, not its display name; the signature
            // declares a String column under that name.
            string columnName = dataColumn.Source.ColumnProducerColumnName;
            // The expression calls DALDATRO_String with a script that runs iconv on input1 between
            // 'UTF-8' and 'windows-1252', passing the escaped column as its argument.
            ReplaceColumnTransformation transformation = new ReplaceColumnTransformation(new DataColumnSignature(columnName,DataType.String), columnName, $"DALDATRO_String(\"output <- iconv(iconv(input1, 'UTF-8', 'windows-1252'))\", {ExpressionUtilities.EscapeIdentifier(columnName)})");

            table.AddTransformation(transformation);
            insightBundle["Description"] = "Added a Replace column transformation, to fix UTF-8 import issues.";
        }
    }
}
