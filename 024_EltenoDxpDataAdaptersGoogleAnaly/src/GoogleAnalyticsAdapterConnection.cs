using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google;
using Google.Apis.Analytics.v3;
using Google.Apis.Analytics.v3.Data;
using Google.Apis.Services;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.GoogleAnalytics.Properties;
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
	/// <summary>
	/// Represents a Google Analytics adapter connection.
	/// </summary>
	internal sealed class GoogleAnalyticsAdapterConnection : DataAdapterConnection
	{
		/// <summary>
		/// The date range parameter name.
		/// </summary>
		internal const string DateRangeParameterName = "Date range";

		/// <summary>
		/// The column type table schema attribute name.
		/// </summary>
		internal const string ColumnTypeAttributeName = "GaColumnType";

		/// <summary>
		/// The view id table schema attribute name.
		/// </summary>
		internal const string ViewIdAttributeName = "GaViewId";

		/// <summary>
		/// The segment id table schema attribute name.
		/// </summary>
		internal const string SegmentIdAttributeName = "GaSegmentId";

		/// <summary>
		/// The segment name table schema attribute name.
		/// </summary>
		internal const string SegmentNameAttributeName = "GaSegmentName";

		/// <summary>
		/// The segment definition table schema attribute name.
		/// </summary>
		internal const string SegmentDefinitionAttributeName = "GaSegmentDefinition";

		/// <summary>
		/// The date range kind table schema attribute name.
		/// </summary>
		internal const string DateRangeKindAttributeName = "GaDateRangeKind";

		/// <summary>
		/// The date range start table schema attribute name.
		/// </summary>
		internal const string DateRangeStartAttributeName = "GaDateRangeStart";

		/// <summary>
		/// The date range end table schema attribute name.
		/// </summary>
		internal const string DateRangeEndAttributeName = "GaDateRangeEnd";

		/// <summary>
		/// The account id table schema attribute name.
		/// </summary>
		internal const string AccountIdAttributeName = "GaAccountId";

		/// <summary>
		/// The webProperty id table schema attribute name.
		/// </summary>
		internal const string WebPropertyIdAttributeName = "GaWebPropertyId";

		/// <summary>
		/// The column rename table schema attribute name.
		/// </summary>
		internal const string ColumnRenameAttributeName = "GaColumnRename";

		/// <summary>
		/// The column category table schema attribute name.
		/// </summary>
		private const string ColumnCategoryAttributeName = "GaColumnCategory";

		/// <summary>
		/// The template name table schema attribute name.
		/// </summary>
		private const string TemplateNameAttributeName = "GaTemplateName";

		/// <summary>
		/// log4net logger.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(GoogleAnalyticsAdapterConnection));

		/// <summary>
		/// Column type overrides from meta data API (which doesn't advertise custom dimensions/metrics).
		/// </summary>
		private static readonly IReadOnlyDictionary<string, DataValueType> ColumnTypeOverrides = GetColumnTypeOverrides();

		/// <summary>
		/// Extra attributes for table columns.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> ColumnExtraAttributes = GetColumnExtraAttributes();

		/// <summary>
		/// Google client settings used for current connection.
		/// </summary>
		private readonly GoogleOAuthSettings googleClientSettings;

		/// <summary>
		/// The adapter credentials.
		/// </summary>
		private readonly AdapterCredentialsValue credentials;

		/// <summary>
		/// The number of rows to fetch per call to the Goggle Analytics service - this is the maximum value - see Google documentation
		/// https://developers.google.com/analytics/devguides/reporting/core/v3/reference#maxResults
		/// </summary>
		private const int RowsPerCall = 10000;

		/// <summary>
		/// Types of metadata that DAL might want to fetch.
		/// </summary>
		internal enum MetadataType
		{
			/// <summary>
			/// Metadata type describing the account.
			/// </summary>
			Account,

			/// <summary>
			/// Metadata type describing the property.
			/// </summary>
			Property,

			/// <summary>
			/// Metadata type describing the view.
			/// </summary>
			View,

			/// <summary>
			/// Metadata type describing the column.
			/// </summary>
			Column,

			/// <summary>
			/// Metadata type describing the segment.
			/// </summary>
			Segment
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GoogleAnalyticsAdapterConnection"/> class.
		/// </summary>
		/// <param name="googleClientSettings">The client secrets describing an application registered with Google.</param>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="credentials">The credentials from elteno/user account</param>
		internal GoogleAnalyticsAdapterConnection(GoogleOAuthSettings googleClientSettings, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
			:
			base(executionContext)
		{
			this.googleClientSettings = googleClientSettings;
			this.credentials = credentials;
		}

		/// <summary>
		/// Connect to Google Analytics service.
		/// </summary>
		/// <param name="credential">Google user credentials to use to connect to Google Analytics.</param>
		/// <param name="ct">Cancellation token.</param>
		/// <returns>List of available accounts.</returns>
		internal static async Task<List<Tuple<string, string>>> ConnectAndGetAccountsAsync(GoogleUserCredential credential, CancellationToken ct)
		{
			Stopwatch stopWatch = Stopwatch.StartNew();
			Logger.Debug("Running ConnectAndGetAccountsAsync.");

			ct.ThrowIfCancellationRequested();

			try
			{
				Logger.Debug("Running AnalyticsService List Accounts");

				Accounts acc;
				using (AnalyticsService service = CreateGoogleAnalyticsService(credential))
				{
					acc = await service.Management.Accounts.List().SetQuotaUser().ExecuteAsync(ct).ConfigureAwait(false);
				}

				// Tuple item 1 is the account id and item 2 its display name.
				List<Tuple<string, string>> result = acc.Items.Select(n => Tuple.Create(n.Id, n.Name)).ToList();

				stopWatch.Stop();
				Logger.DebugFormat(CultureInfo.InvariantCulture, "ConnectAndGetAccountsAsync completed in {0} ms.", stopWatch.ElapsedMilliseconds);

				return result;
			}
			catch (GoogleApiException ex)
			{
				// An account with no analytics registration is matched by message text and treated
				// as an empty account list, which ValidateAccount turns into a user-facing
				// message.
				if (ex.Message.ContainsOrdinal("User does not have any Google Analytics account"))
				{
					Logger.Debug(ex);
					return new List<Tuple<string, string>>();
				}
				
				Logger.Error("Failed to get accounts.", ex);
				throw;
			}
		}

		/// <summary>
		/// Validates the supplied google user account.
		/// </summary>
		/// <param name="userCredential">The google user credentials.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>User account error message or <see langword="null"/> if the connection is valid.</returns>
		internal static string ValidateAccount(GoogleUserCredential userCredential, CancellationToken cancellationToken)
		{
			// Check that the user/account has registered with Google Analytics, abort otherwise.
			List<Tuple<string, string>> accounts = ConnectAndGetAccountsAsync(userCredential, cancellationToken).Result;

			// An empty list means either no accounts or the unregistered-user case caught in
			// ConnectAndGetAccountsAsync.
			if (accounts.Count == 0)
			{
				Logger.Debug("No Google Analytics account is registered for this user.");
				return Resources.NoAnalyticsAccount;
			}
			return null;
		}

		/// <summary>
		/// Retrieve metadata for given type and restrictions.
		/// </summary>
		/// <param name="type">Metadata type.</param>
		/// <param name="restrictions">Metadata restrictions.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <param name="result">Result of the metadata query.</param>
		/// <returns>Null if no error.</returns>
		internal DataAdapterMethodError GetMetadata(MetadataType type, string[] restrictions, CancellationToken cancellationToken, out List<object> result)
		{
			Stopwatch stopWatch = Stopwatch.StartNew();
			Logger.DebugFormat("Running GetMetadata for {0} type.", type);

			result = null;

			try
			{
				// Service creation and each lookup are blocked on with Result, so their failures
				// arrive as AggregateException in the handler below.
				using (AnalyticsService service = CreateGoogleAnalyticsService(cancellationToken).Result)
				{
					switch (type)
					{
						case MetadataType.Account:
							result = GetAccountsAsync(service, cancellationToken).Result;
							break;
						case MetadataType.Property:
							result = GetPropertiesAsync(service, restrictions, cancellationToken).Result;
							break;
						case MetadataType.View:
							result = GetViewsAsync(service, restrictions, cancellationToken).Result;
							break;
						case MetadataType.Column:
							result = GetColumnsAsync(service, restrictions, cancellationToken).Result;
							break;
						case MetadataType.Segment:
							result = GetSegmentsAsync(service, cancellationToken).Result;
							break;
					}
				}
				
				stopWatch.Stop();
				Logger.DebugFormat(CultureInfo.InvariantCulture, "GetMetadata for {0} type completed in {1} ms.", type, stopWatch.ElapsedMilliseconds);

				return null;
			}
			catch (AggregateException ex)
			{
				// Once cancellation is requested, any failure is rethrown as cancellation instead
				// of being turned into a method error.
				if (cancellationToken.IsCancellationRequested)
				{
					throw new OperationCanceledException("Operation was canceled", ex);
				}

				Logger.Error(string.Format(CultureInfo.InvariantCulture, "Failed to get metadata for {0} type.", type), ex.InnerException);
				// CreateError maps Google API failures to login errors and web failures to host
				// errors.
				return CreateError(ex.InnerException);
			}
			catch (GoogleApiException ex)
			{
				Logger.Error(string.Format(CultureInfo.InvariantCulture, "Failed to get metadata for {0} type.", type), ex);
				return CreateError(ex);
			}
			catch (DataAdapterMethodException dame)
			{
				return dame.Error;
			}
		}

		/// <summary>
		/// Add requested table to schema.
		/// </summary>
		/// <param name="mutableDataSchema">Current schema.</param>
		/// <param name="accountId">Account to use.</param>
		/// <param name="propertyId">Property to use.</param>
		/// <param name="viewId">View to use.</param>
		/// <param name="segmentId">Segment to use, null if none.</param>
		/// <param name="name">Table name.</param>
		/// <param name="displayName">Table display.</param>
		/// <param name="columnNames">Names of columns (will be included if exists in schema for table).</param>
		/// <param name="columnRenames">New Names of columns, empty string for unchanged.</param>
		/// <param name="segmentName">Name of segment to use, null if none.</param>
		/// <param name="segmentDefinition">Definition of segment to use, null if none.</param>
		/// <param name="dateRangeKind">Kind of date range to use.</param>
		/// <param name="dateRangeStart">Date range start.</param>
		/// <param name="dateRangeEnd">Date range end.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		internal async Task AddTableToSchemaAsync(MutableDataSchema mutableDataSchema, string accountId, string propertyId, string viewId, string name, string displayName, IEnumerable<string> columnNames, IEnumerable<string> columnRenames, string segmentId, string segmentName, string segmentDefinition, DateRangeKind dateRangeKind, DateTime dateRangeStart, DateTime dateRangeEnd, CancellationToken cancellationToken)
		{
			// Add all columns to fullTableSchema.
			MutableDataTableSchema fullTableSchema = new MutableDataTableSchema(null, null);
			// All columns available for the view are loaded into a scratch schema first, and only
			// the requested names are then copied into the real table.
			using (AnalyticsService service = await this.CreateGoogleAnalyticsService(cancellationToken).ConfigureAwait(false))
			{
				await AddColumnsToTableAsync(fullTableSchema, service, accountId, propertyId, viewId, cancellationToken).ConfigureAwait(false);
			}

			// Add actual schema for table.
			MutableDataTableSchema schema = mutableDataSchema.AddTable(name, displayName);

			// Google Analytics columns does not support relations.
			schema.Attributes.Add("SupportsRelations", bool.FalseString);

			schema.Attributes.Add(AccountIdAttributeName, accountId);
			schema.Attributes.Add(WebPropertyIdAttributeName, propertyId);
			schema.Attributes.Add(ViewIdAttributeName, viewId);
			// Segment id, name and definition may be null when no segment is used;
			// GetUpdatedSchemaAsync reads all three back.
			schema.Attributes.Add(SegmentIdAttributeName, segmentId);
			schema.Attributes.Add(SegmentNameAttributeName, segmentName);
			schema.Attributes.Add(SegmentDefinitionAttributeName, segmentDefinition);
			schema.Attributes.Add(DateRangeKindAttributeName, dateRangeKind.ToString());
			// Dates are stored in invariant yyyy-MM-dd form so GetUpdatedSchemaAsync can parse
			// them back with the invariant culture.
			schema.Attributes.Add(DateRangeStartAttributeName, dateRangeStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			schema.Attributes.Add(DateRangeEndAttributeName, dateRangeEnd.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

			// Only prompted ranges require the date range parameter at query time.
			if (dateRangeKind == DateRangeKind.Prompt)
			{
				schema.AddNamedParameter(DateRangeParameterName, DataValueType.Date, null).IsRequired = true;
			}

			// Zip pairs names with renames by position and stops at the shorter sequence; a null
			// rename keeps the column's default display name.
			foreach (var val in columnNames.Zip(columnRenames, (a, b) => new { Name = a, Rename = b }))
			{
				// Requested columns that no longer exist for the view are dropped silently.
				if (fullTableSchema.Columns.Contains(val.Name))
				{
					MutableDataColumnSchema column = fullTableSchema.Columns[val.Name];
					if (val.Rename != null)
					{
						column.DisplayName = val.Rename;
						column.Attributes.Add(ColumnRenameAttributeName, val.Rename);
					}

					schema.Columns.Add(column);
				}
			}
		}

		/// <summary>
		/// Execute Sql query.
		/// </summary>
		/// <param name="query">Query object.</param>
		/// <param name="schema">Schema object.</param>
		/// <param name="resultWriter">Native query result.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <param name="logContext">Log context.</param>
		/// <returns>Method error (null if no error).</returns>
		protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
		{
			try
			{
				// Blocking inside the tracker delegate surfaces failures as AggregateException,
				// which is unwrapped below.
				return this.ExecuteQueryAsync(query, schema, resultWriter, logContext, cancellationToken);
			}
			catch (AggregateException ex)
			{
				// A failure after cancellation is reported as cancellation, whatever the inner
				// exception was.
				if (cancellationToken.IsCancellationRequested)
				{
					throw new OperationCanceledException("Operation was canceled", ex);
				}

				if (Logger.IsErrorEnabled)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query: '{0}'", query), ex);
				}

				// A DataAdapterMethodException already carries a prepared error, which is returned
				// unchanged instead of becoming a generic external error.
				if (ex.InnerException is DataAdapterMethodException runtimeException)
				{
					return runtimeException.Error;
				}

				return DataAdapterMethodError.CreateUnknownExternalError(ex.InnerException?.Message ?? string.Empty);
			}
		}

		/// <summary>
		/// Format an Sql query for Google Analytics and run it through the native query tracker.
		/// </summary>
		/// <param name="query">Query object.</param>
		/// <param name="schema">Schema object.</param>
		/// <param name="resultWriter">Writer where the result should be retrieved.</param>
		/// <param name="logContext">Log context.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>Method error (null if no error).</returns>
		private DataAdapterMethodError ExecuteQueryAsync(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken)
		{
			GoogleAnalyticsQuery context = GoogleAnalyticsFormatter.FormatQuery(query, schema.DataSchema);
			// Start dates before 2005 are rejected here with a known runtime error before any
			// service call is made.
			if (context.StartDate.Year < 2005)
			{
				Logger.DebugFormat("Invalid date range: {0} - {1} (before 2005-01-01)", context.StartDate, context.EndDate);
				return DataAdapterMethodError.CreateKnownRuntimeError(Resources.DateRangeBefore2005);
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Running GoogleAnalytics query: {0}", query);
			}

			// This string is only the text shown to the query tracker; the actual request is built
			// separately from the same context in the fetch loop.
			string queryString = string.Format(
				CultureInfo.InvariantCulture,
				"ga:{0} [{1}, {2}] Metrics={{{3}}} Dimensions={{{4}}} Segment={5} TopClause={6}",
				context.ViewId,
				context.StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
				context.EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
				string.Join(",", context.Metrics),
				string.Join(",", context.Dimensions),
				context.Segment,
				context.TopClause);

			ReadOnlyAttributes dataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>
			{
				["ViewId"] = context.ViewId,
				["Username"] = this.credentials != null ? this.credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName()
			});

			// Maps the tracker's generic key names to the keys used in dataSourceInfo above.
			ReadOnlyAttributes knownKeyLookup = new ReadOnlyAttributes(new Dictionary<string, string>
			{
				["DatabaseUser"] = "Username",
				["Database"] = "ViewId"
			});

			QueryExecutionInfo executionInfo = new MutableQueryExecutionInfo
			{
				QueryString = queryString,
				DataSourceType = GoogleAnalyticsFactory.TypeIdSingleton,
				DataSourceInfo = dataSourceInfo,
				KnownKeyLookup = knownKeyLookup,
				LogContext = new ReadOnlyAttributes(logContext)
			}.AsImmutable();

			// The tracker runs the delegate and records diagnostics; the delegate blocks on the
			// async fetch, so exceptions reach the caller wrapped in an AggregateException.
			return this.ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(
				executionInfo,
				executionDiagnostics => this.ExecuteQueryAsync(context, resultWriter, executionDiagnostics, cancellationToken).Result,
				cancellationToken);
		}

		/// <summary>
		/// Execute an Sql query in Google Analytics.
		/// </summary>
		/// <param name="context">Google Analytics query context.</param>
		/// <param name="resultWriter">Writer where the result should be retrieved.</param>
		/// <param name="executionDiagnostics">Execution diagnostics to report back.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>Method error (null if no error).</returns>
		private async Task<DataAdapterMethodError> ExecuteQueryAsync(GoogleAnalyticsQuery context, QueryResultWriter resultWriter, NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
		{
			Stopwatch stopWatch = Stopwatch.StartNew();

			SbdfTableWriter writer = resultWriter.AcquireSbdfTableWriter(context.SbdfTableMetadata);
			List<Action<string>> valueWriters = CreateValueWriters(writer, context.DataValueTypes);
			int records = 0;

			using (AnalyticsService service = await this.CreateGoogleAnalyticsService(cancellationToken).ConfigureAwait(false))
			{
				GaData result;

				do
				{
					// Each iteration fetches one page; the loop ends when the rows written equal
					// the service's reported total or the requested top count, so both counters
					// must advance only by rows actually written.
					DataResource.GaResource.GetRequest request = service.Data.Ga.Get("ga:" + context.ViewId, context.StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), context.EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), string.Join(",", context.Metrics));

					request.Dimensions = string.Join(",", context.Dimensions);
					request.Segment = context.Segment;

					// Set max results, consider each call will take up to maxResults off the query.TopClause value.
					request.MaxResults = context.TopClause == null ? RowsPerCall : context.TopClause - records;

					// Set the start index ('page' to retrieve on each call) to grab - note this is 1-based.
					request.StartIndex = records + 1;

					result = await request.SetQuotaUser().ExecuteAsync(cancellationToken).ConfigureAwait(false);

					if (result.Rows != null)
					{
						foreach (IList<string> row in result.Rows)
						{
							for (int i = 0; i < valueWriters.Count; i++)
							{
								// ColumnPositions maps each output column to its index in the
								// returned row, so the writer order can differ from the order the
								// service returns columns.
								int originalColumnPosition = context.ColumnPositions[i];
								string value = row[originalColumnPosition];
								// A missing value or the literal "(not set)" becomes an invalid
								// cell rather than being parsed, so typed writers never see these
								// markers.
								if (value == null || value == "(not set)")
								{
									writer.AddValue(StdfValueType.Int.InvalidValue);
								}
								else
								{
									valueWriters[i](value);
								}
							}

							// Cancellation is checked once per row, after all of its values are
							// written, so a row is never left half written.
							cancellationToken.ThrowIfCancellationRequested();
							records++;
						}
					}
				}
				while (records != result.TotalResults && records != context.TopClause);
			}

			// The writer is disposed only after every page is read; an exception before this point
			// leaves it undisposed here.
			writer.Dispose();

			stopWatch.Stop();

			executionDiagnostics.NumberOfColumns = valueWriters.Count;
			executionDiagnostics.RecordsReturned = records;

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "GoogleAnalytics query completed in {0} ms. Retrieved {1} columns and {2} items.", stopWatch.ElapsedMilliseconds, valueWriters.Count, records);
			}

			return null;
		}

		/// <summary>
		/// Updates the schema for the table the DataAdapter connects to.
		/// </summary>
		/// <param name="cancellationToken">Cancellation support.</param>
		/// <param name="adapterDataModeling">The model / schema to update.</param>
		/// <param name="adapterSchema">The new schema.</param>
		/// <returns>Method error (null if no error).</returns>
		protected override DataAdapterMethodError GetUpdatedSchemaCore(CancellationToken cancellationToken, AdapterDataModeling adapterDataModeling, out AdapterDataSchema adapterSchema)
		{
			try
			{
				MutableDataSchema mutableSchema = new MutableDataSchema();
				// Refreshing rebuilds every table into a new schema from the attributes stored on
				// the old one.
				this.GetUpdatedSchemaAsync(adapterDataModeling.AdapterDataSchema.DataSchema, mutableSchema, cancellationToken).Wait(cancellationToken);

				adapterSchema = new AdapterDataSchema(mutableSchema.AsImmutable());
				return null;
			}
			catch (AggregateException ex)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					throw new OperationCanceledException("Operation was canceled", ex);
				}

				// Only the inner exception is logged and reported; any other inner exceptions of
				// the aggregate are ignored.
				Logger.Error("Cannot update schema", ex.InnerException);

				adapterSchema = null;

				return DataAdapterMethodError.CreateUnknownExternalError(ex.InnerException?.Message ?? string.Empty);
			}
		}


		/// <summary>
		/// Get an Google Analytics service instance.
		/// </summary>
		/// <param name="credential">The Google user credentials to be used.</param>
		/// <returns>Google Analytics service.</returns>
		private static AnalyticsService CreateGoogleAnalyticsService(GoogleUserCredential credential)
		{
			return new AnalyticsService(new BaseClientService.Initializer
			{
				HttpClientInitializer = credential.UserCredential,
				ApplicationName = "Elteno"
			});
		}

		/// <summary>
		/// Create the proper error of the exception.
		/// </summary>
		/// <param name="exception">The exception to convert.</param>
		/// <returns>Method error with error message.</returns>
		private static DataAdapterMethodError CreateError(Exception exception)
		{
			if (exception is GoogleApiException googleException)
			{
				// Every Google API exception is reported as a login error, even when the cause is
				// not authentication.
				return DataAdapterMethodError.CreateConnectionLoginError(googleException.Message);
			}

			if (exception is System.Net.WebException webException)
			{
				return DataAdapterMethodError.CreateConnectionHostError(webException.Message);
			}

			return DataAdapterMethodError.CreateUnknownExternalError(exception.Message);
		}

		/// <summary>
		/// Get list of accounts.
		/// </summary>
		/// <param name="service">The analytics service to use.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>List of accounts, item1 is the key field (value placed in queries) and item2 is the value field (friendly string displayed in combo box).</returns>
		private static async Task<List<object>> GetAccountsAsync(AnalyticsService service, CancellationToken cancellationToken)
		{
			Logger.Debug("Running AnalyticsService List Accounts");
			Accounts acc = await service.Management.Accounts.List().SetQuotaUser().ExecuteAsync(cancellationToken).ConfigureAwait(false);
			return acc.Items.OrderBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase).Select(a => new { Key = a.Id, Value = a.Name }).ToList<object>();
		}

		/// <summary>
		/// Get list of views given a one to three restriction parts.
		/// </summary>
		/// <param name="service">The analytics service to use.</param>
		/// <param name="restrictions">0 to 3 restrictions, layout: AccountId, WebPropertyId, ProfileId.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>List of views grouped by webpropertyid, item1 is the key field (value placed in queries) and item2 is the value field (friendly string displayed in combo box), item3 is webpropertyid.</returns>
		private static async Task<List<object>> GetViewsAsync(AnalyticsService service, string[] restrictions, CancellationToken cancellationToken)
		{
			// No restriction means all accounts and properties; one restriction means all
			// properties of that account. Only the first two entries are passed to the service.
			if (restrictions == null || restrictions.Length < 1)
			{
				// default to query all views in all accounts and properties.
				restrictions = new[] { "~all", "~all" };
			}
			else if (restrictions.Length == 1)
			{
				// default to query all views in all properties.
				restrictions = new[] { restrictions[0], "~all" };
			}

			Logger.Debug("Running AnalyticsService List Profiles");
			Profiles results = await service.Management.Profiles.List(restrictions[0], restrictions[1]).SetQuotaUser().ExecuteAsync(cancellationToken).ConfigureAwait(false);
			// Views are sorted by name, then grouped by property id; each group keeps that order.
			return results.Items.OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase).ToLookup(p => p.WebPropertyId, p => new { Key = p.Id, Value = p.Name, Property = p.WebPropertyId }).ToList<object>();
		}

		/// <summary>
		/// Get list of webproperties given a zero to one restriction parts.
		/// </summary>
		/// <param name="service">The analytics service to use.</param>
		/// <param name="restrictions">0 or 1 restrictions, layout: AccountId.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>List of properties grouped by accountid, item1 is the key field (value placed in queries) and item2 is the value field (friendly string displayed in combo box), item3 is accountid.</returns>
		private static async Task<List<object>> GetPropertiesAsync(AnalyticsService service, string[] restrictions, CancellationToken cancellationToken)
		{
			if (restrictions == null || restrictions.Length < 1)
			{
				// default to query all properties in all accounts.
				restrictions = new[] { "~all" };
			}

			Logger.Debug("Running AnalyticsService List Properties");
			Webproperties results = await service.Management.Webproperties.List(restrictions[0]).SetQuotaUser().ExecuteAsync(cancellationToken).ConfigureAwait(false);
			// Properties are sorted by name, then grouped by account id.
			return results.Items.OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase).ToLookup(p => p.AccountId, p => new { Key = p.Id, Value = p.Name, Account = p.AccountId }).ToList<object>();
		}

		/// <summary>
		/// Get list of segments.
		/// </summary>
		/// <param name="service">The analytics service to use.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>List of segments, item1 is the key field (value placed in queries) and item2 is the value field (friendly string displayed in combo box).</returns>
		private static async Task<List<object>> GetSegmentsAsync(AnalyticsService service, CancellationToken cancellationToken)
		{
			Logger.Debug("Running AnalyticsService List Segments");
			Segments result = await service.Management.Segments.List().SetQuotaUser().ExecuteAsync(cancellationToken).ConfigureAwait(false);
			return result.Items.Select(p => new { Key = p.Id, Value = p.Name, Segment = p.Type, Definition = p.Definition }).ToList<object>();
		}

		/// <summary>
		/// Get list of columns.
		/// </summary>
		/// <param name="service">The analytics service to use.</param>
		/// <param name="restrictions">Restrictions, three strings must be supplied in order account, web property and profile/view.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>List of columns: key field (value placed in queries), display string, template name, description, category and metric/dimension.</returns>
		private static async Task<List<object>> GetColumnsAsync(AnalyticsService service, string[] restrictions, CancellationToken cancellationToken)
		{
			Logger.Debug("Running AnalyticsService List Columns");

			MutableDataTableSchema tableSchema = new MutableDataTableSchema(null, null);
			// Exactly three restrictions are required here: account, web property and view, in
			// that order.
			await AddColumnsToTableAsync(tableSchema, service, restrictions[0], restrictions[1], restrictions[2], cancellationToken).ConfigureAwait(false);
			
			// The description, category and type attributes are always added by AddColumnToTable,
			// so indexing them directly here does not miss.
			return tableSchema.Columns.Select<MutableDataColumnSchema, object>
			(
				c => new
				{ 
					Key = c.Name, 
					Value = c.DisplayName,
					Template = GetColumnTemplateName(c),
					Description = c.Attributes["Description"],
					Category = c.Attributes[ColumnCategoryAttributeName],
					Segment = c.Attributes[ColumnTypeAttributeName]
				}
			).ToList<object>();
		}

		/// <summary>
		/// Get template name for this column.
		/// </summary>
		/// <param name="column">Column schema.</param>
		/// <returns>Null if no template or non-templated column, e.g. 'ga:goalXXValue' in case of templated column.</returns>
		private static string GetColumnTemplateName(MutableDataColumnSchema column)
		{
			if (!column.Attributes.TryGetValue(TemplateNameAttributeName, out string templateName))
			{
				return null;
			}

			return templateName;
		}

		/// <summary>
		/// Retrieve schema (columns) for the given account/property/view.
		/// </summary>
		/// <param name="tableSchema">Table schema to add to.</param>
		/// <param name="service">AnalyticsService instance to use.</param>
		/// <param name="accountId">Account id.</param>
		/// <param name="webPropertyId">Property id.</param>
		/// <param name="viewId">View id.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		private static async Task AddColumnsToTableAsync(MutableDataTableSchema tableSchema, AnalyticsService service, string accountId, string webPropertyId, string viewId, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Get results.
			Google.Apis.Analytics.v3.Data.Columns commonColumns = await service.Metadata.Columns.List("ga").SetQuotaUser().ExecuteAsync(cancellationToken).ConfigureAwait(false);
			CustomDimensions customDimensions = await service.Management.CustomDimensions.List(accountId, webPropertyId).SetQuotaUser().ExecuteAsync(cancellationToken).ConfigureAwait(false);
			CustomMetrics customMetrics = await service.Management.CustomMetrics.List(accountId, webPropertyId).SetQuotaUser().ExecuteAsync(cancellationToken).ConfigureAwait(false);
			Goals goals = await service.Management.Goals.List(accountId, webPropertyId, viewId).SetQuotaUser().ExecuteAsync(cancellationToken).ConfigureAwait(false);

			// Exclude deprecated, sort by attributes["type"].
			foreach (Column column in commonColumns.Items.Where(c => !IsDeprecatedColumn(c)).OrderByDescending(c => c.Attributes["type"]))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// METRIC or DIMENSION.
				bool isMetric = column.Attributes["type"] == "METRIC";

				// Add and expand templated (XX) columns.
				if (column.Attributes.ContainsKey("minTemplateIndex"))
				{
					switch (column.Id)
					{
						case "ga:metricXX":
							// Implicit metricXX columns.
							foreach (CustomMetric cm in customMetrics.Items.Where(m => m.Active ?? true))
							{
								AddColumnToTable(tableSchema, cm.Id, cm.Name, cm.Type, column.Attributes["group"], column.Attributes["description"], isMetric, column.Id);
							}
							break;

						case "ga:dimensionXX":
							// Implicit dimensionXX columns.
							foreach (CustomDimension cd in customDimensions.Items.Where(m => m.Active ?? true))
							{
								// Custom dimensions are always typed as STRING and take the group
								// and description of the template.
								AddColumnToTable(tableSchema, cd.Id, cd.Name, "STRING", column.Attributes["group"], column.Attributes["description"], isMetric, column.Id);
							}
							break;

						case "ga:goalXXValue":
						case "ga:goalXXStarts":
						case "ga:goalXXCompletions":
						case "ga:goalXXAbandonRate":
						case "ga:goalXXConversionRate":
						case "ga:goalXXAbandons":
						case "ga:searchGoalXXConversionRate":
							// Implicit goalXX columns.
							foreach (Goal goal in goals.Items.Where(g => g.Active ?? true))
							{
								// For goal 3, "ga:goalXXValue" becomes "ga:goal3Value" and its UI
								// name is changed the same way.
								string goalId = goal.Id.ToString(CultureInfo.InvariantCulture);
								AddColumnToTable(
									tableSchema,
									column.Id.ReplaceOrdinal("XX", goalId),
									column.Attributes["uiName"].ReplaceOrdinal("XX", goalId),
									column.Attributes["dataType"],
									column.Attributes["group"],
									column.Attributes["description"],
									isMetric, column.Id);
							}
							break;
						default:
							// XX columns in the advertised template index range.
							int minTemplateIndex = int.Parse(column.Attributes["minTemplateIndex"], CultureInfo.InvariantCulture);
							int maxTemplateIndex = int.Parse(column.Attributes["maxTemplateIndex"], CultureInfo.InvariantCulture);
							for (int i = minTemplateIndex; i <= maxTemplateIndex; i++)
							{
								string postfix = i.ToString(CultureInfo.InvariantCulture);
								AddColumnToTable(
									tableSchema,
									column.Id.ReplaceOrdinal("XX", postfix),
									column.Attributes["uiName"].ReplaceOrdinal("XX", postfix),
									column.Attributes["dataType"],
									column.Attributes["group"],
									column.Attributes["description"],
									isMetric, column.Id);
							}
							break;
					}
				}
				else
				{
					// Non-templated column, add.
					AddColumnToTable(tableSchema,
						column.Id,
						column.Attributes["uiName"],
						column.Attributes["dataType"],
						column.Attributes["group"],
						column.Attributes["description"],
						isMetric, null);
				}
			}
		}

		/// <summary>
		/// Retrieve DataValueType overrides.
		/// </summary>
		/// <returns>Dictionary of data type per column, only columns with different type then the one retrieved from the meta data service.</returns>
		private static IReadOnlyDictionary<string, DataValueType> GetColumnTypeOverrides()
		{
			// Original type is defined by metadata service in ExternalDataType, the returned results from data service isn't always consistent in those values.
			Dictionary<string, DataValueType> result = new Dictionary<string, DataValueType>
			{
				{ "ga:adQueryWordCount", DataValueType.Int },
				{ "ga:date", DataValueType.Date },
				{ "ga:dateHour", DataValueType.Int },
				{ "ga:day", DataValueType.Int },
				{ "ga:dayOfWeek", DataValueType.Int },
				{ "ga:daysSinceLastSession", DataValueType.Int },
				{ "ga:daysToTransaction", DataValueType.Int },
				{ "ga:hour", DataValueType.Int },
				{ "ga:internalPromotionPosition", DataValueType.Int },
				{ "ga:isoWeek", DataValueType.Int },
				{ "ga:isoYear", DataValueType.Int },
				{ "ga:isoYearIsoWeek", DataValueType.Int },
				{ "ga:latitude", DataValueType.Double },
				{ "ga:longitude", DataValueType.Double },
				{ "ga:minute", DataValueType.Int },
				{ "ga:month", DataValueType.Int },
				{ "ga:nthDay", DataValueType.Int },
				{ "ga:nthHour", DataValueType.Int },
				{ "ga:nthMinute", DataValueType.Int },
				{ "ga:nthMonth", DataValueType.Int },
				{ "ga:nthWeek", DataValueType.Int },
				{ "ga:pageDepth", DataValueType.Int },
				{ "ga:productListPosition", DataValueType.Int },
				{ "ga:screenDepth", DataValueType.Int },
				{ "ga:sessionCount", DataValueType.Int },
				{ "ga:sessionDurationBucket", DataValueType.Int },
				{ "ga:sessionsToTransaction", DataValueType.Int },
				{ "ga:week", DataValueType.Int },
				{ "ga:year", DataValueType.Int },
				{ "ga:yearMonth", DataValueType.Int },
				{ "ga:yearWeek", DataValueType.Int },
			};
			return result;
		}

		/// <summary>
		/// Retrieve extra attributes to add to table columns.
		/// </summary>
		/// <returns>Dictionary of extra attributes per column.</returns>
		private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> GetColumnExtraAttributes()
		{
			// Rows are grouped by column into one attribute dictionary each; a duplicate key for
			// the same column would throw while the static field is initialised.
			var result = (new[]
				{
					new { column = "ga:continent", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:subContinent", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:country", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:region", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:metro", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:city", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:latitude", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:longitude", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:networkDomain", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:networkLocation", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:cityId", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:countryIsoCode", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:regionId", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:regionIsoCode", key = "EltenoDefaultCategory", value = "Location" },
					new { column = "ga:subContinentCode", key = "EltenoDefaultCategory", value = "Location" },

					new { column = "ga:date", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:year", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:month", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:week", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:day", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:hour", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:minute", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:nthMonth", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:nthWeek", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:nthDay", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:nthMinute", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:dayOfWeek", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:dayOfWeekName", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:dateHour", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:yearMonth", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:yearWeek", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:isoWeek", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:isoYear", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:isoYearIsoWeek", key = "EltenoDefaultCategory", value = "Time" },
					new { column = "ga:nthHour", key = "EltenoDefaultCategory", value = "Time" },

					//// Location hierarchy: ga:country -> ga:region -> ga:city
					new { column = "ga:country", key = "GeocodingHierarchyName", value = "World" },
					new { column = "ga:country", key = "GeocodingType", value = "Country" },
					new { column = "ga:country", key = "GeocodingRepresentation", value = "en" },
					new { column = "ga:countryIsoCode", key = "GeocodingHierarchyName", value = "World" },
					new { column = "ga:countryIsoCode", key = "GeocodingType", value = "Country" },
					new { column = "ga:countryIsoCode", key = "GeocodingRepresentation", value = "ISO 3166-1 alpha-2" },
					new { column = "ga:city", key = "GeocodingHierarchyName", value = "World" },
					new { column = "ga:city", key = "GeocodingType", value = "City" },
					new { column = "ga:city", key = "GeocodingRepresentation", value = "local name" },

				}).GroupBy(t => t.column, t => new { key = t.key, value = t.value }).ToDictionary(g => g.Key, g => (IReadOnlyDictionary<string, string>)g.ToDictionary(t => t.key, t => t.value));

			return result;
		}

		/// <summary>
		/// Compare function used to detect if row is deprecated.
		/// </summary>
		/// <param name="column">Column to check.</param>
		/// <returns>True if deprecated.</returns>
		private static bool IsDeprecatedColumn(Column column)
		{
			// A column counts as deprecated when its status attribute contains "DEPRECATED"; a
			// column with no status is kept.
			if (column.Attributes.TryGetValue("status", out string value))
			{
				return value.ContainsOrdinal("DEPRECATED");
			}
			return false;
		}

		/// <summary>
		/// Add column to schema (and possible overrides too).
		/// </summary>
		/// <param name="tableSchema">Table schema to populate.</param>
		/// <param name="name">Column key (ga:foo).</param>
		/// <param name="displayName">Column display name.</param>
		/// <param name="dataType">Data type (CURRENCY, FLOAT, INTEGER, etc).</param>
		/// <param name="category">Category of column (user, browser, page, etc).</param>
		/// <param name="description">Column description.</param>
		/// <param name="isMetric">Is column a metric?. Otherwise is dimension.</param>
		/// <param name="templateName">Template name used to produce column, e.g ga:goalXXValue.</param>
		private static void AddColumnToTable(MutableDataTableSchema tableSchema, string name, string displayName, string dataType, string category, string description, bool isMetric, string templateName)
		{
			// Retrieve type.
			DataValueType type;
			// The override table is checked before the service's data type; unknown data types
			// fall back to String.
			if (!ColumnTypeOverrides.TryGetValue(name, out type))
			{
				switch (dataType)
				{
					case "CURRENCY": type = DataValueType.Decimal; break;
					case "FLOAT": type = DataValueType.Double; break;
					case "INTEGER": type = DataValueType.Long; break;
					case "PERCENT": type = DataValueType.Double; break;
					case "TIME": type = DataValueType.TimeSpan; break;
					default: type = DataValueType.String; break;
				}
			}

			// AddColumn receives every expanded name, so two sources producing the same name would
			// collide in the schema.
			MutableDataColumnSchema column = tableSchema.AddColumn(name, type);
			column.DisplayName = displayName;
			column.Attributes.Add("ExternalDataType", dataType);
			column.Attributes.Add(ColumnTypeAttributeName, isMetric ? "M" : "D");
			column.Attributes.Add(ColumnCategoryAttributeName, category);
			column.Attributes.Add("Description", description);

			// Google Analytics columns does not support DOD filters.
			column.Attributes.Add("SupportsDataOnDemandFilter", bool.FalseString);

			// Save template name.
			if (templateName != null)
			{
				column.Attributes.Add(TemplateNameAttributeName, templateName);
			}

			// Override EltenoDefaultCategory for dimensions, so they show up in default visualisations.
			// This would have been better to retrieve from data service, but API doesn't supply any such data.
			if (!isMetric)
			{
				column.Attributes["EltenoDefaultCategory"] = "Categories";
			}

			// Additional attributes like Location hierarchy.
			IReadOnlyDictionary<string, string> ext;
			if (ColumnExtraAttributes.TryGetValue(name, out ext))
			{
				foreach (var entry in ext)
				{
					// Indexer assignment lets these values overwrite attributes set earlier for
					// the same key.
					column.Attributes[entry.Key] = entry.Value;
				}
			}
		}

		/// <summary>
		/// Create value writers for given writer and types.
		/// </summary>
		/// <param name="writer">The writer to create writers for.</param>
		/// <param name="types">The types of columns the writer should support.</param>
		/// <returns>List of writer actions per column (indexed by column number).</returns>
		private static List<Action<string>> CreateValueWriters(SbdfTableWriter writer, IEnumerable<DataValueType> types)
		{
			return types.Select(type => CreateValueWriter(writer, type)).ToList();
		}

		/// <summary>
		/// Create a specific value writer mapping dependent on data type.
		/// </summary>
		/// <param name="writer">The writer to create writer action for.</param>
		/// <param name="type">Data type for a column.</param>
		/// <returns>Method taking a string value, converts to type and passes on to writer.</returns>
		private static Action<string> CreateValueWriter(SbdfTableWriter writer, DataValueType type)
		{
			// Each writer parses with the invariant culture and writes "(other)" as an invalid
			// cell; any other value that cannot be parsed throws.
			switch (type.TypeName)
			{
				case "Date":
					// Dates arrive as yyyyMMdd, for example "20240131".
					return value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : (object)DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture));

				case "Decimal":
					return value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : (object)decimal.Parse(value, CultureInfo.InvariantCulture));

				case "Double":
					return value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : (object)double.Parse(value, CultureInfo.InvariantCulture));

				case "Integer":
					return value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : (object)int.Parse(value, CultureInfo.InvariantCulture));

				case "Long":
					return value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : (object)long.Parse(value, CultureInfo.InvariantCulture));

				case "TimeSpan":
					// Durations arrive as seconds, so "90.5" becomes 1 minute 30.5 seconds.
					return value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : (object)TimeSpan.FromSeconds(double.Parse(value, CultureInfo.InvariantCulture)));

				default:
					// String value type and all other types are passed on as string to the SbdfTableWriter.
					return writer.AddValue;
			}
		}

		/// <summary>
		/// Get an Google Analytics service instance.
		/// </summary>
		/// <param name="ct">Cancellation token.</param>
		/// <returns>Google analytics service.</returns>
		private async Task<AnalyticsService> CreateGoogleAnalyticsService(CancellationToken ct)
		{
			// The stored password field holds the token used to obtain Google credentials; a new
			// broker is created on every call.
			GoogleUserCredential googleUserCredential = await new GoogleAuthorizationBroker(this.googleClientSettings)
				.GetCredentialsFromTokenAsync(this.credentials.Password, ct)
				.ConfigureAwait(false);
			ct.ThrowIfCancellationRequested();

			return CreateGoogleAnalyticsService(googleUserCredential);
		}

		/// <summary>
		/// Update schema for native table (content model builder usage).
		/// </summary>
		/// <param name="oldSchema">Existing schema.</param>
		/// <param name="newSchema">New schema.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		private async Task GetUpdatedSchemaAsync(DataSchema oldSchema, MutableDataSchema newSchema, CancellationToken cancellationToken)
		{
			foreach (DataTableSchema table in oldSchema.Tables)
			{
				// Retrieve new column names for table, insert null if no rename
				string accountId = table.Attributes[AccountIdAttributeName];
				string propertyId = table.Attributes[WebPropertyIdAttributeName];
				string viewId = table.Attributes[ViewIdAttributeName];

				IEnumerable<string> columnNames = table.Columns.Select(c => c.Name);
				IEnumerable<string> columnRenames = table.Columns.Select(c => c.Attributes.TryGetValue(ColumnRenameAttributeName, out string value) ? value : null);

				// Retrieve new segment info (or old).
				Segments segments;
				// Segments are listed again for every table, with a new service each time.
				using (AnalyticsService service = await this.CreateGoogleAnalyticsService(cancellationToken).ConfigureAwait(false))
				{
					segments = await service.Management.Segments.List().SetQuotaUser().ExecuteAsync(cancellationToken).ConfigureAwait(false);
				}

				string segmentId = table.Attributes[SegmentIdAttributeName];
				// When a segment id is no longer listed, the name and definition saved on the
				// table are used instead; duplicate ids would make SingleOrDefault throw.
				Segment foundSegment = segments.Items.SingleOrDefault(seg => seg.Id == segmentId);
				if (foundSegment == null)
				{
					foundSegment = new Segment { Id = segmentId, Name = table.Attributes[SegmentNameAttributeName], Definition = table.Attributes[SegmentDefinitionAttributeName] };
				}

				// Retrieve date range.
				DateRangeKind dateRangeKind = (DateRangeKind)Enum.Parse(typeof(DateRangeKind), table.Attributes[DateRangeKindAttributeName]);
				DateTime dateRangeStart = DateTime.Parse(table.Attributes[DateRangeStartAttributeName], CultureInfo.InvariantCulture);
				DateTime dateRangeEnd = DateTime.Parse(table.Attributes[DateRangeEndAttributeName], CultureInfo.InvariantCulture);

				// Table might throw exceptions (for example restricted tables requires payments):
				try
				{
					await this.AddTableToSchemaAsync(newSchema, accountId, propertyId, viewId, table.Name, table.DisplayName, columnNames, columnRenames, foundSegment.Id, foundSegment.Name, foundSegment.Definition, dateRangeKind, dateRangeStart, dateRangeEnd, cancellationToken).ConfigureAwait(false);
				}
				catch (GoogleApiException ex)
				{
					// A table the user is forbidden to read (403) is left out of the new schema;
					// any other API failure aborts the whole refresh.
					if (ex.Error.Code == 403)
					{
						// Forbidden, skip.
						Logger.WarnFormat("Error 403 ({0}) when adding table '{1}' to the schema. Proceeding without the table.", ex.Error.Message, table.DisplayName);
						continue;
					}

					throw;
				}
			}
		}
	}
}
