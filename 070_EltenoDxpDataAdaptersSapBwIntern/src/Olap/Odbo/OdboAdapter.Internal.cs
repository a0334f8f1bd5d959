/*
 * Adapts the MDrmSap.2 OLE DB for OLAP provider, reached through ADODB COM objects, to the
 * DataProvider contract so that SAP BW catalogs, cubes, metadata, members and MDX results can be
 * requested by handle. Initialize probes for the driver and stores the outcome, which ApiVersion
 * and IsApiInstalled report later. OpenConnection builds an AdodbConnectionPool, proves it by
 * acquiring one connection, and files the pool under a numeric handle. Every later request looks
 * that pool up by handle, borrows a connection, runs a schema query or MDX command, and returns
 * the connection in a finally block. Schema rows are copied field by field into metadata or member
 * objects, and MDX results are flattened into a DataTable that is binary-serialized only when the
 * response is written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using ADODB;
using Microsoft.Win32;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Properties;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo
{
	#region Types

	/// <summary>
	/// An implementation of the <see cref="DataProvider">DataProvider</see> that uses the MDrmSap.2 Provider.
	/// </summary>
	/// <remarks>
	/// OdboProvider provides data from a SAP BW server using the Microsoft MDrmSAP.2 driver (DrmSap.dll).
	/// </remarks>
	internal class OdboProvider : DataProvider
	{
		#region Constants

		/// <summary>
		/// Context label passed to every DebugLogger this class creates, so its timing messages can
		/// be told apart from those of other sources.
		/// </summary>
		private const string LogContextString = "ODBO";

		#endregion

		#region Static fields

		/// <summary>
		/// Source of connection handles, read and post-incremented in OpenConnection. Because it is
		/// static, every OdboProvider instance shares it, so handles keep rising across instances
		/// and the first handle issued is 0.
		/// </summary>
		private static long connectionHandle;

		#endregion

		#region Private fields

		/// <summary>
		/// Maps each handle returned by OpenConnection to the pool that serves it. Every request
		/// method looks its handle up here and answers MissingConnectionHandle when the handle is
		/// absent.
		/// </summary>
		private readonly HandleMappings<AdodbConnectionPool> connectionHandlesMap = new HandleMappings<AdodbConnectionPool>();

		/// <summary>
		/// Written only by Initialize. While it is false, ApiVersion reports the failure and
		/// IsApiInstalled returns an ErrorResponse carrying initErrorMessage.
		/// </summary>
		private bool initialized;
		private string initErrorMessage;
		/// <summary>
		/// These two levels are the inputs from the last ConfigureLogging call; that method
		/// combines them into activeLogLevel.
		/// </summary>
		private LogLevelEnum defaultLogLevel;
		private LogLevelEnum specificLogLevel;
		/// <summary>
		/// Read only by OpenConnection, which creates a DebugLogger when this level is at or below
		/// Debug.
		/// </summary>
		private LogLevelEnum activeLogLevel = LogLevelEnum.Off;

		#endregion

		#region Public members

		/// <summary>
		/// Gets the ODBO driver version.
		/// </summary>
		internal override string ApiVersion
		{
			// Before a successful Initialize, the text is the install-failure resource formatted
			// with the stored error message, so callers see why the driver is unusable instead of
			// a version.
			get
			{
				if (!initialized)
				{
					return string.Format(CultureInfo.CurrentCulture, Resources.FailedToInstallOdboError, initErrorMessage);
				}

				return Resources.OdboVersion;
			}
		}

		/// <summary>
		/// Gets the ODBO driver information as registered in the registry.
		/// </summary>
		internal override string EnvironmentReportAddendum
		{
			// Walks HKEY_CLASSES_ROOT\MDrmSap.2 to its CLSID, prints the CLSID and the
			// InprocServer32 path, flags a DLL path that points at no file, and then dumps the
			// whole CLSID subtree. Each early return keeps the text gathered so far, and any
			// exception is appended to the text rather than thrown.
			get
			{
				var sb = new StringBuilder(0x800);
				sb.Append("ODBO driver information:").Append(Environment.NewLine);

				try
				{
					const string DllPathArray = @"HKEY_CLASSES_ROOT\MDrmSap.2";
					// Splitting yields the hive name followed by the key names. The loop starts at
					// index 1 because the hive is already open as Registry.ClassesRoot, so for
					// this path it opens only MDrmSap.2.
					string[] keysNames = DllPathArray.Split('\\');
					RegistryKey lastParentRkn = Registry.ClassesRoot;

					for (int i = 1; i < keysNames.Length; ++i)
					{
						RegistryKey rkn = lastParentRkn.OpenSubKey(keysNames[i]);
						if (rkn == null)
						{
							sb.Append("  No information about MDrmSap.2 available").Append(Environment.NewLine);
							return sb.ToString();
						}

						lastParentRkn = rkn;
					}

					RegistryKey rknClsid = lastParentRkn.OpenSubKey("CLSID");
					if (rknClsid == null)
					{
						sb.Append("The CLSID key is missing for the ODBO driver");

						return sb.ToString();
					}

					// The default value (empty value name) of the CLSID key holds the class id
					// used to find the COM server registration.
					object? objClsidValue = rknClsid.GetValue(string.Empty);
					if (objClsidValue == null)
					{
						sb.Append("The CLSID is not present for the ODBO driver");

						return sb.ToString();
					}

					// A non-string or empty default value ends the report, and the message names
					// the value's runtime type to show what was registered.
					string? clsidValue = objClsidValue as string;
					if (string.IsNullOrEmpty(clsidValue))
					{
						sb.Append(@"The ODBO driver CLSID (" + objClsidValue.GetType().Name + ") is empty");

						return sb.ToString();
					}

					sb.Append("  CLSID=").Append(clsidValue).Append(Environment.NewLine);

					// Registry.GetValue returns the empty-string fallback when the value is
					// missing and null when the key is missing. Both cases become an empty path
					// here and skip the file check below.
					string inprocServerPath = (Registry.GetValue(@"HKEY_CLASSES_ROOT\CLSID\" + clsidValue + @"\InprocServer32", null, string.Empty) as string) ?? string.Empty;
					sb.Append("  InprocServer32=").Append(inprocServerPath).Append(Environment.NewLine);

					FileInfo? inprocServerFile = string.IsNullOrEmpty(inprocServerPath) ? null : new FileInfo(inprocServerPath);
					// Only a path that was found but names no existing file is flagged; the report
					// continues either way.
					if (inprocServerFile != null && !inprocServerFile.Exists)
					{
						sb.Append(@"NOTE: " + inprocServerFile.FullName + " does not exist!");
					}

					// The key is opened step by step with null propagation, so a missing CLSID or
					// class-id key yields null and the message below instead of an exception.
					RegistryKey? rknClsidDir = Registry.ClassesRoot;
					rknClsidDir = rknClsidDir?.OpenSubKey("CLSID");
					rknClsidDir = rknClsidDir?.OpenSubKey(clsidValue);

					if (rknClsidDir == null)
					{
						sb.Append("The CLSID entry is not present for the ODBO driver");

						return sb.ToString();
					}

					// Indent 2 nests the dump under the lines above, and ReportRegistryTree adds
					// two more spaces for each deeper key.
					ReportRegistryTree(rknClsidDir, sb, 2);
				}
				catch (Exception ex)
				{
					sb.Append("Exception thrown:" + ex);
				}

				return sb.ToString();
			}
		}

		#endregion

		#region DataProvider Methods

		/// <summary>
		/// Performs initialization of the OdboProvider.
		/// </summary>
		/// <returns><b>true</b> if the initialization succeeded; <b>false</b> otherwise.</returns>
		internal override bool Initialize()
		{
			ADODB.Connection? connection = null;

			try
			{
				// Opens the provider with no server details and a one-second timeout, purely as a
				// probe. The result is judged only by how Open behaves.
				connection = new Connection() { ConnectionString = "Provider=MDrmSap.2;Prompt=4;", ConnectionTimeout = 0x1 };
				connection.Open();

				// A probe that opens without error is treated as the wrong driver rather than
				// success, and the InvalidDriver message is kept for reporting.
				initialized = false;
				initErrorMessage = Resources.InvalidDriver;
			}
			catch (COMException e)
			{
				// Only this one COM error code counts as proof that the provider is installed. Any
				// other COM error, or any other exception type, leaves initialized false and
				// records its message.
				initialized = e.ErrorCode == -2147217843;
				if (!initialized)
				{
					initErrorMessage = e.Message;
				}
			}
			catch (Exception e)
			{
				initialized = false;
				initErrorMessage = e.Message;
			}
			finally
			{
				// Runs on every path. An open probe connection is closed, and the runtime callable
				// wrapper's reference is released so the COM object is not held until garbage
				// collection.
				if (connection != null && connection.State != (int)ObjectStateEnum.adStateClosed)
				{
					connection.Close();
				}

				if (connection != null)
				{
					Marshal.ReleaseComObject(connection);
				}
			}

			return initialized;
		}

		internal override void CacheMetadata(CacheMetadataRequest request)
		{
			// Nothing to do to support caching in ODBO
		}

		internal override void SettingsDefined(SettingsDefinedRequest request)
		{
			// Nothing to do in oder to perform dynamic reconfiguration in ODBO
		}

		/// <summary>
		/// Accepts any log method without storing it and always reports success.
		/// </summary>
		internal override bool SetLogMethod(LogMethod logMethod)
		{
			return true;
		}

		/// <summary>
		/// Derives activeLogLevel from the request's default level and from the SapBw-specific
		/// groups. If the default is Off, the SapBw level alone is used. If no SapBw group matches,
		/// the default is used. If both are set, the one with the greater enum value wins. Always
		/// answers TrueResponse.
		/// </summary>
		internal override Response ConfigureLogging(ConfigureLoggingRequest request)
		{
			// Write down default log level.
			defaultLogLevel = request.DefaultLogLevel;

			// Since the ODBO data plugin does not support stand- and intermediate-alone execution,
			//  we'll just extract the log level from the groups in the request starting with the name "SapBw".
			LogLevelEnum? specificLogLevelCandidate = null;
			foreach (KeyValuePair<string, LogLevelEnum> keyValuePair in request.LogLevelConfiguration)
			{
				string pattern = keyValuePair.Key;

				// Matches the key SapBw itself, or any key under SapBw., ignoring case. A key such
				// as SapBwExtra is skipped because the dot is required.
				if (!"SapBw".Equals(pattern, StringComparison.OrdinalIgnoreCase) && !pattern.StartsWith("SapBw.", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				// Keeps the greatest enum value among the matching groups, so overlapping patterns
				// such as SapBw and SapBw.Query can only raise the level, never lower it.
				if (!specificLogLevelCandidate.HasValue || specificLogLevelCandidate.Value < keyValuePair.Value)
				{
					specificLogLevelCandidate = keyValuePair.Value;
				}
			}

			// With no matching group the specific level is Off, which makes the default level win
			// in the selection below.
			specificLogLevel = specificLogLevelCandidate ?? LogLevelEnum.Off;

			// Determine the appropriate log level
			if (defaultLogLevel == LogLevelEnum.Off)
			{
				activeLogLevel = specificLogLevel;
			}
			else if (specificLogLevel == LogLevelEnum.Off)
			{
				activeLogLevel = defaultLogLevel;
			}
			else
			{
				activeLogLevel = defaultLogLevel < specificLogLevel ? specificLogLevel : defaultLogLevel;
			}

			return new TrueResponse();
		}

		/// <summary>
		/// Reports the outcome stored by Initialize without probing again, so Initialize must have
		/// run first for a true answer.
		/// </summary>
		internal override Response IsApiInstalled()
		{
			return initialized
				? (Response)new TrueResponse()
				: new ErrorResponse(initErrorMessage);
		}

		internal override Response OpenConnection(OpenApplicationServerConnectionRequest request, CancellationToken cancellationToken)
		{
			// Packs the request into application-server settings, adds this provider's
			// EltenoSncLibPath, and hands them to the shared private OpenConnection.
			var applicationServerConnectionSettings = new ApplicationServerConnectionSettings(
				request.ServerAddress,
				request.Client,
				request.SystemNumber,
				request.Language,
				request.SncPartnerName,
				EltenoSncLibPath,
				request.AuthenticationSettings);

			return OpenConnection(applicationServerConnectionSettings, cancellationToken);
		}

		internal override Response OpenConnection(OpenLoadBalancedConnectionRequest request, CancellationToken cancellationToken)
		{
			// Message server precedence is the request's value when non-empty, else
			// EltenoMessageServer when non-empty, else null. For example, an empty request value
			// with EltenoMessageServer set gives EltenoMessageServer.
			var eltenoMessageServer = string.IsNullOrEmpty(request.MessageServer) ? string.IsNullOrEmpty(EltenoMessageServer) ? null : EltenoMessageServer : request.MessageServer;
			var loadBalancerConnectionSettings = new LoadBalancerConnectionSettings(
				request.HostAddress,
				request.Group,
				eltenoMessageServer,
				request.Client,
				request.SystemId,
				request.Language,
				request.SncPartnerName,
				EltenoSncLibPath,
				request.AuthenticationSettings);

			return OpenConnection(loadBalancerConnectionSettings, cancellationToken);
		}

		/// <summary>
		/// An unknown handle is ignored. The entry is removed before the pool is disposed, so no
		/// later lookup can return a disposed pool.
		/// </summary>
		internal override void DropConnection(long connectionHandle)
		{
			if (connectionHandlesMap.TryGetValue(connectionHandle, out AdodbConnectionPool? adodbConnectionPool))
			{
				connectionHandlesMap.Remove(connectionHandle);
				adodbConnectionPool.Dispose();
			}
		}

		/// <summary>
		/// Lists the known catalogs for the data source identified with the <paramref name="request">ListCatalogsRequest.ConnectionHandle</paramref>.
		/// </summary>
		/// <param name="request">The request holding the handle for the data source.</param>
		/// <param name="cancellationToken">A cancellation token.</param>
		/// <returns><see cref="ListCatalogsResponse">A respons</see> that binds together the catalog names and the serialized <see cref="ListCatalogsResponse">ListCatalogsResponse</see> object.</returns>
		internal override Response ListCatalogs(ListCatalogsRequest request, CancellationToken cancellationToken)
		{
			// Cancellation is checked before any work and again after the schema scan. An
			// OperationCanceledException escapes the method, while the finally block still returns
			// the borrowed connection to the pool.
			cancellationToken.ThrowIfCancellationRequested();

			if (!connectionHandlesMap.TryGetValue(request.ConnectionHandle, out AdodbConnectionPool? adodbConnectionPool))
			{
				Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
				return CreateInternalErrorResponse(InternalErrorCodes.MissingConnectionHandle);
			}

			ADODB.Connection adodbConnection = adodbConnectionPool.GetConnection();

			try
			{
				// A SortedSet returns the catalogs in order and drops repeated names, whatever
				// order the provider delivers them in.
				SortedSet<string> catalogs = new SortedSet<string>();

				// Unlike ListCubes, no restriction array is passed, so the catalog list is not
				// narrowed.
				OdboUtilities.ProcessSchema(adodbConnection, SchemaEnum.adSchemaCatalogs, null, null, adodbRecordSet =>
				{
					// We treat catalogs on a case invariant basis
					catalogs.Add(adodbRecordSet.Fields["CATALOG_NAME"].Value.ToString());
					return true;
				});

				cancellationToken.ThrowIfCancellationRequested();

				return new ListCatalogsResponse(catalogs);
			}
			finally
			{
				adodbConnectionPool.ReleaseConnection(adodbConnection);
			}
		}

		/// <summary>
		/// Lists the qualified cube names for the data source identified with the <paramref name="request">ListCubesRequest.ConnectionHandle</paramref>.
		/// </summary>
		/// <param name="request">The request holding the handle for the data source.</param>
		/// <param name="cancellationToken">A cancellation token.</param>
		/// <returns>A <see cref="ListCubesResponse">response</see> that binds together the qualified cube names and the serialized <see cref="ListCubesResponse">ListCubesResponse</see> object.</returns>
		internal override Response ListCubes(ListCubesRequest request, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (!connectionHandlesMap.TryGetValue(request.ConnectionHandle, out AdodbConnectionPool? adodbConnectionPool))
			{
				Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
				return CreateInternalErrorResponse(InternalErrorCodes.MissingConnectionHandle);
			}

			// Cube-schema restrictions hold catalog, schema and cube name in that order, and only
			// the catalog slot is filled here. With no catalog name the array is null, so cubes
			// are not narrowed by catalog.
			object[]? restrictions = string.IsNullOrEmpty(request.CatalogName) ? null : new object[] { request.CatalogName, null, null };

			ADODB.Connection adodbConnection = adodbConnectionPool.GetConnection();

			try
			{
				List<QualifiedCubeName> cubes = new List<QualifiedCubeName>();

				OdboUtilities.ProcessSchema(adodbConnection, SchemaEnum.adSchemaCubes, restrictions, null, adodbRecordSet =>
				{
					string catalogName = adodbRecordSet.Fields["CATALOG_NAME"].Value.ToString();
					string cubeName = adodbRecordSet.Fields["CUBE_NAME"].Value.ToString();
					string description = adodbRecordSet.Fields["DESCRIPTION"].Value.ToString(); // Description may be a string or Empty.
					// The cube type is inferred from the name by CubeTypeBasedOn instead of being
					// read from the row.
					cubes.Add(new QualifiedCubeName(catalogName, cubeName, description, CubeTypeBasedOn(cubeName)));
					return true;
				});

				cancellationToken.ThrowIfCancellationRequested();

				return new ListCubesResponse(cubes);
			}
			finally
			{
				adodbConnectionPool.ReleaseConnection(adodbConnection);
			}
		}

		/// <summary>
		/// Builds one CubeMetadata by querying, in order, the cube, measures, dimensions,
		/// hierarchies, levels, variables and member-properties schemas on a single borrowed
		/// connection, checking cancellation between steps. Only the catalog and cube names are
		/// passed to each schema call; every other restriction argument is null.
		/// </summary>
		internal override Response LoadMetadata(LoadMetadataRequest request, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (!connectionHandlesMap.TryGetValue(request.ConnectionHandle, out AdodbConnectionPool? adodbConnectionPool))
			{
				Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
				return CreateInternalErrorResponse(InternalErrorCodes.MissingConnectionHandle);
			}

			// Empty names become null for the schema calls. The CubeMetadata fields below still
			// take the request's original values.
			string? catalogName = string.IsNullOrEmpty(request.CatalogName) ? null : request.CatalogName;
			string? cubeName = string.IsNullOrEmpty(request.CubeName) ? null : request.CubeName;

			ADODB.Connection adodbConnection = adodbConnectionPool.GetConnection();

			try
			{
				DataTable cubeSchemaTable = OdboUtilities.GetCubesSchemaTable(adodbConnection, catalogName, cubeName);

				cancellationToken.ThrowIfCancellationRequested();

				DataRowCollection cubesRows = cubeSchemaTable.Rows;
				// Exactly one cube row is required. Zero rows and more than one row both answer
				// MissingCube, and only the log message tells the two cases apart.
				if (cubesRows.Count == 0)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "The cube [{0}] could not be found in the catalog [{1}].", request.CubeName, request.CatalogName));
					return CreateInternalErrorResponse(InternalErrorCodes.MissingCube);
				}

				if (cubesRows.Count > 1)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "{0} cubes named [{1}] was found in the catalog [{2}].", cubesRows.Count, request.CubeName, request.CatalogName));
					return CreateInternalErrorResponse(InternalErrorCodes.MissingCube);
				}

				DataRow cubesRow = cubeSchemaTable.Rows[0];

				// IsSapBwDimensionsIncluded is fixed to false and CacheData to empty. The time and
				// user fields are copied as strings, with string.Empty passed as the fallback.
				var cubeMetadata = new CubeMetadata
				{
					IsSapBwDimensionsIncluded = false,
					CatalogName = request.CatalogName,
					CubeName = request.CubeName,
					Description = OdboUtilities.GetFieldValue(cubesRow, "DESCRIPTION", string.Empty),
					CubeType = CubeTypeBasedOn(request.CubeName),
					CreatedTime = OdboUtilities.GetFieldValue(cubesRow, "CREATED_ON", string.Empty),
					SchemaModificationTime = OdboUtilities.GetFieldValue(cubesRow, "LAST_SCHEMA_UPDATE", string.Empty),
					SchemaModificationUser = OdboUtilities.GetFieldValue(cubesRow, "SCHEMA_UPDATED_BY", string.Empty),
					DataModificationTime = OdboUtilities.GetFieldValue(cubesRow, "LAST_DATA_UPDATE", string.Empty),
					DataModificationUser = OdboUtilities.GetFieldValue(cubesRow, "DATA_UPDATED_BY", string.Empty),
					CacheData = string.Empty
				};

				cancellationToken.ThrowIfCancellationRequested();

				//Get measures
				DataTable measuresSchemaTable = OdboUtilities.GetMeasuresSchemaTable(adodbConnection, catalogName, cubeName, null);

				cancellationToken.ThrowIfCancellationRequested();

				// Each array is sized from the row count and filled through a running index, so it
				// holds exactly one entry per schema row, in provider order.
				var keyFigureMetadata = new KeyFigureMetadata[measuresSchemaTable.Rows.Count];
				int keyFigureMetadataCount = 0;

				foreach (DataRow row in measuresSchemaTable.Rows)
				{
					// Precision and scale use a fallback of 0 and are narrowed to ushort and
					// short. AbapDataType stays empty, and DataType takes the provider's numeric
					// type code.
					var keyFigureMd = new KeyFigureMetadata
					{
						Name = OdboUtilities.GetFieldValue(row, "MEASURE_NAME", string.Empty),
						UniqueName = OdboUtilities.GetFieldValue(row, "MEASURE_UNIQUE_NAME", string.Empty),
						Caption = OdboUtilities.GetFieldValue(row, "MEASURE_CAPTION", string.Empty),
						Description = OdboUtilities.GetFieldValue(row, "DESCRIPTION", string.Empty),
						AggregationOperator = OdboUtilities.GetFieldValue(row, "MEASURE_AGGREGATOR", 0),
						AbapDataType = string.Empty,
						DataType = OdboUtilities.GetFieldValue(row, "DATA_TYPE", 0),
						NumericPrecision = (ushort)OdboUtilities.GetFieldValue(row, "NUMERIC_PRECISION", 0),
						NumericScale = (short)OdboUtilities.GetFieldValue(row, "NUMERIC_SCALE", 0),
						Unit = OdboUtilities.GetFieldValue(row, "MEASURE_UNITS", string.Empty)
					};
					keyFigureMetadata[keyFigureMetadataCount++] = keyFigureMd;
				}

				cubeMetadata.KeyFigures = keyFigureMetadata;

				cancellationToken.ThrowIfCancellationRequested();

				//Get dimensions
				DataTable dimensionsSchemaTable = OdboUtilities.GetDimensionsSchemaTable(adodbConnection, catalogName, cubeName, null);

				cancellationToken.ThrowIfCancellationRequested();

				DimensionMetadata[] dimensionMetadatas = new DimensionMetadata[dimensionsSchemaTable.Rows.Count];
				int dimensionMetadatasCount = 0;

				foreach (DataRow row in dimensionsSchemaTable.Rows)
				{
					// OrdinalNumber, like Cardinality, falls back to -1 when the row gives no
					// value, and DimensionType is narrowed to short.
					var dimMetadata = new DimensionMetadata
					{
						Name = OdboUtilities.GetFieldValue(row, "DIMENSION_NAME", string.Empty),
						UniqueName = OdboUtilities.GetFieldValue(row, "DIMENSION_UNIQUE_NAME", string.Empty),
						Caption = OdboUtilities.GetFieldValue(row, "DIMENSION_CAPTION", string.Empty),
						Description = OdboUtilities.GetFieldValue(row, "DESCRIPTION", string.Empty),
						OrdinalNumber = OdboUtilities.GetFieldValue(row, "DIMENSION_ORDINAL", -1),
						// The OLEDB Method genuinely only publishes values 1,3,6 - Iow Measure,Time,Other, encode as Undefined(0) in the DXP API
						DimensionType = (short)OdboUtilities.GetFieldValue(row, "DIMENSION_TYPE", 0),
						// Dimension cardinality isn't required for MDrmSAP, so default to -1 = undefined, so determined later
						Cardinality = OdboUtilities.GetFieldValue(row, "DIMENSION_CARDINALITY", -1),
						DefaultHierarchy = OdboUtilities.GetFieldValue(row, "DEFAULT_HIERARCHY", string.Empty)
					};
					dimensionMetadatas[dimensionMetadatasCount++] = dimMetadata;
				}

				cubeMetadata.Dimensions = dimensionMetadatas;

				cancellationToken.ThrowIfCancellationRequested();

				//Get hierarchies
				DataTable hierarchiesSchemaTable = OdboUtilities.GetHierarchiesSchemaTable(adodbConnection, catalogName, cubeName, null, null);

				cancellationToken.ThrowIfCancellationRequested();

				HierarchyMetadata[] hierarchyMetadatas = new HierarchyMetadata[hierarchiesSchemaTable.Rows.Count];
				int hierarchyMetadatasCount = 0;

				foreach (DataRow row in hierarchiesSchemaTable.Rows)
				{
					// OwnerDimension comes from the row's DIMENSION_UNIQUE_NAME, which ties each
					// hierarchy by unique name to an entry of the Dimensions array.
					var hierMetadata = new HierarchyMetadata
					{
						Name = OdboUtilities.GetFieldValue(row, "HIERARCHY_NAME", string.Empty),
						UniqueName = OdboUtilities.GetFieldValue(row, "HIERARCHY_UNIQUE_NAME", string.Empty),
						Caption = OdboUtilities.GetFieldValue(row, "HIERARCHY_CAPTION", string.Empty),
						Description = OdboUtilities.GetFieldValue(row, "DESCRIPTION", string.Empty),
						// The OLEDB Method genuinely only publishes values 1,2,3,6 - Iow Measure,Time,Unknown, Other, encode as Undefined(0) in the DXP API
						DimensionType = (short)OdboUtilities.GetFieldValue(row, "DIMENSION_TYPE", 0),
						// Hierarchy cardinality isn't required for MDrmSAP, so default to -1 = undefined, so determined later
						Cardinality = OdboUtilities.GetFieldValue(row, "HIERARCHY_CARDINALITY", -1),
						DefaultMember = OdboUtilities.GetFieldValue(row, "DEFAULT_MEMBER", string.Empty),
						AllMember = OdboUtilities.GetFieldValue(row, "ALL_MEMBER", string.Empty),
						OwnerDimension = OdboUtilities.GetFieldValue(row, "DIMENSION_UNIQUE_NAME", string.Empty)
					};
					hierarchyMetadatas[hierarchyMetadatasCount++] = hierMetadata;
				}

				cubeMetadata.Hierarchies = hierarchyMetadatas;

				cancellationToken.ThrowIfCancellationRequested();

				//Get levels
				DataTable levelsSchemaTable = OdboUtilities.GetLevelsSchemaTable(adodbConnection, catalogName, cubeName, null, null, null);

				cancellationToken.ThrowIfCancellationRequested();

				LevelMetadata[] levelMetadatas = new LevelMetadata[levelsSchemaTable.Rows.Count];
				int levelMetadatasCount = 0;

				foreach (DataRow row in levelsSchemaTable.Rows)
				{
					// Each level records the unique names of its owning hierarchy and dimension,
					// which link it by name to the arrays built above.
					var lvlMetadata = new LevelMetadata
					{
						Name = OdboUtilities.GetFieldValue(row, "LEVEL_NAME", string.Empty),
						UniqueName = OdboUtilities.GetFieldValue(row, "LEVEL_UNIQUE_NAME", string.Empty),
						Caption = OdboUtilities.GetFieldValue(row, "LEVEL_CAPTION", string.Empty),
						Description = OdboUtilities.GetFieldValue(row, "DESCRIPTION", string.Empty),
						LevelNumber = OdboUtilities.GetFieldValue(row, "LEVEL_NUMBER", 0),
						LevelType = OdboUtilities.GetFieldValue(row, "LEVEL_TYPE", 0),
						Cardinality = OdboUtilities.GetFieldValue(row, "LEVEL_CARDINALITY", -1),
						OwnerHierarchy = OdboUtilities.GetFieldValue(row, "HIERARCHY_UNIQUE_NAME", string.Empty),
						OwnerDimension = OdboUtilities.GetFieldValue(row, "DIMENSION_UNIQUE_NAME", string.Empty)
					};
					levelMetadatas[levelMetadatasCount++] = lvlMetadata;
				}

				cubeMetadata.Levels = levelMetadatas;

				cancellationToken.ThrowIfCancellationRequested();

				//Get variables
				DataTable variablesSchemaTable = OdboUtilities.GetVariablesSchemaTable(adodbConnection, catalogName, cubeName);

				cancellationToken.ThrowIfCancellationRequested();

				VariableMetadata[] variableMetadatas = new VariableMetadata[variablesSchemaTable.Rows.Count];
				int variableMetadatasCount = 0;

				foreach (DataRow row in variablesSchemaTable.Rows)
				{

					// Unlike measures, the variable schema's DATA_TYPE is read as an ABAP type
					// name and converted by AbapDataTypeToAdoDataType. A missing value becomes an
					// empty string, which maps to adUserDefined.
					var varMetadata = new VariableMetadata
					{
						Name = OdboUtilities.GetFieldValue(row, "VARIABLE_NAME", string.Empty),
						Caption = OdboUtilities.GetFieldValue(row, "VARIABLE_CAPTION", string.Empty),
						Description = OdboUtilities.GetFieldValue(row, "DESCRIPTION", string.Empty),
						OrdinalNumber = (short)OdboUtilities.GetFieldValue(row, "VARIABLE_ORDINAL", 0),
						VariableType = (short)OdboUtilities.GetFieldValue(row, "VARIABLE_TYPE", 0),
						AbapDataType = string.Empty,
						DataType = AbapDataTypeToAdoDataType(OdboUtilities.GetFieldValue(row, "DATA_TYPE", string.Empty)),
						MaxLength = OdboUtilities.GetFieldValue(row, "CHARACTER_MAXIMUM_LENGTH", -1),
						VariableProcessingType = OdboUtilities.GetFieldValue(row, "VARIABLE_PROCESSING_TYPE", 0),
						VariableSelectionType = OdboUtilities.GetFieldValue(row, "VARIABLE_SELECTION_TYPE", 0),
						EntryType = OdboUtilities.GetFieldValue(row, "VARIABLE_ENTRY_TYPE", 0),
						DefaultValueMin = OdboUtilities.GetFieldValue(row, "DEFAULT_LOW", string.Empty),
						DefaultValueMinCaption = OdboUtilities.GetFieldValue(row, "DEFAULT_LOW_CAP", string.Empty),
						DefaultValueMax = OdboUtilities.GetFieldValue(row, "DEFAULT_HIGH", string.Empty),
						DefaultValueMaxCaption = OdboUtilities.GetFieldValue(row, "DEFAULT_HIGH_CAP", string.Empty),
						ReferenceHierarchy = OdboUtilities.GetFieldValue(row, "REFERENCE_HIERARCHY", string.Empty),
						ReferenceDimension = OdboUtilities.GetFieldValue(row, "REFERENCE_DIMENSION", string.Empty)
					};
					variableMetadatas[variableMetadatasCount++] = varMetadata;
				}

				cubeMetadata.Variables = variableMetadatas;

				cancellationToken.ThrowIfCancellationRequested();

				//Get member properties
				DataTable memberPropertiesSchemaTable = OdboUtilities.GetMemberPropertiesSchemaTable(adodbConnection, catalogName, cubeName);

				cancellationToken.ThrowIfCancellationRequested();

				var dimensionProperties = new List<DimensionPropertyMetadata>();

				foreach (DataRow row in memberPropertiesSchemaTable.Rows)
				{
					// Only rows whose PROPERTY_TYPE equals 1 and that carry no member unique name
					// are kept. Because other rows are skipped, the result can be shorter than the
					// table, so a List is used instead of a presized array.
					if (OdboUtilities.GetFieldValue(row, "PROPERTY_TYPE", -1) != 1 || !string.IsNullOrEmpty(OdboUtilities.GetFieldValue<string>(row, "MEMBER_UNIQUE_NAME", string.Empty)))
						continue;

					int adoDataType = OdboUtilities.GetFieldValue(row, "DATA_TYPE", -1);
					// Data type code 130 is reported as 200. Every other code, including the -1
					// fallback, passes through unchanged.
					if (adoDataType == 130)
					{
						adoDataType = 200;
					}
					var propMetadata = new DimensionPropertyMetadata
					{
						Name = OdboUtilities.GetFieldValue(row, "PROPERTY_NAME", string.Empty),
						Caption = OdboUtilities.GetFieldValue(row, "PROPERTY_CAPTION", string.Empty),
						Description = OdboUtilities.GetFieldValue(row, "DESCRIPTION", string.Empty),
						AbapDataType = string.Empty,
						DataType = adoDataType,
						MaxLength = OdboUtilities.GetFieldValue(row, "CHARACTER_MAXIMUM_LENGTH", -1),
						MaxOctetLength = OdboUtilities.GetFieldValue(row, "CHARACTER_OCTET_LENGTH", -1),
						NumericPrecision = (ushort)OdboUtilities.GetFieldValue(row, "NUMERIC_PRECISION", 0),
						NumericScale = (short)OdboUtilities.GetFieldValue(row, "NUMERIC_SCALE", 0),
						OwnerLevel = OdboUtilities.GetFieldValue(row, "LEVEL_UNIQUE_NAME", string.Empty),
						OwnerHierarchy = OdboUtilities.GetFieldValue(row, "HIERARCHY_UNIQUE_NAME", string.Empty),
						OwnerDimension = OdboUtilities.GetFieldValue(row, "DIMENSION_UNIQUE_NAME", string.Empty)
					};
					dimensionProperties.Add(propMetadata);
				}

				cubeMetadata.DimensionProperties = dimensionProperties.ToArray();

				cancellationToken.ThrowIfCancellationRequested();

				return new LoadMetadataResponse(cubeMetadata);
			}
			finally
			{
				adodbConnectionPool.ReleaseConnection(adodbConnection);
			}
		}

		/// <summary>
		/// An empty query skips the handle lookup entirely and returns an empty table with no
		/// columns, so in that case even an unknown handle succeeds.
		/// </summary>
		internal override Response ExecuteMdxQuery(ExecuteMdxQueryRequest request, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			DataTable resultsDataTable = new DataTable { Locale = CultureInfo.InvariantCulture };

			string mdxQuery = request.MdxQuery;
			if (!string.IsNullOrEmpty(mdxQuery))
			{
				if (!connectionHandlesMap.TryGetValue(request.ConnectionHandle, out AdodbConnectionPool? adodbConnectionPool))
				{
					Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
					return CreateInternalErrorResponse(InternalErrorCodes.MissingConnectionHandle);
				}

				ADODB.Connection adodbConnection = adodbConnectionPool.GetConnection();

				try
				{
					ExecuteCommand(adodbConnection, mdxQuery, resultsDataTable, cancellationToken);
				}
				catch (COMException ex)
				{
					// A COM failure schedules process termination only when TerminateProcessDelay
					// is zero or more and the message lacks the phrase "too many cells". A
					// negative delay disables termination.
					var terminateProcessDelay = (GlobalSettings.TerminateProcessDelay >= 0 && ex.Message.IndexOf("too many cells", StringComparison.Ordinal) == -1);

					// This check comes before the termination thread starts. When the token is
					// already cancelled, OperationCanceledException propagates and the process
					// keeps running.
					cancellationToken.ThrowIfCancellationRequested();

					if (terminateProcessDelay)
					{
						// Termination runs on a separate thread, so this ErrorResponse, flagged
						// with the same decision, can still be returned before the process exits.
						new Thread(TerminateProcessAfterDelay).Start();
					}

					return new ErrorResponse(ex, terminateProcessDelay);
				}
				finally
				{
					adodbConnectionPool.ReleaseConnection(adodbConnection);
				}
			}

			cancellationToken.ThrowIfCancellationRequested();

			// Serialization is deferred: the table is written only when the response invokes this
			// callback with its BinaryWriter.
			return new ExecuteMdxQueryResponse(binaryWriter => WriteQueryResult(resultsDataTable, binaryWriter));
		}

		internal override Response LoadHierarchyMembers(LoadHierarchyMembersRequest request, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (!connectionHandlesMap.TryGetValue(request.ConnectionHandle, out AdodbConnectionPool? adodbConnectionPool))
			{
				Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
				return CreateInternalErrorResponse(InternalErrorCodes.MissingConnectionHandle);
			}

			ADODB.Connection adodbConnection = adodbConnectionPool.GetConnection();

			try
			{
				// The member-name and caption arguments are null here. MemberValidation uses the
				// same call with both filled in.
				DataTable dataTable = OdboUtilities.GetMembersSchemaTable(adodbConnection, request.CatalogName, request.CubeName, request.HierarchyUniqueName, null, null);

				cancellationToken.ThrowIfCancellationRequested();

				IList<MemberData> members = CreateMembers(dataTable.Rows);

				cancellationToken.ThrowIfCancellationRequested();

				return new LoadHierarchyMembersResponse(members);
			}
			finally
			{
				adodbConnectionPool.ReleaseConnection(adodbConnection);
			}
		}

		internal override Response LoadHierarchyMemberChildren(LoadHierarchyMemberChildrenRequest request, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (!connectionHandlesMap.TryGetValue(request.ConnectionHandle, out AdodbConnectionPool? adodbConnectionPool))
			{
				Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
				return CreateInternalErrorResponse(InternalErrorCodes.MissingConnectionHandle);
			}

			ADODB.Connection adodbConnection = adodbConnectionPool.GetConnection();

			try
			{
				// Children of the given member are fetched and then converted exactly as in
				// LoadHierarchyMembers.
				DataTable dataTable = OdboUtilities.GetMemberChildrenSchemaTable(adodbConnection, request.CatalogName, request.CubeName, request.HierarchyUniqueName, request.MemberUniqueName);

				cancellationToken.ThrowIfCancellationRequested();

				IList<MemberData> members = CreateMembers(dataTable.Rows);

				cancellationToken.ThrowIfCancellationRequested();

				return new LoadHierarchyMemberChildrenResponse(members);
			}
			finally
			{
				adodbConnectionPool.ReleaseConnection(adodbConnection);
			}
		}

		internal override Response MemberValidation(MemberValidationRequest request, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (!connectionHandlesMap.TryGetValue(request.ConnectionHandle, out AdodbConnectionPool? adodbConnectionPool))
			{
				Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
				return CreateInternalErrorResponse(InternalErrorCodes.MissingConnectionHandle);
			}

			ADODB.Connection adodbConnection = adodbConnectionPool.GetConnection();

			try
			{
				DataTable dataTable = OdboUtilities.GetMembersSchemaTable(adodbConnection, request.CatalogName, request.CubeName, request.HierarchyUniqueName, request.MemberUniqueName, request.MemberCaption);

				cancellationToken.ThrowIfCancellationRequested();

				IList<MemberData> members = CreateMembers(dataTable.Rows);

				cancellationToken.ThrowIfCancellationRequested();

				return new MemberValidationResponse(members);
			}
			catch (COMException ex)
			{
				//If member unique name is not empty, the query will throw an exception if there is no member with this name.
				//This does only happen if a range has excluded mebers. If no member unique name is used, the query will not throw an exception.
				if (string.IsNullOrEmpty(request.MemberUniqueName))
				{
					throw;
				}

				// The exception is logged only at debug level, and an empty member list is
				// returned, so an unknown member name yields no members instead of an error.
				Logger.Debug(ex + string.Empty);
				return new MemberValidationResponse(new List<MemberData>());
			}
			finally
			{
				adodbConnectionPool.ReleaseConnection(adodbConnection);
			}
		}

		internal override Response DetermineHierarchyAllMember(DetermineHierarchyAllMemberRequest request, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (!connectionHandlesMap.TryGetValue(request.ConnectionHandle, out AdodbConnectionPool? adodbConnectionPool))
			{
				Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
				return CreateInternalErrorResponse(InternalErrorCodes.MissingConnectionHandle);
			}

			ADODB.Connection adodbConnection = adodbConnectionPool.GetConnection();

			try
			{
				DataTable dataTable = OdboUtilities.GetHierarchyAllMemberSchemaTable(adodbConnection, request.CatalogName, request.CubeName, request.HierarchyUniqueName);

				cancellationToken.ThrowIfCancellationRequested();

				// Zero rows, or more than two, give a response without an all member. One row
				// gives its unique name directly. Exactly two rows are resolved by
				// DetermineAllMember.
				switch (dataTable.Rows.Count)
				{
					case 0:
						return new DetermineHierarchyAllMemberResponse();

					case 1:
						return new DetermineHierarchyAllMemberResponse(OdboUtilities.GetFieldValue(dataTable.Rows[0], "MEMBER_UNIQUE_NAME", string.Empty));

					case 2:
						// Assume the two first rows in the data table are the "All Member" and the negated "All Member", and we're feeling these to the "DetermineAllMember" which works the magic to determine which is the "All Member".
						string allMember1 = OdboUtilities.GetFieldValue(dataTable.Rows[0], "MEMBER_UNIQUE_NAME", string.Empty);
						string allMember2 = OdboUtilities.GetFieldValue(dataTable.Rows[1], "MEMBER_UNIQUE_NAME", string.Empty);

						string allMember3 = DetermineAllMember(allMember1, allMember2);

						cancellationToken.ThrowIfCancellationRequested();

						return new DetermineHierarchyAllMemberResponse(allMember3);

					default:
						return new DetermineHierarchyAllMemberResponse();
				}
			}
			finally
			{
				adodbConnectionPool.ReleaseConnection(adodbConnection);
			}
		}

		internal override Response ContainsCube(ContainsCubeRequest request, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (!connectionHandlesMap.TryGetValue(request.ConnectionHandle, out AdodbConnectionPool? adodbConnectionPool))
			{
				Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
				return CreateInternalErrorResponse(InternalErrorCodes.MissingConnectionHandle);
			}

			// Restrictions are dropped entirely when both names are empty. Otherwise the slots are
			// catalog, schema and cube, with each empty name left null. For example, an empty
			// catalog and cube Q1 give {null, null, Q1}.
			object[]? restrictions = (string.IsNullOrEmpty(request.CatalogName) && string.IsNullOrEmpty(request.CubeName))
				? null
				: new object[] { string.IsNullOrEmpty(request.CatalogName) ? null : request.CatalogName, null, string.IsNullOrEmpty(request.CubeName) ? null : request.CubeName };

			ADODB.Connection adodbConnection = adodbConnectionPool.GetConnection();

			try
			{
				List<QualifiedCubeName> cubes = new List<QualifiedCubeName>();

				OdboUtilities.ProcessSchema(adodbConnection, SchemaEnum.adSchemaCubes, restrictions, null, (adodbRecordSet) =>
				{
					string catalogName = adodbRecordSet.Fields["CATALOG_NAME"].Value.ToString();
					string cubeName = adodbRecordSet.Fields["CUBE_NAME"].Value.ToString();
					string description = adodbRecordSet.Fields["DESCRIPTION"].Value.ToString(); // Description may be a string or Empty.
					cubes.Add(new QualifiedCubeName(catalogName, cubeName, description, CubeTypeBasedOn(cubeName)));
					return true;
				});

				cancellationToken.ThrowIfCancellationRequested();

				return new ContainsCubeResponse(cubes);
			}
			finally
			{
				adodbConnectionPool.ReleaseConnection(adodbConnection);
			}
		}

		#endregion // DataProviderMembers

		#region Private Support Members

		/// <summary>
		/// Only the first character is checked, with ordinal comparison. For example, $ZSALES gives
		/// CUBE and ZSALES_Q01 gives QUERY CUBE.
		/// </summary>
		private static string CubeTypeBasedOn(string cubeName)
		{
			//Apparently a CUBE_TYPE restriction didn't work - it's first column is CATALOG which will never be used.
			//Hence we resort to this nasty detail: Internal cubes starts with '$' whereas public ones does not.
			return cubeName.StartsWith("$", StringComparison.Ordinal) ? "CUBE" : "QUERY CUBE";
		}

		/// <summary>
		/// Upper-casing makes the match case-insensitive, so dec and DEC map alike. Unknown names,
		/// including the empty string, fall through to adUserDefined. Several ABAP names share one
		/// ADO type; CHAR, STRING and CLNT all give adVarChar.
		/// </summary>
		private static int AbapDataTypeToAdoDataType(string abapDataType)
		{
			//According to http://msdn2.microsoft.com/en-us/library/ms403708.aspx

			switch (abapDataType.ToUpperInvariant())
			{
				case "DEC":
					return (int)DataTypeEnum.adDecimal;
				case "INT1":
					return (int)DataTypeEnum.adUnsignedTinyInt;
				case "INT2":
					return (int)DataTypeEnum.adSmallInt;
				case "INT4":
					return (int)DataTypeEnum.adInteger;
				case "CURR":
					return (int)DataTypeEnum.adCurrency;
				case "CUKY":
					return (int)DataTypeEnum.adVarChar;
				case "QUAN":
					return (int)DataTypeEnum.adDouble;
				case "UNIT":
					return (int)DataTypeEnum.adVarChar;
				case "PREC":
					return (int)DataTypeEnum.adVarNumeric;
				case "FLTP":
					return (int)DataTypeEnum.adDouble;
				case "NUMC":
					return (int)DataTypeEnum.adDouble;
				case "CHAR":
					return (int)DataTypeEnum.adVarChar;
				case "LCHR":
					return (int)DataTypeEnum.adLongVarChar;
				case "STRING":
					return (int)DataTypeEnum.adVarChar;
				case "RAWSTRING":
					return (int)DataTypeEnum.adBinary;
				case "DATS":
					return (int)DataTypeEnum.adDBDate;
				case "ACCP":
					return (int)DataTypeEnum.adVarChar;
				case "TIMS":
					return (int)DataTypeEnum.adDBTime;
				case "RAW":
					return (int)DataTypeEnum.adBinary;
				case "LRAW":
					return (int)DataTypeEnum.adBinary;
				case "CLNT":
					return (int)DataTypeEnum.adVarChar;
				case "LANG":
					return (int)DataTypeEnum.adVarChar;
				default:
					return (int)DataTypeEnum.adUserDefined;
			}
		}

		/// <summary>
		/// Runs the MDX and copies the recordset row by row into resultsDataTable, creating its
		/// columns from the first row. The cancellation registration is disposed when the copy
		/// finishes, so a later cancellation no longer reaches the command.
		/// </summary>
		private static void ExecuteCommand(ADODB.Connection connection, string mdxQuery, DataTable resultsDataTable, CancellationToken cancellationToken)
		{
			DebugLogger? debugLogger = null;
			// The DebugLogger exists only when debug logging is enabled; otherwise the
			// null-conditional calls below do nothing.
			if (Logger.IsDebugEnabled)
			{
				debugLogger = new DebugLogger(LogContextString, string.Format(CultureInfo.InvariantCulture, "Executing command and flattening results for query \"{0}\"", mdxQuery));
			}

			// Command object must be used because of "Visual-Totals" to work
			Command adodbCommand = new Command { CommandText = mdxQuery, ActiveConnection = connection };


			//Enables cancellation of OLE DB calls
			using (cancellationToken.Register(() =>
			{
				debugLogger?.Log(": cancelling ...", null);
				adodbCommand.Cancel();
			}))
			{
				// recordsAffected is used only in the debug message.
				Recordset adodbRecordSet = adodbCommand.Execute(out object recordsAffected);
				debugLogger?.LogWithDuration(string.Format(CultureInfo.InvariantCulture, ": query succeeded with {0} records affected.", recordsAffected));

				// An empty recordset leaves the table with no columns and no rows.
				while (!adodbRecordSet.EOF)
				{
					// Columns are created once, from the first row. Each column takes the .NET
					// type of that row's value, and a DBNull value falls back to the type
					// OdboUtilities derives from the ADO field. Later rows are stored into these
					// typed columns.
					if (resultsDataTable.Columns.Count == 0)
					{
						foreach (Field adodbField in adodbRecordSet.Fields)
						{
							Type curType = adodbField.Value.GetType();
							if (curType == typeof(DBNull))
							{
								curType = OdboUtilities.GetAdodbFieldType(adodbField);
							}

							resultsDataTable.Columns.Add(adodbField.Name, curType);
						}
					}

					DataRow dataRow = resultsDataTable.NewRow();

					foreach (Field adodbField in adodbRecordSet.Fields)
					{
						// Values are matched to columns by field name, not by position.
						dataRow[adodbField.Name] = adodbField.Value;
					}

					resultsDataTable.Rows.Add(dataRow);
					adodbRecordSet.MoveNext();
				}

				debugLogger?.LogWithDuration(string.Format(CultureInfo.InvariantCulture, "succeeded with {0} rows", resultsDataTable.Rows.Count));
			}
		}

		/// <summary>
		/// Converts member schema rows into MemberData in row order, with empty strings or zero as
		/// fallbacks. LEVEL_NUMBER, MEMBER_ORDINAL and CHILDREN_CARDINALITY are read with unsigned
		/// fallbacks and then cast to int.
		/// </summary>
		private static IList<MemberData> CreateMembers(DataRowCollection dataRows)
		{
			List<MemberData> memberData = new List<MemberData>();

			foreach (DataRow row in dataRows)
			{
				string caption = OdboUtilities.GetFieldValue(row, "MEMBER_CAPTION", string.Empty);
				string unqiueName = OdboUtilities.GetFieldValue(row, "MEMBER_UNIQUE_NAME", string.Empty);
				string unqiueNameParent = OdboUtilities.GetFieldValue(row, "PARENT_UNIQUE_NAME", string.Empty);
				// The OLEDB Method genuinely only publishes values 1,2,5 - Iow MEMBER_REGULAR,MEASURE,ALL, encode MDRMSAP other member types as regular
				int memberType = OdboUtilities.GetFieldValue(row, "MEMBER_TYPE", 0);
				int levelNumber = (int)OdboUtilities.GetFieldValue(row, "LEVEL_NUMBER", 0U);
				int memberOrdinal = (int)OdboUtilities.GetFieldValue(row, "MEMBER_ORDINAL", 0U);
				// ChildrenCardinality attribute isn't present in MDrmSAP's OLEDB implementation
				// If we ask for it using the OLEDB interface we get an error, so we rely on a default of 0 - undefined, which we'll determine explicitly later
				int childrenCardinality = (int)OdboUtilities.GetFieldValue(row, "CHILDREN_CARDINALITY", 0U);

				memberData.Add(new MemberData(unqiueName, caption, unqiueNameParent, memberType, levelNumber, memberOrdinal, childrenCardinality));
			}

			return memberData;
		}

		/// <summary>
		/// Writes the transport-type marker first and then the BinaryFormatter payload directly to
		/// the underlying stream, so a reader must consume the marker before deserializing the
		/// DataTable.
		/// </summary>
		private static void WriteQueryResult(DataTable dataTable, BinaryWriter writer)
		{
			writer.Write(ExecuteMdxQueryResponse.DotNetTranportType);
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			binaryFormatter.Serialize(writer.BaseStream, dataTable);
		}

		/// <summary>
		/// Recursive dump. Each value of a key is written as the full key path, the value name and
		/// the value, with the unnamed default shown as (Default). Every subkey is then visited two
		/// spaces deeper; indent 2 gives two leading spaces and its subkeys get four.
		/// </summary>
		private static void ReportRegistryTree(RegistryKey root, StringBuilder sb, int indent)
		{
			string prefix = new string(' ', indent);
			string rootNamePrefix = root.Name + @"\";

			foreach (string valueName in root.GetValueNames())
			{
				sb.Append(prefix).Append(rootNamePrefix).Append(string.IsNullOrEmpty(valueName) ? "(Default)" : valueName)
					.Append('=').Append(root.GetValue(valueName)).Append(Environment.NewLine);
			}

			foreach (string subKeyName in root.GetSubKeyNames())
			{
				ReportRegistryTree(root.OpenSubKey(subKeyName), sb, indent + 2);
			}
		}

		/// <summary>
		/// Sleeps TerminateProcessDelay milliseconds when it is positive, then ends the whole
		/// process with the fixed exit code. A delay of zero exits at once.
		/// </summary>
		private static void TerminateProcessAfterDelay()
		{
			const int ExceptionalExitCode = 90000;
			if (GlobalSettings.TerminateProcessDelay > 0)
			{
				Thread.Sleep(GlobalSettings.TerminateProcessDelay);
			}
			Environment.Exit(ExceptionalExitCode);
		}

		#endregion // PrivateSupportMembers

		#region Ancillary methods

		/// <summary>
		/// Shared by both public overloads. A handle is issued only after the pool has produced a
		/// connection, so a pool that cannot connect is never registered.
		/// </summary>
		private Response OpenConnection(ConnectionSettings connectionSettings, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			DebugLogger? debugLogger = null;

			AdodbConnectionPool adodbConnectionPool = new AdodbConnectionPool(connectionSettings);

			ADODB.Connection? adodbConnection = null;
			try
			{
				// Debug timing here depends on activeLogLevel set by ConfigureLogging, not on
				// Logger.IsDebugEnabled as in ExecuteCommand.
				if (activeLogLevel <= LogLevelEnum.Debug)
				{
					string message = string.Format(CultureInfo.InvariantCulture, "Acquires ADODB.Connection to {0}", connectionSettings.BuildLogIdentification());
					debugLogger = new DebugLogger(LogContextString, message);
				}

				adodbConnection = adodbConnectionPool.GetConnection();
				debugLogger?.LogSuccess();
				// Post-increment returns the current counter value and then advances the counter,
				// so handles are issued 0, 1, 2 and so on.
				long retHandle = connectionHandle++;
				connectionHandlesMap.Add(retHandle, adodbConnectionPool);

				cancellationToken.ThrowIfCancellationRequested();

				return new OpenedConnectionResponse(retHandle);
			}
			catch (Exception ex)
			{
				debugLogger?.LogFailure(ex);
				// Any exception raised inside the try becomes an ErrorResponse instead of
				// propagating to the caller.
				return new ErrorResponse(ex);
			}
			finally
			{
				// An acquired connection goes back to the pool, which stays alive under its handle
				// for later requests. If no connection was acquired, the handle was never
				// registered, so the pool is disposed.
				if (adodbConnection != null)
				{
					adodbConnectionPool.ReleaseConnection(adodbConnection);
				}
				else
				{
					adodbConnectionPool.Dispose();
				}
			}
		}
		#endregion // Ancillary methods
	}

	#endregion // Types
}
