/*
 * Builds bin boundary and bin label columns for a date/time hierarchy such as Year.Quarter.Month.
 * The Dxp methods read row 0 of each argument, parse and check the dot-separated levels, and stop
 * when LeafCountEstimate reaches MaximumLeafCount. ISO-only levels go to the ISO week and year
 * walkers. Continuous hierarchies step forward one finest-level period at a time, on the calendar
 * or fiscal year. Other hierarchies generate a continuous run over a derived range, merge-sort it
 * once per level from last to first, and then drop adjacent repeats. Week and day handling reads
 * the current thread's culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Extensions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Visuals
{
	/// <summary>
	/// Holds the column method classes registered by AddBinByDateTimeHierarchyMethods and the
	/// static helpers they share. The helpers keep no state between calls. Each helper that depends
	/// on the culture reads it again from the current thread when it runs.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class BinByDateTimeHierarchyMethods
	{
		#region Support classes
		/// <summary>
		/// Declares only a signature: argument types, a DateTime result and a return-type check.
		/// CalculateColumn throws, so this class never computes values itself. AddMethods registers
		/// six instances: Date, DateTime and Time, each with and without the trailing min/max
		/// arguments.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByDateTimeHierarchyBinLowerLimit: DataMethod, INcfeMethod, IMetadataUsageProvider
		{
			/// <summary>
			/// Type of the data column argument. It is also the type of the optional min and max
			/// arguments, and it is appended to QueryOperatorName.
			/// </summary>
			private readonly DataType inputType;
			/// <summary>
			/// Selects between the 3-argument form (column, levels string, integer year type) and
			/// the 5-argument form, which adds min and max of inputType.
			/// </summary>
			private readonly bool hasMinMaxArgs;
			private readonly ImmutableList<CalculationType> argumentTypes;

			public BinByDateTimeHierarchyBinLowerLimit(DataType inputType, bool hasMinMaxArgs)
				: base("BinByDateTime_Hierarchy_BinLowerLimit", "Elteno")
			{
				this.inputType = inputType;
				this.hasMinMaxArgs = hasMinMaxArgs;

				// The base arguments are always column, levels string and integer year type, in
				// that order. GetReturnType relies on that order when it checks argument 0 and,
				// for the long form, arguments 3 and 4.
				var argTypesBuilder = new ImmutableListBuilder<CalculationType>(new[] { this.inputType.CalculationType, DataType.String.CalculationType, DataType.Integer.CalculationType });

				if (this.hasMinMaxArgs)
				{
					argTypesBuilder.Add(this.inputType.CalculationType);
					argTypesBuilder.Add(this.inputType.CalculationType);
				}

				this.argumentTypes = argTypesBuilder.Build();
			}

			public DataType ResultType => DataType.DateTime;
			public IList<string> ColumnPropertiesUsed => new List<string>();
			public IList<string> DataTablePropertiesUsed => new List<string>();
			public ImmutableList<CalculationType> ArgumentTypes => this.argumentTypes;
			public bool RowBased => false;
			public bool IsConstant => false;
			public override DataMethodCategory MethodCategory => DataMethodCategory.ColumnMethod;
			/// <summary>
			/// Adds "$" and the input type name so that the Date, DateTime and Time registrations
			/// get distinct operator names. hasMinMaxArgs is not part of the name.
			/// </summary>
			internal override string QueryOperatorName => string.Concat(this.Name, "$", this.inputType.Name);

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				// Both values are looped so that each input type is registered once per argument
				// shape: 2 shapes × 3 types = 6 methods.
				bool[] hasMinMaxArgsValues = new[] { true, false };
				foreach (bool hasMinMaxArgs in hasMinMaxArgsValues)
				{
					dataMethods.Add(new BinByDateTimeHierarchyBinLowerLimit(DataType.Date, hasMinMaxArgs));
					dataMethods.Add(new BinByDateTimeHierarchyBinLowerLimit(DataType.DateTime, hasMinMaxArgs));
					dataMethods.Add(new BinByDateTimeHierarchyBinLowerLimit(DataType.Time, hasMinMaxArgs));
				}
			}

			/// <summary>
			/// Returns the DateTime calculation type only when the argument count fits the shape.
			/// Argument 0 must be inputType, and in the 5-argument form the min and max must be
			/// too. Argument types 1 and 2 are not checked. Null means this overload does not
			/// match.
			/// </summary>
			public CalculationType GetReturnType(IList<CalculationType> arguments)
			{
				if (this.hasMinMaxArgs)
				{
					if (arguments.Count == 5 && arguments[0].DataType == this.inputType && arguments[3].DataType == this.inputType && arguments[4].DataType == this.inputType)
					{
						return DataType.DateTime.CalculationType;
					}
				}
				else
				{
					if (arguments.Count == 3 && arguments[0].DataType == this.inputType)
					{
						return DataType.DateTime.CalculationType;
					}
				}
				return null;
			}

			/// <summary>
			/// Always throws NotSupported, so a query that reaches this method has to be evaluated
			/// some other way.
			/// </summary>
			public CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments)
			{
				throw ExceptionHelper.NotSupported("Not supported in the old engine.");
			}
		}

		/// <summary>
		/// Signature-only counterpart of BinByDateTimeHierarchyBinLowerLimit, with the same
		/// argument shapes, registration and return-type rule, under the upper-limit method name.
		/// CalculateColumn throws as well.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByDateTimeHierarchyBinUpperLimit: DataMethod, INcfeMethod, IMetadataUsageProvider
		{
			private readonly DataType inputType;
			private readonly bool hasMinMaxArgs;
			private readonly ImmutableList<CalculationType> argumentTypes;

			public BinByDateTimeHierarchyBinUpperLimit(DataType inputType, bool hasMinMaxArgs)
				: base("BinByDateTime_Hierarchy_BinUpperLimit", "Elteno")
			{
				this.inputType = inputType;
				this.hasMinMaxArgs = hasMinMaxArgs;

				// Same argument order as the lower-limit class. GetReturnType below depends on the
				// column sitting at index 0 and min/max at indices 3 and 4.
				var argTypesBuilder = new ImmutableListBuilder<CalculationType>(new[] { this.inputType.CalculationType, DataType.String.CalculationType, DataType.Integer.CalculationType }); // inputDataColumn, levelString, fiscalYearType

				if (this.hasMinMaxArgs)
				{
					argTypesBuilder.Add(this.inputType.CalculationType); // min
					argTypesBuilder.Add(this.inputType.CalculationType); // max
				}

				this.argumentTypes = argTypesBuilder.Build();
			}

			public DataType ResultType => DataType.DateTime;
			public IList<string> ColumnPropertiesUsed => new List<string>();
			public IList<string> DataTablePropertiesUsed => new List<string>();
			public ImmutableList<CalculationType> ArgumentTypes => this.argumentTypes;
			public bool RowBased => false;
			public bool IsConstant => false;
			public override DataMethodCategory MethodCategory => DataMethodCategory.ColumnMethod;
			internal override string QueryOperatorName => string.Concat(this.Name, "$", this.inputType.Name);

			/// <summary>
			/// Registers six instances: the three input types, each with and without min/max.
			/// </summary>
			public static void AddMethods(List<DataMethod> dataMethods)
			{
				bool[] hasMinMaxArgsValues = new[] { true, false };
				foreach (bool hasMinMaxArgs in hasMinMaxArgsValues)
				{
					dataMethods.Add(new BinByDateTimeHierarchyBinUpperLimit(DataType.Date, hasMinMaxArgs));
					dataMethods.Add(new BinByDateTimeHierarchyBinUpperLimit(DataType.DateTime, hasMinMaxArgs));
					dataMethods.Add(new BinByDateTimeHierarchyBinUpperLimit(DataType.Time, hasMinMaxArgs));
				}
			}

			/// <summary>
			/// Same matching rule as the lower-limit class: exact argument count, and inputType at
			/// the checked positions. Otherwise null.
			/// </summary>
			public CalculationType GetReturnType(IList<CalculationType> arguments)
			{
				if (this.hasMinMaxArgs)
				{
					if (arguments.Count == 5 && arguments[0].DataType == this.inputType && arguments[3].DataType == this.inputType && arguments[4].DataType == this.inputType)
					{
						return DataType.DateTime.CalculationType;
					}
				}
				else
				{
					if (arguments.Count == 3 && arguments[0].DataType == this.inputType)
					{
						return DataType.DateTime.CalculationType;
					}
				}
				return null;
			}

			public CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments)
			{
				throw ExceptionHelper.NotSupported("Not supported in the old engine.");
			}
		}

		/// <summary>
		/// Computes the lower limit (first instant) of every bin in the hierarchy and returns them
		/// as a one-column DateTime table. The declared column types list three arguments, while
		/// CalculateColumn reads five: begin, end, levels string, fiscal month offset and the
		/// add-invalid-row flag.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByDateTimeHierarchyBinLowerLimitDxp : NcfeMethodBase
		{
			/// <summary>
			/// Input column type. It feeds IsValidInput, the IsContinuous check on the levels
			/// expression, and the operator name.
			/// </summary>
			private readonly DataType inputType;

			public BinByDateTimeHierarchyBinLowerLimitDxp(DataType inputType)
				: base(
				"$BinByDateTime_Hierarchy_BinLowerLimit_Dxp",
				DataType.DateTime,
				CalculationType.Columns(inputType, inputType, DataType.String))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;
			/// <summary>
			/// One operator per input type, distinguished by the "$" suffix.
			/// </summary>
			internal override string QueryOperatorName => string.Concat(base.Name, "$", this.inputType.Name);

			/// <summary>
			/// Registers three instances, one each for Date, DateTime and Time.
			/// </summary>
			public static void AddMethods(List<DataMethod> dataMethods)
			{
				dataMethods.Add(new BinByDateTimeHierarchyBinLowerLimitDxp(DataType.Date));
				dataMethods.Add(new BinByDateTimeHierarchyBinLowerLimitDxp(DataType.DateTime));
				dataMethods.Add(new BinByDateTimeHierarchyBinLowerLimitDxp(DataType.Time));
			}

			/// <summary>
			/// Only row 0 of each argument is used. With valid input it returns the generated
			/// limits, plus one trailing row flagged in the index set when the add-invalid-row flag
			/// is set. With unusable levels it returns a single flagged default row. Otherwise it
			/// returns an empty column. A leaf estimate at or above MaximumLeafCount gives either
			/// the single flagged row or the empty column, depending on the flag.
			/// </summary>
			public override CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments)
			{
				CxxDataColumn start = arguments[0];
				CxxDataColumn end = arguments[1];
				CxxDataColumn levelsString = arguments[2];
				CxxDataColumn yearTypeCol = arguments[3];
				CxxDataColumn addInvalidRowCol = arguments[4];

				bool levelsCorrect = true;
				// All five arguments must be present and have a valid first row. If any is
				// missing, levelsCorrect stays true, and the outcome depends only on the flag
				// check after this block.
				if (start != null && start.InternalRowValues.HasValidRows &&
					end != null && end.InternalRowValues.HasValidRows &&
					levelsString != null && levelsString.InternalRowValues.HasValidRows &&
					yearTypeCol != null && yearTypeCol.InternalRowValues.HasValidRows &&
					addInvalidRowCol != null && addInvalidRowCol.InternalRowValues.HasValidRows)
				{
					var levelsBegin = (DateTime)start.InternalRowValues[0];
					var levelsEnd = (DateTime)end.InternalRowValues[0];
					var yearType = (int)yearTypeCol.InternalRowValues[0];
					var levelsStringValue = (string)levelsString.InternalRowValues[0];
					var addInvalidRow = (bool)addInvalidRowCol.InternalRowValues[0];

					// TryParseLevels fails on an empty string or an unknown token; either way
					// levelsCorrect becomes false.
					levelsCorrect = TryParseLevels(levelsStringValue, out var levels);
					if (levelsCorrect)
					{
						// Each level must suit the input type. For example, Hour on a Date column,
						// or Month on a Time column, makes the whole request invalid.
						foreach (TimeHierarchyLevel level in levels)
						{
							if (!IsValidInput(level, this.inputType))
							{
								levelsCorrect = false;
								break;
							}
						}

						// ISO levels may only be combined with other ISO levels. Year.IsoWeek is
						// rejected, IsoYear.IsoWeek is accepted.
						if (ContainsIsoLevels(levels) && !ContainsOnlyIsoLevels(levels))
						{
							levelsCorrect = false;
						}
					}

					// The estimate guards the generators against huge outputs. Example:
					// Year.Month.DayOfMonth.Hour.Minute over 2 years estimates 2 × 24 × 366 × 60 =
					// 1,054,080 leaves, which is not below 1,000,000, so nothing is generated.
					if (levelsCorrect && LeafCountEstimate(levelsBegin, levelsEnd, levels) < MaximumLeafCount)
					{
						var data = new MemoryOptimizedList<DateTime>();
						// At this point mixed ISO lists are already rejected, so this branch means
						// every level is ISO.
						if (ContainsOnlyIsoLevels(levels))
						{
							CreateIsoLowerLimits(levelsBegin, levelsEnd, levels, addInvalidRow, data);
						}
						else if (TimeHierarchyLevelsExpression.Create(levelsStringValue).IsContinuous(inputType))
						{
							// A non-zero year type is treated as a fiscal month offset.
							// BeginEndLevelFiscal throws unless levels[0] is Year.
							if (yearType != 0)
							{
								BeginEndLevelFiscal(levelsBegin, levelsEnd, levels[0], yearType, out var periodBegin, out var periodLast, out var beginPartial, out var endPartial);
								CreateContinuousLowerLimitsFiscal(periodBegin, periodLast, levels, addInvalidRow, data, beginPartial, endPartial);
							}
							else
							{
								// Widens begin/end to whole periods of the first level, so the
								// walk starts on a period boundary.
								BeginEndLevel(levelsBegin, levelsEnd, levels[0], out var periodBegin, out var periodLast);
								CreateContinuousLowerLimits(periodBegin, periodLast, levels, addInvalidRow, data);
							}
						}
						else
						{
							// Non-continuous hierarchies go through the generators that sort and
							// deduplicate.
							if (yearType != 0)
							{
								CreateLowerLimitsFiscal(levelsBegin, levelsEnd, levels, yearType, addInvalidRow, data);
							}
							else
							{
								CreateLowerLimits(levelsBegin, levelsEnd, levels, addInvalidRow, data);
							}
						}

						// Every generator reached above appends one extra value when addInvalidRow
						// is set. This set records that last index, data.Count - 1, so the
						// trailing row can be told apart from real bins.
						IndexSet lastRowIndices = new IndexSet();
						if (addInvalidRow)
						{
							List<int> indices = new List<int>();
							indices.Add(data.Count - 1);
							lastRowIndices = new IndexSet(data.Count, indices);
						}

						return ColumnFactory.CreateColumn(
							context.Session,
							context.MethodRegistry,
							data,
							lastRowIndices,
							DataType.DateTime,
							DataPropertyRegistry.GetDefaultColumnProperties(),
							Guid.NewGuid().ToString(),
							ColumnOrigin.Temporary);
					}
				}

				// Reached when the levels were rejected, when an argument was missing, or when the
				// estimate was too large. Rejected levels always give the flagged single row. The
				// other cases give it only when the flag argument is present and true.
				if (!levelsCorrect || (addInvalidRowCol != null && addInvalidRowCol.InternalRowValues.HasValidRows && (bool)addInvalidRowCol.InternalRowValues[0]))
				{
					// One row holding default(DateTime), with that single row flagged in the index
					// set.
					IndexSet lastRowIndices = new IndexSet(1, true);
					List<DateTime> data = new List<DateTime> { default(DateTime) };

					return ColumnFactory.CreateColumn(
						context.Session,
						context.MethodRegistry,
						data,
						lastRowIndices,
						DataType.DateTime,
						DataPropertyRegistry.GetDefaultColumnProperties(),
						Guid.NewGuid().ToString(),
						ColumnOrigin.Temporary);
				}

				// Empty result when the flag is off or unreadable and nothing could be generated.
				return ColumnFactory.CreateColumn(
					context.Session,
					context.MethodRegistry,
					new List<DateTime>(),
					new IndexSet(),
					DataType.DateTime,
					DataPropertyRegistry.GetDefaultColumnProperties(),
					Guid.NewGuid().ToString(),
					ColumnOrigin.Temporary);
			}
		}

		/// <summary>
		/// Counterpart of the lower-limit Dxp method that emits each bin's last instant instead of
		/// its first. Validation, estimate check, branching and fallback columns are identical;
		/// only the generators differ.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByDateTimeHierarchyBinUpperLimitDxp : NcfeMethodBase
		{
			private readonly DataType inputType;

			/// <summary>
			/// Declares the same three column types as the lower-limit Dxp class, while
			/// CalculateColumn reads five arguments.
			/// </summary>
			public BinByDateTimeHierarchyBinUpperLimitDxp(DataType inputType)
				: base(
				"$BinByDateTime_Hierarchy_BinUpperLimit_Dxp",
				DataType.DateTime,
				CalculationType.Columns(inputType, inputType, DataType.String))
			{
				this.inputType = inputType;
			}

			public override bool RowBased => false;
			internal override string QueryOperatorName => string.Concat(base.Name, "$", this.inputType.Name);

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				dataMethods.Add(new BinByDateTimeHierarchyBinUpperLimitDxp(DataType.Date));
				dataMethods.Add(new BinByDateTimeHierarchyBinUpperLimitDxp(DataType.DateTime));
				dataMethods.Add(new BinByDateTimeHierarchyBinUpperLimitDxp(DataType.Time));
			}

			/// <summary>
			/// Same five-argument contract and same three possible outcomes as the lower-limit
			/// version: generated limits with an optional flagged trailing row, a single flagged
			/// default row, or an empty column.
			/// </summary>
			public override CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments)
			{
				CxxDataColumn start = arguments[0];
				CxxDataColumn end = arguments[1];
				CxxDataColumn levelsString = arguments[2];
				CxxDataColumn yearTypeCol = arguments[3];
				CxxDataColumn addInvalidRowCol = arguments[4];

				bool levelsCorrect = true;
				// Any missing argument or argument without a valid first row skips generation and
				// leaves levelsCorrect true.
				if (start != null && start.InternalRowValues.HasValidRows &&
						end != null && end.InternalRowValues.HasValidRows &&
					levelsString != null && levelsString.InternalRowValues.HasValidRows &&
					yearTypeCol != null && yearTypeCol.InternalRowValues.HasValidRows &&
					addInvalidRowCol != null && addInvalidRowCol.InternalRowValues.HasValidRows)
				{
					var levelsBegin = (DateTime)start.InternalRowValues[0];
					var levelsEnd = (DateTime)end.InternalRowValues[0];
					var levelsStringValue = (string)levelsString.InternalRowValues[0];
					var yearType = (int)yearTypeCol.InternalRowValues[0];
					var addInvalidRow = (bool)addInvalidRowCol.InternalRowValues[0];

					levelsCorrect = TryParseLevels(levelsStringValue, out var levels);
					if (levelsCorrect)
					{
						foreach (TimeHierarchyLevel level in levels)
						{
							if (!IsValidInput(level, this.inputType))
							{
								levelsCorrect = false;
								break;
							}
						}

						// Mixed ISO and non-ISO level lists are rejected, the same as in the
						// lower-limit method.
						if (ContainsIsoLevels(levels) && !ContainsOnlyIsoLevels(levels))
						{
							levelsCorrect = false;
						}
					}

					if (levelsCorrect && LeafCountEstimate(levelsBegin, levelsEnd, levels) < MaximumLeafCount)
					{
						var data = new MemoryOptimizedList<DateTime>();
						// Only reachable with all-ISO levels, because mixed lists were rejected
						// above.
						if (ContainsOnlyIsoLevels(levels))
						{
							CreateIsoUpperLimits(levelsBegin, levelsEnd, levels, addInvalidRow, data);
						}
						else if (TimeHierarchyLevelsExpression.Create(levelsStringValue).IsContinuous(inputType))
						{
							if (yearType != 0)
							{
								// The fiscal path accepts only Year as the first level;
								// BeginEndLevelFiscal throws otherwise.
								BeginEndLevelFiscal(levelsBegin, levelsEnd, levels[0], yearType, out var periodBegin, out var periodLast, out var beginPartial, out var endPartial);
								CreateContinuousUpperLimitsFiscal(periodBegin, periodLast, levels, addInvalidRow, data, beginPartial, endPartial);
							}
							else
							{
								BeginEndLevel(levelsBegin, levelsEnd, levels[0], out var periodBegin, out var periodEnd);
								CreateContinuousUpperLimits(periodBegin, periodEnd, levels, addInvalidRow, data);
							}
						}
						else
						{
							if (yearType != 0)
							{
								// Non-continuous fiscal hierarchies are generated over the fiscal
								// range of the sorted levels, without the per-level sort passes.
								CreateUpperLimitsFiscal(levelsBegin, levelsEnd, levels, yearType, addInvalidRow, data);
							}
							else
							{
								CreateUpperLimits(levelsBegin, levelsEnd, levels, addInvalidRow, data);
							}

						}

						// Marks the trailing value that the generator appended for addInvalidRow,
						// at index data.Count - 1.
						IndexSet lastRowIndices = new IndexSet();
						if (addInvalidRow)
						{
							List<int> indices = new List<int>();
							indices.Add(data.Count - 1);
							lastRowIndices = new IndexSet(data.Count, indices);
						}

						return ColumnFactory.CreateColumn(
							context.Session,
							context.MethodRegistry,
							data,
							lastRowIndices,
							DataType.DateTime,
							DataPropertyRegistry.GetDefaultColumnProperties(),
							Guid.NewGuid().ToString(),
							ColumnOrigin.Temporary);
					}
				}

				// Same fallback rule as the lower-limit method: rejected levels, or a true flag,
				// give one flagged default row.
				if (!levelsCorrect || (addInvalidRowCol != null && addInvalidRowCol.InternalRowValues.HasValidRows && (bool)addInvalidRowCol.InternalRowValues[0]))
				{
					IndexSet lastRowIndices = new IndexSet(1, true);
					List<DateTime> data = new List<DateTime> { default(DateTime) };

					return ColumnFactory.CreateColumn(
						context.Session,
						context.MethodRegistry,
						data,
						lastRowIndices,
						DataType.DateTime,
						DataPropertyRegistry.GetDefaultColumnProperties(),
						Guid.NewGuid().ToString(),
						ColumnOrigin.Temporary);
				}

				return ColumnFactory.CreateColumn(
					context.Session,
					context.MethodRegistry,
					new List<DateTime>(),
					new IndexSet(),
					DataType.DateTime,
					DataPropertyRegistry.GetDefaultColumnProperties(),
					Guid.NewGuid().ToString(),
					ColumnOrigin.Temporary);
			}

			/// <summary>
			/// Emits one upper limit per finest-level period from begin through last. Each limit is
			/// the start of the next period minus 1 ms. The walk is a do/while, so at least one
			/// value is added. Example for Month, with begin 2020-01-15 and last 2020-03-31
			/// 23:59:59.999: the walk starts at 2020-01-01 and adds Jan 31, Feb 29 and Mar 31, each
			/// at 23:59:59.999.
			/// </summary>
			private static void CreateContinuousUpperLimits(DateTime begin, DateTime last, List<TimeHierarchyLevel> levels, bool addInvalidRow, MemoryOptimizedList<DateTime> result)
			{
				// The loop leaves levelBelow as the finest level. levelAbove is the level that was
				// finest just before the last switch; with sorted input that is the next coarser
				// level. The finest level picks the step, and levelAbove tells the week walk which
				// boundary to cut at.
				TimeHierarchyLevel levelBelow = levels[0];
				TimeHierarchyLevel levelAbove = levels[0];
				foreach (TimeHierarchyLevel level in levels)
				{
					if (CompareGranularity(levelBelow, level) == -1)
					{
						levelAbove = levelBelow;
						levelBelow = level;
					}
				}

				// The culture's first day of the week decides where the Week and YearAndWeek
				// periods start.
				var firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
				DateTime periodLast;
				switch (levelBelow)
				{
					case TimeHierarchyLevel.Year:
						// Dec 31 23:59:59.999 of begin's year, then one per following year up to
						// last's year. Example: begin 2019, last 2021 gives three values.
						periodLast = new DateTime(begin.Year, 12, 31, 23, 59, 59, 999);
						result.Add(periodLast);
						while (periodLast.Year < last.Year)
						{
							periodLast = periodLast.AddYears(1);
							result.Add(periodLast);
						}

						break;

					case TimeHierarchyLevel.Quarter:
						{
							// Moves back to the first month of begin's quarter. Example: May gives
							// ((5 - 1) / 3 × 3) + 1 = 4, so the walk starts on April 1.
							var start = new DateTime(begin.Year, ((begin.Month - 1) / 3 * 3) + 1, 1);
							do
							{
								// From the last quarter start of the year 9999, adding 3 months
								// would go past DateTime.MaxValue, so MaxValue is emitted instead.
								// periodLast then equals MaxValue and is not below last, which
								// ends the loop.
								if (start < new DateTime(9999, 10, 1))
								{
									start = start.AddMonths(3);
									periodLast = start.AddMilliseconds(-1);
								}
								else
								{
									periodLast = DateTime.MaxValue;
								}

								result.Add(periodLast);
							} while (periodLast < last);
						}
						break;

					case TimeHierarchyLevel.Month:
						{
							var start = new DateTime(begin.Year, begin.Month, 1);
							do
							{
								// Same overflow guard as the quarter case: in December 9999 the
								// emitted limit becomes MaxValue instead of stepping a month
								// further.
								if (start < new DateTime(9999, 12, 1))
								{
									start = start.AddMonths(1);
									periodLast = start.AddMilliseconds(-1);
								}
								else
								{
									periodLast = DateTime.MaxValue;
								}

								result.Add(periodLast);
							} while (periodLast < last);
						}
						break;

					case TimeHierarchyLevel.Week:
					case TimeHierarchyLevel.YearAndWeek:
						{
							// Weeks are cut at the first day of the week and also at the
							// levelAbove boundary, so a week that spans a month end under Month
							// gives two bins. start becomes the first day of the next piece, and
							// the limit is that day minus 1 ms.
							var start = begin;
							do
							{
								if (TryGetNextWeek(start, levelAbove, firstDayOfWeek, out var weekLast))
								{
									start = weekLast;
									periodLast = weekLast.AddMilliseconds(-1);
								}
								else
								{
									// TryGetNextWeek fails only at the last representable date.
									// Emitting MaxValue then ends the loop.
									periodLast = DateTime.MaxValue;
								}

								result.Add(periodLast);
							} while (periodLast < last);
						}
						break;

					case TimeHierarchyLevel.DayOfYear:
					case TimeHierarchyLevel.DayOfMonth:
					case TimeHierarchyLevel.DayOfWeek:
						{
							// The three day levels all step one whole day at a time from begin's
							// midnight.
							var start = new DateTime(begin.Year, begin.Month, begin.Day);
							do
							{
								if (start < new DateTime(9999, 12, 31))
								{
									start = start.AddDays(1);
									periodLast = start.AddMilliseconds(-1);
								}
								else
								{
									periodLast = DateTime.MaxValue;
								}

								result.Add(periodLast);
							} while (periodLast < last);
						}
						break;

					case TimeHierarchyLevel.Hour:
						{
							// Truncates begin to the hour, then emits each hour end until the walk
							// reaches last.
							var start = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, 0, 0);
							do
							{
								if (start < new DateTime(9999, 12, 31, 23, 0, 0))
								{
									start = start.AddHours(1);
									periodLast = start.AddMilliseconds(-1);
								}
								else
								{
									periodLast = DateTime.MaxValue;
								}

								result.Add(periodLast);
							} while (periodLast < last);
						}
						break;

					case TimeHierarchyLevel.Minute:
						{
							var start = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, begin.Minute, 0);
							do
							{
								if (start < new DateTime(9999, 12, 31, 23, 23, 0))
								{
									start = start.AddMinutes(1);
									periodLast = start.AddMilliseconds(-1);
								}
								else
								{
									periodLast = DateTime.MaxValue;
								}

								result.Add(periodLast);
							} while (periodLast < last);
						}
						break;

					case TimeHierarchyLevel.Second:
						{
							var start = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, begin.Minute, begin.Second);
							do
							{
								if (start < new DateTime(9999, 12, 31, 23, 23, 0))
								{
									start = start.AddSeconds(1);
									periodLast = start.AddMilliseconds(-1);
								}
								else
								{
									periodLast = DateTime.MaxValue;
								}

								result.Add(periodLast);
							} while (periodLast < last);
						}
						break;

					case TimeHierarchyLevel.Millisecond:
						{
							// Steps one millisecond at a time from begin. Each emitted value is
							// the advanced instant itself.
							var periodStart = begin;
							do
							{
								if (periodStart < DateTime.MaxValue)
								{
									periodStart = periodStart.AddMilliseconds(1);
									periodLast = periodStart;
								}
								else
								{
									periodLast = DateTime.MaxValue;
								}

								result.Add(periodLast);
							} while (periodLast < last);
						}
						break;

					// The ISO levels are routed to CreateIsoUpperLimits by the callers, so they
					// are rejected here.
					case TimeHierarchyLevel.IsoYear:
					case TimeHierarchyLevel.IsoWeek:
						throw new InvalidOperationException($"Invalid time hierarchy level {levelBelow}");
				}

				// The trailing value for the invalid row is last, the end of the requested range.
				if (addInvalidRow)
				{
					result.Add(last);
				}
			}

			/// <summary>
			/// Emits fiscal period ends for a finest level of Year, Quarter or Month, stepping from
			/// begin with &lt;= last. A finest level outside those three emits no period values,
			/// only the partial and flag rows. Example for Year, with begin 2020-04-01 and last
			/// 2022-03-31 23:59:59.999: it adds 2021-03-31 and 2022-03-31, each at 23:59:59.999.
			/// </summary>
			private static void CreateContinuousUpperLimitsFiscal(DateTime begin, DateTime last, List<TimeHierarchyLevel> levels, bool addInvalidRow, MemoryOptimizedList<DateTime> result, bool beginPartial, bool endPartial)
			{
				TimeHierarchyLevel levelBelow = levels[0];
				foreach (TimeHierarchyLevel level in levels)
				{
					if (CompareGranularity(levelBelow, level) == -1)
					{
						levelBelow = level;
					}
				}

				// A fiscal year that would start before year 1 cannot be represented, so the walk
				// starts at DateTime.MinValue.
				if (beginPartial)
				{
					begin = DateTime.MinValue;
				}

				var start = begin;

				switch (levelBelow)
				{
					case TimeHierarchyLevel.Year:
						// When the range reaches year 9999, last is pulled back one step so that
						// start.AddYears(1) inside the loop stays in range. The final partial
						// period is added after the switch.
						if (endPartial)
						{
							last = DateTime.MaxValue.AddYears(-1);
						}

						while (start <= last)
						{
							result.Add(start.AddYears(1).AddMilliseconds(-1));
							start = start.AddYears(1);
						}

						break;

					case TimeHierarchyLevel.Quarter:
						if (endPartial)
						{
							last = DateTime.MaxValue.AddMonths(-3);
						}

						while (start <= last)
						{
							result.Add(start.AddMonths(3).AddMilliseconds(-1));
							start = start.AddMonths(3);
						}

						break;

					case TimeHierarchyLevel.Month:
						if (endPartial)
						{
							last = DateTime.MaxValue.AddMonths(-1);
						}

						while (start <= last)
						{
							result.Add(start.AddMonths(1).AddMilliseconds(-1));
							start = start.AddMonths(1);
						}

						break;
				}

				// Closes the partial period at year 9999 with MaxValue minus 1 ms.
				if (endPartial)
				{
					result.Add(DateTime.MaxValue.AddMilliseconds(-1));
				}

				// The invalid-row value is last. When endPartial is set, last has been pulled back
				// by one period at this point.
				if (addInvalidRow)
				{
					result.Add(last);
				}
			}

			/// <summary>
			/// Builds upper limits for a hierarchy whose values repeat across the range, such as
			/// Month.DayOfMonth. It generates every finest-level period over the range picked by
			/// BeginEndHierarchy, then sorts and deduplicates. Example: Month.DayOfMonth over
			/// 2020–2021 walks 731 days, orders them by month and then day, and then drops the 2021
			/// copy of each month/day pair.
			/// </summary>
			private static void CreateUpperLimits(DateTime begin, DateTime last, List<TimeHierarchyLevel> levels, bool addInvalidRow, MemoryOptimizedList<DateTime> result)
			{
				if (ContainsIsoLevels(levels))
				{
					// ISO levels have their own generator, so any ISO level here throws.
					throw new InvalidOperationException();
				}

				// TimeHierarchyLevelComparer orders coarse to fine, so sortedLevels[0] is the
				// coarsest level. BeginEndHierarchy uses it to size the range.
				var sortedLevels = new List<TimeHierarchyLevel>(levels);
				sortedLevels.Sort(new TimeHierarchyLevelComparer());
				BeginEndHierarchy(begin, last, sortedLevels, out var beginLimit, out var lastLimit);
				CreateContinuousUpperLimits(beginLimit, lastLimit, sortedLevels, false, result);

				// The passes run from the last level to the first. The first level is sorted last
				// and becomes the primary order; earlier passes act as tie-breakers only if the
				// merge sort keeps equal elements in their existing order.
				for (int i = levels.Count - 1; i >= 0; i--)
				{
					switch (levels[i])
					{
						case TimeHierarchyLevel.Year:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeYearComparer());
							break;

						case TimeHierarchyLevel.Quarter:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeQuarterComparer());
							break;

						case TimeHierarchyLevel.Month:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeMonthComparer());
							break;

						case TimeHierarchyLevel.YearAndWeek:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeYearAndWeekComparer());
							break;

						case TimeHierarchyLevel.Week:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeWeekComparer());
							break;

						case TimeHierarchyLevel.DayOfYear:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeDayOfYearComparer());
							break;

						case TimeHierarchyLevel.DayOfMonth:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeDayOfMonthComparer());
							break;

						case TimeHierarchyLevel.DayOfWeek:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeDayOfWeekComparer());
							break;

						case TimeHierarchyLevel.Hour:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeHourComparer());
							break;

						case TimeHierarchyLevel.Minute:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeMinuteComparer());
							break;

						case TimeHierarchyLevel.Second:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeSecondComparer());
							break;

						case TimeHierarchyLevel.Millisecond:
							Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeMillisecondComparer());
							break;
					}
				}

				// Deduplication is skipped only when the range and levels guarantee each
				// combination of date parts appears once.
				if (!IsUniquelyGenerable(beginLimit, lastLimit, levels, sortedLevels))
				{
					MakeUniqueHierarchy(levels, result);
				}

				if (addInvalidRow)
				{
					// Trailing invalid-row value: the end of the generated range.
					result.Add(lastLimit);
				}
			}

			/// <summary>
			/// Fiscal counterpart. It sorts the levels only to find the coarsest one for the fiscal
			/// range, then walks the finest level continuously, with no per-level sort or
			/// deduplication.
			/// </summary>
			private static void CreateUpperLimitsFiscal(DateTime begin, DateTime last, List<TimeHierarchyLevel> levels, int monthsOffset, bool addInvalidRow, MemoryOptimizedList<DateTime> result)
			{
				var sortedLevels = new List<TimeHierarchyLevel>(levels);
				sortedLevels.Sort(new TimeHierarchyLevelComparer());
				BeginEndHierarchyFiscal(begin, last, sortedLevels, monthsOffset, out var beginLimit, out var lastLimit, out var beginPartial, out var endPartial);
				// addInvalidRow is passed as false here, so that exactly one trailing value is
				// added below, equal to lastLimit.
				CreateContinuousUpperLimitsFiscal(beginLimit, lastLimit, sortedLevels, false, result, beginPartial, endPartial);

				if (addInvalidRow)
				{
					result.Add(lastLimit);
				}
			}
		}

		/// <summary>
		/// Produces one text label per bin. The lower limits are generated with the same routing as
		/// the lower-limit Dxp method, then each limit is formatted level by level. It takes four
		/// arguments and never adds an invalid row.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BinByDateTimeHierarchyBinNameDxp : DataMethod, INcfeMethod, IMetadataUsageProvider
		{
			private readonly DataType inputType;
			private readonly ImmutableList<CalculationType> argumentTypes;

			public BinByDateTimeHierarchyBinNameDxp(DataType inputType)
				: base("$BinByDateTime_Hierarchy_BinName_Dxp", "Elteno")
			{
				this.inputType = inputType;
				// Order: begin, end, levels string, fiscal month offset. CalculateColumn indexes
				// the arguments in this order.
				this.argumentTypes = CalculationType.Columns(this.inputType, this.inputType, DataType.String, DataType.Integer); // begin, end, levelsString, fiscalYearType
			}

			public DataType ResultType => DataType.String;

			public IList<string> ColumnPropertiesUsed => new List<string>();
			public IList<string> DataTablePropertiesUsed => new List<string>();
			public ImmutableList<CalculationType> ArgumentTypes => this.argumentTypes;
			public bool RowBased => false;
			public bool IsConstant => false;
			public override DataMethodCategory MethodCategory => DataMethodCategory.ColumnMethod;
			internal override string QueryOperatorName => string.Concat(this.Name, "$", this.inputType.Name);

			public static void AddMethods(List<DataMethod> dataMethods)
			{
				dataMethods.Add(new BinByDateTimeHierarchyBinNameDxp(DataType.Date));
				dataMethods.Add(new BinByDateTimeHierarchyBinNameDxp(DataType.DateTime));
				dataMethods.Add(new BinByDateTimeHierarchyBinNameDxp(DataType.Time));
			}

			public CalculationType GetReturnType(IList<CalculationType> arguments)
			{
				// Matches any four-argument call whose first argument has inputType. The other
				// argument types are not checked.
				if (arguments.Count == 4 && arguments[0].DataType == this.inputType)
				{
					return this.ResultType.CalculationType;
				}

				return null;
			}

			public CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments)
			{
				CxxDataColumn start = arguments[0];
				CxxDataColumn end = arguments[1];
				CxxDataColumn levelsString = arguments[2];
				CxxDataColumn yearTypeCol = arguments[3];

				// All four arguments need a valid first row. Otherwise the empty string column at
				// the end is returned.
				if (start != null && start.InternalRowValues.HasValidRows &&
					end != null && end.InternalRowValues.HasValidRows &&
					yearTypeCol != null && yearTypeCol.InternalRowValues.HasValidRows &&
					levelsString != null && levelsString.InternalRowValues.HasValidRows)
				{
					var levelsBegin = (DateTime)start.InternalRowValues[0];
					var levelsEnd = (DateTime)end.InternalRowValues[0];
					var levelsStringValue = (string)levelsString.InternalRowValues[0];
					var yearType = (int)yearTypeCol.InternalRowValues[0];
					// Fixed to false, so the generators add no trailing value and every generated
					// limit gets a name.
					var addInvalidRow = false;

					var levelsCorrect = TryParseLevels(levelsStringValue, out var levels);
					if (levelsCorrect)
					{
						foreach (TimeHierarchyLevel level in levels)
						{
							if (!IsValidInput(level, this.inputType))
							{
								levelsCorrect = false;
								break;
							}
						}

						// Mixed ISO and non-ISO levels are rejected here as well, which leads to
						// the empty result.
						if (ContainsIsoLevels(levels) && !ContainsOnlyIsoLevels(levels))
						{
							levelsCorrect = false;
						}
					}

					if (levelsCorrect && LeafCountEstimate(levelsBegin, levelsEnd, levels) < MaximumLeafCount)
					{
						var binLowerLimits = new MemoryOptimizedList<DateTime>();

						if (ContainsOnlyIsoLevels(levels))
						{
							CreateIsoLowerLimits(levelsBegin, levelsEnd, levels, addInvalidRow, binLowerLimits);
						}
						else if (TimeHierarchyLevelsExpression.Create(levelsStringValue).IsContinuous(inputType))
						{
							if (yearType != 0)
							{
								BeginEndLevelFiscal(levelsBegin, levelsEnd, levels[0], yearType, out var periodBegin, out var periodLast, out var beginPartial, out var endPartial);
								CreateContinuousLowerLimitsFiscal(periodBegin, periodLast, levels, addInvalidRow, binLowerLimits, beginPartial, endPartial);
							}
							else
							{
								BeginEndLevel(levelsBegin, levelsEnd, levels[0], out var periodBegin, out var periodLast);
								CreateContinuousLowerLimits(periodBegin, periodLast, levels, addInvalidRow, binLowerLimits);
							}
						}
						else
						{
							if (yearType != 0)
							{
								CreateLowerLimitsFiscal(levelsBegin, levelsEnd, levels, yearType, addInvalidRow, binLowerLimits);
							}
							else
							{
								CreateLowerLimits(levelsBegin, levelsEnd, levels, addInvalidRow, binLowerLimits);
							}
						}

						// Names come from lower limits only, so each label describes the bin's
						// first instant.
						CreateBinNames(binLowerLimits, levels, yearType, out MemoryOptimizedList<string> binNames);

						// An empty index set: none of the name rows is flagged.
						var binNameIndices = new IndexSet();

						return ColumnFactory.CreateColumn(context.Session, context.MethodRegistry, binNames, binNameIndices, DataType.String, DataPropertyRegistry.GetDefaultColumnProperties(), Guid.NewGuid().ToString(), ColumnOrigin.Temporary);
					}
				}

				// Rejected levels, a missing argument or too many estimated leaves all give an
				// empty string column. This method has no single-row fallback.
				return ColumnFactory.CreateColumn(context.Session, context.MethodRegistry, new List<string>(), new IndexSet(), DataType.String, DataPropertyRegistry.GetDefaultColumnProperties(), Guid.NewGuid().ToString(), ColumnOrigin.Temporary);
			}

			/// <summary>
			/// Joins the formatted date part of every level with '.', in the order the user gave
			/// the levels, for each lower limit. Year and Quarter are read from the date moved back
			/// by monthsOffset months, so with offset 3, a limit of 2020-04-01 yields Year 2020 and
			/// Quarter 1. Month and the finer levels use the date unshifted.
			/// </summary>
			private static void CreateBinNames(MemoryOptimizedList<DateTime> lowerLimits, List<TimeHierarchyLevel> levels, int monthsOffset, out MemoryOptimizedList<string> returnValues)
			{
				returnValues = new MemoryOptimizedList<string>(lowerLimits.Count);

				var calculator = new DateTimeDatePartCalculator();
				var formatters = new List<IDataFormatter>();
				// One formatter per level, matched by index. Levels without a dedicated formatter
				// use the integer formatter.
				foreach (TimeHierarchyLevel level in levels)
				{
					IDataFormatter formatter = DateTimeDatePartCalculator.GetFormatter(level);
					formatters.Add(formatter ?? DataType.Integer.Formatter);
				}

				var sb = new StringBuilder();
				foreach (DateTime dateTime in lowerLimits)
				{
					// The builder is reused for every row and cleared first, so each name holds
					// only its own parts.
					sb.Clear();
					for (int i = 0; i < levels.Count; i++)
					{
						if (i > 0)
						{
							sb.Append('.');
						}

						var dt = dateTime;
						if (levels[i] == TimeHierarchyLevel.Year || levels[i] == TimeHierarchyLevel.Quarter)
						{
							dt = dateTime.AddMonths(-monthsOffset);
						}

						var datePart = calculator.GetDatePart(levels[i], dt);
						sb.Append(formatters[i].Format(datePart));
					}
					returnValues.Add(sb.ToString());
				}
			}
		}
		#endregion

		/// <summary>
		/// Adds exactly seven days, keeping the time of day. The ISO week walker uses it to step
		/// from Monday to Monday.
		/// </summary>
		internal static DateTime AddOneWeek(DateTime b)
		{
			return b + TimeSpan.FromDays(7);
		}

		/// <summary>
		/// GetDatePartMethod indexes this array with the integer value of a TimeHierarchyLevel, so
		/// the entries have to stay in the enum's numeric order.
		/// </summary>
		private static readonly string[] DatePartMethods = new[]
		{
			"Year",
			"Quarter",
			"Month",
			"Week",
			"DayOfYear",
			"DayOfMonth",
			"DayOfWeek",
			"Hour",
			"Minute",
			"Second",
			"Millisecond",
			"YearAndWeek",
			"IsoYear",
			"IsoWeek"
		};
		/// <summary>
		/// Hard cap on the leaf estimate. Generation runs only when the estimate is strictly below
		/// this value.
		/// </summary>
		private const int MaximumLeafCount = 1000000;

		/// <summary>
		/// A Time column accepts only Hour, Minute, Second and Millisecond. A Date column accepts
		/// every level except those four. A DateTime column, or any other type, accepts every
		/// level.
		/// </summary>
		private static bool IsValidInput(TimeHierarchyLevel level, DataType dateDataType)
		{
			if (dateDataType == DataType.Time)
			{
				switch (level)
				{
					case TimeHierarchyLevel.Year:
					case TimeHierarchyLevel.Quarter:
					case TimeHierarchyLevel.Month:
					case TimeHierarchyLevel.Week:
					case TimeHierarchyLevel.DayOfYear:
					case TimeHierarchyLevel.DayOfMonth:
					case TimeHierarchyLevel.DayOfWeek:
					case TimeHierarchyLevel.YearAndWeek:
					case TimeHierarchyLevel.IsoYear:
					case TimeHierarchyLevel.IsoWeek:
						return false;

					default:
						return true;
				}
			}
			else if (dateDataType == DataType.Date)
			{
				switch (level)
				{
					case TimeHierarchyLevel.Hour:
					case TimeHierarchyLevel.Minute:
					case TimeHierarchyLevel.Second:
					case TimeHierarchyLevel.Millisecond:
						return false;

					default:
						return true;
				}
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Looks up the name by the enum value. A value outside the array raises
		/// IndexOutOfRangeException.
		/// </summary>
		public static string GetDatePartMethod(TimeHierarchyLevel level)
		{
			return DatePartMethods[(int)level];
		}

		/// <summary>
		/// Registers 21 methods in total: 6 signature-only lower limits, 6 signature-only upper
		/// limits, and 3 each of the Dxp lower-limit, upper-limit and bin-name methods.
		/// </summary>
		public static void AddBinByDateTimeHierarchyMethods(List<DataMethod> dataMethods)
		{
			BinByDateTimeHierarchyBinLowerLimit.AddMethods(dataMethods);
			BinByDateTimeHierarchyBinUpperLimit.AddMethods(dataMethods);
			BinByDateTimeHierarchyBinLowerLimitDxp.AddMethods(dataMethods);
			BinByDateTimeHierarchyBinUpperLimitDxp.AddMethods(dataMethods);
			BinByDateTimeHierarchyBinNameDxp.AddMethods(dataMethods);
		}

		/// <summary>
		/// Keeps the user's level order and allows duplicates. Empty segments are dropped, so
		/// "Year..Month" parses as Year, Month. On failure levels is reset to an empty list. A null
		/// string throws at Split.
		/// </summary>
		public static bool TryParseLevels(string levelsString, out List<TimeHierarchyLevel> levels)
		{
			levels = new List<TimeHierarchyLevel>();

			char[] splitChar = new char[] { '.' };
			string[] levelTokens = levelsString.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
			if (levelTokens.Length == 0)
			{
				return false;
			}

			foreach (string token in levelTokens)
			{
				if (!TimeHierarchyLevelParser.TryParse(token, out TimeHierarchyLevel level))
				{
					levels = new List<TimeHierarchyLevel>();
					return false;
				}

				levels.Add(level);
			}

			return true;
		}

		/// <summary>
		/// Returns true for an empty sequence, because All is vacuously true. Callers have already
		/// rejected empty level lists.
		/// </summary>
		private static bool ContainsOnlyIsoLevels(IEnumerable<TimeHierarchyLevel> levels)
		{
			return levels.All((l)
				=> l == TimeHierarchyLevel.IsoYear ||
				   l == TimeHierarchyLevel.IsoWeek);
		}

		/// <summary>
		/// True as soon as one level is IsoYear or IsoWeek. Used to reject mixed lists and to skip
		/// BeginEndLevel, which throws on ISO levels.
		/// </summary>
		private static bool ContainsIsoLevels(IEnumerable<TimeHierarchyLevel> levels)
		{
			return levels.Any((l)
				=> l == TimeHierarchyLevel.IsoYear ||
				   l == TimeHierarchyLevel.IsoWeek);
		}

		/// <summary>
		/// Returns the Monday of x's week, treating Monday as day 1 and Sunday as day 7, and
		/// keeping x's time of day. Example: a Wednesday (3) moves back 2 days, and a Sunday moves
		/// back 6.
		/// </summary>
		private static DateTime ToMonday(DateTime x)
		{
			int diff = (int)x.DayOfWeek;
			if (diff == 0)
			{
				diff = 7; // Sunday
			}

			return x - TimeSpan.FromDays(diff - 1);
		}

		/// <summary>
		/// Yields consecutive ISO weeks as (Monday 00:00, next Monday minus 1 ms), from begin's
		/// week through the week that contains end. Example: begin Wed 2021-01-06 and end Fri
		/// 2021-01-15 give two weeks, starting on Jan 4 and on Jan 11.
		/// </summary>
		internal static IEnumerable<(DateTime begin, DateTime end)> GetIsoWeekBins(DateTime begin, DateTime end)
		{
			var current = ToMonday(begin.Date);
			DateTime next = AddOneWeek(current);

			// The stop point is the Monday after end's week, so end's own week is included.
			var e = AddOneWeek(ToMonday(end));
			while (current < e)
			{
				yield return (current, next - TimeSpan.FromMilliseconds(1));
				current = next;
				next = AddOneWeek(current);
			}
		}

		/// <summary>
		/// Walks ISO years with the GetFirstDayOfIsoYear and GetNextIsoYear extensions, yielding
		/// (year start, next year start minus 1 ms). The stop point is the year after end's ISO
		/// year, so that year is included.
		/// </summary>
		internal static IEnumerable<(DateTime begin, DateTime end)> GetIsoYearBins(DateTime begin, DateTime end)
		{
			var current = begin.GetFirstDayOfIsoYear();
			var next = current.GetNextIsoYear();
			var e = end.GetFirstDayOfIsoYear().GetNextIsoYear();

			while (current < e)
			{
				yield return (current, next - TimeSpan.FromMilliseconds(1));
				current = next;
				next = current.GetNextIsoYear();
			}
		}

		/// <summary>
		/// Shared by the lower-limit and bin-name methods. It emits the first instant of every
		/// finest-level period from begin to last, starting with begin itself. The caller has to
		/// pass begin already on a period boundary. The day-and-coarser cases compare calendar
		/// fields against last. The hour-and-finer cases step until the walk reaches last.
		/// </summary>
		private static void CreateContinuousLowerLimits(DateTime begin, DateTime last, List<TimeHierarchyLevel> levels, bool addInvalidRow, MemoryOptimizedList<DateTime> result)
		{
			// NOTE! This method assumes that the year is continuous
			TimeHierarchyLevel levelBelow = levels[0];
			TimeHierarchyLevel levelAbove = levels[0];
			// The loop ends with levelBelow as the finest level, and levelAbove as the level that
			// was finest before it, which the week walk uses as its cut boundary.
			foreach (TimeHierarchyLevel level in levels)
			{
				if (CompareGranularity(levelBelow, level) == -1)
				{
					levelAbove = levelBelow;
					levelBelow = level;
				}
			}

			var firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			var start = begin;
			switch (levelBelow)
			{
				case TimeHierarchyLevel.Year:
					result.Add(start);
					while (start.Year < last.Year)
					{
						start = start.AddYears(1);
						result.Add(start);
					}

					break;

				case TimeHierarchyLevel.Quarter:
					result.Add(start);
					// Continues while start's year or quarter index is behind last's. Example:
					// begin 2020-01-01 and last 2020-12-31 emit Jan 1, Apr 1, Jul 1 and Oct 1.
					while (start.Year < last.Year || (((start.Month - 1) / 3) < ((last.Month - 1) / 3)))
					{
						start = start.AddMonths(3);
						result.Add(start);
					}

					break;

				case TimeHierarchyLevel.Month:
					result.Add(start);
					while (start.Year < last.Year || start.Month < last.Month)
					{
						start = start.AddMonths(1);
						result.Add(start);
					}

					break;

				case TimeHierarchyLevel.Week:
				case TimeHierarchyLevel.YearAndWeek:
					result.Add(start);
					// Adds the start of each following week piece. The walk stops early if
					// TryGetNextWeek reaches the last representable date.
					while (start.Date < last.Date)
					{
						if (!TryGetNextWeek(start, levelAbove, firstDayOfWeek, out var nextWeekStart))
						{
							break;
						}

						start = nextWeekStart;
						result.Add(start);
					}

					break;

				case TimeHierarchyLevel.DayOfYear:
				case TimeHierarchyLevel.DayOfMonth:
				case TimeHierarchyLevel.DayOfWeek:
					result.Add(start);
					// Compares by year and then by day of year, so the walk stops on last's
					// calendar day, whatever the time of day.
					while (start.Year < last.Year || start.DayOfYear < last.DayOfYear)
					{
						start = start.AddDays(1);
						result.Add(start);
					}

					break;

				case TimeHierarchyLevel.Hour:
					do
					{
						result.Add(start);
						// Near DateTime.MaxValue, start jumps to last instead of adding an hour,
						// which ends the loop.
						start = start < new DateTime(9999, 12, 31, 23, 0, 0) ? start.AddHours(1) : last;
					} while (start < last);
					break;

				case TimeHierarchyLevel.Minute:
					do
					{
						result.Add(start);
						start = start < new DateTime(9999, 12, 31, 23, 59, 0) ? start.AddMinutes(1) : last;
					} while (start < last);
					break;

				case TimeHierarchyLevel.Second:
					do
					{
						result.Add(start);
						start = start < new DateTime(9999, 12, 31, 23, 59, 59) ? start.AddSeconds(1) : last;
					} while (start < last);
					break;

				case TimeHierarchyLevel.Millisecond:
					do
					{
						result.Add(start);
						start = start < DateTime.MaxValue ? start.AddMilliseconds(1) : last;
					} while (start < last);
					break;

				case TimeHierarchyLevel.IsoYear:
				case TimeHierarchyLevel.IsoWeek:
					throw new InvalidOperationException($"Invalid time hierarchy level {levelBelow}");
			}

			// Appends the walk position. For the day-and-coarser cases this equals the last value
			// added. For the hour-and-finer cases it is the first step at or past last.
			if (addInvalidRow)
			{
				result.Add(start);
			}
		}

		/// <summary>
		/// Fiscal counterpart of the continuous lower-limit walk. It emits the first instant of
		/// each Year, Quarter or Month period from begin while start &lt;= last. A partial first
		/// fiscal year starts at DateTime.MinValue, and a partial last one is capped near year
		/// 9999. Example: Year with offset 3 from 2020-04-01 to 2022-03-31 23:59:59.999 emits
		/// 2020-04-01 and 2021-04-01.
		/// </summary>
		private static void CreateContinuousLowerLimitsFiscal(DateTime begin, DateTime last, List<TimeHierarchyLevel> levels, bool addInvalidRow, MemoryOptimizedList<DateTime> result, bool beginPartial, bool endPartial)
		{
			// NOTE! This method assumes that the year is continuous
			TimeHierarchyLevel levelBelow = levels[0];
			foreach (TimeHierarchyLevel level in levels)
			{
				if (CompareGranularity(levelBelow, level) == -1)
				{
					levelBelow = level;
				}
			}

			if (beginPartial)
			{
				begin = DateTime.MinValue;
			}

			var start = begin;

			switch (levelBelow)
			{
				case TimeHierarchyLevel.Year:
					if (endPartial)
					{
						// Pulls last back one period so that the AddYears call in the loop cannot
						// pass DateTime.MaxValue.
						last = DateTime.MaxValue.AddYears(-1);
					}

					while (start <= last)
					{
						result.Add(start);
						start = start.AddYears(1);
					}

					break;

				case TimeHierarchyLevel.Quarter:
					if (endPartial)
					{
						last = DateTime.MaxValue.AddMonths(-3);
					}

					while (start <= last)
					{
						result.Add(start);
						start = start.AddMonths(3);
					}

					break;

				case TimeHierarchyLevel.Month:
					if (endPartial)
					{
						last = DateTime.MaxValue.AddMonths(-1);
					}

					while (start <= last)
					{
						result.Add(start);
						start = start.AddMonths(1);
					}

					break;
			}

			if (endPartial)
			{
				// Closes the partial final fiscal period with the first day of DateTime.MaxValue's
				// month.
				result.Add(new DateTime(DateTime.MaxValue.Year, DateTime.MaxValue.Month, 1));
			}

			if (addInvalidRow)
			{
				// Trailing invalid-row value: the walk position after the loop, the first period
				// start past last.
				result.Add(start);
			}
		}

		/// <summary>
		/// Fiscal non-continuous path. It finds the fiscal range from the coarsest sorted level,
		/// walks the finest level, and appends lastLimit once when the flag is set.
		/// </summary>
		private static void CreateLowerLimitsFiscal(DateTime begin, DateTime last, List<TimeHierarchyLevel> levels, int monthsOffset, bool addInvalidRow, MemoryOptimizedList<DateTime> result)
		{
			var sortedLevels = new List<TimeHierarchyLevel>(levels);
			sortedLevels.Sort(new TimeHierarchyLevelComparer());
			BeginEndHierarchyFiscal(begin, last, sortedLevels, monthsOffset, out var beginLimit, out var lastLimit, out var beginPartial, out var endPartial);
			CreateContinuousLowerLimitsFiscal(beginLimit, lastLimit, sortedLevels, false, result, beginPartial, endPartial);

			if (addInvalidRow)
			{
				result.Add(lastLimit);
			}
		}

		/// <summary>
		/// With IsoWeek present it emits each ISO week start. If IsoWeek is the first level, the
		/// starts are sorted by ISO week number alone and repeats are dropped, so one bin per week
		/// number remains across years. With only IsoYear present it emits each ISO year start.
		/// </summary>
		private static void CreateIsoLowerLimits(DateTime begin, DateTime last, IList<TimeHierarchyLevel> levels, bool addInvalidRow, MemoryOptimizedList<DateTime> result)
		{
			// NOTE! This method assumes that this is an all ISO "tree"
			if (levels.Contains(TimeHierarchyLevel.IsoWeek))
			{
				if (!ContainsOnlyIsoLevels(levels))
				{
					return;
				}

				// Rejected mixed lists never get here from the Dxp methods, so this branch always
				// has ISO-only levels.
				result.AddRange(GetIsoWeekBins(begin, last).Select(x => x.begin));

				if (levels[0] == TimeHierarchyLevel.IsoWeek)
				{
					Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeIsoWeekComparer());

					MakeUniqueHierarchy(levels, result);
				}
			}
			else if (levels.Contains(TimeHierarchyLevel.IsoYear))
			{
				if (!ContainsOnlyIsoLevels(levels))
				{
					return;
				}

				result.AddRange(GetIsoYearBins(begin, last).Select(x => x.begin));
			}

			// The invalid-row value is the unrounded end of the requested range.
			if (addInvalidRow)
			{
				result.Add(last);
			}
		}

		/// <summary>
		/// Mirror of CreateIsoLowerLimits that emits each ISO week or ISO year end (next start
		/// minus 1 ms), with the same sort and deduplication when IsoWeek comes first.
		/// </summary>
		private static void CreateIsoUpperLimits(DateTime begin, DateTime last, IList<TimeHierarchyLevel> levels, bool addInvalidRow, MemoryOptimizedList<DateTime> result)
		{
			// NOTE! This method assumes that this is an all ISO "tree"

			if (levels.Contains(TimeHierarchyLevel.IsoWeek))
			{
				if (!ContainsOnlyIsoLevels(levels))
				{
					return;
				}

				result.AddRange(GetIsoWeekBins(begin, last).Select(x => x.end));

				if (levels[0] == TimeHierarchyLevel.IsoWeek)
				{
					Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeIsoWeekComparer());

					MakeUniqueHierarchy(levels, result);
				}
			}
			else if (levels.Contains(TimeHierarchyLevel.IsoYear))
			{
				if (!ContainsOnlyIsoLevels(levels))
				{
					return;
				}

				result.AddRange(GetIsoYearBins(begin, last).Select(x => x.end));
			}

			if (addInvalidRow)
			{
				result.Add(last);
			}
		}

		/// <summary>
		/// Lower-limit twin of CreateUpperLimits. It walks the finest level over the
		/// BeginEndHierarchy range, applies one sort pass per level from last to first so the first
		/// level decides the final order, then drops adjacent duplicates unless the hierarchy is
		/// uniquely generable.
		/// </summary>
		private static void CreateLowerLimits(DateTime begin, DateTime last, IList<TimeHierarchyLevel> levels, bool addInvalidRow, MemoryOptimizedList<DateTime> result)
		{
			if (ContainsIsoLevels(levels))
			{
				throw new InvalidOperationException();
			}

			var sortedLevels = new List<TimeHierarchyLevel>(levels);
			sortedLevels.Sort(new TimeHierarchyLevelComparer());
			// Sizes the range from the coarsest level. For example, a simple Quarter.Month
			// hierarchy covers just begin's calendar year, because those values repeat every year.
			BeginEndHierarchy(begin, last, sortedLevels, out var beginLimit, out var lastLimit);
			CreateContinuousLowerLimits(beginLimit, lastLimit, sortedLevels, false, result);
			for (int i = levels.Count - 1; i >= 0; i--)
			{
				switch (levels[i])
				{
					case TimeHierarchyLevel.Year:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeYearComparer());
						break;

					case TimeHierarchyLevel.Quarter:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeQuarterComparer());
						break;

					case TimeHierarchyLevel.Month:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeMonthComparer());
						break;

					case TimeHierarchyLevel.YearAndWeek:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeYearAndWeekComparer());
						break;

					case TimeHierarchyLevel.Week:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeWeekComparer());
						break;

					case TimeHierarchyLevel.DayOfYear:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeDayOfYearComparer());
						break;

					case TimeHierarchyLevel.DayOfMonth:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeDayOfMonthComparer());
						break;

					case TimeHierarchyLevel.DayOfWeek:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeDayOfWeekComparer());
						break;

					case TimeHierarchyLevel.Hour:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeHourComparer());
						break;

					case TimeHierarchyLevel.Minute:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeMinuteComparer());
						break;

					case TimeHierarchyLevel.Second:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeSecondComparer());
						break;

					case TimeHierarchyLevel.Millisecond:
						Sorter.MergeSort<DateTime>(result, 0, result.Count, new DateTimeMillisecondComparer());
						break;
				}
			}

			// Dedup runs whenever day or week levels are present, or the range spans more than one
			// cycle of the coarsest level.
			if (!IsUniquelyGenerable(beginLimit, lastLimit, levels, sortedLevels))
			{
				MakeUniqueHierarchy(levels, result);
			}

			if (addInvalidRow)
			{
				result.Add(lastLimit);
			}
		}

		/// <summary>
		/// Estimates the output size from the finest level's maximum count per year, multiplied by
		/// the number of years covered after widening with the coarsest level. Example:
		/// Year.Month.DayOfMonth over 2000–2009 gives 10 × 366 = 3660. Small fixed values are
		/// returned when both ends of the hierarchy are sub-day levels. Unknown levels give
		/// int.MaxValue, which is above the limit.
		/// </summary>
		private static long LeafCountEstimate(DateTime start, DateTime end, List<TimeHierarchyLevel> levels)
		{
			TimeHierarchyLevel levelBelow = levels[0];
			TimeHierarchyLevel levelAbove = levels[0];
			// CompareGranularity returns -1 when its first argument is coarser. levelAbove
			// therefore ends up as the finest level, and levelBelow as the coarsest.
			foreach (TimeHierarchyLevel level in levels)
			{
				if (CompareGranularity(levelAbove, level) == -1)
				{
					levelAbove = level;
				}

				if (CompareGranularity(levelBelow, level) == 1)
				{
					levelBelow = level;
				}
			}

			DateTime periodStart = start;
			DateTime periodLast = end;
			// BeginEndLevel throws on ISO levels, so for an ISO hierarchy the raw begin and end
			// are used.
			if (!ContainsIsoLevels(levels))
			{
				BeginEndLevel(start, end, levelBelow, out periodStart, out periodLast);
			}

			switch (levelAbove)
			{
				case TimeHierarchyLevel.Year:
				case TimeHierarchyLevel.IsoYear:
					// Only the year count matters here. Example: 2018 to 2020 gives 2020 - 2018 +
					// 1 = 3.
					return periodLast.Year - periodStart.Year + 1;

				case TimeHierarchyLevel.Quarter:
					return ((periodLast.Year - periodStart.Year) + 1) * 4;

				case TimeHierarchyLevel.Month:
					return ((periodLast.Year - periodStart.Year) + 1) * 12;

				case TimeHierarchyLevel.Week:
				case TimeHierarchyLevel.YearAndWeek:
				case TimeHierarchyLevel.IsoWeek:
					// 54 covers the most week numbers a year can have, including a partial week at
					// each end.
					return ((periodLast.Year - periodStart.Year) + 1) * 54;

				case TimeHierarchyLevel.DayOfYear:
				case TimeHierarchyLevel.DayOfMonth:
				case TimeHierarchyLevel.DayOfWeek:
					return ((periodLast.Year - periodStart.Year) + 1) * 366L;

				case TimeHierarchyLevel.Hour:
					if (levelBelow == TimeHierarchyLevel.Hour)
					{
						return 366 * 24; // maximum leaf count is not interesting due to only generating one valid time period
					}
					else
					{
						return ((periodLast.Year - periodStart.Year) + 1) * 366L * 24L;
					}

				case TimeHierarchyLevel.Minute:
					switch (levelBelow)
					{
						case TimeHierarchyLevel.Minute:
							return 60; // maximum leaf count is not interesting due to only generating one valid time period
						case TimeHierarchyLevel.Hour:
							return 24 * 60; // this is correctly determined even as one leaf (one valid time period) when including whole days begin to
						// end, but can get high if begin to end is a whole year, for example
						default:
							return ((periodLast.Year - periodStart.Year) + 1) * 24L * 366L * 60L;
					}

				case TimeHierarchyLevel.Second:
					switch (levelBelow)
					{
						case TimeHierarchyLevel.Second:
							return 60; // Maximum leaf count is not interesting due to only generating one valid time period
						case TimeHierarchyLevel.Minute:
							return 60 * 60; // this is correctly determined even as one leaf (one valid time period) when including whole minutes or hours, etc,
						// but can get high if begin to end is a whole year, for example
						case TimeHierarchyLevel.Hour:
							// With the coarsest level being Hour, the count is capped at one day's
							// seconds: 86,400.
							return 24 * 60 * 60;
						default:
							return ((periodLast.Year - periodStart.Year) + 1) * 366L * 24L * 60L * 60L;
					}

				case TimeHierarchyLevel.Millisecond:
					switch (levelBelow)
					{
						case TimeHierarchyLevel.Millisecond:
							return 1000; // Maximum leaf count is not interesting due to only generating one valid time period
						case TimeHierarchyLevel.Second:
							return 60 * 1000; // this is correctly determined even as one leaf (one valid time period) when including whole seconds or minutes, but can get high if begin to end is a whole minute, for example
						case TimeHierarchyLevel.Minute:
							return 60 * 60 * 1000;
						case TimeHierarchyLevel.Hour:
							// Hour coarsest with Millisecond finest gives 86,400,000, which is
							// above the cap, so such hierarchies are always rejected.
							return 24 * 60 * 60 * 1000;
						default:
							return ((periodLast.Year - periodStart.Year) + 1) * 366L * 24L * 60L * 60L * 1000L;
					}

				default:
					return int.MaxValue;
			}
		}

		/// <summary>
		/// Keeps a row when at least one level's date part differs from the row just before it, so
		/// only neighbouring repeats are removed. The input has to be sorted by the levels first.
		/// The int.MinValue starting values make sure the first row is kept. Lists of zero or one
		/// row are left as they are.
		/// </summary>
		private static void MakeUniqueHierarchy(IList<TimeHierarchyLevel> levels, MemoryOptimizedList<DateTime> result)
		{
			if (result.Count <= 1)
			{
				return;
			}

			var calculator = new DateTimeDatePartCalculator();
			var returnValues = new MemoryOptimizedList<DateTime>(result.Count);
			var currentDataPartValues = new List<int>(levels.Count);
			foreach (var _ in levels)
			{
				currentDataPartValues.Add(int.MinValue);
			}

			foreach (DateTime dateTime in result)
			{
				bool foundNewValue = false;
				for (int i = 0; i < levels.Count; i++)
				{
					int datePart = calculator.GetDatePart(levels[i], dateTime);
					if (datePart != currentDataPartValues[i])
					{
						foundNewValue = true;
					}

					// The value is updated for every row, kept or not, so each comparison is
					// against the immediately previous row.
					currentDataPartValues[i] = datePart;
				}

				if (foundNewValue)
				{
					returnValues.Add(dateTime);
				}
			}

			// The list is refilled in place, because callers keep their reference to result.
			result.Clear();
			result.AddRange(returnValues);
		}

		/// <summary>
		/// Finds the start of a's week piece. Under Year, Quarter, Month or YearAndWeek it walks
		/// back to the culture's first day of the week but stops on the first day of a's month.
		/// Under Week it walks back freely. Day levels give midnight, and time levels truncate.
		/// Example with Monday first and a = Wed 2021-09-01: Year gives Sep 1, Week gives Mon Aug
		/// 30.
		/// </summary>
		private static DateTime StartOfWeek(DateTime a, TimeHierarchyLevel levelAbove, DayOfWeek firstDayOfWeek)
		{
			var nothingDate = DateTime.MinValue.Date;
			var aDate = new DateTime(a.Year, a.Month, a.Day);
			switch (levelAbove)
			{
				case TimeHierarchyLevel.Year:
				case TimeHierarchyLevel.Quarter:
				case TimeHierarchyLevel.Month:
				case TimeHierarchyLevel.YearAndWeek:
					for (int i = 1; i < 40; i++) // Never loop too long
					{
						// DateTime.MinValue's date stops the walk, because there is no earlier day
						// to step to.
						if (aDate == nothingDate || aDate.DayOfWeek == firstDayOfWeek)
						{
							return aDate;
						}

						DateTime dt = aDate.AddDays(-1);
						if (dt.Month != a.Month || dt.Year != a.Year) // Make sure we don't reach start of the month or year
						{
							return aDate;
						}

						aDate = dt;
					}

					return aDate; // Should never arrive here

				case TimeHierarchyLevel.Week:
					for (int i = 0; i < 40; i++) // Never loop too long
					{
						if (aDate == nothingDate || aDate.DayOfWeek == firstDayOfWeek)
						{
							return aDate;
						}

						aDate = aDate.AddDays(-1);
					}

					return aDate; // Should never arrive here

				case TimeHierarchyLevel.DayOfYear:
				case TimeHierarchyLevel.DayOfMonth:
				case TimeHierarchyLevel.DayOfWeek:
					return aDate;

				case TimeHierarchyLevel.Hour:
					return new DateTime(a.Year, a.Month, a.Day, a.Hour, 0, 0);

				case TimeHierarchyLevel.Minute:
					return new DateTime(a.Year, a.Month, a.Day, a.Hour, a.Minute, 0);

				case TimeHierarchyLevel.Second:
					return new DateTime(a.Year, a.Month, a.Day, a.Hour, a.Minute, a.Second);

				case TimeHierarchyLevel.Millisecond:
					return a;

				case TimeHierarchyLevel.IsoYear:
				case TimeHierarchyLevel.IsoWeek:
					throw new InvalidOperationException();
			}

			return a; // Never arrive here
		}

		/// <summary>
		/// Returns the first day after input's date on which a new week piece starts: the culture's
		/// first day of the week, or a change of year, quarter or month depending on levelAbove.
		/// Example with Monday first and input Wed 2021-09-29: Month gives Fri Oct 1, Week gives
		/// Mon Oct 4. It returns false when the last representable date is reached.
		/// </summary>
		private static bool TryGetNextWeek(DateTime input, TimeHierarchyLevel levelAbove, DayOfWeek firstDayOfWeek, out DateTime nextDay)
		{
			var maxDateTime = DateTime.MaxValue.Date;
			if (input == maxDateTime)
			{
				nextDay = DateTime.MinValue;
				return false;
			}

			// The time of day is dropped, so the result is always a midnight.
			nextDay = new DateTime(input.Year, input.Month, input.Day).AddDays(1);
			switch (levelAbove)
			{
				case TimeHierarchyLevel.Year:
				case TimeHierarchyLevel.YearAndWeek:
					for (int i = 0; i < 40; i++) // Never loop too long
					{
						if (nextDay.DayOfWeek == firstDayOfWeek || nextDay.Year != input.Year)
						{
							return true;
						}

						if (nextDay == maxDateTime)
						{
							return false;
						}

						nextDay = nextDay.AddDays(1);
					}

					break;

				case TimeHierarchyLevel.Quarter:
					for (int i = 0; i < 40; i++) // Never loop too long
					{
						// A quarter change is found by comparing the zero-based quarter indexes
						// (Month - 1) / 3.
						if (nextDay.DayOfWeek == firstDayOfWeek || (((nextDay.Month - 1) / 3) != ((input.Month - 1) / 3)))
						{
							return true;
						}

						if (nextDay == maxDateTime)
						{
							return false;
						}

						nextDay = nextDay.AddDays(1);
					}

					break;

				case TimeHierarchyLevel.Month:
					for (int i = 0; i < 40; i++) // Never loop too long
					{
						if (nextDay.DayOfWeek == firstDayOfWeek || nextDay.Month != input.Month)
						{
							return true;
						}

						if (nextDay == maxDateTime)
						{
							return false;
						}

						nextDay = nextDay.AddDays(1);
					}

					break;

				// These levels give no boundary coarser than a week, so only the first day of the
				// week ends the scan.
				case TimeHierarchyLevel.Week:
				case TimeHierarchyLevel.DayOfYear:
				case TimeHierarchyLevel.DayOfMonth:
				case TimeHierarchyLevel.DayOfWeek:
				case TimeHierarchyLevel.Hour:
				case TimeHierarchyLevel.Minute:
				case TimeHierarchyLevel.Second:
				case TimeHierarchyLevel.Millisecond:
					for (int i = 0; i < 40; i++) // Never loop too long
					{
						if (nextDay.DayOfWeek == firstDayOfWeek)
						{
							return true;
						}

						if (nextDay == maxDateTime)
						{
							return false;
						}

						nextDay = nextDay.AddDays(1);
					}

					break;

				case TimeHierarchyLevel.IsoYear:
				case TimeHierarchyLevel.IsoWeek:
					throw new InvalidOperationException($"Invalid time hierarchy level {levelAbove}");
			}

			//// Should never ever happen, but...
			return true;
		}

		/// <summary>
		/// Widens the range to whole fiscal years that start in month 13 + offset, reduced by 12
		/// when above 12. Offset 3 gives April and offset 0 gives January. Example with offset 3
		/// and 2020-02-10 to 2021-05-05: 2019-04-01 to 2022-03-31 23:59:59.999. An offset that
		/// yields a month outside 1–12 makes the DateTime constructor throw.
		/// </summary>
		private static void BeginEndLevelFiscal(DateTime begin, DateTime last, TimeHierarchyLevel level, int monthsOffset, out DateTime periodBegin, out DateTime periodLast, out bool beginPartial, out bool endPartial)
		{
			if (level != TimeHierarchyLevel.Year)
			{
				throw ExceptionHelper.InvalidOperation("Invalid time hierarchy level: {0}.", level);
			}

			beginPartial = false;
			endPartial = false;

			var profitMonthOrQuarter = 13 + monthsOffset;
			profitMonthOrQuarter = profitMonthOrQuarter > 12 ? profitMonthOrQuarter - 12 : profitMonthOrQuarter;

			periodBegin = new DateTime(begin.Year, profitMonthOrQuarter, 1);
			// When begin falls before its year's fiscal start, the period starts a year earlier.
			// In year 1 that is impossible, so beginPartial is set instead.
			if (periodBegin > begin)
			{
				if (periodBegin.Year == DateTime.MinValue.Year)
				{
					beginPartial = true;
				}
				else
				{
					periodBegin = periodBegin.AddYears(-1);
				}
			}

			periodLast = new DateTime(last.Year, profitMonthOrQuarter, 1);
			// When last is on or after its year's fiscal start, the period ends just before the
			// next start. In year 9999 endPartial is set instead.
			if (periodLast <= last)
			{
				if (periodLast.Year == DateTime.MaxValue.Year)
				{
					endPartial = true;
				}
				else
				{
					periodLast = periodLast.AddYears(1).AddMilliseconds(-1);
				}
			}
			else
			{
				// Otherwise last lies in the fiscal year that ends just before its own year's
				// fiscal start.
				periodLast = periodLast.AddMilliseconds(-1);
			}
		}

		/// <summary>
		/// Widens begin and last to whole periods of one level. The continuous generators use it
		/// with levels[0], and LeafCountEstimate uses it with the coarsest level. Year,
		/// YearAndWeek, Quarter, Month and DayOfYear all widen to whole calendar years. Week and
		/// DayOfWeek widen with the culture's week start. Hour, Minute and Second widen to whole
		/// days, hours and seconds. Millisecond keeps the input.
		/// </summary>
		private static void BeginEndLevel(DateTime begin, DateTime last, TimeHierarchyLevel level, out DateTime periodBegin, out DateTime periodLast)
		{
			periodBegin = begin;
			periodLast = last;

			DayOfWeek firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

			switch (level)
			{
				case TimeHierarchyLevel.Year:
				case TimeHierarchyLevel.YearAndWeek:
					periodBegin = new DateTime(begin.Year, 1, 1);
					periodLast = new DateTime(last.Year, 12, 31, 23, 59, 59, 999);
					break;

				case TimeHierarchyLevel.Quarter:
					periodBegin = new DateTime(begin.Year, 1, 1);
					periodLast = new DateTime(last.Year, 12, 31, 23, 59, 59, 999);
					break;

				case TimeHierarchyLevel.Month:
					periodBegin = new DateTime(begin.Year, 1, 1);
					periodLast = new DateTime(last.Year, 12, 31, 23, 59, 59, 999);
					break;

				case TimeHierarchyLevel.Week:
					{
						periodBegin = StartOfWeek(begin, TimeHierarchyLevel.Week, firstDayOfWeek);
						DateTime nextWeekStart;
						if (TryGetNextWeek(last, TimeHierarchyLevel.Week, firstDayOfWeek, out nextWeekStart))
						{
							// For Week the end is the next week's first day itself, not that day
							// minus 1 ms.
							periodLast = nextWeekStart;
						}
						else
						{
							periodLast = DateTime.MaxValue;
						}
					}
					break;

				case TimeHierarchyLevel.DayOfYear:
					periodBegin = new DateTime(begin.Year, 1, 1);
					periodLast = new DateTime(last.Year, 12, 31, 23, 59, 59, 999);
					break;

				case TimeHierarchyLevel.DayOfMonth:
					periodBegin = new DateTime(begin.Year, begin.Month, 1, 0, 0, 0);
					// Ends at midnight of the last day of last's month.
					periodLast = new DateTime(last.Year, last.Month, DateTime.DaysInMonth(last.Year, last.Month), 0, 0, 0);
					break;

				case TimeHierarchyLevel.DayOfWeek: // Only Mon - Sun
					periodBegin = StartOfWeek(begin, TimeHierarchyLevel.Week, firstDayOfWeek);
					if (TryGetNextWeek(last, TimeHierarchyLevel.Week, firstDayOfWeek, out var tempLastDay))
					{
						// The day before the next week starts, at midnight.
						periodLast = tempLastDay.AddDays(-1);
					}
					else
					{
						periodLast = DateTime.MaxValue;
					}
					break;

				case TimeHierarchyLevel.Hour:
					periodBegin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
					periodLast = new DateTime(last.Year, last.Month, last.Day, 23, 59, 59, 999);
					break;

				case TimeHierarchyLevel.Minute:
					periodBegin = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, 0, 0);
					periodLast = new DateTime(last.Year, last.Month, last.Day, last.Hour, 59, 59, 999);
					break;

				case TimeHierarchyLevel.Second:
					periodBegin = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, begin.Minute, begin.Second);
					periodLast = new DateTime(last.Year, last.Month, last.Day, last.Hour, last.Minute, last.Second, 999);
					break;

				case TimeHierarchyLevel.Millisecond:
					periodBegin = begin;
					periodLast = last;
					break;

				case TimeHierarchyLevel.IsoYear:
				case TimeHierarchyLevel.IsoWeek:
					throw new InvalidOperationException($"Invalid time hierarchy level {level}");
			}
		}

		/// <summary>
		/// Fiscal range for the non-continuous generators, chosen by the coarsest sorted level.
		/// When that is Quarter or Month, the range is one fiscal year from the fiscal start in
		/// begin's year, whatever last is. Otherwise, begin and last are widened to whole fiscal
		/// years as in BeginEndLevelFiscal, except that a last before its year's fiscal start
		/// leaves periodLast on that start date.
		/// </summary>
		private static void BeginEndHierarchyFiscal(DateTime begin, DateTime last, List<TimeHierarchyLevel> sortedLevels, int monthsOffset, out DateTime periodBegin, out DateTime periodLast, out bool beginPartial, out bool endPartial)
		{
			var levelAbove = sortedLevels[0];
			var profitMonthOrQuarter = 13 + monthsOffset;
			profitMonthOrQuarter = profitMonthOrQuarter > 12 ? profitMonthOrQuarter - 12 : profitMonthOrQuarter;

			beginPartial = false;
			endPartial = false;

			if (levelAbove == TimeHierarchyLevel.Quarter || levelAbove == TimeHierarchyLevel.Month)
			{
				var tempFY = new DateTime(begin.Year, profitMonthOrQuarter, 1);
				periodBegin = tempFY;
				// A fiscal year that starts in year 9999 cannot run a full twelve months, so it is
				// marked partial and capped one month before MaxValue.
				if (periodBegin.Year == DateTime.MaxValue.Year)
				{
					endPartial = true;
					periodLast = DateTime.MaxValue.AddMonths(-1);
				}
				else
				{
					periodLast = tempFY.AddYears(1).AddMilliseconds(-1);
				}
			}
			else
			{
				periodBegin = new DateTime(begin.Year, profitMonthOrQuarter, 1);
				if (periodBegin > begin)
				{
					if (periodBegin.Year == DateTime.MinValue.Year)
					{
						beginPartial = true;
					}
					else
					{
						periodBegin = periodBegin.AddYears(-1);
					}
				}

				periodLast = new DateTime(last.Year, profitMonthOrQuarter, 1);
				if (periodLast <= last)
				{
					if (periodLast.Year == DateTime.MaxValue.Year)
					{
						endPartial = true;
					}
					else
					{
						periodLast = periodLast.AddYears(1).AddMilliseconds(-1);
					}
				}
			}
		}

		/// <summary>
		/// Picks the range to generate for a non-continuous hierarchy from its coarsest level. It
		/// needs to be just wide enough for every combination of the finer date parts to appear.
		/// Year and week-based hierarchies use whole years. Sub-day coarsest levels use a single
		/// day, hour, minute or second around start.
		/// </summary>
		private static void BeginEndHierarchy(DateTime start, DateTime last, List<TimeHierarchyLevel> sortedLevels, out DateTime periodStart, out DateTime periodLast)
		{
			TimeHierarchyLevel levelAbove = sortedLevels[0];

			DayOfWeek firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

			switch (levelAbove)
			{
				case TimeHierarchyLevel.Year:
				case TimeHierarchyLevel.Week:
				case TimeHierarchyLevel.YearAndWeek:
					periodStart = new DateTime(start.Year, 1, 1);
					periodLast = new DateTime(last.Year, 12, 31, 23, 59, 59, 999);
					break;

				case TimeHierarchyLevel.Quarter:
				case TimeHierarchyLevel.Month:
					// Quarter and Month values repeat every calendar year, so when no week or day
					// level is involved, one year starting in start's year is enough.
					if (IsSimple(sortedLevels))
					{
						periodStart = new DateTime(start.Year, 1, 1);
						periodLast = new DateTime(start.Year, 12, 31, 23, 59, 59, 999);
					}
					else
					{
						periodStart = new DateTime(start.Year, 1, 1);
						periodLast = new DateTime(last.Year, 12, 31, 23, 59, 59, 999);
					}
					break;

				case TimeHierarchyLevel.DayOfYear:
					if (sortedLevels.Contains(TimeHierarchyLevel.DayOfWeek))
					{
						periodStart = new DateTime(start.Year, 1, 1);
						periodLast = new DateTime(last.Year, 12, 31, 23, 59, 59, 999);
					}
					else if (sortedLevels.Contains(TimeHierarchyLevel.DayOfMonth))
					{
						// The fixed range begins in 2000, a leap year, so day 366 is produced.
						// With DayOfMonth also present the range spans two years.
						periodStart = new DateTime(2000, 1, 1);
						periodLast = periodStart.AddYears(2);
					}
					else
					{
						periodStart = new DateTime(2000, 1, 1);
						periodLast = periodStart.AddYears(1);
					}
					break;

				case TimeHierarchyLevel.DayOfMonth:
					if (sortedLevels.Contains(TimeHierarchyLevel.DayOfWeek))
					{
						periodStart = new DateTime(start.Year, 1, 1);
						periodLast = new DateTime(last.Year, 12, 31, 23, 59, 59, 999);
					}
					else
					{
						periodStart = new DateTime(start.Year, 1, 1);
						// 31 days from January 1 yields day-of-month values 1 through 31.
						periodLast = periodStart.AddDays(31);
					}
					break;

				case TimeHierarchyLevel.DayOfWeek:
					periodStart = StartOfWeek(start, TimeHierarchyLevel.Week, firstDayOfWeek);
					// One week starting at the culture's first day of the week covers every
					// weekday once.
					if (TryGetNextWeek(periodStart, TimeHierarchyLevel.Week, firstDayOfWeek, out var periodEndOfWeek))
					{
						periodLast = periodEndOfWeek.AddMilliseconds(-1);
					}
					else
					{
						periodLast = DateTime.MaxValue;
					}
					break;

				case TimeHierarchyLevel.Hour:
					periodStart = new DateTime(start.Year, start.Month, start.Day);
					periodLast = new DateTime(start.Year, start.Month, start.Day, 23, 59, 59, 999);
					break;

				case TimeHierarchyLevel.Minute:
					periodStart = new DateTime(start.Year, start.Month, start.Day, start.Hour, 0, 0);
					periodLast = new DateTime(start.Year, start.Month, start.Day, start.Hour, 59, 59, 999);
					break;

				case TimeHierarchyLevel.Second:
					periodStart = new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, 0);
					periodLast = new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, 59, 999);
					break;

				case TimeHierarchyLevel.Millisecond:
					periodStart = new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, start.Second);
					// One whole second from start's truncated second yields all 1000 millisecond
					// values.
					periodLast = periodStart.AddSeconds(1);
					break;

				case TimeHierarchyLevel.IsoYear:
				case TimeHierarchyLevel.IsoWeek:
					throw new InvalidOperationException($"Invalid time hierarchy level {levelAbove}");

				default:
					periodStart = new DateTime(start.Year, 1, 1);
					periodLast = new DateTime(last.Year, 12, 31, 23, 59, 59, 999);
					break;
			}
		}

		/// <summary>
		/// True only when each pair of adjacent levels nests per
		/// IsContinuousAndDecreasingSplitting, and the range fits within one cycle of the first
		/// level, so no combination of date parts repeats. Example: Month levels from 2020-03-15 to
		/// 2021-02-20 fit, because last is before 2021-03-01.
		/// </summary>
		private static bool IsContinuous(DateTime start, DateTime last, IList<TimeHierarchyLevel> levels)
		{
			bool returnValue = false;
			for (int i = 1; i < levels.Count; i++)
			{
				if (!IsContinuousAndDecreasingSplitting(levels[i - 1], levels[i]))
				{
					return false;
				}
			}

			var firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			DateTime tempStart;
			switch (levels[0])
			{
				// Year could be considered continuous due to year boundaries always hit exactly, but to be safe, we treat it as having continuous ranges
				case TimeHierarchyLevel.Year:
				case TimeHierarchyLevel.IsoYear:
					returnValue = true;
					break;

				case TimeHierarchyLevel.Quarter:
					tempStart = new DateTime(start.Year, (((start.Month - 1) / 3) * 3) + 1, 1);
					// The year 9999 case is accepted outright, because AddYears(1) would overflow
					// there.
					returnValue = tempStart.Year == DateTime.MaxValue.Year || last < tempStart.AddYears(1);
					break;

				case TimeHierarchyLevel.Month:
					tempStart = new DateTime(start.Year, start.Month, 1);
					returnValue = tempStart.Year == DateTime.MaxValue.Year || last < tempStart.AddYears(1);
					break;

				case TimeHierarchyLevel.YearAndWeek:
					returnValue = true; // Will always hit at least the calendar year exactly as the year under YearAndWeek level is under the calendar culture
					break;

				case TimeHierarchyLevel.Week:
					tempStart = StartOfWeek(start, TimeHierarchyLevel.Year, firstDayOfWeek);
					returnValue = tempStart.Year == DateTime.MaxValue.Year || last < tempStart.AddYears(1);
					break;

				case TimeHierarchyLevel.DayOfYear:
					tempStart = new DateTime(start.Year, start.Month, start.Day);
					if (tempStart.Year == DateTime.MaxValue.Year)
					{
						returnValue = true;
					}
					else
					{
						DateTime tempEnd = tempStart.AddDays(365);
						if (last < tempEnd)
						{
							returnValue = true;
						}
						else
						{
							tempEnd = tempStart.AddDays(366);
							// A range of exactly 366 days is still continuous unless last falls on
							// the same day of year as start, in which case that day would repeat.
							returnValue = last < tempEnd && start.DayOfYear != last.DayOfYear; // day of year is 1-365/366, so last can only be end of date if there are data for the day 366 days from now, and that aren't the original start day
						}
					}

					break;

				case TimeHierarchyLevel.DayOfMonth:
					tempStart = new DateTime(start.Year, start.Month, start.Day);
					returnValue = tempStart >= new DateTime(DateTime.MaxValue.Year, DateTime.MaxValue.Month, 1) || last < tempStart.AddMonths(1);
					break;

				case TimeHierarchyLevel.DayOfWeek: // Periods back to back every 7 days
					tempStart = new DateTime(start.Year, start.Month, start.Day);
					returnValue = tempStart >= new DateTime(DateTime.MaxValue.AddDays(-7).Year, DateTime.MaxValue.AddDays(-7).Month, DateTime.MaxValue.AddDays(-7).Day) || last < tempStart.AddDays(7);
					break;

				case TimeHierarchyLevel.Hour:
					tempStart = new DateTime(start.Year, start.Month, start.Day);
					returnValue = tempStart >= new DateTime(DateTime.MaxValue.Year, DateTime.MaxValue.Month, DateTime.MaxValue.Day) || last < tempStart.AddHours(24);
					break;

				case TimeHierarchyLevel.Minute:
					tempStart = new DateTime(start.Year, start.Month, start.Day, start.Hour, 0, 0);
					returnValue = tempStart >= new DateTime(DateTime.MaxValue.Year, DateTime.MaxValue.Month, DateTime.MaxValue.Day, 23, 0, 0) || last < tempStart.AddHours(1);
					break;

				case TimeHierarchyLevel.Second:
					tempStart = new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, 0);
					returnValue = tempStart >= new DateTime(DateTime.MaxValue.Year, DateTime.MaxValue.Month, DateTime.MaxValue.Day, 23, 59, 0) || last < tempStart.AddMinutes(1);
					break;

				case TimeHierarchyLevel.Millisecond:
					tempStart = new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, start.Second);
					returnValue = tempStart >= new DateTime(DateTime.MaxValue.Year, DateTime.MaxValue.Month, DateTime.MaxValue.Day, 23, 59, 59) || last < tempStart.AddSeconds(1);
					break;
			}

			return returnValue;
		}

		/// <summary>
		/// Decides whether every period of levelBelow lies inside one period of levelAbove, per the
		/// table below. Any pair not listed returns false. With IsoWeek as levelAbove, only IsoWeek
		/// itself passes.
		/// </summary>
		private static bool IsContinuousAndDecreasingSplitting(TimeHierarchyLevel levelAbove, TimeHierarchyLevel levelBelow)
		{
			// Think of it as the "stair step" method, where the pipe smooth stairs to the right can decrease (or be equal) in size each time
			if (levelAbove == levelBelow)
			{
				return true;
			}

			// Within ISO it's only continuous if both are ISO levels
			switch (levelAbove)
			{
				case TimeHierarchyLevel.IsoYear:
					return levelBelow == TimeHierarchyLevel.IsoYear || levelBelow == TimeHierarchyLevel.IsoWeek;

				// Year splits into quarters, months and day of years
				case TimeHierarchyLevel.Year:
					return levelBelow == TimeHierarchyLevel.Year || levelBelow == TimeHierarchyLevel.Quarter || levelBelow == TimeHierarchyLevel.Month || levelBelow == TimeHierarchyLevel.YearAndWeek || levelBelow == TimeHierarchyLevel.DayOfYear;

				// Quarter splits into months and week and day of year
				case TimeHierarchyLevel.Quarter:
					return levelBelow == TimeHierarchyLevel.Quarter || levelBelow == TimeHierarchyLevel.Month || levelBelow == TimeHierarchyLevel.YearAndWeek || levelBelow == TimeHierarchyLevel.Week || levelBelow == TimeHierarchyLevel.DayOfYear;

				// Month splits into days
				case TimeHierarchyLevel.Month:
					return levelBelow == TimeHierarchyLevel.Month || levelBelow == TimeHierarchyLevel.YearAndWeek || levelBelow == TimeHierarchyLevel.Week || levelBelow == TimeHierarchyLevel.DayOfYear || levelBelow == TimeHierarchyLevel.DayOfMonth;

				// Week split into day if weeks are split in the same "cut", but calendar culture might bind YearAndWeek to smaller days than year has (for example the French one)
				case TimeHierarchyLevel.YearAndWeek:
					return levelBelow == TimeHierarchyLevel.YearAndWeek || levelBelow == TimeHierarchyLevel.Week || levelBelow == TimeHierarchyLevel.DayOfYear || levelBelow == TimeHierarchyLevel.DayOfMonth || levelBelow == TimeHierarchyLevel.DayOfWeek;

				// Week split into day, but French culture might not have week reference year the same
				case TimeHierarchyLevel.Week:
					return levelBelow == TimeHierarchyLevel.Week || levelBelow == TimeHierarchyLevel.YearAndWeek || levelBelow == TimeHierarchyLevel.DayOfYear || levelBelow == TimeHierarchyLevel.DayOfMonth || levelBelow == TimeHierarchyLevel.DayOfWeek;

				// Day histograms is only difference
				case TimeHierarchyLevel.DayOfYear:
				case TimeHierarchyLevel.DayOfMonth:
				case TimeHierarchyLevel.DayOfWeek:
					return levelBelow != TimeHierarchyLevel.Minute && levelBelow != TimeHierarchyLevel.Second && levelBelow != TimeHierarchyLevel.Millisecond;

				// Hour splits into minutes, seconds and... milliseconds (but milliseconds are close and some locales (France) might twist away from Hour date part)
				case TimeHierarchyLevel.Hour:
					return levelBelow != TimeHierarchyLevel.Second && levelBelow != TimeHierarchyLevel.Millisecond;

				// Minute splits into seconds and... milliseconds
				case TimeHierarchyLevel.Minute:
					return levelBelow != TimeHierarchyLevel.Millisecond;

				// Second can't split in to specific sub date parts that are not already covered
				case TimeHierarchyLevel.Second:
					return true;

				// Millisecond also can't
				case TimeHierarchyLevel.Millisecond:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true only when there is no week or day level. Those levels can repeat or
		/// straddle coarser boundaries, so their presence forces deduplication and wider ranges.
		/// </summary>
		private static bool IsSimple(IEnumerable<TimeHierarchyLevel> levels)
		{
			foreach (TimeHierarchyLevel level in levels)
			{
				if (level == TimeHierarchyLevel.YearAndWeek ||
					level == TimeHierarchyLevel.Week ||
					level == TimeHierarchyLevel.DayOfYear ||
					level == TimeHierarchyLevel.DayOfWeek ||
					level == TimeHierarchyLevel.DayOfMonth)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// When true, the generated list has no duplicate combinations and MakeUniqueHierarchy is
		/// skipped. Continuity is checked on the sorted levels, and simplicity on the user's
		/// levels.
		/// </summary>
		private static bool IsUniquelyGenerable(DateTime start, DateTime last, IEnumerable<TimeHierarchyLevel> levels, List<TimeHierarchyLevel> sortedLevels)
		{
			return IsContinuous(start, last, sortedLevels) && IsSimple(levels);
		}

		/// <summary>
		/// Returns -1 when a is coarser than b, 1 when a is finer, and 0 for the same level or
		/// levels in one equivalence group: Year with IsoYear, the three week levels, and the three
		/// day levels. Example: (Year, Month) gives -1 and (Hour, Week) gives 1. If no case
		/// matches, it compares the enum's integer values.
		/// </summary>
		private static int CompareGranularity(TimeHierarchyLevel a, TimeHierarchyLevel b)
		{
			bool IsYearLike(TimeHierarchyLevel level)
			{
				return level == TimeHierarchyLevel.Year || level == TimeHierarchyLevel.IsoYear;
			}

			if (a == b)
			{
				return 0;
			}

			switch (a)
			{
				case TimeHierarchyLevel.Year:
					if (b == TimeHierarchyLevel.IsoYear)
					{
						return 0;
					}

					return -1;

				case TimeHierarchyLevel.IsoYear:
					if (b == TimeHierarchyLevel.Year)
					{
						return 0;
					}

					return -1;

				case TimeHierarchyLevel.Quarter:
					if (IsYearLike(b))
					{
						return 1;
					}

					return -1;

				case TimeHierarchyLevel.Month:
					if (IsYearLike(b) || b == TimeHierarchyLevel.Quarter)
					{
						return 1;
					}

					return -1;

				case TimeHierarchyLevel.Week:
				case TimeHierarchyLevel.YearAndWeek:
				case TimeHierarchyLevel.IsoWeek:
					switch (b)
					{
						case TimeHierarchyLevel.Year:
						case TimeHierarchyLevel.Quarter:
						case TimeHierarchyLevel.Month:
						case TimeHierarchyLevel.IsoYear:
							return 1;
						case TimeHierarchyLevel.Week:
						case TimeHierarchyLevel.YearAndWeek:
						case TimeHierarchyLevel.IsoWeek:
							return 0;
						case TimeHierarchyLevel.DayOfYear:
						case TimeHierarchyLevel.DayOfMonth:
						case TimeHierarchyLevel.DayOfWeek:
						case TimeHierarchyLevel.Hour:
						case TimeHierarchyLevel.Minute:
						case TimeHierarchyLevel.Second:
						case TimeHierarchyLevel.Millisecond:
							return -1;
					}

					break;

				case TimeHierarchyLevel.DayOfYear:
				case TimeHierarchyLevel.DayOfMonth:
				case TimeHierarchyLevel.DayOfWeek:
					switch (b)
					{
						case TimeHierarchyLevel.Year:
						case TimeHierarchyLevel.Quarter:
						case TimeHierarchyLevel.Month:
						case TimeHierarchyLevel.Week:
						case TimeHierarchyLevel.YearAndWeek:
						case TimeHierarchyLevel.IsoYear:
						case TimeHierarchyLevel.IsoWeek:
							return 1;
						case TimeHierarchyLevel.DayOfYear:
						case TimeHierarchyLevel.DayOfMonth:
						case TimeHierarchyLevel.DayOfWeek:
							return 0;
						case TimeHierarchyLevel.Hour:
						case TimeHierarchyLevel.Minute:
						case TimeHierarchyLevel.Second:
						case TimeHierarchyLevel.Millisecond:
							return -1;
					}

					break;

				case TimeHierarchyLevel.Hour:
					if (b == TimeHierarchyLevel.Minute || b == TimeHierarchyLevel.Second || b == TimeHierarchyLevel.Millisecond)
					{
						return -1;
					}

					return 1;

				case TimeHierarchyLevel.Minute:
					if (b == TimeHierarchyLevel.Second || b == TimeHierarchyLevel.Millisecond)
					{
						return -1;
					}

					return 1;

				case TimeHierarchyLevel.Second:
					if (b == TimeHierarchyLevel.Millisecond)
					{
						return -1;
					}

					return 1;

				case TimeHierarchyLevel.Millisecond:
					return 1;
			}

			if (a >= b)
			{
				return 1;
			}

			return -1;
		}
		#region Support classes: Comparers

		/// <summary>
		/// Sorts levels coarse to fine in the listed order. The ISO levels are not listed, so
		/// Array.IndexOf returns -1 for them and they sort before every other level.
		/// </summary>
		private class TimeHierarchyLevelComparer : IComparer<TimeHierarchyLevel>
		{
			static readonly TimeHierarchyLevel[] Order =
			{
				TimeHierarchyLevel.Year,
				TimeHierarchyLevel.Quarter,
				TimeHierarchyLevel.Month,
				TimeHierarchyLevel.YearAndWeek,
				TimeHierarchyLevel.Week,
				TimeHierarchyLevel.DayOfYear,
				TimeHierarchyLevel.DayOfMonth,
				TimeHierarchyLevel.DayOfWeek,
				TimeHierarchyLevel.Hour,
				TimeHierarchyLevel.Minute,
				TimeHierarchyLevel.Second,
				TimeHierarchyLevel.Millisecond
			};

			public int Compare(TimeHierarchyLevel x, TimeHierarchyLevel y)
			{
				int xIndex = Array.IndexOf(Order, x);
				int yIndex = Array.IndexOf(Order, y);
				if (xIndex < yIndex)
				{
					return -1;
				}

				if (xIndex > yIndex)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Compares by ISO week number only. Dates from different years that share a week number
		/// compare equal, which lets a week-first hierarchy group them.
		/// </summary>
		private class DateTimeIsoWeekComparer : IComparer<DateTime>
		{
			public int Compare(DateTime x, DateTime y)
			{
				int iso1 = x.GetIsoWeek();
				int iso2 = y.GetIsoWeek();
				if (iso1 < iso2)
				{
					return -1;
				}

				if (iso1 > iso2)
				{
					return 1;
				}

				return 0;
			}
		}

		private class DateTimeDayOfYearComparer : IComparer<DateTime>
		{
			public int Compare(DateTime x, DateTime y)
			{
				int doy1 = x.DayOfYear;
				int doy2 = y.DayOfYear;
				if (doy1 < doy2)
				{
					return -1;
				}

				if (doy1 > doy2)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Uses the culture's calendar captured at construction, so day-of-month values follow that
		/// calendar.
		/// </summary>
		private class DateTimeDayOfMonthComparer : IComparer<DateTime>
		{
			private readonly Calendar calendar;
			public DateTimeDayOfMonthComparer()
			{
				this.calendar = Thread.CurrentThread.CurrentCulture.Calendar;
			}

			public int Compare(DateTime x, DateTime y)
			{
				int dom1 = this.calendar.GetDayOfMonth(x);
				int dom2 = this.calendar.GetDayOfMonth(y);
				if (dom1 < dom2)
				{
					return -1;
				}

				if (dom1 > dom2)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Rotates weekday numbers so that the culture's first day is 0. With Monday first, Monday
		/// gives 0 and Sunday gives (0 - 1 + 7) % 7 = 6.
		/// </summary>
		private class DateTimeDayOfWeekComparer : IComparer<DateTime>
		{
			private readonly DayOfWeek firstDayOfWeek;

			public DateTimeDayOfWeekComparer()
			{
				this.firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			}

			public int Compare(DateTime x, DateTime y)
			{
				int dow1 = ((int)x.DayOfWeek - (int)this.firstDayOfWeek + 7) % 7;
				int dow2 = ((int)y.DayOfWeek - (int)this.firstDayOfWeek + 7) % 7;
				if (dow1 < dow2)
				{
					return -1;
				}

				if (dow1 > dow2)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Orders by year × 100 + week. A date within the first seven days of the year whose week
		/// is above 50 counts toward the previous year. Example: if the calendar reports week 53
		/// for 2021-01-01, its key is 202053, so it sorts with the end of 2020.
		/// </summary>
		private class DateTimeYearAndWeekComparer : IComparer<DateTime>
		{
			private readonly DayOfWeek firstDayOfWeek;
			private readonly Calendar calendar;
			private readonly CalendarWeekRule weekRule;

			public DateTimeYearAndWeekComparer()
			{
				var culture = Thread.CurrentThread.CurrentCulture;
				this.firstDayOfWeek = culture.DateTimeFormat.FirstDayOfWeek;
				this.calendar = culture.Calendar;
				this.weekRule = culture.DateTimeFormat.CalendarWeekRule;
			}

			public int Compare(DateTime x, DateTime y)
			{
				int xWeek = this.calendar.GetWeekOfYear(x, this.weekRule, this.firstDayOfWeek);
				int yWeek = this.calendar.GetWeekOfYear(y, this.weekRule, this.firstDayOfWeek);
				int xYear = x.Year - (x.DayOfYear < 8 && xWeek > 50 ? 1 : 0);
				int yYear = y.Year - (y.DayOfYear < 8 && yWeek > 50 ? 1 : 0);
				var xValue = (xYear * 100) + xWeek;
				var yValue = (yYear * 100) + yWeek;
				if (xValue < yValue)
				{
					return -1;
				}

				if (xValue > yValue)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Compares week numbers from the culture's calendar and week rule only. The same week
		/// number in different years compares equal.
		/// </summary>
		private class DateTimeWeekComparer : IComparer<DateTime>
		{
			private readonly DayOfWeek firstDayOfWeek;
			private readonly Calendar calendar;
			private readonly CalendarWeekRule weekRule;

			public DateTimeWeekComparer()
			{
				var culture = Thread.CurrentThread.CurrentCulture;
				this.firstDayOfWeek = culture.DateTimeFormat.FirstDayOfWeek;
				this.calendar = culture.Calendar;
				this.weekRule = culture.DateTimeFormat.CalendarWeekRule;
			}

			public int Compare(DateTime x, DateTime y)
			{
				int xWeek = this.calendar.GetWeekOfYear(x, this.weekRule, this.firstDayOfWeek);
				int yWeek = this.calendar.GetWeekOfYear(y, this.weekRule, this.firstDayOfWeek);
				if (xWeek < yWeek)
				{
					return -1;
				}

				if (xWeek > yWeek)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Compares only the calendar year, so the sort passes for finer levels decide the order
		/// within a year.
		/// </summary>
		private class DateTimeYearComparer : IComparer<DateTime>
		{
			public int Compare(DateTime x, DateTime y)
			{
				if (x.Year < y.Year)
				{
					return -1;
				}

				if (x.Year > y.Year)
				{
					return 1;
				}

				return
					0;
			}
		}

		/// <summary>
		/// Compares month numbers alone, so the same month in different years compares equal.
		/// </summary>
		private class DateTimeMonthComparer : IComparer<DateTime>
		{
			public int Compare(DateTime x, DateTime y)
			{
				if (x.Month < y.Month)
				{
					return -1;
				}

				if (x.Month > y.Month)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// (Month + 2) / 3 maps months 1–12 to quarters 1–4. Example: April (4) gives 2.
		/// </summary>
		private class DateTimeQuarterComparer : IComparer<DateTime>
		{
			public int Compare(DateTime x, DateTime y)
			{
				int quarterX = (x.Month + 2) / 3;
				int quarterY = (y.Month + 2) / 3;
				if (quarterX < quarterY)
				{
					return -1;
				}

				if (quarterX > quarterY)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Hour of day only. The date is ignored, so the same hour on different days compares
		/// equal.
		/// </summary>
		private class DateTimeHourComparer : IComparer<DateTime>
		{
			public int Compare(DateTime x, DateTime y)
			{
				int h1 = x.Hour;
				int h2 = y.Hour;
				if (h1 < h2)
				{
					return -1;
				}

				if (h1 > h2)
				{
					return 1;
				}

				return
					0;
			}
		}

		/// <summary>
		/// Minute of the hour only, regardless of hour or date.
		/// </summary>
		private class DateTimeMinuteComparer : IComparer<DateTime>
		{
			public int Compare(DateTime x, DateTime y)
			{
				int h1 = x.Minute;
				int h2 = y.Minute;
				if (h1 < h2)
				{
					return -1;
				}

				if (h1 > h2)
				{
					return 1;
				}

				return
					0;
			}
		}

		/// <summary>
		/// Second of the minute only.
		/// </summary>
		private class DateTimeSecondComparer : IComparer<DateTime>
		{
			public int Compare(DateTime x, DateTime y)
			{
				int h1 = x.Second;
				int h2 = y.Second;
				if (h1 < h2)
				{
					return -1;
				}

				if (h1 > h2)
				{
					return 1;
				}

				return
					0;
			}
		}

		/// <summary>
		/// Millisecond of the second only.
		/// </summary>
		private class DateTimeMillisecondComparer : IComparer<DateTime>
		{
			public int Compare(DateTime x, DateTime y)
			{
				int h1 = x.Millisecond;
				int h2 = y.Millisecond;
				if (h1 < h2)
				{
					return -1;
				}

				if (h1 > h2)
				{
					return 1;
				}

				return
					0;
			}
		}

		/// <summary>
		/// Computes the integer date part of one level for a date. MakeUniqueHierarchy uses it to
		/// find duplicates, and CreateBinNames uses it to build labels. It captures the thread
		/// culture's week rule, first day and calendar when constructed.
		/// </summary>
		private class DateTimeDatePartCalculator
		{
			private readonly DayOfWeek firstDayOfWeek;
			private readonly Calendar calendar;
			private readonly CalendarWeekRule weekRule;

			public DateTimeDatePartCalculator()
			{
				var culture = Thread.CurrentThread.CurrentCulture;
				this.firstDayOfWeek = culture.DateTimeFormat.FirstDayOfWeek;
				this.calendar = culture.Calendar;
				this.weekRule = culture.DateTimeFormat.CalendarWeekRule;
			}

			/// <summary>
			/// Only Quarter, Month, Week, DayOfWeek and Hour have their own formatters. Every other
			/// level returns null, and CreateBinNames falls back to the integer formatter for
			/// those.
			/// </summary>
			public static DatePartFormatter GetFormatter(TimeHierarchyLevel level)
			{
				switch (level)
				{
					case TimeHierarchyLevel.Quarter:
						return new QuarterFormatter();

					case TimeHierarchyLevel.Month:
						return new MonthFormatter();

					case TimeHierarchyLevel.Week:
						return new WeekFormatter();

					case TimeHierarchyLevel.DayOfWeek:
						return new DayOfWeekFormatter();

					case TimeHierarchyLevel.Hour:
						return new HourFormatter();

					default:
						return null;
				}
			}

			public int GetDatePart(TimeHierarchyLevel level, DateTime d)
			{
				switch (level)
				{
					case TimeHierarchyLevel.Year:
						return d.Year;
					case TimeHierarchyLevel.IsoYear:
						return d.GetIsoYear();
					case TimeHierarchyLevel.Quarter:
						return ((d.Month - 1) / 3) + 1;
					case TimeHierarchyLevel.Month:
						return d.Month;
					case TimeHierarchyLevel.YearAndWeek:
						// Combines year and week as year × 100 + week. Example: week 14 of 2020
						// gives 202014.
						return (100 * d.Year) + this.GetDatePart(TimeHierarchyLevel.Week, d);
					case TimeHierarchyLevel.Week:
						return this.calendar.GetWeekOfYear(d, this.weekRule, this.firstDayOfWeek);
					case TimeHierarchyLevel.IsoWeek:
						return d.GetIsoWeek();
					case TimeHierarchyLevel.DayOfYear:
						return d.DayOfYear;
					case TimeHierarchyLevel.DayOfMonth:
						return this.calendar.GetDayOfMonth(d);
					case TimeHierarchyLevel.DayOfWeek:
						// Raw enum value with Sunday as 0, not rotated by the culture's first day.
						return (int)d.DayOfWeek;
					case TimeHierarchyLevel.Hour:
						return d.Hour;
					case TimeHierarchyLevel.Minute:
						return d.Minute;
					case TimeHierarchyLevel.Second:
						return d.Second;
					case TimeHierarchyLevel.Millisecond:
						return d.Millisecond;
					default:
						// Unknown levels give -1. That value still differs from the int.MinValue
						// starting values in MakeUniqueHierarchy.
						return -1;
				}
			}
		}
		#endregion
	}
}
