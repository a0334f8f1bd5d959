/*
 * Rewrites a library search expression by first expanding the type:alldata shorthand and then
 * turning each connector: term into a clause over data connections and connection data sources.
 * Connector names resolve through a display-name-to-type-id map built once from the adapters,
 * ignoring case; an exact name wins, otherwise every name with that prefix counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal sealed class LibraryDataSearchExpression
	{
		private readonly Dictionary<string, string> connectorDisplayNameToTypeId;

		public LibraryDataSearchExpression(IEnumerable<DataAdapterFactoryInfo> adapters)
		{
			// ToDictionary throws if two adapters share a display name, including names differing
			// only in case.
			connectorDisplayNameToTypeId = adapters.ToDictionary(a => a.DisplayName, a => a.TypeId, StringComparer.CurrentCultureIgnoreCase);
		}

		public string TranslateExpression(string expression)
		{
			var result = ReplaceAllData(expression);
			result = ReplaceConnector(result);
			return result;
		}

		private static string ReplaceAllData(string expression)
		{
			return Regex.Replace(expression, @"\btype:alldata\b", "(type:sbdf or type:query or type:data or type:connection)", RegexOptions.IgnoreCase);
		}

		private string ReplaceConnector(string expression)
		{
			// A quoted name may contain spaces; the term must open the string or follow a space,
			// and that space is put back in front of the replacement.
			return Regex.Replace(expression, @"(?<preExpr>^|[ ])(?<match>connector:((""(?<displayName>[^""]+)"")|(?<displayName>[^ ]+)))", m =>
			{
				string displayName = m.Groups["displayName"].Value;
				string connectorTypeIdExpression;
				var match = GetMatchingConnectorTypes(displayName);
				if (match.Any())
				{
					connectorTypeIdExpression = "(" + string.Join(" or ", match.Select(c => "Elteno.Connector::\"" + c + "\"")) + ")";
				}
				else
				{
					// With no matching connector, the original term is kept with an "Elteno."
					// prefix, e.g. connector:foo becomes Elteno.connector:foo.
					connectorTypeIdExpression = "Elteno." + m.Groups["match"].Value;
				}

				return m.Groups["preExpr"].Value + "((type:connectiondatasource or type:dataconnection) " + connectorTypeIdExpression + ")";
			}, RegexOptions.IgnoreCase);
		}

		private IList<string> GetMatchingConnectorTypes(string displayName)
		{
			if (connectorDisplayNameToTypeId.TryGetValue(displayName, out string connectorTypeId))
			{
				return new[] { connectorTypeId };
			}

			// With no exact hit, a name such as "sql" matches every display name starting with it;
			// an empty list makes the caller keep the term.
			var matchingConnectors = new List<string>();
			foreach (var connector in connectorDisplayNameToTypeId.Where(c => c.Key.StartsWith(displayName, StringComparison.CurrentCultureIgnoreCase)))
			{
				matchingConnectors.Add(connector.Value);
			}

			return matchingConnectors;
		}
	}
}
