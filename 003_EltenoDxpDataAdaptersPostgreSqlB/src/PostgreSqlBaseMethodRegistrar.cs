/*
 * Builds the catalog of functions and operators the adapter offers to queries. Build creates a
 * fresh DataAdapterMethodRegistrar, runs RegisterMethodsCore, and returns the registry that the
 * registrar produces. RegisterMethodsCore opens seven sections in a fixed order and fills each one
 * through its own virtual hook, so a subclass can replace or extend a single group without
 * touching the others. Every description is built by filling a format string taken from the
 * adapter with the method name, so the adapter must expose those resource strings before Build is
 * called.
 */
using System;
using System.Linq;
using System.Resources;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
	/// <summary>
	/// Abstract, so a concrete subclass has to be created to get a registry. Each registration hook
	/// reads this.Adapter, which is set once in the constructor.
	/// </summary>
	internal abstract class PostgreSqlBaseMethodRegistrar
	{
		/// <summary>
		/// Computed once, when the type is initialized: every value in DataValueType.AllTypes
		/// except Binary. Min, Max, First and Last use it, so those aggregations are never
		/// registered for binary input.
		/// </summary>
		protected static readonly DataValueType[] AllTypesExceptBinary = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray();

		/// <summary>Initializes a new instance of <see cref="PostgreSqlBaseMethodRegistrar"/>.</summary>
		/// <param name="adapter">The adapter.</param>
		protected PostgreSqlBaseMethodRegistrar(PostgreSqlBaseAdapter adapter)
		{
			// Stored for later use by every hook, for its description format strings, and passed
			// to the PostgreSqlMethods.Concat helper.
			this.Adapter = adapter;
		}


		/// <summary>Gets the adapter.</summary>
		/// <value>The adapter.</value>
		protected PostgreSqlBaseAdapter Adapter { get; }

		/// <summary>Creates a new method registry instance.</summary>
		public DataAdapterMethodRegistry Build()
		{
			// A new registrar is made on each call, so repeated Build calls produce independent
			// registries and share no registration state.
			var registrar = new DataAdapterMethodRegistrar();
			// All registration goes through this virtual hook, so an override decides the full
			// contents of the registry; the registrar is only turned into a registry after it
			// returns.
			RegisterMethodsCore(registrar);
			return registrar.Build();
		}

		/// <summary>Registers the methods in this registry.</summary>
		/// <param name="methodRegistrar">The data adapter method registrar.</param>
		protected virtual void RegisterMethodsCore(DataAdapterMethodRegistrar methodRegistrar)
		{
			// Only the statistical section uses the Aggregation category; every later section is
			// registered as Column. The same local variable is reused for each section.
			var section = methodRegistrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
			this.RegisterStatisticalFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);
			this.RegisterMathFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
			this.RegisterConversionFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.BinningFunctions, DataAdapterMethodCategory.Column);
			this.RegisterBinningFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
			this.RegisterTextFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);
			this.RegisterDateAndTimeFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
			this.RegisterOperators(section);
		}

		/// <summary>Registers the statistical functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterStatisticalFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// Overloads are written as result type first, then input types. An Int sum yields
			// Long, a Long sum yields Decimal, Double and Float sums yield Double, and a Decimal
			// sum stays Decimal. For example, summing an Int column gives a Long result.
			section.Method("Sum", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Sum"))
					.UnaryOverload(DataValueType.Long, DataValueType.Int)
					.UnaryOverload(DataValueType.Decimal, DataValueType.Long)
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryFunction(DataValueType.Decimal);

			// Long and Int averages return Decimal and Double and Float averages return Double,
			// while UnaryFunction(Decimal) keeps Decimal in and out.
			section.Method("Avg", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Avg"))
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Long, DataValueType.Int)
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryFunction(DataValueType.Decimal);

			// Min, Max, First and Last each return the same type they take, for every non-binary
			// type.
			section.Method("Min", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Min"))
					.UnaryFunctions(AllTypesExceptBinary);

			section.Method("Max", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Max"))
					.UnaryFunctions(AllTypesExceptBinary);

			section.Method("First", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "First"))
					.UnaryFunctions(AllTypesExceptBinary);

			section.Method("Last", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Last"))
					.UnaryFunctions(AllTypesExceptBinary);

			// Two forms are registered: a one-argument count over any type, and a zero-argument
			// overload that returns Long. Both return Long.
			section.Method("Count", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Count"))
					.UnaryOverloads(DataValueType.Long, DataValueType.AllTypes)
					.Overload(DataValueType.Long);

			// Unlike Count, no zero-argument form is registered here, so UniqueCount always needs
			// an argument.
			section.Method("UniqueCount", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "UniqueCount"))
					.UnaryOverloads(DataValueType.Long, DataValueType.AllTypes);
		}

		/// <summary>Registers the mathematical functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterMathFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// The angle and trigonometric functions below accept any numeric type and always
			// return Double, whereas Abs keeps the numeric input type.
			section.Method("Degrees", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Degrees"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Abs", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Abs"))
				.UnaryFunctions(DataValueType.NumericTypes);

			// Mod is registered only for Int, Long and Decimal, each with both operands and the
			// result of the same type. A Double or Float argument has no matching overload.
			section.Method("Mod", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Mod"))
				.BinaryOverload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
				.BinaryOverload(DataValueType.Long, DataValueType.Long, DataValueType.Long)
				.BinaryOverload(DataValueType.Decimal, DataValueType.Decimal, DataValueType.Decimal);

			// Pi and Random take no arguments and return Double.
			section.Method("Pi", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Pi"))
				.Overload(DataValueType.Double);

			section.Method("Radians", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Radians"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Random", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Random"))
				.Overload(DataValueType.Double);

			section.Method("ACos", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "ACos"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("ASin", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "ASin"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Cos", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Cos"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Cot", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Cot"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Sin", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Sin"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Tan", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Tan"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
		}

		/// <summary>Registers the conversion functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterConversionFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// SN uses its own description format rather than the general function format.
			// BinaryFunctions over all types registers two arguments of one type that return that
			// same type.
			section.Method("SN", null, Strings.FormatInvariant(this.Adapter.ResourceSNFunctionDescription, "SN"))
				.BinaryFunctions(DataValueType.AllTypes);
		}

		/// <summary>Registers the binning functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterBinningFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// Binning is offered only for numeric types, through the registrar's built-in binning
			// helper.
			section.BinningFunctions(DataValueType.NumericTypes);
		}

		/// <summary>Registers the text functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterTextFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// Concat is registered through the shared PostgreSqlMethods helper, which receives the
			// description format. The same helper registers the concatenation operator in
			// RegisterOperators.
			PostgreSqlMethods.Concat.RegisterMethod(section, this.Adapter.ResourceFunctionDescription);

			section.Method("Initcap", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Initcap"))
				.UnaryFunction(DataValueType.String);

			section.Method("Length", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Length"))
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			section.Method("Lower", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Lower"))
				.UnaryFunction(DataValueType.String);

			// Two-argument form is (String, Int). The three-argument form adds a String fill
			// argument. Both return String; Rpad below uses the same pair of shapes.
			section.Method("Lpad", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Lpad"))
				.BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);

			// Registered with both a one-argument and a two-argument string form; Rtrim and Trim
			// follow the same pattern.
			section.Method("LTrim", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "LTrim"))
				.UnaryFunction(DataValueType.String)
				.BinaryFunction(DataValueType.String);

			section.Method("Md5", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Md5"))
				.UnaryFunction(DataValueType.String);

			section.Method("Rtrim", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Rtrim"))
				.UnaryFunction(DataValueType.String)
				.BinaryFunction(DataValueType.String);

			section.Method("Rpad", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Rpad"))
				.BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);

			// Repeat takes a String and an Int count and returns String. Replace below takes three
			// strings and returns String.
			section.Method("Repeat", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Repeat"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

			section.Method("Replace", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Replace"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

			// Returns an Int position for two String arguments.
			section.Method("Strpos", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Strpos"))
				.BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

			section.Method("Trim", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Trim"))
				.UnaryFunction(DataValueType.String)
				.BinaryFunction(DataValueType.String);

			section.Method("Upper", null, Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Upper"))
				.UnaryFunction(DataValueType.String);
		}

		/// <summary>Registers the date and time functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterDateAndTimeFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// Every date and time part below accepts any of DataValueType.TimeTypes and returns
			// Int, and they all use the time function description format instead of the general
			// one.
			section.Method("Year", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Year"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Quarter", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Quarter"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Month", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Month"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Week", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Week"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Day", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Day"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("DayOfMonth", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "DayOfMonth"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("DayOfYear", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "DayOfYear"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("DayOfWeek", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "DayOfWeek"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Hour", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Hour"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Minute", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Minute"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Second", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Second"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Millisecond", null, Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Millisecond"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
		}

		/// <summary>Registers the operators.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterOperators(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// Standard arithmetic operators are registered for all numeric types in one call, with
			// the adapter's operator description.
			section.ArithmeticOperators(DataValueType.NumericTypes, Strings.FormatInvariant(this.Adapter.ResourceOperatorDescription));

			// The % operator is limited to Int, Long and Decimal, the same types as Mod. It uses
			// the operator description as it stands, without formatting.
			section.Method("%", null, this.Adapter.ResourceOperatorDescription)
				.BinaryFunctions(DataValueType.Int, DataValueType.Long, DataValueType.Decimal);

			// Adds the concatenation operator through the same helper that registered the Concat
			// function.
			PostgreSqlMethods.Concat.RegisterOperator(section);
		}
	}
}
