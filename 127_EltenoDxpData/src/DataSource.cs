using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Access;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Access.AddData;
using log4net;
using Elteno.Dxp.Data.Properties;


namespace Elteno.Dxp.Data
{
	/// <summary>
	/// A DataSource is an object that can connect to a certain source of data and retrieve it to the local Elteno Data Table format. 
	/// A DataSource is a common abstraction to a certain type of data, such as an Excel file, an Information Link or a Microsoft SQL database. 
	/// </summary>
	[ApiVersionAttribute("2.0")]
	[PersistenceVersion(2, 0)]
	[ExtensionBase(typeof(DataSourceStandIn))]
	[Serializable]
	public abstract class DataSource : ISerializable
	{
		/// <summary>
		/// This field is not serialized, so a deserialized instance has a null report until a
		/// connect creates one.
		/// </summary>
		[NonSerialized]
		private PartialDataLoadReport loadReport;

		private bool reuseSettingsWithoutPrompting;

		private TypeIdentifier typeId;

		/// <summary>
		/// Gets a value indicating whether the data source supports using the Information Services to create Information Links.
		/// </summary>
		/// <returns>True if the data source supports Information Links, otherwise false.</returns>
		[ApiVersionAttribute("2.0")]
		public abstract bool IsLinkable
		{
			[ApiVersionAttribute("2.0")]
			get;
		}
		
		internal abstract DataOrigin CreateOrigin();

		internal abstract DataSourceNode GetDataOverviewDataSourceNode();
		
		/// <summary>
		/// Connects the data source and ensures that it is available.
		/// </summary>
		/// <param name="serviceProvider">An service provider that can provide services enabling communication with the client or server.</param>
		/// <param name="promptMode">The prompting that is allowed.</param>
		/// <returns>A DataSourceConnection with the connection information.</returns>
		[ApiVersionAttribute("2.0")]
		protected abstract DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode);

		/// <summary>
		/// This field is not serialized either. Clone restores it by hand.
		/// </summary>
		[NonSerialized]
		private bool isPromptingAllowed = true;

		/// <summary>
		/// Initializes a new instance of the DataSource class.
		/// </summary>
		[ProtectedAttribute]
		internal DataSource()
		{
			reuseSettingsWithoutPrompting = true;
		}

		/// <summary>
		/// Initializes a new instance of the DataSource class.
		/// </summary>
		/// <param name="info">An object containing the serialized data.</param>
		/// <param name="context">A serialization context.</param>
		protected DataSource(SerializationInfo info, StreamingContext context)
		{
			// Missing entries are ignored so a data source can be read from a stream without them.
			// reuseSettingsWithoutPrompting then stays false (not true, as from the other
			// constructor) and typeId stays null. If ReuseSettings is missing, TypeId is not read
			// either.
			try
			{
				reuseSettingsWithoutPrompting = info.GetBoolean("ReuseSettings");
				typeId = (TypeIdentifier)info.GetValue("TypeId", typeof(TypeIdentifier));
			}
			catch (SerializationException)
			{
			}
		}

