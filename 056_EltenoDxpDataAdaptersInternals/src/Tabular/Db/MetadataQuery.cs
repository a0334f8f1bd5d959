/*
 * Holds a metadata SQL query, as an embedded resource name or as raw text, with case-insensitive
 * parameters; every change returns a new instance. Callers set parameters, call Load to read a
 * resource into text, then call Format, which replaces each ?name placeholder with a SQL literal
 * from the given formatter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db
{
	internal sealed class MetadataQuery
	{
		private readonly string queryNameOrString;
		private readonly bool isResourceReference;
		private readonly IReadOnlyDictionary<string, string> parameters;

		private MetadataQuery(string queryNameOrString, bool isResourceReference, IEnumerable<KeyValuePair<string, string>> parameters)
		{
			this.queryNameOrString = queryNameOrString;
			this.isResourceReference = isResourceReference;

			this.parameters = parameters?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase) ?? new Dictionary<string, string>();
		}

		/// <summary>
		/// A plain string converts to a resource reference, not to raw query text; use Raw for
		/// query text.
		/// </summary>
		public static implicit operator MetadataQuery(string resourceName)
		{
			return new MetadataQuery(resourceName, true, null);
		}

		public static MetadataQuery Resource(string resourceName)
		{
			return new MetadataQuery(resourceName, true, null);
		}

		public static MetadataQuery Raw(string query)
		{
			return new MetadataQuery(query, false, null);
		}

		/// <summary>
		/// ToDictionary throws if a new key repeats an existing one, ignoring case, rather than
		/// replacing it.
		/// </summary>
		public MetadataQuery SetAll(IEnumerable<KeyValuePair<string, string>> newParameters)
		{
			return new MetadataQuery(queryNameOrString, isResourceReference, parameters.Concat(newParameters));
		}

		public MetadataQuery Set(string key, string value)
		{
			return SetAll(new Dictionary<string, string>
			              {
				              { key, value }
			              });
		}

		public MetadataQuery Load(Type resourceOwner)
		{
			if (!isResourceReference)
			{
				return this;
			}

			return new MetadataQuery(EmbeddedResourceReader.ReadResource(resourceOwner, queryNameOrString), isResourceReference: false, parameters: parameters);
		}

		public string Format(IFormatterFactory formatterFactory)
		{
			Robustness.Validate(!isResourceReference, "The query resource isn't loaded. Call Load(Type) and use the resulting MetadataQuery instead.");

			// Matches ? then a letter, then letters, digits or underscores, with optional dotted
			// parts: ?TableName and ?a.b match, ?1 does not.
			return Regex.Replace(queryNameOrString, @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*",
				match =>
				{
					var parameterName = match.Value.Substring(startIndex: 1);

					// A placeholder with no matching parameter leaves value null, which
					// FormatValue writes as SQL NULL.
					parameters.TryGetValue(parameterName, out var value);

					return FormatValue(value);
				}, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

			string FormatValue(string value)
			{
				var formatterVisitor = formatterFactory.CreateFormatterVisitor(null, null);

				(value != null ? (SqlExpression)SqlQueryFactory.CreateValue(value, DataValueType.String, null) : SqlQueryFactory.CreateNull()).Accept(formatterVisitor);

				return formatterVisitor.Result;
			}
		}
	}
}
