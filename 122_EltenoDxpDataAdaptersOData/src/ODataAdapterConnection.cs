/*
 * Connects the data adapter framework to an OData service over HTTP. It probes the service root to
 * choose JSON or XML responses, and reads the $metadata document to list entity sets and function
 * imports as tables. It builds a schema whose EDM types are mapped to DataValueType values.
 * Queries are run by transforming the SqlQuery, formatting it into resource URLs, fetching each
 * page and writing rows through an SbdfTableWriter. The adapter's ODataSetting is shared state:
 * the constructor writes credentials into it, TryOpenConnection writes AcceptType into it, and
 * every request reads URL, authentication and accept type from it.
 */
extern alias Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Common::Elteno.Dxp.Data.Adapters.Internals.Common;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using NetworkCredential = System.Net.NetworkCredential;

namespace Elteno.Dxp.Data.Adapters.OData
{
	/// <summary>
	/// Schema results carry a table-kind mapping and an href mapping that ExecuteQueryCore later
	/// hands to the query formatter. Network, XML, argument and security exceptions are logged and
	/// returned as DataAdapterMethodError values. ExecuteQueryCore is the exception: there,
	/// anything other than a WebException is rethrown.
	/// </summary>
	internal sealed class ODataAdapterConnection : DataAdapterConnection
	{
		/// <summary>
		/// Applied as HttpWebRequest.Timeout, in milliseconds, to every request this class builds:
		/// 30 * 60 * 1000 = 1,800,000 ms.
		/// </summary>
		private const Int32 DefaultCommandTimeout = 30 * 60 * 1000; // 30 mins
		/// <summary>
		/// Its ServiceSetting is read for every request and is also written by this class:
		/// credentials in the constructor, and AcceptType in TryOpenConnection.
		/// </summary>
		private readonly ODataAdapter adapter;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ODataAdapterConnection));

		/// <summary>
		/// Connections created from the same adapter share one ServiceSetting, so credentials
		/// passed here replace the user name and password used by every later request made through
		/// that adapter.
		/// </summary>
		public ODataAdapterConnection(
			ODataAdapter adapter,
			IDataAdapterExecutionContext executionContext,
			AdapterCredentialsValue credentials)
			: base(executionContext)
		{
			this.adapter = adapter;

			// A null credentials value leaves whatever user name and password the setting already
			// holds.
			this.SetCredentials(credentials);
		}

		#region -- OpenConnection --

		/// <summary>
		/// This method try to open the connection.
		/// Only when the connection is opend, the temperary acceptType will be set the public params. The default acceptType is XML.
		/// </summary>
		internal static DataAdapterMethodError TryOpenConnection(ODataSetting setting)
		{
			// Two probes of the service root. First a JSON request is sent; if its body starts
			// with "{" after trimming, JSON is chosen and the method returns null. Any
			// WebException from that probe is swallowed, and a body that is not JSON also falls
			// through, so the XML probe is then sent. A non-OK status is only logged and is not
			// treated as a failure. The outer catches turn the remaining exception types into
			// connection errors.
			try
			{
				HttpWebRequest request;
				try
				{
					request = GetHttpWebRequest(setting, setting.ServiceUrl, AcceptType.JSon);
					using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
					{
						if (response.StatusCode != HttpStatusCode.OK)
						{
							Logger.ErrorFormat("The http response of ({0}) has an error -- {1}.",
								              request.RequestUri.ToString(), response.StatusDescription);
						}

						using (Stream stream = response.GetResponseStream())
						{
							using (StreamReader reader = new StreamReader(stream))
							{
								// Only a ten-character prefix of the body is read. A shorter body
								// leaves '\0' characters at the end of the array; they are not
								// trimmed, but they do not affect a body that begins with "{".
								char[] data = new char[10];
								reader.ReadBlock(data, 0, 10);
								string result = new string(data);

								if (result.Trim().StartsWith("{", StringComparison.OrdinalIgnoreCase))
								{
									setting.AcceptType = AcceptType.JSon;
									return null;
								}
							}
						}
					}
				}
				catch (WebException)
				{
				}

				// Exceptions from this request are not swallowed. So when both probes fail, the
				// error reported comes from the XML request. Only the status of this response is
				// checked; its body is never read.
				request = GetHttpWebRequest(setting, setting.ServiceUrl, AcceptType.Xml);
				using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						Logger.ErrorFormat("The http response of ({0}) has an error -- {1}.",
							request.RequestUri.ToString(), response.StatusDescription);
					}
				}

				// XML is chosen whenever the JSON probe failed or did not return a brace-prefixed
				// body, provided the XML request itself completed.
				setting.AcceptType = AcceptType.Xml;
			}
			catch (System.Security.SecurityException se)
			{
				// Security exceptions count as a refused connection; argument and XML exceptions
				// count as unknown connection errors; web exceptions are classified by their
				// status in CreateWebError.
				Logger.Info("Failed to try to open a connection.", se);
				return DataAdapterMethodError.CreateConnectionRefusedError(se.Message);
			}
			catch (ArgumentException ae)
			{
				Logger.Info("Failed to try to open a connection.", ae);
				return DataAdapterMethodError.CreateConnectionUnknownError(ae.Message);
			}
			catch (XmlException xe)
			{
				Logger.Info("Failed to try to open a connection.", xe);
				return DataAdapterMethodError.CreateConnectionUnknownError(xe.Message);
			}
			catch (WebException we)
			{
				Logger.Info("Failed to try to open a connection.", we);
				return CreateWebDataAdapterMethodError(we);
			}

			return null;
		}

		#endregion

		#region -- ListTables --

		protected override DataAdapterMethodError ListTablesCore(
			CancellationToken cancellationToken,
			out ReadOnlyCollection<TableIdentity> tables)
		{
			List<TableIdentity> tablesBuilder = new List<TableIdentity>();
			// The list is filled inside the cancellable call. If an error is returned, the
			// partially filled list is dropped and the out value is null.
			var error = CancellationHelper.Execute(cancellationToken, () => this.ListTablesCoreImpl(tablesBuilder));
			if (error != null)
			{
				tables = null;
				return error;
			}

			tables = tablesBuilder.AsReadOnly();
			return null;
		}

		/// <summary>
		/// Reads the $metadata document as XML. It treats the first child of the root element as
		/// the container whose children are the schema nodes. GetSchemaCoreImpl, by contrast, finds
		/// the DataServices element by its local name.
		/// </summary>
		private DataAdapterMethodError ListTablesCoreImpl(List<TableIdentity> tablesBuilder)
		{
			try
			{
				var metadataXmlDocument = QueryACommandForXml(this.adapter.ServiceSetting,
					GetConnectionString(this.adapter.ServiceSetting, "$metadata"));
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(metadataXmlDocument.NameTable);
				XmlElement root = metadataXmlDocument.DocumentElement;
				// The root's own prefix is registered first, and each schema's prefix is added to
				// the same manager as the loop goes on.
				nsmgr.AddNamespace(metadataXmlDocument.Prefix, metadataXmlDocument.NamespaceURI);
				for (XmlNode node = root.FirstChild.FirstChild; node != null; node = node.NextSibling)
				{
					// The schema node's Namespace attribute is used directly as an XPath prefix
					// bound to that node's namespace URI. For example, Namespace="Model" lets
					// "Model:EntityContainer" select the containers inside it.
					string prefix = node.Attributes["Namespace"].Value;
					nsmgr.AddNamespace(prefix, node.NamespaceURI);
					foreach (XmlNode containerNode in node.SelectNodes(prefix + ":EntityContainer", nsmgr))
					{
						foreach (XmlNode entityNode in containerNode.SelectNodes(prefix + ":EntitySet", nsmgr))
						{
							// Entity sets and function imports both become tables, identified only
							// by their Name attribute. Names repeated across containers or schemas
							// are added again.
							tablesBuilder.Add(new GenericTableIdentity(entityNode.Attributes["Name"].Value));
						}

						foreach (XmlNode funcNode in containerNode.SelectNodes(prefix + ":FunctionImport", nsmgr))
						{
							tablesBuilder.Add(new GenericTableIdentity(funcNode.Attributes["Name"].Value));
						}
					}
				}
				// Null means success; the tables are already in the caller's list.
				return null;
			}
			catch (System.Security.SecurityException se)
			{
				// Every failure here is reported against the service URL plus "/$metadata", the
				// document that was being read.
				Logger.Info("Failed to list tables.", se);
				return DataAdapterMethodError.CreateUnsupportedExternalQueryError(se.Message,
					this.adapter.ServiceSetting.ServiceUrl + "/$metadata");
			}
			catch (ArgumentException ae)
			{
				Logger.Info("Failed to list tables.", ae);
				return DataAdapterMethodError.CreateUnsupportedExternalQueryError(ae.Message,
					this.adapter.ServiceSetting.ServiceUrl + "/$metadata");
			}
			catch (XmlException xe)
			{
				Logger.Info("Failed to list tables.", xe);
				return DataAdapterMethodError.CreateUnsupportedExternalQueryError(xe.Message,
					this.adapter.ServiceSetting.ServiceUrl + "/$metadata");
			}
			catch (WebException we)
			{
				Logger.Info("Failed to list tables.", we);
				return CreateWebError(we, this.adapter.ServiceSetting.ServiceUrl + "/$metadata");
			}
		}

		#endregion

		#region -- GetTableRelations Method Override --

		/// <summary>
		/// Lists the relations, between the tables from the specified metadata
		/// provider, based on the specified relation group.
		/// </summary>
		protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken,
			out List<TableRelation> tableRelations)
		{
			// The source database (OData) does not have table relations.

			tableRelations = new List<TableRelation>();
			// No relations are ever produced; the result is always an empty list with no error.
			return null;
		}

		#endregion

		#region -- Schema --

		protected override DataAdapterMethodError GetSchemaCore(
			CancellationToken cancellationToken,
			ReadOnlyCollection<TableIdentity> tableSelection,
			out AdapterDataSchema adapterSchema)
		{
			// These are filled by GetSchemaCoreImpl. The mapping dictionary sends each table name
			// to "EntitySet" or "FunctionImport". The href dictionary sends a table name to the
			// URL segment the service advertises for it, when that segment differs from the name.
			// ExecuteQueryCore reads both back and passes them to the query formatter.
			MutableDataSchema schema = new MutableDataSchema();
			Dictionary<String, String> mapping = new Dictionary<string, string>();
			Dictionary<String, String> hrefMapping = new Dictionary<string, string>();
			var error = CancellationHelper.Execute(cancellationToken,
				() => this.GetSchemaCoreImpl(schema, tableSelection, mapping, hrefMapping));
			if (error != null)
			{
				adapterSchema = null;
				return error;
			}

			// The schema and both dictionaries are only wrapped up when the cancellable call
			// returns no error. Otherwise the out value is null.
			adapterSchema = new AdapterDataSchema(schema.AsImmutable(),
				new ODataAdapterSchemaInfo(mapping, hrefMapping));
			return null;
		}

		private DataAdapterMethodError GetSchemaCoreImpl(
			MutableDataSchema schema,
			ReadOnlyCollection<TableIdentity> tableSelection,
			Dictionary<String, String> mapping,
			Dictionary<String, String> hrefMapping)
		{
			try
			{
				// Tables are matched by TableIdentity.ToString(). An empty selection means every
				// entity set and every function import that declares an EntitySet is included.
				HashSet<string> tableSelectedSet = new HashSet<string>();
				foreach (TableIdentity tableIdentity in tableSelection)
				{
					tableSelectedSet.Add(tableIdentity.ToString());
				}

				var metadataXmlDocument = QueryACommandForXml(this.adapter.ServiceSetting,
					GetConnectionString(this.adapter.ServiceSetting, "$metadata"));
				// The columns map is keyed by "SchemaNamespace.EntityTypeName" and holds that
				// type's Property nodes. The tables list holds the selected entity sets in
				// document order, and tableInfos sends each of them to its qualified entity type.
				// The entitySetTypes map covers every entity set, selected or not. The functions
				// list holds (function name, entity set) pairs, and the parameters map holds each
				// function's Parameter nodes.
				Dictionary<string, XmlNodeList> columns = new Dictionary<string, XmlNodeList>();
				List<string> tables = new List<string>();
				Dictionary<string, string> tableInfos = new Dictionary<string, string>();
				Dictionary<string, string> entitySetTypes = new Dictionary<string, string>();
				List<Tuple<string, string>> functions = new List<Tuple<string, string>>();
				Dictionary<string, XmlNodeList> parameters = new Dictionary<string, XmlNodeList>();
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(metadataXmlDocument.NameTable);
				XmlNode root = metadataXmlDocument.DocumentElement;
				nsmgr.AddNamespace(metadataXmlDocument.Prefix, metadataXmlDocument.NamespaceURI);

				#region -- populate the tables, row counts and columns --

				// ODataVersion "1.0" (.Net 4.0) - "Version" attribute not available in document
				// ODataVersion "4.0" (.Net 4.6) - "Version" attribute available in the document
				bool dataServicesVersion2 = true; 
				// The Version attribute is read only when the root declares it; otherwise the
				// default above is kept.
				if (root != null && root.Attributes != null && root.Attributes["Version"] != null)
					dataServicesVersion2 = float.Parse(root.Attributes["Version"].InnerText, CultureInfo.InvariantCulture) >= 4.0;

				// Retrieve a list of nodes for defining tables and functions used in the OData service.
				XmlNode dataServicesNode = root.ChildNodes.OfType<XmlElement>().FirstOrDefault(n => n.LocalName == "DataServices");
				// The DataServices element is found by local name, so any namespace prefix works.
				// Without it, an error is returned before any table is added.
				if (dataServicesNode == null)
					return DataAdapterMethodError.CreateUnknownExternalError("Could not find the DataServices element.");

				// Each child of DataServices is a schema node. Its Namespace attribute is bound as
				// an XPath prefix, the same way ListTablesCoreImpl does it.
				for (XmlNode node = dataServicesNode.FirstChild; node != null; node = node.NextSibling)
				{
					string prefix = node.Attributes["Namespace"].Value;
					nsmgr.AddNamespace(prefix, node.NamespaceURI);
					foreach (XmlNode entityTypeNode in node.SelectNodes(prefix + ":EntityType", nsmgr))
					{
						if (entityTypeNode.Attributes["Name"] != null)
						{
							string entityName = entityTypeNode.Attributes["Name"].Value;
							// The key matches the namespace-qualified EntityType attribute on
							// entity sets, for example "Model.Product". If two entity types share
							// a qualified name, Dictionary.Add throws ArgumentException, which the
							// outer catch reports as an unsupported external query error.
							columns.Add(prefix + "." + entityName, entityTypeNode.SelectNodes(prefix + ":Property", nsmgr));
						}
					}
					foreach (XmlNode containerNode in node.SelectNodes(prefix + ":EntityContainer", nsmgr))
					{
						foreach (XmlNode entityNode in containerNode.SelectNodes(prefix + ":EntitySet", nsmgr))
						{
							if (entityNode.Attributes["Name"] != null)
							{
								string entityset = entityNode.Attributes["Name"].Value;
								// Only the first EntityType seen for an entity set name is kept.
								// This map feeds the column lookup for function imports.
								if (!entitySetTypes.ContainsKey(entityset) && entityNode.Attributes["EntityType"] != null)
								{
									entitySetTypes.Add(entityset, entityNode.Attributes["EntityType"].Value);
								}
								if (tableSelectedSet.Count == 0 || tableSelectedSet.Contains(entityset))
								{
									// A selected entity set name that appears again in another
									// container is listed only once.
									if (!tableInfos.ContainsKey(entityset))
									{
										tables.Add(entityset);
										tableInfos.Add(entityset, entityNode.Attributes["EntityType"].Value);
									}
								}
							}
						}

						foreach (XmlNode funcNode in containerNode.SelectNodes(prefix + ":FunctionImport", nsmgr))
						{
							if (funcNode.Attributes["Name"] != null)
							{
								string funcName = funcNode.Attributes["Name"].Value;
								if (tableSelectedSet.Count == 0 || tableSelectedSet.Contains(funcName))
								{
									// A function import is listed when it declares an EntitySet.
									// Its entity type is resolved after the whole document is
									// read, whether or not that entity set is selected.
									if (funcNode.Attributes["EntitySet"] != null)
									{
										functions.Add(new Tuple<string, string>(funcName,
											funcNode.Attributes["EntitySet"].Value));
										// A second selected function import with the same name
										// makes parameters.Add throw ArgumentException, and the
										// outer catch reports it.
										parameters.Add(funcName, funcNode.SelectNodes(prefix + ":Parameter", nsmgr));
									}
								}
							}
						}
					}
				}

				// All entity-set tables are added before any function-import table, each group in
				// document order.
				foreach (string table in tables)
				{
					MutableDataTableSchema tableSchema = schema.AddTable(table, table);
					tableSchema.Attributes.Add("CaseInsensitiveCollation", "false");
					// The flag is stored as bool.ToString text. A root Version of "1.0" gives
					// "False"; "4.0", or no Version attribute at all, gives "True".
					// ExecuteQueryCore compares this attribute with bool.TrueString.
					tableSchema.Attributes.Add("ODataVersion", dataServicesVersion2.ToString(CultureInfo.InvariantCulture));
					XmlNodeList columnNodes;
					// If the entity type has no EntityType node in the document, the table is
					// still added and mapped, just without columns.
					if (columns.TryGetValue(tableInfos[table], out columnNodes))
					{
						foreach (XmlNode node in columnNodes)
						{
							// Convert EDM (http://msdn.microsoft.com/en-us/library/dd541284(PROT.10).aspx) type to .Net Type(http://msdn.microsoft.com/en-us/library/vstudio/kcyhw233.aspx);
							MapDataValueTypeFromOData(node, tableSchema, "Property");
						}
					}

					mapping.Add(table, "EntitySet");
				}

				foreach (Tuple<string, string> function in functions)
				{
					string table = function.Item1;
					MutableDataTableSchema tableSchema = schema.AddTable(table, table);
					tableSchema.Attributes.Add("CaseInsensitiveCollation", "false");
					tableSchema.Attributes.Add("ODataVersion", dataServicesVersion2.ToString(CultureInfo.InvariantCulture));
					XmlNodeList columnNodes;
					string entityType;
					// Columns are found in two steps: the function's EntitySet leads to an entity
					// type through entitySetTypes, and that type leads to its Property nodes. For
					// example, EntitySet="Orders" gives "Model.Order", which gives the Order
					// properties.
					if (entitySetTypes.TryGetValue(function.Item2, out entityType) &&
					    columns.TryGetValue(entityType, out columnNodes))
					{
						foreach (XmlNode node in columnNodes)
						{
							MapDataValueTypeFromOData(node, tableSchema, "Property");
						}
					}

					XmlNodeList parameterNodes;
					// Parameters are passed with the "Parameter" kind and normally become named
					// parameters. Edm.Time, Edm.TimeOfDay and Edm.Duration parameters take the
					// other AddColumnToTable overload, which adds them as columns.
					if (parameters.TryGetValue(function.Item1, out parameterNodes))
					{
						foreach (XmlNode node in parameterNodes)
						{
							// Convert EDM (http://msdn.microsoft.com/en-us/library/dd541284(PROT.10).aspx) type to .Net Type(http://msdn.microsoft.com/en-us/library/vstudio/kcyhw233.aspx);
							MapDataValueTypeFromOData(node, tableSchema, "Parameter");
						}
					}

					mapping.Add(table, "FunctionImport");
				}

				#endregion

				#region -- populate the href mappings --

				// The service document is read as JSON first. Whenever JSON parses, the method
				// returns from inside this block, so the XML path below only runs after a
				// WebException or a response that is not JSON. Security and argument exceptions
				// return errors here instead of reaching the outer catches. That includes the
				// ArgumentException from hrefMapping.Add when a name is listed twice.
				try
				{
					// If we are able to get a JSON response then proceed.  If not, fall through to XML.
					var request = GetHttpWebRequest(this.adapter.ServiceSetting, this.adapter.ServiceSetting.ServiceUrl, AcceptType.JSon);
					using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					{
						if (response.StatusCode != HttpStatusCode.OK)
						{
							Logger.ErrorFormat("The http response of ({0}) has an error -- {1}.",
											request.RequestUri, response.StatusDescription);
						}

						// The content type is used to skip JSON parsing when it declares
						// application/xml. It is also logged for diagnosis.
						string contentType = response.ContentType;
						if (string.IsNullOrWhiteSpace(contentType) && Logger.IsWarnEnabled)
						{
							Logger.WarnFormat("The content type is missing for {0}", request.RequestUri);
						}
						else
						{
							Logger.DebugFormat("The content type for {0} is {1}", request.RequestUri, contentType);
						}

						using (Stream stream = response.GetResponseStream())
						{
							JObject jsonResult = null;
							if (!IsXmlContentType(contentType))
							{
								try
								{
									// A JsonReaderException leaves jsonResult null. Control then
									// leaves the using blocks, and the XML path sends a fresh
									// request.
									jsonResult = ReadJson(stream);
									Logger.TraceFormat("The JSON result in GetSchemaCoreImpl: {0}", jsonResult);
								}
								catch (JsonReaderException)
								{
									if (Logger.IsDebugEnabled)
										Logger.Debug(string.Format(CultureInfo.InvariantCulture,
											"JSON is not returned from {0} Tries XML. Content type was {1}", request.RequestUri, contentType));
									jsonResult = null;
								}
							}

							if (jsonResult != null)
							{
								// A top-level "value" array, the newer layout, holds name/url
								// pairs. A pair is recorded only when the url differs from the
								// name and the name is a table built above. For example, name
								// "Orders" with url "OrderSet" is recorded, while
								// "Products"/"Products" is not.
								if (jsonResult.ContainsKey("value"))
								{
									// OData v3.0 
									string name;
									string uri;
									foreach (JToken record in (JArray)jsonResult["value"])
									{
										name = (string)record["name"];
										uri = (string)record["url"];
										if (uri != name && mapping.ContainsKey(name))
										{
											hrefMapping.Add(name, uri);
										}
									}
								}
								else
								{
									// OData v2.0  
									var json = (JObject)jsonResult["d"];
									// The older layout wraps the document in "d". Only its
									// "EntrySets" array is read, using the same name/url rule. Any
									// other shape adds no href mappings.
									if (json.ContainsKey("EntrySets"))
									{
										string name;
										string uri;
										foreach (JToken record in (JArray)json["EntrySets"])
										{
											name = (string)record["name"];
											uri = (string)record["url"];
											if (uri != name && mapping.ContainsKey(name))
											{
												hrefMapping.Add(name, uri);
											}
										}
									}
								}

								// Returning here ends schema building even when the JSON document
								// contributed no mappings.
								return null;
							}
						}
					}
				}
				catch (WebException we)
				{
					Logger.Info("Not support JSon Format.", we);
				}
				catch (System.Security.SecurityException se)
				{
					Logger.Info("Failed to try to open a connection.", se);
					return DataAdapterMethodError.CreateConnectionRefusedError(se.Message);
				}
				catch (ArgumentException ae)
				{
					Logger.Info("Failed to try to open a connection.", ae);
					return DataAdapterMethodError.CreateConnectionUnknownError(ae.Message);
				}

				// The XML service document is fetched with a second request. Collection titles are
				// matched as grandchildren of the root, with their href taken from the parent
				// collection.
				var atomXmlDocument = QueryACommandForXml(this.adapter.ServiceSetting, this.adapter.ServiceSetting.ServiceUrl);
				XmlNamespaceManager manager = new XmlNamespaceManager(atomXmlDocument.NameTable);
				XmlAttribute attr = atomXmlDocument.DocumentElement.Attributes["xmlns:atom"];
				string atomPrefix = string.Empty;
				if (attr != null)
				{
					// When the root declares an atom prefix, titles are selected in that
					// namespace. Otherwise the unprefixed "title" step only matches elements in no
					// namespace.
					manager.AddNamespace("atom", attr.Value);
					atomPrefix = "atom:";
				}

				foreach (XmlNode node in atomXmlDocument.DocumentElement.SelectNodes("./*/*/" + atomPrefix + "title", manager))
				{
					string name = node.InnerText;
					string uri = node.ParentNode.Attributes["href"].Value;
					// This uses the same rule as the JSON path: only tables whose advertised href
					// differs from their name get an entry.
					if (uri != name && mapping.ContainsKey(name))
					{
						hrefMapping.Add(name, uri);
					}
				}
				#endregion

				return null;
			}
			catch (System.Security.SecurityException se)
			{
				// These outer catches cover the $metadata read and the XML service document read,
				// so every error names the $metadata URL.
				Logger.Info("Failed to retrieve data schema", se);
				return DataAdapterMethodError.CreateUnsupportedExternalQueryError(se.Message, this.adapter.ServiceSetting.ServiceUrl + "/$metadata");
			}
			catch (ArgumentException ae)
			{
				Logger.Info("Failed to retrieve data schema", ae);
				return DataAdapterMethodError.CreateUnsupportedExternalQueryError(ae.Message, this.adapter.ServiceSetting.ServiceUrl + "/$metadata");
			}
			catch (XmlException xe)
			{
				Logger.Info("Failed to retrieve data schema", xe);
				return DataAdapterMethodError.CreateUnsupportedExternalQueryError(xe.Message, this.adapter.ServiceSetting.ServiceUrl + "/$metadata");
			}
			catch (WebException we)
			{
				Logger.Info("Failed to retrieve data schema", we);
				return CreateWebError(we, this.adapter.ServiceSetting.ServiceUrl + "/$metadata");
			}
		}

		#endregion

		#region -- Execute Query --

		protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema,
			QueryResultWriter resultWriter, CancellationToken cancellationToken,
			IDictionary<string, string> logContext)
		{
			// Used in the query executor below
			ODataContextContainer contextContainer;
			SbdfTableWriter writer;

			// Order matters here. The accept type must be known before contexts are fetched, the
			// query must be transformed before formatting, and formatting fills
			// ODataQueryContextList before any URL can be built.
			try
			{
				// If we have not tried to open a connection, then etsablish the proper accept-type via TryOpenConnection;
				// otherwise, carry on.
				if (this.adapter.ServiceSetting.AcceptType == AcceptType.Unspecified)
				{
					// The probe runs only while the setting's AcceptType is still Unspecified.
					// Once it succeeds, later queries reuse the chosen format. A probe error is
					// thrown as DataAdapterMethodException, which the general catch below rethrows
					// unless cancellation was requested.
					var tryOpenConnectionError = TryOpenConnection(this.adapter.ServiceSetting);
					if (tryOpenConnectionError != null)
					{
						throw new DataAdapterMethodException(tryOpenConnectionError);
					}
				}

				// A null result means an adapter-specific transformation could not be applied.
				SqlQuery queryCopy = Transform(query);
				if (queryCopy == null)
				{
					return DataAdapterMethodError.CreateQueryTransformationError();
				}

				// The formatter fills this container with one query context per resource. The
				// value-writer factories let each context turn column values into typed SBDF
				// values for whichever response format is used.
				contextContainer = new ODataContextContainer
				{
					CreateValueWriterForXml = CreateValueWriterForXml,
					CreateValueWriterForJSon = CreateValueWriterForJson,
					CancellationToken = cancellationToken
				};

				// The version flag comes only from the first schema table's "ODataVersion"
				// attribute. It is true only when that attribute equals "True".
				bool dataServicesVersion2 = schema.DataSchema.Tables[0].Attributes.TryGetValue("ODataVersion", out var tableAttributeValue) &&
					tableAttributeValue == bool.TrueString;
				ODataAdapterSchemaInfo schemaInfo = (ODataAdapterSchemaInfo)schema.AdapterSchemaInfo;
				ODataQueryFormatter.FormatQuery(
					queryCopy,
					contextContainer,
					schemaInfo.TableMapping,
					schemaInfo.HrefMapping,
					dataServicesVersion2);

				// The writer is created once for all contexts and is disposed in the finally block
				// of the tracked delegate.
				writer = contextContainer.CreateSbdfTableWriter(resultWriter);
				List<QueryUrlInfo> resources = new List<QueryUrlInfo>();
				// Inserting at index 0 reverses the formatter's order. For example, contexts A, B,
				// C give resources C, B, A. These URLs are only used for the tracked query string.
				foreach (ODataQueryContext subContext in contextContainer.ODataQueryContextList)
				{
					// Sub queries are executed first. Insert them in the beginning
					resources.Insert(0, subContext.GetResourceURL(this.adapter.ServiceSetting.ServiceUrl));
				}

				List<string> urls = new List<string>();
				foreach (QueryUrlInfo urlCollection in resources)
				{
					urls.AddRange(urlCollection.Urls);
				}

				// The user name recorded for tracking is the configured user for basic and Azure
				// authentication, the current Windows identity for Windows authentication, and
				// null for anonymous access. Any other value throws InvalidOperationException,
				// which the general catch rethrows.
				string user = null;
				switch (this.adapter.ServiceSetting.AuthenticationMethod)
				{
					case ODataAuthenticationMethod.UsernameAndPassword:
					case ODataAuthenticationMethod.MicrosoftAzure:
						user = this.adapter.ServiceSetting.UserName;
						break;
					case ODataAuthenticationMethod.WindowsAuthentication:
						user = DotNetRuntime.GetCurrentWindowsIdentityName();
						break;
					case ODataAuthenticationMethod.Anonymous:
						break;
					default:
						throw new InvalidOperationException("Illegal switch: " + this.adapter.ServiceSetting.AuthenticationMethod);
				}

				ReadOnlyAttributes dataSourceInfo = new ReadOnlyAttributes(new Dictionary<String, String>
				{
					{"UserName", user},
					{"ServiceUrl", this.adapter.ServiceSetting.ServiceUrl}
				});
				// Each entry sends a well-known key to the name of the dataSourceInfo attribute
				// that supplies its value.
				ReadOnlyAttributes keyLookup = new ReadOnlyAttributes(new Dictionary<String, String>
				{
					{"Server", "ServiceUrl"},
					{"DatabaseUser", "UserName"}
				});

				var queryExecutionInfo = new MutableQueryExecutionInfo()
				{
					QueryString = String.Join(Environment.NewLine, urls),
					DataSourceType = ODataAdapterFactory.TypeIdSingleton,
					DataSourceInfo = dataSourceInfo,
					KnownKeyLookup = keyLookup,
					LogContext = new ReadOnlyAttributes(logContext)
				}.AsImmutable();

				// The tracker runs the delegate, and the delegate's return value becomes this
				// method's result: null on success, or a web error.
				var queryTracker = this.ExecutionContext.GetService<INativeQueryTrackerService>();
				return queryTracker.ExecuteQuery(queryExecutionInfo, delegate(NativeQueryExecutionDiagnostics executionDia)
				{
					try
					{
						// Reversing in place runs the contexts in the same order as the URLs
						// recorded above, so the last formatted context is fetched first.
						contextContainer.ODataQueryContextList.Reverse();
						foreach (ODataQueryContext context in contextContainer.ODataQueryContextList)
						{
							QueryUrlInfo info = context.GetResourceURL(this.adapter.ServiceSetting.ServiceUrl);
							switch (this.adapter.ServiceSetting.AcceptType)
							{
								case AcceptType.Xml:
									// Each context starts with a fresh namespace manager.
									// ExecuteQueryForXml builds it from the first page and keeps
									// it for that context's later pages.
									XmlNamespaceManager nsmgr = null;
									this.ExecuteQueryForXml(context, info, writer, ref nsmgr);
									break;
								case AcceptType.JSon:
									// If AcceptType matches neither case, nothing is fetched for
									// this context.
									this.ExecuteQueryForJSon(context, info, writer);
									break;
							}
						}
					}
					catch (WebException we)
					{
						// Only WebExceptions are turned into errors inside the delegate. Other
						// exceptions propagate through the tracker to the catches below.
						Logger.Info("Failed to execute query.", we);
						return CreateWebError(we, this.adapter.ServiceSetting.ServiceUrl);
					}
					finally
					{
						// see cancellation note in catch statement below
						cancellationToken.ThrowIfCancellationRequested();

						writer.Dispose();
					}

					return null;
				}, cancellationToken);
			}
			catch (WebException ex)
			{
				// Because the ODataAdapter is not asynchronous, an information exception is wrapped
				// as a WebException exception and not handled by the query infrastructure.  This was
				// discovered as we discovered that the timeout exceptions are more felixable to capture
				// and represent using this mechanism to be thrown back up the call hierarchy regardless
				// of how it was being handled at the time.
				//
				// We continue to treat timeout exceptions internally to minimize change, and we assume that
				// regardless of what the service is doing, a timeout exception is handled gracefully eventually
				// thus we report a gracefull end to the exception and are able to insert all the rows that we
				// were able to read from the service successfully; nonetheless, it is up to the query tracker
				// to handle the exception according to its preferences; it can be ignored, etc.
				Logger.Info("Failed to execute query.", ex);
				// CreateWebDataAdapterMethodError passes no URL, so statuses outside the
				// classified groups become unknown connection errors.
				return CreateWebDataAdapterMethodError(ex);
			}
			catch (Exception)
			{
				// Cancellation ideally gets thrown from HttpWebResponse.GetResponse or HttpWebResponse.
				// GetResponseStream with a WebException exception. But some
				// providers may use a different set of exceptions to indicate a canceled request. Since
				// we have already checked for timeouts, and timeout exceptions are treated specially, we
				// can check the CancellationToken to see if this exception is the result of a user
				// triggered cancellation.
				cancellationToken.ThrowIfCancellationRequested();

				// Any other exception is rethrown unchanged, unless the cancellation check above
				// has already replaced it.
				throw;
			}
		}

		private static DataAdapterMethodError CreateWebDataAdapterMethodError(WebException ex)
		{
			// Because no context string is passed, the default branch of CreateWebError yields an
			// unknown connection error.
			return CreateWebError(ex, null);
		}

		private static DataAdapterMethodError CreateWebError(WebException ex, string errorMessage)
		{
			// The errorMessage argument is used only by the default branch, where callers pass the
			// URL being accessed. For example, a Timeout status becomes a query-timeout error with
			// fixed text. The first two groups are also logged as warnings; the refused and
			// timeout groups are not.
			switch (ex.Status)
			{
				case WebExceptionStatus.NameResolutionFailure: // The name resolver service could not resolve the host name.
				case WebExceptionStatus.ConnectFailure: // The remote service point could not be contacted at the transport level.
				case WebExceptionStatus.RequestCanceled: // The request was canceled, the Abort method was called, or an unclassifiable error occurred.
				case WebExceptionStatus.ProtocolError: // The response received from the server was complete but indicated a protocol-level error.
				case WebExceptionStatus.ConnectionClosed: // The connection was prematurely closed.
				case WebExceptionStatus.KeepAliveFailure: // The connection for a request that specifies the Keep-alive header was closed unexpectedly.
				case WebExceptionStatus.CacheEntryNotFound: //
					// The specified cache entry was not found.

					Logger.Warn("The resouce path cannot be accessed.", ex);
					return DataAdapterMethodError.CreateConnectionHostError(ex.Message);

				case WebExceptionStatus.ReceiveFailure: // A complete response was not received from the remote server.
				case WebExceptionStatus.SendFailure: // A complete request could not be sent to the remote server.
				case WebExceptionStatus.ServerProtocolViolation: // The server response was not a valid HTTP response.
				case WebExceptionStatus.RequestProhibitedByCachePolicy:
					// The request was not permitted by the cache policy. This status can occur when a resource is requested
					// only from the cache, but the resource is not in the cache. This status can occur if a request that uses
					// the System.Net.Cache.RequestCachePolicy class with the System.Net.Cache.RequestCacheLevel member set to
					// CacheOnly is sent to a resource not in the cache.

					Logger.Warn("The resouce path cannot be accessed.", ex);
					return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);

				case WebExceptionStatus.TrustFailure: // A server certificate could not be validated.
				case WebExceptionStatus.SecureChannelFailure: // An error occurred while establishing a connection using SSL.
				case WebExceptionStatus.RequestProhibitedByProxy:
					// The request was not permitted by the proxy.

					return DataAdapterMethodError.CreateConnectionRefusedError(ex.Message);

				case WebExceptionStatus.Timeout:
					// The time-out period for the request expired.

					return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, 
						"The operation has timed out.");

				// Without a context string the error is an unknown connection error; with one, for
				// example the $metadata URL, it is an unknown external query error that carries
				// that string.
				default:
					if (String.IsNullOrEmpty(errorMessage))
					{
						return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
					}

					return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, errorMessage);
			}
		}

		private static SqlQuery Transform(SqlQuery query)
		{
			SqlQuery result;
			// TryTransform returns the transformation type that failed. Any value other than None
			// aborts the whole pipeline with null.
			var adapterSpecificTransformations = AdapterSpecificTransformations.TryTransform(
				query,
				AdapterSpecificTransformations.Types.Odata,
				out result);

			if (adapterSpecificTransformations != AdapterSpecificTransformations.Types.None)
			{
				Logger.ErrorFormat("Unable to apply the {0} transformation to the supplied query.",
					adapterSpecificTransformations.ToString());
				return null;
			}

			Logger.DebugFormat("OData - after adapter specific transform '{0}'", result);

			// The transforms run in a fixed sequence, each taking the previous result: unnesting,
			// constant folding and propagation, simplification, external type propagation, and
			// finally identifier length limiting.
			result = UnnestSqlQueryTransformation.Unnest(result);
			Logger.DebugFormat("Query after unnest transformation '{0}'", result);

			result = ConstantFoldingAndPropagation.Execute(result);
			Logger.DebugFormat("Query after constant folding and propagation transformation '{0}'", result);

			result = SqlQuerySimplifier.Simplify(result);
			Logger.DebugFormat("Query after simplification transform '{0}'", result);

			result = ExternalTypePropagation.Execute(result);
			Logger.DebugFormat("Query after external type propagation transformation '{0}'", result);

			IDictionary<String, String> identifierMap;
			// Identifier names are limited to 128 characters.
			result = LimitIdentifierNameLengths.Transform(result, 128, out identifierMap);
			Logger.DebugFormat(CultureInfo.InvariantCulture,
				"Query after limit identifier name lengths transformation '{0}'", result);

			return result;
		}

		private static string GetConnectionString(ODataSetting setting, string urlPath)
		{
			// A single "/" is inserted only when needed. A ServiceUrl ending in "svc" with path
			// "$metadata" gives "svc/$metadata", and one ending in "svc/" gives the same result. A
			// null or empty path returns ServiceUrl unchanged.
			if (!string.IsNullOrEmpty(urlPath))
			{
				if (!setting.ServiceUrl.EndsWith("/", StringComparison.OrdinalIgnoreCase))
				{
					return setting.ServiceUrl + "/" + urlPath;
				}

				return setting.ServiceUrl + urlPath;
			}

			return setting.ServiceUrl;
		}

		private static HttpWebRequest GetHttpWebRequest(ODataSetting setting, string url, AcceptType acceptType)
		{
			HttpWebRequest httpRequest = (HttpWebRequest) WebRequest.Create(new Uri(url));
			// The https test reads setting.ServiceUrl, not the url argument. Requests for https
			// services are sent as HTTP/1.0.
			if (setting.ServiceUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase))
			{
				httpRequest.ProtocolVersion = HttpVersion.Version10;
			}

			httpRequest.Method = "GET";

			httpRequest.Accept = "application/xml, application/atom+xml";
			// The XML accept header set above stays in place for AcceptType.Unspecified.
			switch (acceptType)
			{
				case AcceptType.Xml:
					httpRequest.Accept = "application/xml, application/atom+xml";
					break;
				case AcceptType.JSon:
					httpRequest.Accept = "application/json";
					break;
			}

			httpRequest.Timeout = DefaultCommandTimeout;
			// Each request waits at most DefaultCommandTimeout and accepts gzip-compressed
			// responses, which are decompressed automatically.
			httpRequest.AutomaticDecompression = DecompressionMethods.GZip;

			Logger.DebugFormat("GetHttpWebRequest: setting '{0}' authentication for user '{1}'.", setting.AuthenticationMethod,
				setting.UserName);
			switch (setting.AuthenticationMethod)
			{
				case ODataAuthenticationMethod.UsernameAndPassword:
					// The Basic header is built by hand from "user:password", encoded as
					// ISO-8859-1 bytes and then Base64. It is sent with the first request rather
					// than in reply to a challenge.
					string encodedData = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").
						GetBytes(setting.UserName + ":" + setting.Password));
					httpRequest.Headers["Authorization"] = "Basic " + encodedData;
					break;

				case ODataAuthenticationMethod.WindowsAuthentication:
					CredentialCache myCredentialCache = new CredentialCache();
					// The NTLM credential applies to this request's URL. When both user name and
					// password are empty, the process's default network credentials are used.
					myCredentialCache.Add(new Uri(url), "NTLM",
						string.IsNullOrEmpty(setting.UserName) && string.IsNullOrEmpty(setting.Password)
							? CredentialCache.DefaultNetworkCredentials
							: new NetworkCredential(setting.UserName, setting.Password));
					httpRequest.Credentials = myCredentialCache;
					break;

				case ODataAuthenticationMethod.MicrosoftAzure:
					CredentialCache credentialCache = new CredentialCache();
					// Azure access sends Basic credentials made of a fixed user name string, with
					// setting.UserName as the password. Anonymous access adds no credentials.
					credentialCache.Add(new Uri(url), "Basic", new NetworkCredential("Account Key", setting.UserName));
					httpRequest.Credentials = credentialCache;
					break;
			}

			return httpRequest;
		}

		private static void MapDataValueTypeFromOData(XmlNode columnRow, MutableDataTableSchema table, string propertyType)
		{
			// The __id is added in ODATA V1 which is not a column name in the service.
			// In the next version (V2),  this column has been removed.
			string columnName = columnRow.Attributes["Name"].Value;
			// A column named "__id" is skipped entirely.
			if (columnName == "__id")
			{
				return;
			}

			// https://www.odata.org/documentation/odata-version-2-0/overview/#AbstractTypeSystem
			// Edm.Binary, Edm.Boolean, Edm.Byte, Edm.Double, Edm.Float, Edm.Decimal, Edm.Guid
			// Edm.Int16, Edm.Int32, Edm.Int64, Edm.SByte, Edm.Single, Edm.String, Edm.DateTime
			// Edm.DateTimeOffset, Edm.Time

			// .Net Type(http://msdn.microsoft.com/en-us/library/vstudio/kcyhw233.aspx)
			// Edm.Binary / Edm.Stream -> String
			// Edm.Boolean -> Boolean
			// Edm.Byte / Edm.SByte / Edm.Int16 / Edm.Int32 -> Int32
			// Edm.Decimal -> Doube / Int32 / Int64 / Decimal
			// Edm.Double -> Double
			// Edm.Duration -> TimeSpan
			// Edm.Int64 -> Int64
			// Edm.Single -> Float
			// Edm.String / Edm.Guid -> String
			// Edm.Date -> Date
			// Edm.DateTime / Edm.DateTimeOffset -> DateTime
			// Edm.Time / Edm.TimeOfDay -> Time

			var externalType = columnRow.Attributes["Type"].Value;

			// Each EDM type picks a DataValueType. An unlisted type is logged and the column or
			// parameter is left out of the schema.
			switch (externalType)
			{
				case "Edm.Binary": // Represents fixed- or variable-length binary data with a maximum length of 2147483647 bytes.
				case "Edm.Stream":
					// Stream represents a non-updatable, persistent MEDIA LINK ENTRY for an MEDIA RESOURCE.  
					// See aso https://www.odata.org/documentation/odata-version-2-0/overview/#AbstractTypeSystem
					AddColumnToTable(table, columnName, externalType, DataValueType.Binary, propertyType);
					break;
				case "Edm.Boolean":
					AddColumnToTable(table, columnName, externalType, DataValueType.Bool, propertyType);
					break;
				case "Edm.Byte": // Edm.Byte is an unsigned 8 - bit integer value.
				case "Edm.SByte": // Edm.SByte is a signed 8 - bit integer value.
				case "Edm.Int16": // Represents a 16-bit signed integer value.
				case "Edm.Int32": // Represents a 32-bit signed integer value.
					AddColumnToTable(table, columnName, externalType, DataValueType.Int, propertyType);
					break;
				case "Edm.Double":
					// This type represents a floating point number with 15 digits precision that can represent values with approximate range of ±2.23e -308 to ±1.79e +308
					// OData Double == Elteno Double
					AddColumnToTable(table, columnName, externalType, DataValueType.Double, propertyType);
					break;
				case "Edm.Int64": // Represents a 64-bit signed integer value.
					AddColumnToTable(table, columnName, externalType, DataValueType.Long, propertyType);
					break;
				case "Edm.Single": // This type represents a floating point number with 7 digits precision that can represent values with approximate range of ±1.18e -38 to ±3.40e +38.
					AddColumnToTable(table, columnName, externalType, DataValueType.Float, propertyType);
					break;
				case "Edm.Decimal":
					int precision;
					// A Precision that is missing or not an integer counts as 0.
					if (columnRow.Attributes["Precision"] == null)
					{
						precision = 0;
					}
					else
					{
						if (!Int32.TryParse(columnRow.Attributes["Precision"].Value, out precision))
						{
							precision = 0;
						}
					}

					// A missing Scale counts as "0". "Floating" or "Variable", matched
					// case-insensitively, makes the column a Double.
					String scale = columnRow.Attributes["Scale"] != null ? columnRow.Attributes["Scale"].Value : "0";
					int int32Scale;

					bool isFloatScale;
					switch (scale.ToUpperInvariant())
					{
						case "FLOATING":
						case "VARIABLE":
							isFloatScale = true;
							break;
						default:
							isFloatScale = false;
							break;
					}

					if (isFloatScale)
					{
						AddColumnToTable(table, columnName, externalType, DataValueType.Double, propertyType);
						break;
					}

					// A Scale that is not numeric parses as 0 here.
					Int32.TryParse(scale, out int32Scale);

					DataValueType columnDataValueType;
					// With scale 0: precision 0 gives Decimal, 1 to 9 gives Int (for example 5),
					// and 10 to 18 gives Long (for example 18). Precision 19 or more, or any
					// nonzero scale (for example precision 10 scale 2), gives Double.
					if (precision == 0 && int32Scale == 0)
					{
						columnDataValueType = DataValueType.Decimal;
					}
					else if (precision <= 9 && int32Scale == 0)
					{
						columnDataValueType = DataValueType.Int;
					}
					else if (precision < 19 && int32Scale == 0)
					{
						columnDataValueType = DataValueType.Long;
					}
					else
					{
						columnDataValueType = DataValueType.Double;
					}

					AddColumnToTable(table, columnName, externalType, columnDataValueType, propertyType);

					break;
				case "Edm.String":
				case "Edm.Guid":
					AddColumnToTable(table, columnName, externalType, DataValueType.String, propertyType);
					break;
				case "Edm.Date":
					AddColumnToTable(table, columnName, externalType, DataValueType.Date, propertyType);
					break;
				case "Edm.DateTime":
				case "Edm.DateTimeOffset": // Represents date and time information using a structure that is compatible with the XML Schema definition of date/time.
					AddColumnToTable(table, columnName, externalType, DataValueType.DateTime, propertyType);
					break;
				case "Edm.Time":
				case "Edm.TimeOfDay":
					// Time and duration types go through the overload that records
					// ExternalPrecision "0". That overload always adds a column, even when
					// propertyType is "Parameter".
					AddColumnToTable(table, columnName, externalType, 0, DataValueType.Time, propertyType);
					break;
				case "Edm.Duration": // Represents an amount of time. 
					AddColumnToTable(table, columnName, externalType, 0, DataValueType.TimeSpan, propertyType);
					break;
				default:
					Logger.WarnFormat(CultureInfo.InvariantCulture,
						"The column {0} in table {1} has an unsupported type ({2}). The column is removed from schema and cannot be used.",
						columnName, table.Name, externalType, propertyType);
					break;
			}
		}

		private static void AddColumnToTable(
			MutableDataTableSchema table,
			string columnName,
			string externalDataType,
			DataValueType valueType,
			string propertyType)
		{
			// The first column added with a given name wins, and later ones are logged and
			// dropped. Only the Columns collection is checked.
			if (table.Columns.Contains(columnName))
			{
				Logger.Warn(
					string.Format(CultureInfo.InvariantCulture,
						"A column with the name {0} already exists in table {1}. Discarding this column.", columnName, table.Name));
				return;
			}

			// "Parameter" adds a named parameter that carries ExternalTypeInfo. "Property" adds a
			// plain column. Any other kind adds nothing.
			switch (propertyType)
			{
				case "Parameter":
					var parameterSchema = table.AddNamedParameter(columnName, valueType, new ExternalTypeInfo(externalDataType));
					parameterSchema.Attributes.Add("ExternalDataType", externalDataType);
					break;
				case "Property":
					var columnSchema = table.AddColumn(columnName, valueType);
					columnSchema.Attributes.Add("ExternalDataType", externalDataType);
					break;
			}
		}

		/// <summary>
		/// Unlike the other overload, this always adds a column and records the propertyType as a
		/// "PropertyType" attribute. ExternalPrecision is written only when datetimePrecision is 0
		/// or more.
		/// </summary>
		private static void AddColumnToTable(
			MutableDataTableSchema table,
			string columnName,
			string externalDataType,
			int datetimePrecision,
			DataValueType valueType,
			string propertyType)
		{
			if (table.Columns.Contains(columnName))
			{
				Logger.Warn(
					string.Format(CultureInfo.InvariantCulture,
						"A column with the name {0} already exists in table {1}. Discarding this column.", columnName, table.Name));
				return;
			}

			var columnSchema = table.AddColumn(columnName, valueType);
			columnSchema.Attributes.Add("ExternalDataType", externalDataType);
			if (datetimePrecision >= 0)
			{
				columnSchema.Attributes.Add("ExternalPrecision", datetimePrecision.ToString(CultureInfo.InvariantCulture));
			}
			columnSchema.Attributes.Add("PropertyType", propertyType);
		}

		private static JsonResult QueryACommandForJson(ODataSetting setting, string subConnectionString)
		{
			var request = GetHttpWebRequest(setting, subConnectionString, AcceptType.JSon);

			JObject jsonResult;
			string urlDomain;

			// Non-OK statuses are only logged. The exception is 204 No Content, which returns an
			// empty page with no next link, and other statuses are still parsed as JSON.
			using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
			{
				if (response.StatusCode != HttpStatusCode.OK)
				{
					Logger.ErrorFormat("The http response of ({0}) has an error -- {1}.",
						request.RequestUri, response.StatusDescription);
					if (response.StatusCode == HttpStatusCode.NoContent)
					{
						return new JsonResult {ResultValue = new JArray(), NextLink = string.Empty};
					}
				}

				using (Stream stream = response.GetResponseStream())
				{
					jsonResult = ReadJson(stream);

					if (Logger.IsTraceEnabled())
					{
						Logger.TraceFormat("The JSON result in QueryACommandForJson: {0}", jsonResult);
					}
				}

				string uri = response.ResponseUri.ToString();
				// The response URL up to its "?" becomes the base for next-page links. For
				// example, a response from "svc/Products?$top=10" gives the base "svc/Products".
				urlDomain = uri.Substring(0, uri.IndexOf("?", StringComparison.Ordinal));
			}

			string nextLink = string.Empty;
			JArray arrayResult;
			if (jsonResult == null)
			{
				arrayResult = new JArray();
			}
			else if (jsonResult.ContainsKey("d"))
			{
				object result = jsonResult["d"];
				// The "d" value is either a bare array of rows, or an object whose "results" array
				// holds the rows and whose "__next" holds the next link.
				if (result.GetType() == typeof(JArray))
				{
					arrayResult = (JArray) result;
				}
				else
				{
					jsonResult = (JObject) result;
					if (jsonResult.TryGetValue("__next", out JToken jToken))
					{
						nextLink = (string) jToken;
						// Only the query part of the server's link, from its last "?", is kept and
						// appended to the current base. A link ending "?$skiptoken=5" becomes
						// "svc/Products?$skiptoken=5".
						nextLink = urlDomain + nextLink.Substring(nextLink.LastIndexOf("?", StringComparison.Ordinal));
					}

					arrayResult = (JArray) jsonResult["results"];
				}
			}
			else
			{
				// OData v4
				if (jsonResult.TryGetValue("odata.nextLink", out JToken jToken) ||
				    jsonResult.TryGetValue("@odata.nextLink", out jToken))
				{
					nextLink = jToken.ToString();
					nextLink = urlDomain + nextLink.Substring(nextLink.LastIndexOf("?", StringComparison.Ordinal));
				}

				// The rows are taken from the top-level "value" array.
				arrayResult = (JArray) jsonResult["value"];
			}

			return new JsonResult {ResultValue = arrayResult, NextLink = nextLink};
		}

		class JsonResult
		{
			/// <summary>
			/// ResultValue holds one page of row objects. NextLink is empty when the service
			/// reported no further page.
			/// </summary>
			public JArray ResultValue { get; set; }

			public String NextLink { get; set; }
		}

		private static XmlDocument QueryACommandForXml(ODataSetting setting, string subConnectionString)
		{
			XmlDocument xmlResult = new XmlDocument();
			// With a null resolver, no external resources such as DTDs are fetched while the
			// response is parsed.
			xmlResult.XmlResolver = null;

			var request = GetHttpWebRequest(setting, subConnectionString, AcceptType.Xml);

			using (var response = (HttpWebResponse) request.GetResponse())
			{
				// A non-OK status is only logged; the body is still loaded as XML.
				if (response.StatusCode != HttpStatusCode.OK)
				{
					Logger.ErrorFormat("The http response of ({0}) has an error -- {1}.",
						request.RequestUri.ToString(), response.StatusDescription);
				}

				using (Stream responseStream = response.GetResponseStream())
				{
					// When trace logging is on, the whole body is read into a string so it can be
					// logged, then parsed from that string. Otherwise it is parsed straight from
					// the stream.
					if (Logger.IsTraceEnabled())
					{
						using (StreamReader streamReader = new StreamReader(responseStream))
						{
							String responseStreamAsString = streamReader.ReadToEnd();

							Logger.TraceFormat("The XML result string in QueryACommandForXml: {0}",
								responseStreamAsString);

							xmlResult.LoadXml(responseStreamAsString);
						}
					}
					else
					{
						xmlResult.Load(responseStream);
					}
				}
			}
			return xmlResult;
		}

		/// <summary>
		/// Returns a converter from XML element text to a typed SBDF value, chosen once per column
		/// type. XmlConvert reads XML Schema lexical forms, so the result does not depend on
		/// culture. An unsupported type throws ArgumentException when the converter is requested,
		/// not when a value is written.
		/// </summary>
		private static Action<string> CreateValueWriterForXml(DataValueType dataValueType, SbdfTableWriter writer)
		{
			if (dataValueType == DataValueType.Bool)
			{
				return (string o) => { writer.AddValue(XmlConvert.ToBoolean(o)); };
			}
			else if (dataValueType == DataValueType.Int)
			{
				return (string o) => { writer.AddValue(XmlConvert.ToInt32(o)); };
			}
			else if (dataValueType == DataValueType.Long)
			{
				return (string o) => { writer.AddValue(XmlConvert.ToInt64(o)); };
			}
			else if (dataValueType == DataValueType.Float)
			{
				return (string o) => { writer.AddValue(XmlConvert.ToSingle(o)); };
			}
			else if (dataValueType == DataValueType.Double)
			{
				return (string o) => { writer.AddValue(XmlConvert.ToDouble(o)); };
			}
			else if (dataValueType == DataValueType.DateTime)
			{
				// Both DateTime and Date columns are read as UTC DateTime values.
				return (string o) => { writer.AddValue(XmlConvert.ToDateTime(o, XmlDateTimeSerializationMode.Utc)); };
			}
			else if (dataValueType == DataValueType.Date)
			{
				return (string o) => { writer.AddValue(XmlConvert.ToDateTime(o, XmlDateTimeSerializationMode.Utc)); };
			}
			else if (dataValueType == DataValueType.Time)
			{
				// A time of day is stored as the parsed duration added to the default DateTime.
				// For example, "PT2H30M" gives 02:30 on that date.
				return (string o) => { writer.AddValue(new DateTime().Add(XmlConvert.ToTimeSpan(o))); };
			}
			else if (dataValueType == DataValueType.TimeSpan)
			{
				return (string o) => { writer.AddValue(XmlConvert.ToTimeSpan(o)); };
			}
			else if (dataValueType == DataValueType.String)
			{
				return (string o) => { writer.AddValue(o); };
			}
			else if (dataValueType == DataValueType.Decimal)
			{
				return (string o) => { writer.AddValue(XmlConvert.ToDecimal(o)); };
			}
			else if (dataValueType == DataValueType.Binary)
			{
				return (string o) => { writer.AddValue(Convert.FromBase64String(o)); };
			}

			Logger.DebugFormat("Unknown type {0}.", dataValueType.ToString(), CultureInfo.InvariantCulture);
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown type {0}", dataValueType));
		}

		/// <summary>
		/// Fetches one page for each URL in queryInfo and takes the first entry element of each
		/// page. The namespace manager is built from the first page's xmlns, xmlns:m and xmlns:d
		/// declarations. It is stored on the context container and reused across every later page
		/// through the ref parameter.
		/// </summary>
		private void ExecuteQueryForXml(
			ODataQueryContext queryContext,
			QueryUrlInfo queryInfo,
			SbdfTableWriter writer,
			ref XmlNamespaceManager nsmgr)
		{
			List<XmlNode> results = new List<XmlNode>();
			List<string> nextUrls = new List<string>();

			foreach (string url in queryInfo.Urls)
			{
				XmlDocument xmlDocument = QueryACommandForXml(this.adapter.ServiceSetting, url);
				XmlNode root = xmlDocument.DocumentElement;

				if (nsmgr == null)
				{
					nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
					nsmgr.AddNamespace("ns", root.Attributes["xmlns"].Value);
					nsmgr.AddNamespace("m", root.Attributes["xmlns:m"].Value);
					nsmgr.AddNamespace("d", root.Attributes["xmlns:d"].Value);

					queryContext.ContextContainer.XmlNamespaceManager = nsmgr;
				}

				// Only the first entry of each page is kept here. The loop below walks the
				// remaining entries by sibling.
				results.Add(root.SelectSingleNode(".//ns:entry", nsmgr));

				// The next-page link is read from a child link of the feed whose rel attribute is
				// "next".
				XmlNode nextNode = xmlDocument.DocumentElement.SelectSingleNode("ns:link[@rel='next']", nsmgr);
				if (nextNode != null)
				{
					nextUrls.Add(nextNode.Attributes["href"].InnerText);
				}
			}

			// AddRowsDataForXml from multiple entities
			XmlNode currection = results[0];
			// Entries are consumed in lockstep: each pass hands the current entry of every page to
			// AddRowsDataForXml, then advances all of them. The loop stops when the first page
			// runs out; other pages contribute null once theirs end. If the first page has no
			// entry, no rows are written, but next links are still followed.
			while (currection != null)
			{
				queryContext.AddRowsDataForXml(results.ToArray(), writer, queryInfo);

				List<XmlNode> nextNodes = new List<XmlNode>();
				foreach (XmlNode now in results)
				{
					nextNodes.Add(now?.NextSibling);
				}

				results = nextNodes;
				currection = currection.NextSibling;
			}

			// Handle the query for next URL
			if (nextUrls.Count > 0)
			{
				// queryInfo is changed in place to hold the next-page URLs, and the method calls
				// itself. The recursion depth grows by one for each further page.
				queryInfo.Urls = nextUrls;
				this.ExecuteQueryForXml(queryContext, queryInfo, writer, ref nsmgr);
			}
		}

		/// <summary>
		/// Fetches one JSON page per URL. Pages with no rows are left out of the batch passed to
		/// AddRowsDataForJSon. Next-page links are followed by recursion, and queryInfo.Urls is
		/// replaced in place the same way as in ExecuteQueryForXml.
		/// </summary>
		private void ExecuteQueryForJSon(ODataQueryContext queryContext, QueryUrlInfo queryInfo, SbdfTableWriter writer)
		{
			List<JArray> results = new List<JArray>();
			List<string> nextUrls = new List<string>();

			foreach (string url in queryInfo.Urls)
			{
				JsonResult result = QueryACommandForJson(this.adapter.ServiceSetting, url);

				if (result.ResultValue.Count > 0)
				{
					results.Add(result.ResultValue);
				}

				if (!string.IsNullOrEmpty(result.NextLink))
				{
					nextUrls.Add(result.NextLink);
				}
			}

			// AddRowsDataForJSon from multiple entities
			if (results.Count > 0)
			{
				// All non-empty pages are written in a single call, so the query context receives
				// rows from several resources together.
				queryContext.AddRowsDataForJSon(results.ToArray(), writer, queryInfo);
			}

			// Handle the query for next URL
			if (nextUrls.Count > 0)
			{
				queryInfo.Urls = nextUrls;
				this.ExecuteQueryForJSon(queryContext, queryInfo, writer);
			}
		}

		/// <summary>
		/// Returns a converter for one column type. Each converter branches on the runtime type of
		/// the incoming value, which may be decimal, int, long, double or string, and passes an
		/// unmatched type to AddValue unchanged. An unsupported column type throws
		/// ArgumentException when the converter is requested.
		/// </summary>
		private static Action<object> CreateValueWriterForJson(DataValueType dataValueType, SbdfTableWriter writer)
		{
			if (dataValueType == DataValueType.Bool)
			{
				return delegate(object o) { writer.AddValue(o); };
			}
			else if (dataValueType == DataValueType.Int)
			{
				return delegate(object o)
				{
					Type objectType = o.GetType();
					if (objectType == typeof(decimal))
					{
						// Casting a decimal truncates toward zero, so 3.9 becomes 3. Other
						// non-string values go through Convert.ToInt32, which rounds a double to
						// the nearest integer.
						writer.AddValue((int) (decimal) o);
					}
					else if (objectType == typeof(string))
					{
						writer.AddValue(int.Parse((string) o, CultureInfo.InvariantCulture));
					}
					else
					{
						writer.AddValue(Convert.ToInt32(o, CultureInfo.InvariantCulture));
					}
				};
			}
			else if (dataValueType == DataValueType.Long)
			{
				return delegate(object o)
				{
					Type objectType = o.GetType();
					if (objectType == typeof(int))
					{
						writer.AddValue((long) (int) o);
					}
					else if (objectType == typeof(decimal))
					{
						// Casting a decimal to long truncates the fraction. Strings are parsed
						// with the invariant culture.
						writer.AddValue((long) (decimal) o);
					}
					else if (objectType == typeof(string))
					{
						writer.AddValue(long.Parse((string) o, CultureInfo.InvariantCulture));
					}
					else
					{
						writer.AddValue(o);
					}
				};
			}
			else if (dataValueType == DataValueType.Float)
			{
				return delegate(object o)
				{
					Type objectType = o.GetType();
					if (objectType == typeof(decimal))
					{
						writer.AddValue((float) (float) (decimal) o);
					}
					else if (objectType == typeof(double))
					{
						// A double is narrowed to float, so digits past float precision are lost.
						writer.AddValue((float) (double) o);
					}
					else if (objectType == typeof(string))
					{
						writer.AddValue(float.Parse((string) o, CultureInfo.InvariantCulture));
					}
					else if (objectType == typeof(int))
					{
						writer.AddValue((float) (int) o);
					}
					else if (objectType == typeof(long))
					{
						writer.AddValue((float) (long) o);
					}
					else
					{
						writer.AddValue(o);
					}
				};
			}
			else if (dataValueType == DataValueType.Double)
			{
				return delegate(object o)
				{
					Type objectType = o.GetType();
					if (objectType == typeof(decimal))
					{
						// Decimal, integer and string inputs are widened or parsed to double. A
						// double passes through unchanged by the fallback branch.
						writer.AddValue((double) (double) (decimal) o);
					}
					else if (objectType == typeof(string))
					{
						writer.AddValue(double.Parse((string) o, CultureInfo.InvariantCulture));
					}
					else if (objectType == typeof(int))
					{
						writer.AddValue((double) (int) o);
					}
					else if (objectType == typeof(long))
					{
						writer.AddValue((double) (long) o);
					}
					else
					{
						writer.AddValue(o);
					}
				};
			}
			else if (dataValueType == DataValueType.DateTime)
			{
				return delegate(object o)
				{
					String stringValue = o as String;
					if (stringValue != null)
					{
						DateTime result;
						// String dates are tried first with JsonDateParser. Only when that fails
						// are they read as XML Schema date-times in UTC. Non-string values are
						// written as they are.
						if (JsonDateParser.TryParse(stringValue, out result))
						{
							writer.AddValue(result);
						}
						else
						{
							writer.AddValue(XmlConvert.ToDateTime(stringValue, XmlDateTimeSerializationMode.Utc));
						}
					}
					else
					{
						writer.AddValue(o);
					}
				};
			}
			else if (dataValueType == DataValueType.Date)
			{
				return delegate(object o)
				{
					String stringValue = o as String;
					if (stringValue != null)
					{
						DateTime result;
						if (JsonDateParser.TryParse(stringValue, out result))
						{
							writer.AddValue(result);
						}
						else
						{
							writer.AddValue(XmlConvert.ToDateTime(stringValue, XmlDateTimeSerializationMode.Utc));
						}
					}
					else
					{
						writer.AddValue(o);
					}
				};
			}
			else if (dataValueType == DataValueType.Time)
			{
				return delegate(object o)
				{
					Type objectType = o.GetType();

					if (objectType == typeof(string))
					{
						// A string duration is added to the default DateTime, matching the XML
						// converter.
						writer.AddValue(new DateTime().Add(XmlConvert.ToTimeSpan((string) o)));
					}
					else
					{
						writer.AddValue(o);
					}
				};
			}
			else if (dataValueType == DataValueType.TimeSpan)
			{
				return delegate(object o)
				{
					Type objectType = o.GetType();

					if (objectType == typeof(string))
					{
						writer.AddValue(XmlConvert.ToTimeSpan((string) o));
					}
					else
					{
						writer.AddValue(o);
					}
				};
			}
			else if (dataValueType == DataValueType.String)
			{
				return delegate(object o)
				{
					writer.AddValue(o);
				};
			}
			else if (dataValueType == DataValueType.Decimal)
			{
				return delegate(object o)
				{
					Type objectType = o.GetType();
					if (objectType == typeof(decimal))
					{
						writer.AddValue(o);
					}
					else if (objectType == typeof(int))
					{
						writer.AddValue((decimal) (int) o);
					}
					else if (objectType == typeof(long))
					{
						writer.AddValue((decimal) (long) o);
					}
					else if (objectType == typeof(string))
					{
						writer.AddValue(decimal.Parse((string) o, CultureInfo.InvariantCulture));
					}
					else
					{
						// Any other numeric type, such as double, is converted with
						// Convert.ChangeType using the invariant culture.
						writer.AddValue(Convert.ChangeType(o, typeof(decimal), CultureInfo.InvariantCulture));
					}
				};
			}
			else if (dataValueType == DataValueType.Binary)
			{
				// The value is cast to string and Base64-decoded; a non-string value throws
				// InvalidCastException.
				return delegate(object o) { writer.AddValue(Convert.FromBase64String((string) o)); };
			}

			Logger.DebugFormat("Unknown type {0}.", dataValueType.ToString(), CultureInfo.InvariantCulture);
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown type {0}", dataValueType));
		}

		private static JObject ReadJson(Stream stream)
		{
			// Disposing the StreamReader also closes the stream it wraps.
			using (StreamReader reader = new StreamReader(stream))
			{
				using (JsonReader jsonReader = new JsonTextReader(reader))
				{
					// The top-level token must be a JSON object; a top-level array fails the cast.
					// Malformed text throws JsonReaderException, which GetSchemaCoreImpl catches.
					return (JObject) JToken.ReadFrom(jsonReader);
				}
			}
		}

		private static bool IsXmlContentType(string contentType)
		{
			if (!string.IsNullOrEmpty(contentType))
			{
				// Each ";"-separated part is compared whole and case-insensitively with
				// "application/xml". So "application/xml;charset=utf-8" is XML, while
				// "application/atom+xml" is not. A null or empty content type returns false, which
				// lets JSON parsing be attempted.
				return contentType.Split(';').Any(str => "application/xml".Equals(str, StringComparison.OrdinalIgnoreCase));
			}

			return false;
		}

		#endregion

		private void SetCredentials(AdapterCredentialsValue credentials)
		{
			if (credentials != null)
			{
				// Writes into the adapter's shared setting, which GetHttpWebRequest reads when it
				// builds each request's authentication.
				this.adapter.ServiceSetting.UserName = credentials.Username;
				this.adapter.ServiceSetting.Password = credentials.Password;
			}
		}
	}
}
