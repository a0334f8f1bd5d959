/*
 * Streams the rows of an expression transformation applied to an input reader. It computes the
 * transformed data as session views and exposes it through fixed output columns. The constructor
 * type-checks the transformation against a `ReaderInput` snapshot and creates one wrapper cursor
 * per output column. `MoveNextCore` loads input rows, either in blocks or all at once, into a
 * session table and builds a view from the re-type-checked query. It then swaps that view's
 * cursors into the wrappers through the per-column exchanger delegates.
 * `TryCreateCxxRepresentation` instead folds a chain of combinable expression readers into one
 * computation over a single input table. `ResetCore` and `DisposeCurrentBlock` release the current
 * result view from the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;

using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Hub;

using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
    [DoNotUseOutsideAssembly]
    internal class ExpressionTransformationReader : DataRowReader
    {
        private readonly DataRowReader inputReader;
        private readonly IDataPropertyRegistry propertyRegistry;
        /// <summary>
        /// One exchanger per output column, in output-column order. `MoveNextCore` uses index i to
        /// point `Columns[i].Cursor` at the new block's i-th cursor.
        /// </summary>
        private readonly ImmutableList<CursorExchanger> cursorExchangers;
        private readonly ulong blockSize;
        private readonly bool canDoBlockWiseRead;
        private readonly ExpressionTransformationInfo transformationInfo;
        private readonly List<DataRowReaderColumn> outputColumns = new List<DataRowReaderColumn>();
        private readonly GlobalMethodRegistry methodRegistry;
        private readonly CxxSession session;

        private CxxCreateViewResult resultTable;
        private DataRowCursor2 rowCursor;
        /// <summary>
        /// Both indices start at -1. A row past `maximalLoadedRowIndex` triggers a new load.
        /// `long.MaxValue` marks the whole input as loaded.
        /// </summary>
        private long currentRowIndex;
        private long maximalLoadedRowIndex;
        private readonly IPendingViewRequestsTrackerService trackerService;

        private static readonly int MaxCombineCount = Elteno.Dxp.Data.Properties.Settings.Default.ExpressionTransformationMaxCombineCount;
    

        public ExpressionTransformationReader(DataRowReader inputReader, IDataPropertyRegistry propertyRegistry, ExpressionTransformation transformation, ImportContext importContext, PartialDataLoadReport loadReport,
            SpecificValidityCalculation specificValidityCalculation = null)
            : base(loadReport, true)
        {
            this.inputReader = inputReader;
            this.propertyRegistry = propertyRegistry;
            this.methodRegistry = importContext.GetServiceInternal<GlobalMethodRegistry>();
            this.session = importContext.GetService<CxxSession>();
            this.trackerService = importContext.GetService<IPendingViewRequestsTrackerService>();
            this.currentRowIndex = -1;
            this.maximalLoadedRowIndex = -1;

            bool tmpCanDoBlockWiseRead = false;
            var builder = new ImmutableListBuilder<CursorExchanger>();
            // Resets the input reader before it is wrapped as the type-check input.
            this.inputReader.Reset();
            this.transformationInfo = ExpressionTransformationInfo.Create(transformation, ExpressionTransformationInput.Create(inputReader, propertyRegistry), loadReport, session, this.propertyRegistry, methodRegistry, specificValidityCalculation);
            var typeChecked = this.transformationInfo.TypeChecked;
            // When type checking yields nothing, no output columns or exchangers are created.
            // `MoveNextCore` then returns false at once because `Columns.Count` is zero.
            if(typeChecked != null)
            {
                // If any column expression fails `ContainsOnlyRowMethods`, `MoveNextCore` loads
                // the whole input as one table instead of block by block.
                tmpCanDoBlockWiseRead = transformationInfo.TypeChecked.ColumnExpressions.All((c) => c.ContainsOnlyRowMethods());
                for(int i = 0; i < typeChecked.ViewColumnNames.Count; i++)
                {

                    var colP = this.transformationInfo.ColumnProperties[i];
                    var dataType = colP.DataType;

                    // A new visitor is created per column because each one keeps only the
                    // exchanger from its latest visit.
                    var createCursorService = new WrapperCursorCreator();
                    var wrapperCursor = dataType.Accept(createCursorService);
                    builder.Add(createCursorService.CursorExchanger);

                    var origin = transformationInfo.ColumnOrigins[i];
                    // The wrapper cursor is fixed for the reader's lifetime, and only the cursor
                    // it wraps changes. Consumers can therefore keep the column's cursor across
                    // blocks.
                    this.outputColumns.Add(new DataRowReaderColumn(this.transformationInfo.ColumnNames[i], dataType,
                        new DataColumnProperties(colP, false), wrapperCursor, origin));
                }
            }
            this.canDoBlockWiseRead = tmpCanDoBlockWiseRead;
            this.cursorExchangers = builder.Build();
            // The block holds at most 8192 rows. If the input reports at most 1000 rows, each
            // block is 1000. If it reports `ulong.MaxValue`, each block is 8192.
            this.blockSize = Math.Min(8192ul, this.inputReader.MaxRowsThatWillBeProduced);

        }

        public ExpressionTransformationInfo TransformationInfo
        {
            get { return this.transformationInfo; }
        }

        class WrapperCursorCreator : DataTypeVisitorAdapter<DataValueCursor>
        {
            private CursorExchanger cursorExchanger;

            public CursorExchanger CursorExchanger
            {
                get { return cursorExchanger; }
            }

            /// <summary>
            /// Visiting captures the column's element type `T`. The stored exchanger can then cast
            /// both cursors to their typed forms, and the wrapper is created for the same `T`.
            /// </summary>
            protected override DataValueCursor Visit<T>(DataType dataType)
            {
                cursorExchanger = (wc, ic) =>
                {
                    ((ExpressionCursorAsDataValueCursor<T>)wc).SetWrappedCursor((ExpressionCursor<T>)ic);
                };
                return new ExpressionCursorAsDataValueCursor<T>(dataType);
            }
        }

        delegate void CursorExchanger(DataValueCursor wrapperCursor, IDataRowCompatibleCursor newWrappedCursor);

        internal override bool TryCreateCxxRepresentation(CxxSession session,
                long exclusiveStartRowIndex, ulong maxRowsThatWillBeRead,
            PendingViewRequestsManager pendingViewRequestsManager, out CxxTable table)
        {
            table = null;
            // Only a read of all rows from the start is supported here. Any other range makes the
            // method return false with a null table.
            if(exclusiveStartRowIndex >= 0 || maxRowsThatWillBeRead != ulong.MaxValue)
                return false;

            // When every row is already computed, the existing result view is cloned rather than
            // recomputed.
            if (this.rowCursor != null && this.maximalLoadedRowIndex == long.MaxValue)
            {
                table = new CxxTable(session.ColumnManager.CloneTable(this.resultTable.ViewId), resultTable.ColumnIds);
                return true;
            }
            // Collect the chain of expression transformations that can be combined,
            // up to the maximal combine count.

            DataRowReader currentReader = this;
            var transformationInfos = new Stack<ExpressionTransformationInfo>();
            // Walks down the input chain. The first reader (this one) is always pushed, even if it
            // cannot be combined. After that, the walk stops at the first reader that is not an
            // expression reader or cannot be combined, or once `MaxCombineCount` readers are
            // pushed. For a chain this←B←C←plain reader, with all three combinable and a limit of
            // at least 3, the stack holds this, B and C, and `currentReader` ends at the plain
            // reader.
            for(int i = 0; i < MaxCombineCount; i++)
            {
                var textReader = currentReader as ExpressionTransformationReader;

                if(textReader == null ||
                  (!textReader.transformationInfo.CanBeCombined && transformationInfos.Count != 0))
                    break;

                transformationInfos.Push(textReader.TransformationInfo);
                currentReader = textReader.inputReader;
            }

            // Only the input table is materialized, through the tracker service. `Peek` returns
            // the innermost transformation, whose input describes the table that `currentReader`
            // produces.
            var tmpResult = this.trackerService.TrackDataTask("ExpressionTransformationReader.TryCreateCxxRepresentation", ulong.MaxValue,
                   () =>
                   {
                       var inputTable = CxxDataTransfer.CreateTable(currentReader, session, new PartialDataLoadReport(), true, ulong.MaxValue);
                       var input = transformationInfos.Peek().Input;
                       return new CxxViewResult(
                              new CxxCreateViewResult(input.TableName, inputTable.Id, input.ColumnNames,
                                  new ImmutableList<CxxColumnId>(inputTable),
                                  input.ColumnProperties, input.ColumnOrigins, 0, 0),
                              this.ResultProperties,
                              session,
                              this.methodRegistry,
                              false);
                   });
            try
            {
                bool result;
                var combination = new ExpressionTransformationCombination(tmpResult, true);
                // Enumerating the stack yields the innermost transformation first, so each
                // transformation is added after the ones that feed it. Its validity calculation
                // runs against the combination built so far.
                foreach(var transformationInfo in transformationInfos)
                {
                    transformationInfo.PerformValidityCalculation(combination);
                    combination.Add(transformationInfo);
                }
                //now the combination is the input 
                table = this.transformationInfo.CreateTable(combination, out result);

                // When `CreateTable` sets `result` to true, the combination's first input is
                // disposed here.
                if(result)
                {
                    combination.FirstInput.Dispose();
                }
            }
            catch
            {
                // On any failure, the tracked input result is disposed before the exception is
                // rethrown.
                tmpResult.Dispose();
                throw;
            }
            return true;
        }

        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return this.outputColumns;
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return this.inputReader.ResultProperties;
        }

        protected override bool MoveNextCore()
        {

            // Once the index passes the loaded range, a new block is computed before advancing the
            // cursor.
            currentRowIndex++;

            if (this.currentRowIndex > this.maximalLoadedRowIndex)
            {
                if (this.Columns.Count == 0) return false;
                DisposeCurrentBlock();

                var builder = new ImmutableListBuilder<CxxColumnId>();
                CxxTable table;
                if (this.canDoBlockWiseRead)
                {
                    var report = new PartialDataLoadReport();
                    table = Elteno.Dxp.Data.Cxx.CxxDataTransfer.CreateTableForPartOfReader(inputReader, session, report, this.maximalLoadedRowIndex, this.blockSize);
                    maximalLoadedRowIndex += (long)this.blockSize;
                }
                else
                {
                    var report = new PartialDataLoadReport();
                    table = Elteno.Dxp.Data.Cxx.CxxDataTransfer.CreateTable(inputReader, session, report, true, this.inputReader.MaxRowsThatWillBeProduced);
                    // The whole input is loaded in one go, so no later row triggers another load.
                    this.maximalLoadedRowIndex = long.MaxValue;
                }
                foreach (var id in table)
                {
                    builder.Add(id);
                }



                // Describes the new table under the input's table name, so the query can be
                // type-checked again against this block's column ids.
                var input = new CxxCreateViewResult(this.transformationInfo.Input.TableName, table.Id,
                        this.transformationInfo.Input.ColumnNames, builder.Build(),
                        this.transformationInfo.Input.ColumnProperties,
                        this.transformationInfo.Input.ColumnOrigins, 0, 0);
                var qctx = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
                qctx.Add(input);
                var typeChecked = transformationInfo.Query.CreateTypecheckedExpression(qctx, transformationInfo.Input.TableName);
                var metadataBuilder = new MetadataBuilder(propertyRegistry);
                metadataBuilder.Add(session, methodRegistry, input, null);
                var metadata = metadataBuilder.Build();
                // The transformation's load report is active while the result view is created.
                using (PartialDataLoadReport.BeginUse(this.transformationInfo.LoadReport))
                {
                    this.resultTable = CxxCreateViewResult.Create(typeChecked, metadata, session, false);
                }

                // Builds a cursor for each result column and hands it to the matching output
                // wrapper by position. This relies on `CreateColumns` returning columns in
                // output-column order.
                var columns = this.resultTable.CreateColumns(session, methodRegistry);
                var builder2 = new DataRowCursorBuilder(this.resultTable, new ResultProperties(), this.propertyRegistry, methodRegistry, session);
                int i = 0;
                foreach(var col in columns)
                {
                    var wrappedC = builder2.Create(col);
                    this.cursorExchangers[i](this.Columns[i].Cursor, wrappedC);
                    i++;
                }
                this.rowCursor = builder2.Build();

                // The input view is dropped from the session once the result view and its cursors
                // exist. The result view stays until `DisposeCurrentBlock`.
                session.ColumnManager.Tables.Remove(input.ViewId);
            }


            // A fresh row cursor starts before its first row, so this call lands on the block's
            // first row. It returns false when the block has no more rows.
            if(this.rowCursor.MoveNext())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void ResetCore()
        {
            // When all rows are already computed, only the cursor is rewound. Otherwise the block
            // is dropped and the input is reset, so the next move reloads from row 0.
            if (this.rowCursor != null && this.maximalLoadedRowIndex == long.MaxValue)
            {
                this.currentRowIndex = -1;
                this.rowCursor.Reset();
            }
            else
            {
                this.currentRowIndex = -1;
                this.maximalLoadedRowIndex = -1;
                this.inputReader.Reset();
                this.DisposeCurrentBlock();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                this.DisposeCurrentBlock();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Does nothing when no block is loaded. Otherwise it disposes the row cursor and removes
        /// the result view from the session's tables.
        /// </summary>
        private void DisposeCurrentBlock()
        {
            if(this.rowCursor != null)
            {
                rowCursor.Dispose();
                this.rowCursor = null;
                session.ColumnManager.Tables.Remove(this.resultTable.ViewId);
                this.resultTable = null;

            }
        }
    }
}
