using LibraryItem = Elteno.Dxp.Framework.Library.LibraryItem;
using SearchParameters = Elteno.Dxp.Framework.Library.SearchParameters;
using Parameter = Elteno.Dxp.Data.InformationModel.Parameter;
using PivotTransformation = Elteno.Dxp.Data.InformationModel.PivotTransformation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using log4net;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Import
{
#pragma warning disable 1591

    /// <summary>
    /// Import data via the information designer component (using the ZALVINIA service).
    /// </summary>
    /// <remarks>
    /// The LibraryManager can be used to find available information links matching some criteria 
    /// (see <see cref="GetInformationLinkDescriptor(System.Guid)"/>). The InformationModelManager can be used to 
    /// create new information links and modify them (see <see cref="BrowseForInformationLink()"/> and <see cref="GetInformationLinkDescriptor(System.Guid)"/>).
    /// </remarks>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(6, 0)]
    public sealed class InformationLinkDataSource : DataSource
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger(typeof(InformationLinkDataSource));

        //REMEMBER:
        //When adding new fields, remember to check the persistence logic in InsertDataTablePostprocessor
        //since it needs at least the Path information to support import from IL nodes in Elteno Professional.
        //Also remember to update the InformationLinkHistoryBuilder with new information.

        private Guid informationLinkId;
        private InformationLinkElement informationLink;
        private string documentTitle;
        private string path;

        /// <summary>
        /// Containing information about the parameter value(s) for CtxSN composite parameters, and about the parameter 
        /// values for pattern match parameters that have been prompted.
        /// </summary>
        private List<Parameter> promptedParameters;

        private List<Parameter> presetParameters;
        [NonSerialized] private List<Parameter> globalParameters;
        [NonSerialized] private bool hasUserDependentData;
        //this jobspec variable is used as a cache from OnBeforeConnect to ConnectCore to avoid that a new JobSpec is 
        //created within a small timespan. Sharing a single jobspec per data operation would be preferrable but more work.
        [NonSerialized] private JobSpec jobSpec;

        [NonSerialized]

        //Used for creating Insert empty DataTable/page.
        private bool suppressReplacementPrompting;

        [NonSerialized] private bool showUseOnDemandButtonInPrompt;
        [NonSerialized] private bool forceUseOnDemand;

        #endregion

        #region Construction

        /// <summary>
        /// Default constructor
        /// </summary>
        [ApiVersion("2.0")]
        public InformationLinkDataSource()
        {
            ReuseSettingsWithoutPrompting = false;
            suppressReplacementPrompting = false;
            showUseOnDemandButtonInPrompt = false;
        }

        ///<summary>
        /// Initializes a new instance.
        /// Use this constructor when you are not responsible for creating the information link or 
        /// when you do not have access to a loaded information link. The Information Designer will
        /// retrieve the information link from the Elteno server, and prompt the user for parameters.
        ///</summary>
        /// <param name="informationLinkId">The id for the information link you want to execute through
        /// the ZALVINIA.</param>
        [ApiVersion("2.2.0")]
        [Obsolete("Use a constructor that takes a guid id instead.")]
        public InformationLinkDataSource(string informationLinkId) : this(GuidConverter.Convert(informationLinkId))
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// Use this constructor when you are not responsible for creating the information link or 
        /// when you do not have access to a loaded information link. The Information Designer will
        /// retrieve the information link from the Elteno server, and prompt the user for parameters.
        /// </summary>
        /// <param name="informationLinkId">The id for the information link you want to execute through
        /// the ZALVINIA.</param>
        [ApiVersion("3.1.0")]
        public InformationLinkDataSource(Guid informationLinkId) : this(informationLinkId, null, null)
        {
        }

        ///<summary>
        /// Initializes a new instance.
        /// Use this constructor when you are not responsible for creating the information link or 
        /// when you do not have access to a loaded information link. The Information Designer will
        /// retrieve the information link from the Elteno server, and prompt the user for parameters.
        ///</summary>
        /// <param name="informationLinkLibraryItem">The library item for the information link you want to execute through
        /// the ZALVINIA. For this constructor it is preferable to use the {itemtype}.Id as the entryType is not used</param>
        [ApiVersion("3.0.0")]
        public InformationLinkDataSource(LibraryItem informationLinkLibraryItem):this(informationLinkLibraryItem.Id,null,null)
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// Use this constructor when you are not responsible for creating the information link or 
        /// when you do not have access to a loaded information link.
        /// Supplying parameters will avoid prompting (unless the information model decides otherwise).
        /// </summary>
        /// <param name="informationLinkId">The id for the information link you want to execute through
        /// the ZALVINIA.</param>
        /// <param name="parameters">The parameters that will be supplied to the information link when executed.</param>
        [ApiVersion("2.0")]
        [Obsolete("Use the overload with a Guid id instead.")]
        public InformationLinkDataSource(string informationLinkId, IList<InformationLinkParameter> parameters)
            : this(GuidConverter.Convert(informationLinkId), parameters, null)
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// Use this constructor when you are not responsible for creating the information link or 
        /// when you do not have access to a loaded information link.
        /// Supplying parameters will avoid prompting (unless the information model decides otherwise).
        /// </summary>
        /// <param name="informationLinkId">The id for the information link you want to execute through
        /// the ZALVINIA.</param>
        /// <param name="parameters">The parameters that will be supplied to the information link when executed.</param>
        [ApiVersion("3.1.0")]
        public InformationLinkDataSource(Guid informationLinkId, IEnumerable<InformationLinkParameter> parameters)
            : this(informationLinkId, parameters, null)
        {
        }

        ///<summary>
        /// Initializes a new instance.
        /// Use this constructor when you are not responsible for creating the information link or 
        /// when you do not have access to a loaded information link.
        /// Supplying parameters will avoid prompting (unless the information model decides otherwise).
        ///</summary>
        /// <param name="informationLinkId">The id for the information link you want to execute through
        /// the ZALVINIA.</param>
        /// <param name="parameters">The parameters that will be supplied to the information link when executed.</param>
        /// <param name="documentTitle">A descriptive, localized title for the produced SBDF text file.</param>
        [ApiVersion("2.0")]
        [Obsolete("Use the overload with a Guid id instead.")]
        public InformationLinkDataSource(string informationLinkId, IList<InformationLinkParameter> parameters,
                                         string documentTitle)
            : this(GuidConverter.Convert(informationLinkId), parameters, documentTitle)
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// Use this constructor when you are not responsible for creating the information link or 
        /// when you do not have access to a loaded information link.
        /// Supplying parameters will avoid prompting (unless the information model decides otherwise).
        /// </summary>
        /// <param name="informationLinkId">The id for the information link you want to execute through
        /// the ZALVINIA.</param>
        /// <param name="parameters">The parameters that will be supplied to the information link when executed.</param>
        /// <param name="documentTitle">A descriptive, localized title for the produced SBDF text file.</param>
        [ApiVersion("3.1.0")]
        public InformationLinkDataSource(Guid informationLinkId, IEnumerable<InformationLinkParameter> parameters,
                                         string documentTitle) : this()
        {
            Robustness.ValidateArgumentNotNull("informationLinkId", informationLinkId);
            this.informationLinkId = informationLinkId;
            presetParameters = InformationLinkParameter.ToParameters(parameters);
            this.documentTitle = documentTitle;
        }

        ///<summary>
        /// Initializes a new instance.
        /// Use this constructor where you have retrieved an InformationLinkElement using the TIS itself.
        ///</summary>
        ///<param name="informationLink">The information link from where to load data.</param>
        /// <param name="parameters">The parameters that will be supplied to the information link when executed.</param>
        internal InformationLinkDataSource(InformationLinkElement informationLink,
                                           IList<InformationLinkParameter> parameters) :
                                               this(informationLink, parameters, false)
        {
        }

        internal InformationLinkDataSource(InformationLinkElement informationLink,
                                           IList<InformationLinkParameter> parameters, bool isReferenced) : this()
        {
            Robustness.ValidateArgumentNotNull("informationLink", informationLink);
            this.informationLink = informationLink;
            if (isReferenced)
            {
                Robustness.ValidateArgumentNotEmptyGuidAfterContractBlock("InformationLink.Id", informationLink.Id);
                informationLinkId = informationLink.Id;
            }

            presetParameters = InformationLinkParameter.ToParameters(parameters);
            if (!String.IsNullOrEmpty(informationLink.Name))
                documentTitle = informationLink.Name;
        }

        /// <summary>
        /// The clone shares the element, parameter lists and job spec by reference, so changes to
        /// their contents are visible in both instances. forceUseOnDemand is not copied and resets
        /// to false.
        /// </summary>
        internal override DataSource Clone()
        {
            return new InformationLinkDataSource()
            {
                IsPromptingAllowed = IsPromptingAllowed,
                ReuseSettingsWithoutPrompting = ReuseSettingsWithoutPrompting,
                documentTitle = documentTitle,
                path = path,
                informationLink = informationLink,
                informationLinkId = informationLinkId,
                promptedParameters = promptedParameters,
                presetParameters = presetParameters,
                globalParameters = globalParameters,
                hasUserDependentData = hasUserDependentData,
                jobSpec = jobSpec,
                suppressReplacementPrompting = suppressReplacementPrompting,
                showUseOnDemandButtonInPrompt = showUseOnDemandButtonInPrompt
            };
        }

        #endregion

        #region Properties

        ///<summary>
        ///Gets the InformationLinkId.
        ///</summary>
        [ApiVersion("2.0")]
        [Obsolete("Use Id instead.")]
        public string InformationLinkId
        {
            [ApiVersion("2.0")] get { return GuidConverter.Convert(Id); }
            [ApiVersion("2.0")] set { Id = GuidConverter.Convert(value); }
        }

        /// <summary>
        /// Gets the ID of the information link to execute.
        /// </summary>
        public Guid Id
        {
            // The id takes precedence over the element. Setting the id drops the element so the
            // next connect loads it from the server.
            [ApiVersion("3.1.0")]
            get
            {
                if (informationLinkId != Guid.Empty)
                {
                    return informationLinkId;
                }
                else if (informationLink != null)
                {
                    return informationLink.Id;
                }
                return Guid.Empty;
            }
            [ApiVersion("3.1.0")]
            set
            {
                informationLinkId = value;
                informationLink = null;
            }
        }

        ///<summary>
        ///Gets the information link to execute, internal wrapper for maintaining binary format.
        ///</summary>
        internal InformationLinkElement InformationLink
        {
            get { return informationLink; }
            set { informationLink = value; }
        }

        ///<summary>
        /// Gets a value indicating that information link is on demand loadable 
        ///</summary>
        internal override bool IsOnDemandLoadable
        {
            get { return true; }
        }

        ///<summary>
        /// The information link is on demand loadable but upon adding only the information model, the service will add the data
        ///</summary>
        ///<returns>A value indicating that information link is on demand loadable, but will directly load data upon adding.</returns>
        internal override SupportedImportCapabilities SupportedImportCapabilities
        {
            get
            {
                // On demand is always supported. Import (which adds the information model and
                // then its data) is withdrawn once the user has chosen on-demand in the prompt.
                var result = SupportedImportCapabilities.OnDemand;
                return result | (forceUseOnDemand ? 0 : SupportedImportCapabilities.Import);
            }
        }

        ///<summary>
        ///Gets the statuses of the data sources referenced by the cached job specification.
        ///</summary>
        internal IEnumerable<DataSourceStatus> DataSourceStatuses
        {
            // Throws if no job spec is cached yet; GetInformationLinkDataSourcesUsed checks for
            // that before reading this.
            get { return jobSpec.dataSourceStatusesRefs; }
        }

        /// <summary>
        /// Gets a value indicating whether the information link is referenced by its library id.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal bool IsReferenced
        {
            // An embedded element that has its own id is not counted as referenced; only the
            // stored id decides.
            get { return informationLinkId != Guid.Empty; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether prompting for missing data should be suppressed.
        /// </summary>
        internal bool SuppressReplacementPrompting
        {
            get { return suppressReplacementPrompting; }
            set { suppressReplacementPrompting = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Use On-demand button should be displayed in the Prompt dialog.
        /// </summary>
        internal bool ShowUseOnDemandButtonInPrompt
        {
            get { return showUseOnDemandButtonInPrompt; }
            set { showUseOnDemandButtonInPrompt = value; }
        }

        protected override bool SupportsWebPromptingCore()
        {
            return true;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets or sets the collection of parameters that by default will
        /// be used when executing the information link.
        /// These parameters will not be used if a parameter of the same kind is prompted.
        /// Any prompted parameters not specified in this collection will not be saved.
        /// </summary>
        [ApiVersion("2.0")]
        public IList<InformationLinkParameter> Parameters
        {
            [ApiVersion("2.0")] get { return InformationLinkParameter.ToInformationLinkParameters(presetParameters); }
            [ApiVersion("2.0")] set { presetParameters = InformationLinkParameter.ToParameters(value); }
        }

        /// <summary>
        /// Merge order: global parameters first, then prompted ones, then preset ones whose element
        /// id was not already prompted. A prompted value therefore replaces a preset for the same
        /// element, while globals are never filtered.
        /// </summary>
        internal IList<Parameter> GetAllParameters()
        {
            var result = new List<Parameter>();
            if (globalParameters != null)
            {
                result.AddRange(globalParameters);
            }

            var promptedIds = new HashSet<Guid>();
            if (promptedParameters != null)
            {
                foreach (var parameter in promptedParameters)
                {
                    result.Add(parameter);
                    promptedIds.Add(parameter.ElementId);
                }
            }

            if (presetParameters != null)
            {
                result.AddRange(presetParameters.Where(p => !promptedIds.Contains(p.ElementId)));
            }

            return result;
        }

        ///<summary>
        /// Find all information links matching the provided search pattern.
        /// All element ids can be returned without the underlying information links being loaded.
        ///</summary>
        ///<param name="searchExpression">A search pattern for information to match. Pattern matching syntax uses * 
        /// for zero or more matching characters and ? for a single matching character. </param>
        ///<returns>A InformationLinkDescriptorCollection containing all element ids matching the search pattern.</returns>
        [ApiVersion("2.2.0")]
        public static InformationLinkDescriptorCollection FindAll(string searchExpression)
        {
            try
            {
                var informationModelManager = GetInformationModelManager(null);
                var searchParameters = new SearchParameters();
                searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.InformationLink));
                searchParameters.SearchPattern = searchExpression;
                var entries = informationModelManager.Search(searchParameters);
                var entryList = new List<Guid>();
                foreach (LibraryEntry entry in entries)
                {
                    entryList.Add(entry.Id);
                }
                return new InformationLinkDescriptorCollection(informationModelManager, entryList);
            }
            catch (InformationModelException ex)
            {
                throw new ImportException("Search failed", ex);
            }
        }

        /// <summary>
        /// Gets an InformationLinkDescriptor from an id representing an information link.
        /// The information link will be loaded from the server.
        /// </summary>
        /// <param name="informationLinkId">The Id of the information link that needs to be read.</param>
        /// <returns>An InformationLinkDescriptor object containing all necessary information for a server data source.</returns>
        [ApiVersion("2.2.0")]
        [Obsolete("Use the overload with a Guid informationLinkId instead.")]
        public static InformationLinkDescriptor GetInformationLinkDescriptor(string informationLinkId)
        {
            return GetInformationLinkDescriptor(GuidConverter.Convert(informationLinkId));
        }

        /// <summary>
        /// Gets an InformationLinkDescriptor from an id representing an information link.
        /// The information link will be loaded from the server.
        /// </summary>
        /// <param name="informationLinkId">The Id of the information link that needs to be read.</param>
        /// <returns>An InformationLinkDescriptor object containing all necessary information for a server data source.</returns>
        [ApiVersion("3.1.0")]
        public static InformationLinkDescriptor GetInformationLinkDescriptor(Guid informationLinkId)
        {
            try
            {
                var informationModelManager = GetInformationModelManager(null);
                // A loaded element that is not an information link yields null instead of
                // throwing.
                var element = informationModelManager.LoadElement(informationLinkId) as InformationLinkElement;
                return element == null ? null : new InformationLinkDescriptor(element, informationModelManager);
            }
            catch (InformationModelException ex)
            {
                throw new ImportException("Read descriptor failed", ex);
            }
        }

        /// <summary>
        /// Prompts the user with an information link selection dialog where the user can select
        /// an information link.
        /// </summary>
        /// <returns>An InformationLinkDescriptor object containing all necessary information for a server data source.</returns>
        [ApiVersion("2.2.0")]
        public static InformationLinkDescriptor BrowseForInformationLink()
        {
            var informationLinkElement = BrowseForInformationLinkInternal();
            if (informationLinkElement != null)
            {
                return new InformationLinkDescriptor(informationLinkElement, GetInformationModelManager(null));
            }
            return null;
        }

        #endregion

        internal override ImmutableList<Guid> GetInformationLinkDataSourcesUsed()
        {
            var builder = new ImmutableListBuilder<Guid>(Array.Empty<Guid>());
            if (jobSpec != null)
            {
                foreach (var dataSourceStatus in DataSourceStatuses)
                {
                    builder.Add(new Guid(dataSourceStatus.dataSourceId));
                }
            }

            return builder.Build();
        }

        #region Internal methods

        /// <summary>
        /// Prompts the user with an information link selection dialog where the user can select
        /// an information link.
        /// </summary>
        /// <returns>An InformationLinkElement object containing the Information Model for the selected information link.</returns>
        [DoNotUseOutsideAssembly]
        internal static InformationLinkElement BrowseForInformationLinkInternal()
        {
            var promptService = AnalysisServices.GetService<PromptService>();
            var informationModelManager = AnalysisServices.GetService<InternalInformationModelManager>();
            var model = new InformationLinkPromptModel(AnalysisServices.GetService<InternalLibraryManager>(),
                                                       informationModelManager, AnalysisServices.GetService<PreferenceManager>());
            // Returns null when prompting is unavailable or not allowed, when the user cancels, or
            // when nothing was selected. A selection is reloaded as a full element by its id.
            if (promptService != null && promptService.IsPromptingAllowed
                && promptService.Prompt(model) == PromptResult.Ok && model.InformationLink != null)
            {
                return (InformationLinkElement) informationModelManager.LoadElement(model.InformationLink.Id);
            }
            return null;
        }

        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            return DataSourceNode.Create("InformationLink.svg", DocumentTitle);
        }

        internal override bool TryGetSourceInfo(out string sourceInfo)
        {
            // NOTE! Do not change this without modifying DataFunctionReferenceBuilder.CreateInformationLinkReference!
            if (Id == Guid.Empty)
            {
                sourceInfo = Resources.AnonymousInformationLink;
                return true;
            }

            sourceInfo = !String.IsNullOrEmpty(path) ? path : GuidConverter.Convert(Id);
            return true;
        }

        internal override bool TryGetMruListItem(out MRUListItem mruListItem)
        {
            // An unnamed or anonymous link gets no MRU entry.
            if (Id == Guid.Empty || string.IsNullOrEmpty(Name))
            {
                mruListItem = null;
                return false;
            }

            mruListItem = new MRUListLibraryItem(Id, Name, InternalLibraryItemType.KnownType.InformationLink);
            return true;
        }

        internal override bool ProducerIsEditable(DataColumnProducer producer)
        {
            var connectivityService = producer.Context.GetService<ConnectivityService>();
            if (!connectivityService.IsOnline)
            {
                return false;
            }
            LicenseManager licenseManager = producer.Context.GetService<LicenseManager>();
            if (!licenseManager.IsEnabled(LicensedFeatures.LoadDataOnDemand) ||
                !licenseManager.IsEnabled(LicensedFeatures.OpenInformationLinks))
            {
                return false;
            }

            // Only referenced links are editable; embedded ones are not, even when online and
            // licensed.
            return informationLinkId != Guid.Empty;
        }

        #endregion

        /// <summary>
        /// This function is used to handle folder versioning for containerized storage.
        /// </summary>
        internal override Set<Guid> GetLibraryDependencies()
        {
            Set<Guid> analysisDependencies = new Set<Guid>();

            if (Id != Guid.Empty)
            {
                analysisDependencies.Add(Id);
            }
            else if (informationLink != null)
            {
                var referencedItems = new HashSet<Guid>();
                informationLink.AddLibraryDependencies(referencedItems);
                analysisDependencies.AddRange(referencedItems);
            }
            
            return analysisDependencies;
        }

        /// <summary>
        /// An embedded element is kept because it cannot be reloaded; only a referenced link drops
        /// it.
        /// </summary>
        internal override void ClearCachedInformation()
        {
            base.ClearCachedInformation();
            jobSpec = null;
            if (informationLinkId != Guid.Empty)
            {
                informationLink = null;
            }
        }

        /// <summary>
        /// This overload always throws, so callers must use the overload that takes load settings.
        /// </summary>
        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider,
                                                            DataSourcePromptMode promptMode)
        {
            throw new InvalidOperationException("The overload with loadsettings should always be called instead");
        }

        /// <summary>
        /// A pivot transformation, an unloaded element, or a procedure that includes all result
        /// columns means the column names are only known after running the query.
        /// </summary>
        internal bool NeedToExecuteToGetMetadata()
        {
            InformationLinkElement ilElement = InformationLink;
            if (ilElement == null || ilElement.Transformation is PivotTransformation)
                return true;

            //Cannot get metadata (column names) if query has includeAllResultsColumns set to true and execution is not done.
            CachedInformationModelElements cache = ilElement.CachedElements;
            foreach (var reference in ilElement.ElementReferences)
            {
                InformationModelElement element = cache[reference.ElementId];
                if (element.ElementType == ElementType.Procedure)
                {
                    var pElem = (ProcedureElement) element;
                    if (pElem.IncludeAllResultColumns)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal bool HasNamedParameters
        {
            get { return informationLink.NamedParameterDefinitions.Count > 0; }
        }

        internal override DataOrigin CreateOrigin()
        {
            return DataOrigin.InformationLink(InformationLink.Id, InformationLink.Name);
        }

        internal override DataSourceConnection ConnectCore(IServiceProvider serviceProvider,
                                                           DataSourcePromptMode promptMode,
                                                           DataLoadSettings loadSettings)
        {
            // A full prompt drops the cached element and job spec for referenced links so that
            // parameters changed by the prompt produce a fresh job spec. Embedded links keep their
            // element because nothing else could rebuild it.
            if (promptMode == DataSourcePromptMode.All)
            {
                //reset the jobSpec which means that the job spec might be refreshed since the parameters might have changed
                if (informationLinkId != Guid.Empty)
                {
                    informationLink = null;
                    jobSpec = null;
                }
            }

            var importContext = new ImportContext(serviceProvider);

            // With neither an id nor an element there is nothing to ask the server for, so the
            // connection fails here.
            if (informationLinkId == Guid.Empty && informationLink == null)
                throw new ImportException("No information link was specified.");

            bool pathRetrieved = false;
            // A cached job spec whose data sources use authentication is thrown away. Refetching
            // it raises an InformationModelException that the handling below can act on, rather
            // than a ClientSessionException later.
            if (jobSpec != null && jobSpec.dataSourceStatusesRefs != null)
            {
                var hasAuthentication = false;
                foreach (DataSourceStatus status in jobSpec.dataSourceStatusesRefs)
                {
                    hasAuthentication = hasAuthentication || status.authenticationEnabled;
                }

                if (hasAuthentication)
                {
                    //Removing cached jobspec if it has authentication, since otherwise we will get a ClientSessionException instead of an InformationModelException.
                    jobSpec = null;
                }
            }

            // This context is handed on to the connection on success. Every failure path from here
            // until the connection is built must dispose it before rethrowing.
            var httpOperationContext = HttpOperationContext.Create();

            //if it wasn't a member variable then might need to expand try to cover these calls too
            try
            {
                if (jobSpec == null)
                {
                    jobSpec = GetJobSpec(serviceProvider);
                }
            }
            catch (InformationModelException ex)
            {
                
                var promptService = importContext.GetServiceInternal<IPromptUserService>();
                // Missing-link handling only applies to a referenced link that failed with an
                // invalid element id or a data source error, when replacement prompting is not
                // suppressed and the prompt service either is absent or can show the
                // missing-source prompt. Every other failure is tagged as missing linked data and
                // rethrown.
                if (!(promptService == null || promptService.CanPrompt(typeof(MissingLibrarySourcePromptModel))) || SuppressReplacementPrompting ||
                    informationLink != null || Id == Guid.Empty ||
                    (ex.FaultCode != InformationModelExceptionFaultCode.InvalidElementId &&
                     ex.FaultCode != InformationModelExceptionFaultCode.DataSourceError))
                {
                    ex.Data["MissingLinkedData"] = true;
                    httpOperationContext.Dispose();
                    throw;
                }

                // The library path is looked up only to show it in the missing-link prompt. A
                // library failure is ignored and the saved path is left as it was.
                var libraryManager = importContext.GetServiceInternal<InternalLibraryManager>();
                try
                {
                    string additionalPath = libraryManager.IdToPath(Id);
                    if (!string.IsNullOrEmpty(additionalPath))
                    {
                        pathRetrieved = true;
                        path = additionalPath;
                    }
                }
                catch (LibraryException)
                {
                    //We have no path to save from dxp.library
                }
            }
            catch
            {
                httpOperationContext.Dispose();
                throw;
            }

            // jobSpec is still null only when the handler above swallowed the exception, that is,
            // when the link is missing and replacement may be offered.
            if (jobSpec == null)
            {
                try
                {
                    var promptService = importContext.PromptService;
                    // Without prompting there is no way to pick a replacement, so the load fails
                    // with a user-visible message.
                    if (promptMode == DataSourcePromptMode.None || !promptService.IsPromptingAllowed)
                    {
                        throw  new ImportException("The referenced information link (" + informationLinkId + ") could not be loaded from the server.").SetUserMessage(Resources.Trail_InformationLink_FailedToLoad, true);
                    }

                    // The checks run in order and a later match overwrites an earlier one. The
                    // last applicable choice therefore wins: empty table, then empty data for this
                    // source, then top-level data, then source data. For example, if both
                    // UseSourceData and LoadEmptyDataTable were applied to all, LoadEmptyDataTable
                    // is used.
                    var applyToAll = loadSettings.ApplyToAllMissingInformationLinks;
                    var effective = MissingLibrarySourceStrategy.None;

                    if (applyToAll.Contains(MissingLibrarySourceStrategy.UseSourceData) && loadSettings.CanTryLoad)
                        effective = MissingLibrarySourceStrategy.UseSourceData;
                    if (applyToAll.Contains(MissingLibrarySourceStrategy.UseTopLevelData) && loadSettings.HasTopLevelData)
                        effective = MissingLibrarySourceStrategy.UseTopLevelData;
                    if (applyToAll.Contains(MissingLibrarySourceStrategy.LoadEmptyDataForThisSource))
                        effective = MissingLibrarySourceStrategy.LoadEmptyDataForThisSource;
                    if (applyToAll.Contains(MissingLibrarySourceStrategy.LoadEmptyDataTable))
                        effective = MissingLibrarySourceStrategy.LoadEmptyDataTable;

                    MissingLibrarySourcePromptModel model = null;
                    // The user is prompted only when no remembered choice applies. Ticking
                    // apply-to-all adds the choice to the shared load settings so later missing
                    // links skip the prompt.
                    if (effective == MissingLibrarySourceStrategy.None)
                    {
                        model = MissingLibrarySourcePromptModel.FromInformationLink(informationLinkId, path,
                                                                                    importContext,
                                                                                    loadSettings.CanLoadEmpty,
                                                                                    pathRetrieved, loadSettings.CanTryLoad,
                                                                                    loadSettings.HasTopLevelData, loadSettings.EnableApplyToAllMissing);
                        if (promptService.Prompt(model) == PromptResult.Cancel)
                            throw new PromptCanceledException();
                        effective = model.SelectedStrategy;
                        if (model.ApplyToAll)
                            applyToAll.Add(effective);
                    }

                    switch (effective)
                    {
                        // None is reached only through the prompt, so model is not null here. If
                        // the user picked another link, this source is repointed to it. If no new
                        // entry was picked, the job spec fetch below retries the same link.
                        case MissingLibrarySourceStrategy.None:
                            if (model.NewEntry != null)
                            {
                                var informationModelManager = GetInformationModelManager(importContext);
                                var element = (InformationLinkElement) informationModelManager.LoadElement(model.NewEntry.Id);
                                informationLink = element;
                                informationLinkId = informationLink.Id;
                            }
                            break;
                        case MissingLibrarySourceStrategy.LoadEmptyDataTable:
                            //This class knows very little about the SourceNode and need to specialize the exception type to be able to catch it later.
                            throw new LoadEmptyDataException();
                        case MissingLibrarySourceStrategy.LoadEmptyDataForThisSource:
                            // The load report is touched only on the application thread.
                            if (importContext.GetService<ApplicationThread>().IsCurrentThreadApplicationThread)
                            {
                                DataManager dataManager = importContext.GetServiceInternal<DataManager>();
                                if (dataManager != null)
                                {
                                    dataManager.LoadReport.AddWarning(Resources.Trail_InformationLink_InvalidElement);
                                }
                            }
                            // The connection returns early, skipping the named parameters, prompts
                            // and user-dependence checks further down.
                            return DataSourceConnection.CreateEmptyDataConnection(this, serviceProvider);
                        case MissingLibrarySourceStrategy.UseSourceData:
                        // Keeping existing data is signalled by an exception because this class
                        // cannot reach the source node; the caller catches that specific type.
                        case MissingLibrarySourceStrategy.UseTopLevelData:
                            //This class knows very little about the SourceNode and need to specialize the exception type to be able to catch it later.
                            throw new KeepExistingDataException();
                        default:
                            throw new EnumNotImplementedException<MissingLibrarySourceStrategy>(effective);
                    }

                    jobSpec = GetJobSpec(serviceProvider);
                }
                catch
                {
                    httpOperationContext.Dispose();
                    throw;
                }
            }

            // The element is always rebuilt from the job spec, so the name and path below reflect
            // the server copy.
            informationLink = new InformationLinkElement(jobSpec);

            if (string.IsNullOrEmpty(documentTitle))
            {
                documentTitle = informationLink.Name;
            }

            path = informationLink.Path;
            // Named parameters must be resolved before the prompts run, because
            // PromptInformationLink reads globalParameters.
            var hasNamedParameters = UpdateNamedParameters(jobSpec,
                                                           (importContext.ParameterManager as
                                                            ConfigurationParameterManager));
            // ManageParametersAndPrompts is an iterator, so none of its body, including
            // obsolete-parameter removal, runs until the connection enumerates it.
            var connecting = ManageParametersAndPrompts(jobSpec, importContext, promptMode);

            // Once set, this flag stays true for the life of the instance, even if the link
            // changes.
            if (!hasUserDependentData)
            {
                hasUserDependentData = informationLink.IsUserDependent();
            }

            return new InformationLinkDataSourceConnection(this, importContext, connecting, hasNamedParameters,
                                                           httpOperationContext){HasUserDependentData = hasUserDependentData};
        }

        ///<summary>
        /// Retrieves the complete Job Specification from the server.
        ///</summary>
        ///<returns>The job specifications.</returns>
        [DoNotUseOutsideAssembly]
        internal JobSpec GetJobSpec()
        {
            InternalInformationModelManager informationModelManager = GetInformationModelManager(null);
            try
            {
                if (informationLink != null)
                {
                    return informationModelManager.GetJobSpecForLink(informationLink);
                }

                return informationModelManager.GetJobSpecForId(Id);
            }
            catch (InformationModelException ex)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Failed to retrieve job spec.", ex);
                }
                throw;
            }
        }

        [DoNotUseOutsideAssembly]
        internal JobSpec GetJobSpec(IServiceProvider serviceProvider)
        {
            InternalInformationModelManager informationModelManager = GetInformationModelManager(serviceProvider);
            try
            {
                if (informationLink != null)
                {
                    return informationModelManager.GetJobSpecForLink(informationLink);
                }

                return informationModelManager.GetJobSpecForId(Id);
            }
            catch (InformationModelException ex)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Failed to retrieve job spec.", ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Obsolete prompted and preset parameters are dropped before prompting so the prompt does
        /// not get values for elements no longer in the link. After prompting, prompted parameter
        /// names are refreshed from the cached elements so renamed elements show their current
        /// names.
        /// </summary>
        private IEnumerable<object> ManageParametersAndPrompts(JobSpec jobSpec, IServiceProvider serviceProvider,
                                                               DataSourcePromptMode promptMode)
        {
            IList<Parameter> procedureParameters = GetProcedureParameters(informationLink);
            promptedParameters = RemoveObsoleteParameters(promptedParameters, informationLink, procedureParameters);
            presetParameters = RemoveObsoleteParameters(presetParameters, informationLink, procedureParameters);


            if (promptMode != DataSourcePromptMode.None)
            {
                // Prompt information link parameters, and if any parameters were prompted from
                // the user, store the result.
                foreach (object o in PromptInformationLink(jobSpec, serviceProvider, promptMode))
                    yield return o;
            }

            if (promptedParameters != null)
            {
                CachedInformationModelElements cache = informationLink.CachedElements;
                foreach (Parameter parameter in promptedParameters)
                {
                    InformationModelElement element;
                    if (cache.TryGetValue(parameter.ElementId, out element))
                    {
                        parameter.Name = element.Name;
                    }
                }
            }
        }

        private static IList<Parameter> GetProcedureParameters(InformationLinkElement informationLink)
        {
            var parameters = new List<Parameter>();
            foreach (InformationModelElement informationModelElement in informationLink.CachedElements.Values)
            {
                var procedure = informationModelElement as ProcedureElement;
                if (procedure != null)
                {
                    parameters.AddRange(procedure.Parameters);
                }
            }

            return parameters;
        }

        /// <summary>
        /// Returns null for null input so a source that never had parameters stays null. A
        /// composite parameter is kept once, without further checks.
        /// </summary>
        private static List<Parameter> RemoveObsoleteParameters(IList<Parameter> parameters,
                                                                InformationLinkElement informationLink,
                                                                IList<Parameter> procedureParameters)
        {
            if (parameters == null)
            {
                return null;
            }
            var result = new List<Parameter>();
            
            foreach (Parameter parameter in parameters)
            {
                if (parameter.IsComposite)
                {
                    result.Add(parameter); // NOTE! No validation of CtxSNC parameters currently being done, since
                    // this infrastructure simply isn't available in the InformationModel (API)
                    // library.
                    continue;
                }

                if (parameter.IsNamed)
                {
                    //globalParameters are initialized during the processing so do not process them here
                    result.Add(parameter); //Named parameters reside in the informationLink root and are not part of the element collection.
                }
                else
                {
                    // A non-named parameter is kept only if its element or procedure still exists
                    // in the link.
                    if (!informationLink.ContainsElementOrProcedure(parameter.ElementId))
                        continue;

                    // Check if parameter is a pattern match (regular expression) parameter.
                    if (parameter.PromptType != null)
                    {
                        // Filter elements can be regular expressions, which means that a vague element identifier cannot be
                        // validated directly against filter elements. Search in each filter element for a matching parameter (if no
                        // match is found, a new default parameter will be prompted later).
                        if (Parameter.FindMatchingParameter(parameter, informationLink.PromptableFilters) != null ||
                            Parameter.FindMatchingParameter(parameter, procedureParameters) != null)
                            result.Add(parameter);
                    }
                    else
                    {
                        // Parameter is being stored at the information link level, and contains a direct reference
                        // to an element identifier.

                        result.Add(parameter);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Credential prompts come first, then one sequential prompt model. Results are read only
        /// after the consumer has handled the yielded model, which is why they are read after the
        /// yield.
        /// </summary>
        private IEnumerable<object> PromptInformationLink(JobSpec jobSpec, IServiceProvider serviceProvider,
                                                          DataSourcePromptMode promptMode)
        {
            InternalInformationModelManager informationModelManager = GetInformationModelManager(null);
            if (promptMode != DataSourcePromptMode.None)
            {
                foreach (var prompt in informationModelManager.GetCredentialsPromptModels(jobSpec, true))
                    yield return prompt;
            }

            var allParameters = new List<Parameter>();
            if (presetParameters != null)
                allParameters.AddRange(presetParameters);
            if (globalParameters != null)
                allParameters.AddRange(globalParameters);

            var promptModel = new SequentialPromptModel(serviceProvider, informationLink, allParameters,
                                                        promptedParameters, promptMode, showUseOnDemandButtonInPrompt);

            if (promptModel.NeedsPrompt)
            {
                yield return promptModel;
                promptedParameters = new List<Parameter>(promptModel.GetResultParameters());
                // This turns off the InformationModel import capability for this source.
                forceUseOnDemand = promptModel.UseOnDemandButtonClicked;
            }
        }

        /// <summary>
        /// Named parameters already supplied as presets are not resolved again. Every other named
        /// definition gets a value from the configuration parameter manager, which may prompt.
        /// Without that manager an unresolved definition fails the load.
        /// </summary>
        private bool UpdateNamedParameters(JobSpec jobSpec, ConfigurationParameterManager parameterManager)
        {
            // Case-insensitive keys. A duplicate named preset id makes Add throw.
            var presetParameterIds = new Dictionary<string, string>(10, StringComparer.InvariantCultureIgnoreCase);
            if (presetParameters != null)
            {
                foreach (Parameter parameter in presetParameters)
                {
                    if (parameter.IsNamed)
                    {
                        presetParameterIds.Add(parameter.ParameterId, null);
                    }
                }
            }
            // Global parameters are rebuilt from scratch on every connect and are not serialized.
            globalParameters = new List<Parameter>();
            informationLink.UpdateNamedParameterDefinitions(jobSpec);

            foreach (Parameter parameter in informationLink.NamedParameterDefinitions.Values)
            {
                if (!presetParameterIds.ContainsKey(parameter.ParameterId))
                {
                    if (parameterManager != null)
                    {
                        object value = parameterManager.GetOrPromptForParameterValue(parameter.ParameterId, GetParameterValueType(parameter));                
                        var newParameter = new Parameter(parameter);
                        // List values are copied into an object array; anything else, including
                        // null, is stored as a single value.
                        IList list = value as IList;
                        if (list != null)
                        {
                            var values = new object[list.Count];
                            int i = 0;
                            foreach (object v in list)
                            {
                                values[i] = v;
                                i++;
                            }
                            newParameter.Values = values;
                        }
                        else
                        {
                            newParameter.Value = value;
                        }
                        globalParameters.Add(newParameter);
                    }
                    else
                    {
                        throw ExceptionHelper.InvalidOperation("No value was provided for parameter " + parameter.ParameterId);
                    }
                }
            }
            return informationLink.NamedParameterDefinitions.Count > 0;
        }

        /// <summary>
        /// An undefined data type falls back to string. Multi-value parameters ask for
        /// IList&lt;T&gt;; for example, a multi-value integer parameter would request
        /// IList&lt;int&gt; if int is its representation type.
        /// </summary>
        private static Type GetParameterValueType(Parameter parameter)
        {
            var isList = parameter.AllowsMultipleValues;        
            DataType dataType = DataTypes.ToDataType(parameter.DataType);
            Type unwrappedType = dataType == DataType.Undefined ? typeof(string) : dataType.RepresentationType;
            return isList ? typeof (IList<>).MakeGenericType(unwrappedType) : unwrappedType;
        }

        /// <summary>
        /// Gets the title for the produced SBDF text file.
        /// </summary>
        [ApiVersion("2.0")]
        public override string DocumentTitle
        {
            [ApiVersion("2.0")]
            get
            {
                return documentTitle;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this data source supports being linked.
        /// </summary>
        [ApiVersion("2.0")]
        public override bool IsLinkable
        {
            [ApiVersion("2.0")]
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Generates the history information about the information link.
        /// </summary>
        /// <param name="builder">The dataHistoryBuilder for the information link</param>
        protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
        {
            if (Id.Equals(Guid.Empty))
            {
                builder.MainInformation = Resources.DataTableHistory_SourceDataFromInformationDesigner;
                builder.AddDetail(Resources.DataTableHistory_Type, Resources.DataTableHistory_AnynomousInformationLink);
            }
            else
            {
                builder.AddDetail(Resources.DataTableHistory_Type, Resources.DataTableHistory_InformationLink);
                string infoLinkPath = string.Empty; 
                // The element path is preferred; the saved path is used when the element path is
                // blank.
                if (informationLink != null && informationLink.Path != null)
                {
                    infoLinkPath = informationLink.Path;
                }
                if( String.IsNullOrWhiteSpace(infoLinkPath) && ! String.IsNullOrWhiteSpace(path))
                {
                    infoLinkPath = path;
                }
                builder.AddDetail(Resources.DataTableHistory_LibraryPath, infoLinkPath);
                builder.AddDetail(Resources.DataTableHistory_LibraryId, GuidConverter.Convert(Id));

                DataHistoryPromptValuesBuilder.GenerateDataHistory(builder, promptedParameters);
            }
        }

        #region Persistence

        /// <summary>
        /// Deserialization rule: a stored id is passed through the library redirector first, and
        /// the embedded element is read only when the redirected id is empty, so a referenced link
        /// is always re-fetched from the server instead of using a stale embedded copy.
        /// </summary>
        private InformationLinkDataSource(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            informationLinkId =
                LibraryEntryRedirector.GetRedirector(context).Redirect((Guid) info.GetValue("InformationLinkId", typeof (Guid)));
            if (informationLinkId == Guid.Empty)
            {
                informationLink = (InformationLinkElement) info.GetValue("InformationLink", typeof (InformationLinkElement));
            }
            promptedParameters = (List<Parameter>) info.GetValue("PromptParameters", typeof (List<Parameter>));
            presetParameters = (List<Parameter>) info.GetValue("PresetParameters", typeof (List<Parameter>));
            documentTitle = info.GetString("DocumentTitle");
            path = info.GetString("Path");
        }

        /// <summary>
        /// Populates a serialization info instance with the data needed to serialize this object.
        /// </summary>
        /// <param name="info">Serialization object to populate with data.</param>
        /// <param name="context">Serialization context with information on relations between the different serialized entities.</param>
        [ApiVersion("2.0")]
        public override sealed void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The id is written with a declared type of string while the reader casts the value
            // back to Guid, so both sides must change together or old and new files stop reading
            // each other.
            info.AddValue("InformationLinkId", informationLinkId, typeof (string));
            // The element is written even when an id exists; the reader only uses it when the id
            // is empty.
            info.AddValue("InformationLink", informationLink, typeof (InformationLinkElement));
            info.AddValue("PromptParameters", promptedParameters);
            info.AddValue("PresetParameters", presetParameters);
            info.AddValue("DocumentTitle", documentTitle);
            info.AddValue("Path", path);
        }

        #endregion

        /// <summary>
        /// The provider's manager is preferred and the global service is the fallback. If neither
        /// exists the load fails with an offline-mode message.
        /// </summary>
        private static InternalInformationModelManager GetInformationModelManager(IServiceProvider serviceProvider)
        {
            InternalInformationModelManager informationModelManager;
            if (serviceProvider == null ||
                serviceProvider.GetService<InternalInformationModelManager>() == null)
            {
                informationModelManager = AnalysisServices.GetService<InternalInformationModelManager>();
            }
            else
            {
                informationModelManager = serviceProvider.GetService<InternalInformationModelManager>();
            }
            AssertNotNull(informationModelManager);
            return informationModelManager;
        }

        private static void AssertNotNull(InternalInformationModelManager internalInformationModelManager)
        {
            if (internalInformationModelManager == null)
            {
                var exception = new ImportException("Could not find the needed service: internalInformationModelManager");
                exception.SetUserMessage(Resources.InformationLinksCannotBeOpenedInOfflineMode, true);
                throw exception;
            }
        }
    }
#pragma warning restore 1591
}
