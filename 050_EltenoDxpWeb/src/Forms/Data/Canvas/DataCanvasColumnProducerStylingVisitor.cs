/*
 * Decides how a data canvas table highlights the effect of a column producer, by writing cell
 * background stylings per column index and row range into a TableCellMapStyling shared with the
 * caller. A caller passes the visitor to a producer, and the Visit overload for that producer's
 * type either returns false to mean "nothing to highlight" or adds stylings and returns true.
 * Add-columns and add-rows producers mark the appended columns or rows. Data transformations are
 * sent to a pivot, unpivot or composite helper. All colors come from the supplied list, picked by
 * index modulo its count.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Forms.Data.Canvas
{
    /// <summary>
    /// Every Visit overload not listed in the add-columns, add-rows or data-transformation paths
    /// returns false, so those producers get no highlighting.
    /// </summary>
    internal sealed class DataCanvasColumnProducerStylingVisitor : IDataColumnProducerVisitor<bool>
    {
        /// <summary>
        /// Shared with the caller, who reads the stylings and scroll flags after the visit; this
        /// class only adds to it.
        /// </summary>
        private readonly TableCellMapStyling tableCellMapStyling;
        /// <summary>
        /// Indexed with First() and "index % Count", so one color serves both roles, while an empty
        /// list throws InvalidOperationException or DivideByZeroException on the first styled
        /// column.
        /// </summary>
        private readonly IList<ColorInfo> tableCellBackgroundColors;

        public DataCanvasColumnProducerStylingVisitor(TableCellMapStyling tableCellMapStyling, IList<ColorInfo> backgroundHighlightColors)
        {
            this.tableCellMapStyling = tableCellMapStyling;
            this.tableCellBackgroundColors = backgroundHighlightColors;
        }
        
        /// <summary>
        /// Returns false unless both inputs have data. Otherwise it styles appended columns with
        /// the first color, and columns named in the settings map with the color at index 1.
        /// </summary>
        public bool Visit(AddColumnsColumnProducer producer)
        {
            if (!producer.OriginalData.HasData || !producer.AddedData.HasData)
            {
                return false;
            }
            
            // Rows 0 to int.MaxValue cover every row, so the whole column is highlighted.
            var range = new Range<int>(0, int.MaxValue);
            var originalDataColumnsCount = ((ProducerResult)producer.OriginalData.GetViewResult()).Columns.Count;
            var resultColumns = ((ProducerResult)producer.GetViewResult()).Columns;
            var resultColumnsCount = resultColumns.Count;
            
            for (int i = 0; i < resultColumnsCount; i++)
            {
                // Columns past the original count are the appended ones. For example, 3 original
                // and 5 result columns highlights indexes 3 and 4.
                if (i >= originalDataColumnsCount)
                {
                    tableCellMapStyling.AddStyling(i, range, tableCellBackgroundColors.First(), null, true);
                }
                
                // A match is by column name against each map key's Name. A column can receive both
                // this styling and the appended-column one, in that order.
                if (producer.Settings.Map.Any(x => resultColumns[i].Name == x.Key.Name))
                {
                    // With a single color, 1 % 1 is 0, so this reuses the first color.
                    var colorId = 1;
                    var cellBackgroundColor = tableCellBackgroundColors[colorId % tableCellBackgroundColors.Count];
                    tableCellMapStyling.AddStyling(i, new Range<int>(0, int.MaxValue), cellBackgroundColor);
                }
            }

            tableCellMapStyling.ScrollHorizontally = true;
            
            return true;
        }

        /// <summary>
        /// Returns false unless both inputs have data. Otherwise it highlights appended rows in
        /// every column and the generated origin column over all rows.
        /// </summary>
        public bool Visit(AddRowsColumnProducer producer)
        {
            if (!producer.OriginalData.HasData || !producer.AddedData.HasData)
            {
                return false;
            }
            
            // The range starts at the original row count. For example, 10 original rows start it
            // at index 10, the first appended row.
            var range = new Range<int>(producer.OriginalData.GetViewResult().RowCount, int.MaxValue);
            var resultColumns = ((ProducerResult)producer.GetViewResult()).Columns;
            var resultColumnCount = resultColumns.Count;

            // The out name may be null, and then no column gets the origin-column color.
            producer.TryGetAddRowsOriginColumn(out var newColumnName);
            if (newColumnName != null && producer.Settings.CreateNewSourceColumn)
            {
                // Names from both inputs form the set of taken names for the collision check
                // below.
                var columnNames = ((ProducerResult)producer.OriginalData.GetViewResult()).Columns.Select(c => c.Name)
                    .Concat(((ProducerResult)producer.AddedData.GetViewResult()).Columns.Select(c => c.Name)).ToList();
                var uniqueNameGenerator = new UniqueNameGenerator(columnNames, null);
                var initialColumnName = newColumnName;
                // If CreateUniqueName returns a different name than the one asked for, the name is
                // already used by an input column. The name is then cleared, so no result column
                // is styled as the origin column.
                if (uniqueNameGenerator.CreateUniqueName(initialColumnName) != initialColumnName)
                {
                    newColumnName = null;
                }
            }

            for (int i = 0; i < resultColumnCount; i++)
            {
                // Every column gets the appended-row range, so new rows are colored across the
                // full width.
                tableCellMapStyling.AddStyling(i, range, tableCellBackgroundColors.First(), null, true);
                
                if (resultColumns[i].Name == newColumnName)
                {
                    var colorId = 1;
                    var cellBackgroundColor = tableCellBackgroundColors[colorId % tableCellBackgroundColors.Count];
                    tableCellMapStyling.AddStyling(i, new Range<int>(0, int.MaxValue), cellBackgroundColor);
                }
            }

            tableCellMapStyling.ScrollVertically = true;
            
            return true;
        }

        public bool Visit(CalculatedColumnProducer producer)
        {
            return false;
        }

        public bool Visit(CalculationColumnProducer producer)
        {
            return false;
        }

        public bool Visit(ConnectorImportColumnProducer producer)
        {
            return false;
        }

        public bool Visit(Dxp.Data.OnDemand.ConnectorInDbDataOnDemandColumnProducer producer)
        {
            return false;
        }

        public bool Visit(DataAccessColumnProducer producer)
        {
            return false;
        }

        public bool Visit(Dxp.Data.OnDemand.DataOnDemandColumnProducer producer)
        {
            return false;
        }

        public bool Visit(DataTableDataSourceColumnProducer producer)
        {
            return false;
        }

        /// <summary>
        /// Returns false without data, or when filter, data-function or custom transformations are
        /// present. Otherwise pivot wins over unpivot, and both win over composite expression
        /// transformations.
        /// </summary>
        public bool Visit(DataTransformationColumnProducer producer)
        {
            if (!producer.HasData)
            {
                return false;
            }
            var transformations = producer.ImmutableTransformations;

            // These production nodes changes the outcome of rows but we cannot show differences.
            if (transformations.OfType<Dxp.Data.Transformations.FilterRowsTransformation>().Any() ||
                 transformations.OfType<Dxp.Data.Transformations.DataFunctionTransformation>().Any() ||
                 transformations.OfType<Dxp.Application.Extension.CustomDataTransformation>().Any())
            {
                return false;
            }

            var pivotTransformation = false;
            var unpivotTransformation = false;

            var compositeTransformations = transformations.OfType<Dxp.Data.Transformations.ExpressionTransformationWrapper>().Any();

            // Each pivot or unpivot step resets the other flag, so the last one in the list
            // decides. For example, [Pivot, Unpivot] takes the unpivot path.
            foreach (var transformationNode in transformations)
            {
                switch (transformationNode)
                {
                    case Dxp.Data.Transformations.PivotTransformation _:
                        pivotTransformation = true;
                        unpivotTransformation = false;
                        break;
                    case Dxp.Data.Transformations.UnpivotTransformation _:
                        pivotTransformation = false;
                        unpivotTransformation = true;
                        break;
                }
            }

            if (pivotTransformation)
            {
                return VisitPivotTransformation(producer);
            }
            else if (unpivotTransformation)
            {
                return VisitUnpivotTransformation(producer);
            } 
            else if (compositeTransformations)
            {
                return VisitCompositeTransformation(producer);
            }

            // Reached when the only transformations are ones this visitor has no styling for.
            return false;
        }


        public bool Visit(DataViewColumnProducer producer)
        {
            return false;
        }
        public bool Visit(ExternalColumnProducer producer)
        {
            return false;
        }

        public bool Visit(FrozenColumnProducer producer)
        {
            return false;
        }

        public bool Visit(HierarchyColumnProducer producer)
        {
            return false;
        }

        public bool Visit(RemoveColumnsColumnProducer producer)
        {
            return false;
        }

        public bool Visit(RemoveRowsColumnProducer producer)
        {
            return false;
        }

        public bool Visit(SourceColumnProducer producer)
        {
            return false;
        }

        /// <summary>
        /// Colors each column by its "Pivot.ColumnCategory" property: "identity" gets color 0,
        /// "transfer" gets color 1, and anything else stays unstyled. It returns true even when no
        /// column matched.
        /// </summary>
        private bool VisitPivotTransformation(DataTransformationColumnProducer producer)
        {
            var columnCategoryColorCategory = tableCellBackgroundColors[0 % tableCellBackgroundColors.Count];
            var columnCategoryColorResult = tableCellBackgroundColors[1 % tableCellBackgroundColors.Count];

            var colIdx = 0;
            foreach (var column in producer)
            {
                if (column.Properties.TryGetProperty("Pivot.ColumnCategory", out object columnCategoryValue))
                {
                    if (Equals(columnCategoryValue, "identity"))
                    {
                        tableCellMapStyling.AddStyling(colIdx, new Range<int>(0, int.MaxValue), columnCategoryColorCategory);
                    }
                    else if (Equals(columnCategoryValue, "transfer"))
                    {
                        tableCellMapStyling.AddStyling(colIdx, new Range<int>(0, int.MaxValue), columnCategoryColorResult);
                    }
                }

                // Incremented for every column, styled or not, so colIdx stays equal to the
                // column's position.
                colIdx++;
            }
            return true;
        }

        /// <summary>
        /// Uses the same scheme as the pivot helper, keyed on "Unpivot.ColumnCategory", with
        /// "category" getting color 0 and "result" getting color 1.
        /// </summary>
        private bool VisitUnpivotTransformation(DataTransformationColumnProducer producer)
        {
            var columnCategoryColorCategory = tableCellBackgroundColors[0 % tableCellBackgroundColors.Count];
            var columnCategoryColorResult = tableCellBackgroundColors[1 % tableCellBackgroundColors.Count];

            var colIdx = 0;
            foreach (var column in producer)
            {
                if (column.Properties.TryGetProperty("Unpivot.ColumnCategory", out object columnCategoryValue))
                {
                    if (Equals(columnCategoryValue, "category"))
                    {
                        tableCellMapStyling.AddStyling(colIdx, new Range<int>(0, int.MaxValue), columnCategoryColorCategory);
                    }
                    else if (Equals(columnCategoryValue, "result"))
                    {
                        tableCellMapStyling.AddStyling(colIdx, new Range<int>(0, int.MaxValue), columnCategoryColorResult);
                    }
                }

                colIdx++;
            }
            return true;
        }

        /// <summary>
        /// Returns false when the original data is empty. Otherwise any result column whose id is
        /// absent from the original data counts as new and is highlighted over all rows.
        /// </summary>
        private bool VisitCompositeTransformation(DataTransformationColumnProducer producer)
        {
            if(!producer.OriginalData.HasData)
            {
                return false;
            }

            // Matching is by column id, not name.
            var originalDataColumnIds = new HashSet<Dxp.Data.Cxx.CxxColumnId>();
            foreach (var col in ((ProducerResult)producer.OriginalData.GetViewResult()).Columns)
            {
                originalDataColumnIds.Add(col.Id);
            }

            var columnCompositeTransformations = tableCellBackgroundColors[0 % tableCellBackgroundColors.Count];
            var colIdx = 0;
            foreach (var column in ((ProducerResult)producer.GetViewResult()).Columns)
            {
                if (!originalDataColumnIds.Contains(column.Id))
                {
                    tableCellMapStyling.AddStyling(colIdx, new Range<int>(0, int.MaxValue), columnCompositeTransformations, null, true);
                    // Set only inside the loop, so horizontal scrolling is requested only when at
                    // least one new column exists.
                    tableCellMapStyling.ScrollHorizontally = true;
                }

                colIdx++;
            }
            return true;
        }
    }
}
