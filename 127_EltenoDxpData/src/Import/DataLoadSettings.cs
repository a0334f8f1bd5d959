/*
 * Carries the options and the running state of one data load: fixed flags, the document and prompt
 * services, and mutable collections that hold choices kept for all later items and outcomes such
 * as broken tables and producers that got new data or kept old data. The public constructors chain
 * to the private one, which makes its own copy of each collection passed in except the
 * cached-connection set. Clone and CloneWithNewTryLoad rely on that to give copies that can change
 * without touching the source, and CopyMutablesFrom pulls a copy's state back.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Resources;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Collections are exposed through getters as the live objects, so callers add to them
	/// directly; LoadAllTablesWithErrorsEmpty is the only property with a setter.
	/// </summary>
	internal sealed class DataLoadSettings
	{
		private readonly bool canTryLoad;
		private readonly bool canLoadEmpty;
		private readonly bool hasTopLevelData;
		private readonly IDocumentManager documentManager;
		private readonly PromptService promptService;
		private readonly IPromptUserService promptUserService;		
		/// <summary>
		/// Operations picked as same for all missing files; each new instance gets its own copy,
		/// which CopyMutablesFrom copies back.
		/// </summary>
		private readonly HashSet<MissingFileOperation> sameForAllMissingFileOperation;
		private readonly HashSet<Guid> skippedDataConnections;
		/// <summary>
		/// Created by the field initializer and never passed to the private constructor, so every
		/// new instance, each clone included, starts with an empty dictionary, and CopyMutablesFrom
		/// leaves it unchanged.
		/// </summary>
		private readonly Dictionary<Guid, AdapterCredentials> dataConnectionLibraryDataSourceCredentials = new Dictionary<Guid, AdapterCredentials>();
		/// <summary>
		/// The only collection stored by reference: all clones share this one set, and it is null
		/// if the caller passes null.
		/// </summary>
		private readonly HashSet<Guid> connectionsWithCachedDataForAllProducers;
		private readonly bool canSkipConnectionLogin;
	
		private readonly HashSet<MissingLibrarySourceStrategy> applyToAllMissingInformationLinks;
		private readonly HashSet<MissingLibrarySourceStrategy> applyToAllMissingSbdfInLibrary;

		/// <summary>
		/// The one mutable field that is not a collection; writable through
		/// LoadAllTablesWithErrorsEmpty and copied back by CopyMutablesFrom.
		/// </summary>
		private bool loadAllTablesWithErrorsEmpty;

		private readonly bool enableApplyToAllMissing;

		private readonly HashSet<DataTable> brokenTables;
		private readonly HashSet<DataColumnProducer> producersWithNewData;
		/// <summary>
		/// Keyed by producer, with the exception that goes with its old data, so a producer appears
		/// at most once.
		/// </summary>
		private readonly Dictionary<DataColumnProducer, Exception> producersWithOldData;
		/// <summary>
		/// Copied into each new instance but not copied back by CopyMutablesFrom, so entries added
		/// on a clone stay on that clone.
		/// </summary>
		private readonly Dictionary<string, string> producerDocumentNodeIdToProducerKeyOverride;

		/// <summary>
		/// Same as the next constructor with hasTopLevelData false.
		/// </summary>
		public DataLoadSettings(bool canTryLoad, bool canLoadEmpty, IServiceProvider serviceProvider, bool canSkipConnectionLogin, HashSet<Guid> connectionsWithCachedDataForAllProducers)
			:
			this(canTryLoad, canLoadEmpty, false, serviceProvider, canSkipConnectionLogin, connectionsWithCachedDataForAllProducers)
		{
		}
		/// <summary>
		/// Looks up IDocumentManager, PromptService and IPromptUserService from serviceProvider
		/// once, here, and turns apply-to-all for missing items on.
		/// </summary>
		public DataLoadSettings(bool canTryLoad, bool canLoadEmpty, bool hasTopLevelData, IServiceProvider serviceProvider, bool canSkipConnectionLogin, HashSet<Guid> connectionsWithCachedDataForAllProducers)
			:
			this(
				canTryLoad, canLoadEmpty, hasTopLevelData, serviceProvider.GetService<IDocumentManager>(), serviceProvider.GetService<PromptService>(), serviceProvider.GetService<IPromptUserService>(), canSkipConnectionLogin, connectionsWithCachedDataForAllProducers,
				true)
		{
		}

		/// <summary>
		/// Starts every mutable collection empty and loadAllTablesWithErrorsEmpty false; the
		/// credentials dictionary comes from its field initializer.
		/// </summary>
		public DataLoadSettings(bool canTryLoad, bool canLoadEmpty, bool hasTopLevelData, IDocumentManager documentManager, PromptService promptService, IPromptUserService promptUserService, bool canSkipConnectionLogin, HashSet<Guid> connectionsWithCachedDataForAllProducers, bool enableApplyToAllMissing = true)			
			: this (
				canTryLoad, canLoadEmpty, hasTopLevelData,
				new HashSet<MissingFileOperation>(), documentManager, promptService, promptUserService, canSkipConnectionLogin, connectionsWithCachedDataForAllProducers,
				new HashSet<MissingLibrarySourceStrategy>(), new HashSet<MissingLibrarySourceStrategy>(),
				false, new HashSet<Guid>(), new HashSet<DataTable>(), new HashSet<DataColumnProducer>(), new Dictionary<DataColumnProducer, Exception>(),
				enableApplyToAllMissing, new Dictionary<string, string>()
				)
		{
		}

		private DataLoadSettings(
			bool canTryLoad,
			bool canLoadEmpty,
			bool hasTopLevelData,
			
			// Mutables which will be changeable at CloneWithNewTryLoad, or copyable by CopyMutablesFrom
			HashSet<MissingFileOperation> sameForAllMissingFileOperation,
			IDocumentManager documentManager,
			PromptService promptService,
			IPromptUserService promptUserService,

			// readonly / immutables
			bool canSkipConnectionLogin,
			HashSet<Guid> connectionsWithCachedDataForAllProducers,

			// Mutables which will be changeable at CloneWithNewTryLoad, or copyable by CopyMutablesFrom
			HashSet<MissingLibrarySourceStrategy> applyToAllMissingInformationLinks,
			HashSet<MissingLibrarySourceStrategy> applyToAllMissingSbdfInLibrary,
			bool loadAllTablesWithErrorsEmpty,
			HashSet<Guid> skippedDataConnections, HashSet<DataTable> brokenTables, HashSet<DataColumnProducer> producersWithNewData, Dictionary<DataColumnProducer, Exception> producersWithOldData,

			// readonly / immutables
			bool enableApplyToAllMissing,
			Dictionary<string, string> producerDocumentNodeIdToProducerKeyOverride
			)
		{
			this.canTryLoad = canTryLoad;
			this.canLoadEmpty = canLoadEmpty;
			this.hasTopLevelData = hasTopLevelData;

			// Copying here means additions made on a clone never reach the instance it was made
			// from, and the reverse.
			this.sameForAllMissingFileOperation = new HashSet<MissingFileOperation>(sameForAllMissingFileOperation);
			this.documentManager = documentManager;
			this.promptService = promptService;
			this.promptUserService = promptUserService;
			this.canSkipConnectionLogin = canSkipConnectionLogin;
			// Kept by reference, unlike the sets around it.
			this.connectionsWithCachedDataForAllProducers = connectionsWithCachedDataForAllProducers;

			this.applyToAllMissingInformationLinks = new HashSet<MissingLibrarySourceStrategy>(applyToAllMissingInformationLinks);
			this.applyToAllMissingSbdfInLibrary = new HashSet<MissingLibrarySourceStrategy>(applyToAllMissingSbdfInLibrary);
			this.loadAllTablesWithErrorsEmpty = loadAllTablesWithErrorsEmpty;
			this.skippedDataConnections = new HashSet<Guid>(skippedDataConnections);
			this.brokenTables = new HashSet<DataTable>(brokenTables);
			this.producersWithNewData = new HashSet<DataColumnProducer>(producersWithNewData);
			this.producersWithOldData = new Dictionary<DataColumnProducer, Exception>(producersWithOldData);
			this.enableApplyToAllMissing = enableApplyToAllMissing;
			this.producerDocumentNodeIdToProducerKeyOverride = new Dictionary<string, string>(producerDocumentNodeIdToProducerKeyOverride);
		}

		public bool CanTryLoad { get { return this.canTryLoad; } }
		public bool HasTopLevelData { get { return this.hasTopLevelData; } }
		public bool CanLoadEmpty { get { return this.canLoadEmpty; } }
		public bool CanSkipConnectionLogin { get { return this.canSkipConnectionLogin; } }
		public HashSet<MissingFileOperation> SameForAllMissingFileOperation { get { return this.sameForAllMissingFileOperation; } }
		public IDocumentManager DocumentManager { get { return this.documentManager; } }
		public PromptService PromptService { get { return this.promptService; } }
		public IPromptUserService PromptUserService { get { return this.promptUserService; } }
		public HashSet<Guid> SkippedDataConnections { get { return this.skippedDataConnections; } }
		public Dictionary<Guid, AdapterCredentials> DataConnectionLibraryDataSourceCredentials { get { return this.dataConnectionLibraryDataSourceCredentials; } }
		public HashSet<Guid> ConnectionsWithCachedDataForAllProducers { get { return this.connectionsWithCachedDataForAllProducers; } }

		public bool EnableApplyToAllMissing { get { return this.enableApplyToAllMissing; } }
		public HashSet<MissingLibrarySourceStrategy> ApplyToAllMissingInformationLinks { get { return this.applyToAllMissingInformationLinks; } }
		public HashSet<MissingLibrarySourceStrategy> ApplyToAllMissingSbdfInLibrary { get { return this.applyToAllMissingSbdfInLibrary; } }

		public bool LoadAllTablesWithErrorsEmpty { 
			get { return this.loadAllTablesWithErrorsEmpty; }
			set { this.loadAllTablesWithErrorsEmpty = value; }
		}

		public HashSet<DataTable> BrokenTables { get { return brokenTables; } }
		public HashSet<DataColumnProducer> ProducersWithNewData { get { return this.producersWithNewData; } }
		public Dictionary<DataColumnProducer,Exception> ProducersWithOldData { get { return this.producersWithOldData; } }
		public Dictionary<string,string> ProducerDocumentNodeIdToProducerKeyOverride { get { return this.producerDocumentNodeIdToProducerKeyOverride; } }

		/// <summary>
		/// Scans every producer with new data and keeps those whose context's nearest DataTable
		/// ancestor equals table under ==; the result is lazy, so it reflects the set when
		/// enumerated, and adding to the set during enumeration throws InvalidOperationException.
		/// </summary>
		public IEnumerable<DataColumnProducer> GetProducersWithNewDataForTable(DataTable table)
		{
			return this.producersWithNewData.Where(p => p.Context.GetAncestor<DataTable>() == table);
		}


		/// <summary>
		/// Same filter over the old-data dictionary, yielding each matching producer paired with
		/// its exception.
		/// </summary>
		public IEnumerable<KeyValuePair<DataColumnProducer, Exception>> GetProducersWithOldDataForTable(DataTable table)
		{
			return this.producersWithOldData.Where(kvp => kvp.Key.Context.GetAncestor<DataTable>() == table);
		}


		/// <summary>
		/// Builds a full copy with only canTryLoad replaced; for example,
		/// CloneWithNewTryLoad(false) on settings with CanTryLoad true gives CanTryLoad false and
		/// the same values and collection contents otherwise.
		/// </summary>
		public DataLoadSettings CloneWithNewTryLoad(bool tryLoad)
		{
			return new DataLoadSettings(
				tryLoad, this.canLoadEmpty, this.hasTopLevelData,
				this.sameForAllMissingFileOperation, this.documentManager, this.promptService, this.promptUserService, this.canSkipConnectionLogin, this.connectionsWithCachedDataForAllProducers,
				this.applyToAllMissingInformationLinks, this.applyToAllMissingSbdfInLibrary, this.loadAllTablesWithErrorsEmpty, this.skippedDataConnections, this.brokenTables, this.producersWithNewData, this.producersWithOldData,
				this.enableApplyToAllMissing, this.producerDocumentNodeIdToProducerKeyOverride);
		}

		/// <summary>
		/// Copy with equal values; collections are new objects except the cached-connection set,
		/// and the credentials dictionary starts empty.
		/// </summary>
		public DataLoadSettings Clone()
		{
			return new DataLoadSettings(
				canTryLoad, this.canLoadEmpty, this.hasTopLevelData,
				sameForAllMissingFileOperation, documentManager, promptService, promptUserService, canSkipConnectionLogin, connectionsWithCachedDataForAllProducers,
				applyToAllMissingInformationLinks, applyToAllMissingSbdfInLibrary, loadAllTablesWithErrorsEmpty, skippedDataConnections, brokenTables, producersWithNewData, producersWithOldData,
				enableApplyToAllMissing, producerDocumentNodeIdToProducerKeyOverride);
		}

		/// <summary>
		/// Overwrites this instance's mutable collections and the empty-load flag with those of
		/// newSettings; flags, services, credentials and the node-id override map are left as they
		/// are.
		/// </summary>
		public void CopyMutablesFrom(DataLoadSettings newSettings)
		{
			this.sameForAllMissingFileOperation.Replace(newSettings.sameForAllMissingFileOperation);

			this.applyToAllMissingInformationLinks.Replace(newSettings.applyToAllMissingInformationLinks);
			this.applyToAllMissingSbdfInLibrary.Replace(newSettings.applyToAllMissingSbdfInLibrary);
			this.skippedDataConnections.Replace(newSettings.skippedDataConnections);
			this.loadAllTablesWithErrorsEmpty = newSettings.loadAllTablesWithErrorsEmpty;

			this.brokenTables.Replace(newSettings.brokenTables);
			this.producersWithNewData.Replace(newSettings.producersWithNewData);
			this.producersWithOldData.Replace( newSettings.producersWithOldData);
		}
	}
}
