/*
 * Runs a translated SQL query as a BigQuery job and streams its result pages into a result writer.
 * The constructor fixes the SQL text once; Execute sends it and UpdateQueryExecutionInfo reports
 * it. Execute creates the job and links the cancellation token to cancelling that job. It then
 * polls until the job completes and writes pages, following page tokens, until none remains, a
 * page has no rows, or writing fails.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Google;
using Google.Apis.Bigquery.v2.Data;
using Google.Cloud.BigQuery.V2;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors
{
	/// <summary>
	/// A query executor that sends a SQL query to the external system and writes results as in-memory rows
	/// back to Elteno.
	/// </summary>
	internal class BigQuerySqlExecutor : BigQueryExecutor
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(BigQuerySqlExecutor));

		/// <summary>
		/// One hour (3,600,000 ms), used as the TimeoutMs of every results request.
		/// </summary>
		private const long TIMEOUT_MS = 3600000L;

		private readonly BigQueryClient client;
		private readonly SqlQuery query;
		private readonly CancellationToken cancellationToken;
		private readonly QueryResultWriter resultWriter;

		public BigQuerySqlExecutor(BigQueryClient client, SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken)
		{
			this.client = client;
			this.resultWriter = resultWriter;
			this.cancellationToken = cancellationToken;

			// The transformed query is stored so the value writer sees the same query the SQL
			// string is formatted from.
			var translatedQuery = BigQueryTransformer.Transform(query, schema.DataSchema);
			this.query = translatedQuery;

			QueryString = BigQueryFormatter.FormatQuery(translatedQuery, schema.DataSchema);
		}

		public string QueryString { get; }

		public override DataAdapterMethodError Execute(NativeQueryExecutionDiagnostics diagnostics)
		{
			GetQueryResultsResponse queryResult = null;

			var watch = Stopwatch.StartNew();
			try
			{
				Logger.Debug("Creating query job.");

				var job = client.CreateQueryJob(QueryString, null);
				Logger.TraceFormat("Created query job (ID: '{0}', project ID: '{1}', location: '{2}').",
					job.Reference.JobId,
					job.Reference.ProjectId,
					job.Reference.Location);

				// From here on, cancelling the token cancels the BigQuery job; the inner finally
				// disposes the registration once paging ends.
				var tokenRegistration = cancellationToken.Register(() => job.Cancel());
				try
				{
					Logger.Debug("Getting initial query results.");
					var resultsRequest = client.Service.Jobs.GetQueryResults(job.Reference.ProjectId, job.Reference.JobId);
					resultsRequest.TimeoutMs = TIMEOUT_MS;
					resultsRequest.Location = job.Reference.Location;

					Logger.TraceFormat("Creating query results (ID: '{0}', project ID: '{1}', location: '{2}').",
						resultsRequest.JobId,
						resultsRequest.ProjectId,
						resultsRequest.Location);

					// A cancellation throws OperationCanceledException, which the
					// GoogleApiException filter below does not catch, so it escapes Execute.
					WaitAndCheckIfCancelled();

					int pageCount = 1;
					using (var writer = new BigQueryValueWriter(resultWriter, query, null))
					{
						do
						{
							cancellationToken.ThrowIfCancellationRequested();

							// queryResult is null only on the first pass; later passes reuse the
							// same request with the previous page token.
							if (queryResult == null)
							{
								Logger.Debug("Loading first page.");

								queryResult = resultsRequest.Execute();
								// JobComplete is a nullable bool, so null also counts as not
								// complete and the request is repeated.
								while (queryResult.JobComplete != true)
								{
									cancellationToken.ThrowIfCancellationRequested();
									Logger.Debug("Query job not complete yet; requesting first page again.");
									queryResult = resultsRequest.Execute();
								}

								// Column and row counts come only from the first completed
								// response.
								diagnostics.NumberOfColumns = queryResult.Schema.Fields.Count;
								diagnostics.RecordsReturned = (long?)queryResult.TotalRows;
							}
							else
							{
								Logger.TraceFormat("Loading page {0}.", pageCount);

								resultsRequest.PageToken = queryResult.PageToken;
								queryResult = resultsRequest.Execute();
							}

							if (Logger.IsDebugEnabled && queryResult.Errors != null)
							{
								foreach (var error in queryResult.Errors)
								{
									Logger.DebugFormat(CultureInfo.InvariantCulture,
										"Error reading page results. '{0}' (Reason: '{1}', location: '{2}', debug info: '{3}')",
										error.Message, error.Reason, error.Location, error.DebugInfo);
								}
							}

							// A page without rows, as with a query that returns zero rows, ends
							// execution as success without the final page-count log.
							if (queryResult.Rows == null)
							{
								Logger.DebugFormat("Page result contains no rows. Job complete: {0}.", queryResult.JobComplete);

								return null;
							}

							// A non-null result is an error and stops paging at once; the using
							// block still disposes the writer.
							var writeResults = writer.WriteValues(queryResult.Rows, queryResult.Schema, cancellationToken);
							if (writeResults != null)
							{
								Logger.DebugFormat("Error writing data for page {0}.", pageCount);

								return writeResults;
							}

							pageCount++;
						}
						while (queryResult.PageToken != null);
					}

					// pageCount starts at 1 and grows after each written page, so after three
					// pages it is 4 and the log shows 3.
					Logger.DebugFormat("Done! Page count: {0}.", pageCount - 1);

					return null;
				}
				finally
				{
					tokenRegistration.Dispose();
				}
			}
			catch (Exception ex) when (ex is GoogleApiException gae)
			{
				if (Logger.IsErrorEnabled)
				{
					var error = Localization.FormatInvariant("Cannot execute query: '{0}'.\r\n External error: {1}", QueryString, gae.Error);
					Logger.Error(error, gae);
				}

				// The structured API error text is preferred over the exception message when
				// present.
				return DataAdapterMethodError.CreateUnknownExternalQueryError(gae.Error != null ? gae.Error.ToString() : gae.Message, QueryString);
			}
			finally
			{
				watch.Stop();
				if (Logger.IsDebugEnabled)
				{
					string results = "No results produced.";

					// queryResult stays null if job creation or the first request failed.
					if (queryResult != null)
					{
						results = Localization.FormatInvariant("Total rows = {0}, jobId = '{1}', bytes processed = {2}, cache hit = {3}",
															   queryResult.TotalRows, queryResult.JobReference.JobId,
															   queryResult.TotalBytesProcessed, queryResult.CacheHit);
					}

					Logger.DebugFormat("Executing external query took {0} ms:\r\n{1}\r\n{2}",
												watch.ElapsedMilliseconds, results, QueryString);
				}
			}
		}

		public override QueryExecutionInfo UpdateQueryExecutionInfo(MutableQueryExecutionInfo mutableExecutionInfo)
		{
			mutableExecutionInfo.QueryString = QueryString;
			return mutableExecutionInfo.AsImmutable();
		}

		/// <summary>
		/// Waits for 200ms and then checks if the operation has been cancelled.
		/// 
		/// The wait handles when cancellation happens faster than we receive a JobId, which can happen
		/// when running an example right from the client library, for example.
		/// </summary>
		private void WaitAndCheckIfCancelled()
		{
			cancellationToken.ThrowIfCancellationRequested();
			// The checks on both sides of the 200 ms pause catch a cancellation that arrives
			// before the first results request.
			Thread.Sleep(200);
			cancellationToken.ThrowIfCancellationRequested();
		}
	}
}
