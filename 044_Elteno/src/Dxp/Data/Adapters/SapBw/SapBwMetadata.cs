/*
 * Builds and persists metadata for a SAP BW cube, shaped like OLE DB for OLAP metadata. The static
 * Load creates an empty instance. Its private Load acquires a pooled client proxy, fetches the raw
 * cube description and converts it in a fixed order: dimensions, hierarchies, levels, key figures
 * as measures, pruning of empty hierarchies, member properties and finally variables, with later
 * steps looking up entities added by earlier ones. The result is wrapped with a schema whose first
 * table gets one named parameter per variable. The public constructor restores the same state from
 * XML written by Serialize, and every server call registers the cancellation token to cancel the
 * proxy operation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.Internals;
	using System.Linq;

	/// <summary>
	/// A class representing metadata about a SAP BW MDX cube.
	/// The metadata is designed to resemble the OLE DB for OLAP metadata as much as possible, in order to
	/// make the calculated field editor behave somewhat closer to how it used to behave for Microsoft OLE DB
	/// for OLAP data sources.
	/// </summary>
	internal sealed class SapBwMetadata : MdolapMetadata
	{
		/// <summary>
		/// Shared by the static and instance methods; checks of its debug, trace and warning levels
		/// gate the building of log messages.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SapBwMetadata));

		/// <summary>
		/// Name of the element holding the base MDOLAP contents; Serialize writes it and the XML
		/// constructor selects it with format version "1".
		/// </summary>
		private const string MetadataXmlLocalName = "SAPBW";
		/// <summary>
		/// Name of the element written after the SAPBW element, holding one child per variable; the
		/// XML constructor requires it and throws when it is absent.
		/// </summary>
		private const string SapVariablesLocalName = "SapVariables";

		/// <summary>
		/// Cube property key whose value decides IsQuery; Load stores the value upper-cased so that
		/// the ordinal comparison in the XML constructor matches after a round trip.
		/// </summary>
		private const string CubeTypePropertyName = "CUBE_TYPE";

		private const string BexQueryCubeType = "QUERY CUBE";

		/// <summary>
		/// Dimension type codes checked by AddDimensions and AddHierarchies: unknown and structure
		/// types are discarded with a warning, the measure type is skipped silently, and any other
		/// value is kept.
		/// </summary>
		private const int UnknownDimensionType = 0;
		private const int MeasureDimensionType = 2;
		private const int StructureDimensionType = 4;

		/// <summary>
		/// Variables keyed by their unique identifier. AddVariables fills it during a server load,
		/// or the XML constructor fills it, and Serialize writes it in the dictionary's enumeration
		/// order.
		/// </summary>
		private readonly Dictionary<string, SapBwVariableMetadata> variables = new Dictionary<string, SapBwVariableMetadata>();

		/// <summary>
		/// Constructs a new metadata object from an XML represntation of it.
		/// </summary>
		/// <param name="element">The root element of the XML representation.</param>
		public SapBwMetadata(XmlElement element)
		{
			// Restores the base cube contents first, because IsQuery below reads the CUBE_TYPE
			// entry from the cube properties that this call fills.
			this.Deserialize(MetadataXml.SelectMetadataRoot(element,
				SapBwMetadata.MetadataXmlLocalName,
				"1"));

			// Is it a BEx Query Cube
			string cubeType;
			// Ordinal, case-sensitive match; a missing CUBE_TYPE entry leaves IsQuery false.
			this.IsQuery = CubeProperties.TryGetValue(CubeTypePropertyName, out cubeType) &&
			               SapBwMetadata.BexQueryCubeType.Equals(cubeType, StringComparison.Ordinal);

			// Prefers a SapVariables child tagged with FormatVersion 1, as Serialize writes it,
			// and falls back to any SapVariables child without that attribute.
			var variablesElement = (element.SelectSingleNode("SapVariables[@FormatVersion='1']")
			                        ?? element.SelectSingleNode(SapBwMetadata.SapVariablesLocalName)) as XmlElement;

			if (variablesElement == null)
			{
				throw ExceptionHelper.Xml("The XML element SapVariables is missing", Array.Empty<object>());
			}
			
			// Each child node is cast to XmlElement and deserialized; Dictionary.Add throws if two
			// variables share a unique identifier.
			foreach (XmlNode node in variablesElement.ChildNodes)
			{
				var metadata = SapBwVariableMetadata.Deserialize((XmlElement)node);
				this.Variables.Add(metadata.UniqueIdentifier, metadata);
			}
		}

		/// <summary>
		/// Creates an empty metadata object for the static Load, which then fills it through the
		/// instance Load.
		/// </summary>
		private SapBwMetadata(string naturalCubeName)
			: base(naturalCubeName, 0, string.Empty)
		{
		}

		/// <summary>
		/// Gets the dictionary of variables associated with this metadata.
		/// </summary>
		public Dictionary<string,SapBwVariableMetadata> Variables
		{
			get { return this.variables; }
		}

		/// <summary>
		/// Gets a value indicating whether this metadata describes a BEx Query.
		/// </summary>
		public bool IsQuery { get; private set; }

		/// <summary>
		/// Reads cube metadata from a SAP BW data source.
		/// </summary>
		/// <param name="credentials">The credentials for connecting to the source, if specified.</param>
		/// <param name="connectionSettings">The connection settings for the adapter.</param>
		/// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to
		/// receive notice of cancellation. Upon cancellation an OperationCanceledException must be thrown.</param>
		/// <param name="adapterSchema">An immutable Elteno schema matching the metadata contained in the metadata loader.</param>
		/// <returns>An error object, or <c>null</c> if no error occurred.</returns>
		public static DataAdapterMethodError Load(
			AdapterCredentialsValue credentials,
			SapBwConnectionSettings connectionSettings,
			CancellationToken cancellationToken,
			out AdapterDataSchema adapterSchema)
		{
			// Stays null unless debug logging is on, so the success and failure log calls below
			// are skipped otherwise.
			SapBwDebugLogger debugLogger = null;

			adapterSchema = null;
			try
			{
				if (Logger.IsDebugEnabled)
				{
					var message = string.Format(
						CultureInfo.InvariantCulture,
						"Loading metadata and creating immutable schema for cube {0} in catalog {1}",
						connectionSettings.CubeName,
						connectionSettings.DatabaseName);
					debugLogger = new SapBwDebugLogger(Logger, message);
				}

				// Load metadata from SAP BW
				var metadata = new SapBwMetadata(connectionSettings.CubeName);
				DataAdapterMethodError error;
				// Server-side errors come back as an error object rather than an exception and are
				// returned unchanged.
				if (!metadata.Load(credentials, connectionSettings, cancellationToken, out error))
				{
					return error;
				}

				// Create schema and add variables as named parameters
				var schema = metadata.CreateSchema();
				// Every variable becomes a named parameter on the first table of the schema.
				// HasDefault is true only when AddVariables built a default value, so an interval
				// variable with a missing caption, for example, shows as having no default.
				foreach (var variable in metadata.Variables.Values)
				{
					schema.Tables[0].NamedParameters.Add(
						new MutableDataTableNamedParameter(variable.UniqueIdentifier, variable.DataType, null)
					{
						IsRequired = variable.IsRequired,
						HasDefault = (variable.DefaultValue != null)
					});
				}

				// Update collections owned by this object
				adapterSchema = new AdapterDataSchema(schema.AsImmutable(), metadata);

				if (debugLogger != null)
				{
					debugLogger.LogSuccess(Logger);
				}

				return null;
			}
			catch (DataAdapterMethodException exc)
			{
				// Adapter method exceptions already carry a prepared error, which is returned as
				// is.
				return exc.Error;
			}
			catch (OperationCanceledException)
			{
				// Cancellation is rethrown so that callers see it instead of a generic error
				// object.
				throw;
			}
			catch (Exception exc)
			{
				// Any other failure is logged and turned into an unknown external error carrying
				// the exception message. This includes the IOException that AddVariables throws
				// for a variable without a reference hierarchy, and a FormatException from parsing
				// a numeric default.
				if (debugLogger != null)
				{
					debugLogger.LogFailure(Logger, exc);
				}
				Logger.Error(string.Format(CultureInfo.CurrentCulture, Mdolap.Properties.Resources.ErrorMessageFormat_MetadataLoader_Load, connectionSettings.CubeName, connectionSettings.DatabaseName), exc);

				return DataAdapterMethodError.CreateUnknownExternalError(exc.Message);
			}
		}

		/// <summary>
		/// Writes the contents of this object as an XML string containing a
		/// root element named SAPBW and two subelements, MDOLAP and SapVariables.
		/// </summary>
		/// <param name="writer">The XmlWriter used to write this metadata object.</param>
		public override void WriteToXmlCore(XmlWriter writer)
		{
			// Uses format version 1 for the variables element, the version the XML constructor
			// looks for first.
			this.Serialize(writer, new MdolapMetadataSerializer1(writer, Logger), "1");
		}

		/// <summary>
		/// Create an MDX translation environment to which MDX expressions will be sent.
		/// </summary>
		/// <returns>The MDX translation environment.</returns>
		public override MdxTranslationEnvironment CreateMdxTranslationEnvironment()
		{
			// The length cap is a guard against stack space overflow trouble
			return new SapBwMdxTranslationEnvironment(this, Settings.Default.MdxExpressionTreeDepthLimit);
		}
		
		/// <summary>
		/// Only consulted by AddHierarchies when the owning dimension has neither a SAP BW
		/// dimension name nor an info-object name. The comparison is case-insensitive through
		/// ToUpperInvariant, so "[0calday]" matches. The brackets are part of the match, so
		/// "0CALDAY" without them does not.
		/// </summary>
		private static bool IsPredefinedTimeCharacteristic(string escapedName) {
			switch (escapedName.ToUpperInvariant()) {
				case "[0CALDAY]":
				case "[0CALMONTH]":
				case "[0FISCPER3]":
				case "[0FISCYEAR]":
				case "[0WEEKDAY1]":
				case "[0CALMONTH2]":
				case "[0CALQUART1]":
				case "[0FISCVARNT]":
				case "[0HALFYEAR1]":
				case "[0CALQUARTER]":
				case "[0CALWEEK]":
				case "[0CALYEAR]":
				case "[0FISCPER]":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Convert an ADO data type to a Elteno DataValueType
		/// </summary>
		/// <param name="adoDataType">ADO data type.</param>
		/// <returns>A value of the enum DataValueType.</returns>
		private static DataValueType ConvertAdoToDataValueType(int adoDataType)
		{
			// Unlisted codes fall through to String after the switch, so an unknown type is
			// treated like the explicit string group; code 12 and the group 5, 14, 131 both yield
			// Double.
			switch (adoDataType)
			{
				case 12:
					return DataValueType.Double;

				case 8:
				case 9:
				case 10:
				case 13:
				case 72:
				case 129:
				case 130:
				case 132:
				case 136:
					return DataValueType.String;

				case 2:
				case 3:
				case 16:
				case 17:
				case 18:
				case 19:
					return DataValueType.Int;

				case 4:
					return DataValueType.Float;

				case 5:
				case 14:
				case 131:
					return DataValueType.Double;

				case 6:
					return DataValueType.Decimal;

				case 11:
					return DataValueType.Bool;

				case 20:
				case 21:
					return DataValueType.Long;

				case 128:
					return DataValueType.Binary;

				case 133:
					return DataValueType.Date;

				case 134:
					return DataValueType.Time;

				case 7:
				case 135:
					return DataValueType.DateTime;
			}

			return DataValueType.String;
		}

		/// <summary>
		/// Determines if a hierarchy has an All level.
		/// </summary>
		/// <param name="credentials">Credentials for the adapter.</param>
		/// <param name="connectionSettings">The connection settings for the adapter.</param>
		/// <param name="hierarchyUniqueName">Unique name of hierarchy.</param>
		/// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to
		/// receive notice of cancellation. Upon cancellation an OperationCanceledException must be thrown.</param>
		/// <param name="allMember">When this function returns without error, contains the unique name of the all member, if any.</param>
		/// <returns>An error object, or <c>null</c> if no error occurred.</returns>
		private static DataAdapterMethodError HasAllLevel(AdapterCredentialsValue credentials, SapBwConnectionSettings connectionSettings, string hierarchyUniqueName, CancellationToken cancellationToken, out string allMember)
		{
			// Null on return means no all member was found; AddLevels relies on that to decide
			// whether level 0 is skipped.
			allMember = null;
			var catalogName = connectionSettings.DatabaseName;
			var cubeName = connectionSettings.CubeName;
			
			SapBwClientOperationProxy clientProxy;
			DataAdapterMethodError error;
			// A failure to acquire the proxy returns before the try block, so ReturnClientProxy
			// runs only for a proxy that was actually acquired.
			if (!SapBwClientManager.AcquireClientProxy(connectionSettings, credentials, out clientProxy, out error))
			{
				return error;
			}

			try
			{
				// While the call runs, cancelling the token asks the proxy to cancel. The
				// registration is disposed before the proxy goes back to the pool in the finally
				// block.
				using (cancellationToken.Register(() => clientProxy.CancelOperation()))
				{
					bool hierarchyDetermineAllMemberCancelled;
					if (!clientProxy.DetermineHierarchyAllMember(connectionSettings, credentials, catalogName, cubeName, hierarchyUniqueName, out allMember, out hierarchyDetermineAllMemberCancelled, out error))
					{
						return error;
					}

					// A cancelled server operation reports through a flag rather than an error, so
					// it is converted here into an OperationCanceledException.
					if (hierarchyDetermineAllMemberCancelled)
					{
						throw new OperationCanceledException("Checking if hierarchy has an all level was canceled");
					}
				}
			}
			finally
			{
				SapBwClientManager.ReturnClientProxy(clientProxy);
			}
			return null;
		}

		private bool Load(AdapterCredentialsValue credentials, SapBwConnectionSettings connectionSettings, CancellationToken cancellationToken, out DataAdapterMethodError error)
		{
			var catalogName = connectionSettings.DatabaseName;
			var cubeName = connectionSettings.CubeName;
			
			SapBwClientOperationProxy clientProxy;
			if (!SapBwClientManager.AcquireClientProxy(connectionSettings, credentials, out clientProxy, out error))
			{
				return false;
			}

			// The extensions setting is cast to the enum and passed through to the proxy with the
			// load request.
			var metadataExtensions = (MetadataExtensionsEnum)Settings.Default.MetadataExtensions;
			CubeMetadata loadedMetadata;
			// Same pattern as HasAllLevel: the proxy is returned even when LoadMetadata fails or
			// the cancellation exception is thrown.
			try
			{
				using (cancellationToken.Register(() => clientProxy.CancelOperation()))
				{
					bool operationCanceled;
					if (!clientProxy.LoadMetadata(connectionSettings, credentials, metadataExtensions, catalogName, cubeName, out loadedMetadata, out operationCanceled, out error))
					{
						return false;
					}

					if (operationCanceled)
					{
						throw new OperationCanceledException("Load metadata was canceled");
					}
				}
			}
			finally
			{
				SapBwClientManager.ReturnClientProxy(clientProxy);
			}

			// The cube type is compared and stored upper-cased, so a server value in any casing
			// sets IsQuery and passes the XML constructor's ordinal check after a round trip.
			this.IsQuery = loadedMetadata.CubeType.ToUpperInvariant().Equals(
				SapBwMetadata.BexQueryCubeType, StringComparison.Ordinal);
			this.Description = loadedMetadata.Description;
			this.CubeProperties["CATALOG_NAME"] = loadedMetadata.CatalogName;
			this.CubeProperties["CUBE_NAME"] = loadedMetadata.CubeName;
			this.CubeProperties[CubeTypePropertyName] = loadedMetadata.CubeType.ToUpperInvariant();
			this.CubeProperties["CREATED_ON"] = loadedMetadata.CreatedTime;
			this.CubeProperties["LAST_SCHEMA_UPDATE"] = loadedMetadata.SchemaModificationTime;
			this.CubeProperties["SCHEMA_UPDATED_BY"] = loadedMetadata.SchemaModificationUser;
			this.CubeProperties["LAST_DATA_UPDATE"] = loadedMetadata.DataModificationTime;
			this.CubeProperties["DATA_UPDATED_BY"] = loadedMetadata.DataModificationUser;
			this.CubeProperties["DESCRIPTION"] = loadedMetadata.Description;

			// Add dimensions
			this.AddDimensions(loadedMetadata.Dimensions, catalogName, cubeName);

			// Add hierarchies
			this.AddHierarchies(loadedMetadata.Hierarchies, catalogName, cubeName);

			// Add levels
			if (!this.AddLevels(credentials, connectionSettings, loadedMetadata.Levels, catalogName, cubeName, cancellationToken, out error))
			{
				// An error from an all-member query in AddLevels ends the load; entities added so
				// far stay on this object, which the static Load then does not use.
				return false;
			}

			// Add KeyFigures
			this.AddKeyFigures(loadedMetadata.KeyFigures, catalogName, cubeName);

			// Runs after all levels are added, since it counts levels per hierarchy. It runs
			// before member properties and variables, so properties whose hierarchy was removed
			// here are discarded, and variables that refer to such a hierarchy fall back to
			// cardinality 0. For the same lookup reasons, dimensions must precede hierarchies and
			// hierarchies must precede levels.
			this.MixAndMatchEntities();

			// Add DimensionProperties
			this.AddDimensionProperties(loadedMetadata.DimensionProperties, catalogName, cubeName);

			// Add Variables
			this.AddVariables(loadedMetadata.Variables);

			// The level count is summed over the remaining hierarchies, so levels skipped in
			// AddLevels or belonging to removed hierarchies are not counted.
			if (Logger.IsDebugEnabled)
			{
				string logMessage = string.Format(
					CultureInfo.InvariantCulture,
					"Loading metadata for cube '{0}' from catalog '{1}' succeeded with the following items:\r\n"
					+ "* {2} dimensions.\r\n"
					+ "* {3} hierarchies.\r\n"
					+ "* {4} levels.\r\n"
					+ "* {5} measures.\r\n"
					+ "* {6} variables.\r\n"
					+ "* {7} member properties",
					cubeName,
					catalogName,
					this.Dimensions.Count(),
					this.Hierarchies.Count(),
					this.Hierarchies.Sum(h => h.Levels.Count),
					this.Measures.Count(),
					this.Variables.Count,
					this.MemberProperties.Count());

				Logger.Debug(logMessage);
			}

			return true;
		}
		
		private void AddVariables(IEnumerable<VariableMetadata> loadedVariables)
		{
			foreach (var variable in loadedVariables)
			{
				// Variable data types are mapped with the same table as key figures; kind, entry
				// type and selection type are plain casts of the loaded integers.
				var parameterValueType = ConvertAdoToDataValueType(variable.DataType);
				var kind = (VariableType)variable.VariableType;
				var entryType = (VariableEntryType)variable.EntryType;
				var selectionType = (VariableSelectionType)variable.VariableSelectionType;
				// After this downgrade the default-value branches below never see Complex, and
				// such variables get no default.
				if (selectionType == VariableSelectionType.Complex)
				{
					// There is no direct corresponding type in Elteno
					selectionType = VariableSelectionType.MultiValue;
				}

				// A variable without a reference hierarchy aborts the whole load: the IOException
				// reaches the generic catch in the static Load and becomes an unknown external
				// error. The message names the variable by its caption, or by its name when the
				// caption is blank.
				if (string.IsNullOrWhiteSpace(variable.ReferenceHierarchy))
				{
					var errorMessage = string.Format(
						CultureInfo.CurrentCulture,
						Resources.EmptyReferenceHierarchyForVariableError,
						string.IsNullOrWhiteSpace(variable.Caption) ? variable.Name : variable.Caption);
					if (Logger.IsErrorEnabled)
					{
						Logger.Error("Unsupported BEx query. Variable " + variable.Name + ":" + errorMessage);
					}

					throw new IOException(errorMessage);
				}

				// Lookup number of values
				int hierarchyCardinality;
				String cardinalityString;
				// Reads the HIERARCHY_CARDINALITY property that AddHierarchies stored as an
				// invariant integer string, so "250" gives 250. A missing hierarchy, a missing
				// property or an unparsable value all give 0.
				var refHierarchy = this.LookUpHierarchy(variable.ReferenceHierarchy) as MdolapHierarchyMetadata;
				if (refHierarchy == null
					|| !refHierarchy.ExtendedProperties.TryGetValue("HIERARCHY_CARDINALITY", out cardinalityString)
					|| !int.TryParse(cardinalityString, NumberStyles.Integer, CultureInfo.InvariantCulture, out hierarchyCardinality))
				{
					// Default to hierarchy with unlimited values.
					hierarchyCardinality = 0;
				}

				var defaultValueMin = variable.DefaultValueMin;
				var defaultValueMinCaption = variable.DefaultValueMinCaption;
				var defaultValueMax = variable.DefaultValueMax;
				var defaultValueMaxCaption = variable.DefaultValueMaxCaption;
				VariableValue defaultValue = null;

				// Only three shapes get a default: a single string member with a caption, a single
				// number, and a string interval whose bounds and captions are all present. Every
				// other combination, including any MultiValue variable, leaves the default null.
				if ((selectionType == VariableSelectionType.OneValue)
				    && (parameterValueType == DataValueType.String)
				    && (!String.IsNullOrEmpty(defaultValueMin)))
				{
					// A member default without a caption is dropped with a warning instead of
					// being created with an empty caption.
					if (string.IsNullOrEmpty(defaultValueMinCaption))
					{
						if (Logger.IsWarnEnabled)
						{
							Logger.Warn("The caption for default value (" + defaultValueMin +
								") is missing for variable " + variable.Name);
						}
					}
					else
					{
						defaultValue = new MemberVariableValue(defaultValueMin, defaultValueMinCaption);
					}
					
				}
				else if ((selectionType == VariableSelectionType.OneValue)
				         && (parameterValueType == DataValueType.Double)
				         && (!String.IsNullOrEmpty(defaultValueMin)))
				{
					// Parsed with the invariant culture, so "1.5" yields 1.5 regardless of the
					// machine locale; a value that fails to parse throws and fails the load.
					defaultValue = new NumericVariableValue(Double.Parse(defaultValueMin, CultureInfo.InvariantCulture));
				}
				else if ((selectionType == VariableSelectionType.Interval)
				         && (parameterValueType == DataValueType.String)
				         && (!String.IsNullOrEmpty(defaultValueMin))
				         && (!String.IsNullOrEmpty(defaultValueMax)))
				{
					// If either caption is missing, both bounds are dropped and a warning is
					// logged for each missing caption.
					if ((string.IsNullOrEmpty(defaultValueMinCaption) || string.IsNullOrEmpty(defaultValueMaxCaption)))
					{
						if (Logger.IsWarnEnabled)
						{
							if (string.IsNullOrEmpty(defaultValueMinCaption))
							{
								Logger.Warn("The caption for lower default value (" + defaultValueMin +
									") is missing for variable " + variable.Name);
							}

							if (string.IsNullOrEmpty(defaultValueMaxCaption))
							{
								Logger.Warn("The caption for higher default value (" + defaultValueMax +
									") is missing for variable " + variable.Name);
							}
						}
					}
					else
					{
						defaultValue = new IntervalMemberVariableValue(
							new MemberVariableValue(defaultValueMin, defaultValueMinCaption),
							new MemberVariableValue(defaultValueMax, defaultValueMaxCaption));
					}
				}

				var metadataVariable = new SapBwVariableMetadata(
					variable.Name,
					variable.OrdinalNumber,
					parameterValueType,
					kind,
					selectionType,
					entryType,
					variable.Caption,
					variable.ReferenceDimension,
					variable.ReferenceHierarchy,
					defaultValue,
					hierarchyCardinality);

				// entity labels
				metadataVariable.ExtendedProperties.Add("EltenoCubeEntityType", "Variable");

				// Goes through AddVariable, so a second variable with the same unique identifier
				// throws.
				this.AddVariable(metadataVariable);
			}
		}

		private void AddDimensionProperties(
			IEnumerable<DimensionPropertyMetadata> loadedProperties,
			string catalogName,
			string cubeName)
		{
			foreach (var property in loadedProperties)
			{
				// For the metadata object, the caption falls back to the name, or to an empty
				// string; the PROPERTY_CAPTION extended property below still receives the raw
				// caption.
				var caption = property.Caption;
				if (string.IsNullOrWhiteSpace(caption))
				{
					caption = property.Name ?? string.Empty;
				}

				// A property is kept only when its owning dimension, hierarchy and level are all
				// present. The checks run in that order, and the first failure logs an error and
				// discards the property. Hierarchies removed as empty by MixAndMatchEntities fail
				// the second check.
				var dimension = this.LookUpDimension(property.OwnerDimension);
				if (dimension == null)
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.ErrorFormat(
							CultureInfo.InvariantCulture,
							"The dimension '{0} for member property '{1}' ({2}) is not present in the metadata. Discarding the property.",
							property.OwnerDimension,
							property.Caption,
							property.Name);
					}
				}
				else if (!(this.LookUpHierarchy(property.OwnerHierarchy) is MdolapHierarchyMetadata))
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.ErrorFormat(
							CultureInfo.InvariantCulture,
							"The hierarchy '{0} for member property '{1}' ({2}) is not present in the metadata. Discarding the property.",
							property.OwnerHierarchy,
							property.Caption,
							property.Name);
					}
				}
				else if (this.LookUpLevel(property.OwnerLevel) == null)
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.ErrorFormat(
							CultureInfo.InvariantCulture,
							"The level '{0} for member property '{1}' ({2}) is not present in the metadata. Discarding the property.",
							property.OwnerLevel,
							property.Caption,
							property.Name);
					}
				}
				else
				{
					// The unique name is the dimension identifier, a dot, then the MDX-safe form
					// of the property name, so two properties of one dimension with the same name
					// get the same unique name.
					var uniqueName = dimension.UniqueIdentifier + "." + MdolapUtilityMethods.MakeMdxSafeName(property.Name);
					var dataType = ConvertAdoToDataValueType(property.DataType);

					var metadataProperty = 
						new MdolapMemberPropertyMetadata(
							uniqueName,
							property.Name,
							caption,
							dataType,
							property.OwnerDimension,
							property.OwnerHierarchy,
							property.OwnerLevel
						);

					var properties = metadataProperty.ExtendedProperties;
					properties.Add("PROPERTY_TYPE", "1");
					properties.Add("CATALOG_NAME", catalogName);
					properties.Add("CUBE_NAME", cubeName);
					properties.Add("DIMENSION_UNIQUE_NAME", property.OwnerDimension);
					properties.Add("HIERARCHY_UNIQUE_NAME", property.OwnerHierarchy);
					properties.Add("LEVEL_UNIQUE_NAME", property.OwnerLevel);
					properties.Add("PROPERTY_NAME", property.Name);
					properties.Add("PROPERTY_CAPTION", property.Caption);
					properties.Add("ABAP_DATA_TYPE", property.AbapDataType);
					properties.Add("DATA_TYPE", property.DataType.ToString(CultureInfo.InvariantCulture));
					properties.Add("CHARACTER_MAXIMUM_LENGTH", property.MaxLength.ToString(CultureInfo.InvariantCulture));
					properties.Add("CHARACTER_OCTET_LENGTH", property.MaxOctetLength.ToString(CultureInfo.InvariantCulture));
					properties.Add("NUMERIC_PRECISION", property.NumericPrecision.ToString(CultureInfo.InvariantCulture));
					properties.Add("NUMERIC_SCALE", property.NumericScale.ToString(CultureInfo.InvariantCulture));
					properties.Add("DESCRIPTION", property.Description);

					this.AddDimensionProperty(metadataProperty);
				}
			}
		}

		private void AddKeyFigures(
			IEnumerable<KeyFigureMetadata> loadedKeyFigures,
			string catalogName,
			string cubeName)
		{
			foreach (var keyFigure in loadedKeyFigures)
			{
				// Every key figure becomes a regular measure that allows calculations, with its
				// data type mapped through ConvertAdoToDataValueType.
				var measure = new MdolapMeasureMetadata(
					keyFigure.UniqueName,
					keyFigure.Caption,
					keyFigure.Description,
					MeasureType.Regular,
					true /* calculationsAllowed */)
				{
					DataType = ConvertAdoToDataValueType(keyFigure.DataType)
				};

				var properties = measure.ExtendedProperties;
				properties.Add("DisplayFolder", properties.GetStringValue("DISPLAY_FOLDER", string.Empty));
				properties.Add("EltenoCubeEntityType", "Measure");
				properties.Add("CATALOG_NAME", catalogName);
				properties.Add("CUBE_NAME", cubeName);
				properties.Add("MEASURE_NAME", keyFigure.Name);
				properties.Add("MEASURE_UNIQUE_NAME", keyFigure.UniqueName);
				properties.Add("MEASURE_CAPTION", keyFigure.Caption);
				properties.Add("MEASURE_AGGREGATOR", keyFigure.AggregationOperator.ToString(CultureInfo.InvariantCulture));
				properties.Add("ABAP_DATA_TYPE", keyFigure.AbapDataType);
				properties.Add("DATA_TYPE", keyFigure.DataType.ToString(CultureInfo.InvariantCulture));
				properties.Add("NUMERIC_PRECISION", keyFigure.NumericPrecision.ToString(CultureInfo.InvariantCulture));
				properties.Add("NUMERIC_SCALE", keyFigure.NumericScale.ToString(CultureInfo.InvariantCulture));
				properties.Add("MEASURE_UNITS", keyFigure.Unit);
				properties.Add("DESCRIPTION", keyFigure.Description);

				this.AddMeasure(measure);
			}
		}

		private void AddDimensions(IEnumerable<DimensionMetadata> loadedDimensions, string catalogName, string cubeName)
		{
			foreach (var loadedDimension in loadedDimensions)
			{
				// Unknown and structure dimensions are discarded with a warning. The measure
				// dimension is skipped silently, since key figures are added separately as
				// measures. Every other type becomes a dimension.
				switch (loadedDimension.DimensionType)
				{
					case UnknownDimensionType:
					case StructureDimensionType:
						if (Logger.IsWarnEnabled)
						{
							Logger.Warn(string.Format(
								CultureInfo.InvariantCulture,
								"Dimension type {0} for dimension {1}. Discarding dimension.",
								loadedDimension.DimensionType,
								loadedDimension.UniqueName));
						}
						break;
					case MeasureDimensionType:
						// OLE DB for OLAP cube
						break;
					default:
						var dimension = new MdolapDimensionMetadata(
							loadedDimension.UniqueName,
							loadedDimension.Caption,
							loadedDimension.Description);

						var properties = dimension.ExtendedProperties;
						// Null SAP BW names are stored as empty strings; AddHierarchies reads
						// these two entries to build the display folder.
						properties.Add("SAPBW_DIMENSION_NAME", loadedDimension.SapBwDimensionName ?? string.Empty);
						properties.Add("SAPBW_DIMENSION_INFOOBJECT", loadedDimension.SapBwDimensionInfoObjectName ?? string.Empty);
						properties.Add("EltenoCubeEntityType", "Dimension");
						properties.Add("CATALOG_NAME", catalogName);
						properties.Add("CUBE_NAME", cubeName);
						properties.Add("DIMENSION_NAME", loadedDimension.Name);
						properties.Add("DIMENSION_UNIQUE_NAME", loadedDimension.UniqueName);
						properties.Add("DIMENSION_CAPTION", loadedDimension.Caption);
						properties.Add("DIMENSION_ORDINAL", loadedDimension.OrdinalNumber.ToString(CultureInfo.InvariantCulture));
						properties.Add("DIMENSION_TYPE", loadedDimension.DimensionType.ToString(CultureInfo.InvariantCulture));
						properties.Add("DIMENSION_CARDINALITY", loadedDimension.Cardinality.ToString(CultureInfo.InvariantCulture));
						properties.Add("DEFAULT_HIERARCHY", loadedDimension.DefaultHierarchy);
						properties.Add("DESCRIPTION", loadedDimension.Description);

						this.AddDimension(dimension);
						break;
				}
			}
		}

		private void AddHierarchies(IEnumerable<HierarchyMetadata> loadedHierarchies, string catalogName, string cubeName)
		{
			foreach (var loadedHierarchy in loadedHierarchies)
			{
				// Uses the same type filter as AddDimensions, so a hierarchy of a discarded
				// dimension type is dropped here too.
				switch (loadedHierarchy.DimensionType)
				{
					case UnknownDimensionType:
					case StructureDimensionType:
						if (Logger.IsWarnEnabled)
						{
							Logger.Warn(string.Format(
								CultureInfo.InvariantCulture,
								"Dimension type {0} for hierarchy {1}. Discarding hierarchy.",
								loadedHierarchy.DimensionType,
								loadedHierarchy.UniqueName));
						}
						break;
					case MeasureDimensionType:
						// OLE DB for OLAP cube
						break;
					default:
						// Dimensions must already be added. A hierarchy whose owner is missing is
						// skipped by continue, which moves to the next loaded hierarchy.
						var owningDimension = this.LookUpDimension(loadedHierarchy.OwnerDimension);
						if (owningDimension == null)
						{
							if (Logger.IsWarnEnabled)
							{
								Logger.Warn(string.Format(
									CultureInfo.InvariantCulture,
									"Dimension {0} not found while loading hierarchy {1}. Discarding hierarchy.",
									loadedHierarchy.OwnerDimension,
									loadedHierarchy.UniqueName));
							}
							continue;
						}

						var allMember = loadedHierarchy.AllMember;
						// The object falls back to the default member when no all member is
						// reported. The ALL_MEMBER extended property below keeps the raw value,
						// and that property is what AddLevels inspects.
						if (string.IsNullOrEmpty(allMember))
						{
							allMember = loadedHierarchy.DefaultMember;
						}

						// Every hierarchy starts as an attribute hierarchy; MixAndMatchEntities
						// promotes those with two or more levels to user hierarchies.
						var hierarchy = new MdolapHierarchyMetadata(
							loadedHierarchy.UniqueName,
							loadedHierarchy.Caption,
							loadedHierarchy.Description,
							// assume all hierarchies allow calculations (no information available in SapBw metadata)
							true /* calculationsAllowed */)
						{
							HierarchyType = AdomdHierarchyOrigin.AttributeHierarchy,
							DefaultMember = loadedHierarchy.DefaultMember,
							AllMember = allMember,
						};

						// Use owning dimension name or info-object name as display folder
						var sb = new StringBuilder();
						// The display folder prefers the SAP BW dimension name, then the
						// info-object name. For a name "D1 " and a caption "Sales", the folder is
						// "D1", a U+00AD character, then "Sales"; a blank caption is replaced by
						// the dimension's unique identifier.
						var sapBwDimensionName = owningDimension.ExtendedProperties.GetStringValue("SAPBW_DIMENSION_NAME", null);
						if (string.IsNullOrWhiteSpace(sapBwDimensionName))
						{
							sapBwDimensionName = owningDimension.ExtendedProperties.GetStringValue("SAPBW_DIMENSION_INFOOBJECT", string.Empty);
						}

						if (!string.IsNullOrWhiteSpace(sapBwDimensionName))
						{
							sb.Append(sapBwDimensionName.Trim()).Append('\u00AD');
							sb.Append(string.IsNullOrWhiteSpace(owningDimension.Caption)
								? owningDimension.UniqueIdentifier
								: owningDimension.Caption);
						}
						else if (IsPredefinedTimeCharacteristic(loadedHierarchy.UniqueName))
						{
							// When no SAP BW name is available, hierarchies of the listed time
							// characteristics share one resource-defined folder name.
							sb.Append(Resources.SapBwTimeDimensionName);
						}
						else
						{
							// Otherwise the folder is just the caption, or the unique identifier
							// when the caption is blank.
							sb.Append(string.IsNullOrWhiteSpace(owningDimension.Caption)
								? owningDimension.UniqueIdentifier
								: owningDimension.Caption);
						}

						var properties = hierarchy.ExtendedProperties;
						properties.Add("DisplayFolder", sb.ToString());
						properties.Add("EltenoCubeEntityType", "Hierarchy");
						properties.Add("CATALOG_NAME", catalogName);
						properties.Add("CUBE_NAME", cubeName);
						properties.Add("DIMENSION_UNIQUE_NAME", loadedHierarchy.OwnerDimension);
						properties.Add("HIERARCHY_NAME", loadedHierarchy.Name);
						properties.Add("HIERARCHY_UNIQUE_NAME", loadedHierarchy.UniqueName);
						properties.Add("HIERARCHY_CAPTION", loadedHierarchy.Caption);
						properties.Add("DIMENSION_TYPE", loadedHierarchy.DimensionType.ToString(CultureInfo.InvariantCulture));
						properties.Add("HIERARCHY_CARDINALITY", loadedHierarchy.Cardinality.ToString(CultureInfo.InvariantCulture));
						properties.Add("DEFAULT_MEMBER", loadedHierarchy.DefaultMember);
						properties.Add("ALL_MEMBER", loadedHierarchy.AllMember);
						properties.Add("DESCRIPTION", loadedHierarchy.Description);

						// The hierarchy is linked both to its dimension and to this metadata;
						// MixAndMatchEntities undoes both links for empty hierarchies.
						owningDimension.Add(hierarchy);

						this.AddHierarchy(hierarchy);
						break;
				}
			}
		}

		private bool AddLevels(AdapterCredentialsValue credentials, SapBwConnectionSettings connectionSettings, LevelMetadata[] loadedLevels, string catalogName, string cubeName, CancellationToken cancellationToken, out DataAdapterMethodError error)
		{
			// Total number of loaded levels across all hierarchies, not per hierarchy; when it is
			// exactly 1, the level-0 check below never skips a level.
			var levelCount = loadedLevels.Length;
			foreach (var loadedLevel in loadedLevels)
			{
				// Workaround for KeyFigures
				var levelName = loadedLevel.Name;
				// Levels with these exact names are ignored, matched case-sensitively.
				if (levelName.Equals("Key Figures", StringComparison.Ordinal)
					|| levelName.Equals("Struct.", StringComparison.Ordinal))
				{
					if (Logger.IsWarnEnabled)
					{
						Logger.WarnFormat("Ignoring level with name {0}", levelName);
					}
					continue;
				}

				// Hierarchies must already be added; a level whose hierarchy was discarded is
				// skipped with a warning.
				var hierarchy = this.LookUpHierarchy(loadedLevel.OwnerHierarchy) as MdolapHierarchyMetadata;
				if (hierarchy == null)
				{
					if (Logger.IsWarnEnabled)
					{
						Logger.WarnFormat(
							"Hierarchy {0} not found while loading level {1}.",
							loadedLevel.OwnerHierarchy,
							loadedLevel.UniqueName);
					}
					continue;
				}

				var levelNumber = loadedLevel.LevelNumber;

				// Maybe skip re-adding all levels. The new column is already present in the metadata by being part of a hierarchy.
				if (loadedLevel.LevelType == 1 && levelCount != 1 && levelNumber == 0)
				{
					// For a level 0 of type 1, the AlgoLevel0 setting decides whether the level is
					// left out. When addAsNewLevel ends up true the level is skipped; when it is
					// false the level is added like any other.
					var algoLevel0 = Settings.Default.AlgoLevel0;
					
					bool addAsNewLevel;

					switch (algoLevel0)
					{
						case 0: // Always skip
							addAsNewLevel = true;
							break;
						case 1: // Always add
							addAsNewLevel = false;
							break;
						case 2: // Automatic.
							// Automatic mode first checks the stored ALL_MEMBER value: "[H].[ALL]"
							// ends with ".[ALL]" in any casing and skips the level without a
							// server call. Otherwise the server is asked, and the level is skipped
							// only if it reports an all member.
							string allMember = hierarchy.ExtendedProperties.GetStringValue("ALL_MEMBER", string.Empty);
							addAsNewLevel = allMember.EndsWith(".[ALL]", StringComparison.OrdinalIgnoreCase);
							if (!addAsNewLevel) {
								error = HasAllLevel(credentials, connectionSettings, loadedLevel.OwnerHierarchy, cancellationToken, out allMember);
								// A server error stops the adding of levels and is passed up
								// through the out parameter; levels already added remain.
								if (error != null) {
									return false;
								}
								addAsNewLevel = allMember != null;
							}
							break;
						default:
							// Any setting value other than 0, 1 or 2 uses the suffix check alone
							// and never queries the server.
							addAsNewLevel = hierarchy.ExtendedProperties.GetStringValue("ALL_MEMBER", string.Empty)
								.EndsWith(".[ALL]", StringComparison.OrdinalIgnoreCase);
							break;
					}

					if (addAsNewLevel)
					{
						continue;
					}
				}

				// The level number is cast to int for the level object, while LEVEL_NUMBER below
				// is written from the loaded value.
				var level = new MdolapLevelMetadata(
					loadedLevel.UniqueName,
					(int) levelNumber,
					loadedLevel.Caption);

				var properties = level.ExtendedProperties;
				properties.Add("CATALOG_NAME", catalogName);
				properties.Add("CUBE_NAME", cubeName);
				properties.Add("DIMENSION_UNIQUE_NAME", loadedLevel.OwnerDimension);
				properties.Add("HIERARCHY_UNIQUE_NAME", loadedLevel.OwnerHierarchy);
				properties.Add("LEVEL_NAME", loadedLevel.Name);
				properties.Add("LEVEL_UNIQUE_NAME", loadedLevel.UniqueName);
				properties.Add("LEVEL_CAPTION", loadedLevel.Caption);
				properties.Add("LEVEL_NUMBER", loadedLevel.LevelNumber.ToString(CultureInfo.InvariantCulture));
				properties.Add("LEVEL_CARDINALITY", loadedLevel.Cardinality.ToString(CultureInfo.InvariantCulture));
				properties.Add("LEVEL_TYPE", loadedLevel.LevelType.ToString(CultureInfo.InvariantCulture));
				properties.Add("DESCRIPTION", loadedLevel.Description);

				// The trace dump runs before the entity type and display folder are added, so it
				// shows only the server-derived properties.
				if (Logger.IsTraceEnabled())
				{
					MdolapDebugHelper.TracePropertyCollection(Logger, 4, "Level: " + loadedLevel.UniqueName, properties);
				}

				properties.Add("EltenoCubeEntityType", "Level");

				// Levels inherit the display folder that AddHierarchies computed for their
				// hierarchy.
				var displayFolder = hierarchy.ExtendedProperties.GetStringValue("DisplayFolder", string.Empty);
				properties.Add("DisplayFolder", displayFolder);
				
				// Added to the hierarchy as well as to the metadata; MixAndMatchEntities later
				// uses the hierarchy's level count.
				hierarchy.Add(level);
				this.AddLevel(level);

				// The attribute hierarchy unique name is hierarchy unique name
				level.AttributeHierarchyUniqueName = loadedLevel.OwnerHierarchy;
			}
			// Reached only when every loaded level was processed without a server error.
			error = null;
			return true;
		}

		private void AddVariable(SapBwVariableMetadata variable)
		{
			// Dictionary.Add throws ArgumentException on a duplicate unique identifier.
			variables.Add(variable.UniqueIdentifier, variable);
		}

		private void MixAndMatchEntities()
		{
			// Classifies hierarchies by level count: those with none are collected for removal,
			// those with one stay attribute hierarchies, and those with two or more become user
			// hierarchies.
			var emptyHierarchies = new List<MdolapHierarchyMetadata>();

			foreach (var hierarchy in this.Hierarchies)
			{
				var levelCount = hierarchy.Levels.Count;
				switch (levelCount)
				{
					case 0:
						emptyHierarchies.Add(hierarchy);
						continue;
					case 1:
						continue;
					default:
						hierarchy.HierarchyType = AdomdHierarchyOrigin.UserHierarchy;
						break;
				}
			}

			// The summary warning is logged even when no hierarchy is empty.
			if (Logger.IsWarnEnabled)
			{
				Logger.WarnFormat("Found {0} empty hierarchies", emptyHierarchies.Count);

				foreach (var emptyHierarchy in emptyHierarchies)
				{
					Logger.WarnFormat("\tEmpty hierarchy {0}", emptyHierarchy.Caption);
				}
			}

			// Removal happens after the loop, so the loop never removes from the collection it is
			// walking. Each empty hierarchy is unlinked from its parent dimension and from this
			// metadata.
			emptyHierarchies.ForEach(hierarchy =>
			{
				hierarchy.ParentDimension.Remove(hierarchy);
				this.Remove(hierarchy);
			});
		}

		private void Serialize(XmlWriter writer, MdolapMetadataSerializer serializer, string variablesFormatVersion)
		{
			// The SAPBW element is closed before SapVariables is opened, so the two are written as
			// siblings inside the writer's current element. The XML constructor looks for
			// SapVariables among the children of the element it receives.
			writer.WriteStartElement(SapBwMetadata.MetadataXmlLocalName);
			serializer.WriteInternalVersionNumber();
			serializer.SerializeMetadataContents(this);
			writer.WriteEndElement();
			writer.WriteStartElement(SapBwMetadata.SapVariablesLocalName);
			// A null or empty version omits the attribute, which the XML constructor still accepts
			// through its fallback lookup.
			if (!string.IsNullOrEmpty(variablesFormatVersion))
			{
				writer.WriteAttributeString("FormatVersion", variablesFormatVersion);
			}

			foreach (var variableMetadata in this.variables.Values)
			{
				variableMetadata.WriteToXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
