using System;
using System.Linq;
using System.Resources;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
	/// <summary>
	/// Builds the registry of SQL functions and operators that can run in the database. Subclasses
	/// override a section's Register method to add or change entries for their dialect.
	/// </summary>
	internal abstract class PostgreSqlBaseMethodRegistrar
	{
		/// <summary>
		/// Computed once per process. Binary is left out because min, max, first and last are
		/// offered only for types that can be compared.
		/// </summary>
		protected static readonly DataValueType[] AllTypesExceptBinary = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray();

		/// <summary>Initializes a new instance of <see cref="PostgreSqlBaseMethodRegistrar"/>.</summary>
		/// <param name="adapter">The adapter.</param>
		protected PostgreSqlBaseMethodRegistrar(PostgreSqlBaseAdapter adapter)
		{
			this.Adapter = adapter;
		}


		/// <summary>Gets the adapter.</summary>
		/// <value>The adapter.</value>
		protected PostgreSqlBaseAdapter Adapter { get; }

		/// <summary>Creates a new method registry instance.</summary>
		public DataAdapterMethodRegistry Build()
		{
			// A fresh registrar per call, so each Build returns an independent registry.
			var registrar = new DataAdapterMethodRegistrar();
			// Sections are all registered before Build runs. Overrides should add through the
			// registrar passed in rather than create their own.
			RegisterMethodsCore(registrar);
			return registrar.Build();
		}

		/// <summary>Registers the methods in this registry.</summary>
		/// <param name="methodRegistrar">The data adapter method registrar.</param>
		protected virtual void RegisterMethodsCore(DataAdapterMethodRegistrar methodRegistrar)
		{
			// Aggregations go in their own category; every other section is scalar computation.
			var section = methodRegistrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
			this.RegisterStatisticalFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.ScalarComputation);
			this.RegisterMathFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.ScalarComputation);
			this.RegisterConversionFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.BinningFunctions, DataAdapterMethodCategory.ScalarComputation);
			this.RegisterBinningFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.ScalarComputation);
			this.RegisterTextFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.ScalarComputation);
			this.RegisterDateAndTimeFunctions(section);

			section = methodRegistrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.ScalarComputation);
			this.RegisterOperators(section);
		}

		/// <summary>Registers the statistical functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterStatisticalFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// Result types widen with the input: an Int sum gives Long, a Long sum gives Decimal,
			// and Float or Double sums give Double. Decimal stays Decimal.
			section.Method("Sum", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Sum"), isAggregatingMethod: true)
					.UnaryOverload(DataValueType.Long, DataValueType.Int)
					.UnaryOverload(DataValueType.Decimal, DataValueType.Long)
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryFunction(DataValueType.Decimal);

			// Integer averages return Decimal, so averaging the Int values 1 and 2 yields 1.5
			// rather than a truncated 1.
			section.Method("Avg", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Avg"), isAggregatingMethod: true)
					.UnaryOverloads(DataValueType.Decimal, DataValueType.Long, DataValueType.Int)
					.UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
					.UnaryFunction(DataValueType.Decimal);

			section.Method("Min", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Min"), isAggregatingMethod: true)
					.UnaryFunctions(AllTypesExceptBinary);

			section.Method("Max", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Max"), isAggregatingMethod: true)
					.UnaryFunctions(AllTypesExceptBinary);

			section.Method("First", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "First"), isAggregatingMethod: true)
					.UnaryFunctions(AllTypesExceptBinary);

			section.Method("Last", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Last"), isAggregatingMethod: true)
					.UnaryFunctions(AllTypesExceptBinary);

			// Count takes a value of any type, including Binary, and also has an argument-free
			// overload; both return Long.
			section.Method("Count", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Count"), isAggregatingMethod: true)
					.UnaryOverloads(DataValueType.Long, DataValueType.AllTypes)
					.Overload(DataValueType.Long);

			section.Method("UniqueCount", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "UniqueCount"), isAggregatingMethod: true)
					.UnaryOverloads(DataValueType.Long, DataValueType.AllTypes);
		}

		/// <summary>Registers the mathematical functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterMathFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// Trigonometric and angle functions accept any numeric input and always return Double.
			section.Method("Degrees", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Degrees"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Abs", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Abs"))
				.UnaryFunctions(DataValueType.NumericTypes);

			// Mod has overloads only where both operands and the result share the same Int, Long
			// or Decimal type, so mixed or floating-point operands get no match.
			section.Method("Mod", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Mod"))
				.BinaryOverload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
				.BinaryOverload(DataValueType.Long, DataValueType.Long, DataValueType.Long)
				.BinaryOverload(DataValueType.Decimal, DataValueType.Decimal, DataValueType.Decimal);

			// Pi and Random take no arguments.
			section.Method("Pi", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Pi"))
				.Overload(DataValueType.Double);

			section.Method("Radians", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Radians"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Random", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Random"))
				.Overload(DataValueType.Double);

			section.Method("ACos", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "ACos"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("ASin", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "ASin"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Cos", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Cos"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Cot", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Cot"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Sin", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Sin"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			section.Method("Tan", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Tan"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
		}

		/// <summary>Registers the conversion functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterConversionFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// SN uses its own description resource and a two-argument form for every value type.
			section.Method("SN", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceSNFunctionDescription, "SN"))
				.BinaryFunctions(DataValueType.AllTypes);
		}

		/// <summary>Registers the binning functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterBinningFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			section.BinningFunctions(DataValueType.NumericTypes);
		}

		/// <summary>Registers the text functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterTextFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// Concat registers through a shared helper, which also provides the operator form in
			// RegisterOperators.
			PostgreSqlMethods.Concat.RegisterMethod(section, this.Adapter.ResourceFunctionDescription);

			section.Method("Initcap", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Initcap"))
				.UnaryFunction(DataValueType.String);

			section.Method("Length", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Length"))
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			section.Method("Lower", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Lower"))
				.UnaryFunction(DataValueType.String);

			// The pad functions take a text and a length, with an optional fill text as the third
			// argument.
			section.Method("Lpad", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Lpad"))
				.BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);

			// The trim functions accept an optional second text argument.
			section.Method("LTrim", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "LTrim"))
				.UnaryFunction(DataValueType.String)
				.BinaryFunction(DataValueType.String);

			section.Method("Md5", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Md5"))
				.UnaryFunction(DataValueType.String);

			section.Method("Rtrim", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Rtrim"))
				.UnaryFunction(DataValueType.String)
				.BinaryFunction(DataValueType.String);

			section.Method("Rpad", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Rpad"))
				.BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);

			section.Method("Repeat", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Repeat"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

			section.Method("Replace", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Replace"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

			section.Method("Strpos", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Strpos"))
				.BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

			section.Method("Trim", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Trim"))
				.UnaryFunction(DataValueType.String)
				.BinaryFunction(DataValueType.String);

			section.Method("Upper", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceFunctionDescription, "Upper"))
				.UnaryFunction(DataValueType.String);
		}

		/// <summary>Registers the date and time functions.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterDateAndTimeFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// Date and time parts all take any time type and return Int.
			section.Method("Year", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Year"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Quarter", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Quarter"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Month", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Month"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Week", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Week"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Day", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Day"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("DayOfMonth", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "DayOfMonth"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("DayOfYear", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "DayOfYear"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("DayOfWeek", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "DayOfWeek"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Hour", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Hour"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Minute", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Minute"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Second", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Second"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			section.Method("Millisecond", resourceDescription: Strings.FormatInvariant(this.Adapter.ResourceTimeFunctionDescription, "Millisecond"))
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
		}

		/// <summary>Registers the operators.</summary>
		/// <param name="section">The current section.</param>
		protected virtual void RegisterOperators(DataAdapterMethodRegistrar.SectionRegistrar section)
		{
			// Arithmetic operators cover every numeric type, but the % operator below is limited
			// to Int, Long and Decimal.
			section.ArithmeticOperators(DataValueType.NumericTypes, Strings.FormatInvariant(this.Adapter.ResourceOperatorDescription));

			section.Method("%", resourceDescription: this.Adapter.ResourceOperatorDescription)
				.BinaryFunctions(DataValueType.Int, DataValueType.Long, DataValueType.Decimal);

			PostgreSqlMethods.Concat.RegisterOperator(section);
		}
	}
}
