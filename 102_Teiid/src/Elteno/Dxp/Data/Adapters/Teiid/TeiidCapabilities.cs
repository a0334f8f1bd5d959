/*
 * Describes what a Teiid data source can do for the query layer by starting from the
 * PostgreSQL-base capability set and narrowing it. The constructor builds a method list with a
 * nested registrar and hands it to the base class, so the functions and operators offered are the
 * ones registered below. Query capability flags are read from the base and two are switched off;
 * custom queries are reported as supported and aggregations inside calculated columns as not. Each
 * register method fills one section, and each Method call chains overloads whose first type is the
 * result and whose remaining types are arguments.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Teiid.Properties;

namespace Elteno.Dxp.Data.Adapters.Teiid
{
	internal class TeiidCapabilities : PostgreSqlBaseCapabilities
	{
		/// <summary>
		/// The registrar is created and built while the base constructor arguments are evaluated,
		/// so it can rely only on the adapter passed here and not on any state of this instance.
		/// Whatever Build returns is the complete method set the base class receives.
		/// </summary>
		public TeiidCapabilities(TeiidAdapter adapter) :
			base(adapter, new TeiidMethodRegistrar(adapter).Build())
		{
		}

		#region Capabilities

		protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			// Starts from the PostgreSQL-base query capabilities, so every flag not set below
			// keeps the value the base reports. Only binning and tuples differ for Teiid, and the
			// mutable form is turned back into an immutable one before it leaves the method.
			MutableSqlQueryCapabilities capabilities = base.GetSqlQueryCapabilitiesCore().AsMutable();

			capabilities.SupportsBinning = false;
			capabilities.SupportsTuples = false;

			return capabilities.AsImmutable();
		}

		/// <summary>
		/// Indicates whether the data source supports custom queries.
		/// </summary>
		protected override bool? GetSupportsCustomQueriesCore()
		{
			return true;
		}

		/// <summary>
		/// Returns a definite false rather than null, so aggregate functions are reported as not
		/// allowed inside calculated columns for this source.
		/// </summary>
		protected override bool? GetSupportsAggregationsInCalculatedColumnsCore()
		{
			return false;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Supplies the Teiid function and operator catalogue. Each Register override below
		/// replaces the base list for its section instead of adding to it, since none of them calls
		/// the base implementation.
		/// </summary>
		private class TeiidMethodRegistrar : PostgreSqlBaseMethodRegistrar
		{
			public TeiidMethodRegistrar(PostgreSqlBaseAdapter adapter) :
				base(adapter)
			{
			}

			/// <summary>
			/// Does not call the base implementation, so only the functions and operators
			/// registered here are offered for this server. Statistical functions go into a
			/// Aggregation section and every other section is Column. Moving a method to another
			/// section changes whether it is treated as an aggregate.
			/// </summary>
			protected override void RegisterMethodsCore(DataAdapterMethodRegistrar methodRegistrar)
			{
				// One local is reused for each section; a section's registrations must happen
				// before the next Section call reassigns it.
				DataAdapterMethodRegistrar.SectionRegistrar section;

				// Only this section uses the Aggregation category, so the functions registered in
				// RegisterStatisticalFunctions are the only aggregates offered for Teiid.
				section = methodRegistrar.Section(DataAdapterMethodSections.StatisticalFunctions,
				    DataAdapterMethodCategory.Aggregation);
				RegisterStatisticalFunctions(section);

				section = methodRegistrar.Section(DataAdapterMethodSections.MathFunctions,
				    DataAdapterMethodCategory.Column);
				RegisterMathFunctions(section);

				section = methodRegistrar.Section(DataAdapterMethodSections.TextFunctions,
				    DataAdapterMethodCategory.Column);
				RegisterTextFunctions(section);

				section = methodRegistrar.Section(DataAdapterMethodSections.DateAndTimeFunctions,
				    DataAdapterMethodCategory.Column);
				RegisterDateAndTimeFunctions(section);

				// Operators are registered last and, like the function sections, as Column
				// methods.
				section = methodRegistrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
				RegisterOperators(section);
			}

			protected override void RegisterStatisticalFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
			{
				// Each description is the Teiid resource template with the method name filled in
				// by an invariant-culture format. Sum widens its result by input type: an Int
				// column sums to Long and a Long column to Decimal, while Double and Float give
				// Double and Decimal stays Decimal. For example, summing an Int column of
				// 2,000,000,000 and 2,000,000,000 is typed Long, which holds 4,000,000,000.
				section.Method("Sum", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Sum"))
					.UnaryOverload(DataValueType.Long, DataValueType.Int)
					.UnaryOverload(DataValueType.Decimal, DataValueType.Long)
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryFunction(DataValueType.Decimal);
				// Avg maps the integer types Long and Int to Decimal, so an average of the Ints 1
				// and 2 is typed Decimal and can hold 1.5. Double and Float give Double, and
				// Decimal keeps Decimal.
				section.Method("Avg", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Avg"))
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Long, DataValueType.Int)
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryFunction(DataValueType.Decimal);
				// Min and Max return the type of their argument for every type in the base set
				// AllTypesExceptBinary, so binary columns get neither function.
				section.Method("Min", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Min"))
					.UnaryFunctions(AllTypesExceptBinary);
				section.Method("Max", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Max"))
					.UnaryFunctions(AllTypesExceptBinary);
				// Count returns Long for an argument of any type and also has a form with no
				// argument at all. UniqueCount below has only the one-argument form.
				section.Method("Count", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Count"))
					.UnaryOverloads(DataValueType.Long, DataValueType.AllTypes)
					.Overload(DataValueType.Long);
				section.Method("UniqueCount", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "UniqueCount"))
					.UnaryOverloads(DataValueType.Long, DataValueType.AllTypes);
				// The four deviation and variance functions share one shape: Long and Double
				// arguments give Double, and Decimal gives Decimal. Int and Float have no overload
				// of their own here.
				section.Method("Stddev_pop", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Stddev_pop"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
				section.Method("Stddev_samp", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Stddev_samp"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
				section.Method("Var_pop", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Var_pop"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
				section.Method("Var_samp", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Var_samp"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
			}

			protected override void RegisterMathFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
			{
				// Degrees, Radians and the trigonometric functions take any type in NumericTypes
				// and always return Double.
				section.Method("Degrees", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Degrees"))
					.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
				// Abs returns the same numeric type it is given.
				section.Method("Abs", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Abs"))
					.UnaryFunctions(DataValueType.NumericTypes);
				// Mod is registered only for matching pairs of Int, Long or Decimal, each
				// returning its input type; no floating-point form is offered.
				section.Method("Mod", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Mod"))
					.BinaryOverload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
					.BinaryOverload(DataValueType.Long, DataValueType.Long, DataValueType.Long)
					.BinaryOverload(DataValueType.Decimal, DataValueType.Decimal, DataValueType.Decimal);
				// Pi takes no argument and returns Double.
				section.Method("Pi", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Pi"))
					.Overload(DataValueType.Double);
				section.Method("Radians", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Radians"))
					.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
				// Rand has a form with no argument and a form with one Int argument, both
				// returning Double.
				section.Method("Rand", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Rand"))
					.Overload(DataValueType.Double)
					.Overload(DataValueType.Double, DataValueType.Int);

				section.Method("ACos", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "ACos"))
					.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
				section.Method("ASin", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "ASin"))
					.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
				section.Method("Cos", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Cos"))
					.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
				section.Method("Cot", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Cot"))
					.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
				section.Method("Sin", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Sin"))
					.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
				section.Method("Tan", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Tan"))
					.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

				// Ceiling, Exp, Floor, Log10, Sign and Sqrt follow one pattern: Long and Double
				// give Double, and Decimal gives Decimal. So Floor over a Long column is typed
				// Double, not Long.
				section.Method("Ceiling", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Ceiling"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
				section.Method("Exp", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Exp"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
				section.Method("Floor", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Floor"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
				section.Method("Log10", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Log10"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
				// Log adds a two-argument form on top of the one-argument ones; any pair of
				// numeric types gives a Decimal result.
				section.Method("Log", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Log"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal)
					.BinaryOverloads(DataValueType.Decimal, DataValueType.NumericTypes, DataValueType.NumericTypes);

				// The result type of Power follows its first argument: a Double, Decimal or Int
				// first argument may be combined with any numeric second argument and gives back
				// that first type. For example, an Int raised to a Double is typed Int here.
				section.Method("Power", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Power"))
					.BinaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.NumericTypes)
					.BinaryOverloads(DataValueType.Decimal, DataValueType.Decimal, DataValueType.NumericTypes)
					.BinaryOverloads(DataValueType.Int, DataValueType.Int, DataValueType.NumericTypes);
				// Round always takes an Int second argument, and its result matches the type of
				// the first argument: Double, Decimal or Int.
				section.Method("Round", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Round"))
					.Overload(DataValueType.Double, DataValueType.Double, DataValueType.Int)
					.Overload(DataValueType.Decimal, DataValueType.Decimal, DataValueType.Int)
					.Overload(DataValueType.Int, DataValueType.Int, DataValueType.Int);
				section.Method("Sign", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Sign"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
				section.Method("Sqrt", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Sqrt"))
					.UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
				section.Method("ATan", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "ATan"))
					.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
				// ATan2 takes two numeric arguments and returns Double.
				section.Method("ATan2", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "ATan2"))
					.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			}

			protected override void RegisterTextFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
			{
				// Concat and Concat2 are registered with the same signature, two Strings giving a
				// String.
				section.Method("Concat", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Concat"))
					.BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.String);
				section.Method("Concat2", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Concat2"))
					.BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.String);
				section.Method("Initcap", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Initcap"))
					.UnaryFunction(DataValueType.String);
				section.Method("Length", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Length"))
					.UnaryOverload(DataValueType.Int, DataValueType.String);
				section.Method("Lcase", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Lcase"))
					.UnaryFunction(DataValueType.String);
				// Lpad and Rpad have a two-argument form with a String and an Int, and a
				// three-argument form that adds a String after the Int.
				section.Method("Lpad", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Lpad"))
					.BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int)
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
				// Ltrim and Rtrim each have a one-argument and a two-argument form, with every
				// argument and the result a String. Trim below has only the one-argument form.
				section.Method("Ltrim", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Ltrim"))
					.UnaryFunction(DataValueType.String)
					.BinaryFunction(DataValueType.String);
				section.Method("Rtrim", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Rtrim"))
					.UnaryFunction(DataValueType.String)
					.BinaryFunction(DataValueType.String);
				section.Method("Rpad", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Rpad"))
					.BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int)
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
				section.Method("Repeat", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Repeat"))
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
				section.Method("Replace", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Replace"))
					.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);
				section.Method("Trim", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Trim"))
					.UnaryFunction(DataValueType.String);
				section.Method("Ucase", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Ucase"))
					.UnaryFunction(DataValueType.String);
				section.Method("Ascii", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Ascii"))
					.UnaryOverload(DataValueType.Int, DataValueType.String);
				// Chr is the reverse shape of Ascii above: it takes an Int and returns a String.
				section.Method("Chr", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Chr"))
					.UnaryOverloads(DataValueType.String, DataValueType.Int);
				section.Method("Left", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Left"))
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
				section.Method("Right", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Right"))
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
				// Substring takes a String followed by either one or two Int arguments.
				section.Method("Substring", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Substring"))
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int)
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);
				section.Method("Translate", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Translate"))
					.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);
				// EndsWith is the only text function here that returns Bool.
				section.Method("EndsWith", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "EndsWith"))
					.Overload(DataValueType.Bool, DataValueType.String, DataValueType.String);
				// Insert has a single five-type signature: a String result from a String, two Ints
				// and a String, in that order.
				section.Method("Insert", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Insert"))
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int, DataValueType.String);
				// Locate returns Int from two Strings, with an optional third Int argument in its
				// second form.
				section.Method("Locate", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Locate"))
					.Overload(DataValueType.Int, DataValueType.String, DataValueType.String)
					.Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int);
				section.Method("Space", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Space"))
					.Overload(DataValueType.String, DataValueType.Int);
				section.Method("Unescape", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Unescape"))
					.UnaryFunction(DataValueType.String);
			}

			protected override void RegisterDateAndTimeFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
			{
				//Date Functions  --------------------
				section.Method("Year", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Year"))
					.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
				section.Method("Quarter", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Quarter"))
					.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
				section.Method("Month", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Month"))
					.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
				section.Method("Week", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Week"))
					.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
				section.Method("DayOfMonth", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "DayOfMonth"))
					.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
				section.Method("DayOfYear", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "DayOfYear"))
					.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
				section.Method("DayOfWeek", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "DayOfWeek"))
					.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
				section.Method("Hour", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Hour"))
					.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
				section.Method("Minute", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Minute"))
					.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
				section.Method("Second", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "Second"))
					.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

				// CurDate and CurTime take no arguments, returning Date and Time respectively.
				section.Method("CurDate", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "CurDate"))
					.Overload(DataValueType.Date);
				section.Method("CurTime", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "CurTime"))
					.Overload(DataValueType.Time);
				// DayName and MonthName accept any TimeTypes value and return a String.
				section.Method("DayName", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "DayName"))
					.UnaryOverloads(DataValueType.String, DataValueType.TimeTypes);
				// Each of the three format functions accepts one specific value type, Date, Time
				// or DateTime, plus a String argument, and returns a String.
				section.Method("FormatDate", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "FormatDate"))
					.Overload(DataValueType.String, DataValueType.Date, DataValueType.String);
				section.Method("FormatTime", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "FormatTime"))
					.Overload(DataValueType.String, DataValueType.Time, DataValueType.String);
				section.Method("FormatTimestamp", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "FormatTimestamp"))
					.Overload(DataValueType.String, DataValueType.DateTime, DataValueType.String);
				// ModifyTimeZone keeps a DateTime result and takes either one or two String
				// arguments after the DateTime.
				section.Method("ModifyTimeZone", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "ModifyTimeZone"))
					.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String)
					.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String, DataValueType.String);
				section.Method("MonthName", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "MonthName"))
					.UnaryOverloads(DataValueType.String, DataValueType.TimeTypes);
				// The three parse functions mirror the format functions: two Strings in, and a
				// Date, Time or DateTime out.
				section.Method("ParseDate", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "ParseDate"))
					.Overload(DataValueType.Date, DataValueType.String, DataValueType.String);
				section.Method("ParseTime", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "ParseTime"))
					.Overload(DataValueType.Time, DataValueType.String, DataValueType.String);
				section.Method("ParseTimestamp", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "ParseTimestamp"))
					.Overload(DataValueType.DateTime, DataValueType.String, DataValueType.String);
				// TimestampCreate joins a Date and a Time argument into a DateTime.
				section.Method("TimestampCreate", null, Strings.FormatInvariant(Resources.TeiidFunctionDescription, "TimestampCreate"))
					.Overload(DataValueType.DateTime, DataValueType.Date, DataValueType.Time);
			}

			protected override void RegisterOperators(DataAdapterMethodRegistrar.SectionRegistrar section)
			{
				// The arithmetic operators are registered over NumericTypes with one shared
				// description; the description resource is passed through FormatInvariant without
				// any values to insert.
				section.ArithmeticOperators(DataValueType.NumericTypes, Strings.FormatInvariant(Resources.TeiidOperatorDescription));
			}
		}

		#endregion
	}
}
