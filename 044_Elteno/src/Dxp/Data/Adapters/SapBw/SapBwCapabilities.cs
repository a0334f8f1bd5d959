/*
 * Declares what the SAP BW adapter supports: fixed answers for aggregation, prompting, import,
 * on-demand and null-filtering questions, the SQL query features, a positive filtering threshold
 * from settings, and a method registry that CreateMethodRegistry builds and hands to the base
 * constructor.
 */
using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;
using static Elteno.Dxp.Data.Access.Adapters.DataAdapterMethodSections;
using MdolapResources = Elteno.Dxp.Data.Adapters.Mdolap.Properties.Resources;

namespace Elteno.Dxp.Data.Adapters.SapBw {
	internal sealed class SapBwCapabilities : DataAdapterCapabilities {
		public SapBwCapabilities() : base(CreateMethodRegistry()) {
		}

		#region DataAdapterCapabilities implementation

		protected override bool? TryGetCorrespondingMethodCore(string methodName, out string correspondingMethodName) {
			// Every method name maps to "Default" and the lookup always reports success, matching
			// the registry below, where Default is the only aggregation method.
			correspondingMethodName = "Default";
			return true;
		}

		protected override bool? GetPerformsImplicitAggregationCore() {
			return true;
		}

		protected override bool? GetSupportsPromptingCore() {
			return true;
		}

		protected override bool? GetSupportsOnDemandCore() {
			return false;
		}

		protected override bool? GetSupportsImportCore() {
			return true;
		}

		protected override bool? GetIncludeNullValuesInFilterCore() {
			return false;
		}

		protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore() {
			// KeyOf is allowed while TOP and match-text are not, consistent with the registry
			// registering KeyOf and no text-matching function.
			return new MutableSqlQueryCapabilities {
				SupportsKeyOfMethod = true,
				SupportsTopClause = false,
				SupportsMatchTextFunction = false
			}.AsImmutable();
		}

		/// <summary>
		/// Read from settings once, when the type is initialized; changes to the setting made after
		/// that are not seen.
		/// </summary>
		private static readonly double PositiveFilteringQueryThreshold =
			Settings.Default.PositiveFilteringQueryThreshold;

		protected override double? GetPositiveFilteringThresholdCore() {
			return PositiveFilteringQueryThreshold;
		}

		protected override bool? HasCustomQueryTrackerCore() {
			return true;
		}

		#endregion

		#region Custom methods

		private static DataAdapterMethodRegistry CreateMethodRegistry() {
			var registrar = new DataAdapterMethodRegistrar();

			// Default has one overload per value type, each returning its input type, e.g. Int to
			// Int and Bool to Bool; String is not among them.
			registrar.Section(MdolapResources.Section_AggregationMethods, DataAdapterMethodCategory.Aggregation)
				.Method("Default", null, MdolapResources.SectionMethod_Default_Description)
				.Overload(DataValueType.Int, DataValueType.Int)
				.Overload(DataValueType.Double, DataValueType.Double)
				.Overload(DataValueType.Decimal, DataValueType.Decimal)
				.Overload(DataValueType.Date, DataValueType.Date)
				.Overload(DataValueType.Time, DataValueType.Time)
				.Overload(DataValueType.DateTime, DataValueType.DateTime)
				.Overload(DataValueType.TimeSpan, DataValueType.TimeSpan)
				.Overload(DataValueType.Long, DataValueType.Long)
				.Overload(DataValueType.Float, DataValueType.Float)
				.Overload(DataValueType.Bool, DataValueType.Bool)
				.Overload(DataValueType.Binary, DataValueType.Binary);

			// Arithmetic operators cover the numeric types; "+" is additionally registered as a
			// binary function on strings.
			var operators = registrar.Section(Operators, DataAdapterMethodCategory.Column);
			operators.ArithmeticOperators(DataValueType.NumericTypes);
			operators.Method("+")
				.BinaryFunctions(DataValueType.String);

			registrar.Section(TextFunctions, DataAdapterMethodCategory.Column)
				.Method("KeyOf").UnaryFunction(DataValueType.String);

			return registrar.Build();
		}

		#endregion
	}
}
