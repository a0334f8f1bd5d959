using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using log4net;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Framework.Library
{
	/// <summary>
	/// Represents the type of a library item.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{displayName} ({label}) - {knownType}")]
	internal class InternalLibraryItemType : IDataCacheValueType
	{
		#region Constant fields

		private static readonly ILog Log = LogManager.GetLogger(typeof(Dxp.Framework.Library.InternalLibraryItemType));

		private static readonly Dictionary<string/*label*/, InternalLibraryItemType.ServerType> LabelToKnownType = InitializeLabelToKnownType();

		private static readonly Dictionary<InternalLibraryItemType.KnownType/*type*/, InternalLibraryItemType/*item type*/> EnumToType = new Dictionary<InternalLibraryItemType.KnownType, InternalLibraryItemType>();

		private static readonly object LockObject = new object();

		#endregion

		#region Static fields

		private static volatile bool initialized = false;

		#endregion

		#region Fields

		private readonly Guid id;
		private readonly string label;
		private readonly string displayName;
		private readonly bool isContainer;
		private readonly string fileSuffix;
		private readonly string mimeType;
		private readonly InternalLibraryItemType.VersioningType versioning;
		private readonly InternalLibraryItemType.KnownType knownType;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor for a library item type.
		/// </summary>
		/// <param name="itemType">the item type</param>
		public InternalLibraryItemType(ItemType itemType)
			: this(GuidConverter.Convert(itemType.id), //$NON-NLS-1$
			itemType.label.EqualsOrdinal("root") ? "folder" : itemType.label, itemType.labelPrefix ?? "elteno", //$NON-NLS-1$ //$NON-NLS-2$
			itemType.displayName ?? itemType.label, //$NON-NLS-1$
			itemType.container, itemType.fileSuffix, itemType.mimeType, itemType.versioning)
		{ }

		internal InternalLibraryItemType(Guid id, string label, string labelPrefix, string displayName,
			bool isContainer, string fileSuffix, string mimeType, string versioning)
		{
			Robustness.ValidateArgumentNotNull("id", id); //$NON-NLS-1$
			Robustness.ValidateArgumentNotNullOrEmptyString("label", label); //$NON-NLS-1$
			Robustness.ValidateArgumentNotNullOrEmptyString("labelPrefix", labelPrefix); //$NON-NLS-1$
			Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName); //$NON-NLS-1$
			if (label.ContainsOrdinal('.'))
			{
				throw new ArgumentException(Localization.Format("No dots allowed in the label.")); //$NON-NLS-1$
			}
			if (labelPrefix.ContainsOrdinal('.'))
			{
				throw new ArgumentException(Localization.Format("No dots allowed in the label prefix.")); //$NON-NLS-1$
			}

			this.id = id;
			// The stored label always has exactly one dot between prefix and label, since both
			// parts were checked for dots above; a server label of "root" arrives here as
			// "elteno.folder" when no prefix is sent.
			this.label = labelPrefix + "." + label; //$NON-NLS-1$
			this.displayName = displayName;
			this.isContainer = isContainer;
			this.fileSuffix = fileSuffix;
			this.mimeType = mimeType;
			// Server labels are matched by exact ordinal key, so an item whose label is not in the
			// table keeps KnownType.Unknown and can never be returned by Get.
			this.knownType = LabelToKnownType.ContainsKey(Label) ? LabelToKnownType[Label].KnownType : KnownType.Unknown;

			// A null versioning string leaves the field at its default, VersioningType.Unknown,
			// without a warning; an unparsable one also stays Unknown but is logged.
			if (versioning != null)
			{
				// Parsing ignores case, so "optin" and "OptIn" both give OptIn.
				if (Enum.TryParse(versioning, true, out VersioningType parsedVersioning))
				{
					this.versioning = parsedVersioning;
				}
				else
				{
					Log.WarnFormat("Unknown versioning type: {0}", versioning);
				}
			}
		}

		#endregion

		#region Public Properties

		/// <summary> The item's id. Set by the server.</summary>
		public Guid Id
		{
			get { return id; }
		}

		/// <summary>
		/// The item's non-localized name.
		/// </summary>
		/// <remarks> The label is set by the repository. It is never localized.
		/// Though the naming convention used are dot-separated hierarchical parent-child pairs,
		/// client code should never assume that there are always two dot-separated parts (or any other number of parts).</remarks>
		/// <example>
		/// If client code want to check if the item is of the type datasource, it should not do:
		/// <code>
		///   if (type.Label.StartsWith(KnownLibraryItemType.DataSource.Label))...
		/// </code>
		/// Instead, it should do:
		/// <code>
		///   if (type.Label.Equals(KnownLibraryItemType.DataSource.Label))...
		/// </code>
		/// </example>
		public string Label
		{
			get { return label; }
		}

		/// <summary> The item's name. </summary>
		public string DisplayName
		{
			get { return displayName; }
		}

		/// <summary> Indicates if this item is a container of other items. </summary>
		public bool IsContainer
		{
			get { return isContainer; }
		}

		/// <summary> End of the name on the server </summary>
		public string FileSuffix
		{
			get { return fileSuffix; }
		}

		/// <summary> Items mime-type </summary>
		public string MimeType
		{
			get { return mimeType; }
		}

		/// <summary> The versioning type of this item </summary>
		public VersioningType Versioning
		{
			get { return versioning; }
		}

		/// <summary> The item type. </summary>
		public InternalLibraryItemType.KnownType Type
		{
			get { return knownType; }
		}

		#endregion

		#region IDataCacheValueType Members

		/// <summary>
		/// Reports a fixed size of 8 to the data cache regardless of the strings held; the value is
		/// immutable, so cached copies never need refreshing.
		/// </summary>
		int IDataCacheValueType.ByteSize
		{
			get { return 8; }
		}

		bool IDataCacheValueType.Immutable
		{
			get { return true; }
		}

		int IDataCacheValueType.SizeWithChildren
		{
			get { return ((IDataCacheValueType)this).ByteSize; }
		}

		#endregion

		#region Public Methods

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			// Equality and hashing use only the server id, so two instances with different labels
			// or names but the same id are equal.
			if (!(obj is InternalLibraryItemType t))
				return false;

			return id.Equals(t.id);
		}

		public bool Equals(InternalLibraryItemType t)
		{
			if (t == null)
				return false;

			return id.Equals(t.id);
		}

		public override int GetHashCode()
		{
			return id.GetHashCode();
		}

		public override string ToString()
		{
			return displayName;
		}

		#endregion

		#region Internal Methods.

		/// <summary>
		/// Both mod kinds are treated alike by callers that ask whether an item is a mod.
		/// </summary>
		internal static bool IsModType(InternalLibraryItemType.KnownType type)
		{
			return type == InternalLibraryItemType.KnownType.VisualizationMod
				   || type == InternalLibraryItemType.KnownType.ActionMod;
		}

		/// <summary>
		/// Returns null until InitializeGlobalData has loaded the type, and also when the server's
		/// version is too old for it.
		/// </summary>
		internal static InternalLibraryItemType Get(InternalLibraryItemType.KnownType knownType)
		{
			if (!EnumToType.TryGetValue(knownType, out var itemType))
			{
				return null;
			}
			return itemType;
		}

		internal static InternalLibraryItemType Get(string label)
		{
			InternalLibraryItemType.KnownType knownType = LabelToKnownType.ContainsKey(label) ? LabelToKnownType[label].KnownType : KnownType.Unknown;
			// Unknown is filtered explicitly, so an unmapped label returns null rather than any
			// entry stored under Unknown.
			if (InternalLibraryItemType.KnownType.Unknown.Equals(knownType) || !EnumToType.TryGetValue(knownType, out var itemType))
			{
				return null;
			}
			return itemType;
		}

		internal static void InitializeGlobalData(InternalLibraryManager mgr)
		{
			Robustness.ValidateArgumentNotNull("mgr", mgr); //$NON-NLS-1$
			// Only the first successful call loads the types; a later call with another manager
			// returns at once, even if that manager talks to a different server.
			lock (LockObject)
			{
				if (initialized)
				{
					return;
				}

				// Without a reachable server version, 0.0 is used, which is below every
				// AvailableFromVersion in the table, so no types are requested and EnumToType
				// stays empty.
				var serverVersion = new Version(0, 0);
				if (mgr.ConnectivityService != null && mgr.ConnectivityService.IsOnline
																 && mgr.ConnectivityService.Server != null
																 && mgr.ConnectivityService.Server.TechnicalVersion != null)
				{
					serverVersion = mgr.ConnectivityService.Server.TechnicalVersion;
				}
				else
				{
					Log.WarnFormat(System.Globalization.CultureInfo.InvariantCulture, "Could not get server version {0} {1} {2} {3}.",
						mgr.ConnectivityService != null, mgr.ConnectivityService != null && mgr.ConnectivityService.IsOnline,
						mgr.ConnectivityService != null && mgr.ConnectivityService.IsOnline && mgr.ConnectivityService.Server != null,
						mgr.ConnectivityService != null && mgr.ConnectivityService.IsOnline && mgr.ConnectivityService.Server != null && mgr.ConnectivityService.Server.TechnicalVersion != null);
				}

				var typesToGet = new List<string>();
				var typesToCheckItemCount = new List<string>();
				foreach (var itemType in LabelToKnownType.Values)
				{
					if (serverVersion < itemType.AvailableFromVersion)
					{
						Log.InfoFormat(System.Globalization.CultureInfo.InvariantCulture, "Library item type '{0}' not found in version '{1}'.", itemType.Name, serverVersion);
						continue;
					}

					// Types with the feature flag set are fetched together in one request; the
					// others are fetched one by one below so a single missing type cannot fail the
					// whole batch.
					if (itemType.FeatureEnabledForType)
					{
						typesToGet.Add(itemType.Name);
					}
					else
					{
						typesToCheckItemCount.Add(itemType.Name);
					}
				}

				foreach (var type in mgr.GetItemTypes(typesToGet.ToArray()))
				{
					// The indexer overwrites instead of adding, so a type returned twice keeps the
					// last one; the table is keyed by the full label (prefix included) that the
					// type builds, and a returned label missing from it throws
					// KeyNotFoundException.
					var itemType = new InternalLibraryItemType(type);
					EnumToType[LabelToKnownType[itemType.Label].KnownType] = itemType;
				}

				// These requests run after the batch, and their results may replace batch entries
				// for the same KnownType.
				foreach (var labelToGet in typesToCheckItemCount)
				{
					try
					{
						foreach (var type in mgr.GetItemTypes(new[] { labelToGet }))
						{
							var itemType = new InternalLibraryItemType(type);
							EnumToType[LabelToKnownType[itemType.Label].KnownType] = itemType;
						}
					}
					catch (LibraryException libraryException)
					{
						// Only the library fault "Client.LibraryService.IllegalArgument" is
						// treated as the type being absent on this server; any other library fault
						// is logged and rethrown, leaving initialized false so a later call
						// retries.
						if (libraryException.FaultCode != LibraryExceptionFaultCode.LibraryServiceException ||
							libraryException.FaultString != "Client.LibraryService.IllegalArgument")
						{
							Log.ErrorFormat(System.Globalization.CultureInfo.InvariantCulture, "Library item type '{0}' not found in server version '{1}'. Reason {2}",
								labelToGet, serverVersion, libraryException);
							throw;
						}
						else
						{
							//Item type not available on server
							Log.WarnFormat(System.Globalization.CultureInfo.InvariantCulture, "Library item type '{0}' not found in server version '{1}'. Reason {2}",
								labelToGet, serverVersion, libraryException);
						}
					}
				}

				// Set last, inside the lock, so readers never see the flag before EnumToType is
				// filled; volatile keeps the flag visible across threads.
				initialized = true;
			}
		}

		#endregion

		#region Private methods and classes

		/// <summary>
		/// One row of the label table: the server label, the enum it maps to, the first server
		/// version offering it, and whether it is fetched in the shared batch.
		/// </summary>
		private class ServerType
		{
			public ServerType(string name, KnownType knownType, Version availableFromVersion,
				bool featureEnabledForType = true)
			{
				this.Name = name;
				this.KnownType = knownType;
				this.AvailableFromVersion = availableFromVersion;
				this.FeatureEnabledForType = featureEnabledForType;
			}

			public string Name { get; }

			public KnownType KnownType { get; }

			public Version AvailableFromVersion { get; }

			public bool FeatureEnabledForType { get; }
		}

		/// <summary>
		/// Keys must equal the full dotted label built by the constructor, prefix included, because
		/// Label is looked up directly in this table.
		/// </summary>
		private static Dictionary<string, ServerType> InitializeLabelToKnownType()
		{
			//Dictionary which maps the label of the type used on the server with the slightly different KnownTypes.
			var tempLabelToType = new Dictionary<string, ServerType>();
			var version1 = new Version(21, 0, 0, 0);
			tempLabelToType.Add("elteno.datasource", new ServerType("elteno.datasource", KnownType.DataSource, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.query", new ServerType("elteno.query", KnownType.Query, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.procedure", new ServerType("elteno.procedure", KnownType.Procedure, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.join", new ServerType("elteno.join", KnownType.Join, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.filter", new ServerType("elteno.filter", KnownType.Filter, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.column", new ServerType("elteno.column", KnownType.Column, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.folder", new ServerType("elteno.folder", KnownType.Folder, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.dxp", new ServerType("elteno.dxp", KnownType.AnalysisDxp, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.analysisstate", new ServerType("elteno.analysisstate", KnownType.AnalysisState, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.task", new ServerType("elteno.task", KnownType.ScheduledUpdatesTask, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.datafunction", new ServerType("elteno.datafunction", KnownType.DataFunction, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.dxpscript", new ServerType("elteno.dxpscript", KnownType.AnalysisScript, version1)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.colorscheme", new ServerType("elteno.colorscheme", KnownType.ColorScheme, version1)); //$NON-NLS-1$ //$NON-NLS-2$

			var version2 = new Version(23, 0, 0, 130);
			tempLabelToType.Add("elteno.bookmark", new ServerType("elteno.bookmark", KnownType.Bookmark, version2)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.embeddedresource", new ServerType("elteno.embeddedresource", KnownType.EmbeddedResource, version2)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.analyticitem", new ServerType("elteno.analyticitem", KnownType.AnalyticItem, version2)); //$NON-NLS-1$ //$NON-NLS-2$

			var version3 = new Version(27, 0, 0, 60);
			tempLabelToType.Add("elteno.connectiondatasource", new ServerType("elteno.connectiondatasource", KnownType.ConnectionDataSource, version3)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.dataconnection", new ServerType("elteno.dataconnection", KnownType.DataConnection, version3)); //$NON-NLS-1$ //$NON-NLS-2$

			var version4 = new Version(28, 0, 0, 30);
			tempLabelToType.Add("elteno.sbdf", new ServerType("elteno.sbdf", KnownType.EltenoBinaryDataFormat, version4)); //$NON-NLS-1$ //$NON-NLS-2$
			// This type has its own threshold rather than sharing version4.
			tempLabelToType.Add("elteno.asjob", new ServerType("elteno.asjob", KnownType.AutomationServicesJob, new Version(42, 0, 6427, 2726))); //$NON-NLS-1$ //$NON-NLS-2$
			// The mod and shape thresholds come from ServerInformation, so changing them there
			// also changes which of these types are requested.
			var version5 = ServerInformation.ModsVersion;
			tempLabelToType.Add("elteno.visualizationmod", new ServerType("elteno.visualizationmod", KnownType.VisualizationMod, version5)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.actionmod", new ServerType("elteno.actionmod", KnownType.ActionMod, version5)); //$NON-NLS-1$ //$NON-NLS-2$
			tempLabelToType.Add("elteno.shapes", new ServerType("elteno.shapes", KnownType.Shapes, ServerInformation.ShapeCollectionsVersion)); //$NON-NLS-1$ //$NON-NLS-2$

			return tempLabelToType;
		}

		#endregion

		/// <summary> The possible versioning settings for an item </summary>
		internal enum VersioningType
		{
			/// <summary> Default value when parsing is not possible </summary>
			Unknown,

			/// <summary> Item has no versioning </summary>
			Disabled,

			/// <summary> Versioning is opt out, when an item is created it will be versioned </summary>
			OptOut,

			/// <summary> Versioning is opt in, an item needs to be versioned after creation  </summary>
			OptIn,
			Full,
			DeletedVersionHistory
		}

		/// <summary>
		/// The known built in types.
		/// </summary>
		[PersistenceVersion(39, 0)]
		internal enum KnownType : int
		{
			Unknown = 1,
			AnalysisDxp = 2,
			Folder = 3,
			Column = 4,
			Filter = 5,
			Join = 6,
			Procedure = 7,
			Query = 8,
			DataSource = 9,
			AnalysisState = 11,
			ScheduledUpdatesTask = 12,
			DataFunction = 14,
			AnalysisScript = 15,
			ColorScheme = 16,
			Bookmark = 17,
			AnalyticItem = 18,
			EmbeddedResource = 19,
			ConnectionDataSource = 20,
			DataConnection = 21,
			GraphSpecSet = 22,
			EltenoBinaryDataFormat = 23,
			AutomationServicesJob = 24,
			VisualizationMod = 25,
			ActionMod = 26,
			Shapes = 27,
			/// <summary>An information link (elteno.query): another name of <see cref="Query"/>.</summary>
			InformationLink = Query,
			/// <summary>A data source of a data connection: another name of <see cref="ConnectionDataSource"/>.</summary>
			Data = ConnectionDataSource,
			/// <summary>A data connection kept in the library: another name of <see cref="DataConnection"/>.</summary>
			ManagedDataConnection = DataConnection,
			/// <summary>Another name of <see cref="DataConnection"/>.</summary>
			WebDataConnection = DataConnection,
			/// <summary>Another name of <see cref="ConnectionDataSource"/>.</summary>
			AreaDataConnection = ConnectionDataSource,
			/// <summary>SBDF data in the library (elteno.sbdf): another name of <see cref="EltenoBinaryDataFormat"/>.</summary>
			SbdfData = EltenoBinaryDataFormat,
			/// <summary>An IronPython analysis script (elteno.dxpscript): another name of <see cref="AnalysisScript"/>.</summary>
			IronPythonScript = AnalysisScript,
			/// <summary>An analysis file (elteno.dxp): another name of <see cref="AnalysisDxp"/>.</summary>
			Analysis = AnalysisDxp,
			/// <summary>Another name of <see cref="AnalysisDxp"/>.</summary>
			Dxp = AnalysisDxp,
			/// <summary>Another name of <see cref="AnalysisDxp"/>.</summary>
			DxpAnalysis = AnalysisDxp,
			/// <summary>A data function (elteno.datafunction): another name of <see cref="DataFunction"/>.</summary>
			Function = DataFunction,
			/// <summary>Another name of <see cref="DataFunction"/>.</summary>
			DataFunctions = DataFunction,
			/// <summary>An SBDF file (elteno.sbdf): another name of <see cref="EltenoBinaryDataFormat"/>.</summary>
			Sbdf = EltenoBinaryDataFormat,
			/// <summary>Another name of <see cref="EltenoBinaryDataFormat"/>.</summary>
			SbdfFile = EltenoBinaryDataFormat,
			/// <summary>Another name of <see cref="EltenoBinaryDataFormat"/>.</summary>
			SbdfDataFile = EltenoBinaryDataFormat,
			/// <summary>A visualization mod (elteno.visualizationmod): another name of <see cref="VisualizationMod"/>.</summary>
			ModVisualization = VisualizationMod,
			/// <summary>A mod as saved from and opened into an analysis: another name of <see cref="VisualizationMod"/>.</summary>
			Mod = VisualizationMod,
			/// <summary>An Automation Services job (elteno.asjob): another name of <see cref="AutomationServicesJob"/>.</summary>
			JobSpec = AutomationServicesJob,
			/// <summary>Another name of <see cref="Bookmark"/>.</summary>
			Bookmarks = Bookmark,
			/// <summary>An analysis extension; no server label maps to it, so <see cref="Get(KnownType)"/> returns null.</summary>
			AnalysisExtension = 28,
			/// <summary>An attachment; no server label maps to it.</summary>
			Attachment = 29,
			/// <summary>A table from a data connection (a source of added data, not a library item); no server label maps to it.</summary>
			DataConnectionTable = 30,
			/// <summary>A table from a data function (a source of added data, not a library item); no server label maps to it.</summary>
			DataFunctionTable = 31,
			/// <summary>A data table of the analysis (a source of added data, not a library item); no server label maps to it.</summary>
			DataTable = 32,
			/// <summary>A text item; no server label maps to it.</summary>
			EltenoText = 33,
			/// <summary>A local file, not stored in the library; no server label maps to it.</summary>
			File = 34,
			/// <summary>The information model (information links and their elements); no server label maps to it.</summary>
			InformationModel = 35,
			/// <summary>A map chart; no server label maps to it.</summary>
			MapChart = 36,
			/// <summary>The document a mod was made from (a source of added data); no server label maps to it.</summary>
			ModSourceDocument = 37,
			/// <summary>A parameter; no server label maps to it.</summary>
			Parameter = 38,
			/// <summary>A template; no server label maps to it.</summary>
			Template = 39,
			/// <summary>A visualization; no server label maps to it.</summary>
			Visualization = 40,
			/// <summary>A data source of the data services; no server label maps to it.</summary>
			DataServicesDataSource = 41,
			/// <summary>The input parameters of a data services data source; no server label maps to it.</summary>
			DataServicesInputParameters = 42,
			/// <summary>A data file of another format than the binary data format; no server label maps to it.</summary>
			DataFile = 43,
			/// <summary>A folder of library data; no server label maps to it, so <see cref="Get(KnownType)"/> returns null.</summary>
			DataFolder = 44,
			/// <summary>A mindset folder; no server label maps to it, so <see cref="Get(KnownType)"/> returns null.</summary>
			MindsetFolder = 45,
			/// <summary>A primary data share; no server label maps to it.</summary>
			PrimaryDataShare = 46,
			/// <summary>A column of a data source table in the information model; no server label maps to it.</summary>
			DataSourceColumn = 47,
			/// <summary>A custom (query defined) table in the information model; no server label maps to it.</summary>
			CustomTable = 48,
			/// <summary>A named parameter in the information model; no server label maps to it.</summary>
			NamedParameter = 49,
			/// <summary>A reference to a named parameter; no server label maps to it.</summary>
			NamedParameterReference = 50,
			/// <summary>A relation between tables in the information model; no server label maps to it.</summary>
			Relation = 51,
			/// <summary>A data source table in the information model; no server label maps to it.</summary>
			DataSourceTable = 52,
			/// <summary>A reference to a data source table; no server label maps to it.</summary>
			DataSourceTableReference = 53,
			/// <summary>An alias of a data source table; no server label maps to it.</summary>
			DataSourceTableAlias = 54,
			/// <summary>A package of library items; no server label maps to it.</summary>
			Package = 55,
			/// <summary>A value item that other library items can depend on; no server label maps to it.</summary>
			Value = 56
		}
	}
}
