/*
 * Connects an information-link data source to the import pipeline by turning a server-side
 * execution of the link into a DataRowReader. ExecuteQueryCore2 either runs the link at once, when
 * metadata can only come from the data, or returns a KnownColumnsInformationLinkDataRowReader that
 * exposes static columns and result properties and calls ExecuteInformationLink only when rows or
 * a table are first needed. ExecuteInformationLink supplies stored credentials, retries after
 * credential prompts, and picks an SBDF or STDF reader. The HttpOperationContext given to the
 * constructor is applied to the thread when none is current, and is disposed either on failure or
 * in Dispose.
 */
using System;
using System.Collections.Generic;
using log4net;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data.Import
{
	[DoNotUseOutsideAssembly]
	internal sealed class InformationLinkDataSourceConnection : DataSourceConnection
	{
		readonly InternalInformationModelManager internalInformationModelManager;
		readonly IEnumerable<object> promptModels;
		static readonly ILog log = LogManager.GetLogger(typeof(InformationLinkDataSourceConnection));
		/// <summary>
		/// Set to null once disposed, so the failure path and Dispose never dispose it twice.
		/// </summary>
		private HttpOperationContext context;
		/// <summary>
		/// Starts true and is passed to every execution call on the manager; after SuppressRetry,
		/// later executions run with it false.
		/// </summary>
		bool allowRetry;

		public InformationLinkDataSourceConnection(InformationLinkDataSource dataSource, IServiceProvider serviceProvider, IEnumerable<object> promptModels, bool hasUsedParameters, HttpOperationContext context) : base(dataSource, serviceProvider, hasUsedParameters)
		{
			internalInformationModelManager = serviceProvider.GetService<InternalInformationModelManager>();
			this.promptModels = promptModels;
			this.context = context;
			allowRetry = true;
		}

		protected override IEnumerable<object> GetPromptModelsCore()
		{
			return promptModels;
		}

		[Obsolete]
		protected override DataReader ExecuteQueryCore()
		{
			// The obsolete DataReader API gets the same lazily executed row reader.
			return DataReader.CreateReader(ExecuteQueryCore2());
		}

		protected override DataRowReader ExecuteQueryCore2()
		{
			InformationLinkDataSource dataSource = (InformationLinkDataSource)DataSource;
			// When metadata can only be learned by running the link, its own reader is returned
			// and no wrapper is built.
			if (dataSource.NeedToExecuteToGetMetadata())
			{
				return ExecuteInformationLink();
			}

			InformationLinkElement informationLinkElement = dataSource.InformationLink;

			ResultProperties resultProperties = new ResultProperties();
			resultProperties.SetProperty("Description", informationLinkElement.Description);
			// Guid.Empty counts as no id, so no ExternalId property is written for it.
			Guid id = ((InformationLinkDataSource)DataSource).Id;
			if (id != Guid.Empty)
				resultProperties.SetProperty("ExternalId", GuidConverter.Convert(id));

			foreach (KeyValuePair<string, string> property in informationLinkElement.Properties)
			{
				object propertyValue;
				// The key match ignores case; a Keywords value is turned into a keyword list, and
				// any other property keeps its raw string.
				if (property.Key.Equals("Keywords", StringComparison.OrdinalIgnoreCase))
				{
					propertyValue = LibraryPropertyCollection.MakeKeywordList(property.Value);
				}
				else
				{
					propertyValue = property.Value;
				}

				resultProperties.SetProperty(property.Key, propertyValue);
			}

			// Columns come from the link definition, so they are known before any query runs.
			IList<DataColumnProperties> columnProperties = informationLinkElement.GetStaticResultColumnMetadata(true);

#pragma warning disable InternalAPI
			// The lambda defers execution until the wrapper first reads rows or builds a table.
			return new KnownColumnsInformationLinkDataRowReader(() => ExecuteInformationLink(), columnProperties, resultProperties, DataSource.CreateOrigin());
#pragma warning restore InternalAPI
		}


		internal override void SuppressRetry()
		{
			this.allowRetry = false;
		}

		/// <summary>
		/// Copies each inner row into its own cursors by column index, so the inner reader's column
		/// at each index must have the same value type or the cursor cast fails.
		/// </summary>
		private sealed class KnownColumnsInformationLinkDataRowReader : DataRowReader
		{
			private readonly Func<DataRowReader> readerCreator;
			private readonly ResultProperties resultProperties;
			private readonly ImmutableList<DataRowReaderColumn> columns;
			private readonly ImmutableList<Action<DataRowReader>> cursorUpdaters;
			/// <summary>
			/// Stays null until MoveNextCore or TryCreateCxxRepresentation runs the query.
			/// </summary>
			private DataRowReader reader;

			public KnownColumnsInformationLinkDataRowReader(Func<DataRowReader> readerCreator, IList<DataColumnProperties> columnProperties, ResultProperties resultProperties, DataOrigin origin)
			{
				this.readerCreator = readerCreator;
				this.resultProperties = resultProperties;

				reader = null;

				ImmutableListBuilder<DataRowReaderColumn> columnsBuilder = new ImmutableListBuilder<DataRowReaderColumn>(columnProperties.Count);
				ImmutableListBuilder<Action<DataRowReader>> cursorUpdatersBuilder = new ImmutableListBuilder<Action<DataRowReader>>(columnsBuilder.Count);

				int columnIndex = 0;
				foreach (DataColumnProperties dataColumnProperties in columnProperties)
				{
					// The visitor picks the value type T and returns this column's cursor plus an
					// action that refreshes it from the inner column at the same index.
					Tuple<DataValueCursor, Action<DataRowReader>> cursorData = dataColumnProperties.DataType.Accept(new CursorCreator(columnIndex));
					columnsBuilder.Add(new DataRowReaderColumn(dataColumnProperties.Name, dataColumnProperties.DataType, dataColumnProperties, cursorData.Item1, ColumnOrigin.SourceColumn(dataColumnProperties.Name, ColumnOrigin.TryGetExternalId(dataColumnProperties), origin)));
					cursorUpdatersBuilder.Add(cursorData.Item2);
					columnIndex++;
				}

				this.columns = columnsBuilder.Build();
				this.cursorUpdaters = cursorUpdatersBuilder.Build();
			}

			private sealed class CursorCreator : DataTypeVisitorAdapter<Tuple<DataValueCursor, Action<DataRowReader>>>
			{
				private readonly int columnIndex;

				public CursorCreator(int columnIndex)
				{
					this.columnIndex = columnIndex;
				}

				protected override Tuple<DataValueCursor, Action<DataRowReader>> Visit<T>(DataType dataType)
				{
					MutableValueCursor<T> cursor = new MutableValueCursor<T>(dataType);

					return new Tuple<DataValueCursor, Action<DataRowReader>>(cursor, reader =>
					{
						DataValueCursor<T> rowReaderCursor = (DataValueCursor<T>)reader.Columns[columnIndex].Cursor;
						// An invalid inner value becomes null, so no value from a previous row is
						// carried over.
						if (rowReaderCursor.IsCurrentValueValid)
							cursor.MutableDataValue.ValidValue = rowReaderCursor.CurrentValue;
						else
							cursor.MutableDataValue.SetNullValue();
					});
				}
			}

			protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
			{
				return columns;
			}

			protected override ResultProperties GetResultPropertiesCore()
			{
				return resultProperties;
			}

			protected override bool MoveNextCore()
			{
				// Only the first call runs the query; later calls and resets reuse this inner
				// reader.
				if (reader == null)
					reader = readerCreator();

				bool moveNext = reader.MoveNext();
				if (!moveNext)
					return false;

				// Every cursor is refreshed after each successful move, in column order.
				foreach (Action<DataRowReader> action in cursorUpdaters)
					action(reader);

				return true;
			}

			protected override void ResetCore()
			{
				// Before the first read nothing has run, so there is nothing to reset.
				if (reader != null)
					reader.Reset();
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && reader != null)
					reader.Dispose();

				base.Dispose(disposing);
			}
#pragma warning disable InternalAPI
			internal override bool TryCreateCxxRepresentation(Elteno.Dxp.Data.Cxx.CxxSession session, long exclusiveStartRowIndex, ulong maxRowsThatWillBeRead, PendingViewRequestsManager pendingViewRequestsManager, out Cxx.CxxTable table)
			{
				if (pendingViewRequestsManager != null)
				{
					// Pending view requests are run against a zero-row representation before the
					// inner reader is created.
					pendingViewRequestsManager.RunPotentialViewRequests(0, () => CreateWithZeroRows(session), this, null);
				}

				if (reader == null)
					reader = readerCreator();
				// The executed inner reader builds the table with the same row range arguments.
				return reader.TryCreateCxxRepresentation(session, exclusiveStartRowIndex, maxRowsThatWillBeRead, pendingViewRequestsManager, out table);
			}
#pragma warning restore InternalAPI

		}

		private DataRowReader ExecuteInformationLink()
		{
			// The stored context is applied only when the thread has none, so a current context is
			// not replaced.
			if(HttpOperationContext.Current == null)
            {
				HttpOperationContext.Apply(context);
            }
			InformationLinkDataSource dataSource = (InformationLinkDataSource)DataSource;
			log.DebugFormat("Executing information link id = {0}", dataSource?.InformationLink?.Id);

			InformationLinkResult result = null;
			// Decremented before each check: failures one to four may lead to prompts and a retry,
			// and the fifth failure always throws.
			int minRetryCount = 5;
			System.IO.Stream dataStream = null;
			try
			{
				while (result == null)
				{
					// Checked before every attempt, so a cancel stops the retry loop.
					ProgressService.CurrentProgress.CheckCancel();
					try
					{
						CredentialsService credentialsService = internalInformationModelManager.GetService<CredentialsService>();
						// Each source that needs credentials gets its stored ones pushed to the
						// manager; a missing entry fails validation with the source name.
						foreach (DataSourceStatus status in dataSource.DataSourceStatuses)
						{
							if (status.needsCredentials)
							{
								Guid dataSourceId = new Guid(status.dataSourceId);
								InformationModelCredentialsKey key = new InformationModelCredentialsKey(dataSourceId, status.dataSourceName);
								InformationModelCredentials credentials;
								Robustness.Validate(credentialsService.TryGetCredentials(key, out credentials), "Missing credentials for data source '" + status.dataSourceName + "'.");
								internalInformationModelManager.SetDataSourceCredentials(dataSourceId, credentials.Username, credentials.Password);
							}
						}
						// The loop ends only when this returns a non-null result.
						result = internalInformationModelManager.ExecuteInformationLink(dataSource.InformationLink, dataSource.GetAllParameters(), dataSource.IsReferenced, allowRetry);
					}
					catch (InformationModelException ex)
					{
						minRetryCount--;
						if (minRetryCount > 0 && ex.FaultCode == InformationModelExceptionFaultCode.NoDataSourceCredentials)
						{
							PromptService promptService = internalInformationModelManager.GetService<PromptService>();
							// Background loading prompts through the background-thread call;
							// otherwise prompting must be allowed.
							if (promptService.IsPromptingAllowed || DataSourceLoadingView.IsBackgroundLoading)
							{
								try
								{
									JobSpec jobSpec = dataSource.GetJobSpec();
									foreach (object item in internalInformationModelManager.GetCredentialsPromptModels(jobSpec, false))
									{
										if (DataSourceLoadingView.IsBackgroundLoading)
										{
											if (promptService.PromptFromBackgroundThread(item) == PromptResult.Cancel)
											{
												// Not an InformationModelException, so it passes the
												// inner catch and reaches the outer cleanup.
												throw new PromptCanceledException();
											}
										}
										else if (promptService.Prompt(item) == PromptResult.Cancel)
										{
											throw new PromptCanceledException();
										}
									}
								}
								catch (InformationModelException credentialsException)
								{
									throw new ImportException("Failed to execute data query", credentialsException);
								}
								// Retries the execution with the credentials just entered.
								continue;
							}
						}

						// Reached for any other fault code, after the retries run out, or when
						// prompting is not possible.
						throw new ImportException("Failed to execute data query: " + ex.Message, ex);
					}
				}

				dataStream = SeekableStream.MakeSeekable(result.Data, "st2");

				DataRowReader rowReader = null;


				ResultProperties resultProperties = new ResultProperties();
				if (dataSource.Id != Guid.Empty)
					resultProperties.SetProperty("ExternalId", GuidConverter.Convert(dataSource.Id));

				DataOrigin origin = DataSource.CreateOrigin();

				// Only the SBDFv1 formatter picks the SBDF reader; every other formatter is read
				// as STDF.
				if (InternalInformationModelManager.SBDFv1 == result.Formatter)
				{
#pragma warning disable InternalAPI
					rowReader = new SbdfDataRowReader(dataStream, DataSource.LoadReport, origin, false);
#pragma warning restore InternalAPI
				}
				else
				{
					rowReader = new StdfDataRowReader(dataStream, DataSource.LoadReport, origin);
				}

				// The wrapper's result properties hold only ExternalId, not the link's description
				// or properties.
				return new DataRowReaderWrapper(rowReader, resultProperties);
			}
			catch (Exception)
			{
				// On any failure the context and stream are disposed and the exception is rethrown
				// unchanged.
				if (context != null)
				{
					context.Dispose();
					context = null;
				}

				if (dataStream != null)
				{
					dataStream.Dispose();
				}
				throw;
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Runs after base disposal and frees the context only if the failure path has not
			// already done so.
			if (disposing && context != null)
			{
				context.Dispose();
				context = null;
			}
		}
	}
}
