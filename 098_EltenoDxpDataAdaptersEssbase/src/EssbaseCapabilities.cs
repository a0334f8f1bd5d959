using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	/// <summary>
	/// Declares which query features and functions the Essbase adapter accepts: the cube does the
	/// aggregation, so every aggregation maps to "Default"; the text functions and operators are
	/// those the shared MDX translation handles.
	/// </summary>
	internal sealed class EssbaseCapabilities : DataAdapterCapabilities
	{
		public EssbaseCapabilities()
			: base(CreateMethodRegistry())
		{
		}

		/// <summary>
		/// Every method name maps to "Default", the only aggregation method registered below.
		/// </summary>
		protected override bool? TryGetCorrespondingMethodCore(string methodName, out string correspondingMethodName)
		{
			correspondingMethodName = "Default";
			return true;
		}

		protected override bool? GetPerformsImplicitAggregationCore() => true;

		protected override bool? GetSupportsPromptingCore() => false;

		protected override bool? GetSupportsOnDemandCore() => false;

		protected override bool? GetSupportsImportCore() => true;

		protected override bool? GetIncludeNullValuesInFilterCore() => false;

		protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			return new MutableSqlQueryCapabilities
				{
					SupportsKeyOfMethod = true,
					SupportsTopClause = false,
					SupportsMatchTextFunction = false
				}
				.AsImmutable();
		}

		private static DataAdapterMethodRegistry CreateMethodRegistry()
		{
			var r = new DataAdapterMethodRegistrar();

			// Default passes each type through: an input of type T yields an output of type T.
			var aggregationSection = r.Section(Mdolap.Properties.Resources.Section_AggregationMethods, DataAdapterMethodCategory.Aggregation);
			aggregationSection
				.Method("Default", null, Mdolap.Properties.Resources.SectionMethod_Default_Description)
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

			var operatorSection = r.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
			operatorSection.ArithmeticOperators(DataValueType.NumericTypes);
			operatorSection.Method("+").BinaryFunctions(DataValueType.String);

			var textFunctionsSection = r.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
			textFunctionsSection.Method("KeyOf").UnaryFunction(DataValueType.String);

			return r.Build();
		}
	}
}
