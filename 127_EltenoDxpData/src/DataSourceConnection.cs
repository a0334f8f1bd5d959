using System;
using System.Collections.Generic;




using System.ComponentModel;
using System.IO.Compression;

using System.Web;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.AsyncImport;

using Elteno.Dxp.Data.Exceptions;
using static Elteno.Dxp.Framework.ApplicationModel.Progress;
using Elteno.Dxp.Data.Transformations;

using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// When a data source is connected using the <see cref="O:DataSource.ConnectWithDelayedPrompting"/> method, one or several instances of this class serve as the connection to the data source. 
	/// </summary>
	[ApiExtendable, ApiVersion("2.0")]
	public abstract class DataSourceConnection : IDisposable {
		private readonly IServiceProvider serviceProvider;
		private DataSource dataSource;
		private string connectedUserName;
		private bool userDependent;
		private bool hasPrompted;
		private bool hasUsedParameters;

		internal DataSourceConnection(DataSource dataSource, IServiceProvider serviceProvider, bool hasUsedParameters) {
			Robustness.ValidateArgumentNotNull("dataSource", dataSource);
			this.dataSource = dataSource;
			this.serviceProvider = serviceProvider;
			this.hasUsedParameters = hasUsedParameters;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataSourceConnection"/> class
		/// with the specified data source.
		/// </summary>
		/// <param name="dataSource">The data source.</param>
		/// <param name="serviceProvider">The service provider.</param>
		[ApiVersion("2.0")]
		protected DataSourceConnection(DataSource dataSource, IServiceProvider serviceProvider) : this(dataSource, serviceProvider, false) {
		}

		/// <summary>
		/// Determines whether the connection data source is user-dependent.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Connection data sources are user-dependent if some aspect of the imported data is associated with the user. 
		/// </para><para>
		/// This property is typically set by data source implementations that are executed on the server. If it is set to <see langword="true"/>, the server will
		/// avoid sharing the imported data with other users and keep the data only for the current user.
		/// </para>
		/// </remarks>
		public virtual bool HasUserDependentData {
			[ApiVersion("2.0")]
			get { return userDependent; }
			[ApiVersion("2.0")]
			set { userDependent = value; }
		}

		internal DataOrigin CustomDataSourceOrigin { get; set; }

		/// <summary>
		/// Gets the data source associated with this data source connection.
		/// </summary>
		public DataSource DataSource {
			[ApiVersion("2.0")]
			get { return dataSource; }
		}

		/// <summary>
		/// Gets the user name associated with this data source connection.
		/// </summary>
		/// <remarks>
		/// This property is set to the name of the current user unless it has been set explicitly. Some <see cref="PromptModel"/> implementations may
		/// also modify this value, notably the <see cref="DatabaseQueryPromptModel"/>.
		/// </remarks>
		public string ConnectedUserName {
			[ApiVersion("2.0")]
			get {
				// The name is resolved lazily from the current principal on first read and then
				// cached. HasConnectedUserName stays false until the getter or setter runs.
				if (connectedUserName == null) {
					connectedUserName = Elteno.Dxp.Services.EltenoPrincipal.Current.Identity.Name;
				}
				return connectedUserName;
			}
			[ApiVersion("2.0")]
			set { connectedUserName = value; }
		}

		/// <summary>
		/// Gets the service provider associated with this data source connection.
		/// </summary>
		public IServiceProvider ServiceProvider {
			[ApiVersion("2.0")]
			get { return serviceProvider; }
		}

		/// <summary>
		/// Gets the document title of the associated data source.
		/// </summary>
		public string DocumentTitle {
			[ApiVersion("2.0")]
			get { return dataSource.DocumentTitle; }
		}

		/// <summary>
		/// Gets a value indicating whether the associated data source is linkable.
		/// </summary>
		public bool IsLinkable {
			[ApiVersion("2.0")]
			get { return dataSource.IsLinkable; }
		}

		[DoNotUseOutsideAssembly]
		internal bool HasPrompted {
			get { return hasPrompted; }
		}

		[DoNotUseOutsideAssembly]
		internal bool HasUsedParameters {
			get { return hasUsedParameters; }
			set { hasUsedParameters = value; }
		}

		[DoNotUseOutsideAssembly]
		internal virtual bool HasCustomDataSource {
			get { return dataSource.IsCustomDataSource; }
		}

		[DoNotUseOutsideAssembly]
		internal bool HasConnectedUserName {
			get { return connectedUserName != null; }
		}

		[DoNotUseOutsideAssembly]
		internal virtual bool NeedsSingleThreadedAccess() {
			return DataSource.NeedsSingleThreadedAccess();
		}

		/// <summary>
		/// Creates a data source connection using specified query delegates.
		/// </summary>
		/// <param name="dataSource">The data source.</param>
		/// <param name="queryExecutor">The query that will be executed in <see cref="O:DataSourceConnection.ExecuteQuery"/>.</param>
		/// <param name="serviceProvider">The service provider.</param>
		/// <returns>The resulting connection.</returns>
		/// <remarks>
		/// <para>
		/// The query executor returns a <see cref="DataReader"/>, that is used to populate an internal <see cref="DataTable"/>. The schema of the data table is
		/// derived from the information provided by the data reader. For example, the type of each column is inferred from the <see cref="DataType"/> that <see cref="DataReader.GetColumnInfo"/>
		/// returns for each column.
		/// </para><para>
		/// <b>Important:</b><see cref="DataType.Binary"/> is regarded as containing raw text, and will be converted to a string when reading the data. If this is not suitable when returning binary data,
		/// for example when reading images from a database, this has to be handled in a custom way.
		/// </para>
		/// </remarks>
		[ApiVersion("2.0"), Obsolete("Use CreateConnection2() instead")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static DataSourceConnection CreateConnection(DataSource dataSource, QueryExecutor queryExecutor, IServiceProvider serviceProvider) {
			return new DefaultDataSourceConnection(dataSource, queryExecutor, serviceProvider);
		}

		/// <summary>
		/// Creates a data source connection using specified query delegates.
		/// </summary>
		/// <param name="dataSource">The data source.</param>
		/// <param name="queryExecutor2">The query that will be executed in <see cref="O:DataSourceConnection.ExecuteQuery2"/>.</param>
		/// <param name="serviceProvider">The service provider.</param>
		/// <returns>The resulting connection.</returns>
		/// <remarks>
		/// <para>
		/// The query executor returns a <see cref="DataReader"/>, that is used to populate an internal <see cref="DataTable"/>. The schema of the data table is
		/// derived from the information provided by the data reader. For example, the type of each column is inferred from the <see cref="DataType"/> that <see cref="DataReader.GetColumnInfo"/>
		/// returns for each column.
		/// </para><para>
		/// <b>Important:</b><see cref="DataType.Binary"/> is regarded as containing raw text, and will be converted to a string when reading the data. If this is not suitable when returning binary data,
		/// for example when reading images from a database, this has to be handled in a custom way.
		/// </para>
		/// </remarks>
		[ApiVersion("2.1.0")]
		public static DataSourceConnection CreateConnection2(DataSource dataSource, QueryExecutor2 queryExecutor2, IServiceProvider serviceProvider) {
			return new DefaultDataSourceConnection2(dataSource, queryExecutor2, serviceProvider);
		}

		/// <summary>
		/// Gets a value indicating wheter this connection was created bypassing prompting and custom code execution.
		/// </summary>
		internal bool IsEmptyDataConnection { get; private set; }

		/// <summary>
		/// Creates an empty data source connection.
		/// </summary>
		/// <param name="dataSource">The data source.</param>
		/// <param name="serviceProvider">The service provider.</param>
		/// <returns>The resulting connection.</returns>
		internal static DataSourceConnection CreateEmptyDataConnection(DataSource dataSource, IServiceProvider serviceProvider) {
			// The query runs an EmptyDataSource with no prompting, so neither prompts nor custom
			// query code of the real source are executed. Only its title is carried over.
			var result = DataSourceConnection.CreateConnection2(dataSource, new QueryExecutor2(delegate(IServiceProvider provider)
			{
				var emptyDataSource = new Elteno.Dxp.Data.Import.EmptyDataSource(dataSource.DocumentTitle);
				using (DataSourceConnection connection = emptyDataSource.Connect(provider, DataSourcePromptMode.None)) {
					return connection.ExecuteQuery2();
				}
			}), serviceProvider);
			result.IsEmptyDataConnection = true;
			return result;
		}

		/// <summary>
		/// Creates a data source connection using specified query delegates.
		/// </summary>
		/// <param name="dataSource">The data source.</param>
		/// <param name="queryExecutor2">The query that will be executed in <see cref="O:DataSourceConnection.ExecuteQuery2"/>.</param>
		/// <param name="serviceProvider">The service provider.</param>
		/// <param name="promptModels">An enumeration of passive prompt models.</param>
		/// <returns>The resulting connection.</returns>
		/// <remarks>
		/// <para>
		/// The query executor returns a <see cref="DataReader"/>, that is used to populate an internal <see cref="DataTable"/>. The schema of the data table is
		/// derived from the information provided by the data reader. For example, the type of each column is inferred from the <see cref="DataType"/> that <see cref="DataReader.GetColumnInfo"/>
		/// returns for each column.
		/// </para><para>
		/// <b>Important:</b><see cref="DataType.Binary"/> is regarded as containing raw text, and will be converted to a string when reading the data. If this is not suitable when returning binary data,
		/// for example when reading images from a database, this has to be handled in a custom way.
		/// </para>
		/// </remarks>
		[ApiVersion("2.1.0")]
		public static DataSourceConnection CreateConnection2(DataSource dataSource, QueryExecutor2 queryExecutor2, IServiceProvider serviceProvider, IEnumerable<object> promptModels) {
			return new DefaultDataSourceConnection2(dataSource, queryExecutor2, serviceProvider, promptModels);
		}

		private class DefaultDataSourceConnection : DataSourceConnection {
			private readonly QueryExecutor queryExecutor;

			public DefaultDataSourceConnection(DataSource dataSource, QueryExecutor queryExecutor, IServiceProvider serviceProvider) : base(dataSource, serviceProvider) {
				this.queryExecutor = queryExecutor;
			}

			[Obsolete("Implement using ExecuteQueryCore2() instead")]
			protected override DataReader ExecuteQueryCore() {
				return queryExecutor(ServiceProvider);
			}
		}

		private class DefaultDataSourceConnection2 : DataSourceConnection {
			private readonly QueryExecutor2 queryExecutor2;
			private readonly IEnumerable<object> promptModels;

			public DefaultDataSourceConnection2(DataSource dataSource, QueryExecutor2 queryExecutor2, IServiceProvider serviceProvider) : this(dataSource, queryExecutor2, serviceProvider, new List<object>()) {
			}

			public DefaultDataSourceConnection2(DataSource dataSource, QueryExecutor2 queryExecutor2, IServiceProvider serviceProvider, IEnumerable<object> promptModels) : base(dataSource, serviceProvider) {
				this.queryExecutor2 = queryExecutor2;
				this.promptModels = promptModels;
			}

			protected override DataRowReader ExecuteQueryCore2() {
				return queryExecutor2(serviceProvider);
			}

			protected override IEnumerable<object> GetPromptModelsCore() {
				foreach (var promptModel in promptModels) {
					ICallbackEnabledPromptModel callbackEnabledPromptModel = promptModel as ICallbackEnabledPromptModel;
					if (callbackEnabledPromptModel != null) {
						callbackEnabledPromptModel.SetCallbacks(new PromptModelCallbacks() {
							DataReader = new Func<int, DataRowReader>(delegate(int maxRows) {
								// Each callback read works on a clone with the prompt model
								// applied, so the connection's own data source stays untouched.
								DataSource clonedDataSource = this.DataSource.Clone();

								clonedDataSource.ApplyPromptModel(callbackEnabledPromptModel);

								// The cloned connection is disposed before the returned reader is
								// read. The reader must not rely on the connection staying open.
								using (DataSourceConnection clonedDataSourceConnection = clonedDataSource.ConnectWithDelayedPrompting(this.serviceProvider, DataSourcePromptMode.None)) {
									DataRowReader result = clonedDataSourceConnection.ExecuteQuery2();
									// Int32.MaxValue means no limit, and the reader is returned
									// unwrapped. Any other value caps the rows through
									// FirstNRowsReader.
									return maxRows == Int32.MaxValue ? result : new FirstNRowsReader(result, maxRows, true);
								}
							}), Invoker = new Func<object, object>(delegate(object arg) { return arg; })
						});
					}
					yield return promptModel;
				}
			}
		}

		private class LegacyDataSourceConnection : DataSourceConnection {
			private readonly QueryExecutor queryExecutor;
			private readonly QueryExecutor2 queryExecutor2;
			private readonly IEnumerable<object> promptModels;

			public LegacyDataSourceConnection(DataSource dataSource, QueryExecutor queryExecutor, QueryExecutor2 queryExecutor2, IServiceProvider serviceProvider, IEnumerable<object> promptModels) : base(dataSource, serviceProvider) {
				this.queryExecutor = queryExecutor;
				this.queryExecutor2 = queryExecutor2;
				// A null prompt model list becomes an empty list, so GetPromptModelsCore never
				// returns null.
				this.promptModels = promptModels ?? new List<object>();
			}

			protected override IEnumerable<object> GetPromptModelsCore() {
				return promptModels;
			}

			[Obsolete("Implement using ExecuteQueryCore2() instead")]
			protected override DataReader ExecuteQueryCore() {
				return queryExecutor(serviceProvider);
			}

			protected override DataRowReader ExecuteQueryCore2() {
				return queryExecutor2(serviceProvider);
			}
		}

		/// <summary>
		/// Executes a connection query and returns passive prompt models of the query to be shown to the user.
		/// </summary>
		/// <returns>An enumeration of passive prompt models.</returns>
		/// <remarks>
		/// <para>
		/// Data source sontains one or more connections, which are executed by calling the <see cref="O:DataSourceConnection.ExecuteQuery2"/>. Before executing, a
		/// connection is stateless, and the <see cref="M:DataSource.GetPromptModels()"/> method returns the default empty enumeration of prompt models. While
		/// running on the server, this method needs to be called once before executing <see cref="O:DataSourceConnection.ExecuteQuery2"/>, to get the enumeration
		/// of prompt models the connection supports.
		/// </para>
		/// </remarks>
		[ApiVersion("3.2.0")]
		public IEnumerable<object> GetPromptModels() {
			// Once any prompt model has been handed out, later calls return nothing, so prompting
			// happens at most once per connection.
			if (hasPrompted) {
				yield break;
			}

			// The enumerator is fetched outside the yield loop because a C# iterator cannot yield
			// inside a try block that has a catch clause. Each MoveNext is wrapped on its own
			// instead.
			IEnumerator<object> enumerator;
			try {
				IEnumerable<object> models = GetPromptModelsCore();
				enumerator = models.GetEnumerator();
			} catch (LoadEmptyDataException) {
				throw;
			} catch (Exception ex) {
				// A cancellation nested inside wrapper exceptions is rethrown as the bare
				// CanceledException, so cancel is never reported as an import failure.
				CanceledException canceledException = ExceptionHelper.Unwrap(ex) as CanceledException;
				if (canceledException != null)
					throw canceledException;

				throw new ImportException("Failed to execute data source query.", ex);
			}

			using (enumerator) {
				while (true) {
					try {
						// GetPromptModelsCore may be a lazy iterator, so its failures can surface
						// here rather than when the enumerable was created.
						if (!enumerator.MoveNext()) {
							yield break;
						}
					} catch (LoadEmptyDataException) {
						throw;
					} catch (Exception ex) {
						CanceledException canceledException = ExceptionHelper.Unwrap(ex) as CanceledException;
						if (canceledException != null)
							throw canceledException;

						throw new ImportException(
							Localization.FormatInvariant(ExceptionHelper.FailedToExecuteDataSourcePattern,
							this.DataSource.Name), ex );
					}

					yield return enumerator.Current;

					// This flag is set only after the caller asks for the next item. A consumer
					// that stops after the first model leaves it false, and a later call will
					// prompt again.
					hasPrompted = true;
				}
			}
		}

		/// <summary>
		/// Executes the data source query.
		/// </summary>
		/// <returns>The resulting data reader.</returns>
		[ApiVersion("2.0"), Obsolete("Use ExecuteQuery2() instead")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public DataReader ExecuteQuery() {
			CorePerformanceCounters.Data.IncrementDataSourceExecutionCount();

			try {
				return this.ExecuteQueryCore();
			} catch (CanceledException ex) {
				ex.SetUserMessage(Elteno.Dxp.Data.Properties.Resources.Operation_Canceled, true); //NOXLATE
				throw;
			} catch (ImportException) {
				throw;
			} catch (Exception ex) {
				throw new ImportException("Failed to execute data source query.", ex); //NOXLATE
			}
		}

		/// <summary>
		/// If applicable, suppresses retry of an erroneous data source query.
		/// </summary>
		/// <remarks>
		/// This method is intended for internal usage.
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal virtual void SuppressRetry() {
		}

		/// <summary>
		/// Executes the data source query.
		/// </summary>
		/// <returns>The resulting data row reader.</returns>
		[ApiVersion("2.1.0")]
		public DataRowReader ExecuteQuery2() {
			CorePerformanceCounters.Data.IncrementDataSourceExecutionCount();

			try {
				// Data sources that need single-threaded access are wrapped so the query runs on
				// the application thread. During background loading the query runs directly on the
				// calling thread.
				if (!DataSourceLoadingView.IsBackgroundLoading && this.NeedsSingleThreadedAccess()) {
					// The query is deferred into a delegate, so with this wrapper
					// ExecuteQueryCore2 runs only when the reader asks for it, not in this call.
					return new SingleThreadedDataRowReader(delegate() {
						return ApplyResultingDataRowReaderOrigin(ExecuteQueryCore2());
					}, serviceProvider.GetService<ApplicationThread>());
				} else {
					return ApplyResultingDataRowReaderOrigin(ExecuteQueryCore2());
				}
			} catch (CanceledException ex) {
				ex.SetUserMessage(Elteno.Dxp.Data.Properties.Resources.Operation_Canceled, true); //NOXLATE
				throw;
			} catch (ImportException) {
				throw;
			} catch (Exception ex) {
				throw new ImportException(Localization.FormatInvariant(ExceptionHelper.FailedToExecuteDataSourcePattern, this.DataSource.Name), ex); //NOXLATE
			}
		}

		private DataRowReader ApplyResultingDataRowReaderOrigin(DataRowReader rowReader) {
			// When a custom origin is set, every column's origin is rewritten to point at it. The
			// column name and any external id are kept.
			if (CustomDataSourceOrigin != null) {
				foreach (var column in rowReader.Columns) {
					column.ReplaceColumnOrigin(ColumnOrigin.SourceColumn(column.Name, ColumnOrigin.TryGetExternalId(column.Properties), CustomDataSourceOrigin));
				}
			}
			return rowReader;
		}

		[DoNotUseOutsideAssembly]
		internal class PromptModelCallbacks : IPromptModelCallbacks {
			public Func<int, DataRowReader> DataReader { get; set; }

			public Func<object, object> Invoker { get; set; }

			public DataRowReader ReadData(int maxRows) {
				return DataReader(maxRows);
			}

			public object Invoke(object arg) {
				return Invoker(arg);
			}
		}

		/// <summary>
		/// Executes the data source query.
		/// </summary>
		[ApiVersion("2.0"), Obsolete("Implement using ExecuteQueryCore2() instead")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected virtual DataReader ExecuteQueryCore() {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Executes the data source query.
		/// </summary>
		[ApiVersion("2.1.0")]
		protected virtual DataRowReader ExecuteQueryCore2() {
			// The default bridges the old reader API. A subclass must override either this method
			// or ExecuteQueryCore, or NotImplementedException is thrown.
			return DataRowReader.CreateReader(ExecuteQueryCore(), dataSource.LoadReport);
		}

		/// <summary>
		/// Gets an enumeration of passive prompt models of <see cref="DataSourceConnection"/>. 
		/// </summary>
		[ApiVersion("2.1.0")]
		protected virtual IEnumerable<object> GetPromptModelsCore() {
			return new List<object>();
		}

		/// <summary>
		/// Closes this data source connection.
		/// </summary>
		[ApiVersion("2.0")]
		public void Close() {
			Dispose();
		}

		/// <summary>
		/// Releases all resources used by the data source connection.
		/// </summary>
		[ApiVersion("2.0")]
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		[DoNotUseOutsideAssembly]
		internal static DataSourceConnection CreateLegacyConnection(DataSource dataSource, QueryExecutor queryExecutor, QueryExecutor2 queryExecutor2, IServiceProvider serviceProvider) {
			return new LegacyDataSourceConnection(dataSource, queryExecutor, queryExecutor2, serviceProvider, null);
		}

		[DoNotUseOutsideAssembly]
		internal static DataSourceConnection CreateLegacyConnection(DataSource dataSource, QueryExecutor queryExecutor, QueryExecutor2 queryExecutor2, IServiceProvider serviceProvider, IEnumerable<object> promptModels) {
			return new LegacyDataSourceConnection(dataSource, queryExecutor, queryExecutor2, serviceProvider, promptModels);
		}

		[DoNotUseOutsideAssembly]
		internal static DataSourceConnection CreateOutOfProcessConnection(DataSource dataSource, IServiceProvider serviceProvider, DataSourceOutOfProcessExecutionInfo executionInfo, DataSourcePromptMode promptMode) {
			return new OutOfProcessDataSourceConnection(dataSource, serviceProvider, executionInfo, promptMode);
		}

		/// <summary>
		/// Releases the unmanaged resources used by <see cref="DataSourceConnection"/> and, optionally,
		/// releases the managed resources.
		/// </summary>
		/// <param name="disposing">
		/// Specify <see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/>
		/// to release only unmanaged resources.
		/// </param>
		[ApiVersion("2.0")]
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				// Dispose only drops the data source reference. DataSource returns null after
				// disposal, and members that use it will fail.
				dataSource = null;
			}
		}
	}
}
