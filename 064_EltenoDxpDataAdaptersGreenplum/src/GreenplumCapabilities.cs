/*
 * Extends the PostgreSQL-base capability set with Greenplum functions that queries may call. The
 * constructor creates a method registrar for the adapter, runs Build on it, and passes the result
 * to the base capabilities together with the adapter. The nested registrar overrides four section
 * hooks: statistical, math, date and time, and text. Each hook first lets the base register its
 * own functions and then adds Greenplum entries to the same section, so within a section the
 * additions are always made after the base ones.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.Greenplum
{
	/// <summary>
	/// An implementation that specifies the methods that are supported by the Greenplum Adapter.
	/// </summary>
	internal class GreenplumCapabilities : PostgreSqlBaseCapabilities
	{
		/// <summary>
		/// The registrar is created and built inside the base constructor call, before this
		/// constructor's empty body runs.
		/// </summary>
		public GreenplumCapabilities(GreenplumAdapter adapter)
			: base(adapter, new GreenplumMethodRegistrar(adapter).Build())
		{
		}

		/// <summary>
		/// Private to this class, so its registrations reach callers only through the capabilities
		/// object built in the constructor.
		/// </summary>
		private class GreenplumMethodRegistrar : PostgreSqlBaseMethodRegistrar
		{
			public GreenplumMethodRegistrar(PostgreSqlBaseAdapter adapter)
				: base(adapter)
			{
			}

			/// <summary>
			/// Each function here gets two unary overload groups: one led by Double that lists
			/// Double and Float, and one led by Decimal that lists Long, Int and Decimal.
			/// </summary>
			protected override void RegisterStatisticalFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
			{
				// Dbms provided functions
				base.RegisterStatisticalFunctions(section);

				// The description is formatted from the name passed to FormatInvariant, not from
				// the registered name. Stddev therefore shares the Stddev_samp text, and Variance
				// below shares the Var_samp text.
				section.Method("Stddev", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Stddev_samp"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Long, DataValueType.Int, DataValueType.Decimal);

				section.Method("Stddev_pop", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Stddev_pop"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Long, DataValueType.Int, DataValueType.Decimal);

				section.Method("Stddev_samp", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Stddev_samp"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Long, DataValueType.Int, DataValueType.Decimal);

				section.Method("Variance", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Var_samp"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Long, DataValueType.Int, DataValueType.Decimal);

				section.Method("Var_pop", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Var_pop"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Long, DataValueType.Int, DataValueType.Decimal);

				section.Method("Var_samp", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Var_samp"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Long, DataValueType.Int, DataValueType.Decimal);
			}

			protected override void RegisterMathFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
			{
				base.RegisterMathFunctions(section);

				// Cbrt is registered for Double only, while most functions below accept the whole
				// NumericTypes set.
				section.Method("Cbrt", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Cbrt")).UnaryFunctions(DataValueType.Double);
				section.Method("Ceiling", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Ceiling")).UnaryFunctions(DataValueType.NumericTypes);
				section.Method("Exp", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Exp")).UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
				section.Method("Floor", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Floor")).UnaryFunctions(DataValueType.NumericTypes);
				section.Method("Ln", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Ln")).UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
				// Log has a one-argument form and a two-argument form, both over NumericTypes and
				// led by Double.
				section.Method("Log", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Log")).UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes).BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
				section.Method("Power", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Power")).BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
				// Round and Trunc pair a unary NumericTypes form with a binary form whose second
				// argument is Int.
				section.Method("Round", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Round")).UnaryFunctions(DataValueType.NumericTypes).BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Int);
				section.Method("Sign", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Sign")).UnaryFunctions(DataValueType.NumericTypes);
				section.Method("Sqrt", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Sqrt")).UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
				section.Method("Trunc", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Trunc")).UnaryFunctions(DataValueType.NumericTypes).BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Int);

				// ATan, like Log, gets both a one-argument and a two-argument numeric form.
				section.Method("ATan", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "ATan")).UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes).BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes,DataValueType.NumericTypes);
			}

			/// <summary>
			/// All three time functions share one description resource instead of a text formatted
			/// per name. Each is registered with Int leading and TimeTypes as its argument set.
			/// </summary>
			protected override void RegisterDateAndTimeFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
			{
				base.RegisterDateAndTimeFunctions(section);

				// WeekOfMonth and Microsecond are rewritten into Date_part arithmetic by
				// GreenplumQueryFormatter when SQL is generated, while WeekOfYear falls through to
				// the base formatter.
				section.Method("WeekOfYear", null, Adapter.ResourceTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
				section.Method("WeekOfMonth", null, Adapter.ResourceTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
				section.Method("Microsecond", null, Adapter.ResourceTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			}

			protected override void RegisterTextFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
			{
				base.RegisterTextFunctions(section);

				section.Method("Ascii", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Ascii")).UnaryOverload(DataValueType.Int, DataValueType.String);
				// LPad and RPad each get a three-argument form that takes a fill string and a
				// two-argument form without one.
				section.Method("LPad", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "LPad"))
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String)
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
				section.Method("RPad", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "RPad"))
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String)
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
				// Substr has one form with a single Int argument and one with two Int arguments.
				section.Method("Substr", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Substr"))
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int)
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);
			}
		}
	}
}
