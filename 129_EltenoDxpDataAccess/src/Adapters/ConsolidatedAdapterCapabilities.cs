/*
 * Merges an adapter's own capabilities with those of one connection it uses, so callers see a
 * single answer per capability. Most queries are asked of the connection first and fall back to
 * the adapter only when the connection answers null. A fixed subset (filtered-by-others, implicit
 * aggregation, continuous queries and sharing, custom modeling, iterative schema loading,
 * modeling, multiple tables per connection, custom query tracker) is taken from the adapter alone.
 * Method registries are merged in the same connection-then-adapter order.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Consolidated data adapter capabilities, covering both the adapter implementation and the adapter's used connections
	/// </summary>
	[DataAccessApi]
	public sealed class ConsolidatedAdapterCapabilities : DataAdapterCapabilities
	{
		/// <summary>
		/// The adapter's own capabilities, read directly by the overrides that ignore the
		/// connection.
		/// </summary>
		private readonly DataAdapterCapabilities adapterCapabilities;
		/// <summary>
		/// Fixed lookup order, connection then adapter, walked by GetCapability and the
		/// out-parameter loops below.
		/// </summary>
		private readonly ImmutableList<DataAdapterCapabilitiesBase> prioritizedCapabilities;

		/// <summary>
		/// Creates a consolidated capabilities instance from a specific adapter's capabilities, and the capabilities of a known connection.
		/// </summary>
		/// <param name="adapterCapabilities">The adapter implementation capabilities.</param>
		/// <param name="connectionCapabilities">The capabilities of one of the adapter's uses of another adapter IF the adapter can use other adapters.</param>
		public ConsolidatedAdapterCapabilities(DataAdapterCapabilities adapterCapabilities, DataAdapterConnectionCapabilities connectionCapabilities)
			: base(new DataAdapterMethodRegistry(new[] { connectionCapabilities.MethodRegistry, adapterCapabilities.MethodRegistry }))
		{
			this.adapterCapabilities = adapterCapabilities;
			this.ConnectionCapabilities = connectionCapabilities;

			// The order sets precedence: with the entries swapped, the adapter's answers would
			// override the connection's. It matches the registry order passed to the base
			// constructor.
			prioritizedCapabilities = ImmutableList.CreateRange(new DataAdapterCapabilitiesBase[] { connectionCapabilities, adapterCapabilities });
		}

		/// <summary>
		/// The capabilities of the adapter's chosen connection regarding another data source, if such a connection exists.
		/// </summary>
		public DataAdapterConnectionCapabilities ConnectionCapabilities { get; }

		internal protected override bool? ComputeMarkingAsSeparateQueryCore()
		{
			// Example: if the connection returns null here and the adapter returns true, the
			// result is true; if the connection returns false, false wins even when the adapter
			// would say true.
			return GetCapability(c => c.ComputeMarkingAsSeparateQueryCore());
		}

		internal protected override DataTypeMapping GetDataTypeMappingCore()
		{
			return GetCapability(c => c.GetDataTypeMappingCore());
		}

		internal protected override bool? GetFilteredByOthersEnabledCore()
		{
			// Taken from the adapter only; the connection's answer is never consulted for this
			// capability.
			return adapterCapabilities.GetFilteredByOthersEnabledCore();
		}

		internal protected override bool? GetIncludeNullValuesInFilterCore()
		{
			return GetCapability(c => c.GetIncludeNullValuesInFilterCore());
		}

		internal protected override NativeQueryLanguage GetNativeQueryLanguageCore()
		{
			return GetCapability(c => c.GetNativeQueryLanguageCore());
		}

		internal protected override bool? GetPerformsImplicitAggregationCore()
		{
			return adapterCapabilities.GetPerformsImplicitAggregationCore();
		}

		internal protected override double? GetPositiveFilteringThresholdCore()
		{
			return GetCapability(c => c.GetPositiveFilteringThresholdCore());
		}

		internal protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			return GetCapability(c => c.GetSqlQueryCapabilitiesCore());
		}

		internal protected override DataRelationJoinType[] GetSupportedJoinTypesCore()
		{
			// An empty array is not null, so a connection reporting no join types hides whatever
			// the adapter reports.
			return GetCapability(c => c.GetSupportedJoinTypesCore());
		}

		internal protected override bool? GetSupportsAggregationsInCalculatedColumnsCore()
		{
			return GetCapability(c => c.GetSupportsAggregationsInCalculatedColumnsCore());
		}

		internal protected override bool? GetSupportsCalculatedColumnsCore()
		{
			return GetCapability(c => c.GetSupportsCalculatedColumnsCore());
		}

		internal protected override bool? GetSupportsContinuousQueriesCore()
		{
			return adapterCapabilities.GetSupportsContinuousQueriesCore();
		}

		internal protected override bool? GetSupportsContinuousQuerySharingCore()
		{
			return adapterCapabilities.GetSupportsContinuousQuerySharingCore();
		}

		internal protected override bool? GetSupportsCustomModelingCore()
		{
			return adapterCapabilities.GetSupportsCustomModelingCore();
		}

		internal protected override bool? GetSupportsCustomQueriesCore()
		{
			return GetCapability(c => c.GetSupportsCustomQueriesCore());
		}

		internal protected override bool? GetSupportsCustomQueryValidationCore()
		{
			return GetCapability(c => c.GetSupportsCustomQueryValidationCore());
		}

		internal protected override bool? GetSupportsCustomRelationsCore()
		{
			return GetCapability(c => c.GetSupportsCustomRelationsCore());
		}

		internal protected override bool? GetSupportsImportCore()
		{
			return GetCapability(c => c.GetSupportsImportCore());
		}

		internal protected override bool? GetSupportsInDbCore()
		{
			return GetCapability(c => c.GetSupportsInDbCore());
		}

		internal protected override bool? GetSupportsIterativeSchemaLoadingCore()
		{
			return adapterCapabilities.GetSupportsIterativeSchemaLoadingCore();
		}

		internal protected override bool? GetSupportsModelingCore()
		{
			return adapterCapabilities.GetSupportsModelingCore();
		}

		internal protected override bool? GetSupportsMultipleTablesPerConnectionCore()
		{
			return adapterCapabilities.GetSupportsMultipleTablesPerConnectionCore();
		}

		internal protected override bool? GetSupportsNativeRelationsCore()
		{
			return GetCapability(c => c.GetSupportsNativeRelationsCore());
		}

		internal protected override bool? GetSupportsOnDemandCore()
		{
			return GetCapability(c => c.GetSupportsOnDemandCore());
		}

		internal protected override bool? GetSupportsPromptingCore()
		{
			return GetCapability(c => c.GetSupportsPromptingCore());
		}

		internal protected override TypecastCapabilities GetTypecastCapabilitiesCore()
		{
			return GetCapability(c => c.GetTypecastCapabilitiesCore());
		}

		internal protected override bool? HasCustomQueryTrackerCore()
		{
			return adapterCapabilities.HasCustomQueryTrackerCore();
		}

		internal protected override bool? SupportsMarkingExpressionCore(SqlExpression expression, out string errorMessage)
		{
			// Hand-written loop because GetCapability cannot carry the out error message along
			// with the result.
			foreach (var c in prioritizedCapabilities)
			{
				// Each call overwrites errorMessage, so the message returned always belongs to the
				// capability whose non-null answer is returned.
				var result = c.SupportsMarkingExpressionCore(expression, out errorMessage);
				if (result != null)
				{
					return result;
				}
			}

			// Reset because the last call may have left a message even though it answered null.
			errorMessage = null;
			return null;
		}

		internal protected override bool? TryGetCorrespondingMethodCore(string methodName, out string correspondingMethodName)
		{
			foreach (var c in prioritizedCapabilities)
			{
				var result = c.TryGetCorrespondingMethodCore(methodName, out correspondingMethodName);
				if (result != null)
				{
					return result;
				}
			}

			correspondingMethodName = null;
			// When nobody answers, this returns false rather than null, unlike
			// SupportsMarkingExpressionCore.
			return false;
		}

		private T GetCapability<T>(Func<DataAdapterCapabilitiesBase, T> getter)
		{
			// Select is lazy and FirstOrDefault stops at the first non-null value, so the
			// adapter's getter runs only when the connection's returns null; if both return null,
			// default(T) (null) is returned.
			return prioritizedCapabilities.Select(getter).FirstOrDefault(x => x != null);
		}
	}
}
