/*
 * Registers the binning data methods. Each nested class describes one method signature, built on
 * NcfeMethodBase from a fixed name, a result type and a list of argument calculation types. Each
 * class's static AddMethods appends one instance per accepted input type to a caller-supplied
 * list, and AddAllMethods calls those registrars in a fixed order. The four schemes differ in the
 * input types they accept: even distribution and specific limits take every available type except
 * Boolean and Binary, even intervals take nine listed types, and standard deviation takes Real and
 * Currency.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Visuals
{
	using static Elteno.Dxp.Data.Computations.CalculationType;

	[DoNotUseOutsideAssembly]
	internal static class BinByHierarchyMethods
	{
		/// <summary>
		/// Appends overloads from twenty registrars, in the order listed. Nothing is cleared or
		/// checked for duplicates, so passing a list that already holds these entries repeats them.
		/// With N available types besides Boolean and Binary, the even-distribution and
		/// specific-limits groups add 4N entries each. The even-intervals group adds 4×9 + 18 + 9 =
		/// 63, and the standard-deviation group adds 5×2 = 10.
		/// </summary>
		public static void AddAllMethods(List<DataMethod> dataMethods)
		{
			// Even-distribution group: every signature takes the value column followed by a Real
			// argument.
			BinByEvenDistributionHierarchyBinLowerLimit.AddMethods(dataMethods);
			BinByEvenDistributionHierarchyBinUpperLimit.AddMethods(dataMethods);
			BinByEvenDistributionHierarchyBinIndex.AddMethods(dataMethods);
			BinByEvenDistributionHierarchyBinName.AddMethods(dataMethods);
			// Even-intervals group: same (input, Real) shape for the hierarchy methods, plus a
			// name-list method and an index-to-name method with their own argument lists.
			BinByEvenIntervalsHierarchyBinLowerLimit.AddMethods(dataMethods);
			BinByEvenIntervalsHierarchyBinUpperLimit.AddMethods(dataMethods);
			BinByEvenIntervalsHierarchyBinIndex.AddMethods(dataMethods);
			BinByEvenIntervalsHierarchyBinName.AddMethods(dataMethods);
			BinByEvenIntervalsBinNameList.AddMethods(dataMethods);
			BinByEvenIntervalsBinIndexToBinName.AddMethods(dataMethods);
			// Specific-limits group: the second argument uses the input type's
			// MultipleArgumentsCalculationType instead of Real.
			BinBySpecificLimitsHierarchyBinLowerLimit.AddMethods(dataMethods);
			BinBySpecificLimitsHierarchyBinUpperLimit.AddMethods(dataMethods);
			BinBySpecificLimitsHierarchyBinIndex.AddMethods(dataMethods);
			BinBySpecificLimitsHierarchyBinName.AddMethods(dataMethods);
			BinBySpecificLimitsBinNameList.AddMethods(dataMethods);
			// Standard-deviation group: three arguments, registered for Real and Currency only.
			BinByStdDevHierarchyBinLowerLimit.AddMethods(dataMethods);
			BinByStdDevHierarchyBinUpperLimit.AddMethods(dataMethods);
			BinByStdDevHierarchyBinIndex.AddMethods(dataMethods);
			BinByStdDevHierarchyBinName.AddMethods(dataMethods);
			BinByStdDevBinNameList.AddMethods(dataMethods);
		}

		/// <summary>
		/// Integer result for an input of inputType plus a Real argument; one instance exists per
		/// accepted input type, all sharing the same Name.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByEvenDistributionHierarchyBinIndex : NcfeMethodBase
		{
			/// <summary>
			/// Used only to build QueryOperatorName; the base constructor gets the type separately
			/// through the argument list.
			/// </summary>
			private readonly DataType inputType;

			public BinByEvenDistributionHierarchyBinIndex(DataType inputType) : base("BinByEvenDistribution_Hierarchy_BinIndex", DataType.Integer, Columns(inputType, DataType.Real))
			{
				this.inputType = inputType;
			}

			/// <summary>
			/// Every signature in this file returns false here; keep new binning overloads
			/// consistent with that.
			/// </summary>
			public override bool RowBased => false;

			/// <summary>
			/// Joins Name, the input type's name and Real's name with '$'. For Integer input this
			/// yields "BinByEvenDistribution_Hierarchy_BinIndex$" + DataType.Integer.Name + "$" +
			/// DataType.Real.Name, which is what tells the per-type instances apart.
			/// </summary>
			internal override string QueryOperatorName => Name + "$" + inputType.Name + "$" + DataType.Real.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				// Filters DataType.AvailableDataTypes, skipping only Boolean and Binary, so a type
				// added to that collection is registered here without further changes.
				foreach (var inputType in DataType.AvailableDataTypes)
					if (inputType != DataType.Boolean && inputType != DataType.Binary)
						dataMethods.Add(new BinByEvenDistributionHierarchyBinIndex(inputType));
			}
		}

		/// <summary>
		/// The result type passed to the base is inputType itself, so the lower limit comes back in
		/// the same type as the value being binned.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByEvenDistributionHierarchyBinLowerLimit : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByEvenDistributionHierarchyBinLowerLimit(DataType inputType) : base("BinByEvenDistribution_Hierarchy_BinLowerLimit", inputType, Columns(inputType, DataType.Real))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name + "$" + DataType.Real.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				// Same filter as the other even-distribution registrars; the four must stay in
				// step so each accepted type has all four signatures.
				foreach (var inputType in DataType.AvailableDataTypes)
					if (inputType != DataType.Boolean && inputType != DataType.Binary)
						dataMethods.Add(new BinByEvenDistributionHierarchyBinLowerLimit(inputType));
			}
		}

		/// <summary>
		/// String result with the same (input, Real) arguments as the bin index and limit
		/// signatures.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByEvenDistributionHierarchyBinName : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByEvenDistributionHierarchyBinName(DataType inputType) : base("BinByEvenDistribution_Hierarchy_BinName", DataType.String, Columns(inputType, DataType.Real))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name + "$" + DataType.Real.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				foreach (var inputType in DataType.AvailableDataTypes)
					if (inputType != DataType.Boolean && inputType != DataType.Binary)
						dataMethods.Add(new BinByEvenDistributionHierarchyBinName(inputType));
			}
		}

		/// <summary>
		/// Like the lower-limit signature, the result type is the input type, not Real.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByEvenDistributionHierarchyBinUpperLimit : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByEvenDistributionHierarchyBinUpperLimit(DataType inputType) : base("BinByEvenDistribution_Hierarchy_BinUpperLimit", inputType, Columns(inputType, DataType.Real))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name + "$" + DataType.Real.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				foreach (var inputType in DataType.AvailableDataTypes)
					if (inputType != DataType.Boolean && inputType != DataType.Binary)
						dataMethods.Add(new BinByEvenDistributionHierarchyBinUpperLimit(inputType));
			}
		}

		/// <summary>
		/// Even-intervals lower limit. Unlike the even-distribution family, its input types are an
		/// explicit list rather than a filter over AvailableDataTypes.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByEvenIntervalsHierarchyBinLowerLimit : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByEvenIntervalsHierarchyBinLowerLimit(DataType inputType) : base("BinByEvenIntervals_Hierarchy_BinLowerLimit", inputType, Columns(inputType, DataType.Real))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name + "$" + DataType.Real.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				// Nine fixed types. A type added to DataType is not picked up here unless listed,
				// and the same list is repeated in every even-intervals registrar, so they need
				// changing together.
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinLowerLimit(DataType.Date));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinLowerLimit(DataType.DateTime));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinLowerLimit(DataType.Time));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinLowerLimit(DataType.TimeSpan));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinLowerLimit(DataType.Real));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinLowerLimit(DataType.Integer));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinLowerLimit(DataType.Currency));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinLowerLimit(DataType.LongInteger));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinLowerLimit(DataType.SingleReal));
			}
		}

		/// <summary>
		/// Same arguments, result type and nine input types as BinByEvenIntervalsHierarchyBinIndex,
		/// but registered under the name BinByEvenIntervals_BinIndex, without the Hierarchy
		/// segment.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByEvenIntervalsBinIndex : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByEvenIntervalsBinIndex(DataType inputType) : base("BinByEvenIntervals_BinIndex", DataType.Integer, Columns(inputType, DataType.Real))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name + "$" + DataType.Real.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				dataMethods.Add(new BinByEvenIntervalsBinIndex(DataType.Date));
				dataMethods.Add(new BinByEvenIntervalsBinIndex(DataType.DateTime));
				dataMethods.Add(new BinByEvenIntervalsBinIndex(DataType.Time));
				dataMethods.Add(new BinByEvenIntervalsBinIndex(DataType.TimeSpan));
				dataMethods.Add(new BinByEvenIntervalsBinIndex(DataType.Real));
				dataMethods.Add(new BinByEvenIntervalsBinIndex(DataType.Integer));
				dataMethods.Add(new BinByEvenIntervalsBinIndex(DataType.Currency));
				dataMethods.Add(new BinByEvenIntervalsBinIndex(DataType.LongInteger));
				dataMethods.Add(new BinByEvenIntervalsBinIndex(DataType.SingleReal));
			}
		}

		/// <summary>
		/// Takes an Integer, a Real and two values of the input type, and returns a String. Its
		/// Name, BinByEvenIntervals_BinName, is distinct from BinByEvenIntervals_Hierarchy_BinName
		/// used by the hierarchy name signature.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByEvenIntervalsBinIndexToBinName : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByEvenIntervalsBinIndexToBinName(DataType inputType) : base("BinByEvenIntervals_BinName", DataType.String, SpecifyArgumentTypes(inputType))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			/// <summary>
			/// Set to true here and on the three BinNameList classes; the hierarchy bin-name
			/// classes leave the base value in place.
			/// </summary>
			internal override bool CreateOperatorDefinedListComparer => true;

			/// <summary>
			/// Only Name and the input type's name, with no Real part even though a Real argument
			/// exists. For Date this gives "BinByEvenIntervals_BinName$" + DataType.Date.Name.
			/// </summary>
			internal override string QueryOperatorName => Name + "$" + inputType.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				dataMethods.Add(new BinByEvenIntervalsBinIndexToBinName(DataType.Date));
				dataMethods.Add(new BinByEvenIntervalsBinIndexToBinName(DataType.DateTime));
				dataMethods.Add(new BinByEvenIntervalsBinIndexToBinName(DataType.Time));
				dataMethods.Add(new BinByEvenIntervalsBinIndexToBinName(DataType.TimeSpan));
				dataMethods.Add(new BinByEvenIntervalsBinIndexToBinName(DataType.Real));
				dataMethods.Add(new BinByEvenIntervalsBinIndexToBinName(DataType.Integer));
				dataMethods.Add(new BinByEvenIntervalsBinIndexToBinName(DataType.Currency));
				dataMethods.Add(new BinByEvenIntervalsBinIndexToBinName(DataType.LongInteger));
				dataMethods.Add(new BinByEvenIntervalsBinIndexToBinName(DataType.SingleReal));
			}

			/// <summary>
			/// Argument order is fixed at Integer, Real, inputType, inputType; reordering changes
			/// the signature the base is given.
			/// </summary>
			private static ImmutableList<CalculationType> SpecifyArgumentTypes(DataType inputType)
			{
				return Columns(DataType.Integer, DataType.Real, inputType, inputType);
			}
		}

		/// <summary>
		/// Registers two argument shapes per input type, chosen by dependent, under one Name.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByEvenIntervalsBinNameList : NcfeMethodBase
		{
			private readonly DataType inputType;
			/// <summary>
			/// Chooses both the argument shape and the query-name suffix; false adds three
			/// arguments.
			/// </summary>
			private readonly bool dependent;

			public BinByEvenIntervalsBinNameList(DataType inputType, bool dependent) : base("BinByEvenIntervals_BinNameList", DataType.String, SpecifyArgumentTypes(inputType, dependent))
			{
				this.inputType = inputType;
				this.dependent = dependent;
			}

			public override bool RowBased => false;

			internal override bool CreateOperatorDefinedListComparer => true;

			internal override string QueryOperatorName
			{
				get
				{
					var operatorName = Name + "$" + inputType.Name + "$" + DataType.Real.Name;
					// The "$2" suffix is the only thing separating the independent overload from
					// the dependent one for the same input type; without it both would produce
					// Name$input$Real. For Real input with dependent false the result is Name +
					// "$" + Real.Name + "$" + Real.Name + "$2".
					if (!dependent)
						operatorName += "$2";
					return operatorName;
				}
			}

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				// All nine independent overloads are appended first, then all nine dependent ones,
				// giving 18 entries.
				var dependents = new[] { false, true };
				foreach (var dependent in dependents)
				{
					dataMethods.Add(new BinByEvenIntervalsBinNameList(DataType.Date, dependent));
					dataMethods.Add(new BinByEvenIntervalsBinNameList(DataType.DateTime, dependent));
					dataMethods.Add(new BinByEvenIntervalsBinNameList(DataType.Time, dependent));
					dataMethods.Add(new BinByEvenIntervalsBinNameList(DataType.TimeSpan, dependent));
					dataMethods.Add(new BinByEvenIntervalsBinNameList(DataType.Real, dependent));
					dataMethods.Add(new BinByEvenIntervalsBinNameList(DataType.Integer, dependent));
					dataMethods.Add(new BinByEvenIntervalsBinNameList(DataType.Currency, dependent));
					dataMethods.Add(new BinByEvenIntervalsBinNameList(DataType.LongInteger, dependent));
					dataMethods.Add(new BinByEvenIntervalsBinNameList(DataType.SingleReal, dependent));
				}
			}

			private static ImmutableList<CalculationType> SpecifyArgumentTypes(DataType inputType, bool dependent)
			{
				// Starts with (inputType, Real), which is the complete list when dependent is
				// true.
				var builder = new ImmutableListBuilder<CalculationType>(new[] { inputType.CalculationType, DataType.Real.CalculationType });
				// The independent form appends two more input-type values and a Boolean, giving
				// five arguments: (inputType, Real, inputType, inputType, Boolean).
				if (!dependent)
				{
					builder.Add(inputType.CalculationType);
					builder.Add(inputType.CalculationType);
					builder.Add(DataType.Boolean.CalculationType);
				}
				return builder.Build();
			}
		}

		/// <summary>
		/// Integer bin index for the even-intervals scheme, taking the same (input, Real) arguments
		/// as its lower and upper limit signatures.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByEvenIntervalsHierarchyBinIndex : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByEvenIntervalsHierarchyBinIndex(DataType inputType) : base("BinByEvenIntervals_Hierarchy_BinIndex", DataType.Integer, Columns(inputType, DataType.Real))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name + "$" + DataType.Real.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				// Repeats the nine-type list used by the other even-intervals registrars.
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinIndex(DataType.Date));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinIndex(DataType.DateTime));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinIndex(DataType.Time));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinIndex(DataType.TimeSpan));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinIndex(DataType.Real));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinIndex(DataType.Integer));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinIndex(DataType.Currency));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinIndex(DataType.LongInteger));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinIndex(DataType.SingleReal));
			}
		}

		/// <summary>
		/// String result for the even-intervals hierarchy; unlike
		/// BinByEvenIntervalsBinIndexToBinName, it takes only (input, Real).
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByEvenIntervalsHierarchyBinName : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByEvenIntervalsHierarchyBinName(DataType inputType) : base("BinByEvenIntervals_Hierarchy_BinName", DataType.String, Columns(inputType, DataType.Real))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name + "$" + DataType.Real.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinName(DataType.Date));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinName(DataType.DateTime));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinName(DataType.Time));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinName(DataType.TimeSpan));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinName(DataType.Real));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinName(DataType.Integer));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinName(DataType.Currency));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinName(DataType.LongInteger));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinName(DataType.SingleReal));
			}
		}

		/// <summary>
		/// Result in the input's own type, matching the lower-limit signature of this scheme.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByEvenIntervalsHierarchyBinUpperLimit : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByEvenIntervalsHierarchyBinUpperLimit(DataType inputType) : base("BinByEvenIntervals_Hierarchy_BinUpperLimit", inputType, Columns(inputType, DataType.Real))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name + "$" + DataType.Real.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinUpperLimit(DataType.Date));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinUpperLimit(DataType.DateTime));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinUpperLimit(DataType.Time));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinUpperLimit(DataType.TimeSpan));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinUpperLimit(DataType.Real));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinUpperLimit(DataType.Integer));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinUpperLimit(DataType.Currency));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinUpperLimit(DataType.LongInteger));
				dataMethods.Add(new BinByEvenIntervalsHierarchyBinUpperLimit(DataType.SingleReal));
			}
		}

		/// <summary>
		/// Second argument is the input type's MultipleArgumentsCalculationType, not Real. This is
		/// why QueryOperatorName carries only Name and the input type.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinBySpecificLimitsBinNameList : NcfeMethodBase
		{
			private readonly DataType inputType;

			/// <summary>
			/// The argument list is built directly as an ImmutableList of two calculation types
			/// rather than through Columns.
			/// </summary>
			public BinBySpecificLimitsBinNameList(DataType inputType) : base("BinBySpecificLimits_BinNameList", DataType.String, new ImmutableList<CalculationType>(new[] { inputType.CalculationType, inputType.MultipleArgumentsCalculationType }))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override bool CreateOperatorDefinedListComparer => true;

			internal override string QueryOperatorName => Name + "$" + inputType.Name;

			/// <summary>
			/// Accepts the same input types as the even-distribution family: every available type
			/// except Boolean and Binary.
			/// </summary>
			public static void AddMethods(List<DataMethod> dataMethods)
			{
				foreach (var inputType in DataType.AvailableDataTypes)
					if (inputType != DataType.Boolean && inputType != DataType.Binary)
						dataMethods.Add(new BinBySpecificLimitsBinNameList(inputType));
			}
		}

		/// <summary>
		/// Integer result for a value of inputType followed by a MultipleArgumentsCalculationType
		/// argument of the same type.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinBySpecificLimitsHierarchyBinIndex : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinBySpecificLimitsHierarchyBinIndex(DataType inputType) : base("BinBySpecificLimits_Hierarchy_BinIndex", DataType.Integer, new ImmutableList<CalculationType>(new[] { inputType.CalculationType, inputType.MultipleArgumentsCalculationType }))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			/// <summary>
			/// Name plus the input type's name, e.g. "BinBySpecificLimits_Hierarchy_BinIndex$" +
			/// DataType.Real.Name for Real.
			/// </summary>
			internal override string QueryOperatorName => Name + "$" + inputType.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				foreach (var inputType in DataType.AvailableDataTypes)
					if (inputType != DataType.Boolean && inputType != DataType.Binary)
						dataMethods.Add(new BinBySpecificLimitsHierarchyBinIndex(inputType));
			}
		}

		/// <summary>
		/// Result in the input type, with the same two-argument shape as the other specific-limits
		/// signatures.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinBySpecificLimitsHierarchyBinLowerLimit : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinBySpecificLimitsHierarchyBinLowerLimit(DataType inputType) : base("BinBySpecificLimits_Hierarchy_BinLowerLimit", inputType, new ImmutableList<CalculationType>(new[] { inputType.CalculationType, inputType.MultipleArgumentsCalculationType }))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				foreach (var inputType in DataType.AvailableDataTypes)
					if (inputType != DataType.Boolean && inputType != DataType.Binary)
						dataMethods.Add(new BinBySpecificLimitsHierarchyBinLowerLimit(inputType));
			}
		}

		/// <summary>
		/// String result; the arguments match the specific-limits index and limit signatures.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinBySpecificLimitsHierarchyBinName : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinBySpecificLimitsHierarchyBinName(DataType inputType) : base("BinBySpecificLimits_Hierarchy_BinName", DataType.String, new ImmutableList<CalculationType>(new[] { inputType.CalculationType, inputType.MultipleArgumentsCalculationType }))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				foreach (var inputType in DataType.AvailableDataTypes)
					if (inputType != DataType.Boolean && inputType != DataType.Binary)
						dataMethods.Add(new BinBySpecificLimitsHierarchyBinName(inputType));
			}
		}

		/// <summary>
		/// Upper-limit counterpart of the specific-limits lower limit; the same input types and
		/// arguments.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinBySpecificLimitsHierarchyBinUpperLimit : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinBySpecificLimitsHierarchyBinUpperLimit(DataType inputType) : base("BinBySpecificLimits_Hierarchy_BinUpperLimit", inputType, new ImmutableList<CalculationType>(new[] { inputType.CalculationType, inputType.MultipleArgumentsCalculationType }))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				foreach (var inputType in DataType.AvailableDataTypes)
					if (inputType != DataType.Boolean && inputType != DataType.Binary)
						dataMethods.Add(new BinBySpecificLimitsHierarchyBinUpperLimit(inputType));
			}
		}

		/// <summary>
		/// Three arguments: two of the input type, then its MultipleArgumentsCalculationType.
		/// Returns a String and opts into the operator-defined list comparer like the other name
		/// lists.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByStdDevBinNameList : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByStdDevBinNameList(DataType inputType) : base("BinByStdDev_BinNameList", DataType.String, new ImmutableList<CalculationType>(new[] { inputType.CalculationType, inputType.CalculationType, inputType.MultipleArgumentsCalculationType }))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override bool CreateOperatorDefinedListComparer => true;

			internal override string QueryOperatorName => Name + "$" + inputType.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				// Only Real and Currency, so unlike the other schemes there is no Integer or date
				// overload.
				dataMethods.Add(new BinByStdDevBinNameList(DataType.Real));
				dataMethods.Add(new BinByStdDevBinNameList(DataType.Currency));
			}
		}

		/// <summary>
		/// Integer result with the three-argument standard-deviation shape.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByStdDevHierarchyBinIndex : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByStdDevHierarchyBinIndex(DataType inputType) : base("BinByStdDev_Hierarchy_BinIndex", DataType.Integer, new ImmutableList<CalculationType>(new[] { inputType.CalculationType, inputType.CalculationType, inputType.MultipleArgumentsCalculationType }))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			/// <summary>
			/// Name plus the input type's name; with only two registered types this yields just two
			/// query operator names per standard-deviation method.
			/// </summary>
			internal override string QueryOperatorName => Name + "$" + inputType.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				dataMethods.Add(new BinByStdDevHierarchyBinIndex(DataType.Real));
				dataMethods.Add(new BinByStdDevHierarchyBinIndex(DataType.Currency));
			}
		}

		/// <summary>
		/// Lower limit returned in the input type, Real or Currency.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByStdDevHierarchyBinLowerLimit : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByStdDevHierarchyBinLowerLimit(DataType inputType) : base("BinByStdDev_Hierarchy_BinLowerLimit", inputType, new ImmutableList<CalculationType>(new[] { inputType.CalculationType, inputType.CalculationType, inputType.MultipleArgumentsCalculationType }))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				dataMethods.Add(new BinByStdDevHierarchyBinLowerLimit(DataType.Real));
				dataMethods.Add(new BinByStdDevHierarchyBinLowerLimit(DataType.Currency));
			}
		}

		/// <summary>
		/// String result with the same arguments as the other standard-deviation signatures.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByStdDevHierarchyBinName : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByStdDevHierarchyBinName(DataType inputType) : base("BinByStdDev_Hierarchy_BinName", DataType.String, new ImmutableList<CalculationType>(new[] { inputType.CalculationType, inputType.CalculationType, inputType.MultipleArgumentsCalculationType }))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				dataMethods.Add(new BinByStdDevHierarchyBinName(DataType.Real));
				dataMethods.Add(new BinByStdDevHierarchyBinName(DataType.Currency));
			}
		}

		/// <summary>
		/// Upper limit in the input type; it is registered for the same two types as the rest of
		/// this group.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByStdDevHierarchyBinUpperLimit : NcfeMethodBase
		{
			private readonly DataType inputType;

			public BinByStdDevHierarchyBinUpperLimit(DataType inputType) : base("BinByStdDev_Hierarchy_BinUpperLimit", inputType, new ImmutableList<CalculationType>(new[] { inputType.CalculationType, inputType.CalculationType, inputType.MultipleArgumentsCalculationType }))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;

			internal override string QueryOperatorName => Name + "$" + inputType.Name;

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				dataMethods.Add(new BinByStdDevHierarchyBinUpperLimit(DataType.Real));
				dataMethods.Add(new BinByStdDevHierarchyBinUpperLimit(DataType.Currency));
			}
		}
	}
}
