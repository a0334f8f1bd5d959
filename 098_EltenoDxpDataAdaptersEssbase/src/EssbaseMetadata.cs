/*
 * Builds the metadata of an Essbase cube and saves it to or restores it from XML. Load asks
 * EssbaseClientManager for the cube outline. When the outline has no accounts and a designated
 * account dimension is set, it loads measures from that dimension with a second call. It then
 * fills in measures, cube properties, substitution variables, and dimensions with their
 * hierarchies and levels, and wraps the result in an immutable AdapterDataSchema. The XML
 * constructor reads back the root element name and the two attributes that Serialize writes, and
 * leaves the rest to Deserialize.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;
using Elteno.Dxp.Data.Adapters.Essbase.Properties;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	/// <summary>
	/// Represents metadata about an Essbase cube.
	/// </summary>
	internal sealed class EssbaseMetadata : MdolapMetadata
	{
		#region Fields
		/// <summary>
		/// The constructor reads these names and Serialize writes them, so renaming one means
		/// metadata saved earlier can no longer be read.
		/// </summary>
		private const string MetadataXmlLocalName = "Essbase";
		private const string MdxCubeNameLocalName = "MdxCubeName";
		private const string AccountsDimensionNameLocalName = "AccountsDimensionName";

		/// <summary>
		/// In the Load path this is "app.cube", with each part made MDX-safe on its own. In the XML
		/// path it is copied from the attribute as stored.
		/// </summary>
		private readonly string mdxSafeCubeName;
		private readonly string accountsDimensionName;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(EssbaseMetadata));
		#endregion

		/// <summary>
		/// Constructs a new instance of <see cref="EssbaseMetadata"/> from the given XML.
		/// </summary>
		/// <param name="metadataElement">The XML to use when constructing this instance.</param>
		public EssbaseMetadata(XmlElement metadataElement)
		{
			// Both attributes are read from the selected root before Deserialize fills the base
			// content. If an attribute is missing, XmlElement.GetAttribute returns an empty
			// string.
			XmlElement rootElement =
			MetadataXml.SelectMetadataRoot(metadataElement, MetadataXmlLocalName, "1");
			this.mdxSafeCubeName = rootElement.GetAttribute(MdxCubeNameLocalName);
			this.accountsDimensionName =
			rootElement.GetAttribute(AccountsDimensionNameLocalName);
			Deserialize(rootElement);
		}

		/// <summary>
		/// Constructs a new instance of <see cref="EssbaseMetadata"/> for the given application name, cube name and locale.
		/// </summary>
		internal EssbaseMetadata(string applicationName, string databaseName, int localeIdentifier,
		string defaultMeasureUniqueName, string accountsDimensionName) :
		base(applicationName + "." + databaseName, localeIdentifier, defaultMeasureUniqueName)
		{
			// Each name is made safe on its own and then joined with a dot. For "Sample" and
			// "Basic", the base cube name is "Sample.Basic".
			this.mdxSafeCubeName = MdolapUtilityMethods.MakeMdxSafeName(applicationName) + "." +
			MdolapUtilityMethods.MakeMdxSafeName(databaseName);
			this.accountsDimensionName = accountsDimensionName;
		}

		/// <summary>
		/// Gets a mdx safe name of the cube.
		/// </summary>
		public override string SafeCubeName
		{
			get
			{
				return this.mdxSafeCubeName;
			}
		}

		/// <summary>
		/// Retrieves the accounts dimension name for the cube.
		/// </summary>
		public string AccountsDimensionName
		{
			get
			{
				return this.accountsDimensionName;
			}
		}

		/// <summary>
		/// Loads the metadata for a cube.
		/// </summary>
		/// <param name="connectionSettings">The connection settings</param>
		/// <param name="credentials">The credentials to use for authentication.</param>
		/// <param name="adapterSchema">
		/// Is set to the <see cref="AdapterDataSchema"/> for the created <see cref="EssbaseDataTable"/>
		/// if the method returns null.
		/// </param>
		public static DataAdapterMethodError Load(EssbaseConnectionSettings connectionSettings,
		AdapterCredentialsValue credentials, out AdapterDataSchema adapterSchema)
		{
			// Set first so that every early return, and the catch path, leaves the out value null.
			adapterSchema = null;

			try
			{
				OutlineMetadata metadata;
				DataAdapterMethodError methodError;
				// On failure the manager's error is passed back unchanged.
				if (!EssbaseClientManager.LoadMetadata(connectionSettings.ServerAddress,
				credentials,
				connectionSettings.ApplicationName,
				connectionSettings.CubeName,
				connectionSettings.UseAliases,
				connectionSettings.AliasTableName,
				connectionSettings.OperationTimeout,
				out metadata, out methodError))
				{
					return methodError;
				}

				EssbaseMetadata essbaseMetadata;
				// The only case that changes where measures come from is an empty account list
				// with a designated dimension. The other two branches build the instance the same
				// way from the first outline.
				if (metadata.Accounts == null || metadata.Accounts.Length == 0)
				{
					// If no measures were found in accounts dimension, then we are either connected to
					// a block storage cube, or measures have not been explicitly designated to be part
					// of any dimension.
					if (!string.IsNullOrEmpty(connectionSettings.DesignatedAccountDimension))
					{
						// Try to designate the user specified account dimension, using its unescaped name.
						string dim;
						// The server gets the unescaped name. The original setting is still what
						// SetCubeDimensions compares against below.
						MdxCommons.TryUnescapeIdentifier(connectionSettings.DesignatedAccountDimension, out dim);

						OutlineMetadata metadataForDesignatedAccountDim;
						if (!EssbaseClientManager.LoadDesignatedAccountDimension(connectionSettings.ServerAddress,
						credentials,
						connectionSettings.ApplicationName,
						connectionSettings.CubeName,
						dim,
						connectionSettings.UseAliases,
						connectionSettings.AliasTableName,
						connectionSettings.OperationTimeout,
						out metadataForDesignatedAccountDim, out methodError))
						{
							return methodError;
						}

						// The default measure and the accounts dimension name come from the
						// designated-dimension load. Cube information, variables and dimensions
						// are still read from the first outline further down.
						essbaseMetadata =
						new EssbaseMetadata(connectionSettings.ApplicationName,
						connectionSettings.CubeName,
						0,
						metadataForDesignatedAccountDim.DefaultMeasureUniqueName,
						metadataForDesignatedAccountDim.AccountDimensionName);

						essbaseMetadata.SetCubeMeasures(metadataForDesignatedAccountDim,
						connectionSettings);
					}
					else
					{
						// If the outline has no accounts and no dimension is designated,
						// SetCubeMeasures throws ArgumentException. The catch below turns that
						// into a connection error.
						essbaseMetadata = new EssbaseMetadata(connectionSettings.ApplicationName, connectionSettings.CubeName,
						0,
						metadata.DefaultMeasureUniqueName,
						metadata.AccountDimensionName);
						essbaseMetadata.SetCubeMeasures(metadata, connectionSettings);
					}
				}
				else
				{
					essbaseMetadata =
					new EssbaseMetadata(connectionSettings.ApplicationName,
					connectionSettings.CubeName,
					0,
					metadata.DefaultMeasureUniqueName,
					metadata.AccountDimensionName);
					essbaseMetadata.SetCubeMeasures(metadata, connectionSettings);
				}

				if (connectionSettings.AllowMdxAggregation)
				{
					// The indexer is used, so this entry is set or replaced rather than added.
					essbaseMetadata.CubeProperties["_CALCMEASURES_ASSUME_ALLOW_MDX_AGGR_"] = "TRUE";
				}

				// All three calls read the first outline, even when measures came from the
				// designated dimension.
				essbaseMetadata.SetCubeInformation(metadata);
				essbaseMetadata.SetSubstitutionVariables(metadata);
				// If the setting is null or empty, no unique name matches it, so every dimension
				// is added.
				essbaseMetadata.SetCubeDimensions(metadata, connectionSettings.DesignatedAccountDimension);

				// The schema is frozen with AsImmutable, while the mutable metadata instance
				// travels alongside it.
				adapterSchema = new AdapterDataSchema(
				essbaseMetadata.CreateSchema().AsImmutable(),
				essbaseMetadata);
				return null;
			}
			catch (Exception ex)
			{
				// Any exception, including the ArgumentException for a cube without measures, is
				// logged and reported with only its message.
				Logger.Error("Error loading cube metadata", ex);
				return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
			}
		}

		/// <summary>
		/// Writes metadata for the intance to the specified <see cref="XmlWriter"/>.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write the metadata to.</param>
		public override void WriteToXmlCore(XmlWriter writer)
		{
			// Serialize writes the root element; the serializer writes the version and the
			// contents inside it.
			Serialize(writer, new MdolapMetadataSerializer1(writer, Logger));
		}

		/// <summary>
		/// Creates a <see cref="MdxTranslationEnvironment"/> containing this metadata.
		/// </summary>
		public override MdxTranslationEnvironment CreateMdxTranslationEnvironment()
		{
			// The raw accounts dimension name is stored, and the MDX-safe form is made again on
			// each call.
			return new EssbaseMdxTranslationEnvironment(this,
			MdolapUtilityMethods.MakeMdxSafeName(this.accountsDimensionName),
			Settings.Default.MdxExpressionTreeDepthLimit);
		}

		/// <summary>
		/// Booleans and timestamps use the invariant culture, so the saved values do not depend on
		/// the machine's culture.
		/// </summary>
		private void SetCubeInformation(OutlineMetadata outline)
		{
			this.Description = string.Empty;
			this.CubeProperties.Add("CASE_SENSITIVE", outline.CaseSensitive.ToString(CultureInfo.InvariantCulture));
			this.CubeProperties.Add("OUTLINE_TYPE", outline.OutlineType);
			this.CubeProperties.Add("SUPPORTS_DUPLICATE_MEMBER_NAMES", outline.SupportsDuplicateMemberNames.ToString(CultureInfo.InvariantCulture));
			this.CubeProperties.Add("SUPPORTS_TYPED_MEMBERS", outline.SupportsTypedMembers.ToString(CultureInfo.InvariantCulture));
			this.CubeProperties.Add("SUPPORTS_VARYING_ATTRIBUTES", outline.SupportsVaryingAttributes.ToString(CultureInfo.InvariantCulture));
			this.CubeProperties.Add("IMPLIED_SHARE", outline.ImpliedShare.ToString(CultureInfo.InvariantCulture));
			this.CubeProperties.Add("DATE_FORMAT", outline.DateFormatString);
			this.CubeProperties.Add("ALIAS_TABLE", outline.AliasTableName);
			this.CubeProperties.Add("STORAGE_TYPE", outline.ApplicationStorageType);
			this.CubeProperties.Add("UNICODE_MODE", outline.UnicodeMode);
			this.CubeProperties.Add("LOCALE", outline.ApplicationLocale);

			// Each event is stored twice: as a numeric timestamp and as the time string the
			// outline supplies.
			CubeInformation info = outline.CubeInformation;
			this.CubeProperties.Add("OUTLINE_MODIFICATION_TIMESTAMP", info.OutlineModificationTimestamp.ToString(CultureInfo.InvariantCulture));
			this.CubeProperties.Add("OUTLINE_MODIFICATION_TIME", info.OutlineModificationTime);
			this.CubeProperties.Add("DATABASE_LOADED_TIMESTAMP", info.DbLoadedTimestamp.ToString(CultureInfo.InvariantCulture));
			this.CubeProperties.Add("DATABASE_LOADED_TIME", info.DbLoadedTime);
			this.CubeProperties.Add("DATABASE_CALCULATED_TIMESTAMP", info.DbCalculatedTimestamp.ToString(CultureInfo.InvariantCulture));
			this.CubeProperties.Add("DATABASE_CALCULATED_TIME", info.DbCalculatedTime);
		}

		/// <summary>
		/// Builds the key from the scope. App "Sample", database "Basic" and variable "Cur Month"
		/// give "EssVar.Sample.Basic.Cur_Month". With no application or database, the result is
		/// "EssVar..Cur_Month".
		/// </summary>
		private void SetSubstitutionVariables(OutlineMetadata outline)
		{
			foreach (SubstitutionVariable variable in outline.SubstitutionVariables)
			{
				var variableName = new StringBuilder("EssVar.");
				variableName.Append(string.IsNullOrWhiteSpace(variable.ApplicationName)
				? string.Empty
				: variable.ApplicationName);
				if (!string.IsNullOrWhiteSpace(variable.DatabaseName))
					variableName.Append('.').Append(variable.DatabaseName);
				variableName.Append('.').Append(variable.VariableName);
				variableName.Replace(' ', '_');

				// The formatted value built here is stored in CubeProperties under the variable name.
				var val = new StringBuilder(1024);
				if (!string.IsNullOrWhiteSpace(variable.VariableValue))
				{
					// Trim cannot leave this empty because of the whitespace check above, so
					// indexing [0] below is in range.
					string trimmedVariableValue = variable.VariableValue.Trim();
					var dateFormatString = new StringBuilder(outline.DateFormatString ?? string.Empty);
					// Day-name tokens are held as \x1 so the later single-letter passes cannot
					// change them, then they are expanded to "dddd" at the end. Example:
					// "mm/dd/YYYY" becomes "MM/dd/yyyy".
					dateFormatString.Replace("day", "\x1").Replace("Day", "\x1").Replace("DAY", "\x1");
					dateFormatString.Replace("mon", "MMM").Replace("Mon", "MMM").Replace("MON", "MMM")
							.Replace("month", "MMMM").Replace("Month", "MMMM").Replace("MONTH", "MMMM");
					dateFormatString.Replace("DD", "dd");
					dateFormatString.Replace('m', 'M');
					dateFormatString.Replace("Y", "y");
					dateFormatString.Replace("\x1", "dddd");

					DateTime date;
					// A value that parses as a date leaves val empty, so the trimmed raw text is
					// stored.
					if (!DateTime.TryParseExact(trimmedVariableValue, dateFormatString.ToString(),
					CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
					{
						double numericResult;
						decimal currencyResult;
						// Values that start with a digit and parse as a double or decimal are also
						// left as raw text. Anything else is treated as a member name: "2019Q1"
						// and "Jan" both get bracketed.
						if
						(!char.IsDigit(trimmedVariableValue[0]) ||
						(
						!double.TryParse(trimmedVariableValue, out numericResult) &&
						!decimal.TryParse(trimmedVariableValue, out currencyResult)
						)
						)
						{
							if (trimmedVariableValue[0] == '"')
							{
								// A quoted value of at least three characters becomes a bracketed
								// name with doubled quotes collapsed: "Q1 ""A""" becomes [Q1 "A"].
								// Shorter or unterminated quoted values are kept as they are.
								if (trimmedVariableValue.Length < 3 ||
								trimmedVariableValue[trimmedVariableValue.Length - 1] != '"')
								{
									val.Append(trimmedVariableValue);
								}
								else
								{
									val.Append('[')
									.Append(trimmedVariableValue.Substring(1, trimmedVariableValue.Length - 2).Replace("\"\"", "\""))
									.Append(']');
								}
							}
							else if (trimmedVariableValue[0] == '[')
							{
								// Text already starting with '[' is taken as a bracketed
								// identifier and kept unchanged.
								val.Append(trimmedVariableValue);
							}
							else
							{
								// Closing brackets are doubled so the name stays one identifier:
								// a]b becomes [a]]b].
								val.Append('[').Append(trimmedVariableValue.Replace("]", "]]")).Append(']');
							}
						}
					}
				}
				// Dates, numbers and quoted values too short to bracket fall back to the trimmed
				// original, or an empty string for null. If two variables build the same key, the
				// later one wins.
				this.CubeProperties[variableName.ToString()] = val.Length > 0
				? val.ToString()
				: (variable.VariableValue ?? string.Empty).Trim();
			}
		}

		/// <summary>
		/// Throws when the outline has no accounts. Load relies on this, through its catch, to
		/// report cubes without measures.
		/// </summary>
		private void SetCubeMeasures(OutlineMetadata outline, EssbaseConnectionSettings settings)
		{
			AccountMetadata[] accounts = outline.Accounts;

			if (accounts == null || accounts.Length == 0)
				throw new ArgumentException(Resources.NoMeasuresDefinedError);

			foreach (var measure in accounts)
			{
				// Decide what name should be shown in the UI.
				string measureDisplayName = string.IsNullOrEmpty(measure.Alias)
				? measure.Name
				: settings.UseBothMemberNameAndAliasInDisplayName
				? string.Format(CultureInfo.InvariantCulture, settings.MemberDisplayFormatString,
				measure.Name, measure.Alias)
				: measure.Alias;

				// A non-blank formula marks the measure as calculated; otherwise it is regular.
				MeasureType measureType =
						string.IsNullOrWhiteSpace(measure.Expression) ? MeasureType.Regular : MeasureType.CalculatedMeasure;

				var metadata = new MdolapMeasureMetadata(measure.UniqueName,
								measureDisplayName,
								measure.Description ?? string.Empty,
								measureType, true);

				// Walks from the nearest enclosing label up to the root. A measure under "Profit",
				// which sits under "Accounts", gets the folder "[Profit] [Accounts]", and the full
				// names are joined with spaces in the same order.
				var displayFolder = new StringBuilder();
				var displayFolderFullNames = new StringBuilder();
				bool first = true;
				for (AccountLabel label = measure.EnclosingLabel; label != null; label = label.ParentLabel)
				{
					if (first)
						first = false;
					else
					{
						displayFolder.Append(' ');
						displayFolderFullNames.Append(' ');
					}
					// Decide what name should be shown in the UI.
					string labelDisplayName = string.IsNullOrWhiteSpace(label.Alias)
					? label.Name
					: settings.UseBothMemberNameAndAliasInDisplayName
					? string.Format(CultureInfo.InvariantCulture, settings.MemberDisplayFormatString,
					label.Name, label.Alias)
					: label.Alias;

					// Closing brackets are doubled so each label stays one bracketed token inside
					// the folder string.
					displayFolder.Append('[').Append(labelDisplayName.Replace("]", "]]")).Append(']');
					displayFolderFullNames.Append(label.FullName);
				}

				var	props = metadata.ExtendedProperties;
				props.Add("DisplayFolder", displayFolder.ToString());
				props.Add("DISPLAY_FOLDER_FULL_NAMES", displayFolderFullNames.ToString());
				props.Add("EltenoCubeEntityType", "Measure");
				props.Add("FULL_NAME", measure.FullName);
				props.Add("NAME", measure.Name);
				props.Add("ALIAS", measure.Alias ?? string.Empty);
				props.Add("EXPRESSION", measure.Expression ?? string.Empty);
				props.Add("CONSOLIDATION", measure.ConsolidationOperator ?? string.Empty);
				props.Add("DATA_STORAGE", measure.DataStorage ?? string.Empty);
				props.Add("SHARED_MEMBER", measure.SharedMember.ToString(CultureInfo.InvariantCulture));
				props.Add("GENERATION", measure.GenerationNumber.ToString(CultureInfo.InvariantCulture));
				props.Add("SOLVE_ORDER", measure.SolveOrder.ToString(CultureInfo.InvariantCulture));

				// Codes 1 to 3 map to Double, String and DateTime, each with its own DATA_TYPE
				// string. Any other code falls back to String with "0".
				string dataType;
				switch (measure.DataType)
				{
					case 1:
						metadata.DataType = DataValueType.Double;
						dataType = "5";
						break;
					case 2:
						metadata.DataType = DataValueType.String;
						dataType = "200";
						break;
					case 3:
						metadata.DataType = DataValueType.DateTime;
						dataType = "7";
						break;
					default:
						metadata.DataType = DataValueType.String;
						dataType = "0";
						break;
				}
				props.Add("DATA_TYPE", dataType);
				// Registered only after all extended properties are set.
				AddMeasure(metadata);
			}
		}

		/// <summary>
		/// Skips the dimension whose unique name exactly matches the designated account dimension,
		/// using an ordinal, case-sensitive comparison. Every other dimension gets one visible
		/// hierarchy with the same unique name and caption and no upper limit on generations.
		/// </summary>
		private void SetCubeDimensions(OutlineMetadata outline, string designatedAccountDimension)
		{
			foreach (DimensionMetadata dim in outline.Dimensions)
				if (!dim.UniqueName.Equals(designatedAccountDimension, StringComparison.Ordinal))
				{
					var metadata = new MdolapDimensionMetadata(dim.UniqueName, dim.Name, dim.Description ?? string.Empty);
					// DimensionType 0 maps to "3", 1 maps to "1", and any other value maps to "0".
					string @type = dim.DimensionType == 0 ? "3" : dim.DimensionType == 1 ? "1" : "0";
					var props = metadata.ExtendedProperties;
					props.Add("EltenoCubeEntityType", "Dimension");
					props.Add("CATEGORY", dim.Category);
					props.Add("DIMENSION_DISTRIBUTION_TYPE", dim.DimensionDistributionType);
					props.Add("DIMENSION_CARDINALITY", dim.DeclaredDimensionSize.ToString(CultureInfo.InvariantCulture));
					props.Add("DIMENSION_ACTUAL_SIZE", dim.ActualDimensionSize.ToString(CultureInfo.InvariantCulture));
					props.Add("DIMENSION_TYPE", type);
					AddDimension(metadata);
					AddHierarchy(dim.UniqueName, dim.Name, int.MaxValue, false, false, dim, metadata);
				}
		}

		/// <summary>
		/// Registers the hierarchy both on its dimension and on the cube before adding its levels.
		/// </summary>
		private void AddHierarchy(string uniqueName, string caption, int maxGenerationNumber, bool multipleHierarchies,
		bool hideInUserInterface, DimensionMetadata dimension, MdolapDimensionMetadata dimensionMetadata)
		{
			var hierarchyMetadata =
			new MdolapHierarchyMetadata(uniqueName, caption, dimension.Description ?? string.Empty, true)
			{
				DefaultMember = string.Empty,
				AllMember = string.Empty
			};

			var props = hierarchyMetadata.ExtendedProperties;
			props.Add("DisplayFolder", string.Empty);
			props.Add("EltenoCubeEntityType", "Hierarchy");
			props.Add("Essbase.Hierarchy.SerializationVersion", "1.1");
			props.Add("HIERARCHY_DISTRIBUTION_TYPE", dimension.DimensionDistributionType);
			props.Add("HIERARCHY_CARDINALITY",
			dimension.DeclaredDimensionSize.ToString(CultureInfo.InvariantCulture));
			props.Add("HIERARCHY_ACTUAL_SIZE",
			dimension.ActualDimensionSize.ToString(CultureInfo.InvariantCulture));

			GenerationMetadata[] generations = dimension.Generations;

			// A dimension with zero or one generation is marked as an attribute hierarchy; two or
			// more make it a user hierarchy.
			hierarchyMetadata.HierarchyType =
			generations.Length < 2 ? AdomdHierarchyOrigin.AttributeHierarchy : AdomdHierarchyOrigin.UserHierarchy;
			hierarchyMetadata.HideInUserInterface = hideInUserInterface;

			dimensionMetadata.Add(hierarchyMetadata);
			AddHierarchy(hierarchyMetadata);

			// In multiple-hierarchy mode, the first generation is skipped. The only caller passes
			// false, so levels start at the dimension's minimum generation.
			AddGenerations(dimension, generations,
			(int)(multipleHierarchies ? dimension.MinGenerationNumber + 1 : dimension.MinGenerationNumber),
			maxGenerationNumber, multipleHierarchies, hierarchyMetadata);
		}

		private void AddGenerations(DimensionMetadata dimension, GenerationMetadata[] generations,
		int minGenerationNumber, int maxGenerationNumber, bool multipleHierarchies, MdolapHierarchyMetadata hierarchyMetadata)
		{
			// With no generations, one placeholder level is added, named
			// "<dimension>.GENERATIONS(2)", as level 1 with generation number 2. Its LEVEL_TYPE
			// comes from the dimension type.
			if (generations.Length == 0)
			{
				// There is no generation under this dimension. Add a fake level.
				var levelMetadata = new MdolapLevelMetadata(dimension.UniqueName + ".GENERATIONS(2)", 1, dimension.Name,
				2);
				PropertyContainer props = levelMetadata.ExtendedProperties;
				props.Add("EltenoCubeEntityType", "Level");
				props.Add("DisplayFolder", string.Empty);
				switch (dimension.DimensionType)
				{
					case 0:
						props.Add("LEVEL_TYPE", 0.ToString(CultureInfo.InvariantCulture));
						break;
					case 1:
						props.Add("LEVEL_TYPE", 4.ToString(CultureInfo.InvariantCulture));
						break;
					default:
						props.Add("LEVEL_TYPE", string.Empty);
						break;
				}
				hierarchyMetadata.Add(levelMetadata);
				AddLevel(levelMetadata);
			}
			else
				foreach (GenerationMetadata generation in generations)
				{
					// Pick those generations, that may be in scope.
					if (generation.GenerationNumber >= minGenerationNumber &&
							generation.GenerationNumber <= maxGenerationNumber)
					{
						// The level number counts from 1 at the lowest generation in scope. With a
						// minimum of 1, generation 3 is level 3. In multiple-hierarchy mode the
						// minimum is 2, so generation 3 becomes level 2 and its id is wrapped in
						// DESCENDANTS of the hierarchy.
						var metadata = new MdolapLevelMetadata(
						multipleHierarchies
						? "DESCENDANTS(" + hierarchyMetadata.UniqueIdentifier + ", " + generation.UniqueName + ", SELF)"
						: generation.UniqueName,
						(generation.GenerationNumber - minGenerationNumber) + 1,
						generation.Name,
						generation.UniqueName,
						(int)generation.GenerationNumber);
						PropertyContainer props = metadata.ExtendedProperties;
						props.Add("EltenoCubeEntityType", "Level");
						props.Add("DisplayFolder", string.Empty);
						// Level type 0 maps to "0", 1 maps to "4", and any other value maps to an
						// empty string, matching the placeholder level above.
						switch (generation.LevelType)
						{
							case 0:
								props.Add("LEVEL_TYPE", 0.ToString(CultureInfo.InvariantCulture));
								break;
							case 1:
								props.Add("LEVEL_TYPE", 4.ToString(CultureInfo.InvariantCulture));
								break;
							default:
								props.Add("LEVEL_TYPE", string.Empty);
								break;
						}
						// The level is always added to this hierarchy. It is added to the
						// cube-wide level list only if its identifier is not there yet, so the
						// same identifier is never registered twice.
						hierarchyMetadata.Add(metadata);
						if (LookUpLevel(metadata.UniqueIdentifier) == null)
							AddLevel(metadata);
					}
				}
		}

		/// <summary>
		/// The attributes are written right after the version and before the contents, because
		/// XmlWriter rejects attributes once child content has been written.
		/// </summary>
		private void Serialize(XmlWriter writer, MdolapMetadataSerializer serializer)
		{
			writer.WriteStartElement(MetadataXmlLocalName);
			serializer.WriteInternalVersionNumber();
			writer.WriteAttributeString(MdxCubeNameLocalName, this.mdxSafeCubeName);
			writer.WriteAttributeString(AccountsDimensionNameLocalName, this.accountsDimensionName);
			serializer.SerializeMetadataContents(this);
			writer.WriteEndElement();
		}
	}
}
