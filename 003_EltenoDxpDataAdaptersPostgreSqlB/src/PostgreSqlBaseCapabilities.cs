using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;

using AccessQuery = Elteno.Dxp.Data.Access.Query;
using AccessAdapters = Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
	/// <summary>
	/// Declares what the PostgreSQL-style source can do: binning, tuples, custom queries,
	/// calculated columns, validation and iterative schema loading. Subclasses supply the adapter
	/// and the method registry.
	/// </summary>
	internal abstract class PostgreSqlBaseCapabilities : DataAdapterCapabilities
	{
		/// <summary>Initializes a new instance of <see cref="PostgreSqlBaseCapabilities"/>.</summary>
		/// <param name="adapter">The adapter.</param>
		/// <param name="methodRegistry">The method registry.</param>
		protected PostgreSqlBaseCapabilities(PostgreSqlBaseAdapter adapter,
											 DataAdapterMethodRegistry methodRegistry)
			: base(methodRegistry)
		{
			// Kept for the type mappings and reserved words read later, not passed to the base
			// class.
			this.Adapter = adapter;
		}

		/// <summary>Gets the adapter.</summary>
		/// <value>The adapter.</value>
		private PostgreSqlBaseAdapter Adapter { get; }

		/// <summary>Gets SQL query capabilities.</summary>
		/// <returns>A collection containing the SQL query capabilities.</returns>
		protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			// Only binning and tuples are switched on here; every other SQL capability keeps the
			// mutable object's default. The result is frozen so callers cannot change it.
			return new MutableSqlQueryCapabilities
			{
				SupportsBinning = true,
				SupportsTuples = true,
			}.AsImmutable();
		}

		/// <summary>Gets a value indicating whether the adapter supports custom queries.</summary>
		/// <returns>True if the adapter supports custom queries, false if not or null if unknown.</returns>
		protected override bool? GetSupportsCustomQueriesCore()
		{
			return true;
		}

		/// <summary>Gets a value indicating whether the adapter supports calculated columns.</summary>
		/// <returns>True if the adapter supports calculated columns, false if not or null if unknown.</returns>
		protected override bool? GetSupportsCalculatedColumnsCore()
		{
			return true;
		}

		/// <summary>Gets a value indicating whether the adapter supports custom query validation.</summary>
		/// <returns>True if the adapter supports custom query validation, false if not or null if unknown.</returns>
		protected override bool? GetSupportsCustomQueryValidationCore()
		{
			return true;
		}

		/// <summary>Gets a value indicating whether the adapter supports iterative loading of schemas.</summary>
		/// <returns>True if the adapter supports iterative loading of schemas, false if not or null if unknown.</returns>
		protected override bool? GetSupportsIterativeSchemaLoadingCore()
		{
			return true;
		}

		/// <summary>Gets the adapter-specific data type mapping for custom queries and calculated columns.</summary>
		/// <returns>The adapter-specific data type mapping for custom queries and calculated columns.</returns>
		protected override DataTypeMapping GetDataTypeMappingCore()
		{
			// Keyed by value type; a type appears at most once, since Add would throw on a
			// duplicate key.
			var dataTypeMapping = new Dictionary<DataValueType, ExternalTypeInfoCollection>();

			foreach (var type in this.Adapter.TypeMappings.DataValueTypesForParameter)
			{
				var externalTypeNames = this.Adapter.TypeMappings.GetExternalTypeNamesForParameter(type);
				// Types with no external names are left out entirely, so the mapping never holds
				// an empty collection and the index below is never out of range.
				if (externalTypeNames != null && externalTypeNames.Any())
				{
					var externalTypes = externalTypeNames.Select(name => new ExternalTypeInfo(name))
						.ToList();
					// The first name listed becomes the default external type, so the order from
					// the type mappings decides which name is preferred.
					dataTypeMapping.Add(type, new ExternalTypeInfoCollection(externalTypes.AsReadOnly(), externalTypes[0]));
				}
			}

			return new DataTypeMapping(dataTypeMapping);
		}

		/// <summary>Gets information on the adapter-specific formatting of identifiers, string literals and literal blocks used in custom queries.</summary>
		/// <returns>Information on the adapter-specific formatting of identifiers, string literals and literal blocks used in custom queries.</returns>
		protected override NativeQueryLanguage GetNativeQueryLanguageCore()
		{
			var language = new MutableNativeQueryLanguage();

			// Reserved words are copied as keywords so the custom query editor treats them as
			// such.
			foreach (var reservedWord in this.Adapter.ReservedWords)
			{
				language.Keywords.Add(reservedWord);
			}
			// Double quotes delimit identifiers and single quotes delimit string literals, as in
			// PostgreSQL.
			language.IdentifierTokens.Add(new TokenSpecification('"', '"'));
			language.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));

			return language.AsImmutable();
		}

		/// <summary>Gets a value indicating whether the adapter has a custom query tracker other than default one.</summary>
		/// <returns>True if the adapter has a custom query tracker other than default one, false if not.</returns>
		protected override bool? HasCustomQueryTrackerCore()
		{
			return true;
		}
	}
}
