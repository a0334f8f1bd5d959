/*
 * Each operation sends the data source link XML and the stored credentials to the
 * DataAccessClient. Query execution serialises the query, parameters and schema as strings and
 * copies the returned SBDF stream value by value into the result writer. The other methods pass
 * the client's result straight through and return no error object.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using System.IO;
using Elteno.Dxp.Xml;
using System.Text;

namespace Elteno.Dxp.Data.Access.Adapters.Proxy
{
	internal sealed class ProxyAdapterConnection : DataAdapterConnection
	{
		private readonly DataAccessClient dataAccessClient;
		private readonly string dataSourceLinkXml;
		private readonly AdapterCredentials credentials;

		public ProxyAdapterConnection(string dataSourceLinkXml, DataAccessClient dataAccessClient, IDataAdapterExecutionContext executionContext, AdapterCredentials credentials)
			: base(executionContext)
		{
			this.dataSourceLinkXml = dataSourceLinkXml;
			this.dataAccessClient = dataAccessClient;
			this.credentials = credentials;
		}

		/// <inheritdoc />
		protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
		{
			// The query is unnested before formatting, but the parameters on the next line still
			// come from the original query.
			SqlQuery deparameterizedQuery = UnnestSqlQueryTransformation.Unnest(query);

			string stringifiedQuery = ProxyAdapterQueryFormatter.Format(deparameterizedQuery);
			string stringifiedParameters = JsonFormatter.Format(query.Parameters);
			string stringifiedSchema = schema.WriteToXmlString();
			using (HttpWebResponse queryResponse = dataAccessClient.ExecuteQuery(credentials, dataSourceLinkXml, stringifiedSchema, stringifiedQuery, stringifiedParameters, logContext, cancellationToken))
			using (Stream responseStream = queryResponse.GetResponseStream())
			using (BinaryReader binaryReader = new BinaryReader(responseStream, Encoding.UTF8))
			{
				// The reads must keep this order: the file header first, then the table metadata,
				// which the value reader and the output writer both need.
				SbdfFileHeader.Read(binaryReader);
				StdfTableMetadata metaData = StdfTableMetadata.Read(binaryReader);
				var sbdfReader = new SbdfTableReader(binaryReader, metaData);
				using (SbdfTableWriter queryOutput = resultWriter.AcquireSbdfTableWriter(metaData))
				{
					while (true)
					{
						object valueRead = sbdfReader.ReadValue();
						// A null value marks the end of the stream.
						if (valueRead == null)
						{
							break;
						}
						// Cancellation is checked once per value, between reading it and adding
						// it, so a cancelled query stops by throwing.
						cancellationToken.ThrowIfCancellationRequested();
						queryOutput.AddValue(valueRead);
					}
				}
			}
			return null;
		}

		protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
		{
			// These calls ignore the cancellation token, and any failure from the client surfaces
			// as an exception rather than as a returned error.
			tables = dataAccessClient.GetTables(dataSourceLinkXml, credentials);
			return null;
		}

		protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
		{
			tableSchemas = dataAccessClient.GetTableSchemas(dataSourceLinkXml, tables, credentials);
			return null;
		}

		protected override DataAdapterMethodError GetPromptDefinitionsCore(CancellationToken cancellationToken, AdapterDataSchema schema, out IReadOnlyList<PromptDefinition> promptDefinitions)
		{
			promptDefinitions = dataAccessClient.GetPromptDefinitions(dataSourceLinkXml, credentials, schema);
			return null;
		}

		protected override DataAdapterMethodError LoadCapabilitiesCore(CancellationToken cancellationToken, out DataAdapterConnectionCapabilities capabilities)
		{
			capabilities = dataAccessClient.LoadConnectionCapabilities(dataSourceLinkXml, credentials);
			return null;
		}
	}
}
