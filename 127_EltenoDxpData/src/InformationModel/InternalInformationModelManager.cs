using LibraryItem = Elteno.Dxp.Framework.Library.LibraryItem;
using SearchParameters = Elteno.Dxp.Framework.Library.SearchParameters;
using AccessControlEntry = Elteno.Dxp.Framework.Library.AccessControlEntry;
using EltenoPrincipal = Elteno.Dxp.Services.EltenoPrincipal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.CommunicationUtilities;
using Elteno.Dxp.Services.Data.InformationModel;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// A local InformationModelManager.
	/// </summary>
	internal class InternalInformationModelManager : IServiceProvider
	{
		#region Fields

		public const int STDFv1 = 1;
		public const int SBDFv1 = 2;
		public const int STDFv2 = 4;
		private const int Pending = 0;
		private const string BlockSizeKey = "InformationLinkBlockSize";
		private const string JobTimeoutKey = "InformationLinkJobTimeout";
		private const string InformationLinkTimeoutPropertyKey = "InformationLinkTimeoutMinutes";
		private readonly InternalLibraryManager libraryManager;
		private readonly IServiceProvider serviceProvider;
		private readonly Version serverVersion;

		private int blockSize = 5000000;
		private int jobTimeout = 30;
		private int parameterAsAttachmentThreshold = 1000;

		private static readonly ILog log = LogManager.GetLogger(typeof(InternalInformationModelManager));

		private static readonly int maxTries = Properties.Settings.Default.InformationLinks_ExecutionRetryCount;
		internal static readonly int Timeout = Properties.Settings.Default.InformationLinks_ExecutionTimeoutMs;
		private static readonly int jitter = Properties.Settings.Default.InformationLinks_ExecutionTimeoutJitterMs;


		#endregion

		/// <summary>
		/// Internal constructor.
		/// </summary>
		/// <param name="serviceProvider">A service provider.</param>
		public InternalInformationModelManager(IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider;
			this.libraryManager = this.serviceProvider.GetService<InternalLibraryManager>();

			var cs = this.serviceProvider.GetService<ConnectivityService>();

			if (cs?.Server != null)
				this.serverVersion = cs.Server.TechnicalVersion;
			
			this.dataBlockLoaderFactory = new DataBlockLoaderFactoryImpl();

			// A missing or non-numeric setting keeps the default block size of 5000000.
			var blockSizeSetting = ConfigurationManager.AppSettings[BlockSizeKey];
			if (!string.IsNullOrEmpty(blockSizeSetting) && int.TryParse(blockSizeSetting, out var blockSizeFromConfiguration))
				this.blockSize = blockSizeFromConfiguration;

			// A missing or non-numeric setting keeps the default of 30, passed to the server on
			// each status or block wait.
			var jobTimeoutSetting = ConfigurationManager.AppSettings[JobTimeoutKey];
			if (!string.IsNullOrEmpty(jobTimeoutSetting) && int.TryParse(jobTimeoutSetting, out var jobTimeoutFromConfiguration))
				this.jobTimeout = jobTimeoutFromConfiguration;
		}

		/// <summary>
		/// The technical version of the connected server, or <c>null</c> if not connected.
		/// </summary>
		public Version ServerVersion
		{
			get { return this.serverVersion; }
		}

		/// <summary>
		/// <see langword="true"/> if the user is online; otherwise <see langword="false"/>.
		/// </summary>
		public bool IsOnline
		{
			get { return this.serviceProvider.GetService<ConnectivityService>().IsOnline; }
		}

		private IDataBlockLoaderFactory dataBlockLoaderFactory;

		/// <summary>
		/// A data block loader factory.
		/// 
		/// This factory is used by the <see cref="DataStream"/> within this class
		/// to load the data blocks.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IDataBlockLoaderFactory DataBlockLoaderFactory
		{
			get { return this.dataBlockLoaderFactory; }
			set { this.dataBlockLoaderFactory = value; }
		}

		private Elteno.Dxp.Services.Data.InformationModel.IQueryManager QueryManager
		{
			get { return Servers.GetWebService<Elteno.Dxp.Services.Data.InformationModel.QueryManager>(EltenoPrincipal.Current); }
		}

		private Elteno.Dxp.Services.Data.InformationModel.IElementManager ElementManager
		{
			get { return Servers.GetWebService<Elteno.Dxp.Services.Data.InformationModel.ElementManager>(EltenoPrincipal.Current); }
		}

		/// <summary>
		/// Fix up names. Trims whitespaces from beginning and end of
		/// <paramref name="name"/>. Removes character that are not allowed in
		/// library items names.
		/// </summary>
		/// <param name="name">The name to normalize.</param>
		/// <returns>The normalized name.</returns>
		public static string FixName(string name)
		{
			// Trimming happens before the title check, so surrounding whitespace never counts
			// against the name rules.
			return LibraryEntry.CreateValidTitle(name.Trim());
		}

		#region IServiceProvider Members

		/// <summary>
		/// Returns a service requested by <paramref name="serviceType"/>.
		/// </summary>
		/// <param name="serviceType">The type of the service requested.</param>
		/// <returns>The service instance or null if the service can not be found.</returns>
		public object GetService(Type serviceType)
		{
			// Asking for this type returns this instance. Every other request goes to the wrapped
			// provider.
			if (serviceType == typeof(InternalInformationModelManager))
				return this;

			return this.serviceProvider.GetService(serviceType);
		}

		#endregion

		/// <summary>
		/// Creates the default model.
		/// </summary>
		/// <param name="saveFolder">The folder to save the model in.</param>
		/// <param name="dataSources">Collection of data sources to import.</param>
		/// <param name="dataSourceItems">Collection of items to include in the model.</param>
		/// <param name="settings">Default metadata in items created.</param>
		/// <param name="conflictStrategy">What to do in case a name conflict occur.</param>
		public void CreateDefaultModel(LibraryItem saveFolder, IEnumerable<DataSourceInformationElement> dataSources, IEnumerable<DataSourceItem> dataSourceItems, LibraryItemMetadataSettings settings, NameConflictStrategy conflictStrategy)
		{
			if (saveFolder.ItemType != LibraryItemType.Folder)
			{
				throw ExceptionHelper.Argument("SaveFolder needs to be a folder; it is of type {0}", saveFolder.ItemType);
			}

			var informationElementProperties = new Dictionary<string, string>(settings.GetInformationElementProperties());

			// Every selected path starts in this set. Items remove their path once handled, and
			// the second pass only processes paths still present.
			var paths = new Set<String>();
			var pathsToItem = new Dictionary<string, DataSourceItem>();

			foreach (DataSourceItem item in dataSourceItems)
			{
				paths.Add(item.Path);
				pathsToItem.Add(item.Path, item);
			}

			foreach (DataSourceInformationElement dataSource in dataSources)
			{
				LibraryItem subFolder = CreateFolder(saveFolder, this.libraryManager, settings, conflictStrategy, dataSource.Name);

				foreach (DataSourceItem item in this.ListDataSourceChildren(dataSource.Id, dataSource.Name))
				{
					item.CreateDefaultModel(subFolder, paths, this.libraryManager, this, settings, informationElementProperties, conflictStrategy);
				}
			}

			List<String> sortedPaths;
			// Orders the paths so a parent path comes before its children. Each path depends only
			// on its own item's parent path.
			TopologicalSort.SortTopologically(paths,
				new TopologicalSort.DependencyGetter<string>(delegate (string path)
				{
					DataSourceItem item;
					List<string> parents = new List<string>();
					if (pathsToItem.TryGetValue(path, out item))
					{
						parents.Add(item.Parentpath);
					}
					return parents;
				}),
				out sortedPaths);

			List<DataSourceItem> sortedDataSourceItems = new List<DataSourceItem>();
			foreach (String path in sortedPaths)
			{
				sortedDataSourceItems.Add(pathsToItem[path]);
			}

			// Element references are grouped by parent path. The group takes its name from the
			// first item met under that parent.
			var columns = new Dictionary<String, Pair<string, List<ElementReference>>>();
			foreach (DataSourceItem sortedDataSourceItem in sortedDataSourceItems)
			{
				if (paths.Contains(sortedDataSourceItem.Path))
				{
					if (sortedDataSourceItem.CanCreateElementReference)
					{
						ElementReference reference;
						if (sortedDataSourceItem.TryCreateElementReference(saveFolder.Id, this, settings, informationElementProperties, conflictStrategy, out reference))
						{
							Pair<string, List<ElementReference>> ieList;
							String parent = sortedDataSourceItem.Parentpath;
							if (!columns.TryGetValue(parent, out ieList))
							{
								ieList = new Pair<string, List<ElementReference>>(sortedDataSourceItem.Name, new List<ElementReference>());
								columns.Add(parent, ieList);
							}
							ieList.Second.Add(reference);

						}
						paths.Remove(sortedDataSourceItem.Path);
					}
					else
					{
						sortedDataSourceItem.CreateDefaultModel(saveFolder, paths, this.libraryManager, this, settings, informationElementProperties, conflictStrategy);
					}
				}
			}

			// One information link is created for each parent group, holding all of its column
			// references.
			foreach (var dataSource in columns.Values)
			{
				InformationModelElement savedIl;
				this.TryAddElementWithNameResolution(dataSource.First, delegate (string name, Guid id)
				{
					return new InformationLinkElement(dataSource.Second, new List<Guid>(), new List<Guid>(), new List<Guid>(), null, new List<InformationLinkSql>(), Guid.Empty, new List<Parameter>(), new List<Parameter>(), new Dictionary<string, Parameter>(), id, name, settings.Description, informationElementProperties, saveFolder.Id, null);
				}, false, conflictStrategy, out savedIl);
			}
		}

		/// <summary>
		/// Delegate for creating an <see cref="InformationModelElement"/>.
		/// </summary>
		/// <param name="name">Name of <see cref="InformationModelElement"/></param>
		/// <param name="id">Id of <see cref="InformationModelElement"/>. May be <c>Guid.Empty</c>.</param>
		/// <returns>An information model element.</returns>
		public delegate InformationModelElement ElementProducer(string name, Guid id);

		/// <summary>
		/// Adds information model element based on a suggestion of name. The name is resolved if
		/// the name is conflicting with an existing filed.
		/// <paramref name="suggestedName"/> to save the element under.
		/// </summary>
		/// <param name="suggestedName">The suggested name to save the element as.</param>
		/// <param name="elementProducer">Produce a copy of the element to add named as suggested.</param>
		/// <param name="ignoreWarnings">Whether to force add or not.</param>
		/// <param name="conflictStrategy">strategy determining what to do with file in case of conflict</param>
		/// <param name="createdElement">the created element</param>
		/// <returns>if the element was created or not</returns>
		public bool TryAddElementWithNameResolution(string suggestedName, ElementProducer elementProducer, bool ignoreWarnings, NameConflictStrategy conflictStrategy, out InformationModelElement createdElement)
		{
			suggestedName = FixName(suggestedName);
			List<string> names = new List<string>();
			createdElement = null;
			bool done = false;
			string name = suggestedName;

			while (!done)
			{
				InformationModelElement imElement = elementProducer(name, Guid.Empty);
				//The information element Id should set the Id to Guid.Empty when producing new element.
				try
				{
					createdElement = AddElement(imElement, ignoreWarnings);
					done = true;
				}
				catch (InformationModelException iex)
				{
					if (iex.FaultCode == InformationModelExceptionFaultCode.ConflictingName &&
						 conflictStrategy != NameConflictStrategy.ThrowException)
					{
						switch (conflictStrategy)
						{
							case NameConflictStrategy.CreateUniqueName:
								// Every name tried so far is collected, so the next unique name
								// avoids all of them.
								names.Add(name);
								name = NameString.CreateUniqueName(name, names);
								break;

							case NameConflictStrategy.Ignore:
								// The loop ends without an element, so the method returns false.
								done = true;
								break;

							case NameConflictStrategy.Replace:
								Guid id;
								try
								{
									LibraryEntry folder = this.libraryManager.GetEntry(imElement.ParentId, LibraryEntry.Fields.Path);
									// Replace finds the existing element by its path in the parent
									// folder and type. It then updates that element with the same
									// name and id instead of adding a new one.
									id = this.libraryManager.PathToId(LibraryEntry.CombinePath(folder.Path, name),
										GetLibraryType(imElement.ElementType));
								}
								catch (LibraryException e)
								{
									throw new InformationModelException(e);
								}
								createdElement = this.UpdateElement(elementProducer(name, id), ignoreWarnings);
								done = true;
								break;

							default:
								throw new EnumNotImplementedException<NameConflictStrategy>(conflictStrategy);
						}
					}
					else
					{
						throw;
					}
				}
			}

			// Only Ignore can end without an element. Every other path that leaves the loop has
			// created or updated one.
			if (conflictStrategy == NameConflictStrategy.Ignore && (createdElement == null))
				return false;
			return true;
		}

		/// <summary>
		/// Add an <see cref="InformationModelElement"/>.
		/// </summary>
		/// <param name="element">The element to add.</param>
		/// <param name="ignoreWarnings"><c>true</c> to ignore warnings when saving; otherwise <c>false</c>.</param>
		/// <returns>The added <see cref="InformationModelElement"/>.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		/// <exception cref="ValidationException">If the item is not valid.</exception>
		public InformationModelElement AddElement(InformationModelElement element, bool ignoreWarnings)
		{
			Robustness.ValidateArgumentNotNull("element", element);

			try
			{
				return InformationModelElement.ToInformationModelElement(ElementManager.AddElement(element.ToInternalElement(), ignoreWarnings));
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Get the library entries with the given ids.
		/// </summary>
		/// <param name="ids"><c>Guid</c>s of entries.</param>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public List<LibraryEntry> GetEntries(List<Guid> ids)
		{
			try
			{
				List<LibraryEntry> items = new List<LibraryEntry>();
				if (ids.Count > 0)
				{
					items = this.libraryManager.TryGetEntries(ids,
						LibraryEntry.Fields.Path | LibraryEntry.Fields.Dependencies);
				}

				return items;
			}
			catch (LibraryException x)
			{
				throw new InformationModelException(x);
			}
		}

		/// <summary>
		/// List contents of a folder.
		/// </summary>
		/// <param name="parentId">The id of the folder.</param>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public List<LibraryEntry> ListElements(Guid parentId)
		{
			try
			{
				return libraryManager.ListSubItems(parentId, libraryManager.GetTypesForOperation("client.information_elements.all"), LibraryEntry.Fields.Path | LibraryEntry.Fields.Default);
			}
			catch (LibraryException x)
			{
				throw new InformationModelException(x);
			}
		}

		/// <summary>
		/// Load an information model element.
		/// </summary>
		/// <param name="elementId">The element id.</param>
		/// <returns>An <see cref="InformationModelElement"/>.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public InformationModelElement LoadElement(Guid elementId)
		{
			Robustness.ValidateArgumentNotEmptyGuid("elementId", elementId);

			try
			{
				return InformationModelElement.ToInformationModelElement(ElementManager.LoadElement(GuidConverter.Convert(elementId)));
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Search. Same as calling
		/// <see cref="Search(SearchParameters, LibraryEntry.Fields)"/> with
		/// <c>LibraryEntry.Fields.Unspecified</c> as fields.
		/// </summary>
		/// <param name="searchParameters">Parameters for search.</param>
		/// <returns>Collection of <see cref="LibraryEntry"/>.</returns>
		public List<LibraryEntry> Search(SearchParameters searchParameters)
		{
			return Search(searchParameters, LibraryEntry.Fields.Default);
		}

		/// <summary>
		/// Search.
		/// </summary>
		/// <param name="searchParameters">Parameters for search.</param>
		/// <param name="requestedFields">Requested fields of returned <see cref="LibraryEntry"/>s.</param>
		/// <returns>Collection of <see cref="LibraryEntry"/>.</returns>
		public List<LibraryEntry> Search(SearchParameters searchParameters, LibraryEntry.Fields requestedFields)
		{
			Robustness.ValidateArgumentNotNull("searchParameters", searchParameters);

			try
			{
				return libraryManager.Search(searchParameters, requestedFields);
			}
			catch (LibraryException x)
			{
				throw new InformationModelException(x);
			}
		}

		/// <summary>
		/// Load collection of information model elements.
		/// </summary>
		/// <param name="elementIds"><c>Guid</c>s of elements.</param>
		public IList<InformationModelElement> LoadElements(IList<Guid> elementIds)
		{
			Robustness.ValidateArgumentNotNull("elementIds", elementIds);

			List<InformationModelElement> elements = new List<InformationModelElement>(elementIds.Count);

			if (elementIds.Count == 0)
				return elements;

			IMElement[] internalModel;
			
			try
			{
				internalModel = ElementManager.LoadElements(GuidConverter.Convert(elementIds));
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}

			foreach (IMElement element in internalModel)
			{
				elements.Add(InformationModelElement.ToInformationModelElement(element));
			}

			return elements;
		}

		/// <summary>
		/// Move collection of information elements.
		/// </summary>
		/// <param name="parentId">Id of parent to move elements to.</param>
		/// <param name="elementIds"><c>Guid</c>s of elements.</param>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		public List<LibraryEntry> MoveElements(Guid parentId, List<Guid> elementIds)
		{
			try
			{
				if (elementIds.Count == 0)
					return new List<LibraryEntry>();

				return this.libraryManager.Move(elementIds, parentId, ConflictResolution.Abort, LibraryEntry.Fields.Path | LibraryEntry.Fields.Default);
			}
			catch (LibraryException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Copy collection of information elements.
		/// </summary>
		/// <param name="destinationId">Id of parent to move elements to.</param>
		/// <param name="elementIds"><c>Guid</c>s of elements.</param>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		public List<LibraryEntry> CopyElements(Guid destinationId, List<Guid> elementIds)
		{
			try
			{
				if (elementIds.Count == 0)
					return new List<LibraryEntry>();

				return this.libraryManager.Copy(elementIds, destinationId, ConflictResolution.Abort, LibraryEntry.Fields.Path | LibraryEntry.Fields.Default);
			}
			catch (LibraryException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Get the library items that depend on the given items.
		/// </summary>
		/// <param name="ids"><c>Guid</c>s of items.</param>
		/// <returns>The dependent entries for each of the given ids.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		public Dictionary<Guid, List<LibraryEntry>> GetDependentsOf(List<Guid> ids)
		{
			try
			{
				if (ids.Count == 0)
					return new Dictionary<Guid, List<LibraryEntry>>();

				// Analyses are added so dependencies on information elements from analyses are
				// reported too.
				List<InternalLibraryItemType> types = new List<InternalLibraryItemType>(libraryManager.GetTypesForOperation("client.information_elements.all"));
				types.Add(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp));

				Dictionary<Guid, List<LibraryEntry>> dependents = this.libraryManager.ListDependentItems(ids, types, LibraryEntry.Fields.Path | LibraryEntry.Fields.Default);

				// Every requested id gets a key, with an empty list when nothing depends on it.
				foreach (Guid id in ids)
				{
					if (!dependents.ContainsKey(id))
						dependents.Add(id, new List<LibraryEntry>());
				}

				return dependents;
			}
			catch (LibraryException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Get the elements that depend on the given table aliases.
		/// </summary>
		/// <param name="tableAliases">The table aliases.</param>
		/// <returns>The ids of the dependent elements keyed by the path of each alias.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		public IDictionary<string, List<Guid>> GetDependentsOfAliases(ICollection<DataSourceTableAlias> tableAliases)
		{
			if (tableAliases.Count == 0)
				return new Dictionary<string, List<Guid>>();

			try
			{
				List<DataSourceElementPath> paths = new List<DataSourceElementPath>();

				foreach (DataSourceTableAlias alias in tableAliases)
				{
					paths.Add(alias.ToDataSourceElementPath());
				}

				TableAliasDependencies[] aliasDependencies = this.ElementManager.GetDependentElementsForAliases(paths.ToArray());

				// A null reply from the service is treated as no dependents.
				if (aliasDependencies == null)
					return new Dictionary<string, List<Guid>>();

				Dictionary<string, List<Guid>> dependents = new Dictionary<string, List<Guid>>();

				foreach (TableAliasDependencies aliasDependency in aliasDependencies)
				{
					DataSourceItem item = DataSourceItem.Create(aliasDependency.path);
					dependents.Add(item.Path, new List<Guid>(GuidConverter.Convert(aliasDependency.dependencies)));
				}

				return dependents;
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Remove collection of information elements.
		/// </summary>
		/// <param name="elementIds"><c>Guid</c>s of elements.</param>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		public void RemoveElements(List<Guid> elementIds)
		{
			try
			{
				if (elementIds.Count == 0)
					return;

				this.libraryManager.Delete(elementIds);
			}
			catch (LibraryException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Update an information element.
		/// </summary>
		/// <param name="element">The information model element to update.</param>
		/// <param name="ignoreWarnings">
		/// <c>true</c> to ignore warnings when saving; otherwise <c>false</c>.
		/// </param>
		/// <returns>The updated <see cref="InformationModelElement"/>.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		/// <exception cref="ValidationException">If the item is not valid.</exception>
		public InformationModelElement UpdateElement(InformationModelElement element, bool ignoreWarnings)
		{
			Robustness.ValidateArgumentNotNull("element", element);

			try
			{
				return InformationModelElement.ToInformationModelElement(ElementManager.UpdateElement(element.ToInternalElement(), ignoreWarnings));
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}


		/// <summary>
		/// Update data source.
		/// </summary>
		/// <param name="id">The data source element id.</param>
		/// <param name="fromCatalog">Old catalog.</param>
		/// <param name="toCatalog">New catalog.</param>
		/// <param name="fromSchema">Old schema.</param>
		/// <param name="toSchema">New schema.</param>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public long UpdateDataSource(Guid id, string fromCatalog, string toCatalog, string fromSchema, string toSchema)
		{
			try
			{
				return ElementManager.UpdateDataSource(id, fromCatalog, toCatalog, fromSchema, toSchema);
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Checks data source for changes.
		/// </summary>
		/// <param name="id">The data source element id.</param>
		/// <param name="fromCatalog">Old catalog.</param>
		/// <param name="toCatalog">New catalog.</param>
		/// <param name="fromSchema">Old schema.</param>
		/// <param name="toSchema">New schema.</param>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public List<string> TestUpdateDataSource(Guid id, string fromCatalog, string toCatalog, string fromSchema, string toSchema)
		{
			try
			{
				string[] updatedIDs = ElementManager.TestUpdateDataSource(id, fromCatalog, toCatalog, fromSchema, toSchema);
				return updatedIDs != null ? new List<string>(updatedIDs) : new List<string>();
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Validates information link elements.
		/// </summary>
		/// <param name="elementIds"><c>Guid</c>s of elements.</param>
		/// <returns>Validation results.</returns>
		public IList<ValidationResult> ValidateElements(ICollection<Guid> elementIds)
		{
			Robustness.ValidateArgumentNotNull("elementIds", elementIds);

			if (elementIds.Count == 0)
				return new List<ValidationResult>();

			try
			{
				return
					ValidationResult.WrapInternalValidationResults(ElementManager.ValidateElements(GuidConverter.Convert(elementIds)));

			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Find all joins in the tree that can join in the provided elements.
		/// </summary>
		/// <param name="informationLink">The information link element to find join for.</param>
		/// <returns>Collection of possible joins.</returns>
		public IList<JoinElement> FindJoins(InformationLinkElement informationLink)
		{
			Robustness.ValidateArgumentNotNull("informationLink", informationLink);

			try
			{
				List<JoinElement> ilJoins = new List<JoinElement>();

				foreach (Join possibleJoin in this.ElementManager.FindJoins(informationLink.ToInternalInformationLink()))
				{
					ilJoins.Add(new JoinElement(possibleJoin));
				}

				return ilJoins;
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Get SQL for an information link.
		/// </summary>
		/// <param name="informationLink">An information link element.</param>
		/// <returns>An <see cref="InformationLinkSql"/>.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public IList<InformationLinkSql> GetSql(InformationLinkElement informationLink)
		{
			Robustness.ValidateArgumentNotNull("informationLink", informationLink);

			List<InformationLinkSql> editableSqlResult = new List<InformationLinkSql>();

			try
			{
				if (log.IsDebugEnabled)
					log.Debug("Trying to get sql on thread " + Thread.CurrentThread.ManagedThreadId);

				foreach (EditableSql dataBlockHandler in
					this.ElementManager.GetSql(informationLink.ToInternalInformationLink()))
				{
					editableSqlResult.Add(new InformationLinkSql(dataBlockHandler));
				}

				if (log.IsDebugEnabled)
					log.Debug("Returning on thread " + Thread.CurrentThread.ManagedThreadId);
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				if (log.IsDebugEnabled)
					log.Debug("Throwing exception on thread " + Thread.CurrentThread.ManagedThreadId);
				throw new InformationModelException(ex);
			}

			return editableSqlResult;
		}

		/// <summary>
		/// Gets collection of named parameter references from information link element.
		/// </summary>
		/// <param name="informationLink">An information link element.</param>
		/// <returns>A <see cref="Set"/> of parameter names.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public Set<string> GetNamedParameterReferences(InformationLinkElement informationLink)
		{
			Robustness.ValidateArgumentNotNull("informationLink", informationLink);

			Set<string> parameterNames = new Set<string>();

			try
			{
				if (log.IsDebugEnabled)
					log.Debug("Trying to get parameter definitions on thread " + Thread.CurrentThread.ManagedThreadId);

				parameterNames.AddRange(this.QueryManager.GetNamedParameterReferences(informationLink.ToInternalInformationLink()));

				if (log.IsDebugEnabled)
					log.Debug("Returning on thread " + Thread.CurrentThread.ManagedThreadId);
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				if (log.IsDebugEnabled)
					log.Debug("Throwing exception on thread " + Thread.CurrentThread.ManagedThreadId);
				throw new InformationModelException(ex);
			}

			return parameterNames;
		}

		/// <summary>
		/// Add a table alias.
		/// </summary>
		/// <param name="name">The name of the table alias.</param>
		/// <param name="table">The table to create an alias for.</param>
		/// <returns>A <see cref="DataSourceTableAlias"/>.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public DataSourceTableAlias AddTableAlias(string name, DataSourceTable table)
		{
			Robustness.ValidateArgumentNotNull("table", table);

			try
			{
				return new DataSourceTableAlias(table, this.ElementManager.AddTableAlias(name, table.ToDataSourceElementPath()));
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// List available data source types.
		/// </summary>
		/// <returns>Collection of <see cref="DataSourceType"/>.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public IList<DataSourceType> ListDataSourceTypes()
		{
			List<DataSourceType> dataSourceTypeList = new List<DataSourceType>();

			Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceType[] dataSourceTypes;

			try
			{
				dataSourceTypes = this.ElementManager.ListDataSourceTypes();
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}

			foreach (Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceType dataSourceType in dataSourceTypes)
			{
				dataSourceTypeList.Add(new DataSourceType(dataSourceType));
			}

			return dataSourceTypeList;
		}

		/// <summary>
		/// List data source items.
		/// </summary>
		/// <param name="parent">The parent item to list sub items for.</param>
		/// <returns>Collection of <see cref="DataSourceItem"/>.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public IList<DataSourceItem> ListDataSourceItemChildren(DataSourceItem parent)
		{
			List<DataSourceItem> children = new List<DataSourceItem>();

			DataSourceElement[] elementsOfThisDataSource;

			try
			{
				elementsOfThisDataSource = this.DoListDataSourceItemChildren(parent);
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				var dataSourceId = parent?.DataSourceId;

				if (!dataSourceId.HasValue)
					throw new InformationModelException(ex);

				// Returns only if the user supplied credentials. Otherwise it throws the wrapped
				// original error. The listing is then tried exactly once more.
				TryPromptForCredentials(ex, dataSourceId.Value);

				try
				{
					elementsOfThisDataSource = this.DoListDataSourceItemChildren(parent);
				}
				catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException e)
				{
					throw new InformationModelException(e);
				}
			}

			foreach (DataSourceElement element in elementsOfThisDataSource)
			{
				// Children without a label name are left out.
				if (element.label.name != null)
				{
					children.Add(DataSourceItem.Create(parent, element));
				}
			}

			return children;
		}

		private DataSourceElement[] DoListDataSourceItemChildren(DataSourceItem parent)
		{
			DataSourceElementPath internalDataSourceElement = null;

			if (parent != null)
			{
				internalDataSourceElement = parent.ToDataSourceElementPath();
			}

			return this.ElementManager.ListDataSourceElements(internalDataSourceElement);
		}

		/// <summary>
		/// Load root item. 
		/// </summary>
		/// <returns>A <see cref="FolderElement"/>.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public FolderElement LoadRoot()
		{
			LibraryEntry root = this.libraryManager.GetRoot();
			Folder result = new Folder();
			result.id = GuidConverter.Convert(root.Id);
			result.name = root.Title;
			return new FolderElement(result);
		}

		/// <summary>
		/// List data source child items
		/// </summary>
		/// <param name="dataSourceId">Id of the data source</param>
		/// <param name="dataSourceName">Name of the data source</param>
		/// <returns>Collection of <see cref="DataSourceItem"/>.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public IList<DataSourceItem> ListDataSourceChildren(Guid dataSourceId, string dataSourceName)
		{
			List<DataSourceItem> children = new List<DataSourceItem>();

			DataSourceElement[] elementsOfThisDataSource;

			try
			{
				elementsOfThisDataSource = this.DoListDataSourceChildren(dataSourceId, dataSourceName);
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				TryPromptForCredentials(ex, dataSourceId);

				try
				{
					elementsOfThisDataSource = this.DoListDataSourceChildren(dataSourceId, dataSourceName);
				}
				catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException e)
				{
					throw new InformationModelException(e);
				}
			}

			foreach (DataSourceElement element in elementsOfThisDataSource)
			{
				children.Add(DataSourceItem.Create(dataSourceId, dataSourceName, element));
			}

			return children;
		}

		private DataSourceElement[] DoListDataSourceChildren(Guid dataSourceId, string dataSourceName)
		{
			DataSourceElementPath dataSourcePath = new DataSourceElementPath();
			dataSourcePath.dataSourceId = GuidConverter.Convert(dataSourceId);

			return this.ElementManager.ListDataSourceElements(dataSourcePath);
		}

		private void TryPromptForCredentials(Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException e, Guid dataSourceId)
		{
			var statuses = e.DataSourceStatus;
			var importEx = new InformationModelException(e);

			// Prompting applies only to a missing-credentials fault that carries a status for this
			// data source. Anything else is rethrown wrapped.
			if (statuses == null || statuses.Length == 0 || importEx.FaultCode != InformationModelExceptionFaultCode.NoDataSourceCredentials)
				throw importEx;

			Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceStatus status = null;

			// The last matching status wins. Ids are compared as ordinal strings in the Guid's
			// default text form.
			foreach (var s in statuses)
				if (dataSourceId.ToString().EqualsOrdinal(s.dataSourceId))
					status = s;

			if (status == null)
				throw importEx;

			var promptModel = GetCredentialsPromptModel(new DataSourceStatus(status), true, this.SupportsCredentialsCache());

			if (promptModel == null)
				throw importEx;

			var promptResult = this.serviceProvider.GetService<PromptService>().Prompt(promptModel);

			if (promptResult != PromptResult.Ok)
				throw importEx;
		}

		/// <summary>
		/// Loads a data source item. 
		/// This method can only load information view items such as tables and columns.
		/// </summary>
		/// <param name="item">The item to load.</param>
		/// <returns>A <see cref="DataSourceItem"/>.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public DataSourceItem LoadDataSourceItem(DataSourceItem item)
		{
			Robustness.ValidateArgumentNotNull("item", item);

			DataSourceElement element;

			try
			{
				element = ElementManager.LoadDataSourceElement(item.ToDataSourceElementPath());
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}

			// For a non-root item, the result is rebuilt under its parent path. A root item keeps
			// its data source id and name.
			if (!item.IsRoot)
			{
				return DataSourceItem.Create(
					DataSourceItem.Create(item.ToParentDataSourceElementPath()),
					element);
			}
			else
			{
				return DataSourceItem.Create(item.DataSourceId, item.DataSourceName, element);
			}
		}

		/// <summary>
		/// Removes table aliases from the model.
		/// </summary>
		/// <param name="tableAliases">The alias to remove.</param>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public void RemoveTableAliases(IEnumerable<DataSourceTableAlias> tableAliases)
		{
			Robustness.ValidateArgumentNotNull("tableAlias", tableAliases);

			List<DataSourceElementPath> paths = new List<DataSourceElementPath>();

			foreach (var t in tableAliases)
			{
				paths.Add(t.ToDataSourceElementPath());
			}

			// No service call is made when there are no aliases.
			if (paths.Count == 0)
				return;

			try
			{
				ElementManager.RemoveTableAliases(paths.ToArray());
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Gets collection of <see cref="AccessControlEntry"/> containing effective
		/// permissions for items.
		/// </summary>
		/// <param name="id">the <see cref="LibraryItem"/> to get permissions for.</param>
		/// <returns>collection of <see cref="AccessControlEntry"/></returns>
		/// <exception cref="InformationModelException"><see cref="LibraryException"/>
		/// if something goes wrong</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public List<AccessControlEntry> GetFolderPermissions ( Guid id )
		{
			List<AccessControlEntry> entries = new List<AccessControlEntry>();

			try
			{
				foreach ( AccessControlEntry entry in
					this.libraryManager.AccessControlManager.GetEffectivePermissions(id))
				{
					entries.Add(entry);
				}
			}
			catch ( LibraryException x )
			{
				throw new InformationModelException(x);
			}

			return entries;
		}

		/// <summary>
		/// Clear all permissions. Sets effective permissions to inherited.
		/// </summary>
		/// <param name="itemGuid">the item to clear permissions for</param>
		/// <param name="recursive">recursive clearing of permissions</param>
		/// <exception cref="InformationModelException"><see cref="LibraryException"/>
		/// if something goes wrong</exception>
		/// <see cref="LibraryException.FaultCode"/>
		public void ClearAllPermissions ( Guid itemGuid, bool recursive)
		{
			try
			{
				libraryManager.AccessControlManager.ClearAllPermissions(itemGuid, recursive);
			}
			catch ( LibraryException x )
			{
				throw new InformationModelException(x);
			}
		}

		/// <summary>
		/// Sets the supplied list of <see cref="AccessControlEntry">AccessControlEntries</see>
		/// to the item.
		/// </summary>
		/// <param name="itemGuid">the item to set permissions for</param>
		/// <param name="entries">the list of entries to set</param>
		/// <exception cref="InformationModelException"><see cref="LibraryException"/>
		/// if something goes wrong</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public void SetPermissions ( Guid itemGuid, List<AccessControlEntry> entries )
		{
			try
			{
				libraryManager.AccessControlManager.SetPermissions(itemGuid, entries);
			}
			catch ( LibraryException x )
			{
				throw new InformationModelException(x);
			}
		}

		/// <summary>
		/// Executes an information link element and returns a <see cref="DataStream"/>.
		/// Note that calling close on the data stream might throw an exception.
		/// </summary>
		/// <param name="informationLink">An information link element.</param>
		/// <param name="parameters">Parameters to use for execute.</param>
		/// <param name="isReferenced">
		/// <c>true</c> if the information link element is referense; otherwise <c>false</c>.
		/// </param>
		/// <param name="allowRetry">Allow retry on defined error codes.</param>
		/// <returns>An <see cref="InformationLinkResult"/>.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		/// <see cref="DataStream" />
		public InformationLinkResult ExecuteInformationLink(InformationLinkElement informationLink, IList<Parameter> parameters, bool isReferenced, bool allowRetry)
		{
			Robustness.ValidateArgumentNotNull("informationLink", informationLink);

			// 525600 minutes is 365 days, the default limit. A property value of zero or less
			// removes the limit. A value that is not a number or does not fit an int keeps the
			// default and is only logged.
			var minutesToTimeout = (int?)525600; // 365days
			if (informationLink.Properties.TryGetValue(InformationLinkTimeoutPropertyKey, out var minutesToTimeoutProperty))
				try
				{
					minutesToTimeout = int.Parse(minutesToTimeoutProperty);
					if (minutesToTimeout <= 0) minutesToTimeout = null;
				}
				catch (FormatException x)
				{
					log.Debug(Localization.FormatInvariant("Property {0} is not a valid number: {1}",
						InformationLinkTimeoutPropertyKey, minutesToTimeoutProperty), x);
				}
				catch (OverflowException x)
				{
					log.Debug(Localization.FormatInvariant("Property {0} is too large: {1}",
						InformationLinkTimeoutPropertyKey, minutesToTimeoutProperty), x);
				}

			// The deadline is fixed once here in UTC. It also covers any jobs recreated later
			// while streaming.
			DateTime? timeToAbort = minutesToTimeout.HasValue
				? (DateTime?)DateTime.UtcNow.AddMinutes(minutesToTimeout.Value)
				: null;
			var abortMessage = minutesToTimeout.HasValue
				? Localization.Format(Resources.InformationLinkExecutionTimedOut,
					informationLink.Name, InformationLinkTimeoutPropertyKey, minutesToTimeout)
				: string.Empty;

			// The same opener is handed to the stream, so recreated jobs follow the same retry
			// rules.
			Func<Job> open = () =>
			{
				int tries = 0;
				var rnd = new Random();
				while (true)
				{
					ProgressService.CurrentProgress.CheckCancel();

					try
					{
						return this.OpenJob(informationLink, parameters, isReferenced);
					}
					catch (InformationModelException e)
					{
						// A link without result columns is not an error. The caller turns it into
						// an empty text result, so it is never retried.
						if ((e.FaultCode == InformationModelExceptionFaultCode.ValidationError) && (e.ValidationFaultCode == "NoResultColumns"))
						{
							throw;
						}
						tries++;
						// Only busy-server and busy-data-source faults are retried, and only when
						// the caller allows it. With maxTries at 3, the fourth failure is
						// rethrown.
						if (!allowRetry || !(e.FaultCode == InformationModelExceptionFaultCode.ServerBusy || e.FaultCode == InformationModelExceptionFaultCode.DataSourceBusy) || tries > maxTries)
						{
							throw;
						}
						var msg = e.FaultCode == InformationModelExceptionFaultCode.ServerBusy
							? Properties.Resources.Progress_ServerBusy
							: Properties.Resources.Progress_ConnectionLoginTimeout;
						ProgressService.CurrentProgress.ExecuteSubtask(Localization.Format(msg, tries, maxTries));
						log.DebugFormat(msg, tries, maxTries);
						// The wait grows linearly with a random spread. With Timeout 1000 and
						// jitter 500, the second retry waits 2000 to 2499 ms. Cancellation is
						// checked before each attempt, not during the sleep.
						Thread.Sleep(Timeout * tries + rnd.Next(jitter));
					}
				}
			};
			
			Job job = null;

			DataStream getData()
			{
				// The job is read when getData runs. It must only be called after open has
				// assigned it.
				return new DataStream(this, job.jobId, job.formatter == SBDFv1, open, timeToAbort, abortMessage);
			}

			try
			{
				try
				{
					job = open();
				}
				catch (InformationModelException e)
				{
					if ((e.FaultCode == InformationModelExceptionFaultCode.ValidationError) && (e.ValidationFaultCode == "NoResultColumns"))
					{
						// An empty text stream is returned with the text format code, so readers
						// get a valid file with no columns.
						return new InformationLinkResult(DataStream.CreateEmptyStdfStream(), informationLink, parameters, STDFv1);
					}

					throw;
				}

				return new InformationLinkResult(getData(), informationLink, parameters, job.formatter);
			}
			catch (Exception)
			{
				// The job is closed only if opening succeeded. If building the result fails, no
				// server job is left open.
				if (job != null)
					CloseJob(job.jobId);

				throw;
			}
		}

		/// <summary>
		/// Executes a procedure and waits until the job has finished.
		/// </summary>
		/// <param name="procedureId">The id of the procedure to execute.</param>
		/// <param name="parameters">Parameters to use for execute.</param>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public void ExecuteProcedure(Guid procedureId, IList<Parameter> parameters)
		{
			Robustness.ValidateArgumentNotEmptyGuid("procedureId", procedureId);

			List<Parameter> parametersList = new List<Parameter>();

			if (parameters != null)
				parametersList.AddRange(parameters);

			InformationLinkElement proxyInformationLink = new InformationLinkElement(
				new List<ElementReference>(),
				new Guid[] { procedureId }, new List<Guid>(),
				new List<Guid>(),null,
				new List<InformationLinkSql>(),
				Guid.Empty,
				new List<Parameter>(),
				new List<Parameter>(),
				new Dictionary<string, Parameter>());

			string jobId = string.Empty;
			using (HttpOperationContext.Create())
			{
				try
				{
					Job job = OpenJob(proxyInformationLink, parametersList, false);
					jobId = job.jobId;
				}
				catch (CanceledException)
				{
					// The job id is still empty here when OpenJob itself was cancelled.
					this.CloseJob(jobId);
					throw;
				}

				try
				{
					int status = Pending;

					while (status == Pending)
					{
						try
						{
							// Each call waits up to jobTimeout on the server. Polling repeats
							// while the status is Pending, which is 0. Cancellation is checked
							// after every poll.
							status = QueryManager.GetJobStatus(jobId, this.jobTimeout);
							ProgressService.CurrentProgress.CheckCancel();
						}
						catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
						{
							throw new InformationModelException(ex);
						}
					}
				}
				finally
				{
					// The job is always closed. CloseJob only logs close failures, so they never
					// hide the original error.
					this.CloseJob(jobId);
				}
			}
		}

		/// <summary>
		/// Set data source credentials
		/// </summary>
		/// <param name="dataSourceId">Id of the data source</param>
		/// <param name="dataSourceUser">User name</param>
		/// <param name="dataSourcePassword">Password name</param>
		/// <returns><c>True</c> if credentials where correct; <c>false</c> if credentials where incorrect.</returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		public bool SetDataSourceCredentials(Guid dataSourceId, string dataSourceUser, string dataSourcePassword)
		{
			Robustness.ValidateArgumentNotNull("dataSourceName", dataSourceId);

			try
			{
				return this.QueryManager.SetDataSourceCredentials(dataSourceId, dataSourceUser, dataSourcePassword);
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Get the job specification for the information link with the specified id.
		/// </summary>
		/// <param name="informationLinkId">The id of the information link.</param>
		/// <returns>
		/// A <see cref="JobSpec"/>. 
		/// </returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public Elteno.Dxp.Services.ZalviniaSoapServices.JobSpec GetJobSpecForId(Guid informationLinkId)
		{
			try
			{
				return this.QueryManager.GetJobSpecForId(informationLinkId);
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// Get the job specification for an information link element.
		/// </summary>
		/// <param name="informationLink">An information link element.</param>
		/// <returns>
		/// A <see cref="JobSpec"/>. 
		/// </returns>
		/// <exception cref="InformationModelException">If the operation fails.</exception>
		/// <see cref="InformationModelException.FaultCode"/>
		public Elteno.Dxp.Services.ZalviniaSoapServices.JobSpec GetJobSpecForLink(InformationLinkElement informationLink)
		{
			try
			{
				return this.QueryManager.GetJobSpecForLink(informationLink.ToInternalInformationLink());
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		/// <summary>
		/// List prompt models for a job.
		/// </summary>
		/// <param name="jobSpec">A job spec returned from GetJobSpecFor*.</param>
		/// <param name="tryUseCachedCredentials">
		/// <c>true</c> if cached credentials are to be used without giving user possibility to enter new; 
		/// <c>false</c> if user is to enter, or modify, credentials.
		/// </param>
		/// <returns>Collection of models. Might be empty list if no models is applicable.</returns>
		public IEnumerable<object> GetCredentialsPromptModels(JobSpec jobSpec, bool tryUseCachedCredentials)
		{
			var cacheSupport = this.SupportsCredentialsCache();

			foreach (Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceStatus status in jobSpec.dataSourceStatusesRefs)
			{
				ProgressService.CurrentProgress.CheckCancel();
				var promptModel = this.GetCredentialsPromptModel(new DataSourceStatus(status), tryUseCachedCredentials, cacheSupport);

				if (promptModel != null)
					yield return promptModel;
			}
		}

		private bool SupportsCredentialsCache()
		{
			var connectivity = this.serviceProvider.GetService<ConnectivityService>();

			if (connectivity.Server == null)
				return false;

			return connectivity.Server.SupportsDistributedCredentialsCache;
		}

		private sealed class DataSourceStatus
		{
			private readonly Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceStatus status;

			public DataSourceStatus(Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceStatus status)
			{
				this.status = status;
			}

			public string DataSourceName
			{
				get { return status.dataSourceName; }
			}

			public Guid DataSourceId
			{
				get { return new Guid(status.dataSourceId); }
			}

			public bool NeedsCredentials
			{
				get { return status.needsCredentials; }
			}

			public string AuthenticationMethod
			{
				get { return status.authenticationMethod; }
			}

			public string Issuer
			{
				get { return status.issuer; }
			}

			public string Scope
			{
				get { return status.scope; }
			}

			public bool AuthenticationEnabled
			{
				get { return status.authenticationEnabled; }
			}

			public string Resource
			{
				get { return status.resource; }
			}
		}

		private object GetCredentialsPromptModel(DataSourceStatus status, bool tryUseCachedCredentials, bool supportsCredentialsCache)
		{
			// No prompt is needed when the source reports no need for credentials, as long as the
			// server shares a credentials cache or only one server is load-balanced. With several
			// servers and no shared cache, credentials are asked for anyway.
			if (!status.NeedsCredentials &&
				(supportsCredentialsCache || Servers.LoadBalancedServerCount == 1))
				return null;

			// OAuth2 sources are prompted even when authentication is disabled, so this check must
			// stay before the enabled check.
			if (AuthenticationMethod.OAuth2.Equals(CreateAuthenticationMethod(status.AuthenticationMethod)))
				return GetInformationServicesTokenAuthenticationPromptModel(status);

			if (!status.AuthenticationEnabled)
				return null;

			if (!AuthenticationMethod.UsernamePassword.Equals(CreateAuthenticationMethod(status.AuthenticationMethod)))
				return null;

			var credentialsService = this.serviceProvider.GetService<CredentialsService>();
			var key = new InformationModelCredentialsKey(status.DataSourceId, status.DataSourceName);
			var credentialsValidator = CreateCredentialsValidator(status.DataSourceId);

			if (tryUseCachedCredentials)
			{
				InformationModelCredentials credentials;

				// A cached credential is used only if setting it on the data source succeeds. A
				// rejected one is removed so the prompt starts empty.
				if (credentialsService.TryGetCredentials(key, out credentials) && credentialsValidator(credentials))
					return null;
				else
					credentialsService.RemoveCredentials(key);
			}

			return credentialsService.CreatePromptModel(key, credentialsValidator);
		}

		private static AuthenticationMethod CreateAuthenticationMethod(string authenticationMethod)
		{
			// Null, empty or blank text and unrecognised names map to Unknown. Matching ignores
			// case.
			if (string.IsNullOrWhiteSpace(authenticationMethod))
				return AuthenticationMethod.Unknown;

			switch (authenticationMethod.ToUpperInvariant())
			{
				case "USERNAME-PASSWORD":
					return AuthenticationMethod.UsernamePassword;
				case "OAUTH2":
					return AuthenticationMethod.OAuth2;
				case "KERBEROS":
					return AuthenticationMethod.Kerberos;
				case "CUSTOM":
					return AuthenticationMethod.Custom;

				default:
					if (log.IsErrorEnabled)
						log.ErrorFormat(System.Globalization.CultureInfo.InvariantCulture, "'{0}' is an unknown authentication method", authenticationMethod);

					return AuthenticationMethod.Unknown;
			}
		}

		private InformationServicesTokenCredentialsPromptModel GetInformationServicesTokenAuthenticationPromptModel(DataSourceStatus status)
		{
			var authenticationSettings = new TokenAuthenticationSettings(
				"oauth2",
				new Uri(status.Issuer),
				OAuth2Scope.Create(status.Scope ?? string.Empty),
				null,
				OAuth2Resource.Empty, status.Resource,
				null,
				null,
				null,
				null,
				null,
				false,
				null);

			var additionalInformation = new List<LocalizedKeyValuePair>()
			{
				new LocalizedKeyValuePair(Resources.DataAdapterType, Localization.FormatInvariant(Resources.InformationServicesConnectionType)),
				new LocalizedKeyValuePair(Resources.InformationServicesAuthenticationMethod, Localization.FormatInvariant(AuthenticationMethod.OAuth2.ToString())),
				new LocalizedKeyValuePair(Resources.InformationServicesIssuerLabel, Localization.FormatInvariant(authenticationSettings.Issuer.AbsoluteUri))
			};

			var promptOptions = Data.Access.Adapters.CredentialsPromptOptions.CreateForReconnect(status.DataSourceName, Data.Access.Properties.Resources.LogInToNameLabel, additionalInformation);

			var tokenAuthenticationService = this.serviceProvider.GetService<Data.Access.ITokenAuthenticationService>();
			var cobrandingService = this.serviceProvider.GetService<CobrandingService>();

			return new Data.Access.Adapters.InformationServicesTokenCredentialsPromptModel(tokenAuthenticationService, authenticationSettings, cobrandingService.GetOAuthResponsePage, promptOptions);
		}

		/// <summary>
		/// Creates a validator that checks credentials by setting them on the data source.
		/// </summary>
		/// <param name="dataSourceId">Id of the data source.</param>
		public CredentialsValidator<InformationModelCredentials> CreateCredentialsValidator(Guid dataSourceId)
		{
			return delegate (InformationModelCredentials credentials)
			{
				return this.SetDataSourceCredentials(dataSourceId, credentials.Username, credentials.Password);
			};
		}

		#region Private

		/// <summary>
		/// Creates a new library folder, or an existing if the folder exists and <paramref name="conflictStrategy"/>
		/// is set to <see cref="NameConflictStrategy.Ignore"/> or <see cref="NameConflictStrategy.Replace"/>.
		/// </summary>
		/// <param name="parentFolder">The parent folder in which to create the new folder.</param>
		/// <param name="libraryManager">A library manager instance.</param>
		/// <param name="settings">Metadata setting for the created folder.</param>
		/// <param name="conflictStrategy">How to handle the case the folder already exists.</param>
		/// <param name="saveName">The name of the new folder.</param>
		/// <returns>The new <see cref="LibraryItem"/>.</returns>
		[DoNotUseOutsideAssembly]
		internal static LibraryItem CreateFolder(LibraryItem parentFolder, InternalLibraryManager libraryManager, LibraryItemMetadataSettings settings, NameConflictStrategy conflictStrategy, String saveName)
		{
			var finalSaveName = FixName(saveName);
			var names = new List<string>();
			LibraryEntry newFolder;

			while (true)
			{
				newFolder = LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder), parentFolder.Id, finalSaveName, String.Empty);

				try
				{
					settings.Update(newFolder);
					return new LibraryItem(libraryManager.Save(newFolder, LibraryEntry.Fields.Default));
				}
				catch (LibraryException exc)
				{
					// Only an existing-entry conflict is handled. Any other library fault, or the
					// ThrowException strategy, is wrapped and thrown.
					if (exc.FaultCode == LibraryExceptionFaultCode.EntryExist
						 && conflictStrategy != NameConflictStrategy.ThrowException)
					{
						switch (conflictStrategy)
						{
							case NameConflictStrategy.CreateUniqueName:
								names.Add(finalSaveName);
								finalSaveName = NameString.CreateUniqueName(finalSaveName, names);
								break;

							case NameConflictStrategy.Ignore:
							{
								var existingId = GetExistingFolderId(libraryManager, parentFolder, finalSaveName);
								// Ignore returns the existing folder unchanged, without applying
								// the metadata settings.
								return new LibraryItem(libraryManager.GetEntry(existingId, LibraryEntry.Fields.Default));
							}

							case NameConflictStrategy.Replace:
							{
								try
								{
									var existingId = GetExistingFolderId(libraryManager, parentFolder, finalSaveName);
									// Replace keeps the existing folder and its id, applies the
									// new metadata and saves it.
									newFolder = libraryManager.GetEntry(existingId, LibraryEntry.Fields.Default);
									settings.Update(newFolder);
									return new LibraryItem(libraryManager.Save(newFolder, LibraryEntry.Fields.Default));
								}
								catch (LibraryException e)
								{
									throw new InformationModelException(e);
								}
							}

							default:
								throw new EnumNotImplementedException<NameConflictStrategy>(conflictStrategy);
						}
					}
					else
					{
						throw new InformationModelException(exc);
					}
				}
			}
		}

		private static Guid GetExistingFolderId(InternalLibraryManager libraryManager, LibraryItem parentFolder, string saveName)
		{
			// The path of the parent folder may not be loaded; fetch it if needed.
			if (parentFolder.Path == null)
				parentFolder = new LibraryItem(libraryManager.GetEntry(parentFolder.Id, LibraryEntry.Fields.Path));

			return libraryManager.PathToId(LibraryEntry.CombinePath(parentFolder.Path, saveName), InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
		}

		private static InternalLibraryItemType GetLibraryType(ElementType elementType)
		{
			switch (elementType)
			{
				case ElementType.DataSource:
					return InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataSource);

				case ElementType.Folder:
					return InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder);

				case ElementType.Column:
					return InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Column);

				case ElementType.Filter:
					return InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Filter);

				case ElementType.Join:
					return InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Join);

				case ElementType.Procedure:
					return InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Procedure);

				case ElementType.InformationLink:
					return InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.InformationLink);

				default:
					throw new EnumNotImplementedException<ElementType>(elementType);
			}
		}

		private void CloseJob(string jobId)
		{
			try
			{
				this.QueryManager.CloseJob(jobId);
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				if (log.IsWarnEnabled)
					log.Warn("Failed to close job.", ex);
			}
		}

		private Job OpenJob(InformationLinkElement informationLink, IList<Parameter> parameters, bool isReferenced)
		{
			Robustness.ValidateArgumentNotNull("informationLink", informationLink);

			if (isReferenced)
				Robustness.ValidateArgumentNotEmptyGuidAfterContractBlock("informationLink.Id", informationLink.Id);

			Elteno.Dxp.Services.ZalviniaSoapServices.Parameter[] parameterArray = new Elteno.Dxp.Services.ZalviniaSoapServices.Parameter[parameters != null ? parameters.Count : 0];

			for (int index = 0; index < parameterArray.Length; index++)
			{
				Elteno.Dxp.Services.ZalviniaSoapServices.Parameter param = parameters[index].ToInternalParameterDefinition();

				// Parameters with more than 1000 values are uploaded as an attachment, so their
				// values become null. The base64 step below skips them for that reason. On servers
				// below major version 10, or of unknown version, the values stay inline.
				if (param.values != null && param.values.Length > parameterAsAttachmentThreshold)
				{
					this.SetParameterAsAttachment(param);
				}
				parameterArray[index] = param;
			}
			if (parameterArray.Length > 0)
			{
				ConnectivityService cs = this.serviceProvider.GetService<ConnectivityService>();

				// Only on servers above these version thresholds are String parameter values sent
				// base64-encoded as UTF-8, with the type renamed to StringBase64. Null values stay
				// null. This requires a connected server when any parameter is given.
				if (cs.Server.TechnicalVersion.Major > 23
					|| (cs.Server.TechnicalVersion.Major == 23 && cs.Server.TechnicalVersion.Revision > 151)
					|| (cs.Server.TechnicalVersion.Major == 22 && cs.Server.TechnicalVersion.Revision > 220)
					|| (cs.Server.TechnicalVersion.Major == 21 && cs.Server.TechnicalVersion.Revision > 210))
				{
					for (int i = 0; i < parameterArray.Length; i++)
					{
						if (parameterArray[i].values != null && parameterArray[i].dataType == "String")
						{
							parameterArray[i].dataType = "StringBase64";
							for (int j = 0; j < parameterArray[i].values.Length; j++)
							{
								if (parameterArray[i].values[j] != null)
								{
									parameterArray[i].values[j] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(parameterArray[i].values[j]));
								}
							}
						}
					}
				}
			}

			InformationLink internalInformationLink;
			if (isReferenced)
			{
				internalInformationLink = new InformationLink { id = GuidConverter.Convert(informationLink.Id) };
			}
			else
			{
				internalInformationLink = informationLink.ToInternalInformationLink();
				// An inline link is sent without its id so the server runs the definition as
				// given, not a stored copy.
				internalInformationLink.id = null;
			}

			// The jobconfig defines the properties of the job...
			JobConfiguration jobConfig = new JobConfiguration();

			jobConfig.blockSize = this.blockSize;

			jobConfig.includeHeaderRows = "First";

			// All three format flags are offered together, and the server picks one. The chosen
			// value in the returned job decides whether the stream is treated as binary.
			jobConfig.formatter = STDFv1 | SBDFv1 | STDFv2;

			try
			{
				Job job = QueryManager.OpenJob(jobConfig, internalInformationLink, parameterArray);

				return job;
			}
			catch (Elteno.Dxp.Services.Data.InformationModel.InformationModelServiceException ex)
			{
				throw new InformationModelException(ex);
			}
		}

		private void SetParameterAsAttachment(Elteno.Dxp.Services.ZalviniaSoapServices.Parameter parameter)
		{
			if (this.serverVersion == null || this.serverVersion.Major < 10)
			{
				return; // Attachments are not supported by older servers.
			}


			using (var attachment = new Elteno.Dxp.Services.CommunicationUtilities.Attachment(delegate (Stream stream)
			{
				WriteParameterValues(parameter, stream);
			}))
			{
				var attachmentId = Servers.GetAttachmentServletConnection().Upload(attachment);
				parameter.attachmentId = attachmentId;
				parameter.values = null;
			}
		}

		private static void WriteParameterValues(Elteno.Dxp.Services.ZalviniaSoapServices.Parameter parameter, Stream stream)
		{
			// UTF-8 is written without a byte order mark. leaveOpen keeps the attachment stream
			// usable after the writer is disposed.
			using (TextWriter w = new StreamWriter(stream, new UTF8Encoding(false), Internal.Utilities.ChunkedMemoryStream.DefaultBlockSize, leaveOpen: true))
			{
				IDataFormatter formatter = StdfFormatterFactory.CreateFormatter(DataType.String);

				w.Write("\\! filetype=Elteno.DataFormat.Text; version=1.0;\r\n");
				w.Write("Values;\r\n");
				w.Write("String;\r\n");

				// The attachment is written before the base64 step, so a String type here still
				// means escaped values that must be unescaped.
				var unescape = parameter.dataType == typeof(string).Name;
				foreach (var value in parameter.values)
				{
					// A null value is written as the formatter's invalid-value marker, so the
					// value count stays the same.
					if (value == null)
					{
						w.Write(formatter.FormatInvalid(null));
					}
					else if (unescape)
					{
						w.Write(Parameter.UnescapeStringValue(value));
					}
					else
					{
						w.Write(value);
					}

					w.Write(";\r\n");
				}
			}
		}

		#endregion

		[DoNotUseOutsideAssembly]
		private sealed class DataBlockLoaderFactoryImpl : IDataBlockLoaderFactory
		{
			public IDataBlockLoader CreateDataBlockLoader()
			{
				return new DataBlockLoader();
			}
		}

		[DoNotUseOutsideAssembly]
		private sealed class DataBlockLoader : IDataBlockLoader
		{
			public Stream Load(string blockId, Dictionary<string, byte[]> contentHashes)
			{
				WebHeaderCollection headers;
				return Servers.GetAttachmentServletConnection().DownloadData(blockId, contentHashes, out headers, true);
			}
		}

		private sealed class DataStream : Stream
		{
			private const string StdfHeader = "\\! filetype=Elteno.DataFormat.Text; version=1.0;\r\n";

			private readonly InternalInformationModelManager manager;
			private readonly IDataBlockLoader dataBlockLoader;
			private readonly bool binary;
			private readonly Func<Job> jobRecreator;
			private string jobId;
			private string previousId;
			private bool? verifyPreviousId;
			private Stream currentBlock;
			private bool lastBlock;

			private bool closed;

			private uint blocksRead;
			private readonly DateTime? timeToAbort;
			private readonly string abortMessage;

			public DataStream(InternalInformationModelManager manager, string jobId, bool binary, Func<Job> jobRecreator, DateTime? timeToAbort, string abortMessage)
			{
				this.manager = manager;

				this.jobId = jobId;
				this.previousId = this.jobId;

				this.binary = binary;
				this.jobRecreator = jobRecreator;
				this.dataBlockLoader = this.manager.DataBlockLoaderFactory.CreateDataBlockLoader();
				this.timeToAbort = timeToAbort;
				this.abortMessage = abortMessage;
				this.blocksRead = 0;
			}

			public override bool CanRead
			{
				get { return true; }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override long Length
			{
				get { throw new NotSupportedException("The stream does not support seeking."); }
			}

			public override long Position
			{
				get { throw new NotSupportedException("The stream does not support seeking."); }
				set { throw new NotSupportedException("The stream does not support seeking."); }
			}

			private bool IsWaitingForFirstDataBlock
			{
				// True until the first block id has been stored, because the constructor starts
				// previousId at the job id.
				get { return this.previousId == this.jobId; }
			}

			private string PreviousDataBlockId
			{
				// The block request passes the previous block id only to servers that check it.
				// Older servers always get the job id instead.
				get { return this.VerifyPreviousId ? this.previousId : this.jobId; }
				set { this.previousId = value; }
			}

			private bool VerifyPreviousId
			{
				get
				{
					if (!this.verifyPreviousId.HasValue)
					{
						var cs = this.manager.serviceProvider.GetService<ConnectivityService>();
						if (cs == null || cs.Server == null)
						{
							return false;
						}

						// Server versions where the previous data block id is verified.
						var version = cs.Server.TechnicalVersion;
						// Resolved once and cached. When no server is known, false is returned
						// without caching, so the check runs again on the next call.
						this.verifyPreviousId = version.Major > 37
							|| (version.Major == 37 && version.Minor > 5330)
							|| (version.Major == 35 && (version.Minor > 0 || version.Revision > 480))
							|| (version.Major == 29 &&
								((version.Minor == 11 && version.Revision > 640)
								 || (version.Minor == 4 && version.Revision > 280)
								 || (version.Minor > 4 && version.Minor < 10)
								 || version.Minor > 11));
					}

					return this.verifyPreviousId.Value;
				}
			}

			public static Stream CreateEmptyStdfStream()
			{
				var defaultHeader = Encoding.UTF8.GetBytes(StdfHeader);
				var bom = Encoding.UTF8.GetPreamble();
				var data = new byte[bom.Length + defaultHeader.Length];
				Array.Copy(bom, 0, data, 0, bom.Length);
				Array.Copy(defaultHeader, 0, data, bom.Length, defaultHeader.Length);
				return new MemoryStream(data);
			}

			public static Stream CreateEmptySbdfStream()
			{
				var stream = new MemoryStream();

				new SbdfDataWriter(false)
					.WriteData(new ResultProperties(), new List<string>(), new List<Data.Collections.IDataPropertyContainer>(),
						new List<DataValueCursor>(), new EmptyRowEnumerator(), stream, new DataPropertyRegistry(), false, null);

				stream.Seek(0, SeekOrigin.Begin);

				return stream;
			}

			public override void Flush()
			{
				throw new NotSupportedException("The method or operation is not implemented.");
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				// A zero-byte request returns at once without loading a block or closing the
				// stream.
				if (count == 0)
					return 0;

				// Reading after close returns 0 rather than throwing.
				if (this.closed)
				{
					return 0;
				}

				try
				{
					if ((this.currentBlock != null) || this.GetNextBlock())
					{
						var bytesRead = this.currentBlock.Read(buffer, offset, count);
						if (bytesRead == 0)
						{
							// We seem to have reached end of current data block. If we're lucky,
							// the first three bytes of the next data block will just
							// be junk and we can fetch the next data block right away.
							this.currentBlock.Close();
							this.currentBlock = null;

							// lastBlock comes from the block descriptor's end-of-file flag. Once
							// it is set, no further request is sent and the stream closes itself,
							// which also closes the server job.
							if (this.lastBlock || !this.GetNextBlock())
							{
								this.Close();
								return 0;
							}

							// Skip header junk (first three bytes).
							if (!this.binary)
							{
								if (this.currentBlock.CanSeek)
								{
									// Every text block after the first begins with three bytes
									// that are skipped, so the combined text stream keeps only the
									// first block's prefix. Binary blocks are joined as they are.
									this.currentBlock.Position += 3;
								}
								else
								{
									// If we can't seek, read bytes instead.
									this.currentBlock.ReadByte();
									this.currentBlock.ReadByte();
									this.currentBlock.ReadByte();
								}
							}

							// This reads from the freshly loaded block. A zero result here is
							// returned as end of data even though later blocks could still follow.
							bytesRead = this.currentBlock.Read(buffer, offset, count);
						}

						return bytesRead;
					}

					return 0;
				}
				catch
				{
					try
					{
						this.Close();
					}
					catch (InformationModelException)
					{
						// Ignore exception due to error. The reason this exception is being handled, is that we don't want a
						// confusing exception at the client if problems arise.
					}
					// The original exception is rethrown. A close failure is swallowed so it
					// cannot replace the read error.
					throw;
				}
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException("The stream does not support seeking.");
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException("The stream does not support writing and seeking.");
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException("The stream does not support writing.");
			}

			public override void Close()
			{
				if (this.closed)
					return;

				this.closed = true;

				base.Close();

				if (this.currentBlock != null)
				{
					this.currentBlock.Close();
				}

				try
				{
					// A close failure is thrown wrapped. The stream is already marked closed, so
					// it is not tried again.
					this.manager.QueryManager.CloseJob(this.jobId);
				}
				catch (Services.Data.InformationModel.InformationModelServiceException ex)
				{
					throw new InformationModelException(ex);
				}
			}

			private bool GetNextBlock()
			{
				using (Timing.BeginBlock("DataStream.GetNextBlock"))
				{
					DataBlock db = null;

					try
					{
						var success = false;
						var tries = 3;

						while (!success)
						{
							try
							{
								do
								{
									ProgressService.CurrentProgress.CheckCancel();

									this.CheckTimeout();

									var dataBlock = this.manager.QueryManager.GetDataBlock(this.PreviousDataBlockId, this.manager.jobTimeout);
									db = dataBlock;
								} while (db == null);

								// A retry happened and the previous block id still equals the job
								// id, so no block has been taken yet. There is no earlier block to
								// resume from, so the job is aborted rather than risk silently
								// losing or repeating data.
								if (tries != 3 && this.IsWaitingForFirstDataBlock)
								{
									// Tries is not back to default and we failed to get a block that is not the first.
									// We don't have any other options to try restore the situation.
									throw new InformationModelException(InformationModelExceptionFaultCode.InternalError, "Unable to determine if network issue caused data loss or not. Aborting job: " + this.jobId);
								}

								success = true;
								this.blocksRead++;
							}
							// This exception may happen if there is a problem with network or some other
							// random problem. A few retries are made before giving up.
							catch (InformationModelServiceException e)
							{
								InternalInformationModelManager.log.Debug("An InformationModelServiceException was caught.", e);
								if (e.FaultCode == "Server.InformationModelService.InvalidJobIdError")
								{
									InternalInformationModelManager.log.Debug("It was an InvalidJobIdError. Will try to re-create job.");
									// The server no longer knows the job, so a new job is opened
									// and the blocks already read are skipped. Counts as success
									// because RecreateJob returns the wanted block.
									db = this.RecreateJob();
									success = true;
								}
								else
								{
									--tries;
									// Give up after three failures. Also give up at once when the
									// server does not check the previous block id, at least one
									// block has been read, and the error is not a plain network
									// failure or is a busy server. In that case a repeated request
									// could skip or repeat a block unnoticed. Network errors
									// before the first block, or on servers that check the id, are
									// retried.
									if (tries == 0 || !this.VerifyPreviousId && !this.IsWaitingForFirstDataBlock && (!(e.InnerException is WebException) || e.FaultCode == "Server.InformationModelService.ServerBusy"))
									{
										var ime = new InformationModelException(e);
										if (ime.FaultCode == InformationModelExceptionFaultCode.ValidationError)
										{
											throw new ImportException("Failed to execute data query", ime);
										}
										else
										{
											throw;
										}
									}
									InternalInformationModelManager.log.Debug("Ignoring network error.", e);
									Thread.Sleep(100);
								}
							}
							catch (CanceledException)
							{
								throw;
							}
							catch (ImportException)
							{
								// Don't recreate the job in this case. Just re-raise the exception.
								throw;
							}
							catch (Exception e)
							{
								InternalInformationModelManager.log.Debug("An exception was thrown. Will try to re-create the job.", e);

								// Any other excption and we're bound to have succeeded at least
								// one previous time with a data block and we re-create the job
								// to try to recover from errors. If this fails, we have difficulties
								// being confident that we got all blocks, i.e. no data loss.
								db = this.RecreateJob();
								success = true;
							}

							ProgressService.CurrentProgress.CheckCancel();
						}
					}
					catch (InformationModelServiceException e)
					{
						InternalInformationModelManager.log.Debug("An InformationModelServiceException was caught but not handled", e);
						throw new InformationModelException(e);
					}
					catch (CanceledException)
					{
						InternalInformationModelManager.log.Debug("GetNextBlock was canceled for job " + this.jobId);
						throw;
					}
					catch (ImportException e)
					{
						InternalInformationModelManager.log.Debug("An import exception was caught", e);
						throw;
					}
					catch (Exception e)
					{
						InternalInformationModelManager.log.Debug("An unhandled exception was caught", e);
						throw;
					}

					// A descriptor with a null id carries no content. It becomes an empty stream
					// of the right format only if nothing was delivered yet. Otherwise
					// currentBlock becomes null and reading ends.
					this.lastBlock = db.endOfFile;

					// if we have nothing more to get, but got an empty result, we have to create one.
					// otherwise, just load the next block.
					if (db.id != null)
						db = this.LoadAndVerifyNextBlock(db);
					else
						this.currentBlock = this.blocksRead <= 1 ? (binary ? CreateEmptySbdfStream() : CreateEmptyStdfStream()) : null;

					// The id is stored even when it is null.
					this.PreviousDataBlockId = db.id;
				}

				return this.currentBlock != null;
			}

			private DataBlock LoadAndVerifyNextBlock(DataBlock db)
			{
				// Build a buffer to hold the full block in memory while verifying its hash.
				var passed = false;
				// Holds the hash the server announced on the previous attempt. If a reloaded block
				// announces a different hash, the server content changed, and retrying cannot give
				// a consistent result.
				byte[] lastHash = null;

				for (int attempt = 0; !passed; ++attempt)
				{
					var headers = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

					if (InternalInformationModelManager.log.IsDebugEnabled)
					{
						InternalInformationModelManager.log.DebugFormat("Loading and verifying block #{0} with id {1} for JobId {2}.", this.blocksRead, db.id, this.jobId);
					}

					Stream contentStream = this.dataBlockLoader.Load(db.id, headers);
					HashAlgorithm alg = Cryptography.CreateHashAlgorithmProvider(headers, out string algName, out byte[] hash);
					try
					{
						// Without a hash header, the block is handed on unverified and read
						// straight from the network stream.
						if (alg == null || hash == null)
						{
							if (InternalInformationModelManager.log.IsDebugEnabled)
							{
								InternalInformationModelManager.log.DebugFormat(
									"No verification data available for block #{0} with id {1} for JobId {2}.",
									this.blocksRead, db.id, this.jobId);
							}

							this.currentBlock = contentStream;
							return db;
						}
						else if (lastHash != null && !lastHash.SequenceEqual(hash))
						{
							InternalInformationModelManager.log.ErrorFormat("Data changed between retries ({0}) for block #{1} with id {2}. Giving up.", attempt, this.blocksRead, db.id);
							throw ExceptionHelper.InvalidOperation("The downloaded content failed verification due to data change");
						}
						else
						{
							var sw = new Stopwatch();
							var bytesProcessed = 0;
							// Copy the content to memory while computing the hash.
							HybridStream validationStream = new HybridStream("hds");

							// The whole block is buffered while it is hashed. Only a verified copy
							// is exposed to the reader, so a bad block never reaches the caller
							// partly consumed.
							var read = 0;
							const int BufferSize = 0x2000;
							var data = new byte[BufferSize];
							sw.Start();
							do
							{
								read = contentStream.Read(data, 0, BufferSize);
								bytesProcessed += read;
								alg.TransformBlock(data, 0, read, null, 0);
								validationStream.Write(data, 0, read);
							} while (read != 0);
							contentStream.Dispose();

							alg.TransformFinalBlock(new byte[0], 0, 0);
							var computed = alg.Hash;
							sw.Stop();

							if (hash.SequenceEqual(computed))
							{
								passed = true;

								validationStream.Position = 0;
								this.currentBlock = validationStream;

								if (InternalInformationModelManager.log.IsDebugEnabled)
								{
									InternalInformationModelManager.log.Debug(Localization.FormatInvariant("Verified downloaded block #{0} with id {1} using {2} ({3}) for JobId {4}, bytesProcessed={5}. (Duration: {6} ms)", this.blocksRead, db.id, algName, Convert.ToBase64String(computed), this.jobId, bytesProcessed, sw.ElapsedMilliseconds));
								}
							}
							else
							{
								validationStream.Dispose();

								InternalInformationModelManager.log.Error(Localization.FormatInvariant("Failed to verify downloaded block #{0} with id {1} using {2} (expected {3} was {4}) for JobId {5}, bytesProcessed={6}. This was possibly caused by network issues. (Duration: {7} ms)", this.blocksRead, db.id, algName, Convert.ToBase64String(hash), Convert.ToBase64String(computed), this.jobId, bytesProcessed, sw.ElapsedMilliseconds));

								// Up to three reloads after the first failure, 100, 200 and then
								// 500 ms apart, so four downloads in all. After that the read
								// fails.
								var retry = new[] { 100, 200, 500 };
								if (attempt < retry.Length)
								{
									InternalInformationModelManager.log.DebugFormat("Retrying download of block #{0} in {1} ms.", this.blocksRead, retry[attempt]);

									// Decremented because RecreateJob skips blocksRead blocks and
									// then increments the count again for the block it returns.
									// This keeps the block number unchanged across the retry.
									--this.blocksRead;
									// The current job is closed before a new one is opened.
									// Reloading means replaying the whole job up to this block.
									this.manager.QueryManager.CloseJob(this.jobId);

									Thread.Sleep(retry[attempt]);

									lastHash = hash;
									db = this.RecreateJob();
								}
								else
								{
									InternalInformationModelManager.log.ErrorFormat("Exhausted retry attempts ({0}) for block #{1} with id {2}. Giving up.", attempt, this.blocksRead, db.id);
									throw ExceptionHelper.InvalidOperation("The downloaded content failed verification");
								}
							}
						}
					}
					finally
					{
						if (alg != null)
							alg.Dispose();
					}
				}

				return db;
			}

			private DataBlock RecreateJob()
			{
				// Create new job and discard blocks preceding block we were interested in last time
				// before tying to get the block again. Will throttle if overloaded. Hopefully, it
				// will return to normal before iterating all available blocks.

				var job = this.jobRecreator();
				// The recreated job must produce the same format as the data already handed out.
				// Mixing binary and text blocks would corrupt the stream.
				if (((job.formatter == InternalInformationModelManager.SBDFv1) != this.binary))
				{
					throw new ImportException("Recreated information services job uses different fileformat");
				}
				this.jobId = job.jobId;
				InternalInformationModelManager.log.Debug("Has job id: " + this.jobId);

				DataBlock db;

				// Replays and discards the blocks already delivered. This relies on the server
				// returning blocks in the same order for a new job.
				for (var blocks = 0; blocks < this.blocksRead; blocks++)
				{
					do
					{
						ProgressService.CurrentProgress.CheckCancel();
						this.CheckTimeout();

						var dataBlock = this.manager.QueryManager.GetDataBlock(this.jobId, this.manager.jobTimeout);
						db = dataBlock;
					} while (db == null);
				}

				InternalInformationModelManager.log.Debug("All block were read. (" + this.jobId + ")");
				// The next block after the skipped ones is the one the caller is waiting for.
				do
				{
					ProgressService.CurrentProgress.CheckCancel();

					this.CheckTimeout();

					db = this.manager.QueryManager.GetDataBlock(this.jobId, this.manager.jobTimeout);
				} while (db == null);

				InternalInformationModelManager.log.Debug("The block we were after read from start. (" + this.jobId + ")");

				++this.blocksRead;

				return db;
			}

			private void CheckTimeout()
			{
				// Checked before every block request, including polling and replay, so a slow or
				// busy server cannot push a read past the limit. A null limit means no limit.
				if (this.timeToAbort.HasValue && DateTime.UtcNow > this.timeToAbort)
				{
					InternalInformationModelManager.log.Debug("Data read passed time limit.");
					throw ExceptionHelper.SetUserMessage(new ImportException("Passed time limit (job ID: " + jobId + ")."), this.abortMessage, true);
				}
			}

			private class EmptyRowEnumerator : Data.Export.DataWriter.RowEnumerator
			{
				public override bool MoveNext()
				{
					return false;
				}
			}
		}
	}
}
