/*
 * Produces a transformed view for an input view result by running a cloned data transformation
 * over a reader of the input table, and keeps one transformation reader per input table id so
 * later requests for the same table reuse it. CreateViewCore finds or builds the reader under
 * cacheLock. It then wraps the reader in a new view, capped at the requested row count when the
 * options ask for it, and reports the load report stored with that reader. Each cache entry owns a
 * DisposableCollection holding the input reader, the connection and the transformation reader.
 * ResetCore and Dispose both dispose every entry and empty the cache, so the next request rebuilds
 * from scratch.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Data.AsyncImport
{
	/// <summary>
	/// A class to load a data view from a <see cref="DataTransformation"/> connected to a <see cref="CompletedDataImport"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ConnectionBasedTransformationLoadingView : TransformationLoadingView
	{
		/// <summary>
		/// Guards readerCache; CreateViewCore and ClearCache both hold it, so an entry cannot be
		/// disposed while a view is being built from it.
		/// </summary>
		private readonly object cacheLock = new object();
		private readonly SnapshotSafeImportContext importContext;
		/// <summary>
		/// Keyed by input table id; each value holds the transformation reader, the collection that
		/// owns it and its helper objects, and the load report of the transformation clone that
		/// produced it.
		/// </summary>
		private readonly Dictionary<CxxTableId, Tuple<DataRowReader, DisposableCollection, PartialDataLoadReport>> readerCache;

		/// <summary>
		/// Takes the session, method registry, property registry and tracker service from the
		/// import context and forwards them to the private constructor.
		/// </summary>
		public ConnectionBasedTransformationLoadingView(LoadingView input, DataTransformation transformation, SnapshotSafeImportContext importContext)
			: this(
				input,
				transformation,
				importContext,
				importContext.RequireService<CxxSession>(),
				importContext.RequireService<Computations.GlobalMethodRegistry>(),
				importContext.RequireService<DataPropertyRegistry>(),
				importContext.RequireService<IPendingViewRequestsTrackerService>()
			)
		{ }

		private ConnectionBasedTransformationLoadingView(LoadingView input, DataTransformation transformation, SnapshotSafeImportContext importContext, CxxSession session, Computations.GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry dataPropertyRegistry, IPendingViewRequestsTrackerService trackerService)
			: base(input, transformation, session, globalMethodRegistry, dataPropertyRegistry, trackerService)
		{
			this.importContext = importContext;
			this.readerCache = new Dictionary<CxxTableId, Tuple<DataRowReader, DisposableCollection, PartialDataLoadReport>>();
		}

		/// <summary>
		/// The clone keeps the same import context but starts with its own empty reader cache, so
		/// readers are not shared between clones.
		/// </summary>
		protected override TransformationLoadingView CloneTransformationsCore(LoadingView clonedInput, DataTransformation clonedTransformation, IDataPropertyRegistry dataPropertyRegistry)
		{
			return new ConnectionBasedTransformationLoadingView(clonedInput, clonedTransformation, importContext, Session, GlobalMethodRegistry, dataPropertyRegistry, TrackerService);
		}

		protected override CxxViewResult CreateViewCore(LoadingViewWithInputsInput input, ulong minimumRows, LoadingViewRequestOptions options, IDataPropertyRegistry dataPropertyRegistry, out DataExecutionInfo notifications)
		{
			var cxxViewResult = input.GetInput<CxxViewResult>();
			lock (cacheLock)
			{
				// Get cached reader or create a new one.
				Tuple<DataRowReader, DisposableCollection, PartialDataLoadReport> readerTuple;
				// A cache hit reuses the reader built earlier for this table, resetting it before
				// it is wrapped in a new view.
				if (readerCache.TryGetValue(cxxViewResult.TableId, out readerTuple))
				{
					readerTuple.Item1.Reset();
				}
				else
				{
					var readerDisposables = new DisposableCollection();
					// Each object is added to readerDisposables right after it is created, so if a
					// later step throws, the catch disposes everything built so far.
					try
					{
						var inputReader = CxxViewReader.CreateNonOwningReader(cxxViewResult, readerDisposables);
						readerDisposables.Add(inputReader);
						// The connection is made on a clone, not on the shared Transformation, and
						// the load report is read from that same clone.
						var transformation = Transformation.Clone();
						var connection = transformation.Connect(importContext, inputReader);
						readerDisposables.Add(connection);
						var reader = connection.ExecuteTransformation();
						readerDisposables.Add(reader);
						var loadReport = transformation.LoadReport;
						readerTuple = Tuple.Create(reader, readerDisposables, loadReport);
					}
					catch (Exception exc)
					{
						readerDisposables.Dispose();
						// Any failure while connecting or executing is rethrown as an
						// ImportException naming the transformation, with the original as the
						// inner exception.
						throw new ImportException(Localization.Format(Properties.Resources.ErrorWhenConnectingToCustomTransformation, Transformation.DescriptiveName), exc);
					}
					// Added only after the try succeeds, so a failed build leaves no entry and the
					// next request tries again.
					readerCache.Add(cxxViewResult.TableId, readerTuple);
				}

				// The reader's result properties are cloned for the new view result.
				var resultProperties = readerTuple.Item1.ResultProperties.Clone();

				var cxxViewReader = readerTuple.Item1;
				var session = Session;
				// Without LimitToRequestedRowCount the row cap is ulong.MaxValue; with it the cap
				// is minimumRows, e.g. 100 when minimumRows is 100.
				var cxxView = CxxCreateViewResult.Create(
					cxxViewReader,
					session,
					Guid.NewGuid().ToString(),
					options.HasFlag(LoadingViewRequestOptions.LimitToRequestedRowCount) ? minimumRows : ulong.MaxValue,
					false);
				// Built from the load report stored with the entry, so a reused reader reports
				// from the report of the transformation that first built it.
				notifications = DataExecutionInfo.Create(readerTuple.Item3);

				var result = new CxxViewResult(cxxView, resultProperties, Session, GlobalMethodRegistry, false, null, null);
				return result;
			}
		}

		protected override void ResetCore()
		{
			// Cached readers are disposed before the base reset runs.
			ClearCache();
			base.ResetCore();
		}

		private void ClearCache()
		{
			lock (cacheLock)
			{
				foreach (var item in readerCache)
				{
					// Disposing the collection releases the reader, connection and input reader of
					// that entry together.
					item.Value.Item2.Dispose();
				}
				readerCache.Clear();
			}
		}

		protected override void Dispose(bool disposing)
		{
			ClearCache();
			base.Dispose(disposing);
		}
	}
}
