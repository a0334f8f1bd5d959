using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

using log4net;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	using DataColumn = System.Data.DataColumn;
	/// <summary>
	/// Implementation class for IDataAdapterConnection for Essbase.
	/// </summary>
	internal sealed class EssbaseAdapterConnection : CubeAdapterConnection
	{
		#region Constants

		internal const string QualifiedMemberNameColumnSuffix = ".__Q_M_N__";

		#endregion

		#region Data

		private static readonly ILog Logger = LogManager.GetLogger(typeof(EssbaseAdapterConnection));

		/// <summary>
		/// The adapter that created this connection.
		/// </summary>
		private readonly EssbaseAdapter adapter;

		private static readonly LogHelper EssbaseQueryLogHelper =
			new LogHelper("Elteno.Dxp.Data.Queries.Essbase");

		#endregion

		#region Construction

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public EssbaseAdapterConnection(EssbaseAdapter adapter, IDataAdapterExecutionContext executionContext,
			AdapterCredentialsValue credentials) : base(executionContext, credentials)
		{
			this.adapter = adapter;
		}

		#endregion

		#region Public Methods

		protected override DataAdapterTypeIdentifier TypeIdentifier
		{
			get { return adapter.TypeIdentifier; }
		}

		/// <summary>
		/// Gets cube names from the given server and organizes them into "application name"->"collection of cube names" map.
		/// </summary>
		public static DataAdapterMethodError DiscoverCubes(string serverAddress, AdapterCredentialsValue credentials,
			int operationTimeout, out IDictionary<string, SortedSet<string>> result)
		{
			return EssbaseClientManager.DiscoverCubes(serverAddress, credentials, operationTimeout, out result);
		}

		public static DataAdapterMethodError ListDatabaseInformation(string serverAddress, CredentialsViewModel authenticationSettings,
			string applicationName, string databaseName, int operationTimeout, out DatabaseInformation databaseInformation)
		{
			// Credentials are passed only when database credentials are enabled; otherwise null is
			// sent.
			AdapterCredentialsValue newCredential = authenticationSettings.UseDatabaseCredentials
				? new AdapterCredentialsValue(authenticationSettings.UserId, authenticationSettings.Password)
				: null;
			return EssbaseClientManager.ListDatabaseInformation(serverAddress, newCredential,
				applicationName, databaseName, operationTimeout, out databaseInformation);
		}

		public static DataAdapterMethodError CheckOutline(
			string serverAddress,
			CredentialsViewModel authenticationSettings,
			string applicationName, string cubeName,
			bool useAliases, string aliasTableName,
			int operationTimeout,
			out bool hasAccountDimension,
			out DimensionNameInformation[] allDimensions)
		{
			AdapterCredentialsValue newCredential = authenticationSettings.UseDatabaseCredentials
				? new AdapterCredentialsValue(authenticationSettings.UserId, authenticationSettings.Password)
				: null;

			DataAdapterMethodError error;
			if (!EssbaseClientManager.CheckOutline(serverAddress, newCredential,
				applicationName, cubeName,
				useAliases, aliasTableName,
				operationTimeout,
				out hasAccountDimension, out allDimensions, out error))
			{
				return error;
			}
			return null;
		}

		/// <summary>
		/// Tests the server connection.
		/// </summary>
		/// <param name="serverAddress">The address of the Essbase server.</param>
		/// <param name="credentials">The credentials.</param>
		/// <param name="timeout">The timeout.</param>
		public static DataAdapterMethodError TestConnection(string serverAddress, AdapterCredentialsValue credentials,
			int timeout)
		{
			return EssbaseClientManager.TestConnection(serverAddress, credentials, timeout);
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Gets the schema of what the adapter provides.
		/// This method is called when Elteno determines what data can be imported when creating a new data table or changing
		/// data source settings on an already imported table.
		/// The result does not have to, and ideally should not, differ between invocations.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="tableSelection">An optional collection of tables and columns that will subsequently be imported.</param>
		/// <param name="adapterSchema">The returned schema.</param>
		/// <returns>The error, or null on success.</returns>
		protected override DataAdapterMethodError GetSchemaCore(CancellationToken cancellationToken, ReadOnlyCollection<TableIdentity> tableSelection,
			out AdapterDataSchema adapterSchema)
		{
			AdapterDataSchema schema = null;

			// The out value is set only inside the lambda, so the schema can stay null when the
			// load fails or is canceled.
			var error = CancellationHelper.Execute(cancellationToken, () => EssbaseMetadata.Load(adapter.ConnectionSettings, Credentials, out schema));

			adapterSchema = schema;
			return error;
		}

		protected override MdxTranslator CreateMdxTranslator(AdapterDataSchema schema)
		{
			return new Mdx.EssbaseMdxTranslator((EssbaseMetadata)schema.AdapterSchemaInfo, true, adapter.ConnectionSettings.DesignatedAccountDimension);
		}

		protected override DataTable ReadFlatData(string mdxQuery,
			MdxTranslationResult translationResult, IDictionary<string, string> logContext,
			CancellationToken cancellationToken, out DataAdapterMethodError error)
		{
			if (EssbaseQueryLogHelper.IsQueryExecutionLoggingEnabled)
			{
				LogHelper.AddQueryToBeExecutedToContext("Essbase", mdxQuery, logContext);
			}

			DataTable dataTable = new DataTable { Locale = CultureInfo.InvariantCulture };
			// An empty or null query returns an empty table with no columns and no error.
			if (!string.IsNullOrEmpty(mdxQuery))
			{
				EssbaseConnectionSettings connectionSettings = adapter.ConnectionSettings;

				MdxQuery preparedQuery;
				var timeoutValue = connectionSettings.OperationTimeout;
				if (!EssbaseClientManager.PrepareQuery(mdxQuery, connectionSettings.ServerAddress, Credentials,
					connectionSettings.ApplicationName, connectionSettings.CubeName,
					connectionSettings.UseAliases, connectionSettings.AliasTableName, timeoutValue, out preparedQuery, out error))
				{
					return null;
				}
				// Cancelling the token asks the server to cancel the prepared query. Disposing the
				// registration when the block ends stops a later cancel from reaching a finished
				// query.
				using (cancellationToken.Register(() => EssbaseClientManager.CancelQuery(preparedQuery, timeoutValue)))
				{
					MdxQueryResult queryResult;
					bool wasCanceled;
					if (!EssbaseClientManager.ExecuteQuery(preparedQuery, timeoutValue, out queryResult,
						out wasCanceled, out error))
					{
						return null;
					}
					else if (wasCanceled)
					{
						throw new OperationCanceledException("Query was canceled");
					}
					FillDataTableWithFlattenedData(dataTable, queryResult, adapter.ConnectionSettings, cancellationToken);

					//only to debug
					if (Logger.IsTraceEnabled())
					{
						StringBuilder sb = new StringBuilder(8046);
						sb.Append("Query:").Append(mdxQuery).Append("\r\n");
						PrintDataTable(sb, dataTable);
						var message = sb.ToString();
						Logger.TraceFormat("Data table contents:\r\n{0}", message);
					}
				}
			}
			error = null;
			return dataTable;
		}

		protected override MutableQueryExecutionInfo Update(MutableQueryExecutionInfo mutableQueryExecutionInfo)
		{
			// The existing data source info is copied and then overwritten with the cube-specific
			// keys; the "Database" key is "<app>.<cube>" using MDX-escaped names.
			ReadOnlyAttributes newDataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>(mutableQueryExecutionInfo.DataSourceInfo)
				{
					{ "ApplicationName", adapter.ConnectionSettings.ApplicationName },
					{ "CubeName", adapter.ConnectionSettings.CubeName },
					{ "Database", MdolapUtilityMethods.MakeMdxSafeName(adapter.ConnectionSettings.ApplicationName) +
						"." + MdolapUtilityMethods.MakeMdxSafeName(adapter.ConnectionSettings.CubeName) },
					{ "Server", adapter.ConnectionSettings.ServerAddress }
				});
			mutableQueryExecutionInfo.DataSourceInfo = newDataSourceInfo;
			return mutableQueryExecutionInfo;
		}

		#endregion

		#region Private Methods

		private static void FillDataTableWithFlattenedData(DataTable dataTable, MdxQueryResult queryResult, EssbaseConnectionSettings settings,
			CancellationToken cancellationToken)
		{
			//A flat-table is where every single dimension is represented by a column, and each row represents a single data-cell.
			//The data is 'flattened' so there are N(columns) * 1(row) instead of 1(column) * N(rows)

			string designatedAccountDimension = settings.DesignatedAccountDimension;

			// Name (including qualified name) to column ordinal map
			Dictionary<string, int> nameToOrdinalMap = new Dictionary<string, int>();

			// Dimension-related columns (e.g. properties, generic names, qualified member names)
			Dictionary<string, int> extrasColumnCache = new Dictionary<string, int>();

			// Get axes information first to determine how many identifying columns present (and to fix an order).
			MdxAxis[] axes = queryResult.Axes;
			int[] axisMultipliers = new int[axes.Length];
			int nextOrdinal = 0;
			int axisCounter = 0;
			int membersOnCurrentAxis = 1;

			foreach (MdxAxis axis in axes)
			{
				MdxDimension[] dimensions = axis.Dimensions;
				MdxTuple[] members = axis.Tuples;

				// Stride of this axis in the flat cell set: the product of the tuple counts of all
				// earlier axes. With 3 column tuples and 4 row tuples the multipliers are {1, 3,
				// 12}, so the cell at column 2, row 1 is at 2*1 + 1*3 = 5.
				axisMultipliers[axisCounter] = axisCounter == 0 ? 1 : axisMultipliers[axisCounter - 1] * membersOnCurrentAxis;
				// Set after the multiplier so that the next axis is scaled by this axis's tuple
				// count, not its own.
				membersOnCurrentAxis = members.Length;
				foreach (MdxTuple member in members)
				{
					cancellationToken.ThrowIfCancellationRequested();
					MdxMember[] measures = member.Members;
					for (int i = 0; i < measures.Length; i++)
					{
						// Measures from the account dimension or the designated account dimension
						// become typed value columns; every other dimension becomes text columns
						// for the member name, its properties and its parents.
						if (dimensions[i].IsAccount || designatedAccountDimension.Equals(dimensions[i].UniqueName, StringComparison.Ordinal))
						{
							// A measure with no qualified name is keyed by its MDX-escaped name;
							// this key must match the one built in AddDataRows so the values land
							// in this column.
							var columnName = string.IsNullOrEmpty(measures[i].QualifiedName) ? MdolapUtilityMethods.MakeMdxSafeName(measures[i].Name) : measures[i].QualifiedName;
							// A measure seen on several tuples or axes gets only one column.
							if (!nameToOrdinalMap.ContainsKey(columnName))
							{
								UInt16 dataType = measures[i].DataType;
								switch (dataType)
								{
									case 1:
										dataTable.Columns.Add(columnName, typeof(double));
										break;
									case 2:
										dataTable.Columns.Add(columnName, typeof(string));
										break;
									case 3:
										dataTable.Columns.Add(columnName, typeof(DateTime));
										break;
									// Any other data type code becomes a string column, which
									// matches the invariant-culture string that GetCellValue
									// returns for it.
									default:
										Logger.Debug("Unknown data type (" + measures[i].DataType +
											") for " + measures[i].Name +
											". Gets string as data type");
										dataTable.Columns.Add(columnName, typeof(string));
										break;
								}
								// The ordinals only count the columns added; the table itself is
								// filled by column name.
								nameToOrdinalMap[columnName] = nextOrdinal++;
							}
						}
						else
						{
							// This name rule must match the one in AddDataRows, because the row
							// values are assigned by column name and an unknown name would throw.
							var columnName = string.IsNullOrWhiteSpace(measures[i].GenerationName)
								? GenerateColumnName(dimensions[i], measures[i])
								: measures[i].GenerationName;
							foreach (MdxMemberProperty property in measures[i].Properties)
							{
								string propertyColumnName = columnName + ".[" + property.Name + "]";

								if (!extrasColumnCache.ContainsKey(propertyColumnName))
								{
									// Add a column for each property.
									dataTable.Columns.Add(propertyColumnName);
									extrasColumnCache[propertyColumnName] = nextOrdinal++;
								}
							}
							if (!extrasColumnCache.ContainsKey(columnName))
							{
								dataTable.Columns.Add(columnName);
								extrasColumnCache[columnName] = nextOrdinal++;
							}
							var qualifiedMemberNameColumn = columnName + QualifiedMemberNameColumnSuffix;
							if (!extrasColumnCache.ContainsKey(qualifiedMemberNameColumn))
							{
								dataTable.Columns.Add(qualifiedMemberNameColumn);
								extrasColumnCache[qualifiedMemberNameColumn] = nextOrdinal++;
							}

							// Each ancestor level gets its own name column and qualified-name
							// column, so a row carries the whole path of its member.
							var parentMember = measures[i];
							while (parentMember.Parent != null)
							{
								parentMember = parentMember.Parent;
								var parentColumnName = string.IsNullOrEmpty(parentMember.GenerationName)
									? GenerateColumnName(dimensions[i], parentMember)
									: parentMember.GenerationName;
								if (!extrasColumnCache.ContainsKey(parentColumnName))
								{
									dataTable.Columns.Add(parentColumnName);
									extrasColumnCache[parentColumnName] = nextOrdinal++;
								}
								var qualifiedParentMemberNameColumn = parentColumnName + QualifiedMemberNameColumnSuffix;
								if (!extrasColumnCache.ContainsKey(qualifiedParentMemberNameColumn))
								{
									dataTable.Columns.Add(qualifiedParentMemberNameColumn);
									extrasColumnCache[qualifiedParentMemberNameColumn] = nextOrdinal++;
								}
							}
						}
					}
				}
				axisCounter++;
			}

			MdxCell[] cellSet = queryResult.CellSet;
			// No cells and no dimension columns means there is nothing to show, and the table
			// keeps only its measure columns with no rows.
			if (cellSet.Length == 0 && extrasColumnCache.Count == 0)
			{
				return;
			}
			// One coordinate per axis. A value of -1 marks a measure axis whose index is given by
			// the measure itself.
			int[] currCellCoords = new int[axes.Length];

			// Dictionary which will hold: { columnName -> valueCalculator } entries
			// for representing the values in a single table row.
			Dictionary<string, Func<int[], object>> rowMap = new Dictionary<string, Func<int[], object>>();

			// Populate the flat table defining data by recursively going over cells.
			AddDataRows(dataTable, rowMap, axes, 0, cellSet, currCellCoords, axisMultipliers, settings,
				designatedAccountDimension, cancellationToken);
			// A cancel during the last row still throws here instead of returning a partial table.
			cancellationToken.ThrowIfCancellationRequested();
		}

		/// <summary>
		/// Depth-first walk over the cartesian product of all axes' tuples. Each level copies the
		/// row map and the coordinate, so sibling branches never share state. The row is written
		/// only after the last axis, and cell values are read lazily through the stored functions.
		/// </summary>
		private static void AddDataRows(DataTable table, Dictionary<string, Func<int[], object>> rowMap,
			MdxAxis[] axes, int currentAxis, MdxCell[] cellSet, int[] coordinate, int[] axisMultipliers, 
			EssbaseConnectionSettings settings, string designatedAccountDimension,
			CancellationToken cancellationToken)
		{
			// Recursively iterate over all combinations of all axes' tuples and
			// add one row for each to the given data table.
			if (currentAxis == axes.Length)
			{
				// Every entry in the row map must name a column created in
				// FillDataTableWithFlattenedData; assigning to any other name throws.
				cancellationToken.ThrowIfCancellationRequested();
				// All dimensions have been gone over - add the row to the table.
				DataRow newRow = table.NewRow();
				foreach (var keyValuePair in rowMap)
				{
					newRow[keyValuePair.Key] = keyValuePair.Value.Invoke(coordinate);
				}
				table.Rows.Add(newRow);
				return;
			}

			// Otherwise, there's still a dimension to go over. If the current axis there's nothing, just move on to the next one.
			MdxAxis currAxis = axes[currentAxis];
			MdxDimension[] dimensions = currAxis.Dimensions;
			MdxTuple[] tuples = currAxis.Tuples;

			// An empty axis still adds its coordinate as 0 and keeps recursing, so the other axes
			// still produce rows.
			if (tuples.Length == 0)
			{
				Dictionary<string, Func<int[], object>> tempDataRowMap = new Dictionary<string, Func<int[], object>>(rowMap);
				int[] newCoordinate = Copy(coordinate);
				newCoordinate[currentAxis] = 0;
				AddDataRows(table, tempDataRowMap, axes, currentAxis + 1, cellSet, newCoordinate,
					axisMultipliers, settings, designatedAccountDimension, cancellationToken);
			}
			else if (dimensions.Length == 1 && (dimensions[0].IsAccount || designatedAccountDimension.Equals(dimensions[0].UniqueName, StringComparison.Ordinal)))
			{
				// Add cell value functions that know how to select from the cell set, given (partial) coordinates.
				var tempDataRowMap = new Dictionary<string, Func<int[], object>>(rowMap);
				int[] newCoordinate = Copy(coordinate);
				// However, as this is on the Measure Axis, treat it like it is a _row_ axis, and therefore discard axis-specific information for now.
				newCoordinate[currentAxis] = -1;
				for (int l = 0; l < tuples.Length; l++)
				{
					cancellationToken.ThrowIfCancellationRequested();
					MdxMember measure = tuples[l].Members[0];
					var columnName = string.IsNullOrEmpty(measure.QualifiedName) ? MdolapUtilityMethods.MakeMdxSafeName(measure.Name) : measure.QualifiedName;
					// Each lambda needs its own copy of the index; capturing l directly would give
					// every closure the final value.
					int measureIndex = l; // Force capturing a new variable in each loop iteration.
					tempDataRowMap[columnName] = (int[] coord) => GetCellValue(cellSet, ComputeCellOrdinal(coord, measureIndex, axisMultipliers), measure);
				}
				AddDataRows(table, tempDataRowMap, axes, currentAxis + 1, cellSet, newCoordinate,
					axisMultipliers, settings, designatedAccountDimension, cancellationToken);
			}
			else
			{
				for (int i = 0; i < tuples.Length; ++i)
				{
					cancellationToken.ThrowIfCancellationRequested();
					Dictionary<string, Func<int[], object>> tempDataRowMap = new Dictionary<string, Func<int[], object>>(rowMap);
					int[] newCoordinate = Copy(coordinate);
					newCoordinate[currentAxis] = i;

					MdxMember[] members = tuples[i].Members;
					for (int j = 0; j < members.Length; ++j)
					{
						// Store member names (and their generations, short names, and all associated properties) in columns.
						MdxMember member = members[j];
						// A tuple with several dimensions can mix account and non-account members.
						// Only the non-account members get name columns, but the parents of every
						// member are listed.
						if (!dimensions[j].IsAccount && !designatedAccountDimension.Equals(dimensions[j].UniqueName, StringComparison.Ordinal))
						{
							// Add (once) and populate a column containing the member name.
							var tempColumnName = string.IsNullOrEmpty(member.GenerationName)
								? GenerateColumnName(dimensions[j], members[j])
								: member.GenerationName;
							tempDataRowMap[tempColumnName] = (int[] coord) => GenerateMemberName(member, settings);

							// Similarly, add a column including the member's qualified name - this is useful for distinguishing otherwise
							// identically named members (e.g. [Account].[BegBalance] and [Period].[BegBalance], which cannot otherwise be unambiguous).
							var qualifiedMemberNameColumn = tempColumnName + QualifiedMemberNameColumnSuffix;
							tempDataRowMap[qualifiedMemberNameColumn] = (int[] coord) => member.QualifiedName;

							// Add (once) and populate a column for each member's property. (Most members appear not to have
							// properties by default.)
							foreach (MdxMemberProperty prop in member.Properties)
							{
								MdxMemberProperty property = prop; // Save (variant) closure.
								string propertyColumnName = tempColumnName + ".[" + prop.Name + "]";
								// Property type 4 is stored as a double; every other type is
								// stored as a string.
								if (prop.Type == 4)
								{
									tempDataRowMap[propertyColumnName] = (int[] coord) => property.DoubleValue;
								}
								else
								{
									tempDataRowMap[propertyColumnName] = (int[] coord) => property.StringValue;
								}
							}
						}
						else
						{
							// Account members in a mixed tuple fill their measure column from the cell of this tuple.
							var measureColumnName = string.IsNullOrEmpty(member.QualifiedName) ? MdolapUtilityMethods.MakeMdxSafeName(member.Name) : member.QualifiedName;
							tempDataRowMap[measureColumnName] = (int[] coord) => GetCellValue(cellSet, ComputeCellOrdinal(coord, 0, axisMultipliers), member);
						}

						// Enumerate the parent members, if any.
						var parentMember = member;
						while (parentMember.Parent != null)
						{
							parentMember = parentMember.Parent;
							var parent = parentMember; // Save (variant) closure.

							var tempParentColumnName = string.IsNullOrEmpty(parent.GenerationName)
								? GenerateColumnName(dimensions[j], parent)
								: parent.GenerationName;
							tempDataRowMap[tempParentColumnName] = (int[] coord) => GenerateMemberName(parent, settings);

							var qualifiedParentMemberNameColumn = tempParentColumnName + QualifiedMemberNameColumnSuffix;
							tempDataRowMap[qualifiedParentMemberNameColumn] = (int[] coord) => parent.QualifiedName;
						}
					}

					AddDataRows(table, tempDataRowMap, axes, currentAxis + 1, cellSet, newCoordinate,
						axisMultipliers, settings, designatedAccountDimension, cancellationToken);
				}
			}
		}

		/// <summary>
		/// Falls back to "&lt;dimension&gt;.GENERATIONS(n)" when a member has no generation name,
		/// so members of the same depth share one column.
		/// </summary>
		private static string GenerateColumnName(MdxDimension dimension, MdxMember member)
		{
			if (!string.IsNullOrEmpty(member.GenerationName))
			{
				return member.GenerationName;
			}

			return dimension.UniqueName + ".GENERATIONS(" + member.GenerationNumber + ")";
		}

		/// <summary>
		/// Without an alias the display name is the attribute image, or the member name if there is
		/// none. The format string is filled with name as {0} and alias as {1}.
		/// </summary>
		private static string GenerateMemberName(MdxMember member, EssbaseConnectionSettings settings)
		{
			if (string.IsNullOrEmpty(member.AliasName))
			{
				return member.AttrValueImage ?? member.Name;
			}

			if (!settings.UseBothMemberNameAndAliasInDisplayName)
			{
				return member.AliasName;
			}

			return string.Format(CultureInfo.InvariantCulture, settings.MemberDisplayFormatString, member.AttrValueImage ?? member.Name, member.AliasName);
		}

		//Should be in some utility class. Does a deep copy of a 1D integer array.
		private static int[] Copy(int[] array)
		{
			int[] copiedArray = new int[array.Length];

			for (int i = 0; i < array.Length; ++i)
			{
				copiedArray[i] = array[i];
			}
			return copiedArray;
		}

		/// <summary>
		/// Sums coordinate times stride for each axis. A negative coordinate, the measure axis,
		/// uses the measure's own tuple index instead.
		/// </summary>
		private static int ComputeCellOrdinal(int[] cellsetCoordinate, int measureIndex, int[] axisMultipliers)
		{
			int cellInCellSetIndex = 0;
			for (int i = 0; i < cellsetCoordinate.Length; i++)
			{
				//Measures do not mean 1 element on the corresponding axis but multiple. Thus value should not be index on it's but tuple id.
				var partialIndexValue = (cellsetCoordinate[i] < 0 ? measureIndex : cellsetCoordinate[i]);

				cellInCellSetIndex += partialIndexValue * axisMultipliers[i];
			}
			return cellInCellSetIndex;
		}

		private static object GetCellValue(MdxCell[] cellSet, int index, MdxMember measure)
		{
			MdxCell resultCell = cellSet[index];
			// Missing cells and cells without access both become DBNull, so they cannot be told
			// apart in the table.
			if (resultCell.IsMissing || resultCell.NoAccess)
			{
				return DBNull.Value;
			}
			
			switch(measure.DataType)
			{
				case 1:
					return resultCell.DoubleValue;
				case 2:
					// String-typed measures still read the numeric cell value, written with the
					// invariant culture.
					return resultCell.DoubleValue.ToString(CultureInfo.InvariantCulture);
				case 3:
					// The cell value is read as seconds since 1970-01-01 and is truncated to int;
					// the result has DateTimeKind.Unspecified.
					return new DateTime(1970, 1, 1).Add(new TimeSpan(0,0, (int)resultCell.DoubleValue));
				default:
					return resultCell.DoubleValue.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Trace-only dump: each column is padded to its widest header or value plus two spaces,
		/// with a line of '=' under the header.
		/// </summary>
		private static void PrintDataTable(StringBuilder sb, DataTable dt)
		{
			sb.Append("Read data. #columns:").Append(dt.Columns.Count).Append(" #rows:").Append(dt.Rows.Count).Append("\r\n");
			int[] colLengths = new int[dt.Columns.Count];
			for(int i = 0; i < colLengths.Length; i++)
			{
				colLengths[i] = 0;
			}
			for(int i = 0; i < dt.Columns.Count; i++)
			{
				DataColumn dc = dt.Columns[i];
				colLengths[i] = Math.Max(colLengths[i], dc.ColumnName.Length);
			}
			foreach(DataRow row in dt.Rows)
			{
				for(int i = 0; i < dt.Columns.Count; i++)
				{
					object value = row[i];
					string sv = value == null ? "(N/A)" : (value is DBNull ? "(null)" : value.ToString());
					colLengths[i] = Math.Max(colLengths[i], sv.Length);
				}
			}
			for(int c = 0; c < dt.Columns.Count; c++)
			{
				string cn = Format(dt.Columns[c].ColumnName, colLengths[c] + 2);
				sb.Append(cn);
			}
			sb.Append("\r\n");
			for(int c = 0; c < colLengths.Length; c++)
			{
				if(c != 0) sb.Append("  ");
				for(int l = 0; l < colLengths[c]; l++)
				{
					sb.Append('=');
				}
			}
			sb.Append("\r\n");
			foreach(DataRow row in dt.Rows)
			{
				for(int c = 0; c < dt.Columns.Count; c++)
				{
					object value = row[c];
					string sv = Format(
						(value == null ? "(N/A)" : (value is DBNull ? "(null)" : value.ToString())),
						colLengths[c] + 2
						);
					sb.Append(sv);
				}
				sb.Append("\r\n");
			}
		}

		/// <summary>
		/// Pads s with spaces on the right to width w; it never truncates a longer string.
		/// </summary>
		private static string Format(string s, int w)
		{
			int rest = w - s.Length;
			StringBuilder sb = new StringBuilder(w);
			sb.Append(s);
			for(int j = 0; j < rest; j++)
			{
				sb.Append(' ');
			}
			return sb.ToString();
		}

		#endregion
	}
}
