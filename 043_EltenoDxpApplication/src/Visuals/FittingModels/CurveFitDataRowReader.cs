/*
 * Exposes a fitting model's curve fit results as a forward-only table with one row for each result
 * or error inside each group returned by ExportResults. The constructor lays out the columns in a
 * fixed order (feature attributes, then one per result variable, then a notes column) and builds a
 * parallel list of setters. Each setter is bound to one column's mutable cursor and to a single
 * shared scanner. MoveNextCore advances the scanner first and then has every setter copy its value
 * for the new row from the scanner into its cursor, so the scanner's position is the only state
 * the setters share. ResetCore rewinds the scanner to before the first row.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Exports the curve fit results form a fitting model as a 'table' for the
    /// DataFunction.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class CurveFitDataRowReader : DataRowReader
    {
        private readonly FittingModel fittingModel;
        private readonly List<DataRowReaderColumn> outputColumns;
        /// <summary>
        /// Kept in the same order as outputColumns, and each setter writes to exactly one column's
        /// cursor.
        /// </summary>
        private readonly List<ResultCursorSetter> setters;
        /// <summary>
        /// Shared by all setters; its position decides which row every cursor reflects.
        /// </summary>
        private readonly CurveFitResultScanner scanner;

        public CurveFitDataRowReader(FittingModel fittingModel)
        {
            this.fittingModel = fittingModel;
            scanner = new CurveFitResultScanner(this.fittingModel);
            // Seeds the taken names with the variable names. Feature and notes columns that clash
            // with a variable get a unique name, while variable columns keep their names, which
            // the variable setters later use as lookup keys.
            Set<string> usedNames = new Set<string>();
            foreach (ResultVariable variable in this.fittingModel.ResultVariables)
            {
                usedNames.Add(variable.Name);
            }
            outputColumns = new List<DataRowReaderColumn>();
            setters = new List<ResultCursorSetter>();

            //
            // add the attributes that represent the 'feature' of the result
            //

            FeatureMap featureMap = this.fittingModel.GetFeatureMap();
            // Feature columns and their setters exist only when the model returns a feature map;
            // otherwise the table starts with the variable columns.
            if (featureMap != null)
            {
                // The attribute's position in the hierarchy, later passed to the category key to
                // pick that part.
                int featureIndex = 0;
                foreach (Tuple<string, DataType, ColumnOrigin> attribute in featureMap.GetHierarchyLevelAttributes)
                {
                    // The cursor is created from the attribute's data type, and the setter factory
                    // picks its generic type from the same column data type, so the setter's cast
                    // to MutableValueCursor<T> matches.
                    DataValueCursor cursor = DataValueCursor.CreateMutableCursor(attribute.Item2);
                    DataColumnProperties properties = new DataColumnProperties();
                    DataRowReaderColumn exportColumn = new DataRowReaderColumn(NameString.CreateUniqueName(attribute.Item1, usedNames),
                        attribute.Item2, properties, cursor, attribute.Item3);
                    outputColumns.Add(exportColumn);
                    setters.Add(ResultCursorSetter.CreateFeatureSetter(this.scanner, exportColumn, featureIndex));
                    featureIndex++;
                }
            }

            //
            // add the columns that represent the data that we have to export
            //

            ImmutableListBuilder<ColumnOrigin> originBuilder = new ImmutableListBuilder<ColumnOrigin>();
            foreach (CurveFitResult result in this.fittingModel.Results)
            {
                originBuilder.Add(result.Origin);
            }
            // Variable and notes columns get one origin combined from every result's origin, while
            // feature columns keep the origin given by their attribute.
            ColumnOrigin origin = ColumnOrigin.Combine(originBuilder.Build());

            //
            // Add the result values as one column per variable
            //

            foreach (ResultVariable variable in this.fittingModel.ResultVariables)
            {
                DataValueCursor cursor = DataValueCursor.CreateMutableCursor(variable.DataType);
                DataColumnProperties properties = new DataColumnProperties();
                // The variable name is used unchanged as the column name because
                // VariableCursorSetter looks up values by its column's name.
                DataRowReaderColumn exportColumn = new DataRowReaderColumn(variable.Name, variable.DataType, properties, cursor, origin);
                outputColumns.Add(exportColumn);
                setters.Add(ResultCursorSetter.CreateVariableSetter(this.scanner, exportColumn));
            }

            //
            // Add the column containing the result notes
            //

            DataValueCursor notesCursor = DataValueCursor.CreateMutableCursor(DataType.String);
            DataColumnProperties notesProps = new DataColumnProperties();
            DataRowReaderColumn exportNoteColumn = new DataRowReaderColumn(
                NameString.CreateUniqueName(Resources.CurveFitResultNotesColumnName, usedNames), DataType.String, notesProps, notesCursor, origin);
            outputColumns.Add(exportNoteColumn);
            setters.Add(ResultCursorSetter.CreateNotesSetter(this.scanner, exportNoteColumn));
            // Places the scanner before the first row, so the first MoveNextCore yields the first
            // row.
            this.ResetCore();
        }

        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return outputColumns;
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return new ResultProperties();
        }

        /// <summary>
        /// Returns false once the scanner has no more rows, leaving the cursors holding the
        /// previous row's values. Otherwise each setter refreshes its column for the new row.
        /// </summary>
        protected override bool MoveNextCore()
        {
            if (!this.scanner.MoveNext())
            {
                return false;
            }

            foreach (ResultCursorSetter setter in setters)
            {
                setter.MoveNext();
            }

            return true;
        }

        protected override void ResetCore()
        {
            this.scanner.Reset();
        }

        /// <summary>
        /// Iterates through all the results for every category and multiple result rows within the category
        /// returning the item currently being pointed to.
        /// </summary>
        private class CurveFitResultScanner
        {
            private readonly FittingModel fittingModel;
            private readonly FeatureMap featureMap;
            /// <summary>
            /// Walks ExportResults; Reset replaces it with a new enumerator instead of rewinding
            /// it.
            /// </summary>
            private IEnumerator<CurveFitResult> resultEnumerator;
            /// <summary>
            /// The result group holding the current row; null before the first MoveNext.
            /// </summary>
            private CurveFitResult current;
            /// <summary>
            /// Key of the current group, refreshed only when a feature map exists; it supplies the
            /// feature column values.
            /// </summary>
            private CategoryKey categoryKey;
            /// <summary>
            /// Row index within current: values below Results.Count are result rows, and the rest
            /// index Errors after subtracting Results.Count.
            /// </summary>
            private int subResultRow;

            public CurveFitResultScanner(FittingModel fittingModel)
            {
                this.fittingModel = fittingModel;
                this.featureMap = this.fittingModel.GetFeatureMap();
                this.Reset();
            }

            /// <summary>
            /// Advances one row and moves on to the next group whenever the index passes the
            /// current group's result count plus error count. Groups with no results and no errors
            /// are skipped by the loop. Example: with groups A (2 results, 1 error), B (empty) and
            /// C (1 result), the rows are A0, A1 and A2 (A's error). Index 3 then reaches A's count
            /// of 3, so B is fetched; its 0 &gt;= 0 skips it, and C is fetched with index 0.
            /// </summary>
            public bool MoveNext()
            {
                //
                // Enumerating the results is a bit complicated since we're
                // enumerating two levels deep i.e. first the CurveFitResult
                // objects for each category and then the results or 
                // errors within each category.
                //
                this.subResultRow++;
                while (this.current == null || this.subResultRow >= this.current.Results.Count + this.current.Errors.Count)
                {
                    if (!this.resultEnumerator.MoveNext())
                    {
                        return false;
                    }
                    this.current = this.resultEnumerator.Current;
                    if (this.featureMap != null)
                    {
                        // Refreshed once per group, so all rows of a group share the same feature
                        // values.
                        this.categoryKey = this.fittingModel.GetCategoryKeyForExport(this.current);
                    }
                    this.subResultRow = 0;
                }

                return true;
            }

            public void Reset()
            {
                // A new enumerator, so a reset also picks up whatever ExportResults returns at
                // this point.
                this.resultEnumerator = this.fittingModel.ExportResults.GetEnumerator();
                // -1 makes the first MoveNext increment the index to 0. With current null
                // the loop then fetches the first group.
                this.current = null;
                this.subResultRow = -1;
            }

            public DistinctDataValue GetVariableValue(string variableName)
            {
                // Error rows carry no variable values, so every variable column gets null for
                // them.
                if(this.IsErrorRow)
                {
                    //error arrived, no value
                    return new DistinctDataValue(null);
                }
                return this.current.Results[subResultRow].GetResult(variableName);
            }

            /// <summary>
            /// Error rows show the error text. Result rows show their warnings joined by new lines,
            /// which gives an empty string, not null, when there are no warnings.
            /// </summary>
            public string GetNoteValue()
            {
                if(this.IsErrorRow)
                {
                    //error arrived
                    return this.current.Errors[subResultRow - this.current.Results.Count];
                }
                return string.Join(Environment.NewLine, this.current.Results[subResultRow].Warnings.ToArray());
            }

            /// <summary>
            /// index is the feature's position assigned in the reader's constructor; the value
            /// comes from the current group's key.
            /// </summary>
            public DistinctDataValue GetFeatureValue(int index)
            {
                return new DistinctDataValue(this.categoryKey.GetPart(index));
            }

            private bool IsErrorRow
            {
                get
                {
                    // Rows run results first, then errors, so any index at or past Results.Count
                    // is an error row. Current is the same object as current once MoveNext has
                    // returned true.
                    return this.subResultRow >= this.resultEnumerator.Current.Results.Count;
                }
            }
        }

        /// <summary>
        /// Base for the per-column setters: each holds the shared scanner and, in MoveNext, copies
        /// the scanner's current-row value into its own column cursor.
        /// </summary>
        private abstract class ResultCursorSetter
        {
            private readonly CurveFitResultScanner scanner;

            // Factory method for creating setters
            public static ResultCursorSetter CreateFeatureSetter(CurveFitResultScanner scanner, DataRowReaderColumn reader, int index)
            {
                // Maps the column's DataType to the CLR type of its cursor values. A type not
                // listed throws InvalidOperationException, which aborts the reader's constructor.
                DataType dataType = reader.DataType;
                if (dataType == DataType.Real)
                {
                    return new FeatureCursorSetter<double>(scanner, reader, index);
                }
                if (dataType == DataType.Integer)
                {
                    return new FeatureCursorSetter<int>(scanner, reader, index);
                }
                if (dataType == DataType.String)
                {
                    return new FeatureCursorSetter<string>(scanner, reader, index);
                }
                if (dataType == DataType.Currency)
                {
                    return new FeatureCursorSetter<decimal>(scanner, reader, index);
                }
                // Every data type reporting IsTime that reaches this check gets the DateTime
                // setter.
                if (dataType.IsTime)
                {
                    return new FeatureCursorSetter<DateTime>(scanner, reader, index);
                }
                if (dataType == DataType.Binary)
                {
                    return new FeatureCursorSetter<BinaryLargeObject>(scanner, reader, index);
                }
                if (dataType == DataType.Boolean)
                {
                    return new FeatureCursorSetter<bool>(scanner, reader, index);
                }
                if (dataType == DataType.LongInteger)
                {
                    return new FeatureCursorSetter<long>(scanner, reader, index);
                }
                if (dataType == DataType.TimeSpan)
                {
                    return new FeatureCursorSetter<TimeSpan>(scanner, reader, index);
                }
                if (dataType == DataType.SingleReal)
                {
                    return new FeatureCursorSetter<float>(scanner, reader, index);
                }

                throw new InvalidOperationException("Invalid datatype");
            }

            public static ResultCursorSetter CreateVariableSetter(CurveFitResultScanner scanner, DataRowReaderColumn reader)
            {
                // Same mapping as CreateFeatureSetter, but it produces setters that read variable
                // values by column name.
                DataType dataType = reader.DataType;
                if (dataType == DataType.Real)
                {
                    return new VariableCursorSetter<double>(scanner, reader);
                }
                if (dataType == DataType.Integer)
                {
                    return new VariableCursorSetter<int>(scanner, reader);
                }
                if (dataType == DataType.String)
                {
                    return new VariableCursorSetter<string>(scanner, reader);
                }
                if (dataType == DataType.Currency)
                {
                    return new VariableCursorSetter<decimal>(scanner, reader);
                }
                if (dataType.IsTime)
                {
                    return new VariableCursorSetter<DateTime>(scanner, reader);
                }
                if (dataType == DataType.Binary)
                {
                    return new VariableCursorSetter<BinaryLargeObject>(scanner, reader);
                }
                if (dataType == DataType.Boolean)
                {
                    return new VariableCursorSetter<bool>(scanner, reader);
                }
                if (dataType == DataType.LongInteger)
                {
                    return new VariableCursorSetter<long>(scanner, reader);
                }
                if (dataType == DataType.TimeSpan)
                {
                    return new VariableCursorSetter<TimeSpan>(scanner, reader);
                }
                if (dataType == DataType.SingleReal)
                {
                    return new VariableCursorSetter<float>(scanner, reader);
                }

                throw new InvalidOperationException("Invalid datatype");
            }

            //...and for notes
            public static ResultCursorSetter CreateNotesSetter(CurveFitResultScanner scanner, DataRowReaderColumn reader)
            {
                // The notes column is always created as String, so no type mapping is needed.
                return new NotesCursorSetter(scanner, reader);
            }

            protected ResultCursorSetter(CurveFitResultScanner scanner)
            {
                this.scanner = scanner;
            }

            protected CurveFitResultScanner Scanner
            {
                get { return scanner; }
            }

            /// <summary>
            /// Called once per row after the scanner has moved; it reads the scanner and writes to
            /// the column's mutable value.
            /// </summary>
            public abstract void MoveNext();

            //specific impl for 'feature' values etc
            private class FeatureCursorSetter<T> : ResultCursorSetter
            {
                private readonly DataValue<T> result;
                private readonly int index;

                public FeatureCursorSetter(CurveFitResultScanner scanner, DataRowReaderColumn reader, int index)
                    : base(scanner)
                {
                    // The cast assumes the column's cursor was created as a mutable cursor of T.
                    // Writes to this value change what the column cursor reports.
                    result = ((MutableValueCursor<T>)reader.Cursor).MutableDataValue;
                    this.index = index;
                }

                public override void MoveNext()
                {
                    DistinctDataValue dataValue = Scanner.GetFeatureValue(this.index);
                    // A null key part becomes a null cell. Otherwise the boxed value is unboxed to
                    // T, which needs the key's value to have exactly the column's CLR type.
                    if(dataValue.Value == null)
                    {
                        result.SetNullValue();
                        return;
                    }
                    result.ValidValue = (T)dataValue.Value;
                }
            }

            private class NotesCursorSetter : ResultCursorSetter
            {
                private readonly DataValue<string> result;
                public NotesCursorSetter(CurveFitResultScanner scanner, DataRowReaderColumn reader)
                    : base(scanner)
                {
                    result = ((MutableValueCursor<string>)reader.Cursor).MutableDataValue;
                }

                public override void MoveNext()
                {
                    string value = Scanner.GetNoteValue();
                    // A null note becomes a null cell.
                    if(value != null)
                    {
                        result.ValidValue = value;
                        return;
                    }
                    result.SetNullValue();
                }
            }

            private class VariableCursorSetter<T> : ResultCursorSetter
            {
                private readonly DataValue<T> result;
                private string variableName;

                public VariableCursorSetter(CurveFitResultScanner scanner, DataRowReaderColumn reader)
                    : base(scanner)
                {
                    result = ((MutableValueCursor<T>)reader.Cursor).MutableDataValue;
                    // The column name equals the variable name, because the reader's constructor
                    // does not rename variable columns.
                    variableName = reader.Name;
                }

                public override void MoveNext()
                {
                    DistinctDataValue dataValue = Scanner.GetVariableValue(variableName);
                    // Null, as returned for every error row, becomes a null cell; other values
                    // must unbox exactly to T.
                    if (dataValue.Value == null)
                    {
                        result.SetNullValue();
                        return;
                    }
                    result.ValidValue = (T)dataValue.Value;
                }

                public override string ToString()
                {
                    // Describes the setter, for example "Variable setter (Slope : Double)".
                    return "Variable setter (" + variableName + " : " + typeof(T).Name + ")";
                }
            }
        }
    }
}
