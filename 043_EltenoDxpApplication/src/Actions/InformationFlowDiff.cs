/*
 * Compares the column origins recorded when an analysis was signed with those it uses now, and
 * turns the result into display grids of status-tagged nodes. A DataVisitor walks every origin,
 * first tagged Signed and then Current (or once tagged Both), and files each source, table, query,
 * function and column into keyed diff dictionaries. Each diff's Source flags build up which side
 * saw it. The key types override Equals and GetHashCode, so the same source seen on both sides
 * lands on one diff object. CreateGridSettings then builds an InformationNodeSettings tree per
 * source kind, pairs renamed or rewritten queries and functions, sorts siblings and attaches
 * change labels, and each grid can be serialized to a JsonBundle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Authentication;
using static Elteno.Dxp.Data.ColumnOrigin;
using static Elteno.Dxp.Data.DataOrigin;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Represents the diff between two sets of column origins, i.e. the data sources whose origins have changed.
	/// 
	/// The class also has two flags, IsSubset and IsNew. IsSubset is true only when every data origin in the current set is also present in the signed set. IsNew is true when the diff was created from a single set of column origins.
	/// 
	/// CanBeExecuted() returns true when the current set is a subset of the signed set and no unsupported data origins are used.
	/// 
	/// Columns are always matched by name unless the column has an external identifier defined, in which case that external ID is used as the key instead.
	/// </summary>
	internal class InformationFlowDiff
	{
		/// <summary>
		/// Bit flags for which origin set has reported an item. Both equals Signed | Current, so an
		/// item first reported as Signed and later as Current ends up Both through the bitwise OR
		/// in AddSource.
		/// </summary>
		[Flags]
		internal enum Source
		{
			None = 0x0,
			Signed = 0x1,
			Current = 0x2,
			Both = 0x3
		}

		/// <summary>
		/// Immutable settings handed down while node trees are built. The With methods return a new
		/// instance, so a parent can mark its own subtree unsupported, or relabel its columns,
		/// without affecting sibling subtrees that share the original context.
		/// </summary>
		internal class NodeCreationContext
		{
			/// <summary>
			/// When false, GetStatus reports Unsupported whatever the source, and every child built
			/// with the same context inherits that status.
			/// </summary>
			private readonly bool isSupported;
			/// <summary>
			/// Tooltip property label for the column name in DataColumnDiff nodes; null makes the
			/// column fall back to the generic column-name resource.
			/// </summary>
			private readonly string namePropertyForColumnsOverride;

			public string NamePropertyForColumnsOverride
			{
				get { return namePropertyForColumnsOverride; }
			}

			/// <summary>
			/// Returns a copy that differs only in the supported flag; custom and embedded sources
			/// use it to force Unsupported on themselves and their children.
			/// </summary>
			public NodeCreationContext WithIsSupported(bool value)
			{
				return new NodeCreationContext(value, namePropertyForColumnsOverride);
			}

			/// <summary>
			/// Returns a copy that differs only in the column-name label; query and data function
			/// output nodes use it before building their column children.
			/// </summary>
			public NodeCreationContext WithNamePropertyForColumnsOverride(string value)
			{
				return new NodeCreationContext(isSupported, value);
			}

			public NodeCreationContext(bool isSupported, string namePropertyForColumnsOverride)
			{
				this.isSupported = isSupported;
				this.namePropertyForColumnsOverride = namePropertyForColumnsOverride;
			}

			/// <summary>
			/// Starting context for every top-level grid: supported, with no column-name override.
			/// </summary>
			public NodeCreationContext()
			{
				isSupported = true;
				namePropertyForColumnsOverride = null;
			}

			/// <summary>
			/// Maps an accumulated Source to a display status. Signed alone means the item is gone
			/// (Deleted), Current alone means it is new (Added), and Both or None give Unmodified.
			/// Modified is never produced here; it comes only from the modified-node builders of
			/// the rename logic.
			/// </summary>
			internal StatusSettings GetStatus(Source source)
			{
				if (!isSupported)
				{
					return StatusSettings.Unsupported;
				}
				else if (source == Source.Signed)
				{
					return StatusSettings.Deleted;
				}
				else if (source == Source.Current)
				{
					return StatusSettings.Added;
				}
				else
				{
					return StatusSettings.Unmodified;
				}
			}
		}

		/// <summary>
		/// Declaration order is also the sibling sort order used by
		/// InformationNodeSettings.CompareTo: Unsupported first, Deleted last. ToBundle sends the
		/// lower-cased member name as the status text.
		/// </summary>
		internal enum StatusSettings
		{
			Unsupported,
			Unmodified,
			Modified,
			Added,
			Deleted,
		}

		/// <summary>
		/// One scalar property, such as a display name or path, stored separately for the signed
		/// and current sides. The inherited Source records which sides have supplied a value.
		/// </summary>
		internal class PropertyDiff<T> : Diff
		{
			private T signedValue;
			private T currentValue;

			public PropertyDiff()
			{
			}

			public T SignedValue
			{
				get
				{
					return signedValue;
				}
			}

			public T CurrentValue
			{
				get
				{
					return currentValue;
				}
			}

			public T Value
			{
				get
				{
					// Prefers the current value when the current side has set one, otherwise the
					// signed value. An item seen only in the signed set therefore shows its old
					// name, and an item on both sides shows its current name.
					return ((Source & Source.Current) != Source.None) ? currentValue : signedValue;
				}
			}

			public T GetValue(Source source)
			{
				// Only a single side may be requested; Both or None throw instead of choosing one.
				return (source == Source.Signed) ? signedValue
					: (source == Source.Current) ? currentValue
					: throw new InvalidOperationException("Attempt to get the value for an invalid  source");
			}

			/// <summary>
			/// Records value for each side named in s. A side that already holds a different value
			/// throws, because one diff key must carry a single property value per side.
			/// </summary>
			public void SetValue(T value, Source s)
			{
				if ((s & Source.Signed) != Source.None)
				{
					// The signed side is already recorded: the value must match, and the method
					// returns here without processing the current bit or extending Source.
					if ((Source & Source.Signed) != Source.None)
					{
						if (!Equals(signedValue, value))
						{
							throw new InvalidOperationException("Inconsistent signed property value");
						}
						return;
					}
					else
					{
						signedValue = value;
					}
				}

				// Same rule for the current side. With s = Both this point is reached only when
				// the signed side was not recorded before.
				if ((s & Source.Current) != Source.None)
				{
					if ((Source & Source.Current) != Source.None)
					{
						if (!Equals(currentValue, value))
						{
							throw new InvalidOperationException("Inconsistent current property value");
						}
						return;
					}
					else
					{
						currentValue = value;
					}
				}

				// Source is extended only after the checks above pass, so a rejected conflicting
				// value leaves the recorded sides unchanged.
				AddSource(s);
			}

			/// <summary>
			/// Copies each side that other holds into this property through SetValue. Merging a
			/// signed-only property with a current-only one yields a property with both values;
			/// conflicting values for the same side throw.
			/// </summary>
			public void Merge(PropertyDiff<T> other)
			{
				if ((other.Source & Source.Signed) != Source.None)
				{
					SetValue(other.SignedValue, Source.Signed);
				}
				if ((other.Source & Source.Current) != Source.None)
				{
					SetValue(other.CurrentValue, Source.Current);
				}
			}
		}

		/// <summary>
		/// Represents an item that has a data origin. Typically a column.
		/// </summary>
		internal abstract class ColumnKey
		{
			/// <summary>
			/// Lets node creation add an external-id tooltip row when the key carries one.
			/// </summary>
			internal abstract bool TryGetExternalId(out string externalId);

			/// <summary>
			/// Chooses the key kind for a source column: an external id, when the origin has one,
			/// takes precedence over the name. A column with a stable external id is therefore
			/// still matched across sides after it is renamed.
			/// </summary>
			public static ColumnKey Create(ColumnOrigin.SourceColumnOrigin sourceColumnOrigin)
			{
				string externalId;
				if (sourceColumnOrigin.TryGetExternalId(out externalId))
				{
					return new ExternalIdColumnKey(externalId);
				}
				else
				{
					return new NameColumnKey(sourceColumnOrigin.ColumnName);
				}
			}
		}

		/// <summary>
		/// Key for columns without an external id. Equality is an exact string match on the name
		/// and never equals an ExternalIdColumnKey, even with the same text.
		/// </summary>
		internal class NameColumnKey : ColumnKey
		{
			private readonly string columnName;

			public NameColumnKey(string columnName)
			{
				this.columnName = columnName;
			}

			internal override bool TryGetExternalId(out string externalId)
			{
				externalId = null;
				return false;
			}

			public override bool Equals(object obj)
			{
				NameColumnKey other = obj as NameColumnKey;
				if (other == null)
				{
					return false;
				}
				return columnName == other.columnName;
			}

			public override int GetHashCode()
			{
				// Consistent with Equals, which compares only the column name.
				return columnName.GetHashCode();
			}

			/// <summary>
			/// Prefixed text used as the node id, so name keys and external-id keys with the same
			/// text produce different ids.
			/// </summary>
			public override string ToString()
			{
				return "column-name:" + columnName;
			}
		}

		/// <summary>
		/// Key for columns identified by an external id; the display name is tracked separately in
		/// the column's PropertyDiff.
		/// </summary>
		internal class ExternalIdColumnKey : ColumnKey
		{
			private readonly string externalId;

			public ExternalIdColumnKey(string externalId)
			{
				this.externalId = externalId;
			}

			internal override bool TryGetExternalId(out string externalId)
			{
				externalId = this.externalId;
				return true;
			}

			public override bool Equals(object obj)
			{
				ExternalIdColumnKey other = obj as ExternalIdColumnKey;
				if (other == null)
				{
					return false;
				}
				return externalId == other.externalId;
			}

			public override int GetHashCode()
			{
				return externalId.GetHashCode();
			}

			public override string ToString()
			{
				// Prefix keeps this id apart from the id of a NameColumnKey with the same text.
				return "external-id:" + externalId;
			}
		}

		/// <summary>
		/// Base of all diff objects; it only accumulates which sides have reported the item.
		/// </summary>
		internal abstract class Diff
		{
			private Source source;

			protected Diff()
			{
			}

			public Source Source { get { return source; } }

			/// <summary>
			/// ORs s into the accumulated source. It returns false only when s includes Current
			/// while the item still lacks Signed, i.e. the current set introduces something the
			/// signed set never had. Example: Signed then Current gives Both and true; Current
			/// alone gives Current and false; Both gives true. Callers that track subsetness
			/// therefore have to report the signed side first.
			/// </summary>
			public bool AddSource(Source s)
			{
				source |= s;

				return (s & Source.Current) == Source.None || (source & Source.Signed) != Source.None;
			}
		}

		/// <summary>
		/// A diff that can turn itself into a display node. The id is passed in because diffs live
		/// as dictionary values and do not store their own key.
		/// </summary>
		internal abstract class ObjectDiff<TId> : Diff
		{
			public abstract InformationNodeSettings CreateNodeSettings(NodeCreationContext context, TId id);
		}

		/// <summary>
		/// Leaf diff for one column, holding its display name per side.
		/// </summary>
		internal class DataColumnDiff : ObjectDiff<ColumnKey>
		{
			/// <summary>
			/// Filled with the column name on each side that reports the column; node labels and
			/// tooltips read it through Value.
			/// </summary>
			private readonly PropertyDiff<string> displayName;

			public DataColumnDiff()
			{
				displayName = new PropertyDiff<string>();
			}

			/// <summary>
			/// Folds every column of columnDiffs into the column with the same key in
			/// targetColumnDiffs, creating it when absent. A column present in both inputs ends
			/// with combined sources and both names.
			/// </summary>
			internal static void MergeColumns(Dictionary<ColumnKey, DataColumnDiff> targetColumnDiffs, Dictionary<ColumnKey, DataColumnDiff> columnDiffs)
			{
				foreach (KeyValuePair<ColumnKey, DataColumnDiff> kv in columnDiffs)
				{
					ColumnKey key = kv.Key;
					DataColumnDiff columnDiff = kv.Value;

					GetOrCreateElement(targetColumnDiffs, key).Merge(columnDiff);
				}
			}

			/// <summary>
			/// Sources are combined before the names; a name conflict on one side throws from
			/// PropertyDiff.
			/// </summary>
			public void Merge(DataColumnDiff other)
			{
				AddSource(other.Source);
				DisplayName.Merge(other.DisplayName);
			}

			public PropertyDiff<string> DisplayName
			{
				get { return displayName; }
			}

			/// <summary>
			/// Builds a childless leaf node. The status comes from the context, so columns under an
			/// unsupported parent show as Unsupported even when they are unchanged.
			/// </summary>
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, ColumnKey id)
			{
				Details details = new Details(Resources.Resources_InformationFlowDiff_TooltipHeader_Column);
				// Queries and data function outputs set an override, so their column tooltips name
				// the column property in those terms.
				string displayNameToUse = context.NamePropertyForColumnsOverride ?? Resources.InformationFlowDiff_Property_ColumnName;
				details.Add(displayNameToUse, displayName);

				string externalId;
				if (id.TryGetExternalId(out externalId))
				{
					details.Add(Resources.InformationFlowDiff_Property_ColumnExternalId, externalId);
				}

				// The current name when the current side saw the column, otherwise the signed
				// name.
				string label = displayName.Value;

				StatusSettings status = context.GetStatus(this.Source);

				return new InformationNodeSettings(id.ToString(), label, details, status, new List<InformationNodeSettings>());
			}
		}

		/// <summary>
		/// Diff whose children are further diffs keyed by TChildId, for example servers holding
		/// databases or data functions holding output parameters.
		/// </summary>
		internal abstract class ContainerDiff<TId, TChildId, TChildDiff> : ObjectDiff<TId>
		{
			private readonly Dictionary<TChildId, TChildDiff> children = new Dictionary<TChildId, TChildDiff>();

			protected ContainerDiff()
			{
			}

			public Dictionary<TChildId, TChildDiff> Children { get { return children; } }
		}

		/// <summary>
		/// Diff for a table-like source whose children are columns keyed by ColumnKey. Visit
		/// methods return Columns so that AddColumnOrigins can file the visited column under its
		/// source.
		/// </summary>
		internal abstract class DataTableDiff<TId> : ObjectDiff<TId>
		{
			private readonly Dictionary<ColumnKey, DataColumnDiff> columns = new Dictionary<ColumnKey, DataColumnDiff>();

			protected DataTableDiff()
			{
			}

			public Dictionary<ColumnKey, DataColumnDiff> Columns { get { return columns; } }
		}

		/// <summary>
		/// Visits each data origin and returns the column dictionary the current column belongs to,
		/// or null when nothing should be recorded for it. State fields tell the Visit methods
		/// which side is being recorded and which kind of column origin is being processed. An
		/// instance is driven in sequence: set CurrentSource, call AddColumnOrigins, optionally
		/// repeat for the other side, then call CreateDiff.
		/// </summary>
		private class DataVisitor : DataOriginVisitor<Dictionary<ColumnKey, DataColumnDiff>>
		{
			/// <summary>
			/// One dictionary per kind of top-level source. CreateDiff hands these same instances
			/// to the resulting InformationFlowDiff.
			/// </summary>
			private readonly Dictionary<FilePathKey, FilePathDiff> files = new Dictionary<FilePathKey, FilePathDiff>();
			private readonly Dictionary<Guid, InformationLinkDiff> informationLinks = new Dictionary<Guid, InformationLinkDiff>();
			private readonly Dictionary<ConnectorServerKey, ConnectorServerDiff> connectorServers = new Dictionary<ConnectorServerKey, ConnectorServerDiff>();
			private readonly Dictionary<Guid, SbdfInLibraryDiff> sbdfsInLibrary = new Dictionary<Guid, SbdfInLibraryDiff>();

			private readonly Dictionary<string, EmbeddedInformationLinkDiff> embeddedInformationLinks = new Dictionary<string, EmbeddedInformationLinkDiff>();
			private readonly Dictionary<CustomDataSourceKey, CustomDataSourceDiff> customDataSources = new Dictionary<CustomDataSourceKey, CustomDataSourceDiff>();
			private readonly Dictionary<CustomCalculationKey, CustomCalculationDiff> customCalculations = new Dictionary<CustomCalculationKey, CustomCalculationDiff>();
			private readonly Dictionary<CustomDataFunctionKey, CustomDataFunctionDiff> customDataFunctions = new Dictionary<CustomDataFunctionKey, CustomDataFunctionDiff>();

			private readonly Dictionary<ClipboardTableKey, ClipboardTableDiff> clipboardTables = new Dictionary<ClipboardTableKey, ClipboardTableDiff>();
			private readonly Dictionary<UploadedFileKey, UploadedFileDiff> uploadedFiles = new Dictionary<UploadedFileKey, UploadedFileDiff>();
			private readonly Dictionary<FileStreamKey, FileStreamDiff> fileStreams = new Dictionary<FileStreamKey, FileStreamDiff>();
			private readonly Dictionary<string, DatabaseDatasourceConnectionDiff> databaseDataSourceConnections = new Dictionary<string, DatabaseDatasourceConnectionDiff>();

			/// <summary>
			/// The nameless data function diffs feed only the subset check; the named ones, keyed
			/// also by display names, drive the grid and rename detection.
			/// </summary>
			private readonly Dictionary<DataFunctionKey, DataFunctionDiff> dataFunctions = new Dictionary<DataFunctionKey, DataFunctionDiff>();
			private readonly Dictionary<NamedKey<DataFunctionName, DataFunctionKey>, NamedDataFunctionDiff> namedDataFunctions = new Dictionary<NamedKey<DataFunctionName, DataFunctionKey>, NamedDataFunctionDiff>();
			private readonly Dictionary<NamedKey<string, DataFunctionKey>, NamedExpressionFunctionDiff> namedExpressionFunctions = new Dictionary<NamedKey<string, DataFunctionKey>, NamedExpressionFunctionDiff>();

			/// <summary>
			/// The side stamped onto every diff touched until it is changed.
			/// </summary>
			private Source currentSource;
			/// <summary>
			/// Set only during the source-column loop of AddColumnOrigins. Custom query and
			/// database visits read its name and key, and data function visits use it to decide
			/// that a column is involved.
			/// </summary>
			private SourceColumnOrigin currentSourceColumnOrigin;
			/// <summary>
			/// Non-null only during the property-output loop; it makes the data function visit
			/// record the function without any column and return null.
			/// </summary>
			private DataFunctionPropertyOutputColumnOrigin currentDataFunctionPropertyOutputColumnOrigin;
			/// <summary>
			/// Non-null only during the expression-function loop; it makes the data function visit
			/// record a named expression function and return null.
			/// </summary>
			private ExpressionFunctionOrigin currentExpressionFunctionOrigin;
			/// <summary>
			/// Starts true and is ANDed with every AddSource result from GetOrCreateDiff, so a
			/// single current-only item makes it false for the rest of the visit.
			/// </summary>
			private bool isSubset;

			/// <summary>
			/// currentSource starts at None; Create sets a real side before any origin is visited.
			/// </summary>
			public DataVisitor()
			{
				currentSource = Source.None;
				isSubset = true;
			}

			public Source CurrentSource
			{
				set
				{
					currentSource = value;
				}
			}

			/// <summary>
			/// Fetches or creates the diff, stamps the current side on it and folds the AddSource
			/// result into isSubset. Items created with plain GetOrCreateElement plus AddSource,
			/// such as named queries and named functions, do not affect isSubset.
			/// </summary>
			private TDiff GetOrCreateDiff<TId, TDiff>(Dictionary<TId, TDiff> dict, TId key)
				where TDiff : ObjectDiff<TId>, new()
			{
				TDiff diff = GetOrCreateElement(dict, key);
				isSubset &= diff.AddSource(currentSource);
				return diff;
			}

			/// <summary>
			/// Splits connector attributes into the server part and the database part. The
			/// attribute whose key is exactly Server supplies the URL (empty when missing, and the
			/// last one wins if repeated); every other attribute, in its original order, goes into
			/// the database key.
			/// </summary>
			private static void GetConnectorKeys(DataOrigin.ConnectorOrigin origin, out ConnectorServerKey serverKey, out ConnectorDatabaseKey databaseKey)
			{
				ImmutableList<KeyValuePair<string, string>> attributes = origin.Attributes;
				string serverUrl = string.Empty;

				ImmutableListBuilder<KeyValuePair<string, string>> databaseAttributes = new ImmutableListBuilder<KeyValuePair<string, string>>();
				foreach (KeyValuePair<string, string> attribute in attributes)
				{
					if (attribute.Key.Equals("Server"))
					{
						serverUrl = attribute.Value;
					}
					else
					{
						databaseAttributes.Add(attribute);
					}
				}

				string typeId = origin.TypeId;
				// The credentials origin is part of the server key, so the same server reached
				// with different credentials origins becomes separate server nodes.
				serverKey = new ConnectorServerKey(serverUrl, typeId, origin.CredentialsOrigin);
				databaseKey = new ConnectorDatabaseKey(databaseAttributes.Build());
			}

			/// <summary>
			/// Builds the chain server, database and table, each stamped with the current side, and
			/// returns the table's columns. Tables are keyed by their external name, while the
			/// display name is stored per side.
			/// </summary>
			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.ConnectorTableOrigin origin)
			{
				ConnectorServerKey serverKey;
				ConnectorDatabaseKey databaseKey;
				GetConnectorKeys(origin, out serverKey, out databaseKey);

				ConnectorServerDiff serverDiff = GetOrCreateDiff(connectorServers, serverKey);
				// The connector type display name is a per-side property of the server, not part
				// of its key.
				serverDiff.TypeIdDisplayName.SetValue(origin.TypeIdDisplayName, currentSource);

				ConnectorDatabaseDiff databaseDiff = GetOrCreateDiff(serverDiff.Children, databaseKey);

				string externalTableName = origin.Table;
				ConnectorTableDiff tableDiff = GetOrCreateDiff(databaseDiff.Tables, externalTableName);
				tableDiff.DisplayName.SetValue(origin.TableDisplayName, currentSource);

				return tableDiff.Columns;
			}

			/// <summary>
			/// Records the column twice. First it goes under a named query (display name plus query
			/// text), used for display and rename detection. Second, it goes into the nameless
			/// query keyed only by text, returned here, where AddColumnOrigins adds it again with
			/// subset tracking. A renamed query with unchanged text therefore keeps isSubset true.
			/// </summary>
			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.ConnectorCustomQueryOrigin origin)
			{
				ConnectorServerKey serverKey;
				ConnectorDatabaseKey databaseKey;
				GetConnectorKeys(origin, out serverKey, out databaseKey);

				string nameInQuery = origin.DisplayName;

				ConnectorServerDiff serverDiff = GetOrCreateDiff(connectorServers, serverKey);
				serverDiff.TypeIdDisplayName.SetValue(origin.TypeIdDisplayName, currentSource);

				ConnectorDatabaseDiff databaseDiff = GetOrCreateDiff(serverDiff.Children, databaseKey);

				QueryKey queryKey = new QueryKey(origin.CustomQuery);
				NamedKey<string, QueryKey> nameLessKey = new NamedKey<string, QueryKey>(nameInQuery, queryKey);
				// Reads the shared source column origin, so this visit is only meaningful inside
				// the source-column loop of AddColumnOrigins.
				ColumnKey columnKey = ColumnKey.Create(currentSourceColumnOrigin);

				{
					ConnectorNamedCustomQueryDiff queryDiff = GetOrCreateElement(databaseDiff.NamedCustomQueries, nameLessKey);
					queryDiff.AddSource(currentSource);

					DataColumnDiff columnDiff = GetOrCreateElement(queryDiff.Columns, columnKey);
					columnDiff.AddSource(currentSource);
					columnDiff.DisplayName.SetValue(currentSourceColumnOrigin.ColumnName, currentSource);
				}
				// The text-only query goes through GetOrCreateDiff, so changed query text is what
				// clears isSubset.
				return GetOrCreateDiff(databaseDiff.CustomQueries, queryKey).Columns;
			}

			/// <summary>
			/// Records the nameless function and output parameter with subset tracking, then
			/// branches on the visitor state. Expression functions and property outputs record only
			/// the named function. A source column is also filed under the named output and is
			/// added once more, through the returned nameless output columns, by AddColumnOrigins.
			/// </summary>
			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.DataFunctionOrigin origin)
			{
				TypeIdentifier typeIdentifier = origin.TypeIdentifier;
				string scriptName = origin.ScriptOrFunctionName;
				string functionDefinitionDisplayName = origin.FunctionDefinitionDisplayName;
				string outputParameterName = origin.OutputParameterName;
				string outputParameterDisplayName = origin.OutputParameterDisplayName;
				ImmutableList<string> outputParameterDisplaynames = origin.OutputParameterDisplayNames;

				DataFunctionKey dataFunctionKey = new DataFunctionKey(typeIdentifier.Name, scriptName);
				DataFunctionOutputParameterKey outputParameterKey = new DataFunctionOutputParameterKey(outputParameterName);

				DataFunctionDiff dataFunctionDiff = GetOrCreateDiff(dataFunctions, dataFunctionKey);
				DataFunctionOutputParameterDiff outputParameterDiff = GetOrCreateDiff(dataFunctionDiff.Children, outputParameterKey);

				// Expression functions are keyed by function display name plus type and script;
				// output names play no part.
				if (currentExpressionFunctionOrigin != null)
				{
					NamedKey<string, DataFunctionKey> namedKey = new NamedKey<string, DataFunctionKey>(functionDefinitionDisplayName, dataFunctionKey);
					GetOrCreateElement(namedExpressionFunctions, namedKey).AddSource(currentSource);
					return null;
				}
				else
				{
					// The named key includes the ordered output display names, so renaming any
					// output yields a new key that only the rename logic can pair with the old
					// one.
					NamedKey<DataFunctionName, DataFunctionKey> namedKey = new NamedKey<DataFunctionName, DataFunctionKey>(new DataFunctionName(functionDefinitionDisplayName, outputParameterDisplaynames), dataFunctionKey);
					NamedDataFunctionDiff namedDataFunctionDiff = GetOrCreateElement(namedDataFunctions, namedKey);
					namedDataFunctionDiff.AddSource(currentSource);
					namedDataFunctionDiff.TypeIdentifierDisplayName.SetValue(typeIdentifier.DisplayName, currentSource);

					NamedDataFunctionOutputParameterDiff namedOutputParameterDiff = GetOrCreateElement(namedDataFunctionDiff.Children, outputParameterKey);
					namedOutputParameterDiff.AddSource(currentSource);
					namedOutputParameterDiff.OutputParameterDisplayName.SetValue(outputParameterDisplayName, currentSource);

					// Property outputs have no column, so nothing further is recorded.
					if (currentDataFunctionPropertyOutputColumnOrigin != null)
					{
						return null;
					}
					else if (currentSourceColumnOrigin != null)
					{
						ColumnKey columnKey = ColumnKey.Create(currentSourceColumnOrigin);
						DataColumnDiff columnDiff = GetOrCreateElement(namedOutputParameterDiff.Columns, columnKey);
						columnDiff.AddSource(currentSource);
						columnDiff.DisplayName.SetValue(currentSourceColumnOrigin.ColumnName, currentSource);

						return outputParameterDiff.Columns;
					}
					else
					{
						// Reached when none of the three state fields is set, e.g. when the
						// visitor is used outside AddColumnOrigins.
						throw new InvalidOperationException("No column origin");
					}
				}
			}

			/// <summary>
			/// Null tells AddColumnOrigins to record no column for this origin.
			/// </summary>
			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.EmptyTopOrigin origin)
			{
				return null;
			}

			/// <summary>
			/// Uses the same two-way recording as connector custom queries: a named query for
			/// display and a text-only query, returned here, whose columns track subsetness.
			/// Connections are keyed by the whole connection string.
			/// </summary>
			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.DatabaseDataSourceOrigin origin)
			{
				string nameInQuery = origin.DataSourceName;
				string statement = origin.SqlStatement;

				DatabaseDatasourceConnectionDiff connectionDiff = GetOrCreateDiff(databaseDataSourceConnections, origin.ConnectionString);

				QueryKey queryKey = new QueryKey(statement);
				NamedKey<string, QueryKey> nameLessKey = new NamedKey<string, QueryKey>(nameInQuery, queryKey);
				ColumnKey columnKey = ColumnKey.Create(currentSourceColumnOrigin);

				{
					DatabaseDatasourceNamedQueryDiff queryDiff = GetOrCreateElement(connectionDiff.NamedQueries, nameLessKey);
					queryDiff.AddSource(currentSource);

					DataColumnDiff columnDiff = GetOrCreateElement(queryDiff.Columns, columnKey);
					columnDiff.AddSource(currentSource);
					columnDiff.DisplayName.SetValue(currentSourceColumnOrigin.ColumnName, currentSource);
				}
				return GetOrCreateDiff(connectionDiff.Queries, queryKey).Columns;
			}

			/// <summary>
			/// Keyed only by type identifier name, with the display name kept per side; any entry
			/// makes ContainsUnsupportedDataOrigin true.
			/// </summary>
			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.CustomCalculationOrigin origin)
			{
				TypeIdentifier typeIdentifier = origin.TypeIdentifier;
				CustomCalculationKey customCalculationKey = new CustomCalculationKey(typeIdentifier.Name);

				CustomCalculationDiff customCalculationDiff = GetOrCreateDiff(customCalculations, customCalculationKey);
				customCalculationDiff.DisplayName.SetValue(typeIdentifier.DisplayName, currentSource);
				return customCalculationDiff.Columns;
			}

			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.CustomDataSourceOrigin origin)
			{
				// Keyed by both type name and display name, so the same type under another display
				// name is a separate source.
				CustomDataSourceKey customDataSourceKey = new CustomDataSourceKey(origin.FullTypeName, origin.DisplayName);

				CustomDataSourceDiff customDataSourceDiff = GetOrCreateDiff(customDataSources, customDataSourceKey);
				return customDataSourceDiff.Columns;
			}

			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.CustomDataTransformationOrigin origin)
			{
				// Nothing is recorded for this origin kind.
				return null;
			}

			/// <summary>
			/// Columns are returned only in the source-column loop; in the property-output and
			/// expression-function loops the function is only recorded.
			/// </summary>
			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.CustomDataFunctionOrigin origin)
			{
				TypeIdentifier typeIdentifier = origin.TypeIdentifier;
				CustomDataFunctionKey customCalculationKey = new CustomDataFunctionKey(typeIdentifier.Name);

				CustomDataFunctionDiff customDataFunctionDiff = GetOrCreateDiff(customDataFunctions, customCalculationKey);
				customDataFunctionDiff.DisplayName.SetValue(typeIdentifier.DisplayName, currentSource);
				return (currentSourceColumnOrigin != null) ? customDataFunctionDiff.Columns : null;
			}

			/// <summary>
			/// Origins of this kind are not expected in the origin sets; visiting one aborts diff
			/// creation with an exception.
			/// </summary>
			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.VirtualColumnProducerOrigin origin)
			{
				throw new InvalidOperationException("Unexpected VirtualColumnProducer origin");
			}

			/// <summary>
			/// An empty Guid marks an information link embedded in the document. Such links are
			/// keyed by name and rendered as unsupported, while library links are keyed by id with
			/// the name kept per side, so renaming a library link keeps its key.
			/// </summary>
			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.InformationLinkOrigin origin)
			{
				Guid informationLinkId = origin.Id;
				string informationLinkName = origin.Name;
				if (Guid.Empty == informationLinkId)
				{
					EmbeddedInformationLinkDiff diff = GetOrCreateDiff(embeddedInformationLinks, informationLinkName);
					return diff.Columns;
				}
				else
				{
					InformationLinkDiff diff = GetOrCreateDiff(informationLinks, informationLinkId);
					diff.DisplayName.SetValue(informationLinkName, currentSource);

					return diff.Columns;
				}
			}

			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.SbdfInLibraryOrigin origin)
			{
				Guid libraryGuid = origin.Id;
				string libraryPath = origin.Path;

				// Keyed by library id, so a moved file keeps its key and only its Path property
				// differs between sides.
				SbdfInLibraryDiff diff = GetOrCreateDiff(sbdfsInLibrary, libraryGuid);
				diff.Path.SetValue(libraryPath, currentSource);
				return diff.Columns;
			}

			/// <summary>
			/// Reader origins without a known source are not expected here and throw, like the
			/// other unexpected kinds.
			/// </summary>
			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.UnknownIDataReaderOrigin origin)
			{
				throw new InvalidOperationException("Unexpected UnknownIDataReaderOrigin origin");
			}

			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.UnknownDataReaderOrigin origin)
			{
				throw new InvalidOperationException("Unexpected UnknownDataReaderOrigin origin");
			}

			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.PersistenceOrigin origin)
			{
				// Nothing is recorded for this origin kind.
				return null;
			}

			public override Dictionary<ColumnKey, DataColumnDiff> Visit(DataOrigin.ApiDataRowReaderColumnOrigin origin)
			{
				throw new InvalidOperationException("Unexpected ApiDataRowReaderColumnOrigin origin");
			}

			/// <summary>
			/// Null for built-in file readers; otherwise the custom type name, which becomes part
			/// of the key and later marks the source unsupported.
			/// </summary>
			private static string TryGetCustomExtensionFullTypeName(FileDataOrigin origin)
			{
				return origin.IsCustomExtension ? origin.FullTypeName : null;
			}

			public override Dictionary<ColumnKey, DataColumnDiff> Visit(FileDataOrigin.PathOrigin origin)
			{
				// Path plus custom reader type identify a file, so the same path read by another
				// custom reader is a different source.
				FilePathKey fileKey = new FilePathKey(origin.FilePath, TryGetCustomExtensionFullTypeName(origin));

				FilePathDiff diff = GetOrCreateDiff(files, fileKey);
				return diff.Columns;
			}

			public override Dictionary<ColumnKey, DataColumnDiff> Visit(FileDataOrigin.ClipboardOrigin origin)
			{
				// Pasted tables have no name or path; their creation date tells them apart.
				ClipboardTableKey clipboardKey = new ClipboardTableKey(origin.CreatedDate, TryGetCustomExtensionFullTypeName(origin));

				ClipboardTableDiff diff = GetOrCreateDiff(clipboardTables, clipboardKey);
				return diff.Columns;
			}

			public override Dictionary<ColumnKey, DataColumnDiff> Visit(FileDataOrigin.StreamOrigin origin)
			{
				FileStreamKey fileStreamKey = new FileStreamKey(origin.CreatedDate, TryGetCustomExtensionFullTypeName(origin));

				FileStreamDiff diff = GetOrCreateDiff(fileStreams, fileStreamKey);
				return diff.Columns;
			}

			public override Dictionary<ColumnKey, DataColumnDiff> Visit(FileDataOrigin.UploadedOrigin origin)
			{
				// Uploaded files are told apart by name, creation date and reader type together.
				UploadedFileKey uploadedFileKey = new UploadedFileKey(origin.FileName, origin.CreatedDate, TryGetCustomExtensionFullTypeName(origin));

				UploadedFileDiff diff = GetOrCreateDiff(uploadedFiles, uploadedFileKey);
				return diff.Columns;
			}

			/// <summary>
			/// Processes the three kinds of column origin in turn. Each loop sets its state field
			/// before Accept and clears it afterwards, so the visits in the next loop take a
			/// different branch.
			/// </summary>
			public void AddColumnOrigins(ColumnOriginSets originSets)
			{
				//
				// For columns whose origins are source column origins,
				// we use column name and possibly external id to identify origins
				//
				foreach (SourceColumnOrigin sourceColumnOrigin in originSets.SourceColumnOriginSet)
				{
					this.currentSourceColumnOrigin = sourceColumnOrigin;
					// The visit creates or reuses the parent diffs and returns the dictionary the
					// column belongs to.
					Dictionary<ColumnKey, DataColumnDiff> columnDiffs = sourceColumnOrigin.SourceOrigin.Accept(this);
					if (columnDiffs != null)
					{
						ColumnKey columnKey = ColumnKey.Create(sourceColumnOrigin);
						// Column entries go through GetOrCreateDiff, so a column present only in
						// the current set clears isSubset even when its source is shared.
						DataColumnDiff columnDiff = GetOrCreateDiff(columnDiffs, columnKey);
						columnDiff.DisplayName.SetValue(sourceColumnOrigin.ColumnName, currentSource);
					}
				}
				this.currentSourceColumnOrigin = null;

				//
				// all data function property output origins are handled by a similar visitor method,
				// we just set a property value before calling accept
				//
				foreach (DataFunctionPropertyOutputColumnOrigin dataFunctionPropertyOutputOrigin in originSets.DataFunctionPropertyOutputOriginSet)
				{
					this.currentDataFunctionPropertyOutputColumnOrigin = dataFunctionPropertyOutputOrigin;
					dataFunctionPropertyOutputOrigin.DataFunctionOrigin.Accept(this);
				}
				this.currentDataFunctionPropertyOutputColumnOrigin = null;

				//
				// all expression function origins are handled by a similar visitor method,
				// we just set a property value before calling accept
				//
				foreach (ExpressionFunctionOrigin expressionFunctionOrigin in originSets.ExpressionFunctionOriginSet)
				{
					this.currentExpressionFunctionOrigin = expressionFunctionOrigin;
					expressionFunctionOrigin.DataFunctionOrigin.Accept(this);
				}
				this.currentExpressionFunctionOrigin = null;
			}

			/// <summary>
			/// isNew is true only when the last recorded side was Both, which is the case for the
			/// single-set Create only.
			/// </summary>
			public InformationFlowDiff CreateDiff()
			{
				return new InformationFlowDiff(
					isNew: currentSource == Source.Both,
					isSubset,
					files,
					connectorServers,
					informationLinks,
					sbdfsInLibrary,
					embeddedInformationLinks,
					customDataSources,
					customCalculations,
					customDataFunctions,
					clipboardTables,
					uploadedFiles,
					fileStreams,
					databaseDataSourceConnections,
					dataFunctions,
					namedDataFunctions,
					namedExpressionFunctions
				);
			}
		}

		/// <summary>
		/// Base key for file-like sources. Equality and hashing cover only the custom reader type
		/// name, so each subclass combines them with its own fields.
		/// </summary>
		internal abstract class FileDataSourceKey
		{
			private readonly string customExtensionFullTypeName;

			protected FileDataSourceKey(string customExtensionFullTypeName)
			{
				this.customExtensionFullTypeName = customExtensionFullTypeName;
			}

			public bool IsCustomExtension
			{
				get
				{
					return !string.IsNullOrEmpty(customExtensionFullTypeName);
				}
			}

			public string CustomExtensionFullTypeName
			{
				get
				{
					return customExtensionFullTypeName;
				}
			}

			public override bool Equals(object obj)
			{
				FileDataSourceKey other = obj as FileDataSourceKey;
				if (other == null)
				{
					return false;
				}
				return Equals(this.customExtensionFullTypeName, other.customExtensionFullTypeName);
			}

			public override int GetHashCode()
			{
				// A null or empty type name hashes to 137; otherwise 137 is multiplied by the
				// name's hash.
				int hash = 137;
				if (!string.IsNullOrEmpty(customExtensionFullTypeName))
				{
					hash *= customExtensionFullTypeName.GetHashCode();
				}
				return hash;
			}

			public override string ToString()
			{
				// The custom type name followed by a dash for custom readers, nothing otherwise;
				// e.g. type T and path p give T-p in FilePathKey.
				return !string.IsNullOrEmpty(customExtensionFullTypeName) ? (customExtensionFullTypeName + "-") : string.Empty;
			}
		}

		internal class FilePathKey : InformationFlowDiff.FileDataSourceKey
		{
			private readonly string filePath;

			public FilePathKey(string filePath, string customExtensionFullTypeName)
				: base(customExtensionFullTypeName)
			{
				this.filePath = filePath;
			}

			public string FilePath
			{
				get
				{
					return this.filePath;
				}
			}

			/// <summary>
			/// The path must match first; the base then compares the custom reader type.
			/// </summary>
			public override bool Equals(object obj)
			{
				FilePathKey other = obj as FilePathKey;
				if (other == null)
				{
					return false;
				}
				if (!Equals(this.filePath, other.filePath))
				{
					return false;
				}
				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				// Combines the base hash and the path hash with the factor 137.
				return 137 * base.GetHashCode() + this.filePath.GetHashCode();
			}

			public override string ToString()
			{
				return base.ToString() + filePath;
			}
		}

		/// <summary>
		/// Shared node building for file-like sources; subclasses only add their own tooltip rows
		/// and choose the label.
		/// </summary>
		internal abstract class FileDataSourceDiff<TKey> : DataTableDiff<TKey> where TKey : FileDataSourceKey
		{
			protected abstract string AddDetailsAndGetDisplayName(TKey key, Details details);

			public sealed override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, TKey key)
			{
				bool isCustomExtension = key.IsCustomExtension;
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_File);
				// The custom reader type is the first tooltip row when present.
				if (isCustomExtension)
				{
					details.Add(Resources.InformationFlowDiff_Property_CustomFileDataSourceType, key.CustomExtensionFullTypeName);
				}

				string label = this.AddDetailsAndGetDisplayName(key, details);

				if (isCustomExtension)
				{
					// The context is switched after the label is built, so the node and all of its
					// column children report Unsupported.
					context = context.WithIsSupported(false);
				}

				return InformationNodeSettings.Create(context, key.ToString(), label, details, this.Source, this.Columns);
			}
		}

		internal class FilePathDiff : FileDataSourceDiff<FilePathKey>
		{
			/// <summary>
			/// The tooltip shows the full path and the label only the file name; e.g. a path ending
			/// in sales.csv is labelled sales.csv.
			/// </summary>
			protected override string AddDetailsAndGetDisplayName(FilePathKey key, InformationFlowDiff.Details details)
			{
				string path = key.FilePath;
				details.Add(Resources.InformationFlowDiff_Property_Filepath, path);
				return System.IO.Path.GetFileName(path);
			}
		}

		internal class InformationLinkDiff : DataTableDiff<Guid>
		{
			private readonly PropertyDiff<string> displayName;

			public InformationLinkDiff()
			{
				displayName = new PropertyDiff<string>();
			}

			public PropertyDiff<string> DisplayName
			{
				get { return displayName; }
			}

			/// <summary>
			/// The label and the name row use the current name when available, so a renamed link
			/// shows its new name; the id row shows the Guid.
			/// </summary>
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, Guid informationLinkId)
			{
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_InformationLink);
				details.Add(Resources.InformationFlowDiff_Property_InformationLinkName, displayName);
				details.Add(Resources.InformationFlowDiff_Property_InformationLinkId, informationLinkId);

				return InformationNodeSettings.Create(context, informationLinkId.ToString(), displayName.Value, details, this.Source, this.Columns);
			}
		}

		/// <summary>
		/// Display diff for a database data source query keyed by both name and SQL text.
		/// </summary>
		internal class DatabaseDatasourceNamedQueryDiff : DataTableDiff<NamedKey<string, QueryKey>>
		{
			/// <summary>
			/// Falls back to the SQL text when the query has no name.
			/// </summary>
			internal static string GetDisplayString(string name, QueryKey key)
			{
				return !string.IsNullOrEmpty(name) ? name : key.Query;
			}

			/// <summary>
			/// Shared with the modified-query builder, so both kinds of node show the same rows;
			/// the name row is left out when the name is empty.
			/// </summary>
			internal static Details GetDetails(string name, QueryKey key)
			{
				string query = key.Query;
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_DatabaseDataSourceTable);
				if (!string.IsNullOrEmpty(name))
				{
					details.Add(Resources.InformationFlowDiff_Property_DatabaseDatasource_Name, name);
				}
				details.Add(Resources.InformationFlowDiff_Property_DatabaseDatasource_SqlStatement, query);
				return details;
			}

			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, NamedKey<string, QueryKey> namedKey)
			{
				// Columns below describe their name property as a name within the query.
				context = context.WithNamePropertyForColumnsOverride(Resources.InformationFlowDiff_Property_ColumnNameInQuery);

				string name = namedKey.Name;
				QueryKey key = namedKey.Key;

				var details = GetDetails(name, key);
				string label = GetDisplayString(name, key);

				return InformationNodeSettings.Create(context, namedKey.ToString(), label, details, this.Source, this.Columns);
			}
		}

		/// <summary>
		/// Text-only query diff used for subset tracking. It is not rendered, and asking it for a
		/// node throws.
		/// </summary>
		internal class DatabaseDatasourceQueryDiff : DataTableDiff<QueryKey>
		{
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, QueryKey key)
			{
				throw new InvalidOperationException("Attempt to create node settings for a DatabaseDataSource query diff");
			}
		}

		internal class EmbeddedInformationLinkDiff : DataTableDiff<string>
		{
			/// <summary>
			/// Embedded links are forced to Unsupported; the name serves as id, label and tooltip
			/// value.
			/// </summary>
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, string name)
			{
				context = context.WithIsSupported(false);

				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_EmbeddedInformationLink);
				details.Add(Resources.Resources_InformationFlowDiff_Property_EmbeddedInformationLinkName, name);

				return InformationNodeSettings.Create(context, name, name, details, this.Source, this.Columns);
			}
		}

		/// <summary>
		/// Identifies a custom calculation by its type identifier name only.
		/// </summary>
		internal class CustomCalculationKey
		{
			private readonly string typeIdentifierName;

			public CustomCalculationKey(string typeIdentifierName)
			{
				this.typeIdentifierName = typeIdentifierName;
			}

			public override bool Equals(object obj)
			{
				CustomCalculationKey other = obj as CustomCalculationKey;
				if (other == null)
				{
					return false;
				}
				return Equals(this.typeIdentifierName, other.typeIdentifierName);
			}

			public string TypeIdentifierName
			{
				get
				{
					return typeIdentifierName;
				}
			}

			public override int GetHashCode()
			{
				return typeIdentifierName.GetHashCode();
			}

			public override string ToString()
			{
				return "custom-calculation:" + typeIdentifierName;
			}
		}

		/// <summary>
		/// Custom calculation source holding columns, with a per-side display name.
		/// </summary>
		internal class CustomCalculationDiff : DataTableDiff<CustomCalculationKey>
		{
			private readonly PropertyDiff<string> displayName;

			public CustomCalculationDiff()
			{
				displayName = new PropertyDiff<string>();
			}

			public PropertyDiff<string> DisplayName
			{
				get { return this.displayName; }
			}

			/// <summary>
			/// Forces Unsupported for the node and its columns; the label is the current display
			/// name when available.
			/// </summary>
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, CustomCalculationKey customCalculationKey)
			{
				context = context.WithIsSupported(false);

				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_CustomCalculation);
				details.Add(Resources.InformationFlowDiff_Property_CustomCalculationDisplayName, displayName);
				details.Add(Resources.InformationFlowDiff_Property_CustomCalculationTypeIdentifierName, customCalculationKey.TypeIdentifierName);

				string label = DisplayName.Value;

				return InformationNodeSettings.Create(context, customCalculationKey.ToString(), label, details, this.Source, this.Columns);
			}
		}

		/// <summary>
		/// Pasted tables are told apart by creation time and custom reader type.
		/// </summary>
		internal class ClipboardTableKey : FileDataSourceKey
		{
			private readonly DateTime createdDate;

			public ClipboardTableKey(DateTime createdDate, string customExtensionFullTypeName)
				: base(customExtensionFullTypeName)
			{
				this.createdDate = createdDate;
			}

			public DateTime CreatedDate { get { return createdDate; } }

			public override bool Equals(object obj)
			{
				ClipboardTableKey other = obj as ClipboardTableKey;
				if (other == null)
				{
					return false;
				}
				return Equals(this.createdDate, other.createdDate) && base.Equals(obj);
			}

			public override int GetHashCode()
			{
				// Combines the base hash and the date hash with the factor 137.
				return 137 * base.GetHashCode() + this.createdDate.GetHashCode();
			}

			public override string ToString()
			{
				// Ticks give a culture-independent id, while labels and tooltips use the current
				// culture.
				return base.ToString() + this.createdDate.Ticks.ToString();
			}
		}

		internal class ClipboardTableDiff : FileDataSourceDiff<ClipboardTableKey>
		{
			/// <summary>
			/// The label is the pasted-date resource formatted with the local date text.
			/// </summary>
			protected override string AddDetailsAndGetDisplayName(ClipboardTableKey key, Details details)
			{
				DateTime createdDate = key.CreatedDate;

				details.Add(Resources.InformationFlowDiff_Property_PastedDate, createdDate);
				string createdDateString = createdDate.ToString(CultureInfo.CurrentCulture);

				return string.Format(Resources.InformationFlowDiff_DisplayString_Pasted, createdDateString);
			}
		}

		/// <summary>
		/// Stream-read sources are told apart by creation time and custom reader type.
		/// </summary>
		internal class FileStreamKey : FileDataSourceKey
		{
			private readonly DateTime createdDate;

			public FileStreamKey(DateTime createdDate, string customExtensionFullTypeName)
				: base(customExtensionFullTypeName)
			{
				this.createdDate = createdDate;
			}

			public DateTime CreatedDate { get { return createdDate; } }

			public override bool Equals(object obj)
			{
				FileStreamKey other = obj as FileStreamKey;
				if (other == null)
				{
					return false;
				}
				return Equals(this.createdDate, other.createdDate) && base.Equals(obj);
			}

			public override int GetHashCode()
			{
				return 137 * base.GetHashCode() + this.createdDate.GetHashCode();
			}

			public override string ToString()
			{
				return base.ToString() + this.createdDate.Ticks.ToString();
			}
		}

		internal class FileStreamDiff : FileDataSourceDiff<FileStreamKey>
		{
			/// <summary>
			/// The label is the stream-read resource formatted with the local date text.
			/// </summary>
			protected override string AddDetailsAndGetDisplayName(FileStreamKey key, Details details)
			{
				DateTime createdDate = key.CreatedDate;

				details.Add(Resources.InformationFlowDiff_Property_FileStreamReadDate, createdDate);
				string createdDateString = createdDate.ToString(CultureInfo.CurrentCulture);

				return string.Format(Resources.InformationFlowDiff_DisplayString_FileStreamRead, createdDateString);
			}
		}

		/// <summary>
		/// Uploaded files are identified by file name, creation date and custom reader type
		/// together.
		/// </summary>
		internal class UploadedFileKey : FileDataSourceKey
		{
			private readonly string fileName;
			private readonly DateTime createdDate;

			public UploadedFileKey(string fileName, DateTime createdDate, string customExtensionFullTypeName)
				: base(customExtensionFullTypeName)
			{
				this.fileName = fileName;
				this.createdDate = createdDate;
			}

			public string FileName
			{
				get
				{
					return fileName;
				}
			}

			public DateTime CreatedDate { get { return createdDate; } }

			public override bool Equals(object obj)
			{
				UploadedFileKey other = obj as UploadedFileKey;
				if (other == null)
				{
					return false;
				}
				return Equals(this.fileName, other.fileName) && Equals(this.createdDate, other.createdDate) && base.Equals(obj);
			}

			/// <summary>
			/// Folds the base hash, the name and the date, multiplying by 137 before each step.
			/// </summary>
			public override int GetHashCode()
			{
				int hash = base.GetHashCode();

				hash = 137 * hash + this.fileName.GetHashCode();
				hash = 137 * hash + this.createdDate.GetHashCode();
				return hash;
			}

			public override string ToString()
			{
				// The name and the date ticks are joined with a colon after the optional
				// custom-type prefix.
				return base.ToString() + this.fileName + ":" + this.createdDate.Ticks.ToString();
			}
		}

		internal class UploadedFileDiff : FileDataSourceDiff<UploadedFileKey>
		{
			/// <summary>
			/// Both the file name and the upload date go into the tooltip; the label is the file
			/// name.
			/// </summary>
			protected override string AddDetailsAndGetDisplayName(UploadedFileKey key, Details details)
			{
				details.Add(Resources.InformationFlowDiff_Property_UploadedFileName, key.FileName);
				details.Add(Resources.InformationFlowDiff_Property_UploadedFileDate, key.CreatedDate);

				return key.FileName;
			}
		}

		/// <summary>
		/// Wraps query text, so equal text means the same query regardless of its name; ToString
		/// returns the raw text.
		/// </summary>
		internal class QueryKey
		{
			private readonly string query;

			public QueryKey(string query)
			{
				this.query = query;
			}

			public string Query
			{
				get
				{
					return query;
				}
			}

			public override bool Equals(object obj)
			{
				QueryKey other = obj as QueryKey;
				if (other == null)
				{
					return false;
				}
				return Equals(this.query, other.query);
			}

			public override int GetHashCode()
			{
				return query.GetHashCode();
			}

			public override string ToString()
			{
				return query;
			}
		}

		/// <summary>
		/// SBDF file in the library, keyed by its Guid, with the path kept per side.
		/// </summary>
		internal class SbdfInLibraryDiff : DataTableDiff<Guid>
		{
			private readonly PropertyDiff<string> path;

			public SbdfInLibraryDiff()
			{
				path = new PropertyDiff<string>();
			}

			public PropertyDiff<string> Path
			{
				get { return path; }
			}

			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, Guid libraryGuid)
			{
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_SbdfInLibrary);
				details.Add(Resources.InformationFlowDiff_Property_SbdfLibraryPath, path);
				details.Add(Resources.InformationFlowDiff_Property_SbdfLibraryId, libraryGuid);

				// The label is the path, the current one when the current side reported it.
				return InformationNodeSettings.Create(context, libraryGuid.ToString(), path.Value, details, this.Source, this.Columns);
			}
		}

		/// <summary>
		/// Keyed by the external table name; the label is the per-side display name.
		/// </summary>
		internal class ConnectorTableDiff : DataTableDiff<string>
		{
			private readonly PropertyDiff<string> displayName;

			public ConnectorTableDiff()
			{
				displayName = new PropertyDiff<string>();
			}

			public PropertyDiff<string> DisplayName
			{
				get { return displayName; }
			}

			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, string tableName)
			{
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_ConnectorTable);
				details.Add(Resources.InformationFlowDiff_Property_ConnectorTableName, displayName);
				details.Add(Resources.InformationFlowDiff_Property_ConnectorTableExternalName, tableName);

				string label = DisplayName.Value;

				return InformationNodeSettings.Create(context, tableName, label, details, this.Source, this.Columns);
			}
		}

		/// <summary>
		/// Named connector query shown in the grid; its label is the query name as given, and its
		/// columns get the in-query column-name label.
		/// </summary>
		internal class ConnectorNamedCustomQueryDiff : DataTableDiff<NamedKey<string, QueryKey>>
		{
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, NamedKey<string, QueryKey> key)
			{
				context = context.WithNamePropertyForColumnsOverride(Resources.InformationFlowDiff_Property_ColumnNameInQuery);

				string name = key.Name;
				string queryText = key.Key.Query;

				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_ConnectorCustomQuery);
				details.Add(Resources.InformationFlowDiff_Property_CustomQueryName, name);
				details.Add(Resources.InformationFlowDiff_Property_CustomQuery, queryText);

				return InformationNodeSettings.Create(context, key.ToString(), name, details, this.Source, this.Columns);
			}
		}

		/// <summary>
		/// Identifies a custom data source by its type name and display name together.
		/// </summary>
		internal class CustomDataSourceKey
		{
			private readonly string fullTypeName;
			private readonly string displayName;

			public CustomDataSourceKey(string fullTypeName, string displayName)
			{
				this.fullTypeName = fullTypeName;
				this.displayName = displayName;
			}

			public string FullTypeName
			{
				get
				{
					return this.fullTypeName;
				}
			}

			public string DisplayName
			{
				get
				{
					return this.displayName;
				}
			}

			public override bool Equals(object obj)
			{
				CustomDataSourceKey other = obj as CustomDataSourceKey;
				if (other == null)
				{
					return false;
				}
				return Equals(this.fullTypeName, other.fullTypeName) && Equals(this.displayName, other.displayName);
			}

			public override int GetHashCode()
			{
				// Handles a null display name by adding 0; the type name hash is multiplied by
				// 137.
				return 137 * this.fullTypeName.GetHashCode() + (this.displayName != null ? this.displayName.GetHashCode() : 0);
			}

			public override string ToString()
			{
				return "custom-data-source:" + this.fullTypeName + ":" + this.displayName;
			}
		}

		/// <summary>
		/// Forces Unsupported. The label falls back to the type name when there is no display name,
		/// and the name row is then left out of the tooltip.
		/// </summary>
		internal class CustomDataSourceDiff : DataTableDiff<CustomDataSourceKey>
		{
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, CustomDataSourceKey key)
			{
				context = context.WithIsSupported(false);

				string displayName = key.DisplayName;

				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_CustomDataSource);
				if (!string.IsNullOrEmpty(displayName))
				{
					details.Add(Resources.InformationFlowDiff_Property_CustomDataSourceName, displayName);
				}
				details.Add(Resources.InformationFlowDiff_Property_CustomDataSourceTypeName, key.FullTypeName);

				if (string.IsNullOrEmpty(displayName))
				{
					displayName = key.FullTypeName;
				}

				return InformationNodeSettings.Create(context, key.ToString(), displayName, details, this.Source, this.Columns);
			}
		}

		/// <summary>
		/// Identifies a custom data function by its type identifier name only.
		/// </summary>
		internal class CustomDataFunctionKey
		{
			private readonly string typeIdentifierName;

			public CustomDataFunctionKey(string typeIdentifierName)
			{
				this.typeIdentifierName = typeIdentifierName;
			}

			public override bool Equals(object obj)
			{
				CustomDataFunctionKey other = obj as CustomDataFunctionKey;
				if (other == null)
				{
					return false;
				}
				return Equals(this.typeIdentifierName, other.typeIdentifierName);
			}

			public string TypeIdentifierName
			{
				get
				{
					return typeIdentifierName;
				}
			}

			public override int GetHashCode()
			{
				return typeIdentifierName.GetHashCode();
			}

			public override string ToString()
			{
				return "custom-data-function:" + typeIdentifierName;
			}
		}

		/// <summary>
		/// Custom data function source with columns and a per-side display name.
		/// </summary>
		internal class CustomDataFunctionDiff : DataTableDiff<CustomDataFunctionKey>
		{
			private readonly PropertyDiff<string> displayName;

			public CustomDataFunctionDiff()
			{
				displayName = new PropertyDiff<string>();
			}

			public PropertyDiff<string> DisplayName
			{
				get { return this.displayName; }
			}

			/// <summary>
			/// Forces Unsupported for the node and its columns; the label is the current display
			/// name when available.
			/// </summary>
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, CustomDataFunctionKey customCalculationKey)
			{
				context = context.WithIsSupported(false);

				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_CustomDataFunction);
				details.Add(Resources.InformationFlowDiff_Property_CustomDataFunctionDisplayName, displayName);
				details.Add(Resources.InformationFlowDiff_Property_CustomDataFunctionTypeIdentifierName, customCalculationKey.TypeIdentifierName);

				string label = DisplayName.Value;

				return InformationNodeSettings.Create(context, customCalculationKey.ToString(), label, details, this.Source, this.Columns);
			}
		}

		/// <summary>
		/// Builds nodes for diffs keyed by a name plus a nameless key, such as query text or a
		/// script. It recognizes two kinds of change: a rename, where one nameless key has exactly
		/// one signed-only name and one current-only name, and a modification, where one name has
		/// exactly one signed-only and one current-only entry. Rename detection runs first, so
		/// renamed items are already merged into Both diffs before modification pairing.
		/// </summary>
		internal abstract class NamedDiffNodeCreator<TName, TKey, TNamedDiff> where TNamedDiff : ObjectDiff<NamedKey<TName, TKey>>, new()
		{
			/// <summary>
			/// Creates node settings for a single modified node, i.e. a name that has exactly one signed and one current difference.
			/// </summary>
			/// <param name="name">The name of the object whose signed representation is in signedKey and whose current representation
			/// is in currentKey.</param>
			/// <param name="signedKey">The key used for signed difference. </param>
			/// <param name="currentKey">The key used for current difference.</param>
			/// <param name="signedDiff">The signed difference.</param>
			/// <param name="currentDiff">The current difference.</param>
			/// <returns>The node settings for the modified node.</returns>
			protected abstract InformationNodeSettings CreateNodeSettingsForModifiedNode(NodeCreationContext context, TName name, TKey signedKey, TKey currentKey, TNamedDiff signedDiff, TNamedDiff currentDiff);

			/// <summary>
			/// Succeeds only when the name maps to exactly one diff; zero or several give false and
			/// default outputs.
			/// </summary>
			private static bool TryGetOnlyDiff(Dictionary<TName, Dictionary<NamedKey<TName, TKey>, TNamedDiff>> nameToNamedDiffs, TName name, out TKey key, out TNamedDiff diff)
			{
				Dictionary<NamedKey<TName, TKey>, TNamedDiff> queryDiffMap;
				if (nameToNamedDiffs.TryGetValue(name, out queryDiffMap) && queryDiffMap.Count == 1)
				{
					KeyValuePair<NamedKey<TName, TKey>, TNamedDiff> first = queryDiffMap.FirstOrDefault();
					key = first.Key.Key;
					diff = first.Value;
					return true;
				}
				else
				{
					key = default(TKey);
					diff = default(TNamedDiff);
					return false;
				}
			}

			/// <summary>
			/// A name counts as modified only with exactly one removed and exactly one added entry;
			/// e.g. two removed queries named Q and one added one leave all three as separate
			/// nodes.
			/// </summary>
			private static bool CanCreateModifiedQueryNode(TName queryName, Dictionary<TName, Dictionary<NamedKey<TName, TKey>, TNamedDiff>> namesToRemovedDiffs, Dictionary<TName, Dictionary<NamedKey<TName, TKey>, TNamedDiff>> namesToAddedDiffs)
			{
				TKey dummyKey;
				TNamedDiff dummyDiff;
				return TryGetOnlyDiff(namesToRemovedDiffs, queryName, out dummyKey, out dummyDiff) && TryGetOnlyDiff(namesToAddedDiffs, queryName, out dummyKey, out dummyDiff);
			}

			/// <summary>
			/// Applies the same test as CanCreateModifiedQueryNode and, on success, builds the node
			/// from the removed (signed) and added (current) entries.
			/// </summary>
			private bool TryCreateModifiedNode(NodeCreationContext context, TName name,
				Dictionary<TName, Dictionary<NamedKey<TName, TKey>, TNamedDiff>> nameToRemovedNamedDiffs,
				Dictionary<TName, Dictionary<NamedKey<TName, TKey>, TNamedDiff>> nameToAddedNamedDiffs,
				out InformationNodeSettings modifiedNode)
			{
				TKey removedQueryKey;
				TNamedDiff removedQueryDiff;
				if (TryGetOnlyDiff(nameToRemovedNamedDiffs, name, out removedQueryKey, out removedQueryDiff))
				{
					TKey addedQueryKey;
					TNamedDiff addedQueryDiff;
					if (TryGetOnlyDiff(nameToAddedNamedDiffs, name, out addedQueryKey, out addedQueryDiff))
					{
						modifiedNode = CreateNodeSettingsForModifiedNode(context, name, removedQueryKey, addedQueryKey, removedQueryDiff, addedQueryDiff);
						return true;
					}
				}

				modifiedNode = null;
				return false;
			}

			/// <summary>
			/// Unchanged entries become nodes directly. Signed-only and current-only entries are
			/// grouped by name so that pairs can become one Modified node, and every unpaired entry
			/// becomes a plain Deleted or Added node.
			/// </summary>
			private List<InformationNodeSettings> CreateNodeSettings(NodeCreationContext context, Dictionary<NamedKey<TName, TKey>, TNamedDiff> namedDiffs)
			{
				Dictionary<TName, Dictionary<NamedKey<TName, TKey>, TNamedDiff>> namesToRemovedDiffs = new Dictionary<TName, Dictionary<NamedKey<TName, TKey>, TNamedDiff>>();
				Dictionary<TName, Dictionary<NamedKey<TName, TKey>, TNamedDiff>> namesToAddedDiffs = new Dictionary<TName, Dictionary<NamedKey<TName, TKey>, TNamedDiff>>();

				List<InformationNodeSettings> grid = new List<InformationNodeSettings>();

				//
				// move all queries to temporary collections
				//
				// The InformationNodeSettings of all the queries that has no name change will be created,
				// after which the renamed queries will be handled
				//
				foreach (KeyValuePair<NamedKey<TName, TKey>, TNamedDiff> kv in namedDiffs)
				{
					NamedKey<TName, TKey> key = kv.Key;
					TName name = key.Name;
					TNamedDiff diff = kv.Value;
					if (diff.Source == Source.Both)
					{
						grid.Add(diff.CreateNodeSettings(context, key));
					}
					else if (diff.Source == Source.Signed)
					{
						GetOrCreateElement(namesToRemovedDiffs, name).Add(key, diff);
					}
					else if (diff.Source == Source.Current)
					{
						GetOrCreateElement(namesToAddedDiffs, name).Add(key, diff);
					}
					else
					{
						// Only Both, Signed or Current are expected; any other source stops node
						// creation.
						throw new InvalidOperationException("Unexpected source");
					}
				}

				//
				// Create nodes for modified queries
				//
				// if there is extacly 1 query with a certain name in the removedQueries and 1 query (not
				// necessarily the same) in addedQueries, this indicates that this query was renamed
				//
				foreach (KeyValuePair<TName, Dictionary<NamedKey<TName, TKey>, TNamedDiff>> kv in namesToRemovedDiffs)
				{
					TName name = kv.Key;
					Dictionary<NamedKey<TName, TKey>, TNamedDiff> map = kv.Value;
					// Paired names are skipped here and emitted once by the added loop below, so a
					// modification yields one node, not two.
					if (!CanCreateModifiedQueryNode(name, namesToRemovedDiffs, namesToAddedDiffs))
					{
						grid.AddRange(InformationNodeSettings.CreateNodes(context, map));
					}
				}

				foreach (KeyValuePair<TName, Dictionary<NamedKey<TName, TKey>, TNamedDiff>> kv in namesToAddedDiffs)
				{
					TName name = kv.Key;
					Dictionary<NamedKey<TName, TKey>, TNamedDiff> map = kv.Value;
					InformationNodeSettings node;
					// A pair produces one Modified node; otherwise each current-only entry under
					// this name becomes an Added node.
					if (TryCreateModifiedNode(context, name, namesToRemovedDiffs, namesToAddedDiffs, out node))
					{
						grid.Add(node);
					}
					else
					{
						grid.AddRange(InformationNodeSettings.CreateNodes(context, map));
					}
				}
				return grid;
			}

			/// <summary>
			/// Rebuilds the composite key for each name in the group and adds the diff unchanged.
			/// </summary>
			private static void AddToNamedDiffs(Dictionary<NamedKey<TName, TKey>, TNamedDiff> namedDiffs, TKey nameLessKey, Dictionary<TName, TNamedDiff> nameToNamedDiff)
			{
				foreach (KeyValuePair<TName, TNamedDiff> kv in nameToNamedDiff)
				{
					TName name = kv.Key;
					TNamedDiff diff = kv.Value;
					NamedKey<TName, TKey> nameKey = new NamedKey<TName, TKey>(name, nameLessKey);
					namedDiffs.Add(nameKey, diff);
				}
			}

			/// <summary>
			/// Within a group sharing one nameless key, Both entries are kept as they are. When
			/// exactly one name exists only in signed and one only in current, it counts as a
			/// rename and a merged Both diff is stored under the current name. Example: text S
			/// named A in signed and B in current becomes one unmodified entry named B. Any other
			/// mix is passed through.
			/// </summary>
			private void DetectRenames(Dictionary<NamedKey<TName, TKey>, TNamedDiff> mergedNamedDiffs, TKey nameLessKey, Dictionary<TName, TNamedDiff> nameToNamedDiffs)
			{
				Dictionary<TName, TNamedDiff> signedQueries = new Dictionary<TName, TNamedDiff>();
				Dictionary<TName, TNamedDiff> currentQueries = new Dictionary<TName, TNamedDiff>();
				foreach (KeyValuePair<TName, TNamedDiff> kv in nameToNamedDiffs)
				{
					TName name = kv.Key;
					TNamedDiff diff = kv.Value;
					Source source = diff.Source;
					if (source == Source.Both)
					{
						NamedKey<TName, TKey> nameKey = new NamedKey<TName, TKey>(name, nameLessKey);
						mergedNamedDiffs.Add(nameKey, diff);
					}
					else if (source == Source.Signed)
					{
						signedQueries.Add(name, diff);
					}
					else if (source == Source.Current)
					{
						currentQueries.Add(name, diff);
					}
				}

				if (signedQueries.Count == 1 && currentQueries.Count == 1)
				{
					KeyValuePair<TName, TNamedDiff> signed = signedQueries.FirstOrDefault();
					KeyValuePair<TName, TNamedDiff> current = currentQueries.FirstOrDefault();
					TName name = current.Key;
					TNamedDiff signedDiff = signed.Value;
					TNamedDiff currentDiff = current.Value;
					// The signed name is dropped; the merged entry is stored under the current
					// name.
					NamedKey<TName, TKey> nameKey = new NamedKey<TName, TKey>(name, nameLessKey);
					TNamedDiff mergedDiff = MergeRenamedDiff(signedDiff, currentDiff);
					mergedNamedDiffs.Add(nameKey, mergedDiff);
				}
				else
				{
					AddToNamedDiffs(mergedNamedDiffs, nameLessKey, signedQueries);
					AddToNamedDiffs(mergedNamedDiffs, nameLessKey, currentQueries);
				}
			}

			/// <summary>
			/// Groups entries by nameless key, runs the per-group rename check and returns a new
			/// dictionary; the input dictionary is only read.
			/// </summary>
			private Dictionary<NamedKey<TName, TKey>, TNamedDiff> DetectRenames(Dictionary<NamedKey<TName, TKey>, TNamedDiff> namedDiffs)
			{
				Dictionary<TKey, Dictionary<TName, TNamedDiff>> queryNameLessKeyToNameToDiffs = new Dictionary<TKey, Dictionary<TName, TNamedDiff>>();
				foreach (KeyValuePair<NamedKey<TName, TKey>, TNamedDiff> kv in namedDiffs)
				{
					NamedKey<TName, TKey> namedKey = kv.Key;
					TNamedDiff diff = kv.Value;
					TName name = namedKey.Name;
					TKey nameLessKey = namedKey.Key;
					GetOrCreateElement(queryNameLessKeyToNameToDiffs, nameLessKey).Add(name, diff);
				}

				Dictionary<NamedKey<TName, TKey>, TNamedDiff> mergedNamedDiffs = new Dictionary<NamedKey<TName, TKey>, TNamedDiff>();
				foreach (KeyValuePair<TKey, Dictionary<TName, TNamedDiff>> kv in queryNameLessKeyToNameToDiffs)
				{
					TKey nameLessKey = kv.Key;
					Dictionary<TName, TNamedDiff> nameToNamedDiffs = kv.Value;
					DetectRenames(mergedNamedDiffs, nameLessKey, nameToNamedDiffs);
				}
				return mergedNamedDiffs;
			}

			/// <summary>
			/// Subclasses build the combined Both diff for a rename from its signed and current
			/// halves.
			/// </summary>
			protected abstract TNamedDiff MergeRenamedDiff(TNamedDiff signedDiff, TNamedDiff currentDiff);

			/// <summary>
			/// Entry point for containers and CreateGridSettings; the nodes come out in dictionary
			/// enumeration order until the grid sorts them.
			/// </summary>
			internal List<InformationNodeSettings> DetectsRenamesAndCreateNodeSettings(NodeCreationContext context, Dictionary<NamedKey<TName, TKey>, TNamedDiff> namedDiffs)
			{
				var mergedNamedDiffs = DetectRenames(namedDiffs);
				return CreateNodeSettings(context, mergedNamedDiffs);
			}
		}

		/// <summary>
		/// Rename and modification handling shared by connector custom queries and database data
		/// source queries, whose diffs hold columns.
		/// </summary>
		internal abstract class QueryNodeCreator<TNamedDiff> : NamedDiffNodeCreator<string, QueryKey, TNamedDiff>
			where TNamedDiff : DataTableDiff<NamedKey<string, QueryKey>>, new()
		{
			/// <summary>
			/// Creates node settings for a single modified query.
			/// </summary>
			/// <param name="queryName">The name of the query.</param>
			/// <param name="signedKey">The key of the signed query.</param>
			/// <param name="currentKey">The key of the current query.</param>
			/// <param name="columnNodes">The nodes for the columns of the query.</param>
			/// <returns>The node settings for the modified query.</returns>
			protected abstract InformationNodeSettings CreateNodeSettingsForModifiedQuery(string queryName, QueryKey signedKey, QueryKey currentKey, List<InformationNodeSettings> columnNodes);

			private static Dictionary<ColumnKey, DataColumnDiff> MergeColumnDiffs(TNamedDiff signedQueryDiff, TNamedDiff currentQueryDiff)
			{
				// Union of both queries' columns: a column key found in both becomes Both and
				// shows Unmodified, the others stay Deleted or Added.
				Dictionary<ColumnKey, DataColumnDiff> mergedColumns = new Dictionary<ColumnKey, DataColumnDiff>();
				DataColumnDiff.MergeColumns(mergedColumns, signedQueryDiff.Columns);
				DataColumnDiff.MergeColumns(mergedColumns, currentQueryDiff.Columns);
				return mergedColumns;
			}

			protected override InformationNodeSettings CreateNodeSettingsForModifiedNode(NodeCreationContext context, string name, QueryKey signedKey, QueryKey currentKey, TNamedDiff signedDiff, TNamedDiff currentDiff)
			{
				Dictionary<ColumnKey, DataColumnDiff> columns = MergeColumnDiffs(signedDiff, currentDiff);
				// Column nodes get the in-query column-name label, as under unmodified query
				// nodes.
				context = context.WithNamePropertyForColumnsOverride(Resources.InformationFlowDiff_Property_ColumnNameInQuery);
				// column diffs may have been rename, so we need to detect modifications on a deeper level
				List<InformationNodeSettings> columnNodes = InformationNodeSettings.CreateNodes(context, columns);
				// The subclass decides the tooltip and label; the status is Modified.
				return CreateNodeSettingsForModifiedQuery(name, signedKey, currentKey, columnNodes);
			}

			protected override TNamedDiff MergeRenamedDiff(TNamedDiff signedDiff, TNamedDiff currentDiff)
			{
				// The merged query is Both, so its node shows Unmodified while its column children
				// still show which columns came or went.
				TNamedDiff mergedDiff = new TNamedDiff();
				mergedDiff.AddSource(Source.Both);
				DataColumnDiff.MergeColumns(mergedDiff.Columns, signedDiff.Columns);
				DataColumnDiff.MergeColumns(mergedDiff.Columns, currentDiff.Columns);
				return mergedDiff;
			}
		}

		/// <summary>
		/// Modified connector query node: the id uses the name and the current text, the label is
		/// the name, and the tooltip lists the current and the previous query text.
		/// </summary>
		internal sealed class ConnectorCustomQueryNodeCreator : QueryNodeCreator<ConnectorNamedCustomQueryDiff>
		{
			protected override InformationNodeSettings CreateNodeSettingsForModifiedQuery(string queryName, QueryKey signedKey, QueryKey currentKey, List<InformationNodeSettings> columnNodes)
			{
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_ConnectorCustomQuery);
				details.Add(Resources.InformationFlowDiff_Property_CustomQueryName, queryName);
				details.Add(Resources.InformationFlowDiff_Property_CustomQuery, currentKey.Query);
				details.Add(Resources.Resources_InformationFlowDiff_Property_PreviousCustomQuery, signedKey.Query);

				return new InformationNodeSettings(new NamedKey<string, QueryKey>(queryName, currentKey).ToString(), queryName, details, StatusSettings.Modified, columnNodes);
			}
		}

		/// <summary>
		/// Modified database query node: label and rows as for an unmodified query using the
		/// current SQL, plus a row with the previous SQL.
		/// </summary>
		internal class DatabaseDatasourceQueryNodeCreator : QueryNodeCreator<DatabaseDatasourceNamedQueryDiff>
		{
			protected override InformationNodeSettings CreateNodeSettingsForModifiedQuery(string queryName, QueryKey signedKey, QueryKey currentKey, List<InformationNodeSettings> columnNodes)
			{
				string label = DatabaseDatasourceNamedQueryDiff.GetDisplayString(queryName, currentKey);
				Details details = DatabaseDatasourceNamedQueryDiff.GetDetails(queryName, currentKey);
				details.Add(Resources.InformationFlowDiff_Property_DatabaseDatasource_PreviousSqlStatement, signedKey.Query);

				return new InformationNodeSettings(new NamedKey<string, QueryKey>(queryName, currentKey).ToString(), label, details, StatusSettings.Modified, columnNodes);
			}
		}

		/// <summary>
		/// Data functions are keyed by display names plus type and script. A modification is a
		/// changed type or script under the same names; a rename is changed names for the same type
		/// and script.
		/// </summary>
		internal sealed class DataFunctionNodeCreator : NamedDiffNodeCreator<DataFunctionName, DataFunctionKey, NamedDataFunctionDiff>
		{
			/// <summary>
			/// Merges output parameter diffs by output key, combining sources, display names and
			/// columns.
			/// </summary>
			private static void MergeOutputs(Dictionary<DataFunctionOutputParameterKey, NamedDataFunctionOutputParameterDiff> targetOutputDiffs, Dictionary<DataFunctionOutputParameterKey, NamedDataFunctionOutputParameterDiff> outputDiffs)
			{
				foreach (KeyValuePair<DataFunctionOutputParameterKey, NamedDataFunctionOutputParameterDiff> kv in outputDiffs)
				{
					DataFunctionOutputParameterKey key = kv.Key;
					NamedDataFunctionOutputParameterDiff diff = kv.Value;

					GetOrCreateElement(targetOutputDiffs, key).Merge(diff);
				}
			}

			private static Dictionary<DataFunctionOutputParameterKey, NamedDataFunctionOutputParameterDiff> MergeOutputDiffs(NamedDataFunctionDiff removedDataFunctionDiff, NamedDataFunctionDiff addedDataFunctionDiff)
			{
				Dictionary<DataFunctionOutputParameterKey, NamedDataFunctionOutputParameterDiff> mergedOutput = new Dictionary<DataFunctionOutputParameterKey, NamedDataFunctionOutputParameterDiff>();
				MergeOutputs(mergedOutput, removedDataFunctionDiff.Children);
				MergeOutputs(mergedOutput, addedDataFunctionDiff.Children);
				return mergedOutput;
			}

			protected override InformationNodeSettings CreateNodeSettingsForModifiedNode(NodeCreationContext context, DataFunctionName name, DataFunctionKey signedKey, DataFunctionKey currentKey, NamedDataFunctionDiff signedDiff, NamedDataFunctionDiff currentDiff)
			{
				// Output nodes are built from the merged outputs, so an output found on both sides
				// shows as unmodified under the Modified function.
				Dictionary<DataFunctionOutputParameterKey, NamedDataFunctionOutputParameterDiff> outputs = MergeOutputDiffs(signedDiff, currentDiff);
				// column diffs may have been rename, so we need to detect modifications on a deeper level
				List<InformationNodeSettings> outputNodes = InformationNodeSettings.CreateNodes(context, outputs);

				// The type display name in the tooltip comes from the current side.
				var typeIdentifierDisplayName = currentDiff.TypeIdentifierDisplayName.Value;
				return NamedDataFunctionDiff.CreateModifiedNodeSettings(name, signedKey, currentKey, typeIdentifierDisplayName, outputNodes);
			}

			/// <summary>
			/// Each half contributes only its own side of the type display name, so the merged
			/// property holds both values; the outputs are merged the same way.
			/// </summary>
			protected override NamedDataFunctionDiff MergeRenamedDiff(NamedDataFunctionDiff signedDiff, NamedDataFunctionDiff currentDiff)
			{
				NamedDataFunctionDiff mergedDiff = new NamedDataFunctionDiff();
				mergedDiff.AddSource(Source.Both);
				mergedDiff.TypeIdentifierDisplayName.Merge(signedDiff.TypeIdentifierDisplayName);
				mergedDiff.TypeIdentifierDisplayName.Merge(currentDiff.TypeIdentifierDisplayName);
				MergeOutputs(mergedDiff.Children, signedDiff.Children);
				MergeOutputs(mergedDiff.Children, currentDiff.Children);
				return mergedDiff;
			}
		}

		/// <summary>
		/// Expression functions have no children. A modification records the previous and current
		/// script names, and a rename collapses into an empty Both diff.
		/// </summary>
		internal sealed class ExpressionFunctionNodeCreator : NamedDiffNodeCreator<string, DataFunctionKey, NamedExpressionFunctionDiff>
		{
			protected override InformationNodeSettings CreateNodeSettingsForModifiedNode(NodeCreationContext context, string name, DataFunctionKey signedKey, DataFunctionKey currentKey, NamedExpressionFunctionDiff signedDiff, NamedExpressionFunctionDiff currentDiff)
			{
				return NamedExpressionFunctionDiff.CreateModifiedNodeSettings(name, signedKey, currentKey);
			}

			protected override NamedExpressionFunctionDiff MergeRenamedDiff(NamedExpressionFunctionDiff signedDiff, NamedExpressionFunctionDiff currentDiff)
			{
				NamedExpressionFunctionDiff mergedDiff = new NamedExpressionFunctionDiff();
				mergedDiff.AddSource(Source.Both);
				return mergedDiff;
			}
		}

		/// <summary>
		/// Text-only connector query kept for column subset tracking; it is not rendered, and
		/// asking it for a node throws.
		/// </summary>
		internal class ConnectorCustomQueryDiff : DataTableDiff<QueryKey>
		{
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, QueryKey key)
			{
				throw new InvalidOperationException("Attempt to create node settings for a custom query diff");
			}
		}

		/// <summary>
		/// Identifies a database by its non-server attributes, compared pairwise by position; the
		/// same attributes in another order count as a different database.
		/// </summary>
		internal class ConnectorDatabaseKey
		{
			private readonly ImmutableList<KeyValuePair<string, string>> attributes;

			public ConnectorDatabaseKey(ImmutableList<KeyValuePair<string, string>> attributes)
			{
				this.attributes = attributes;
			}

			public ImmutableList<KeyValuePair<string, string>> Attributes
			{
				get
				{
					return attributes;
				}
			}

			public override bool Equals(object obj)
			{
				// Assumes that attributes are already sorted, cost of comparing the entire list is lower than cost of copy to ordered list
				ConnectorDatabaseKey other = obj as ConnectorDatabaseKey;
				if (other == null)
				{
					return false;
				}
				if (this.attributes.Count != other.attributes.Count)
				{
					return false;
				}
				for (int i = 0; i < this.attributes.Count; i++)
				{
					KeyValuePair<string, string> myAttribute = this.attributes[i];
					KeyValuePair<string, string> otherAttribute = other.attributes[i];
					// Keys and values are compared with ordinal string equality.
					if (!myAttribute.Key.Equals(otherAttribute.Key) || !myAttribute.Value.Equals(otherAttribute.Value))
					{
						return false;
					}
				}
				return true;
			}

			public override int GetHashCode()
			{
				// An order-dependent hash that matches the positional Equals.
				int hash = 0;
				foreach (KeyValuePair<string, string> attribute in this.attributes)
				{
					hash = 137 * hash + attribute.Key.GetHashCode();
					hash = 137 * hash + attribute.Value.GetHashCode();
				}
				return hash;
			}

			public override string ToString()
			{
				// Joins the pairs using KeyValuePair's bracketed text, e.g. [Database, x]:[Port,
				// y].
				return string.Join(":", this.attributes);
			}
		}

		/// <summary>
		/// Middle level of the connector tree: children are tables and named custom queries, while
		/// text-only queries serve only subset tracking.
		/// </summary>
		internal class ConnectorDatabaseDiff : ObjectDiff<ConnectorDatabaseKey>
		{
			private readonly Dictionary<string, ConnectorTableDiff> tables = new Dictionary<string, ConnectorTableDiff>();
			private readonly Dictionary<QueryKey, ConnectorCustomQueryDiff> customQueries = new Dictionary<QueryKey, ConnectorCustomQueryDiff>();
			private readonly Dictionary<NamedKey<string, QueryKey>, ConnectorNamedCustomQueryDiff> namedCustomQueries = new Dictionary<NamedKey<string, QueryKey>, ConnectorNamedCustomQueryDiff>();

			public ConnectorDatabaseDiff()
			{
			}

			public Dictionary<QueryKey, ConnectorCustomQueryDiff> CustomQueries
			{
				get
				{
					return customQueries;
				}
			}

			public Dictionary<NamedKey<string, QueryKey>, ConnectorNamedCustomQueryDiff> NamedCustomQueries
			{
				get
				{
					return namedCustomQueries;
				}
			}

			public Dictionary<string, ConnectorTableDiff> Tables
			{
				get
				{
					return tables;
				}
			}

			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, ConnectorDatabaseKey databaseKey)
			{
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_ConnectorDatabase);
				List<string> labelTokens = new List<string>();
				foreach (KeyValuePair<string, string> keyValue in databaseKey.Attributes)
				{
					// The attribute named Database gets a localized property name; the others show
					// their raw key.
					if (keyValue.Key.Equals("Database"))
					{
						details.Add(Resources.InformationFlowDiff_Property_ConnectorDatabase, keyValue.Value);
					}
					else
					{
						details.Add(keyValue.Key, keyValue.Value);
					}
					// Every attribute value becomes one label line, in attribute order.
					labelTokens.Add(keyValue.Value);
				}

				string label = string.Join(Environment.NewLine, labelTokens);

				List<InformationNodeSettings> grid = new List<InformationNodeSettings>();
				grid.AddRange(InformationNodeSettings.CreateNodes(context, this.tables));

				ConnectorCustomQueryNodeCreator creator = new ConnectorCustomQueryNodeCreator();
				// Named queries go through rename and modification detection; tables are rendered
				// directly.
				grid.AddRange(creator.DetectsRenamesAndCreateNodeSettings(context, this.namedCustomQueries));

				return InformationNodeSettings.Create(context, databaseKey.ToString(), label, details, this.Source, grid);
			}
		}

		/// <summary>
		/// Identifies a connector server by URL, connector type id and credentials origin together.
		/// </summary>
		internal class ConnectorServerKey
		{
			private readonly string serverUrl;
			private readonly string typeId;
			private readonly CredentialsOrigin credentialsOrigin;

			public ConnectorServerKey(string serverUrl, string typeId, CredentialsOrigin credentialsOrigin)
			{
				this.serverUrl = serverUrl;
				this.typeId = typeId;
				this.credentialsOrigin = credentialsOrigin;
			}

			public string ServerUrl
			{
				get
				{
					return serverUrl;
				}
			}

			public CredentialsOrigin CredentialsOrigin
			{
				get
				{
					return credentialsOrigin;
				}
			}

			public override bool Equals(object obj)
			{
				ConnectorServerKey other = obj as ConnectorServerKey;
				if (other == null)
				{
					return false;
				}
				else
				{
					return serverUrl == other.serverUrl && typeId == other.typeId && credentialsOrigin == other.credentialsOrigin;
				}
			}

			public override int GetHashCode()
			{
				// Nests the three hashes with the factor 137, in field order.
				return 137 * (137 * serverUrl.GetHashCode() + typeId.GetHashCode()) + credentialsOrigin.GetHashCode();
			}

			public override string ToString()
			{
				// Type id, URL and credentials origin joined with colons serve as the node id.
				return typeId + ":" + serverUrl + ":" + credentialsOrigin.ToString();
			}
		}

		internal class ConnectorServerDiff : ContainerDiff<ConnectorServerKey, ConnectorDatabaseKey, ConnectorDatabaseDiff>
		{
			private readonly PropertyDiff<string> typeIdDisplayName;

			public ConnectorServerDiff()
			{
				typeIdDisplayName = new PropertyDiff<string>();
			}

			public PropertyDiff<string> TypeIdDisplayName
			{
				get { return typeIdDisplayName; }
			}

			/// <summary>
			/// Top level of the connector tree; its database children are built with the same
			/// context.
			/// </summary>
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, ConnectorServerKey serverKey)
			{
				string serverUrl = serverKey.ServerUrl;

				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_ConnectorServer);
				details.Add(Resources.InformationFlowDiff_Property_ConnectorType, typeIdDisplayName);
				if (!String.IsNullOrEmpty(serverUrl))
				{
					details.Add(Resources.InformationFlowDiff_Property_ConnectorUrl, serverUrl);
				}
				// Any credentials origin other than User is shown as system.
				string credentialsOriginValue = serverKey.CredentialsOrigin == CredentialsOrigin.User ? Resources.InformationFlowDiff_Property_CredentialsOrigin_User : Resources.InformationFlowDiff_Property_CredentialsOrigin_System;
				details.Add(Resources.InformationFlowDiff_Property_CredentialsOrigin, credentialsOriginValue);

				// The label is the connector type name, plus the URL on a second line when one
				// exists.
				StringBuilder label = new StringBuilder();
				string displayName = typeIdDisplayName.Value;
				label.Append(displayName);
				if (!String.IsNullOrEmpty(serverUrl))
				{
					label.AppendLine();
					label.Append(serverUrl);
				}

				return InformationNodeSettings.Create(context, serverKey.ToString(), label.ToString(), details, this.Source, Children);
			}
		}

		/// <summary>
		/// Top node for database data sources, keyed by connection string; only the named queries
		/// are rendered below it.
		/// </summary>
		internal class DatabaseDatasourceConnectionDiff : ObjectDiff<string>
		{
			private readonly Dictionary<QueryKey, DatabaseDatasourceQueryDiff> queries = new Dictionary<QueryKey, DatabaseDatasourceQueryDiff>();
			private readonly Dictionary<NamedKey<string, QueryKey>, DatabaseDatasourceNamedQueryDiff> namedQueries = new Dictionary<NamedKey<string, QueryKey>, DatabaseDatasourceNamedQueryDiff>();

			public DatabaseDatasourceConnectionDiff()
			{
			}

			public Dictionary<QueryKey, DatabaseDatasourceQueryDiff> Queries
			{
				get
				{
					return this.queries;
				}
			}

			public Dictionary<NamedKey<string, QueryKey>, DatabaseDatasourceNamedQueryDiff> NamedQueries
			{
				get
				{
					return this.namedQueries;
				}
			}

			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, string connectionString)
			{
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_DatabaseDataSourceConnection);
				details.Add(Resources.InformationFlowDiff_Property_DatabaseDatasource_ConnectionString, connectionString);

				var grid = new List<InformationNodeSettings>();

				DatabaseDatasourceQueryNodeCreator creator = new DatabaseDatasourceQueryNodeCreator();
				grid.AddRange(creator.DetectsRenamesAndCreateNodeSettings(context, this.namedQueries));

				return InformationNodeSettings.Create(context, connectionString, connectionString, details, this.Source, grid);
			}
		}

		/// <summary>
		/// Display identity of a data function: the definition name plus the ordered output display
		/// names, compared element by element.
		/// </summary>
		internal class DataFunctionName
		{
			private readonly string functionDefinitionDisplayName;
			private readonly ImmutableList<string> outputParameterDisplaynames;

			public DataFunctionName(string functionDefinitionDisplayName, ImmutableList<string> outputParameterDisplaynames)
			{
				this.functionDefinitionDisplayName = functionDefinitionDisplayName;
				this.outputParameterDisplaynames = outputParameterDisplaynames;
			}

			public override bool Equals(object obj)
			{
				DataFunctionName other = obj as DataFunctionName;
				if (other == null)
				{
					return false;
				}

				if (!functionDefinitionDisplayName.Equals(other.functionDefinitionDisplayName))
				{
					return false;
				}
				if (outputParameterDisplaynames.Count != other.outputParameterDisplaynames.Count)
				{
					return false;
				}

				for (int i = 0; i < outputParameterDisplaynames.Count; i++)
				{
					if (!outputParameterDisplaynames[i].Equals(other.outputParameterDisplaynames[i]))
					{
						return false;
					}
				}

				return true;
			}

			public string FunctionDefinitionDisplayName
			{
				get
				{
					return functionDefinitionDisplayName;
				}
			}

			public ImmutableList<string> OutputParameterDisplaynames
			{
				get
				{
					return outputParameterDisplaynames;
				}
			}

			public override int GetHashCode()
			{
				// Starts from the definition name hash and folds in each output name with the
				// factor 137.
				int hash = functionDefinitionDisplayName.GetHashCode();
				foreach (string outputParameterDisplayname in outputParameterDisplaynames)
				{
					hash = 137 * hash + outputParameterDisplayname.GetHashCode();
				}
				return hash;
			}

			public override string ToString()
			{
				return "data-function:" + functionDefinitionDisplayName + ":" + String.Join(":", outputParameterDisplaynames);
			}
		}

		/// <summary>
		/// Identifies a data function by type identifier name and script or function name together.
		/// </summary>
		internal class DataFunctionKey
		{
			private readonly string typeIdentifierName;
			private readonly string scriptOrFunctionName;

			public DataFunctionKey(string typeIdentifierName, string scriptOrFunctionName)
			{
				this.typeIdentifierName = typeIdentifierName;
				this.scriptOrFunctionName = scriptOrFunctionName;
			}

			public override bool Equals(object obj)
			{
				DataFunctionKey other = obj as DataFunctionKey;
				if (other == null)
				{
					return false;
				}
				return Equals(typeIdentifierName, other.typeIdentifierName) && Equals(scriptOrFunctionName, other.scriptOrFunctionName);
			}

			public string TypeIdentifierName
			{
				get
				{
					return typeIdentifierName;
				}
			}

			public string ScriptOrFunctionName
			{
				get
				{
					return scriptOrFunctionName;
				}
			}

			public override int GetHashCode()
			{
				return 137 * (this.typeIdentifierName.GetHashCode()) + this.scriptOrFunctionName.GetHashCode();
			}

			public override string ToString()
			{
				return "data-function:" + typeIdentifierName + ":" + scriptOrFunctionName;
			}
		}

		/// <summary>
		/// Pairs a display name with a nameless key. Equality needs both parts to match, so the
		/// same query or script can appear under several names as separate entries.
		/// </summary>
		internal class NamedKey<TName, TKey>
		{
			private readonly TName name;
			private readonly TKey key;

			public NamedKey(TName name, TKey key)
			{
				this.name = name;
				this.key = key;
			}

			public override bool Equals(object obj)
			{
				NamedKey<TName, TKey> other = obj as NamedKey<TName, TKey>;
				if (other == null)
				{
					return false;
				}
				return Equals(this.name, other.name) && Equals(this.key, other.key);
			}

			public TName Name
			{
				get
				{
					return name;
				}
			}

			public TKey Key
			{
				get
				{
					return key;
				}
			}

			public override int GetHashCode()
			{
				// Combines the name hash and the key hash with the factor 137.
				return 137 * (this.name.GetHashCode()) + this.key.GetHashCode();
			}

			public override string ToString()
			{
				// The prefixed id combines the name's and the key's own text.
				return "named-key:" + this.name.ToString() + ":" + this.key.ToString();
			}
		}

		/// <summary>
		/// Nameless data function with output parameter children, kept for subset tracking; asking
		/// it for a node throws.
		/// </summary>
		internal class DataFunctionDiff : ContainerDiff<DataFunctionKey, DataFunctionOutputParameterKey, DataFunctionOutputParameterDiff>
		{
			public DataFunctionDiff()
			{
			}

			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, DataFunctionKey key)
			{
				throw new InvalidOperationException("Attempt to create node settings for a data function diff");
			}
		}

		/// <summary>
		/// Named data function rendered in the grid, with per-side type display name and named
		/// output children.
		/// </summary>
		internal class NamedDataFunctionDiff : ContainerDiff<NamedKey<DataFunctionName, DataFunctionKey>, DataFunctionOutputParameterKey, NamedDataFunctionOutputParameterDiff>
		{
			private readonly PropertyDiff<string> typeIdentifierDisplayName;

			public NamedDataFunctionDiff()
			{
				typeIdentifierDisplayName = new PropertyDiff<string>();
			}

			public PropertyDiff<string> TypeIdentifierDisplayName
			{
				get { return typeIdentifierDisplayName; }
			}

			/// <summary>
			/// Node for an unchanged, added or deleted function: the label is the definition name,
			/// and the children are the output parameter nodes.
			/// </summary>
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, NamedKey<DataFunctionName, DataFunctionKey> namedKey)
			{
				DataFunctionKey key = namedKey.Key;
				string name = namedKey.Name.FunctionDefinitionDisplayName;
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_DataFunction);
				details.Add(Resources.InformationFlowDiff_Property_DataFunctionName, name);
				details.Add(Resources.InformationFlowDiff_Property_DataFunctionType, TypeIdentifierDisplayName);
				details.Add(Resources.InformationFlowDiff_Property_DataFunctionScript, key.ScriptOrFunctionName);
				return InformationNodeSettings.Create(context, namedKey.ToString(), name, details, this.Source, this.Children);
			}

			/// <summary>
			/// Modified node whose id uses the current key; the tooltip shows the current and the
			/// previous script, and the given output nodes become its children.
			/// </summary>
			internal static InformationNodeSettings CreateModifiedNodeSettings(DataFunctionName dataFunctionName, DataFunctionKey signedKey, DataFunctionKey currentKey, string typeIdentifierDisplayName, List<InformationNodeSettings> outputNodes)
			{
				string dataFunctionDisplayName = dataFunctionName.FunctionDefinitionDisplayName;
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_DataFunction);
				details.Add(Resources.InformationFlowDiff_Property_DataFunctionName, dataFunctionDisplayName);
				details.Add(Resources.InformationFlowDiff_Property_DataFunctionType, typeIdentifierDisplayName);
				details.Add(Resources.InformationFlowDiff_Property_DataFunctionScript, currentKey.ScriptOrFunctionName);
				details.Add(Resources.InformationFlowDiff_Property_PreviousDataFunctionScript, signedKey.ScriptOrFunctionName);

				return new InformationNodeSettings(new NamedKey<DataFunctionName, DataFunctionKey>(dataFunctionName, currentKey).ToString(), dataFunctionDisplayName, details, StatusSettings.Modified, outputNodes);
			}
		}

		/// <summary>
		/// Identifies an output parameter by its script-side name only.
		/// </summary>
		internal class DataFunctionOutputParameterKey
		{
			private readonly string outputParameterName;

			public DataFunctionOutputParameterKey(string outputParameterName)
			{
				this.outputParameterName = outputParameterName;
			}

			public override bool Equals(object obj)
			{
				DataFunctionOutputParameterKey other = obj as DataFunctionOutputParameterKey;
				if (other == null)
				{
					return false;
				}
				return Equals(outputParameterName, other.outputParameterName);
			}

			public string OutputParameterName
			{
				get
				{
					return outputParameterName;
				}
			}

			public override int GetHashCode()
			{
				return outputParameterName.GetHashCode();
			}

			public override string ToString()
			{
				return "data-function-output:" + outputParameterName;
			}
		}

		/// <summary>
		/// Nameless output parameter holding columns for subset tracking; asking it for a node
		/// throws.
		/// </summary>
		internal class DataFunctionOutputParameterDiff : DataTableDiff<DataFunctionOutputParameterKey>
		{
			public DataFunctionOutputParameterDiff()
			{
			}

			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, DataFunctionOutputParameterKey key)
			{
				throw new InvalidOperationException("Attempt to create node settings for a data function output parameter diff");
			}
		}

		/// <summary>
		/// Output parameter shown in the grid, with a per-side display name and columns.
		/// </summary>
		internal class NamedDataFunctionOutputParameterDiff : DataTableDiff<DataFunctionOutputParameterKey>
		{
			private readonly PropertyDiff<string> outputParameterDisplayName;

			public NamedDataFunctionOutputParameterDiff()
			{
				outputParameterDisplayName = new PropertyDiff<string>();
			}

			/// <summary>
			/// Combines sources, display names and columns; used when a renamed or modified
			/// function's outputs are merged.
			/// </summary>
			public void Merge(NamedDataFunctionOutputParameterDiff other)
			{
				this.AddSource(other.Source);
				this.outputParameterDisplayName.Merge(other.outputParameterDisplayName);
				DataColumnDiff.MergeColumns(this.Columns, other.Columns);
			}

			public PropertyDiff<string> OutputParameterDisplayName
			{
				get { return outputParameterDisplayName; }
			}

			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, DataFunctionOutputParameterKey key)
			{
				// Columns below describe their name property as a name in the data function
				// output.
				context = context.WithNamePropertyForColumnsOverride(Resources.InformationFlowDiff_Property_ColumnNameInDataFunctionOutput);

				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_DataFunctionOutput);
				details.Add(Resources.InformationFlowDiff_Property_DataFunctionOutputName, outputParameterDisplayName);
				details.Add(Resources.InformationFlowDiff_Property_DataFunctionOutputScriptParameterName, key.OutputParameterName);

				string label = this.OutputParameterDisplayName.Value;

				return InformationNodeSettings.Create(context, key.ToString(), label, details, this.Source, this.Columns);
			}
		}

		/// <summary>
		/// Expression function entry without children.
		/// </summary>
		internal class NamedExpressionFunctionDiff : ObjectDiff<NamedKey<string, DataFunctionKey>>
		{
			public NamedExpressionFunctionDiff()
			{
			}

			/// <summary>
			/// The label is the display name; the tooltip shows the name and the script or function
			/// name.
			/// </summary>
			public override InformationNodeSettings CreateNodeSettings(NodeCreationContext context, NamedKey<string, DataFunctionKey> namedKey)
			{
				DataFunctionKey key = namedKey.Key;
				string name = namedKey.Name;
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_ExpressionFunction);
				details.Add(Resources.InformationFlowDiff_Property_ExpressionFunctionName, name);
				details.Add(Resources.InformationFlowDiff_Property_ExpressionFunctionScript, key.ScriptOrFunctionName);
				return InformationNodeSettings.Create(context, namedKey.ToString(), name, details, this.Source, new List<InformationNodeSettings>());
			}

			/// <summary>
			/// Modified node whose id uses the current key; the tooltip shows the current and the
			/// previous script.
			/// </summary>
			internal static InformationNodeSettings CreateModifiedNodeSettings(string expressionFunctionName, DataFunctionKey signedKey, DataFunctionKey currentKey)
			{
				Details details = new Details(Resources.InformationFlowDiff_TooltipHeader_ExpressionFunction);
				details.Add(Resources.InformationFlowDiff_Property_ExpressionFunctionName, expressionFunctionName);
				details.Add(Resources.InformationFlowDiff_Property_ExpressionFunctionScript, currentKey.ScriptOrFunctionName);
				details.Add(Resources.InformationFlowDiff_Property_PreviousExpressionFunctionScript, signedKey.ScriptOrFunctionName);

				return new InformationNodeSettings(new NamedKey<string, DataFunctionKey>(expressionFunctionName, currentKey).ToString(), expressionFunctionName, details, StatusSettings.Modified, new List<InformationNodeSettings>());
			}
		}

		/// <summary>
		/// One display grid: a header per tree depth, the top-level nodes, and a label function
		/// keyed by depth, plurality and status.
		/// </summary>
		internal class GridSettings
		{
			private readonly InformationNodeSettings.LabelAtDepthDelegate labelAtDepth;

			private readonly string[] headers;
			private readonly List<InformationNodeSettings> flows;

			public GridSettings(string[] headers, List<InformationNodeSettings> flows, InformationNodeSettings.LabelAtDepthDelegate labelAtDepth = null)
			{
				this.headers = headers;
				this.flows = flows;
				// Without a custom function, the header for a depth becomes its label and deeper
				// levels get none.
				this.labelAtDepth = labelAtDepth ?? HeaderLabelAtDepth;
			}

			public List<InformationNodeSettings> Flows
			{
				get
				{
					return flows;
				}
			}

			public string[] Headers
			{
				get
				{
					return headers;
				}
			}

			public JsonBundle ToBundle()
			{
				IEnumerable<JsonBundle> flowBundles = from c in this.flows select c.ToBundle();
				// Serializes the headers and each flow's node tree; labels appear only if
				// SortAndInsertLabels has run first.
				return new JsonBundle { ["headers"] = this.headers, ["flows"] = flowBundles.ToArray() };
			}

			/// <summary>
			/// Each top-level tree is sorted, its status roots are found, and labels are attached
			/// starting at the top node.
			/// </summary>
			public void SortAndInsertLabels()
			{
				foreach (var node in flows)
				{
					node.SortDescendants();
					HashSet<InformationNodeSettings> rootNodes = InformationNodeSettings.FindStatusRoots(node);
					node.InsertLabels(rootNodes, true, this.labelAtDepth);
				}
			}

			private string HeaderLabelAtDepth(int depth, bool plural, StatusSettings status)
			{
				// Returns the header for the depth, or null past the last header.
				return (depth < headers.Length) ? headers[depth] : null;
			}
		}

		internal sealed class DetailsItem
		{
			private readonly string propertyName;
			private readonly string value;

			public DetailsItem(string propertyName, string value)
			{
				this.propertyName = propertyName;
				this.value = value;
			}

			public string PropertyName
			{
				get
				{
					return propertyName;
				}
			}

			public string Value
			{
				get
				{
					return value;
				}
			}

			/// <summary>
			/// Two-element row in the form serialized into the tooltip.
			/// </summary>
			public string[] DisplayTuple
			{
				get
				{
					return new string[]{propertyName, value};
				}
			}
		}

		/// <summary>
		/// Tooltip content: a header and property rows kept in insertion order.
		/// </summary>
		internal sealed class Details
		{
			private readonly string header;
			private readonly List<DetailsItem> items;

			public Details(string header)
			{
				this.header = header;
				items = new List<DetailsItem>();
			}

			public void Add(string propertyName, string value)
			{
				items.Add(new DetailsItem(propertyName, value));
			}

			public void Add(string propertyName, Guid id)
			{
				// Guids are shown in their default text form.
				items.Add(new DetailsItem(propertyName, id.ToString()));
			}

			public void Add(string propertyName, DateTime dateTime)
			{
				// Dates are shown in the current culture.
				items.Add(new DetailsItem(propertyName, dateTime.ToString(CultureInfo.CurrentCulture)));
			}

			public void Add(string propertyName, InformationFlowDiff.PropertyDiff<string> property)
			{
				// PropertyDiff rows show Value, i.e. the current value when present, otherwise the
				// signed one.
				items.Add(new DetailsItem(propertyName, property.Value));
			}

			public List<DetailsItem> Items
			{
				get
				{
					return this.items;
				}
			}

			/// <summary>
			/// The first row is the header with a null value, followed by one row per item.
			/// </summary>
			public string[][] BuildTooltip()
			{
				List<string[]> presentationList = new List<string[]>();
				presentationList.Add(new string[]{this.header, null});
				presentationList.AddRange(from detail in items select detail.DisplayTuple);
				return presentationList.ToArray();
			}
		}

		/// <summary>
		/// Change message attached to a node by InsertLabels.
		/// </summary>
		internal class LabelSettings
		{
			public string Message
			{
				get;
				set;
			}

			public JsonBundle ToBundle()
			{
				return new JsonBundle {["message"] = this.Message};
			}
		}

		/// <summary>
		/// Display tree node with id, label, tooltip, status and children. It keeps reference
		/// equality, which the HashSet used by FindStatusRoots and InsertLabels depends on.
		/// </summary>
		internal class InformationNodeSettings : IComparable<InformationNodeSettings>
		{
			/// <summary>
			/// Returns the label text for a node at the given depth, in plural form for a run of
			/// siblings, or null for no label.
			/// </summary>
			public delegate string LabelAtDepthDelegate(int depth, bool plural, StatusSettings status);

			private readonly string id;
			private readonly string displayName;
			private readonly Details details;
			private readonly StatusSettings status;
			private readonly List<InformationNodeSettings> children;

			public InformationNodeSettings(string id, string displayName, Details details, StatusSettings status, List<InformationNodeSettings> children)
			{
				this.id = id;
				this.displayName = displayName;
				this.details = details;
				this.status = status;
				this.children = children;
			}

			public string Id
			{
				get { return id; }
			}

			public string DisplayName
			{
				get { return displayName; }
			}

			public Details Details
			{
				get { return details; }
			}

			public StatusSettings Status
			{
				get { return status; }
			}

			public List<InformationNodeSettings> Children
			{
				get { return children; }
			}

			public JsonBundle ToBundle()
			{
				IEnumerable<JsonBundle> childrenBundle = from c in this.children select c.ToBundle();
				string[][] tooltip = details.BuildTooltip();
				// Status is sent as the lower-cased enum name, e.g. added.
				string statusString = Enum.GetName(typeof(StatusSettings), status).ToLowerInvariant();
				return new JsonBundle
				{
					["id"] = this.id,
					["displayName"] = this.displayName,
					["tooltip"] = tooltip,
					["children"] = childrenBundle.ToArray(),
					["status"] = statusString,
					["label"] = this.Label != null ? this.Label.ToBundle() : null
				};
			}

			/// <summary>
			/// Builds the children from the diff dictionary with the same context, then the node
			/// itself.
			/// </summary>
			public static InformationNodeSettings Create<TId, TDiff>(NodeCreationContext context, string id, string displayName, Details details, Source source, Dictionary<TId, TDiff> dict)
				where TDiff : ObjectDiff<TId>
			{
				var children = CreateNodes(context, dict);
				return Create(context, id, displayName, details, source, children);
			}

			/// <summary>
			/// Status comes from the context, so an unsupported context overrides the source.
			/// </summary>
			public static InformationNodeSettings Create(NodeCreationContext context, string id, string displayName, Details details, Source source, List<InformationNodeSettings> nodes)
			{
				var status = context.GetStatus(source);
				return new InformationNodeSettings(id, displayName, details, status, nodes);
			}

			/// <summary>
			/// Creates one node per entry, in dictionary enumeration order.
			/// </summary>
			public static List<InformationNodeSettings> CreateNodes<TKey, T>(NodeCreationContext context, Dictionary<TKey, T> dict) where T : ObjectDiff<TKey>
			{
				var result = new List<InformationNodeSettings>();
				foreach (KeyValuePair<TKey, T> kv in dict)
				{
					InformationNodeSettings node = kv.Value.CreateNodeSettings(context, kv.Key);
					result.Add(node);
				}
				return result;
			}

			/// <summary>
			/// Orders siblings by status in enum order first, then by ordinal display name.
			/// Example: an Unmodified column sorts before an Added one, and B sorts before a
			/// because uppercase codes are lower.
			/// </summary>
			public int CompareTo(InformationNodeSettings other)
			{
				if (this.status == other.status)
				{
					return string.Compare(this.displayName, other.displayName, StringComparison.Ordinal);
				}
				return this.status.CompareTo(other.status);
			}

			/// <summary>
			/// Collects nodes whose status differs from their parent's; the top node always
			/// qualifies because its parentStatus is null. Example: an Unmodified table with one
			/// Added column yields the table and the column.
			/// </summary>
			public static HashSet<InformationNodeSettings> FindStatusRoots(InformationNodeSettings node, StatusSettings? parentStatus = null)
			{
				HashSet<InformationNodeSettings> roots = new HashSet<InformationNodeSettings>();
				if (node.status != parentStatus)
				{
					roots.Add(node);
				}

				foreach (InformationNodeSettings childNode in node.children)
				{
					roots.UnionWith(FindStatusRoots(childNode, node.status));
				}

				return roots;
			}

			/// <summary>
			/// Sorts children in place, then recurses into each child.
			/// </summary>
			public void SortDescendants()
			{
				this.children.Sort();

				foreach (InformationNodeSettings child in this.children)
				{
					child.SortDescendants();
				}
			}

			/// <summary>
			/// Attaches labels to status roots. A top-level root gets a singular label for its
			/// depth. Among children, a run of consecutive childless root siblings with the same
			/// status is labelled once, on its last member, with the plural form and the run
			/// length.
			/// </summary>
			public void InsertLabels(HashSet<InformationNodeSettings> rootNodes, bool addToRoot, LabelAtDepthDelegate labelAtDepth, int depth = 0)
			{
				int numberOfConsecutiveIdenticalChildren = 1; // first child is always unique, when two or more consecutive children are identical children #2..$ gets a label

				if (addToRoot && rootNodes.Contains(this))
				{
					string label = labelAtDepth(depth, false, this.status);
					if (!string.IsNullOrEmpty(label))
					{
						Label = new LabelSettings() { Message = label };
					}
				}

				for (int childIndex = 0; childIndex < children.Count; childIndex++)
				{
					var child = children[childIndex];

					if (rootNodes.Contains(child))
					{
						bool childHasChildren = child.children.Count != 0;
						bool isLastChild = (childIndex + 1) == children.Count;
						// Only the status is compared with the next sibling, whether or not that
						// sibling is itself a root.
						bool isChildDifferentFromNextChild = !isLastChild && children[childIndex + 1].status != child.status;

						if (childHasChildren || isLastChild || isChildDifferentFromNextChild)
						{
							// Example: three Added leaf columns in a row leave the first two
							// unlabelled and give the third a plural label for a count of 3.
							string label = labelAtDepth(depth + 1, (numberOfConsecutiveIdenticalChildren > 1), child.status);
							if (!string.IsNullOrEmpty(label))
							{
								// The count is passed to Printf only when the plural text contains
								// the {0} placeholder.
								if (numberOfConsecutiveIdenticalChildren > 1 && label.Contains("{0}"))
								{
									label = label.Printf(numberOfConsecutiveIdenticalChildren);
								}
								child.Label = new LabelSettings() { Message = label };
							}
							child.InsertLabels(rootNodes, false, labelAtDepth, depth + 1);
							numberOfConsecutiveIdenticalChildren = 1; // restart counter
						}
						else
						{
							// Labelling is left to a later sibling of the run, but this child's
							// own subtree is still processed.
							child.InsertLabels(rootNodes, false, labelAtDepth, depth + 1);
							++numberOfConsecutiveIdenticalChildren;
						}
					}
					else
					{
						// A child with the parent's status is not a root and gets no label itself,
						// but recursion continues so deeper status changes are still labelled.
						child.InsertLabels(rootNodes, true, labelAtDepth, depth + 1);
					}
				}
			}

			public LabelSettings Label
			{
				get;
				set;
			}
		}

		/// <summary>
		/// True only for the single-set Create.
		/// </summary>
		private readonly bool isNew;
		/// <summary>
		/// Copied from the visitor; false once any current-only item was recorded through
		/// GetOrCreateDiff.
		/// </summary>
		private readonly bool isSubset;

		/// <summary>
		/// Dictionaries received from the DataVisitor and exposed unchanged by the properties
		/// below.
		/// </summary>
		private readonly Dictionary<FilePathKey, FilePathDiff> files;

		private readonly Dictionary<Guid, InformationLinkDiff> informationLinks;
		private readonly Dictionary<ConnectorServerKey, ConnectorServerDiff> connectorServers;
		private readonly Dictionary<Guid, SbdfInLibraryDiff> sbdfsInLibrary;

		private readonly Dictionary<string, EmbeddedInformationLinkDiff> embeddedInformationLinks;
		private readonly Dictionary<CustomDataSourceKey, CustomDataSourceDiff> customDataSources;
		private readonly Dictionary<CustomCalculationKey, CustomCalculationDiff> customCalculations;
		private readonly Dictionary<CustomDataFunctionKey, CustomDataFunctionDiff> customDataFunctions;

		private readonly Dictionary<ClipboardTableKey, ClipboardTableDiff> clipboardTables;
		private readonly Dictionary<UploadedFileKey, UploadedFileDiff> uploadedFiles;
		private readonly Dictionary<FileStreamKey, FileStreamDiff> fileStreams;
		private readonly Dictionary<string, DatabaseDatasourceConnectionDiff> databaseDataSourceConnections;

		private readonly Dictionary<DataFunctionKey, DataFunctionDiff> dataFunctions;
		private readonly Dictionary<NamedKey<DataFunctionName, DataFunctionKey>, NamedDataFunctionDiff> namedDataFunctions;
		private readonly Dictionary<NamedKey<string, DataFunctionKey>, NamedExpressionFunctionDiff> namedExpressionFunctions;

		public InformationFlowDiff(
			bool isNew,
			bool isSubset,
			Dictionary<FilePathKey, FilePathDiff> files,
			Dictionary<ConnectorServerKey, ConnectorServerDiff> connectorServers,
			Dictionary<Guid, InformationLinkDiff> informationLinks,
			Dictionary<Guid, SbdfInLibraryDiff> sbdfsInLibrary,
			Dictionary<string, EmbeddedInformationLinkDiff> embeddedInformationLinks,
			Dictionary<CustomDataSourceKey, CustomDataSourceDiff> customDataSources,
			Dictionary<CustomCalculationKey, CustomCalculationDiff> customCalculations,
			Dictionary<CustomDataFunctionKey, CustomDataFunctionDiff> customDataFunctions,
			Dictionary<ClipboardTableKey, ClipboardTableDiff> clipboardTables,
			Dictionary<UploadedFileKey, UploadedFileDiff> uploadedFiles,
			Dictionary<FileStreamKey, FileStreamDiff> fileStreams,
			Dictionary<string, DatabaseDatasourceConnectionDiff> databaseDataSourceConnections,
			Dictionary<DataFunctionKey, DataFunctionDiff> dataFunctions,
			Dictionary<NamedKey<DataFunctionName, DataFunctionKey>, NamedDataFunctionDiff> namedDataFunctions,
			Dictionary<NamedKey<string, DataFunctionKey>, NamedExpressionFunctionDiff> namedExpressionFunctions)
		{
			this.isNew = isNew;
			this.isSubset = isSubset;
			this.files = files;

			this.connectorServers = connectorServers;
			this.informationLinks = informationLinks;
			this.sbdfsInLibrary = sbdfsInLibrary;

			this.embeddedInformationLinks = embeddedInformationLinks;
			this.customDataSources = customDataSources;
			this.customCalculations = customCalculations;
			this.customDataFunctions = customDataFunctions;

			this.clipboardTables = clipboardTables;
			this.uploadedFiles = uploadedFiles;
			this.fileStreams = fileStreams;
			this.databaseDataSourceConnections = databaseDataSourceConnections;

			this.dataFunctions = dataFunctions;
			this.namedDataFunctions = namedDataFunctions;
			this.namedExpressionFunctions = namedExpressionFunctions;
		}

		/// <summary>
		/// Returns the element for key, first inserting a new default instance when it is absent;
		/// used by the visitor and by the node builders to grow nested dictionaries.
		/// </summary>
		public static TElement GetOrCreateElement<TKey, TElement>(Dictionary<TKey, TElement> dict, TKey key)
			where TElement : new()
		{
			TElement element;
			if (!dict.TryGetValue(key, out element))
			{
				element = new TElement();
				dict[key] = element;
			}
			return element;
		}

		public bool IsNew
		{
			get
			{
				return this.isNew;
			}
		}

		public bool IsSubset
		{
			get
			{
				return this.isSubset;
			}
		}

		public Dictionary<FilePathKey, FilePathDiff> Files { get { return files; } }

		public Dictionary<Guid, InformationLinkDiff> InformationLinks { get { return informationLinks; } }
		public Dictionary<ConnectorServerKey, ConnectorServerDiff> ConnectorServers { get { return this.connectorServers; } }
		public Dictionary<Guid, SbdfInLibraryDiff> SbdfsInLibrary { get { return sbdfsInLibrary; } }

		public Dictionary<string, EmbeddedInformationLinkDiff> EmbeddedInformationLinks { get { return embeddedInformationLinks; } }
		public Dictionary<CustomCalculationKey, CustomCalculationDiff> CustomCalculations { get { return customCalculations; } }
		public Dictionary<CustomDataFunctionKey, CustomDataFunctionDiff> CustomDataFunctions { get { return customDataFunctions; } }

		public Dictionary<CustomDataSourceKey, CustomDataSourceDiff> CustomDataSources { get { return customDataSources; } }
		public Dictionary<ClipboardTableKey, ClipboardTableDiff> ClipboardTables { get { return clipboardTables; } }
		public Dictionary<FileStreamKey, FileStreamDiff> FileStreams { get { return fileStreams; } }
		public Dictionary<UploadedFileKey, UploadedFileDiff> UploadedFiles { get { return uploadedFiles; } }
		public Dictionary<string, DatabaseDatasourceConnectionDiff> DatabaseDataSourceConnections { get { return databaseDataSourceConnections; } }

		public Dictionary<DataFunctionKey, DataFunctionDiff> DataFunctions { get { return dataFunctions; } }
		public Dictionary<NamedKey<DataFunctionName, DataFunctionKey>, NamedDataFunctionDiff> NamedDataFunctions { get { return namedDataFunctions; } }
		public Dictionary<NamedKey<string, DataFunctionKey>, NamedExpressionFunctionDiff> NamedExpressionFunctions { get { return namedExpressionFunctions; } }

		public bool CanBeExecuted()
		{
			return isSubset && !ContainsUnsupportedDataOrigin();
		}

		/// <summary>
		/// True as soon as any unsupported kind appears on either side, including items only in the
		/// signed set: embedded links, custom calculations, custom data sources, custom data
		/// functions, or any file-like key with a custom reader.
		/// </summary>
		public bool ContainsUnsupportedDataOrigin()
		{
			if (embeddedInformationLinks.Count > 0)
			{
				return true;
			}
			if (customCalculations.Count > 0)
			{
				return true;
			}
			if (customDataSources.Count > 0)
			{
				return true;
			}
			if (customDataFunctions.Count > 0)
			{
				return true;
			}

			if (files.Keys.Any(key => key.IsCustomExtension))
			{
				return true;
			}
			if (clipboardTables.Keys.Any(key => key.IsCustomExtension))
			{
				return true;
			}
			if (uploadedFiles.Keys.Any(key => key.IsCustomExtension))
			{
				return true;
			}
			if (fileStreams.Keys.Any(key => key.IsCustomExtension))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Adds a trailing column header (blank when requested) and wraps the per-grid label
		/// function. Depths above the column level get singular labels only, the column level gets
		/// the column labels in singular or plural form, and deeper levels get none. Example:
		/// headers File plus Column give a count of 2, so depth 0 uses the file labels and depth 1
		/// the column labels.
		/// </summary>
		private static GridSettings CreateGrid(List<InformationNodeSettings> flows, bool useBlankColumnHeader, Func<int, StatusSettings, string> labelAtDepth, params string[] headers)
		{
			var headerList = new List<string>(headers);
			string columnsHeader = useBlankColumnHeader ? string.Empty : Resources.InformationFlowDiff_Header_Column;
			headerList.Add(columnsHeader);
			var gridSettings = new GridSettings(headerList.ToArray(), flows, (int depth, bool plural, StatusSettings status) =>
			{
				if (depth < (headerList.Count - 1))
				{
					// Plural labels exist only for columns, so runs at higher levels stay
					// unlabelled.
					return plural ? null : labelAtDepth(depth, status);
				}
				else if (depth == (headerList.Count - 1))
				{
					if (plural)
					{
						switch (status)
						{
							case StatusSettings.Added:
								return Resources.InformationFlowDiff_Label_Columns_Added;
							case StatusSettings.Modified:
								return Resources.InformationFlowDiff_Label_Columns_Modified;
							case StatusSettings.Deleted:
								return Resources.InformationFlowDiff_Label_Columns_Removed;
						}
					}
					else
					{
						switch (status)
						{
							case StatusSettings.Added:
								return Resources.InformationFlowDiff_Label_Column_Added;
							case StatusSettings.Modified:
								return Resources.InformationFlowDiff_Label_Column_Modified;
							case StatusSettings.Deleted:
								return Resources.InformationFlowDiff_Label_Column_Removed;
						}
					}
				}
				return null;
			});
			// Sorting and labelling happen here, so every returned grid is ready for ToBundle.
			gridSettings.SortAndInsertLabels();
			return gridSettings;
		}

		/// <summary>
		/// Builds one grid per non-empty source kind, in a fixed order, each from a fresh supported
		/// context; data functions and expression functions go through rename detection first.
		/// </summary>
		public List<GridSettings> CreateGridSettings()
		{
			var grids = new List<GridSettings>();

			// Skips empty dictionaries, so a source kind with no entries gets no grid.
			void AddGrid<TId, TDiff>(Dictionary<TId, TDiff> dict, Func<int, StatusSettings, string> labelAtDepth, params string[] headers)
				where TDiff : ObjectDiff<TId>
			{
				if (dict.Count > 0)
				{
					var flows = InformationNodeSettings.CreateNodes(new NodeCreationContext(), dict);
					GridSettings gridSettings = CreateGrid(flows, false, labelAtDepth, headers);
					grids.Add(gridSettings);
				}
			}

			// Label function that ignores depth: Unsupported yields the optional text (null when
			// not given), and Unmodified yields null.
			Func<int, StatusSettings, string> CreateSimpleStatusLabelDelegate(string added, string modified, string removed, string unsupported = null)
			{
				return (int depth, StatusSettings status) =>
				{
					switch (status)
					{
						case StatusSettings.Added:
							return added;
						case StatusSettings.Modified:
							return modified;
						case StatusSettings.Deleted:
							return removed;
						case StatusSettings.Unsupported:
							return unsupported;
						default:
							return null;
					}
				};
			}

			AddGrid(files,
				CreateSimpleStatusLabelDelegate(Resources.InformationFlowDiff_Label_File_Added, Resources.InformationFlowDiff_Label_File_Modified, Resources.InformationFlowDiff_Label_File_Removed, Resources.InformationFlowDiff_Label_File_Unsupported),
				Resources.InformationFlowDiff_Header_File);

			AddGrid(informationLinks,
				CreateSimpleStatusLabelDelegate(Resources.InformationFlowDiff_Label_InformationLink_Added, Resources.InformationFlowDiff_Label_InformationLink_Modified, Resources.InformationFlowDiff_Label_InformationLink_Removed),
				Resources.InformationFlowDiff_Header_InformationLink);

			// Connector labels depend on the tree level: server, database, then table or query;
			// the column level is handled by CreateGrid.
			AddGrid(connectorServers,
				(int depth, StatusSettings status) =>
				{
					if (depth == 0)
					{
						switch (status)
						{
							case StatusSettings.Added:
								return Resources.InformationFlowDiff_Label_ConnectorServer_Added;
							case StatusSettings.Modified:
								return Resources.InformationFlowDiff_Label_ConnectorServer_Modified;
							case StatusSettings.Deleted:
								return Resources.InformationFlowDiff_Label_ConnectorServer_Removed;
						}
					}
					else if (depth == 1)
					{
						switch (status)
						{
							case StatusSettings.Added:
								return Resources.InformationFlowDiff_Label_ConnectorDatabase_Added;
							case StatusSettings.Modified:
								return Resources.InformationFlowDiff_Label_ConnectorDatabase_Modified;
							case StatusSettings.Deleted:
								return Resources.InformationFlowDiff_Label_ConnectorDatabase_Removed;
						}
					}
					else if (depth == 2)
					{
						switch (status)
						{
							case StatusSettings.Added:
								return Resources.InformationFlowDiff_Label_ConnectorTableOrCustomQuery_Added;
							case StatusSettings.Modified:
								return Resources.InformationFlowDiff_Label_ConnectorTableOrCustomQuery_Modified;
							case StatusSettings.Deleted:
								return Resources.InformationFlowDiff_Label_ConnectorTableOrCustomQuery_Removed;
						}
					}
					return null;
				},
				Resources.InformationFlowDiff_Header_ConnectorServer,
				Resources.InformationFlowDiff_Header_ConnectorDatabase,
				Resources.InformationFlowDiff_Header_ConnectorTableOrCustomQuery);

			AddGrid(sbdfsInLibrary,
				CreateSimpleStatusLabelDelegate(Resources.InformationFlowDiff_Label_SBDFInLibrary_Added, Resources.InformationFlowDiff_Label_SBDFInLibrary_Modified, Resources.InformationFlowDiff_Label_SBDFInLibrary_Removed),
				Resources.InformationFlowDiff_Header_SBDFInLibrary);

			AddGrid(embeddedInformationLinks,
				CreateSimpleStatusLabelDelegate(Resources.InformationFlowDiff_Label_UnsupportedInformationLink_Added, Resources.InformationFlowDiff_Label_UnsupportedInformationLink_Modified, Resources.InformationFlowDiff_Label_UnsupportedInformationLink_Removed, Resources.InformationFlowDiff_Label_UnsupportedInformationLink_Unsupported),
				Resources.InformationFlowDiff_Header_UnsupportedInformationLink);

			AddGrid(customDataSources,
				CreateSimpleStatusLabelDelegate(Resources.InformationFlowDiff_Label_CustomDataSource_Added, Resources.InformationFlowDiff_Label_CustomDataSource_Modified, Resources.InformationFlowDiff_Label_CustomDataSource_Removed, Resources.InformationFlowDiff_Label_CustomDataSource_Unsupported),
				Resources.InformationFlowDiff_Header_CustomDataSource);

			AddGrid(customCalculations,
				CreateSimpleStatusLabelDelegate(Resources.InformationFlowDiff_Label_CustomCalculation_Added, Resources.InformationFlowDiff_Label_CustomCalculation_Modified, Resources.InformationFlowDiff_Label_CustomCalculation_Removed, Resources.InformationFlowDiff_Label_CustomCalculation_Unsupported),
				Resources.InformationFlowDiff_Header_CustomCalculation);

			AddGrid(customDataFunctions,
				CreateSimpleStatusLabelDelegate(Resources.InformationFlowDiff_Label_CustomDataFunction_Added, Resources.InformationFlowDiff_Label_CustomDataFunction_Modified, Resources.InformationFlowDiff_Label_CustomDataFunction_Removed, Resources.InformationFlowDiff_Label_CustomDataFunction_Unsupported),
				Resources.InformationFlowDiff_Header_CustomDataFunction);

			AddGrid(clipboardTables,
				CreateSimpleStatusLabelDelegate(Resources.InformationFlowDiff_Label_FromClipboard_Added, Resources.InformationFlowDiff_Label_FromClipboard_Modified, Resources.InformationFlowDiff_Label_FromClipboard_Removed),
				Resources.InformationFlowDiff_Header_FromClipboard);

			AddGrid(uploadedFiles,
				CreateSimpleStatusLabelDelegate(Resources.InformationFlowDiff_Label_UploadedFile_Added, Resources.InformationFlowDiff_Label_UploadedFile_Modified, Resources.InformationFlowDiff_Label_UploadedFile_Removed),
				Resources.InformationFlowDiff_Header_UploadedFile);

			AddGrid(fileStreams,
				CreateSimpleStatusLabelDelegate(Resources.InformationFlowDiff_Label_FileStream_Added, Resources.InformationFlowDiff_Label_FileStream_Modified, Resources.InformationFlowDiff_Label_FileStream_Removed),
				Resources.InformationFlowDiff_Header_FileStream);

			// Database data source labels: connection at depth 0, query at depth 1; the columns
			// come next.
			AddGrid(databaseDataSourceConnections,
				(int depth, StatusSettings status) =>
				{
					if (depth == 0)
					{
						switch (status)
						{
							case StatusSettings.Added:
								return Resources.InformationFlowDiff_Label_DatabaseDatasource_Connection_Added;
							case StatusSettings.Modified:
								return Resources.InformationFlowDiff_Label_DatabaseDatasource_Connection_Modified;
							case StatusSettings.Deleted:
								return Resources.InformationFlowDiff_Label_DatabaseDatasource_Connection_Removed;
						}
					}
					else if (depth == 1)
					{
						switch (status)
						{
							case StatusSettings.Added:
								return Resources.InformationFlowDiff_Label_DatabaseDatasource_Query_Added;
							case StatusSettings.Modified:
								return Resources.InformationFlowDiff_Label_DatabaseDatasource_Query_Modified;
							case StatusSettings.Deleted:
								return Resources.InformationFlowDiff_Label_DatabaseDatasource_Query_Removed;
						}
					}
					return null;
				},
				Resources.InformationFlowDiff_Header_DatabaseDatasource_Connection,
				Resources.InformationFlowDiff_Header_DatabaseDatasource_Query);

			// Only the named data functions are rendered, after renames have been merged.
			if (namedDataFunctions.Count > 0)
			{
				var creator = new DataFunctionNodeCreator();
				var context = new NodeCreationContext();
				var dataFunctionsGrid = CreateGrid(creator.DetectsRenamesAndCreateNodeSettings(context, this.namedDataFunctions), false,
					(int depth, StatusSettings status) =>
					{
						if (depth == 0)
						{
							switch (status)
							{
								case StatusSettings.Added:
									return Resources.InformationFlowDiff_Label_DataFunction_Added;
								case StatusSettings.Modified:
									return Resources.InformationFlowDiff_Label_DataFunction_Modified;
								case StatusSettings.Deleted:
									return Resources.InformationFlowDiff_Label_DataFunction_Removed;
							}
						}
						else if (depth == 1)
						{
							switch (status)
							{
								case StatusSettings.Added:
									return Resources.InformationFlowDiff_Label_DataFunction_Output_Added;
								case StatusSettings.Modified:
									return Resources.InformationFlowDiff_Label_DataFunction_Output_Modified;
								case StatusSettings.Deleted:
									return Resources.InformationFlowDiff_Label_DataFunction_Output_Removed;
							}
						}
						return null;
					},
					Resources.InformationFlowDiff_Header_DataFunction,
					Resources.InformationFlowDiff_Header_DataFunction_Output);
				grids.Add(dataFunctionsGrid);
			}

			if (namedExpressionFunctions.Count > 0)
			{
				var creator = new ExpressionFunctionNodeCreator();
				var context = new NodeCreationContext();
				// Blank column header, since expression function nodes have no children.
				var expressionFunctionsGrid = CreateGrid(creator.DetectsRenamesAndCreateNodeSettings(context, this.namedExpressionFunctions), true,
					CreateSimpleStatusLabelDelegate(
						Resources.InformationFlowDiff_Label_ExpressionFunction_Added,
						Resources.InformationFlowDiff_Label_ExpressionFunction_Modified,
						Resources.InformationFlowDiff_Label_ExpressionFunction_Removed),
					Resources.InformationFlowDiff_Header_ExpressionFunction);
				grids.Add(expressionFunctionsGrid);
			}

			return grids;
		}

		/// <summary>
		/// The signed set must be visited before the current one, because AddSource reports a
		/// current-only item only while the Signed bit is still missing; the reverse order would
		/// misreport subsetness.
		/// </summary>
		internal static InformationFlowDiff Create(ColumnOriginSets signedOriginSets, ColumnOriginSets currentOriginSets)
		{
			DataVisitor visitor = new DataVisitor();
			visitor.CurrentSource = Source.Signed;
			visitor.AddColumnOrigins(signedOriginSets);
			visitor.CurrentSource = Source.Current;
			visitor.AddColumnOrigins(currentOriginSets);
			return visitor.CreateDiff();
		}

		public static InformationFlowDiff Create(ExternalActionColumnOrigin externalActionColumnOrigin)
		{
			// Derives the origin sets from the action's column origin and builds a single-set diff
			// from them.
			return Create(SourceColumnOriginSetBuilder.CreateSets(externalActionColumnOrigin));
		}

		/// <summary>
		/// Stamps everything Both, so nodes show Unmodified unless unsupported, isSubset stays true
		/// and IsNew is true.
		/// </summary>
		internal static InformationFlowDiff Create(ColumnOriginSets originSets)
		{
			DataVisitor visitor = new DataVisitor();
			visitor.CurrentSource = Source.Both;
			visitor.AddColumnOrigins(originSets);
			return visitor.CreateDiff();
		}
	}
}
