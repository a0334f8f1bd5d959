/*
 * Makes an information link the source of an on-demand data table. CreateProducer connects an
 * empty-data source for the link to a reader, passes the rows through any given transformations
 * and builds columns from the last reader. The link element sits in an undoable property that all
 * link-related members read. Several of them read it through
 * InformationLinkLoadedIfNoCachedElements, which first loads the link's elements when none are
 * cached and the client is online. SetSettings rebuilds the function definition and inputs inside
 * one internal transaction. EditCore prompts the user, then either replaces the source with a full
 * load or applies the new settings.
 */
using GuidConverter = Elteno.Dxp.Services.GuidConverter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.OnDemand
{
	[Serializable]
	[PersistenceVersion(13, 0)]
	internal sealed class InformationLinkDataOnDemandImpl : BaseDataOnDemandImpl
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(InformationLinkDataOnDemandImpl));
		/// <summary>
		/// Holder of the link element. It is set by the constructor or deserialization, and later
		/// replaced by SetExecutedInformationLink, ResolveCompatibility and the edit prompt.
		/// </summary>
		private readonly UndoableProperty<InformationLinkElement> informationLink;

		public new abstract class PropertyNames : BaseDataOnDemandImpl.PropertyNames
		{
			protected PropertyNames()
			{
			}
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}
			/// <summary>
			/// Key used to create, serialize and deserialize the link property.
			/// </summary>
			public static readonly PropertyName InformationLink = CreatePropertyName("InformationLink");
		}

		#region Construction		

		[DoNotUseOutsideAssembly]
		internal InformationLinkDataOnDemandImpl(DataOnDemandMetadata metaData, InformationLinkElement informationLink, IEnumerable<DataOnDemandFunctionInputReference> inputReferences, DataFunctionDefinition functionDefinition)
			: base(metaData, inputReferences, functionDefinition)
		{
			CreateProperty(PrivatePropertyNames.InformationLink, out this.informationLink, informationLink);
		}
		#endregion
		#region Serialization		

		private InformationLinkDataOnDemandImpl(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Data persisted before major version 13 carries no link entry, so the property is
			// created holding null until a later assignment, such as ResolveCompatibility,
			// supplies one.
			if (GetPersistedVersion(info, context, typeof(InformationLinkDataOnDemandImpl)).MajorVersion < 13)
			{
				CreateProperty(PrivatePropertyNames.InformationLink, out this.informationLink, (InformationLinkElement)null);
			}
			else
			{
				DeserializeProperty(info, context, PrivatePropertyNames.InformationLink, out this.informationLink);
			}
		}

		/// <inheritdoc/>
		protected override void GetObjectData(
			SerializationInfo info,
			StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Written after the base data, matching the version 13 read path in the deserializing
			// constructor.
			SerializeProperty(info, context, informationLink);
		}
		#endregion

		#region Properties

		internal override String Name
		{
			get
			{
				// The name comes only from the link id, so two instances over the same link get
				// the same name.
				return "DataOnDemand-" + GuidConverter.Convert(InformationLink.Id);
			}
		}

		internal override bool HasResultProducer
		{
			get
			{
				var resultProducer = GetResultProducer();
				return resultProducer != null;
			}
		}

		internal override void SetExecutedInformationLink(InformationLinkElement informationLink)
		{
			// A null argument is ignored and the current link is kept.
			if (informationLink != null)
			{
				this.informationLink.Value = informationLink;
			}
		}

		protected override IList<DataTransformation> Transformations
		{
			get
			{
				DataFunctionOutputImpl output;
				// Only the first output parameter of the function definition is consulted; when it
				// has no output yet, null is returned.
				if (OutputsImpl.TryGetValue(FunctionDefinition.OutputParameters[0], out output))
				{
					return output.Transformations;
				}
				return null;
			}
		}

		protected override IDictionary<Guid, DataExecutionInfo> TransformationNotifications
		{
			get
			{
				DataFunctionOutputImpl output;
				if (OutputsImpl.TryGetValue(FunctionDefinition.OutputParameters[0], out output))
				{
					return output.TransformationNotifications;
				}
				return null;
			}
		}

		protected override bool IsEditable
		{
			get
			{
				// Editing needs all of these: being online, a result producer that reports it can
				// be updated, and both licensed features enabled. The checks stop at the first
				// failure.
				var connectivityService = Context.GetService<ConnectivityService>();
				if (!connectivityService.IsOnline)
				{
					return false;
				}
				// A null producer passes through the cast and leads to false; a non-null producer
				// of another type would make the cast throw.
				var resultProducer = (ExternalColumnProducer)GetResultProducer();
				if (resultProducer == null || !resultProducer.CanBeUpdated())
				{
					return false;
				}
				var licenseManager = Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
				return licenseManager.IsEnabled(LicensedFeatures.LoadDataOnDemand) && licenseManager.IsEnabled(LicensedFeatures.OpenInformationLinks);
			}
		}

		private InformationLinkElement InformationLinkLoadedIfNoCachedElements
		{
			get
			{
				// Elements are loaded only when none are cached. When offline or when loading
				// fails, the element comes back with CachedElements still null.
				if (informationLink.Value.CachedElements == null)
				{
					LoadElementsIfOnline(informationLink.Value);
				}
				return informationLink.Value;
			}
		}

		private InformationLinkElement InformationLink
		{
			get
			{
				return informationLink.Value;
			}
		}

		internal Guid InformationLinkId
		{
			get
			{
				return InformationLink.Id;
			}
		}

		#endregion

		#region Methods

		public override DataColumnProducer CreateProducer(IList<DataTransformation> transformations)
		{
			// An existing result producer is returned as is, so the pipeline below is built only
			// when none exists yet.
			var resultProducer = GetResultProducer();
			if (resultProducer != null)
			{
				return resultProducer;
			}

			DataManager dataManager = Context.GetService<DataManager>();
			CxxSession session = Context.GetService<CxxSession>();
			GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
			InternalInformationModelManager informationModelManager = Context.GetService<InternalInformationModelManager>();
			// Every connection, reader and the view result are added here, and the collection
			// disposes them when the block exits, also when an exception is thrown.
			using (DisposableCollection connectionsToDispose = new DisposableCollection())
			{
				EmptyInformationLinkDataSource dataSource = new EmptyInformationLinkDataSource(InformationLinkLoadedIfNoCachedElements, informationModelManager);
				DataSourceConnection connection = dataSource.Connect(dataManager, DataSourcePromptMode.None);
				connectionsToDispose.Add(connection);

				DataRowReader reader = connection.ExecuteQuery2();
				connectionsToDispose.Add(reader);

				// Each transformation wraps the previous reader. With two transformations the
				// chain is source reader, then first, then second, and the second one's reader
				// feeds the columns.
				if (transformations != null)
				{
					var importContext = new ImportContext(dataManager);
					foreach (DataTransformation transformation in transformations)
					{
						DataTransformationConnection transformationConnection = transformation.Connect(importContext, reader);
						connectionsToDispose.Add(transformationConnection);

						reader = transformationConnection.ExecuteTransformation();
						connectionsToDispose.Add(reader);
					}
				}

				// Setting the fact that the reader will never be restarted and thereby can borrow the result properties allows several performance improving optimizations
				reader.DisableReset();
				// Columns are built from the final reader under the name "DataOnDemand", using a
				// clone of the reader's result properties.
				CxxViewResult viewResult = ColumnFactory.CreateColumns(reader, "DataOnDemand", dataManager.Properties.GetStandardProperties(), dataManager.Properties, globalMethodRegistry, session, false, new PartialDataLoadReport(), reader.ResultProperties.Clone(), null, false);
				connectionsToDispose.Add(viewResult);

				var producer = new DataOnDemandColumnProducer(viewResult, this);
				// The mapping pairs the new producer with the transformations it was built from.
				SetOutputMapping(new DataOnDemandOutputMapping(producer, transformations));
				return producer;
			}
		}

		public override void SetSettings(DataOnDemandSettings settings, bool allowCaching)
		{
			using (TransactionHandle th = BeginInternalTransaction())
			{
				InformationLinkElement informationLink = InformationLinkLoadedIfNoCachedElements;
				// Caching is reconsidered only when the requested value differs from the current
				// definition, and then it is refused for a user-dependent link. For example,
				// requesting true when the definition has false gives false for a user-dependent
				// link. An equal value passes through unchanged.
				if (allowCaching != FunctionDefinition.AllowCaching)
				{
					allowCaching = allowCaching && !informationLink.IsUserDependent();
				}
				DataOnDemandFunctionDefinitionBuilder builder = DataOnDemandFunctionDefinitionBuilder.CreateFromInformationLink(Context.GetService<DataManager>(), settings, Metadata, informationLink, allowCaching);
				builder.Build();

				// Old inputs are cleared before the new definition is set, so parameters of the
				// previous definition do not linger; they are then refilled by argument name.
				InputsImpl.Clear();
				SetFunctionDefinition(builder.FunctionDefinition);
				InputReferences = builder.InputReferences;
				foreach (var argument in builder.Arguments)
				{
					InputsImpl[argument.Key.Name] = argument.Value;
				}

				// Reached only when every step above succeeded; an exception skips the commit
				// flag.
				th.FlagForCommit();
			}
		}

		/// <inheritdoc/>
		public override void Validate()
		{
			var informationModelManager = Context.GetService<InternalInformationModelManager>();
			// Without the information model manager the link cannot be loaded, and this is
			// reported with the same message as a failed load.
			if (informationModelManager == null)
			{
				var exception = new ImportException("The referenced information link (" + InformationLink.Id + ") could not be loaded from the server.");
				exception.SetUserMessage(Resources.Trail_InformationLink_FailedToLoad, true);
				throw exception;
			}

			try
			{
				// The job spec is fetched by link id. Information model failures are rethrown as
				// an ImportException with a user message, keeping the original as the inner
				// exception.
				InformationLink.LoadElements(informationModelManager.GetJobSpecForId(InformationLink.Id));
			}
			catch (InformationModelException e)
			{
				var exception = new ImportException("The referenced information link (" + InformationLink.Id + ") could not be loaded from the server.", e);
				exception.SetUserMessage(Resources.Trail_InformationLink_FailedToLoad, true);
				throw exception;
			}
		}

		internal override bool TryGetMruListItem(out MRUListItem mruListItem)
		{
			// Always succeeds, using the link's id and name as a library item of the information
			// link type.
			mruListItem = new MRUListLibraryItem(
				InformationLink.Id,
				InformationLink.Name,
				InternalLibraryItemType.KnownType.InformationLink);
			return true;
		}

		/// <inheritdoc/>
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			// The link is replaced only when the compatibility items resolve one for this metadata
			// under the "InformationLink" key.
			var resolvedInformationLink = (InformationLinkElement)compatibilityItems.Get(Metadata, "InformationLink");
			if (resolvedInformationLink != null)
			{
				informationLink.Value = resolvedInformationLink;
			}
		}

		protected override bool EditCore(PromptService promptService)
		{
			// The link is reloaded by id and metadata is built from it, so the current settings
			// are converted against the freshly loaded definition.
			var informationLinkElement = DataOnDemandMetadata.LoadInformationLink(this, InformationLink.Id);
			var currentMetadata = DataOnDemandMetadata.CreateFromInformationLink(informationLinkElement);

			var currentSettings = ConvertSettingsForNewMetadata(currentMetadata, true, true);

			// A null conversion result ends the edit without showing the prompt.
			if (currentSettings == null)
			{
				return false;
			}

			var facade = Context.GetAncestor<DataOnDemand>();
			EditDataOnDemandPromptModel promptModel = EditDataOnDemandPromptModel.CreateFromDataOnDemand(facade, currentMetadata, currentSettings, new InformationLinkDistinctValuesLoader(informationLinkElement), FunctionDefinition.AllowCaching, InformationLink.Path);
			// This delegate runs as the prompt's action. The method's result only reports whether
			// the prompt ended with Ok.
			promptModel.Execute = delegate
			{
				// Loading all at once replaces the on-demand source operation in the table's
				// source view with a full load of the link. This instance's metadata and settings
				// stay unchanged.
				if (promptModel.LoadAllDataAtOnce)
				{
					var dataTable = ResultTable;
					var informationLinkDataSource = new InformationLinkDataSource(InformationLink.Id);
					informationLinkDataSource.Connect(this, DataSourcePromptMode.All, updateInternalState: true, loadSettings: new DataLoadSettings(false, false, this, true, new HashSet<Guid>()));
					var sourceView = dataTable.GenerateSourceView();
					var pointOfReplacement = sourceView.Internals.GetOperation(GetResultProducer());
					sourceView.Internals.ReplaceSourceOperation(pointOfReplacement, new DataFlowBuilder(informationLinkDataSource, new ImportContext(dataTable)), false);
				}
				else
				{
					// The new metadata and link are applied before SetSettings, which reads both
					// when it builds the definition.
					Metadata = currentMetadata;
					informationLink.Value = informationLinkElement;
					SetSettings(promptModel.Settings, promptModel.AllowCaching);

					facade.RefreshMode = promptModel.RefreshMode;
					// Only automatic refresh runs the on-demand load at once.
					if (promptModel.RefreshMode == DataTableRefreshMode.Automatic)
					{
						Execute();
					}
				}
			};

			return promptService.Prompt(promptModel) == PromptResult.Ok;
		}

		protected override HashSet<Guid> GetLibraryDependenciesCore()
		{
			var set = new HashSet<Guid>();
			if (InformationLink != null)
			{
				Guid Id = InformationLink.Id;
				// With an empty id the link adds its dependencies itself. Otherwise the set gets
				// the link id plus the procedure and filter-column ids found in the input
				// parameters.
				if (Id == Guid.Empty)
				{
					InformationLink.AddLibraryDependencies(set);
				}
				else
				{
					set.Add(Id);

					LibraryDependenciesFinder libraryDependenciesFinder = new LibraryDependenciesFinder(set);
					foreach (DataOnDemandFunctionInputReference parameterReference in InputReferences)
					{
						parameterReference.Parameter.Accept(libraryDependenciesFinder);
					}
				}
			}

			return set;
		}

		/// <summary>
		/// Visitor that adds procedure ids and filter column ids to the caller's set; named
		/// parameters add nothing.
		/// </summary>
		private class LibraryDependenciesFinder : IDataOnDemandParameterVisitor
		{
			private readonly ISet<Guid> ids;

			public LibraryDependenciesFinder(ISet<Guid> ids)
			{
				this.ids = ids;
			}
			public void Visit(DataOnDemandNamedParameter parameter)
			{
			}
			public void Visit(DataOnDemandProcedureParameter parameter)
			{
				ids.Add(new Guid(parameter.ProcedureId));
			}
			public void Visit(DataOnDemandFilterParameter parameter)
			{
				ids.Add(new Guid(parameter.ColumnId));
			}
		}

		protected override DataSourceNode GetDataSourceNodeCore()
		{
			// Uses the loaded-if-needed link so the node label comes from the link's name.
			return DataSourceNode.Create("InformationLink.svg", InformationLinkLoadedIfNoCachedElements.Name);
		}

		protected override DataHistoryBuilder GenerateInitialImplementationSpecificHistoryBuilder()
		{
			// History entry listing the link's library path and id, both read through the
			// loaded-if-needed property.
			var builder = DataHistoryBuilder.CreateMenuPath(Resources.DataTableHistory_InformationLink);
			builder.AddDetail(Resources.DataTableHistory_LibraryPath, InformationLinkLoadedIfNoCachedElements.Path);
			builder.AddDetail(Resources.DataTableHistory_LibraryId, GuidConverter.Convert(InformationLinkLoadedIfNoCachedElements.Id));
			return builder;
		}
		#endregion

		#region Helper methods

		/// <summary>
		/// Information model errors are logged at debug level and swallowed, so callers go on with
		/// an unloaded element. Other exception types propagate.
		/// </summary>
		private void LoadElementsIfOnline(InformationLinkElement informationLink)
		{
			try
			{
				var connectivityService = Context.GetService<ConnectivityService>();
				var informationModelManager = Context.GetService<InternalInformationModelManager>();

				if (connectivityService.IsOnline && informationModelManager != null)
				{
					log.Debug("Loading information link elements");
					informationLink.LoadElements(informationModelManager);
					log.Debug("Done loading information link elements");
				}
			}
			catch (InformationModelException e)
			{
				log.Debug("Exception while loading information link elements", e);
			}
		}

		#endregion
	}
}
