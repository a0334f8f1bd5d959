/*
 * Declares DateDiff overloads that return a TimeSpan from two date or time columns, one instance
 * for each ordered type pair. Row-by-row evaluation is disabled because CalculateRowValueCore
 * always throws, so these overloads can only work through queries keyed by QueryOperatorName.
 * AddMethods registers all nine pairs of Date, DateTime and Time.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// The fixed method for the DateDiff function producing a TimeSpan
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DateDiffToTimeSpanMethod : RowMethod<TimeSpan>
	{
		/// <summary>
		/// These fields are kept only to build the query key, and they match the two argument types
		/// given to the base.
		/// </summary>
		private readonly DataType firstArgumentType;
		private readonly DataType secondArgumentType;

		/// <summary>
		/// Constructs a new instance of <see cref="DateDiffToTimeSpanMethod"/>.
		/// </summary>
		public DateDiffToTimeSpanMethod(DataType firstArgumentType, DataType secondArgumentType)
			: base("DateDiff", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(new[] { firstArgumentType, secondArgumentType }))
		{
			this.firstArgumentType = firstArgumentType;
			this.secondArgumentType = secondArgumentType;
		}

		/// <inheritdoc />
		public override string DisplayName
		{
			get
			{
				return Resources.DateDiffMethod_DisplayName;
			}
		}

		/// <inheritdoc />
		public override string Description
		{
			get
			{
				return Resources.DateDiffMethod_Description;
			}
		}

		/// <inheritdoc />
		public override string Section
		{
			get
			{
				return Sections.DateAndTimeFunctions;
			}
		}

		internal override string QueryOperatorName
		{
			// The key begins with a minus sign instead of the method name: -$, then the first type
			// string, $ and the second type string. This keeps it distinct from the DateDiff$3$
			// keys of the Real-returning overloads.
			get { return "-$" + firstArgumentType?.ToString() + "$" + secondArgumentType?.ToString(); }
		}

        /// <summary>
        /// Registers every ordered pair from Date, DateTime and Time, nine in all. This includes
        /// Date with Time in both orders, which DateDiffMethod does not register.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new DateDiffToTimeSpanMethod(DataType.DateTime, DataType.DateTime));
            dataMethods.Add(new DateDiffToTimeSpanMethod(DataType.DateTime, DataType.Time));
            dataMethods.Add(new DateDiffToTimeSpanMethod(DataType.DateTime, DataType.Date));
            dataMethods.Add(new DateDiffToTimeSpanMethod(DataType.Date, DataType.DateTime));
            dataMethods.Add(new DateDiffToTimeSpanMethod(DataType.Date, DataType.Time));
            dataMethods.Add(new DateDiffToTimeSpanMethod(DataType.Date, DataType.Date));
            dataMethods.Add(new DateDiffToTimeSpanMethod(DataType.Time, DataType.DateTime));
            dataMethods.Add(new DateDiffToTimeSpanMethod(DataType.Time, DataType.Time));
            dataMethods.Add(new DateDiffToTimeSpanMethod(DataType.Time, DataType.Date));
        }

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
			Justification = "No-fault code - No arguments to this method.")]
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
		{
			// Any direct row evaluation fails with an InvalidOperationException, so callers must
			// go through the query path.
			throw ExceptionHelper.InvalidOperation("This method is implemented in C++ - use queries instead");
		}
	}
}
