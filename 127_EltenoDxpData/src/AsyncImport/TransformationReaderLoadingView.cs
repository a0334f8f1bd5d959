/*
 * A transformation loading view that builds its result table by reading rows from a DataRowReader
 * made by the supplied factory. CreateViewCore keeps one reader and its load report per input
 * table id, rewinding a cached reader instead of creating a new one. It copies the reader's rows
 * into a new table and wraps that table, with the reader's column names, properties and origins,
 * as the view result, returning the report as notifications. Reset and Dispose both dispose all
 * cached readers and empty the cache under the same lock used for view creation.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.AsyncImport
{
    internal sealed class TransformationReaderLoadingView : TransformationLoadingView
    {
        private readonly object cacheLock = new object();
        /// <summary>
        /// Invoked once per new input table id, with the input view and the report that later
        /// becomes this view's notifications.
        /// </summary>
        private readonly Func<CxxViewResult, PartialDataLoadReport, DataRowReader> readerCreator;
        private readonly Dictionary<CxxTableId, Pair<DataRowReader, PartialDataLoadReport>> readerCache;

        public TransformationReaderLoadingView(Func<CxxViewResult, PartialDataLoadReport, DataRowReader> readerCreator, LoadingView input, DataTransformation transformation,
            CxxSession session, Computations.GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry dataPropertyRegistry, IPendingViewRequestsTrackerService trackerService)
            : base(input, transformation, session, globalMethodRegistry, dataPropertyRegistry, trackerService)
        {
            this.readerCreator = readerCreator;
            this.readerCache = new Dictionary<CxxTableId, Pair<DataRowReader, PartialDataLoadReport>>();
        }

        protected override TransformationLoadingView CloneTransformationsCore(LoadingView clonedInput, DataTransformation clonedTransformation, IDataPropertyRegistry dataPropertyRegistry)
        {
            // The clone shares the reader factory but starts with its own empty reader cache.
            return new TransformationReaderLoadingView(readerCreator, clonedInput, clonedTransformation, Session, GlobalMethodRegistry, dataPropertyRegistry, TrackerService);
        }

        protected override CxxViewResult CreateViewCore(LoadingViewWithInputsInput input, ulong minimumRows, LoadingViewRequestOptions options, IDataPropertyRegistry dataPropertyRegistry, out DataExecutionInfo notifications)
        {
            var viewResult = input.GetInput<CxxViewResult>();
            ResultProperties resultProperties;
            CxxCreateViewResult viewResultNullableColumns;

            // This class creates a DataRowReader for be used in implementing the view creation. Because of this it must
            // keep track of some resources that should be disposed. To simplify this the cache of data row reader is
            // disposed when  this instance is disposed. This requires that locks are used to keep concurrent operations in
            // synch.
            lock (cacheLock)
            {
                Pair<DataRowReader, PartialDataLoadReport> readerCache;
                // A cached reader is reset so that it reads from the start again; a new reader is
                // created only for a table id not seen before.
                if (this.readerCache.TryGetValue(viewResult.TableId, out readerCache))
                {
                    readerCache.First.Reset();
                }
                else
                {
                    var loadingReport = new PartialDataLoadReport();
                    readerCache = new Pair<DataRowReader, PartialDataLoadReport>(readerCreator(viewResult, loadingReport), loadingReport);
                    this.readerCache.Add(viewResult.TableId, readerCache);
                }

                var dataReader = readerCache.First;
                resultProperties = dataReader.ResultProperties;

                // With LimitToRequestedRowCount and a finite minimumRows, only part of the reader,
                // starting at 0 and bounded by minimumRows, is copied. Otherwise the whole reader
                // is read, with ulong.MaxValue as no bound. Both calls get fresh reports rather
                // than the cached one.
                var table = minimumRows < ulong.MaxValue && options.HasFlag(LoadingViewRequestOptions.LimitToRequestedRowCount)
                                ? CxxDataTransfer.CreateTableForPartOfReader(dataReader, Session, new PartialDataLoadReport(),
                                                                             0, minimumRows)
                                : CxxDataTransfer.CreateTable(dataReader, Session, new PartialDataLoadReport(), true, ulong.MaxValue);

                var cnt = dataReader.Columns.Count;
                var newColumnNames = new ImmutableListBuilder<string>(cnt);
                var columns = new ImmutableListBuilder<CxxColumnId>(cnt);
                var dataProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>(cnt);
                var columnOrigins = new ImmutableListBuilder<ColumnOrigin>(cnt);

                // Table columns are taken by position, so the table is expected to hold the
                // reader's columns in the same order.
                var nextIndex = 0UL;
                foreach (var column in dataReader.Columns)
                {
                    newColumnNames.Add(column.Name);
                    columns.Add(table[nextIndex]);
                    dataProperties.Add(new ImmutableDataColumnProperties(column.Properties));
                    columnOrigins.Add(column.ColumnOrigin);
                    ++nextIndex;
                }

                // The GUID suffix gives each created view a distinct name, even when it comes from
                // the same transformation.
                viewResultNullableColumns = new CxxCreateViewResult(Transformation.DescriptiveName + "_" + Guid.NewGuid().ToString(), table.Id, newColumnNames.Build(), columns.Build(),
                                                                    dataProperties.Build(), columnOrigins.Build(), Cxx.CxxQueryExecutionInfoCodes.None, Cxx.CxxQueryExecutionErrorCodes.None);
                // Notifications come from the report tied to the cached reader, not from the fresh
                // reports passed to the copy above.
                notifications = DataExecutionInfo.Create(readerCache.Second);
            }

            return new CxxViewResult(viewResultNullableColumns, resultProperties, Session, GlobalMethodRegistry);
        }

        protected override void ResetCore()
        {
            // Disposes all cached readers, so the next view creation builds new ones from the
            // factory.
            ClearCache();
            base.ResetCore();
        }

        private void ClearCache()
        {
            lock (this.cacheLock)
            {
                foreach (var kvp in this.readerCache)
                {
                    kvp.Value.First.Dispose();
                }
                this.readerCache.Clear();
            }
        }

        protected override void Dispose(bool disposing)
        {
            ClearCache();
            base.Dispose(disposing);
        }
    }
}
