/*
 * Runs a data transformation and returns its row reader. The public ExecuteTransformation method
 * calls the subclass's ExecuteTransformationCore, times and logs the run, and rejects readers
 * whose result properties or columns are null. If SetCustomTransformationOrigins was called before
 * execution, it then rewrites each output column's origin. Cancellations and ImportExceptions pass
 * through, and every other failure is wrapped in an ImportException. The CreateConnection
 * factories return a private default subclass, which runs a TransformationExecutor delegate,
 * returns a fixed prompt-model sequence and disposes a DisposableCollection when the connection is
 * disposed.
 */
using System;
using System.Collections.Generic;
using log4net;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	[ApiVersion("2.1.0")]
	[ApiExtendable]
	public abstract class DataTransformationConnection : IDisposable
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DataTransformationConnection));

		/// <summary>
		/// Stays null until SetCustomTransformationOrigins is called. First holds the input column
		/// origins, and Second holds the data origin used when building each output column's source
		/// origin.
		/// </summary>
		private Pair<ColumnOrigin, DataOrigin.CustomDataTransformationOrigin> customTransformationOrigins;

		[ApiVersion("2.1.0")]
		protected abstract DataRowReader ExecuteTransformationCore();
		[ApiVersion("2.1.0")]
		protected abstract IEnumerable<object> GetPromptModelsCore();

		[ApiVersion("2.1.0")]
		protected DataTransformationConnection()
		{				
		}

		internal void SetCustomTransformationOrigins(ColumnOrigin inputColumnOrigins, DataOrigin.CustomDataTransformationOrigin dataOrigin)
		{
			customTransformationOrigins = new Pair<ColumnOrigin, DataOrigin.CustomDataTransformationOrigin>(inputColumnOrigins, dataOrigin);
		}

		[ApiVersion("2.1.0")]
		public DataRowReader ExecuteTransformation()
		{
			CorePerformanceCounters.Data.IncrementTransformationExecutionCount();
			try
			{
				using (var block = Timing.BeginBlock("DataTransformationConnection.ExecuteTransformationWithoutPrompting."))
				{
					Logger.Debug("Starting transformation.");
										
					DataRowReader rowReader = ExecuteTransformationCore();

					if (rowReader.ResultProperties == null)
					{
						throw new InvalidOperationException("The row reader returned null as result properties.");
					}

					DataRowReaderColumnCollection columns = rowReader.Columns;

					if (columns == null)
					{
						throw new InvalidOperationException("The row reader returned null as columns.");
					}

					// When no custom origins were set, columns keep whatever origins the reader
					// gave them.
					if (customTransformationOrigins != null)
					{
						foreach (DataRowReaderColumn column in columns)
						{
							// Builds a source origin from the column name, an external id looked
							// up in the column's properties, and the custom data origin. It is
							// then combined with the input origins and replaces the column's
							// existing origin.
							ColumnOrigin source = ColumnOrigin.SourceColumn(column.Name, ColumnOrigin.TryGetExternalId(column.Properties), customTransformationOrigins.Second);
							column.ReplaceColumnOrigin(
								ColumnOrigin.Combine(
									source,
									customTransformationOrigins.First));
						}
					}
					Logger.Debug("Returning transformation reader.");

					return rowReader;
				}
			}
			catch (CanceledException canceledException)
			{
				// Attaches the cancel message and rethrows the same exception, so callers can
				// still catch the cancellation as a CanceledException.
				ExceptionHelper.SetUserMessage(canceledException, Resources.Operation_Canceled, true);
				throw;
			}
			catch(ImportException)
			{
				// Rethrown as is, so an ImportException raised by the subclass is not wrapped a
				// second time.
				throw;
			}
			catch (Exception exception)
			{
				// Also catches the InvalidOperationExceptions thrown above for null result
				// properties or columns. The original exception is kept as the inner exception.
				throw new ImportException("Failed to execute data transformation.", exception);
			}
		}

		internal IEnumerable<object> GetPromptModels()
		{
			return GetPromptModelsCore();
		}

		[ApiVersion("2.1.0")]
		public void Close()
		{
			this.Dispose();
		}

		[ApiVersion("2.1.0")]
		public void Dispose()
		{
			Logger.Debug("Disposing transformation.");
			// The base Dispose(bool) is empty. The default subclass disposes its
			// DisposableCollection here, and Close goes through this same path.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		[ApiVersion("2.1.0")]
		protected virtual void Dispose(bool disposing)
		{
		}

		[ApiVersion("2.1.0")]
		public static DataTransformationConnection CreateConnection(TransformationExecutor transformationExecutor)
		{
			// Uses an empty prompt-model list and a new, empty DisposableCollection.
			return new DefaultDataTransformationConnection(transformationExecutor);
		}

		[ApiVersion("2.1.0")]
		public static DataTransformationConnection CreateConnection(TransformationExecutor transformationExecutor, IEnumerable<object> promptModels)
		{
			// Creates a new DisposableCollection for the connection; the internal overload below
			// lets the caller supply one instead.
			return new DefaultDataTransformationConnection(transformationExecutor, promptModels, new DisposableCollection());
		}

		internal static DataTransformationConnection CreateConnection(TransformationExecutor transformationExecutor, IEnumerable<object> promptModels, DisposableCollection disposableCollection)
		{
			// The supplied collection is disposed when this connection is disposed.
			return new DefaultDataTransformationConnection(transformationExecutor, promptModels, disposableCollection);
		}

		private class DefaultDataTransformationConnection : DataTransformationConnection
		{
			private readonly TransformationExecutor transformationExecutor;
			private readonly IEnumerable<object> promptModels;
			private readonly DisposableCollection disposableCollection;

			public DefaultDataTransformationConnection(TransformationExecutor transformationExecutor, IEnumerable<object> promptModels, DisposableCollection disposableCollection)
			{
				this.transformationExecutor = transformationExecutor;
				this.promptModels = promptModels;
				this.disposableCollection = disposableCollection;
			}
			
			public DefaultDataTransformationConnection(TransformationExecutor transformationExecutor)
				: this(transformationExecutor, new List<object>(), new DisposableCollection())
			{				
				this.transformationExecutor = transformationExecutor;
			}

			protected override DataRowReader ExecuteTransformationCore()
			{
				// Runs the delegate again on every ExecuteTransformation call, so each call gets a
				// new reader.
				return transformationExecutor();
			}

			protected override IEnumerable<object> GetPromptModelsCore()
			{
				return this.promptModels;
			}

			protected override void Dispose(bool disposing)
			{
				// Disposes the collection passed in at construction, whatever the value of the
				// disposing flag.
				disposableCollection.Dispose();
			}
		}

		[ApiVersion("2.1.0")]
		public delegate DataRowReader TransformationExecutor();
	}
}
