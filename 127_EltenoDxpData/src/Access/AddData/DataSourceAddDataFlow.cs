/*
 * Adds one or more data sources as data tables; the sources come from file handles, a library
 * entry or a given collection. The single configure step connects to each source without prompting
 * and yields that source's prompt models. It collects the connected sources and gathers import
 * errors so they can be reported together after all sources have been tried. Commit turns each
 * configured source into an input, picking an on-demand input for information links with named
 * parameters when the controller supports that mode, and returns the inputs ordered by display
 * name. The committed sources are kept so that AddMruEntries can record them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.AddData {
    internal sealed class DataSourceAddDataFlow : AddDataFlow {
        /// <summary>
        /// dataSources is what the flow was created with. configuredDataSources is refilled by each
        /// Commit and read by AddMruEntries.
        /// </summary>
        private readonly IReadOnlyCollection<DataSource> dataSources;
        private readonly List<DataSource>                configuredDataSources;

        private DataSourceAddDataFlow(IReadOnlyCollection<DataSource> dataSources) {
            this.dataSources      = dataSources;
            configuredDataSources = new List<DataSource>();
        }

        /// <summary>
        /// Pairs each handle with the source opened from it and copies the handle's file name onto
        /// the source when the file was uploaded.
        /// </summary>
        public static DataSourceAddDataFlow FromFileHandles(IServiceProvider serviceProvider, IReadOnlyCollection<IFileHandle> fileHandles) {
            IEnumerable<FileDataSource> dataSources = CreateFileDataSourcesFromFilePaths(serviceProvider, fileHandles);

            var newSources = new List<FileDataSource>();
            // Zip drives the lazy opener in step with the handles, so a file that cannot be opened
            // throws its ImportException here, before any flow is built. The opener yields one
            // source per handle or throws, so the pairs line up.
            foreach (var (handle, source) in fileHandles.Zip(dataSources, (handle, source) => (handle,source)))
            {
                if (handle.IsUploadedFile)
                {
                    source.UploadedFileName = handle.FileName;
                }

                newSources.Add(source);
            }

            return FromDataSources(newSources);
        }

        public static DataSourceAddDataFlow FromDataSources(IReadOnlyCollection<DataSource> dataSources) {
            return new DataSourceAddDataFlow(dataSources);
        }

        /// <summary>
        /// Only information links and SBDF library data are accepted. Each type checks its own
        /// license before the source is created, and any other item type throws through
        /// ExceptionHelper.Argument.
        /// </summary>
        public static DataSourceAddDataFlow FromLibraryEntry(IServiceProvider serviceProvider, LibraryEntry libraryEntry) {
            var               licenseManager = serviceProvider.RequireService<LicenseManager>();
            DataSource dataSource;
            switch (libraryEntry.ItemType.Type) {
                case InternalLibraryItemType.KnownType.InformationLink:
                    ValidateHasLicenses("DataSourceAddDataFlow", licenseManager, LicensedFeatures.OpenInformationLinks);
                    // The on-demand button is offered in the first prompt. GetPromptRequests turns
                    // it off again after prompting completes.
                    dataSource = new InformationLinkDataSource(libraryEntry.Id, null, libraryEntry.Title) { ShowUseOnDemandButtonInPrompt = true };
                    break;
                case InternalLibraryItemType.KnownType.SbdfData:
                    ValidateHasLicenses("DataSourceAddDataFlow", licenseManager, LicensedFeatures.OpenLibraryData);
                    dataSource = new SbdfLibraryDataSource(libraryEntry, true);
                    break;
                default:
                    throw ExceptionHelper.Argument("Unsupported library entry type '{0}'", libraryEntry.ItemType.Type);
            }
            return new DataSourceAddDataFlow(new[] { dataSource });
        }

        /// <summary>
        /// Opens each handle lazily and requires the stored document to be a FileDataSource. A
        /// document that is not a DataSource and a DataSource that is not a FileDataSource each
        /// raise an ImportException. A FileLoadException is wrapped with the file name, and other
        /// exceptions pass through unchanged.
        /// </summary>
        private static IEnumerable<FileDataSource> CreateFileDataSourcesFromFilePaths(IServiceProvider serviceProvider,
                                                                           IEnumerable<IFileHandle> fileHandles) {
            var udpm = serviceProvider.RequireService<UserLevelPersistenceManager>();
            foreach (IFileHandle fileHandle in fileHandles) {
                FileDataSource fds;
                try {
                    using IDocumentFile docfile = udpm.Open(fileHandle);
                    var doc = docfile.GetDocument(serviceProvider) as DataSource;
                    if (doc is null)
                        throw new ImportException("A data source cannot be created from a DXP file.");
                    fds = doc as FileDataSource;
                    if (fds is null)
                        throw new ImportException("A file data source was expected.");
                } catch (System.IO.FileLoadException e) {
                    throw new ImportException("Could not open file '" + fileHandle.FileName + "'.", e);
                }
                yield return fds;
            }
        }

        protected override IEnumerable<AddDataStep> StartCore() {
            yield return new ConfigureDataSourcesStep(dataSources);
        }

        /// <summary>
        /// Both conditions must hold. An information link with named parameters still goes through
        /// the ordinary path when the controller lacks OnDemand mode, and so does one without named
        /// parameters.
        /// </summary>
        private static bool DefaultToOnDemand(InformationLinkDataSource dataSource, AddDataController controller) {
            return controller.SupportedImportModes.Contains(AddDataInput.ImportMode.OnDemand) && dataSource.HasNamedParameters;
        }

        public override IEnumerable<AddDataInput> Commit(AddDataStep lastStep) {
            var configureDataSourcesStep = lastStep as ConfigureDataSourcesStep;
            // Any step other than ConfigureDataSourcesStep, including null, throws
            // InvalidOperationException.
            if (!(lastStep is ConfigureDataSourcesStep)) {
                throw ExceptionHelper.InvalidOperation("Expected a configure data sources step.");
            }

            // Cleared first so that committing again does not duplicate the recent-items entries.
            configuredDataSources.Clear();
            var inputs = new List<AddDataInput>();
            foreach (DataSource dataSource in configureDataSourcesStep.ConfiguredDataSources) {
                configuredDataSources.Add(dataSource);
                string displayName = dataSource.DocumentTitle;
                // A null or empty title falls back to the default table name. A title longer than
                // NameString.MaxLength keeps only its first MaxLength characters, so one that is a
                // single character over the limit loses its last character.
                if (string.IsNullOrEmpty(displayName)) {
                    displayName = Resources.DefaultDataTableName;
                } else if (displayName.Length > NameString.MaxLength) {
                    displayName = displayName.Substring(0, NameString.MaxLength);
                }
                AddDataInput input;
                if (dataSource is InformationLinkDataSource infoLinkDataSource && DefaultToOnDemand(infoLinkDataSource, Context.AddDataController)) {
                        // This path takes the session and method registry from the data manager's
                        // context, while the path below takes them from the flow context.
                        input = InformationLinkDataOnDemandInput.Create(infoLinkDataSource, DataManager,
                                                                       DataManager.Context.GetService<CxxSession>(),
                                                                       DataManager.Context
                                                                                  .GetService<GlobalMethodRegistry>(),
                                                                       displayName);
                } else {
                    try {
                        input = DataSourceInput.CreateFromDataSource(DataManager, dataSource, displayName, Context.CxxSession, Context.GlobalMethodRegistry);
                    } catch {
                        foreach (AddDataInput addDataInput in inputs)
                            addDataInput.Dispose();
                        throw;
                    }
                }
                inputs.Add(input);
            }
            // Every input is created before ordering. Display names are compared with
            // NaturalStringNonDataComparer over a case-insensitive ordinal comparer.
            return inputs.OrderBy(inp => inp.DisplayName, new NaturalStringNonDataComparer(StringComparer.OrdinalIgnoreCase));
        }

        protected override void AddMruEntries(MRUListService mruListService) {
             // Sources whose TryGetMruListItem returns false are skipped.
             foreach(DataSource dataSource in configuredDataSources) {
                if(dataSource.TryGetMruListItem(out MRUListItem item)) {
                    mruListService.AddEntry(item);
                }
            }
        }

        private sealed class ConfigureDataSourcesStep : AddDataStep {
            private readonly IReadOnlyCollection<DataSource> dataSources;

            public ConfigureDataSourcesStep(IReadOnlyCollection<DataSource> dataSources) {
                this.dataSources      = dataSources;
                ConfiguredDataSources = new List<DataSource>();
            }

            /// <summary>
            /// Holds the connection's DataSource for each source that finished prompting. A source
            /// that failed or was abandoned is never added.
            /// </summary>
            public List<DataSource> ConfiguredDataSources { get; }

            public override void Init(AddDataStep previousStep) {
            }

            public override IEnumerable<PromptRequest> EnumerateModels(DataManager dataManager, AddDataFlowContext context) {
                IDocumentManager manager = dataManager.Context.GetService<IDocumentManager>();

                var exceptions = new List<ImportException>();
                foreach (DataSource dataSource in dataSources) {
                    // An ImportException from one source is collected and that source's remaining
                    // prompts are skipped, while the later sources are still enumerated.
                    foreach (PromptRequest promptRequest in GetPromptRequests(dataManager, context, dataSource, manager).EnumerateWithExceptionHandling((ImportException e) => exceptions.Add(e), true)) {
                        yield return promptRequest;
                    }
                }
                // All collected failures are reported once, as a single AggregateException, after
                // every source has been tried.
                if (exceptions.Count > 0) {
                    context.AddDataController.HandleAddDataException(new AggregateException(exceptions),
                                                                     Resources.AddData_ErrorDialogTitle, null, true);
                }
            }

            private IEnumerable<PromptRequest> GetPromptRequests(DataManager dataManager, AddDataFlowContext context, DataSource dataSource, IDocumentManager documentManager) {
                DataSourcePromptMode promptMode = context.AddDataController.GetDataSourcePromptMode(dataSource);
                var                  loadSettings =
                    new DataLoadSettings(false, false, false, documentManager, context.PromptService,
                                         context.PromptUserService, true, new HashSet<Guid>(), true);

                // Replacement prompting is turned off for an information link while it connects.
                // The saved value is restored in the finally block, which also runs if the caller
                // disposes the iterator early.
                var oldSuppressReplacementPrompting = false;
                var infoLinkDataSource = dataSource as InformationLinkDataSource;
                if (infoLinkDataSource != null) {
                    oldSuppressReplacementPrompting = infoLinkDataSource.SuppressReplacementPrompting;
                    infoLinkDataSource.SuppressReplacementPrompting = true;
                }
                try {
                    using DataSourceConnection connection =
                        dataSource.ConnectWithoutPrompting(dataManager, promptMode, false,
                                                           loadSettings);
                    // GetPromptModels is called on the connection returned by
                    // ConnectWithoutPrompting.
                    foreach (object promptModel in connection.GetPromptModels()) {
                        var promptRequest = new PromptRequest(promptModel);
                        yield return promptRequest;
                        // Validation runs after the caller resumes, that is, after the prompt has
                        // been answered, and throws if the answer is not valid.
                        promptRequest.ValidateAndThrowExceptionIfNecessary();
                    }
                    // The connection's source may be a different object from the one passed in, so
                    // the saved setting is restored on it as well and its on-demand button is
                    // hidden.
                    var informationLinkDataSource = connection.DataSource as InformationLinkDataSource;
                    if (informationLinkDataSource != null) {
                        informationLinkDataSource.SuppressReplacementPrompting = oldSuppressReplacementPrompting;
                        informationLinkDataSource.ShowUseOnDemandButtonInPrompt = false;
                    }
                    // A source is added only after all of its prompts have been answered and
                    // validated.
                    ConfiguredDataSources.Add(connection.DataSource);
                } finally {
                    if (infoLinkDataSource != null) {
                        infoLinkDataSource.SuppressReplacementPrompting = oldSuppressReplacementPrompting;
                    }
                }
            }
        }
    }
}
