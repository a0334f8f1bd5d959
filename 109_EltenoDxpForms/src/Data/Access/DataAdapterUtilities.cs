/*
 * Helps the data-access dialogs find, open, set up, model and save data sources and data
 * connections. Most public entry points are chains of steps. A data source is set up from an
 * adapter factory dialog or opened from the library. Credentials are asked for when the link says
 * so, tables are listed and a schema loaded under a progress operation, and a
 * VirtualJoinViewsModel is built and optionally shown in the modelling dialog. Each step signals
 * cancel or failure by returning null or false, after showing its own error dialog where needed,
 * so callers simply stop. Long adapter calls go through ExecuteProgressOperation, and the callers
 * here turn ProgressCanceledException into a null result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// Helper class for all kind of data access adapter dialogs.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class DataAdapterUtilities
	{
        /// <summary>
        /// Used only by CreateAdapterDialog, to record that no view could be created for an adapter
        /// model.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataAdapterUtilities));
        
        /// <summary>
        /// Table count at which GetTableSelection starts showing the table-selection dialog. With
        /// 99 listed tables all of them are returned directly; with 100 or more the dialog is
        /// shown, provided a selection view model exists and the adapter does not load its schema
        /// iteratively.
        /// </summary>
        private const int ThresholdForLaunchingTableSelection = 100;

		/// <summary>
		/// Shows a library open dialog limited to the given item types and returns the chosen
		/// entry, re-read with its content preview. It returns null if the user cancels, or after
		/// showing errorMessage when a LibraryException occurs. The services come from the
		/// execution context, and parentForm may be null.
		/// </summary>
		public static LibraryEntry BrowseLibrary(Form parentForm, DataAdapterExecutionContext dataAdapterExecutionContext, LibraryEntry startFolder, InternalLibraryItemType[] libraryTypes, string dialogHeader, string errorMessage, string helpKeyWord)
		{
		    try
		    {
		        InternalLibraryManager internalLibraryManager = dataAdapterExecutionContext.GetService<InternalLibraryManager>();
		        var internalInformationModelManager = dataAdapterExecutionContext.GetService<InternalInformationModelManager>();
		        var preferenceManager = dataAdapterExecutionContext.GetService<PreferenceManager>();
		        using (var dialog = new LibraryOpenDialog(internalLibraryManager, internalInformationModelManager, preferenceManager, startFolder, libraryTypes, true, null))
		        {
		            dialog.OkButtonText = Resources.ButtonTitleOK;
		            dialog.Text = dialogHeader;
		            dialog.HelpKeyword = helpKeyWord;

		            // Only with a parent form is the dialog placed by hand, centred over it
		            // through GetLocationForNewDialog; without one the dialog keeps its default
		            // start position.
		            if (parentForm != null)
		            {
		                dialog.StartPosition = FormStartPosition.Manual;
		                // The dialog's Size is read before it is shown, so the position is based
		                // on its initial size.
		                dialog.Location = GetLocationForNewDialog(parentForm, dialog.Size);
		            }

		            if (dialog.ShowDialog(parentForm) != DialogResult.OK)
		            {
		                return null;
		            }

		            // Only the first selected entry is used, even if the dialog returned several.
		            LibraryEntry browsedEntry = dialog.SelectedEntries[0];
		            // The entry is fetched again by Id so that the ContentPreview field is filled
		            // in for callers; whatever TryGetEntry returns, including null, is handed back
		            // as is.
		            browsedEntry = internalLibraryManager.TryGetEntry(browsedEntry.Id, LibraryEntry.Fields.ContentPreview);

		            return browsedEntry;
		        }
		    }
		    catch (LibraryException ex)
		    {
		        // Only LibraryException is caught here; any other exception from the services or
		        // the dialog reaches the caller.
		        ErrorDialog.ShowDialog(parentForm, dialogHeader, errorMessage, ex);
		        return null;
		    }
		}

		public static LibraryEntry BrowseLibraryForDataSource(Form parentForm, DataAdapterExecutionContext dataAdapterExecutionContext, LibraryEntry startFolder)
		{
			// The data source item type is resolved at run time; if it cannot be resolved, nothing
			// can be browsed, so an error is shown with no parent form and null is returned.
			InternalLibraryItemType dataSourceLibraryType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataSource);
			if (dataSourceLibraryType == null)
			{
				// The InvalidOperationException is only created to give the error dialog an
				// exception object; it is never thrown.
				ErrorDialog.ShowDialog(Resources.LibraryTypeCantBeBrowsedCaption, Resources.LibraryTypeCantBeBrowsedMessage, new InvalidOperationException());
				return null;
			}
			// The help keyword string is passed through unchanged to the dialog's HelpKeyword.
			return BrowseLibrary(parentForm, dataAdapterExecutionContext, startFolder, new [] { dataSourceLibraryType }, Resources.SelectDataSourceInLibrary, Resources.OpenFailureDataSource, "209108");
		}

		public static LibraryEntry BrowseLibraryForDataConnection(Form parentForm, DataAdapterExecutionContext executionContext)
		{
			// Same guard as for data sources: an unresolved data connection type shows an error
			// and yields null.
			InternalLibraryItemType dataConnectionLibraryType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataConnection);
			if (dataConnectionLibraryType == null)
			{
				ErrorDialog.ShowDialog(Resources.LibraryTypeCantBeBrowsedCaption, Resources.LibraryTypeCantBeBrowsedMessage, new InvalidOperationException());
				return null;
			}

			// Unlike the data source variant, browsing always starts at the default folder,
			// because null is passed as the start folder.
			LibraryEntry libraryEntry = BrowseLibrary(parentForm, executionContext, null, new [] { dataConnectionLibraryType }, Resources.SelectDataConnectionInLibrary, Resources.OpenFailureDataConnection, "209109");

            if (libraryEntry != null)
            {
                // add to mru-list
                AddDataConnectionToMru(libraryEntry.Id, libraryEntry.Title, executionContext);
            }

            // The entry is null when the user cancelled or opening failed; in that case nothing
            // was added to the MRU list.
            return libraryEntry;
		}

		/// <summary>
		/// Returns a <see cref="VirtualJoinViewsModel"/> for modelling with the specified <see cref="DataAdapterFactory"/>.
		/// Returns null if the user cancels.
		/// </summary>
		public static VirtualJoinViewsModel CreateVirtualJoinViewsModel(Form parentForm, DataAdapterFactory dataAdapterFactory, DataAdapterExecutionContext executionContext)
		{
		    // Filled by TrySetupDataAdapter; selectedTables and schema stay null when the adapter
		    // loads its schema iteratively.
		    DataAccessDataSource dataSource;
			ReadOnlyCollection<TableIdentity> selectedTables;
			AdapterDataSchema schema;
			AdapterCredentials transientCredentials;
			if (!TrySetupDataAdapter(parentForm, dataAdapterFactory, executionContext, out dataSource, out selectedTables, out schema, out transientCredentials))
			{
				return null;
			}

			// A null table list and null schema here mean the iterative-loading case, where
			// nothing was loaded up front.
			return VirtualJoinViewsModel.Create(executionContext, dataSource, selectedTables, schema, transientCredentials);
		}

		/// <summary>
		/// Returns a <see cref="VirtualJoinViewsModel"/> for modelling with the specified <see cref="DataAdapterFactory"/>,
		/// after showing the modelling dialog.
		/// Returns null if the user cancels.
		/// </summary>
		public static VirtualJoinViewsModel TrySetUpDataConnection(Form parentForm, DataAdapterFactory dataAdapterFactory, DataAdapterExecutionContext executionContext)
	    {
            // Setup, credential handling and schema loading happen inside this call; a null result
            // means one of those steps was cancelled or failed.
            VirtualJoinViewsModel viewsModel = CreateVirtualJoinViewsModel(parentForm, dataAdapterFactory, executionContext);
	        if (viewsModel == null)
	        {
	            return null;
	        }

		    // The modelling step may itself prompt for credentials; cancelling there discards the
		    // model that was just built.
		    if (!ShowModellingDialog(parentForm, viewsModel))
		    {
		        return null;
		    }

		    return viewsModel;
		}

		/// <summary>
		/// Returns a <see cref="VirtualJoinViewsModel"/> for modelling using the specified dataSource and transientCredentials. A schema will
		/// be retrieved from the data source. Returns null if the operation was canceled.
		/// </summary>
		public static VirtualJoinViewsModel CreateVirtualJoinViewsModelFromDataSource(Form parentForm, DataAccessDataSource dataSource, AdapterCredentials transientCredentials, DataAdapterExecutionContext executionContext)
		{
			ReadOnlyCollection<TableIdentity> selectedTables;
			AdapterDataSchema schema;
			// Adapters that load their schema iteratively skip table listing and schema loading
			// here, and the model is created with null for both.
			if (dataSource.DataSourceLink.DataAdapter.Capabilities.SupportsIterativeSchemaLoading)
			{
				selectedTables = null;
				schema = null;
			}
			else
			{
				// Otherwise the tables are listed (possibly through the selection dialog) and the
				// schema is loaded under progress; any cancel or error yields null.
				if (!TryGetTablesAndSchema(parentForm, executionContext, dataSource, transientCredentials, out selectedTables, out schema))
				{
					return null;
				}
			}

			return VirtualJoinViewsModel.Create(executionContext, dataSource, selectedTables, schema, transientCredentials);
		}

        public static bool PromptForCredentialsIfNeeded(VirtualJoinViewsModel model)
        {
            // The check passes the model's current transient credentials, so no prompt is shown
            // when those already satisfy the link.
            NeedsToPromptResult needsToPromptResult =
                model.DataSource.DataSourceLink.NeedsToPromptForCredentials(
                    model.ExecutionContext,
                    model.TransientCredentials);

            if (needsToPromptResult.NeedsToPrompt)
            {
                // ask user for credentials, and update model with returned credentials or null ('skip')
                AdapterCredentials transientCredentials;
                // PromptForDataConnectionPassword repeats the check itself with null credentials.
                // If that inner check needs no prompt, it returns true with null, and that null
                // replaces the model's credentials.
                if (PromptForDataConnectionPassword(model.DataSource.DataSourceLink, model.ExecutionContext, String.Empty, false, out transientCredentials))
                {
                    model.TransientCredentials = transientCredentials;
                    return true;
                }

                // cancel
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false only when a prompt was shown and closed with anything other than Ok.
        /// Otherwise it returns true, with credentials that may be null: none were needed, or the
        /// prompt produced none. dataConnectionName and allowSkip are passed to the prompt model.
        /// </summary>
        public static bool PromptForDataConnectionPassword(DataAccessDataSourceLink dataSourceLink, DataAdapterExecutionContext executionContext,
            string dataConnectionName, bool allowSkip, out AdapterCredentials transientCredentials)
        {
            NeedsToPromptResult needsToPromptResult =
                    dataSourceLink.NeedsToPromptForCredentials(executionContext, null);
            // A null check result is treated like "no prompt needed".
            if (needsToPromptResult != null &&
                needsToPromptResult.NeedsToPrompt)
            {
                // The consent reported by the check is forwarded to the prompt model, together
                // with the connection name and skip flag.
                AdapterCredentialsPromptModelBase model =
                    dataSourceLink.CreateCredentialsPromptModel(
                        executionContext, dataConnectionName,
                        allowSkip, false, needsToPromptResult.Consent);

                // Any result other than Ok counts as cancel, and the out value is cleared before
                // returning.
                if (executionContext.GetService<PromptService>().Prompt(model) !=
                    PromptResult.Ok)
                {
                    transientCredentials = null;
                    return false;
                }
                // Null credentials after Ok still count as success. Non-null ones go through the
                // link's authentication handler, and the handler's result becomes the transient
                // credentials.
                if (model.Credentials != null)
                {
                    IAuthenticationHandler authenticationHandler = dataSourceLink.GetAuthenticationHandler(executionContext);
                    transientCredentials = authenticationHandler.HandleCredentialsPromptResult(model.Credentials);
                }
                else
                {
                    transientCredentials = null;
                }
                return true;
            }
                // No prompt was needed, so the call succeeds without transient credentials.
                transientCredentials = null;
                return true;
            }

        /// <summary>
        /// Adapters without modeling support get a view for every table and count as accepted,
        /// without any credential prompt or dialog. Otherwise credentials are settled first, so the
        /// model carries them before the modelling form is built from it. The method returns true
        /// only when that form closes with OK.
        /// </summary>
        public static bool ShowModellingDialog(Form parentForm, VirtualJoinViewsModel virtualJoinViewsModel)
        {
            if (!virtualJoinViewsModel.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsModeling)
            {
                virtualJoinViewsModel.AddViewsForAllTables();
                return true;
            }

            if (!PromptForCredentialsIfNeeded(virtualJoinViewsModel))
            {
                return false;
            }

            // The form is disposed when the using block ends, after its dialog result has been
            // read.
            using (Form dialog = GetModellingDialog(virtualJoinViewsModel))
            {
                return (dialog.ShowDialog(parentForm) == DialogResult.OK);
            }
        }

	    /// <summary>
	    /// Returns the modelling dialog.
	    /// Throws an argument exception if the adapter doesn't support modeling.
	    /// </summary>
	    public static Form GetModellingDialog(VirtualJoinViewsModel model)
	    {
	        // Throws for adapters without modeling support; ShowModellingDialog never gets here in
	        // that case because it returns earlier.
	        if (!model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsModeling)
	        {
	            throw ExceptionHelper.Argument("The adapter does not support modeling.");
	        }

            ViewRegistry viewRegistry = model.ExecutionContext.GetService<ViewRegistry>();
            // The view registry builds the form from the model; a missing registration is reported
            // through Robustness.Validate with a message naming the model's runtime type.
            Form dialog = viewRegistry.CreateView<Form>(model);
            Robustness.Validate(dialog != null,
                "A Form should be registered for " + model.GetType().FullName + ".");

            return dialog;
        }

        public static Form CreateAdapterDialog(Form parentForm, ViewRegistry viewRegistry, object model)
        {
            // Unlike GetModellingDialog, a missing view here is logged when error logging is
            // enabled and shown to the user, and null is returned. Callers treat null like a
            // cancelled dialog. parentForm must not be null, because its Text is used as the
            // caption.
            var dialog = viewRegistry.CreateView<Form>(model);
            if (dialog == null)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.ErrorFormat(
                    "Could not create data adapter dialog for model of type '{0}'. This typically indicates a faulty deployment.",
                    model.GetType().FullName);
                }

                ErrorDialogBase.ShowErrorDialog(
                    parentForm,
                    parentForm.Text,
                    Resources.CouldNotCreateAdapterDialogErrorTitle,
                    string.Empty);

                return null;
            }

            return dialog;
        }

        /// <summary>
        /// Opens a <see cref="DataConnectionLink"/> from the library, and syncs its data source.
        /// </summary>
        public static DataConnectionLink ReadConnectionLinkFromLibraryAndSynchDataSource(Form parentForm, LibraryEntry libraryEntry,
                                                                                                InternalLibraryManager internalLibraryManager,
                                                                                                GlobalDataAdapterRegistry globalDataAdapterRegistry,
                                                                                                DataAccessClient dataAccessClient)
        {
            // Errors while opening are already shown to the user, so null here just ends the
            // operation.
            DataConnectionLink dataConnectionLink = OpenDataConnectionFromLibraryAndCatchExceptions(parentForm, internalLibraryManager, libraryEntry, globalDataAdapterRegistry);
            if (dataConnectionLink == null)
            {
                return null;
            }

            // The data source embedded in the connection is checked against its own library entry;
            // null means opening failed or the user declined to continue.
            DataAccessDataSource dataSource = SynchDataSource(parentForm, internalLibraryManager, globalDataAdapterRegistry, dataAccessClient, dataConnectionLink.DataSource);
            if (dataSource == null)
            {
                return null;
            }

            // The result is built from the opened link through a builder whose DataSource is set
            // to the synced one.
            return new DataConnectionLinkBuilder(dataConnectionLink){ DataSource = dataSource}.Build();
        }

        /// <summary>
        /// Returns a <see cref="VirtualJoinViewsModel"/> for modelling. The specified dataSourceLibraryEntry will be opened, and a
        /// dialog will be displayed for the user to enter credentials if needed. Returns null if the we failed to open the
        /// dataSourceLibraryEntry or if the user cancels.
        /// </summary>
        public static VirtualJoinViewsModel CreateVirtualJoinViewsModelFromLibraryDataSource(Form parentForm,
            DataAdapterExecutionContext executionContext,
            LibraryEntry libraryEntry)
        {
            var registry = executionContext.GetService<GlobalDataAdapterRegistry>();
            var internalLibraryManager = executionContext.GetService<InternalLibraryManager>();
            var dataAccessClient = executionContext.GetService<DataAccessClient>();
            // Open failures for LibraryException or SerializationException are shown by the helper
            // and turn into null.
            DataAccessDataSourceLink dataSourceLink = OpenDataSourceFromLibraryAndCatchExceptions(parentForm, internalLibraryManager, libraryEntry, registry, dataAccessClient);
            if (dataSourceLink == null)
            {
                return null;
            }

            // the library item is not publishment of the data connection
            DataAccessLibraryItem libraryItem = new DataAccessLibraryItem(libraryEntry);

            // The library entry's description becomes the data source description.
            DataAccessDataSource dataSource = new DataAccessDataSource(libraryEntry.Description, libraryItem, dataSourceLink);
            AdapterCredentials transientCredentials;
            // Credentials are settled before tables are listed and the schema loaded, because both
            // of those steps receive them; cancelling returns null.
            if (!PromptForDataConnectionPassword(dataSource.DataSourceLink, executionContext, string.Empty, false, out transientCredentials))
            {
                return null;
            }

            // For iterative adapters this builds the model without loading anything; otherwise
            // tables and schema are loaded, and a cancel or error yields null.
            VirtualJoinViewsModel viewsModel = CreateVirtualJoinViewsModelFromDataSource(parentForm, dataSource, transientCredentials, executionContext);
            if (viewsModel == null)
            {
                return null;
            }

            // The modelling dialog may replace the model's transient credentials through its own
            // prompt.
            if (!ShowModellingDialog(parentForm, viewsModel))
            {
                return null;
            }

            return viewsModel;
    }

        /// <summary>
        /// Returns a <see cref="DataConnection"/> with a data source link from the specified dataSourceLibraryEntry. A dialog will be displayed
        /// for the user to select credentials if needed. Returns null if the we failed to open the dataSourceLibraryEntry or if the user cancels.
        /// </summary>
        public static DataConnection CreateConnectionFromLibraryDataSource(Form parentForm, DataAdapterExecutionContext executionContext, List<string> takenConnectionNames, LibraryEntry libraryEntry, out AdapterCredentials transientCredentials)
        {
            // The entire open, credentials, schema and modelling chain runs here; a null model
            // means cancel or failure, and the out credentials are cleared.
            var viewsModel = CreateVirtualJoinViewsModelFromLibraryDataSource(parentForm, executionContext, libraryEntry);
            if (viewsModel == null)
            {
                transientCredentials = null;
                return null;
            }

            // The default name suggestion is made unique against takenConnectionNames; the
            // credentials are read from the model, which the modelling step may have updated.
            string title = NameString.CreateUniqueName(Resources.DataConnectionNameSuggestion, takenConnectionNames);
            transientCredentials = viewsModel.TransientCredentials;
            return viewsModel.CreateDataConnection(title);
        }

        /// <summary>
        /// Returns a <see cref="DataConnection"/> from the specified dataSourceLibraryEntry. A dialog will be displayed
        /// for the user to select credentials if needed. Returns null if the we failed to open the dataSourceLibraryEntry or if the user cancels.
        /// </summary>
        public static DataConnection CreateConnectionFromLibraryDataConnection(Form parentForm, DataManager dataManager, 
																List<string> takenConnectionNames, LibraryEntry libraryEntry, 
																out AdapterCredentials transientCredentials)
        {
            // Services are taken from the data manager's context; the library manager is reached
            // through LibraryManager.InternalLibraryManager.
            var registry = dataManager.Context.GetService<GlobalDataAdapterRegistry>();
            var libraryManager = dataManager.Context.GetService<LibraryManager>().InternalLibraryManager;
            var dataAccessClient = dataManager.Context.GetService<DataAccessClient>();
		    // Opens the data connection and re-syncs its embedded data source; errors and declined
		    // prompts have already been shown, so null ends here.
		    DataConnectionLink dataConnectionLink = ReadConnectionLinkFromLibraryAndSynchDataSource(parentForm, libraryEntry, libraryManager, registry, dataAccessClient);
		    if (dataConnectionLink == null)
		    {
			    transientCredentials = null;
			    return null;
		    }

		    // The adapter's availability is checked before any credential prompt; a non-null
		    // message is shown in the adapter error dialog and the method returns null with no
		    // credentials.
		    var errorMessage = dataConnectionLink.DataSource.DataSourceLink.CheckIfAdapterIsAvailable();
            if (errorMessage != null)
            {
                using (DataAdapterErrorDialog dataAdapterErrorDialog = new DataAdapterErrorDialog(errorMessage, false))
                {
                    dataAdapterErrorDialog.ShowDialog(parentForm);
                    transientCredentials = null;
                    return null;
                }
            }
            
            // A new execution context is built from the data manager, because this method receives
            // none.
            var executionContext = new DataAdapterExecutionContext(dataManager);

			string title = libraryEntry.Title;
			// The library title is shown in the prompt as the connection name; the out credentials
			// are set by this call on both the cancel path and the success path.
			if (!PromptForDataConnectionPassword(dataConnectionLink.DataSource.DataSourceLink, executionContext, title, false, out transientCredentials))
			{
				return null;
			}
		    
            // Only after the prompt is the title made unique against the names already taken.
            title = NameString.CreateUniqueName(title, takenConnectionNames);
            string description = libraryEntry.Description;
            DataAccessLibraryItem libraryItem = new DataAccessLibraryItem(libraryEntry);

            // Each call creates a connection with a new Guid, even when the same library entry is
            // used twice.
            return new DataConnection(Guid.NewGuid(), title, description, libraryItem, dataConnectionLink);
        }

		/// <summary>
		/// Shows a progress dialog with cancel button when getting the schema from the specified source schema dataSource.
		/// </summary>
		public static AdapterDataSchema GetSchemaWithProgress(
            Form parentForm, DataAdapterExecutionContext executionContext, DataConnectionLinkBuilder dataConnectionLinkBuilder, AdapterCredentials transientCredentials)
		{
		    // Schema loading for an existing connection builder: the table selection is filled
		    // first when needed, then capabilities and schema are loaded inside one progress
		    // operation. A cancel, in either the selection step or the progress operation, returns
		    // null; an adapter error is shown and also returns null.
		    DataAccessDataSourceLink dataSourceLink;
            DataAdapterMethodResult<AdapterDataSchema> schemaResult = null;

		    try
		    {
                // This step may show the table listing and selection dialogs, and it throws
                // ProgressCanceledException on cancel or error, which the catch below turns into
                // null.
                LoadTableSelectionIfNeeded(parentForm, executionContext, dataConnectionLinkBuilder, transientCredentials);

                // Read after the selection step, because that step may have replaced the builder's
                // Modelling, though not its DataSource.
                dataSourceLink = dataConnectionLinkBuilder.DataSource.DataSourceLink;
                ExecuteProgressOperation(
                    executionContext, Resources.GetSchemaProgressTitle, Resources.GetSchemaProgressDescription,
                    () =>
                    {
                        // Capabilities are loaded from the link with the transient credentials
                        // rather than read from the adapter; a failure becomes an error result, so
                        // no schema is requested.
                        var capabilitiesResult = dataSourceLink.LoadConsolidatedCapabilities(executionContext, transientCredentials);
                        if (!capabilitiesResult.Successful)
                        {
                            schemaResult = new DataAdapterMethodResult<AdapterDataSchema>(capabilitiesResult.Error);
                            return;
                        }

                        var capabilities = capabilitiesResult.Content;
                        // There are three paths. Custom modeling builds an updated schema from the
                        // current modelling; iterative loading passes the existing schema and
                        // views; all other adapters request the schema for the selected tables.
                        if (capabilities.SupportsCustomModeling)
                        {
                            var adapterDataModeling = new DataConnectionModellingBuilder(dataConnectionLinkBuilder.Modelling).CreateAdapterDataModeling();
                            schemaResult = dataSourceLink.GetUpdatedSchema(executionContext, transientCredentials, adapterDataModeling);
                        }
                        else
                        {
                            if (capabilities.SupportsIterativeSchemaLoading)
                            {
                                var adapterDataSchema = dataConnectionLinkBuilder.Modelling.AdapterDataSchema;
                                var virtualJoinViews = dataConnectionLinkBuilder.Modelling.VirtualJoinViews;

                                var schemaResultIterative = dataSourceLink.GetSchema(executionContext, transientCredentials, 
                                    capabilities, null, adapterDataSchema, virtualJoinViews);

                                // The iterative call returns more than a schema; only its Schema
                                // is kept, while an error is carried over unchanged.
                                schemaResult = schemaResultIterative.Successful ? new DataAdapterMethodResult<AdapterDataSchema>(schemaResultIterative.Content.Schema) 
                                                                                        : new DataAdapterMethodResult<AdapterDataSchema>(schemaResultIterative.Error);
                            }
                            else
                            {
                                // For these adapters the selection was filled by
                                // LoadTableSelectionIfNeeded when it was empty.
                                var tableSelection = dataConnectionLinkBuilder.Modelling.TableSelection.Tables;
                                schemaResult = dataSourceLink.GetSchema(executionContext, transientCredentials, tableSelection);
                            }
                        }
                    });
		    }
		    catch (ProgressCanceledException)
		    {
		        return null;
		    }

            // Every path in the operation sets schemaResult when it returns normally; an error
            // result shows the adapter error dialog and gives null.
            if (!schemaResult.Successful)
            {
                using (DataAdapterErrorDialog dataAdapterErrorDialog = new DataAdapterErrorDialog(schemaResult.Error, false))
                {
                    dataAdapterErrorDialog.ShowDialog(parentForm);
                    return null;
                }
            }
            
            return schemaResult.Content;
		}

        /// <summary>
        /// Acts only for adapters without custom modeling, iterative loading or implicit
        /// aggregation, and only when the builder's table selection is empty. It lists the tables,
        /// may show the selection dialog, and swaps in a modelling object whose selection holds the
        /// chosen tables.
        /// </summary>
        private static void LoadTableSelectionIfNeeded(Form parentForm, DataAdapterExecutionContext executionContext,
            DataConnectionLinkBuilder dataConnectionLinkBuilder, AdapterCredentials transientCredentials)
        {
            DataAdapterCapabilities capabilities = dataConnectionLinkBuilder.DataSource.DataSourceLink.DataAdapter.Capabilities;
            if (capabilities.SupportsCustomModeling || capabilities.SupportsIterativeSchemaLoading || capabilities.PerformsImplicitAggregation)
            {
                // no need to load the table selection in these cases
                return;
            }

            if (dataConnectionLinkBuilder.Modelling.TableSelection.Tables.Count == 0)
            {
                ReadOnlyCollection<TableIdentity> selectedTables = GetTableSelection(parentForm, executionContext, dataConnectionLinkBuilder.DataSource, transientCredentials);
                if (selectedTables == null)
                {
                    // Throwing the progress-cancel exception lets the catch in
                    // GetSchemaWithProgress turn a cancelled or failed selection into null, as for
                    // a cancelled progress operation.
                    throw new ProgressCanceledException();
                }
                // The selection is stored together with the link's adapter TypeId.
                TableIdentityCollection tableIdentityCollection = new TableIdentityCollection(selectedTables, dataConnectionLinkBuilder.DataSource.DataSourceLink.TypeId);
                DataConnectionModelling modelling = dataConnectionLinkBuilder.Modelling;
                // A new modelling object is assigned; the schema, user-defined relations, virtual
                // join views and custom queries are carried over from the old one.
                dataConnectionLinkBuilder.Modelling = new DataConnectionModelling(tableIdentityCollection, modelling.AdapterDataSchema, modelling.UserDefinedRelations, modelling.VirtualJoinViews, modelling.CustomQueries);
            }
        }

        /// <summary>
        /// Shows a progress dialog with cancel button when getting the schema from the specified dataSource and tableSelection.
        /// </summary>
        public static AdapterDataSchema GetSchemaWithProgress(Form parentForm, DataAdapterExecutionContext executionContext, DataAccessDataSource dataSource, AdapterCredentials transientCredentials, ReadOnlyCollection<TableIdentity> tableSelection)
        {
            // Runs GetSchema for the given selection in a progress operation. tableSelection is
            // null when TryGetTablesAndSchema skipped table listing, which happens for adapters
            // without modeling or with implicit aggregation.
            DataAdapterMethodResult<AdapterDataSchema> schemaResult = null;

            try
            {
                ExecuteProgressOperation(
                    executionContext, Resources.GetSchemaProgressTitle, Resources.GetSchemaProgressDescription,
                    () => schemaResult = dataSource.DataSourceLink.GetSchema(executionContext, transientCredentials, tableSelection));
            }
            catch (ProgressCanceledException)
            {
                // A cancel during the progress operation returns null before schemaResult is read.
                return null;
            }

            // An adapter error is shown in the error dialog and null is returned, the same as for
            // a cancel.
            if (!schemaResult.Successful)
            {
                using (DataAdapterErrorDialog dataAdapterErrorDialog = new DataAdapterErrorDialog(schemaResult.Error, false))
                {
                    dataAdapterErrorDialog.ShowDialog(parentForm);
                    return null;
                }
            }

            return schemaResult.Content;
        }

        /// <summary>
        /// Executes the specified operation and makes sure we don't ever leave a progress hierarchy in a bad state.
        /// If we're already in a progress operation, the given operation is displayed as a subtask of the current operation.
        /// </summary>
        public static void ExecuteProgressOperation(IDataAdapterExecutionContext context, string title, string description, [InstantHandle]ProgressOperation operation)
        {
            // Callers in this class catch ProgressCanceledException around this call to turn a
            // cancel into null.
            ProgressService progressService = context.GetService<ProgressService>();
            if (progressService.InProgress)
            {
                // we're already in a progress hierarchy, don't start a new progress operation
                // (to prevent the new progress operation from bumping us out of the old operation).
                // use the title and description as details for a subtask instead.
                var progressFormatter = new SimpleIndeterminateProgressFormatter(description);
                // The description becomes an indeterminate progress formatter for the subtask, and
                // the title names the subtask.
                ProgressService.CurrentProgress.ExecuteSubtask(title, progressFormatter, operation);
            }
            else
            {
                // With no progress running, a new top-level progress operation is started with the
                // given title and description.
                progressService.ExecuteWithProgress(title, description, operation);
            }
        }

        /// <summary>
        /// Centres the new dialog over the parent using integer division, clamps negative
        /// coordinates to 0, and nudges the result when it lands almost on the parent's corner.
        /// Example: parent at (100, 50), size 800x600, dialog 400x300 gives (300, 200). A dialog as
        /// wide as the parent gives newX = 100, which is within 8 of 100, so it becomes 116.
        /// </summary>
        public static Point GetLocationForNewDialog(Form parentForm, Size newDialogSize)
        {
            // Math.Max stops a dialog larger than its parent from being placed at a negative
            // screen coordinate.
            int newX = Math.Max(0, parentForm.Location.X + ((parentForm.Width - newDialogSize.Width) / 2));
            int newY = Math.Max(0, parentForm.Location.Y + ((parentForm.Height - newDialogSize.Height) / 2));

            // with a mdi window this becomes the left upper corner for the mdi window (if mdi window is maximized)
            // therefore I add a constant
            if (Math.Abs(newX - parentForm.Location.X) < 8)
            {
                newX = parentForm.Location.X + 16;
            }

            // The vertical nudge uses its own threshold and offset: within 5 of the parent's Y the
            // dialog moves to Y + 24.
            if (Math.Abs(newY - parentForm.Location.Y) < 5)
            {
                newY = parentForm.Location.Y + 24;
            }

            return new Point(newX, newY);
        }

        /// <summary>
		/// Shows the source schema data source setup dialog.
		/// Returns null if the user canceled the dialog.
		/// </summary>
		public static DataAccessDataSource TrySetUpDataSource(Form parentForm, 
                                                        DataAdapterExecutionContext executionContext, 
                                                        DataAdapterFactory dataAdapterFactory, 
                                                        out AdapterCredentials transientCredentials)
		{
			// The view model starts with a fresh CredentialsViewModel; a null view model is
			// reported through Robustness.Validate.
			DataAdapterViewModel dataAdapterViewModel = dataAdapterFactory.CreateViewModel(executionContext, new CredentialsViewModel(), null);
		    Robustness.Validate(dataAdapterViewModel != null, "DataAdapter.Viewmodel can not be null.");

			var viewRegistry = executionContext.GetService<ViewRegistry>();
		    // CreateAdapterDialog returns null when no view is registered; that and any result
		    // other than OK both count as cancel, with no credentials.
		    using (Form dialog = CreateAdapterDialog(parentForm, viewRegistry, dataAdapterViewModel))
		    {
		        if (dialog == null || dialog.ShowDialog(parentForm) != DialogResult.OK)
		        {
		            transientCredentials = null;
		            return null;
		        }

		        // The builder is handed to Create, and its Credentials are read afterwards; null
		        // means no credentials were collected.
		        TransientCredentialsBuilder prompter = new TransientCredentialsBuilder(null);
		        // The link is created from the confirmed view model with credentials not saved and
		        // an empty profile name.
		        DataAccessDataSourceLink dataSourceLink = DataAccessDataSourceLink.Create(dataAdapterFactory.TypeId,
		                                                                                  null,
		                                                                                  dataAdapterViewModel,
		                                                                                  CredentialsPersistenceOption.DontSave,
		                                                                                  AdapterCredentialsProfileName.
		                                                                                      Empty, prompter);
		        transientCredentials = prompter.Credentials;
		        if (transientCredentials != null)
		        {
		            // Collected credentials go through the new link's authentication handler
		            // before being returned.
		            transientCredentials = dataSourceLink.GetAuthenticationHandler(executionContext).
		                HandleCredentialsPromptResult(transientCredentials);
		        }

		        // The data source has an empty description and no library item, so SynchDataSource
		        // returns it unchanged.
		        return new DataAccessDataSource(String.Empty, null, dataSourceLink);
		    }
		}

		/// <summary>
		/// Saves the connection link by showing a dialog with a save button, and returns the library item that was saved.
		/// Returns null if the user canceled the save.
		/// A place in the library to store the connection link is proposed with the proposed name.
		/// </summary>
		public static DataAccessLibraryItem SaveConnectionAs(
            Form parentForm, DataAdapterExecutionContext executionContext, string proposedName, LibraryEntry startFolder, out Guid parentId, string description, List<string> keywords, DataConnectionLink dataConnectionLink)
		{
			// parentId stays Guid.Empty unless the save succeeds.
			parentId = Guid.Empty;
			var dataConnectionLibraryType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataConnection);
			if (dataConnectionLibraryType == null)
			{
				ErrorDialog.ShowDialog(Resources.LibraryTypeCantBeSavedCaption, Resources.LibraryTypeCantBeSavedMessage, new InvalidOperationException());
				return null;
			}

			AnalysisApplication analysisApplication = executionContext.GetService<AnalysisApplication>();
			using (SaveLibraryEntryDialog dlg = new SaveLibraryEntryDialog(analysisApplication, dataConnectionLibraryType, startFolder))
			{
				// The dialog starts with the proposed name and the keywords joined into one
				// string.
				dlg.LibraryEntryTitle = proposedName;
				dlg.Keywords = LibraryPropertyCollection.MakeKeywordString(keywords);
				if (dlg.ShowDialog(parentForm) != DialogResult.OK)
				{
					return null;
				}

				LibraryEntry libraryEntry = dlg.SelectedLibraryEntry;
                var libraryManager = executionContext.GetService<LibraryManager>().InternalLibraryManager;

				// If dialog Id is empty, we're creating a new entry. Need to create a complete LibraryEntry with type and parent.
                if (libraryEntry.Id == Guid.Empty)
                {
                    // The parent is read by the dialog's ParentId with no extra fields, and only
                    // its Id is used for the new unsaved entry.
                    LibraryEntry parent = libraryManager.GetEntry(libraryEntry.ParentId, LibraryEntry.Fields.None);
                    libraryEntry = LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataConnection), parent.Id, libraryEntry.Title, description);
                }
                else
                {
                    // For an existing entry only the description is replaced; its title and place
                    // come from the dialog.
                    libraryEntry.Description = description;
                }
			    
                // Keywords are read back from the dialog, so any change made in it is kept.
                libraryEntry.Properties.Keywords = LibraryPropertyCollection.MakeKeywordList(dlg.Keywords);

				try
				{
                    var scriptTrustService = executionContext.GetService<ScriptTrustService>();
					// The save receives the script trust service; the saved entry supplies
					// parentId, the MRU entry and the returned item.
					LibraryEntry savedEntry = dataConnectionLink.SaveToLibrary(libraryManager, scriptTrustService, libraryEntry);
					parentId = savedEntry.ParentId;

                    // add to mru-list
                    AddDataConnectionToMru(savedEntry.Id, savedEntry.Title, executionContext);

					var savedLibraryItem = new DataAccessLibraryItem(savedEntry);
                    // Logging uses a new context from the current service provider and records the
                    // data source's library item next to the newly saved item.
                    DataAccessLogging.LogCreateDataConnection(new DataAdapterExecutionContext(AnalysisServices.CurrentServiceProvider), dataConnectionLink.DataSource.DataSourceLink, dataConnectionLink.DataSource.LibraryItem, savedLibraryItem);
					return savedLibraryItem;
                }
				catch (LibraryException libraryException)
				{
					// Only LibraryException is caught; the message names the entry title, and null
					// is returned with parentId still Empty.
					ErrorDialog.ShowDialog(parentForm, parentForm.Text, Localization.Format(Resources.LibraryCouldNotPublish, libraryEntry.Title), libraryException);
					return null;
				}
			}
		}

		/// <summary>
		/// Returns a <see cref="DataAccessDataSourceLink"/> from the specified libraryEntry.
		/// Returns null if the libraryEntry doesn't exist, can't be deserialized or we're using a later version of the data source link format.
		/// </summary>
		public static DataAccessDataSourceLink OpenDataSourceFromLibraryAndCatchExceptions(Form parentForm, InternalLibraryManager internalLibraryManager, LibraryEntry dataSourceLibraryEntry, GlobalDataAdapterRegistry globalDataAdapterRegistry, DataAccessClient dataAccessClient)
		{
			
				try
				{
					// Only LibraryException and SerializationException are shown and turned into
					// null; other exceptions reach the caller.
					return DataAccessDataSourceLink.OpenFromLibrary(internalLibraryManager, dataSourceLibraryEntry, globalDataAdapterRegistry, dataAccessClient);
				}
				catch (LibraryException libraryException)
				{
					ErrorDialog.ShowDialog(parentForm, parentForm.Text, Resources.OpenFailureDataSource, libraryException);
				}
				catch (SerializationException serializationException)
				{
					ErrorDialog.ShowDialog(parentForm, parentForm.Text, Resources.OpenFailureDataSource, serializationException);
				}

				return null;
		}

		public static DataConnectionLink OpenDataConnectionFromLibraryAndCatchExceptions(Form parentForm, InternalLibraryManager internalLibraryManager, LibraryEntry dataSourceLibraryEntry, GlobalDataAdapterRegistry globalDataAdapterRegistry)
		{

			try
			{
				// Same handling as for data sources, with the data connection failure message.
				return DataConnectionLink.OpenFromLibrary(internalLibraryManager, dataSourceLibraryEntry, globalDataAdapterRegistry);
			}
			catch (LibraryException libraryException)
			{
				ErrorDialog.ShowDialog(parentForm, parentForm.Text, Resources.OpenFailureDataConnection, libraryException);
			}
			catch (SerializationException serializationException)
			{
				ErrorDialog.ShowDialog(parentForm, parentForm.Text, Resources.OpenFailureDataConnection, serializationException);
			}

			return null;
		}

		/// <summary>
		/// Saves the data source link by showing a dialog with a save button, and returns the library item that was saved.
		/// Returns null if the user canceled the save.
		/// A place in the library to store the connection link is proposed with the proposed name.
		/// </summary>
		public static DataAccessLibraryItem SaveDataSourceAs(Form parentForm, DataAdapterExecutionContext executionContext, string proposedName, LibraryEntry startFolder, out Guid parentId, string description, List<string> keywords, DataAccessDataSourceLink dataSourceLink)
		{
			// Same flow as SaveConnectionAs, with four differences: the parent is read with
			// ContentPreview, no script trust service is passed, and there is no MRU entry or
			// logging. A LibraryException from the save itself is also not caught here.
			parentId = Guid.Empty;
			var dataSourceLibraryType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataSource);
			if (dataSourceLibraryType == null)
			{
				ErrorDialog.ShowDialog(Resources.LibraryTypeCantBeSavedCaption, Resources.LibraryTypeCantBeSavedMessage, new InvalidOperationException());
				return null;
			}

			AnalysisApplication analysisApplication = executionContext.GetService<AnalysisApplication>();
			using (SaveLibraryEntryDialog dlg = new SaveLibraryEntryDialog(analysisApplication, dataSourceLibraryType, startFolder))
			{
				dlg.LibraryEntryTitle = proposedName;
				dlg.Keywords = LibraryPropertyCollection.MakeKeywordString(keywords);

				if (dlg.ShowDialog(parentForm) != DialogResult.OK)
				{
					return null;
				}

                LibraryEntry libraryEntry = dlg.SelectedLibraryEntry;
                InternalLibraryManager libraryManager = executionContext.GetService<LibraryManager>().InternalLibraryManager;

                // If dialog Id is empty, we're creating a new entry. Need to create a complete LibraryEntry with type and parent.
				if (libraryEntry.Id == Guid.Empty)
				{
					// Only the parent's Id is used, to place the new unsaved data source entry.
					LibraryEntry parent = libraryManager.GetEntry(libraryEntry.ParentId, LibraryEntry.Fields.ContentPreview);
					libraryEntry = LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataSource), parent.Id, libraryEntry.Title, description);
				}
				else
				{
					libraryEntry.Description = description;
				}
				
                libraryEntry.Properties.Keywords = LibraryPropertyCollection.MakeKeywordList(dlg.Keywords);

			    // Any exception from the save reaches the caller; parentId is set only after the
			    // save returns.
			    LibraryEntry savedEntry = dataSourceLink.SaveToLibrary(libraryManager, libraryEntry);
			    parentId = savedEntry.ParentId;
			    return new DataAccessLibraryItem(savedEntry);
			}
		}

		public static void PopulateAdapterTypes(LicensedDataAdapterRegistry registry,
            ToolStripItemCollection toolStripItemCollection,
            EventHandler eventHandler,
            Predicate<DataAdapterFactory> enabled)
		{
            // Factories are split by whether their driver is installed; a key with no factories
            // gives an empty sequence, so either loop may run zero times.
            ILookup<bool, DataAdapterFactory> sortedDataAdapterFactories = registry.DataAdapterFactories.ToLookup(f => f.DriverAvailability == DriverAvailability.Installed);

            // first add all available drivers...
            foreach (DataAdapterFactory availableFactory in sortedDataAdapterFactories[true].OrderBy(f => f.DisplayName))
            {
                // Installed factories are sorted by display name; the predicate decides Enabled,
                // and the factory is stored in Tag for the shared click handler.
                var menuItem = toolStripItemCollection.Add(availableFactory.DisplayName);
                menuItem.Enabled = enabled(availableFactory);
                menuItem.Tag = availableFactory;
                menuItem.Click += eventHandler;
            }

		    // Ensures exactly one separator, and only when at least one uninstalled factory
		    // follows.
		    bool separatorCreated = false;

            // ...then add all not available
            foreach (DataAdapterFactory availableFactory in sortedDataAdapterFactories[false].OrderBy(f => f.DisplayName))
            {
                if (!separatorCreated)
                {
                    toolStripItemCollection.Add(new ToolStripSeparator());
                    separatorCreated = true;
                }

                // Uninstalled factories are always disabled and get no Tag or click handler; their
                // unavailable message, when present, becomes the tooltip.
                var menuItem = toolStripItemCollection.Add(availableFactory.DisplayName);
                menuItem.Enabled = false;

                if (!string.IsNullOrEmpty(availableFactory.UnavailableMessage))
                {
                    menuItem.ToolTipText = availableFactory.UnavailableMessage;
                }
            }
		}

		public static string GetDataSourceSynchronizationErrorMessage(SynchronizationStatus synchronizationStatus)
		{
			// Only NoAccess and ConnectorTypeMismatch have messages; any other status, including
			// success values, throws.
			switch (synchronizationStatus)
			{
				case SynchronizationStatus.NoAccess: return Resources.DataSourceAccessError;
				case SynchronizationStatus.ConnectorTypeMismatch:return Resources.DataSourceTypeMismatch;
					default:
					throw new InvalidOperationException("Unexpected error code");
			}
		}

		public static string GetDataConnectionSynchronizationErrorMessage(SynchronizationStatus synchronizationStatus)
		{
			// Only NoAccess has a data connection message; every other status throws.
			switch (synchronizationStatus)
			{
				case SynchronizationStatus.NoAccess:
					return Resources.DataConnectionAccessError;
				default:
					throw new InvalidOperationException("Unexpected error code");
			}
		}

        /// <summary>
        /// Shows a dialog to the user asking for how to handle changes in views while synchronizing.
        /// Returns null if the user canceled the operation.
        /// </summary>
        public static DataConnectionSyncOptions PromptForSyncOptions(DataManager dataManager,
            DataSchema updatedExtendedSchema, 
            IReadOnlyCollection<VirtualJoinView> originalViews,
            IReadOnlyCollection<VirtualJoinView> updatedViews)
        {
            // The builder compares the original and updated views; with no added and no removed
            // views the default options are returned without prompting.
            DataConnectionSyncOptionsBuilder builder =
                new DataConnectionSyncOptionsBuilder(dataManager, updatedExtendedSchema, originalViews, updatedViews);

            if (!builder.AddedViews.Any() && !builder.RemovedViews.Any())
            {
                return DataConnectionSyncOptions.Default;
            }

            // The auto-create-filters choice is preset from the application preferences.
            bool autoCreateFilters = dataManager.Context.GetService<PreferenceManager>().GetPreference<ApplicationPreferences>().AutoCreateFilters;

            // Presets shown to the user: refresh data, auto-create filters as above, and reuse
            // settings without prompting.
            builder.RefreshData = true;
            builder.AutoCreateFilters = autoCreateFilters;
            builder.ReuseSettingsWithoutPrompting = true;
            // Ok builds the options from the builder, possibly edited by the user; any other
            // result returns null.
            if (dataManager.Context.GetService<PromptService>().Prompt(builder) == PromptResult.Ok)
            {
                return builder.Build();
            }
            return null;
        }

        /// <summary>
        /// Prompts the user to for synchronization options, but only if necessary. This is a convenience method for changing a view model using data from the model.
        /// Returns false if the user cancels. Otherwise, sets <see cref="VirtualJoinViewsModel.SyncOptions"/> to the selected sync options and returns true.
        /// </summary>
        public static bool PromptForSyncOptions(VirtualJoinViewsModel model)
        {
            // When the model needs no prompt, its SyncOptions are left unchanged and true is
            // returned.
            if (!model.ShouldPromptForSyncOptions)
            {
                return true;
            }

            IReadOnlyList<VirtualJoinView> originalViews = model.OriginalViews;
            // The updated views are built from the model's current view builders for comparison
            // with the original views.
            var updatedViews = model.ModellingBuilder.VirtualJoinViewBuilders.Select(vjv => vjv.Build()).ToList();

            var dataManager = model.ExecutionContext.GetService<DataManager>();
            DataSchema extendedSchema = model.BuildExtendedSchema();
            // A null result means the user cancelled, and the model's SyncOptions are left
            // unchanged.
            DataConnectionSyncOptions syncOptions = PromptForSyncOptions(dataManager, extendedSchema, originalViews, updatedViews);
            if (syncOptions == null)
            {
                return false;
            }

            model.SyncOptions = syncOptions;
            return true;
        }

		/// <summary>
		/// Returns the data source from the library. Returns null if the data source doesn't exist in the library or if the user cancels.
		/// </summary>
		private static DataAccessDataSource SynchDataSource(Form parentForm, InternalLibraryManager internalLibraryManager, GlobalDataAdapterRegistry globalDataAdapterRegistry,
		    DataAccessClient dataAccessClient, DataAccessDataSource dataSource)
		{
			// A data source without a library item is returned unchanged. If its entry is gone,
			// the user may continue with the old link marked NoAccess. If the reopened link has a
			// different adapter type, the user may continue with the old link marked
			// ConnectorTypeMismatch. Otherwise the source is rebuilt from the library entry.
			DataAccessLibraryItem libraryItem = dataSource.LibraryItem;
			if (libraryItem == null)
			{
				return dataSource;
			}

			LibraryEntry dataSourceLibraryEntry = internalLibraryManager.TryGetEntry(libraryItem.Id, LibraryEntry.Fields.ContentPreview);
			if (dataSourceLibraryEntry == null)
			{
				// No is the default button, and anything other than Yes cancels the whole sync
				// with null.
				if (MessageBox.Show(Resources.DataSourceInDataConnectionMissingInLibrary, Resources.DataSourceInDataConnectionMissingInLibraryDialogTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxUtilities.GetMessageBoxOptions(parentForm)) != DialogResult.Yes)
				{
					return null;
				}

				// The old description and link are kept; only the library item carries the
				// NoAccess status.
				DataAccessLibraryItem syncedLibraryItem = new DataAccessLibraryItem(libraryItem, SynchronizationStatus.NoAccess);
				return new DataAccessDataSource(dataSource.Description, syncedLibraryItem, dataSource.DataSourceLink);
			}
		
			// Open errors are shown by the helper; null here ends the sync.
			DataAccessDataSourceLink synchedDataSourceLink = OpenDataSourceFromLibraryAndCatchExceptions(parentForm, internalLibraryManager, dataSourceLibraryEntry, globalDataAdapterRegistry, dataAccessClient);
			if (synchedDataSourceLink == null)
			{
				return null;
			}

			var syncedDataSourceLibraryItem = new DataAccessLibraryItem(dataSourceLibraryEntry);

			{
				// The static Equals also compares null TypeIds without throwing.
				if (!Equals(dataSource.DataSourceLink.TypeId, synchedDataSourceLink.TypeId))
				{
					var typeIdDataConnection = dataSource.DataSourceLink.GetDisplayName(globalDataAdapterRegistry);
					var typeIdConnector = synchedDataSourceLink.GetDisplayName(globalDataAdapterRegistry);

					// The message receives the reopened library link's display name first, then
					// the one from the data connection.
					string message = Localization.Format(Resources.DataSourceInDataConnectionConnectorTypeMismatch, typeIdConnector, typeIdDataConnection);
					if (MessageBox.Show(message, Resources.DataSourceInDataConnectionConnectorTypeMismatchDialogTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxUtilities.GetMessageBoxOptions(parentForm)) != DialogResult.Yes)
					{
						return null;
					}
					
					var synchedLibraryItem = new DataAccessLibraryItem(libraryItem, SynchronizationStatus.ConnectorTypeMismatch);
					return new DataAccessDataSource(dataSource.Description, synchedLibraryItem, dataSource.DataSourceLink);
				}
			}
			// In the matching case the description, library item and link all come from the
			// current library entry.
			return new DataAccessDataSource(dataSourceLibraryEntry.Description, syncedDataSourceLibraryItem, synchedDataSourceLink);
		}

        private static bool TrySetupDataAdapter(Form parentForm,
            DataAdapterFactory dataAdapterFactory,
            DataAdapterExecutionContext executionContext,
            out DataAccessDataSource dataSource,
            out ReadOnlyCollection<TableIdentity> selectedTables,
            out AdapterDataSchema schema,
            out AdapterCredentials transientCredentials)
        {
            // Cleared up front so every return leaves the outputs defined.
            selectedTables = null;
            schema = null;

            dataSource = TrySetUpDataSource(parentForm, executionContext, dataAdapterFactory, out transientCredentials);
            if (dataSource == null)
            {
                return false;
            }
            // Creation is logged as soon as a data source is set up, before any tables or schema
            // are loaded.
            DataAccessLogging.LogCreateDataSource(executionContext, dataSource.DataSourceLink);

            // Iterative adapters return success with null tables and schema.
            if (dataSource.DataSourceLink.DataAdapter.Capabilities.SupportsIterativeSchemaLoading)
            {
                return true;
            }
            
            return TryGetTablesAndSchema(parentForm, executionContext, dataSource, transientCredentials,
                out selectedTables, out schema);
        }

	    public static bool LoadSourceSchema(Form parentForm, VirtualJoinViewsModel model)
	    {
	        // Loads tables and schema only when the builder has no table selection; an existing
	        // selection is left alone and the method returns true.
	        if (model.ModellingBuilder.TableSelection == null)
	        {
	            // all tables
                ReadOnlyCollection<TableIdentity> selectedTables;
                AdapterDataSchema schema;
                if (!TryGetTablesAndSchema(parentForm, model.ExecutionContext, model.DataSource, model.TransientCredentials,
                        out selectedTables, out schema))
                {
                    return false;
                }
                model.ModellingBuilder.TableSelection = selectedTables;
                // The loaded schema is stored as a mutable copy for editing in the modelling
                // builder.
                model.ModellingBuilder.AdapterDataSchema = schema.AsMutable();
	        }
            // else selected tables

	        return true;
	    }

        private static bool TryGetTablesAndSchema(Form parentForm,
            DataAdapterExecutionContext executionContext,
            DataAccessDataSource dataSource, AdapterCredentials transientCredentials,
            out ReadOnlyCollection<TableIdentity> selectedTables, out AdapterDataSchema schema)
        {
            selectedTables = null;
            schema = null;

            // Tables are listed only for modeling adapters without implicit aggregation; otherwise
            // selectedTables stays null and the schema is requested with a null selection.
            if (dataSource.DataSourceLink.DataAdapter.Capabilities.SupportsModeling &&
                !dataSource.DataSourceLink.DataAdapter.Capabilities.PerformsImplicitAggregation)
            {
                selectedTables = GetTableSelection(parentForm, executionContext, dataSource, transientCredentials);
                if (selectedTables == null)
                {
                    return false;
                }
            }
            // A null schema means a cancel or an adapter error that has already been shown; both
            // report false.
            schema = GetSchemaWithProgress(parentForm, executionContext, dataSource, transientCredentials,
                selectedTables);
            if (schema == null)
            {
                return false;
            }

            return true;
        }

        private static ReadOnlyCollection<TableIdentity> GetTableSelection(Form parentForm,
            DataAdapterExecutionContext executionContext, DataAccessDataSource dataSource,
            AdapterCredentials transientCredentials)
        {
            // Lists all tables under progress, then either returns them or lets the user pick
            // through the adapter's selection dialog. Null means cancel or a listing error.
            DataAdapterMethodResult<ReadOnlyCollection<TableIdentity>> listTablesResult = null;
            try
            {
                ExecuteProgressOperation(
                    executionContext,
                    Resources.ListTablesProgressTitle,
                    Resources.ListTablesProgressDescription,
                    () =>
                    {
                        listTablesResult = dataSource.DataSourceLink.ListTables(executionContext, transientCredentials);
                        // Checks for cancel once listing returns, so a cancel requested during the
                        // call surfaces as the exception caught below.
                        ProgressService.CurrentProgress.CheckCancel();
                    });
            }
            catch (ProgressCanceledException)
            {
                return null;
            }

            // A listing error is shown in the adapter error dialog and yields null.
            if (listTablesResult.Error != null)
            {
                using (DataAdapterErrorDialog dataAdapterErrorDialog = new DataAdapterErrorDialog(listTablesResult.Error, false))
                {
                    dataAdapterErrorDialog.ShowDialog(parentForm);
                    return null;
                }
            }

            ReadOnlyCollection<TableIdentity> allTables = listTablesResult.Content;
            // The adapter may supply no selection view model, in which case all tables are
            // returned.
            var viewModel = dataSource.DataSourceLink.CreateCustomTableSelectionViewModel(executionContext,
                transientCredentials, allTables, null);

            // return early if we don't need to show the the table selection dialog
            if (viewModel == null || allTables.Count < ThresholdForLaunchingTableSelection || dataSource.DataSourceLink.DataAdapter.Capabilities.SupportsIterativeSchemaLoading)
            {
                return allTables;
            }

            var viewRegistry = executionContext.GetService<ViewRegistry>();
            using (Form tableSelectionForm = CreateAdapterDialog(parentForm, viewRegistry, viewModel))
            {
                // A missing form or a result other than OK both count as cancel.
                if (tableSelectionForm == null || tableSelectionForm.ShowDialog(parentForm) != DialogResult.OK)
                {
                    return null;
                }

                // Only the tables chosen in the dialog are returned.
                return viewModel.SelectedTables;
            }
        }

        private static void AddDataConnectionToMru(Guid id, string title, DataAdapterExecutionContext executionContext)
        {
            // The MRU entry holds the library Id and title, typed as a data connection;
            // BrowseLibraryForDataConnection and SaveConnectionAs call this after a successful
            // browse or save.
            MRUListLibraryItem newItem = new MRUListLibraryItem(id, title, InternalLibraryItemType.KnownType.DataConnection);

            // RequireService is used here, while the rest of this class uses GetService.
            var mruListService = executionContext.RequireService<MRUListService>();
            mruListService.AddEntry(newItem);
        }
    }
}