		/// <summary>
		/// Gets a unique identifier for this type of data source.
		/// </summary>
		/// <returns>A unique type identifier.</returns>
		public TypeIdentifier TypeId
		{
			[ApiVersionAttribute("2.0")]
			get { return typeId; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether the data source should attempt to reuse its settings without prompting for additional input.
		/// </summary>
		/// <returns>True if the existing settings should be used without prompting.</returns>
		public bool ReuseSettingsWithoutPrompting
		{
			[ApiVersionAttribute("2.0")]
			get { return reuseSettingsWithoutPrompting; }
			[ApiVersionAttribute("2.0")]
			set { reuseSettingsWithoutPrompting = value; }
		}

		/// <summary>
		/// Gets the name of the data source.
		/// </summary>
		/// <returns>A descriptive name.</returns>
		public virtual string Name
		{
			[ApiVersionAttribute("2.0")]
			get { return DocumentTitle; }
		}

		/// <summary>
		/// Gets an appropriate name for a document based on a data soure. Usually based on the name of a file.
		/// </summary>
		[ApiVersionAttribute("2.0")]
		public virtual string DocumentTitle
		{
			[ApiVersionAttribute("2.0")]
			get { return String.Empty; }
		}


		/// <summary>
		/// Gets or sets a value indicating whether it is allowed to prompt the user for input.
		/// </summary>
		/// <returns>True if the user is permitted to prompted for values.</returns>
		[ApiVersionAttribute("2.0")]
		public bool IsPromptingAllowed
		{
			[ApiVersionAttribute("2.0")]
			get { return isPromptingAllowed; }
			[ApiVersionAttribute("2.0")]
			set { isPromptingAllowed = value; }
		}

		/// <summary>
		/// Gets the partial data load report containing details on loading failures.
		/// </summary>
		/// <returns>A DataLoadReport.</returns>
		public PartialDataLoadReport LoadReport
		{
			[ApiVersionAttribute("2.1.0")]
			get { return LoadReportCore; }
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal virtual string ConnectingProgressMessage
		{
			get
			{
				return Localization.Format(Elteno.Dxp.Data.Properties.Resources.DataFlowBuilderProgressTitleDataSourceConnection,
										   DocumentTitle);
			}
		}

		/// <summary>
		/// The default data caching behavior for this datasource type.
		/// </summary>
		internal virtual DataCachingBehavior GetDefaultCachingBehavior(IServiceProvider serviceProvider)
		{
			// Linkable sources default to linked caching and all others to embedded.
			if (!IsLinkable)
				return DataCachingBehavior.Embedded;
			return DataCachingBehavior.Linked;
		}

		internal bool SupportsWebPrompting
		{
			get { return SupportsWebPromptingCore(); }
		}

		[ApiVersionAttribute("7.0.0")]
		protected virtual bool SupportsWebPromptingCore()
		{
			return false;
		}

		/// <summary>
		/// Determines if the datasource can be loaded on demand.
		/// </summary>
		internal virtual bool IsOnDemandLoadable
		{
			get { return false; }
		}

		/// <summary>
		/// This is read once, when the type is initialized. A change to the setting takes effect
		/// only after a restart.
		/// </summary>
		private static readonly bool LoadOutOfProcessSetting = Elteno.Dxp.Data.Properties.Settings.Default.DataImport_LoadOutOfProcess;

		[DoNotUseOutsideAssemblyAttribute]
		internal virtual bool NeedsSingleThreadedAccess()
		{
			return false;
		}

		/// <summary>
		/// Determines if the datasource probably will block while loading.
		/// </summary>
		/// <param name="importSettings">Settings for the load operation</param>
		/// <returns>True if the datasource block during loading.</returns>
		internal virtual bool LoadOnApplicationThread(DataImportSettings importSettings)
		{
			return false;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal virtual bool IsCustomDataSource
		{
			get { return false; }
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal virtual PartialDataLoadReport LoadReportCore
		{
			get { return loadReport; }
		}

		/// <summary>
		/// Returns a map from transformation IDs to corresponding transformation load reports
		/// </summary>
		internal virtual System.Collections.Generic.Dictionary<Guid, PartialDataLoadReport> TransformationLoadReports
		{
			// A new empty dictionary is returned on every call, so changes made by a caller are
			// not kept.
			get { return new Dictionary<Guid, PartialDataLoadReport>(); }
		}

		/// <summary>
		/// Returns the <see cref="SupportedImportCapabilities"/> for this data source.
		/// </summary>
		internal virtual SupportedImportCapabilities SupportedImportCapabilities
		{
			get
			{
				// Import is always supported. On demand is added only for
				// sources that can load on demand.
				SupportedImportCapabilities capabilities = SupportedImportCapabilities.Import;
				if (IsOnDemandLoadable)
					capabilities |= SupportedImportCapabilities.OnDemand;
				return capabilities;
			}
		}

		/// <summary>
		/// Connects the data source and ensures that it is available.
		/// </summary>
		/// <param name="serviceProvider">An optional service provider.</param>
		/// <param name="promptMode">The prompting that is allowed.</param>
		/// <returns>A DataSourceConnection with the connection informaiton.</returns>
		[ApiVersionAttribute("2.0")]
		public DataSourceConnection Connect(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			// The public overloads never update internal state, so each connect runs against a
			// clone and this instance is left as it was.
			DataLoadSettings loadSettings = new DataLoadSettings(false, false, serviceProvider, true, new HashSet<Guid>());
			return Connect(serviceProvider, promptMode, false, loadSettings);
		}

		/// <summary>
		/// Connects to the datasource without prompting the user of potentially involved service provider services.
		/// This means that the user is allowed to depend on a few prompting 
		/// happening later when actually loading the data source, where the latest prompt models are used.
		/// </summary>
		[ApiVersionAttribute("3.2.0")]
		public DataSourceConnection ConnectWithDelayedPrompting(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			DataLoadSettings loadSettings = new DataLoadSettings(false, false, serviceProvider, true, new HashSet<Guid>());
			// The prompt models are left on the returned connection so the caller can prompt
			// later, at load time.
			return ConnectWithoutPrompting(serviceProvider, promptMode, false, loadSettings);
		}

		/// <summary>
		/// Gets the serialization data.
		/// </summary>
		/// <param name="info">An SerializationInfo.</param>
		/// <param name="context">A StreamingContext.</param>
		[ApiVersionAttribute("2.0")]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ReuseSettings", reuseSettingsWithoutPrompting);
			info.AddValue("TypeId", typeId);
		}

		internal virtual DataSourceOutOfProcessExecutionInfo GetOutOfProcessExecutionInfo(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			return null;
		}

		/// <summary>
		/// Connects inside the out-of-process host. Only sources that can be read in another
		/// process override this; the others are never sent there.
		/// </summary>
		internal virtual DataSourceOutOfProcessConnection ConnectOutOfProcess(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			throw ExceptionHelper.NotSupported("The data source '{0}' can not be read out of process.", GetType().Name);
		}

		internal virtual Set<Guid> GetLibraryDependencies()
		{
			return new Set<Guid>();
		}

		internal virtual void ClearCachedInformation()
		{
		}

		internal virtual LoadingView CreateLoadingViewWithAutomaticStart(DataManager dataManager,  CxxSession session, GlobalMethodRegistry globalMethodRegistry, string displayName, ApplicationThreadSettings applicationThreadSettings)
		{
			return DataSourceLoadingView.CreateWithAutomaticStart(this, dataManager, session, globalMethodRegistry, dataManager.Context.GetService<IPendingViewRequestsTrackerService>(), displayName, applicationThreadSettings);
		}

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DataSource));

		[DoNotUseOutsideAssemblyAttribute]
		internal DataSourceConnection Connect(IServiceProvider serviceProvider, DataSourcePromptMode promptMode, bool updateInternalState, DataLoadSettings loadSettings)
		{
			// Prompts run only after the connection exists, because the prompt models come from
			// it. Cancelling any one of them aborts the whole connect with
			// PromptCanceledException.
			DataSourceConnection connection = ConnectWithoutPrompting(serviceProvider, promptMode, updateInternalState, loadSettings);
			PromptService promptService = loadSettings.PromptService;

			foreach (object promptModel in connection.GetPromptModels())
			{
				// The service's IsPromptingAllowed is checked once per model, so the models are
				// skipped one by one when prompting is disallowed, and none counts as cancelled.
				if (promptService.IsPromptingAllowed && promptService.Prompt(promptModel) == PromptResult.Cancel)
					throw new PromptCanceledException();
			}
			return connection;
		}

		/// <summary>
		/// Takes a prompt model and applies the prompted data to the actual data source settings.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal virtual void ApplyPromptModel(ICallbackEnabledPromptModel promptModel)
		{
			throw ExceptionHelper.NotImplemented("If you want to use data loading callbacks into the the datasource from the prompting itself you need to implement this to update settings from the promptmodel");
		}

		[ProtectedAttribute]
		internal virtual bool LoadOutOfProcess
		{
			get { return LoadOutOfProcessSetting; }
		}

		internal DataSourceConnection ConnectWithoutPrompting(IServiceProvider serviceProvider, DataSourcePromptMode promptMode, bool updateInternalState, DataLoadSettings loadSettings)
		{
			CorePerformanceCounters.Data.IncrementDataSourceConnectionCount();

			// With updateInternalState false the connection works on a persisted clone, so the
			// load report, prompt settings and any state ConnectCore changes stay off this
			// instance.
			DataSource connectionDataSource = updateInternalState ? this : Clone();

			DataSourceConnection WithCustomDataSourceOrigin(DataSourceConnection connection)
			{
				if (connectionDataSource.IsCustomDataSource)
					connection.CustomDataSourceOrigin = connectionDataSource.CreateOrigin();

				return connection;
			}

			DataSourcePromptMode actualPromptMode = RestrictPromptMode(loadSettings.PromptService, promptMode);
			// A clone always gets a fresh report. The caller's own instance keeps an existing
			// report, so errors already gathered survive a reconnect.
			if (!updateInternalState || connectionDataSource.loadReport == null)
				connectionDataSource.loadReport = new PartialDataLoadReport();
			try
			{
				connectionDataSource.BeforeConnectCore(actualPromptMode, loadSettings);
				// LoadOutOfProcess is read on this instance while the execution info comes from
				// the clone. Both are virtual, so a subclass may decide per instance.
				if (LoadOutOfProcess)
				{
					// If the data source would like to run out of process, check if we can.
					SubprocessService subprocessService = serviceProvider.GetService<SubprocessService>();
					// A missing subprocess service is not an error. Loading falls back to
					// in-process below. An unavailable service is an error only once the data
					// source has asked to go out of process.
					if (subprocessService == null)
					{
						Log.Debug("Subprocess service is not available.");
					}
					else
					{
						// The caller's promptMode is passed here, not actualPromptMode, so the
						// out-of-process path is not narrowed by RestrictPromptMode.
						DataSourceOutOfProcessExecutionInfo outOfProcessExecutionInfo = connectionDataSource.GetOutOfProcessExecutionInfo(serviceProvider, promptMode);
						if (outOfProcessExecutionInfo != null)
						{
							if (!subprocessService.Available)
							{
								Log.Debug("Subprocess service is not available.");
								throw ExceptionHelper.InvalidOperation("DataSource tried to use out of process loading but subprocess service is not available.");
							}

							Log.Debug("Loading data out of process: " + outOfProcessExecutionInfo.Mode.ToString());
							// Returning here skips ConnectCore entirely. The origin for custom
							// data sources is still attached through the local helper.
							return WithCustomDataSourceOrigin(DataSourceConnection.CreateOutOfProcessConnection(connectionDataSource, serviceProvider, outOfProcessExecutionInfo, promptMode));
						}
					}
				}
				TraceLogger.Trace(Log, "Loading data in-process.");
				return WithCustomDataSourceOrigin(connectionDataSource.ConnectCore(serviceProvider, actualPromptMode, loadSettings));
			}
			catch (LoadEmptyDataException)
			{
				// Load Empty Data Exception is part of the trail.
				throw;
			}
			catch (CanceledException e)
			{
				e.SetUserMessage(Resources.Operation_Canceled);
				throw;
			}
			catch (System.IO.FileNotFoundException fileException)
			{
				string userMessage = fileException.FileName;
				// LoadReport reads this instance, not connectionDataSource, so when a clone was
				// connected the error lands in this object's report rather than the one just
				// created.
				if (LoadReport != null)
				{
					LoadReport.AddError(Localization.Format(Resources.Trail_FileNotFound, userMessage));
				}

				ImportException importException = new ImportException("File not found.", fileException);
				importException.SetUserMessage(Localization.Format(Resources.Trail_FileNotFound, userMessage));
				throw importException;
			}
			catch (InformationModelException informationModelException)
			{
				// The developer message uses invariant formatting while the user message and the
				// report entry are localized. An Unauthorized fault gets its own text and every
				// other fault code shares one.
				ImportException loadException = new ImportException(Localization.FormatInvariant(ExceptionHelper.FailedToOpenInformationLinkPattern, Name), informationModelException);
				if (informationModelException.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
				{
					if (LoadReport != null)
						LoadReport.AddError(Resources.Trail_InformationLink_Unauthorized);
					loadException.SetUserMessage(Resources.Trail_InformationLink_Unauthorized);
				}
				else
				{
					if (LoadReport != null)
						LoadReport.AddError(Resources.Trail_InformationLink_FailedToLoad);
					loadException.SetUserMessage(Resources.Trail_InformationLink_FailedToLoad);
				}
				throw loadException;
			}
			catch (ImportException)
			{
				throw;
			}
			catch (Exception e)
			{
				// Any other failure, including the InvalidOperation thrown above for an
				// unavailable subprocess service, reaches the caller as an ImportException.
				throw new ImportException("Failed to open data source.", e);
			}
		}

		[ProtectedAttribute]
		[DoNotUseOutsideAssemblyAttribute]
		internal virtual void BeforeConnectCore(DataSourcePromptMode promptMode, DataLoadSettings loadSettings)
		{
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal DataSourcePromptMode RestrictPromptMode(PromptService promptService, DataSourcePromptMode promptMode)
		{
			// Prompting is narrowed, never widened. The result is None when the caller, this data
			// source or the prompt service forbids it, and otherwise the requested mode.
			if (promptMode == DataSourcePromptMode.None)
			{
				return DataSourcePromptMode.None;
			}
			if (!isPromptingAllowed || !promptService.IsPromptingAllowed)
			{
				return DataSourcePromptMode.None;
			}
			return promptMode;
		}

		internal virtual DataSource Clone()
		{
			// isPromptingAllowed is not serialized, so the clone would fall back to its default of
			// true. Both flags are copied back so the clone prompts exactly like the original.
			DataSource clone = (DataSource)PersistenceManager.Clone(this);
			clone.isPromptingAllowed = isPromptingAllowed;
			clone.reuseSettingsWithoutPrompting = reuseSettingsWithoutPrompting;
			return clone;
		}

		internal virtual DataSource CloneWithLoadReports()
		{
			var clone = Clone();
			if (LoadReport != null)
				clone.loadReport = new PartialDataLoadReport(LoadReport);
			return clone;
		}

		internal string GetSourceInfo()
		{
			string sourceInfo;
			// The fallback order is: the subclass text, then the document title, then the name,
			// then the type's display name. Resources.Unknown is used only when no type identifier
			// is set.
			if (TryGetSourceInfo(out sourceInfo))
				return sourceInfo;
			if (!String.IsNullOrEmpty(DocumentTitle))
				return DocumentTitle;
			if (!String.IsNullOrEmpty(Name))
				return Name;
			return TypeId == null ? Resources.Unknown : TypeId.DisplayName;
		}

		/// <summary>
		/// Gets a short string describing what this data source is.
		/// </summary>
		/// <param name="sourceInfo">The description. Can be null or empty if there is not description available. </param>
		/// <returns>True if sourceInfo is populated with a suitable string, otherwise false.</returns>
		[ProtectedAttribute]
		internal virtual bool TryGetSourceInfo(out string sourceInfo)
		{
			sourceInfo = String.Empty;
			return false;
		}

		[ProtectedAttribute]
		internal virtual bool TryGetMruListItem(out MRUListItem mruListItem)
		{
			mruListItem = null;
			return false;
		}

		[ProtectedAttribute]
		internal virtual bool ProducerIsEditable(DataColumnProducer producer)
		{
			return false;
		}

		internal virtual DataHistoryBuilder GenerateDataHistory(IDictionary<Guid, DataExecutionInfo> transformationNotifications)
		{
			DataHistoryBuilder builder = DataHistoryBuilder.CreateSelectMenuPath(UIPath.Data.AddContent);
			// Clipboard data still gets the subclass details. Stream data returns before
			// GenerateDataHistoryCore, so its history holds only the stream source line.
			if (this is FileDataSource)
			{
				FileDataSource fileDataSource = (FileDataSource)this;
				if (fileDataSource.IsDataFromClipboard)
				{
					builder.AddDetail(Resources.DataTableHistory_Source, Resources.DataTableHistory_SourceDataFromClipboard);
					GenerateDataHistoryCore(builder);
					return builder;
				}
				if (fileDataSource.DataOriginIsStream)
				{
					builder.AddDetail(Resources.DataTableHistory_Source, Resources.DataTableHistory_SourceDataFromStream);
					return builder;
				}
			}
			GenerateDataHistoryCore(builder);
			return builder;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal void ResolveTypeId(GlobalDataSourceRegistry registry)
		{
			// The two built-in types always get their fixed identifier. For the others, an
			// identifier that was already known is swapped for the equal registered instance.
			// Otherwise the identifier is matched by runtime type, and when several factories
			// match, the last one wins.
			if (this is InformationLinkDataSource)
			{
				typeId = DataSourceTypeIdentifiers.InformationLinkDataSource;
			}
			else if (this is DatabaseDataSource)
			{
				typeId = DataSourceTypeIdentifiers.DatabaseDataSource;
			}
			else if (registry != null)
			{
				if (typeId != null)
				{
					// Resolve type ID
					foreach (DataSourceFactory factory in registry.DataSourceFactories)
					{
						if (factory.TypeId == typeId)
						{
							typeId = factory.TypeId; // Overwrite with instance that has been registered (the one temporarily serialized shouldn't have been registered)
						}
					}
				}
				else
				{
					foreach (DataSourceFactory factory in registry.DataSourceFactories)
					{
						if (factory.DataSourceType == GetType())
						{
							typeId = factory.TypeId; // Overwrite with instance that has been registered (the one temporarily serialized shouldn't have been registered)
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies settings from the specified data source.
		/// </summary>
		/// <param name="dataSource">Data source to copy settings from.</param>
		/// <remarks>Generally all settings should be copied, but if a setting cannot be expressed in the UI or otherwise is privileged
		/// that setting should not be copied. The data source type identifier should not be copied, nor any output handlers or limits.
		/// The data source to copy from is expected to be of the same type as this data source.</remarks>
		[DoNotUseOutsideAssemblyAttribute]
		internal virtual void CopySettings(DataSource dataSource)
		{
		}

		internal virtual ImmutableList<Guid> GetInformationLinkDataSourcesUsed()
		{
			return ImmutableList<Guid>.Empty;
		}

		[ProtectedAttribute]
		internal virtual DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode, DataLoadSettings loadSettings)
		{
			return ConnectCore(serviceProvider, promptMode);
		}

		/// <summary>
		/// Gets spefied service from the specified service provider. Returns null if service provider is null or if
		/// the service cannot be provided.
		/// </summary>
		/// <typeparam name="T">The interface type of service requested.</typeparam>
		/// <param name="serviceProvider">The service provider to get the service from. May be null.</param>
		/// <returns>The specified service or null.</returns>
		[ApiVersionAttribute("2.0")]
		protected T GetService<T>(IServiceProvider serviceProvider) where T : class
		{
			return serviceProvider.GetService<T>();
		}

		/// <summary>
		/// When data flow executes and actually load the sources, this method is invoked to
		/// populate the details of the <see cref="DataHistoryBuilder"/>.
		/// </summary>
		/// <remarks>
		/// Enables data sources to create data history information about additional details.
		/// </remarks>
		/// <param name="builder">the details builder.</param>
		[ApiVersionAttribute("2.1.0")]
		protected virtual void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{
			// A blank display name is treated the same as a missing identifier, so the history
			// always names the source somehow.
			String typeName = TypeId != null ? TypeId.DisplayName : String.Empty;
			if (String.IsNullOrWhiteSpace(typeName))
			{
				typeName = Localization.Format(Resources.DataTableHistory_UnknownDataSource, this.ToString());
			}
			builder.AddDetail(Resources.DataTableHistory_Source, typeName);
		}
	}
}
