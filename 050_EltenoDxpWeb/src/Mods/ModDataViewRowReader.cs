/*
 * Turns a mod visualization's plot data view into rows of plain values and a JSON metadata bundle
 * describing them. CreateModDataViewRowReader creates column cursors on one DataRowCursorBuilder
 * and wraps each in a ModCursorWrapper. The wrapper list holds the marking flag first, then for
 * each axis either a value column and a formatted-text column or a hierarchy index column, then an
 * optional color column. The row layout, the "cursors" name list and columnTypes all follow that
 * list. MaterializeRows advances the built row cursor, lets each wrapper append its current value,
 * and passes each row array to a ModChunkAccumulator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Mods
{
    internal class ModDataViewRowReader : IDisposable
    {
        /// <summary>
        /// One type per wrapper, in row column order; handed to the accumulator before any row.
        /// </summary>
        private readonly Type[] columnTypes;

        /// <summary>
        /// List order is the column order of every row, and each wrapper reads the current row of
        /// currentRowCursor.
        /// </summary>
        private readonly List<ModCursorWrapper> cursorWrappers;
        private readonly JsonBundle metadata;
        private DataRowCursor2 currentRowCursor;
        private bool isDisposed;

        private ModDataViewRowReader(DataRowCursor2 currentRowCursor, List<ModCursorWrapper> cursorWrappers, JsonBundle metadata, Type[] columnTypes)
        {
            this.currentRowCursor = currentRowCursor;
            this.cursorWrappers = cursorWrappers;
            this.metadata = metadata;
            this.columnTypes = columnTypes;
        }

        /// <summary>
        /// Releases the row cursor; calls after the first do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!isDisposed)
            {
                isDisposed = true;
                currentRowCursor?.Dispose();
                currentRowCursor = null;
            }
        }

        public JsonBundle GetMetadata()
        {
            return metadata;
        }

        /// <summary>
        /// Each shown wrapper appends exactly one value, so every row has as many items as
        /// columnTypes. Example: marking, one continuous axis, one hierarchy axis and color give a
        /// row of 1, the value, its formatted text, the index and a CSS color string. Cancellation
        /// is checked once per row.
        /// </summary>
        public void MaterializeRows(ModChunkAccumulator accumulator)
        {
            accumulator.ColumnTypes = columnTypes;

            while (currentRowCursor.MoveNext())
            {
                var row = new List<object>();

                foreach (var wrapper in cursorWrappers)
                {
                    wrapper.AddResultToRow(row);
                }
                ProgressService.CurrentProgress.CheckCancel();

                accumulator.AddRow(row.ToArray());
            }
        }

        /// <summary>
        /// Returns null when the visualization has no data view. Every column cursor is created on
        /// the builder before Build is called near the end.
        /// </summary>
        internal static ModDataViewRowReader CreateModDataViewRowReader(ModVisualization modVisualization, Box box)
        {
            var dataView = modVisualization.PlotDataModel.View;

            if (dataView == null)
            {
                return null;
            }

            var dataRowCursorBuilder = new DataRowCursorBuilder(dataView);
            var cursorWrappers = new List<ModCursorWrapper>();

            // The marking column is always first, and its cursor is shared with the color wrapper
            // so marked rows get the marked color effect.
            var isMarkedCursor = dataRowCursorBuilder.Create<bool>(dataView.GetColumn(PlotDataModel.MarkingColumnName));
            cursorWrappers.Add(new MarkedCursorWrapper(PlotDataModel.MarkingColumnName, isMarkedCursor));

            var columnBundles = new List<JsonBundle>();

            foreach (var axis in modVisualization.GetAxes())
            {
                // A continuous axis whose column is missing from the view adds no column and no
                // continuousAxes entry.
                if (axis.AxisMode == AxisMode.Continuous)
                {
                    if (dataView.TryGetColumn(axis.Name, out var column))
                    {
                        var dataType = column.Properties.DataType;
                        columnBundles.Add(ToContinuousAxisBundle(axis.Name, dataType));

                        // TimeSpan and Time are tested before the general IsTime branch so they
                        // keep their own serializers, and any other time type goes to
                        // SerializeDateTime.
                        if (dataType == DataType.TimeSpan)
                        {
                            var cursor = dataRowCursorBuilder.Create<TimeSpan>(column);
                            cursorWrappers.Add(new MeasureCursorWrapper<TimeSpan>(axis.Name, cursor, ModHierarchyBuilder.SerializeTimeSpan));
                        }
                        else if (dataType == DataType.Time)
                        {
                            var cursor = dataRowCursorBuilder.Create<DateTime>(column);
                            cursorWrappers.Add(new MeasureCursorWrapper<DateTime>(axis.Name, cursor, ModHierarchyBuilder.SerializeTime));
                        }
                        else if (dataType.IsTime)
                        {
                            var cursor = dataRowCursorBuilder.Create<DateTime>(column);
                            cursorWrappers.Add(new MeasureCursorWrapper<DateTime>(axis.Name, cursor, ModHierarchyBuilder.SerializeDateTime));
                        }
                        else if (dataType == DataType.Boolean)
                        {
                            var cursor = dataRowCursorBuilder.Create<bool>(column);
                            cursorWrappers.Add(new MeasureCursorWrapper<bool>(axis.Name, cursor));
                        }
                        else if (dataType == DataType.String)
                        {
                            var cursor = dataRowCursorBuilder.Create<string>(column);
                            cursorWrappers.Add(new MeasureCursorWrapper<string>(axis.Name, cursor));
                        }
                        else
                        {
                            // Any remaining data type is read through a numeric cursor as double.
                            var cursor = dataRowCursorBuilder.CreateNumeric(column);
                            cursorWrappers.Add(new MeasureCursorWrapper<double>(axis.Name, cursor));
                        }

                        // Each continuous axis therefore adds two columns: the raw value under the
                        // axis name and the display text under the name with "__Formatted__"
                        // appended.
                        var formattedCursor = dataRowCursorBuilder.CreateFormatted(column);
                        cursorWrappers.Add(new FormattedCursorWrapper(axis.Name + "__Formatted__", formattedCursor));
                    }
                }
                else
                {
                    // Other axes are read as integers from an index column whose name is derived
                    // from the axis name; if the view lacks that column, the axis adds nothing.
                    var indexColumnName = PlotDataModelNames.GetAxisIndexColumnName(axis.Name);
                    if (dataView.TryGetColumn(indexColumnName, out var indexColumn))
                    {
                        var indexCursor = dataRowCursorBuilder.Create<int>(indexColumn);
                        cursorWrappers.Add(new HierarchyCursorWrapper(axis.Name, indexCursor));
                    }
                }
            }

            if (modVisualization.ColorAxis != null)
            {
                var colorCursor = modVisualization.ColorAxis.CreateColorCursor(false, 0, dataRowCursorBuilder);
                cursorWrappers.Add(new ColorInfoCursorWrapper(colorCursor, isMarkedCursor, modVisualization.MarkedColorEffect, modVisualization.GetUnmarkedColorEffect(box)));
            }

            // manifestAxes lists every axis the mod definition declares, plus one named "Color"
            // when it has a color axis, whatever the data view contains.
            var manifestBundles = new List<JsonBundle>();

            var modReference = modVisualization.ModReference;

            if (modReference != null)
            {
                foreach (var axisDef in modReference.ModDefinition.Axes)
                {
                    manifestBundles.Add(new JsonBundle().Add("name", axisDef.Name).Add("mode", axisDef.Mode.ToString()));
                }

                var colorAxis = modReference.ModDefinition.ColorAxis;
                if (colorAxis != null)
                {
                    manifestBundles.Add(new JsonBundle().Add("name", "Color").Add("mode", colorAxis.Mode.ToString()));
                }
            }
            var currentRowCursor = dataRowCursorBuilder.Build();

            // Built after all wrappers exist, so index i matches the i-th value of every row.
            var columnTypes = cursorWrappers.ConvertAll(w => w.GetReturnType()).ToArray();

            // rowCount and the hierarchies' nodeCount values feed the single-chunk decision in
            // ModDataRenderResult.GetMetadata; null hierarchy bundles are dropped.
            var metaData = new JsonBundle()
                .Add("cursors", cursorWrappers.Select(wrapper => wrapper.Name).ToArray())
                .Add("continuousAxes", columnBundles)
                .Add("rowCount", dataView.GetRowCount())
                .Add("manifestAxes", manifestBundles)
                .Add("hierarchies",
                    modVisualization.GetAxes().OfType<Axis>().Select(ModHierarchyBuilder.CreateMetadataBundle)
                        .Where(bundle => bundle != null).ToArray());

            JsonBundle ToContinuousAxisBundle(string axisName, DataType dataType)
            {
                return new JsonBundle().Add("name", axisName).Add("dataTypeName", dataType.Name);
            }

            var marking = modVisualization.Data.MarkingReference;
            if (marking != null)
            {
                var color = marking.Color;
                // Example: R=255, G=128, B=0 gives "#FF8000"; alpha is left out.
                metaData.Add("marking", new JsonBundle().Add("name", marking.Name).Add("colorHexCode", string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B)));
            }

            return new ModDataViewRowReader(currentRowCursor, cursorWrappers, metaData, columnTypes);
        }

        /// <summary>
        /// Emits the row's color as a CSS color string. The marked effect applies to marked rows
        /// and the unmarked effect to the others, each only when that effect is set.
        /// </summary>
        private class ColorInfoCursorWrapper : ModCursorWrapper<string>
        {
            private readonly IDataRowCompatibleCursor<ColorInfo> colorCursor;
            private readonly ColorEffect markedColorEffect;
            private readonly IDataRowCompatibleCursor<bool> markedCursor;
            private readonly ColorEffect unmarkedColorEffect;

            public ColorInfoCursorWrapper(IDataRowCompatibleCursor<ColorInfo> colorCursor, IDataRowCompatibleCursor<bool> markedCursor, ColorEffect markedColorEffect, ColorEffect unmarkedColorEffect) : base("__Color__")
            {
                this.colorCursor = colorCursor;
                this.markedCursor = markedCursor;
                this.markedColorEffect = markedColorEffect;
                this.unmarkedColorEffect = unmarkedColorEffect;
            }

            public override void AddResultToRow(List<object> row)
            {
                var color = colorCursor.CurrentValue;
                var isMarked = markedCursor.CurrentValue;
                if (isMarked && markedColorEffect != null)
                {
                    color = markedColorEffect.ApplyEffect(color);
                }
                else if (!isMarked && unmarkedColorEffect != null)
                {
                    color = unmarkedColorEffect.ApplyEffect(color);
                }

                row.Add(color.ToCssColor());
            }
        }

        /// <summary>
        /// Appends the axis index value unchanged.
        /// </summary>
        private class HierarchyCursorWrapper : ModCursorWrapper<int>
        {
            private readonly IDataRowCompatibleCursor<int> indexCursor;

            public HierarchyCursorWrapper(string name, IDataRowCompatibleCursor<int> indexCursor) : base(name)
            {
                this.indexCursor = indexCursor;
            }

            public override void AddResultToRow(List<object> row)
            {
                var currentValue = indexCursor.CurrentValue;
                row.Add(currentValue);
            }
        }

        private class FormattedCursorWrapper : ModCursorWrapper<string>
        {
            private readonly IDataRowCompatibleCursor<string> formattedCursor;

            public FormattedCursorWrapper(string name, IDataRowCompatibleCursor<string> formattedCursor) : base(name)
            {
                this.formattedCursor = formattedCursor;
            }

            public override void AddResultToRow(List<object> row)
            {
                row.Add(formattedCursor.CurrentValue);
            }
        }

        /// <summary>
        /// Writes the marking flag as the integer 1 or 0, matching its declared int column type.
        /// </summary>
        private class MarkedCursorWrapper : ModCursorWrapper<int>
        {
            private readonly IDataRowCompatibleCursor<bool> cursor;

            public MarkedCursorWrapper(string name, IDataRowCompatibleCursor<bool> cursor) : base(name)
            {
                this.cursor = cursor;
            }

            public override void AddResultToRow(List<object> row)
            {
                row.Add((bool)cursor.CurrentValueAsObject ? 1 : 0);
            }
        }

        /// <summary>
        /// Appends null when the current value is invalid; otherwise the value goes through
        /// toRowItem, which defaults to returning the value unchanged.
        /// </summary>
        private class MeasureCursorWrapper<TValue> : ModCursorWrapper<TValue>
        {
            private readonly ExpressionCursor<TValue> cursor;
            private readonly Func<TValue, object> toRowItem;

            public MeasureCursorWrapper(string name, ExpressionCursor<TValue> cursor, Func<TValue, object> toRowItem = null) : base(name)
            {
                this.cursor = cursor;
                this.toRowItem = toRowItem ?? (x => x);
            }

            public override void AddResultToRow(List<object> row)
            {
                row.Add(cursor.IsCurrentValueValid ? toRowItem(cursor.CurrentValue) : null);
            }
        }

        /// <summary>
        /// Reports the type parameter as the column type, not the runtime type of what
        /// AddResultToRow appends; a DateTime measure with a serializer still reports DateTime.
        /// </summary>
        private abstract class ModCursorWrapper<T> : ModCursorWrapper
        {
            protected ModCursorWrapper(string name) : base(name)
            {
            }

            public override Type GetReturnType()
            {
                return typeof(T);
            }
        }

        /// <summary>
        /// Base of one output column: Name goes into the metadata "cursors" list, and
        /// AddResultToRow appends the current row's value.
        /// </summary>
        private abstract class ModCursorWrapper
        {
            protected ModCursorWrapper(string name)
            {
                this.Name = name;
            }

            public string Name { get; }

            public abstract void AddResultToRow(List<object> row);

            public abstract Type GetReturnType();
        }
    }
}
