/*
 * Declares one DateDiff overload for each allowed pair of date or time argument types. Each
 * overload takes a leading string, then the two typed values, and returns a Real. No row
 * computation is written here. The class supplies display metadata and a query operator name that
 * encodes both argument types. AddMethods is the only place that creates instances.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// The fixed method for the DateDiff function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DateDiffMethod : NcfeMethodBase, IPublicMethod
	{
		/// <summary>
		/// These fields are read only by QueryOperatorName and mirror the second and third declared
		/// argument types.
		/// </summary>
		private readonly DataType firstArgumentType;
		private readonly DataType secondArgumentType;

		/// <summary>
		/// The constructor is private, so overloads come only from AddMethods. The declared
		/// arguments are always the string followed by the two given types.
		/// </summary>
		private DateDiffMethod(DataType firstArgumentType, DataType secondArgumentType)
			: base("DateDiff", DataType.Real, CalculationType.Columns(new[] { DataType.String, firstArgumentType, secondArgumentType }))
		{
			this.firstArgumentType = firstArgumentType;
			this.secondArgumentType = secondArgumentType;
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.DateDiffMethod_DisplayName;
			}
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.DateDiffMethod_Description;
			}
		}

		/// <inheritdoc />
		public string Section
		{
			get
			{
				return Sections.DateAndTimeFunctions;
			}
		}

		/// <inheritdoc />
		public override bool RowBased
		{
			get { return true; }
		}

		internal override string QueryOperatorName
		{
			// The key joins the name, the literal $3$, the first type string, $ and the second
			// type string. For example, Date with DateTime gives DateDiff$3$, the Date string, $
			// and the DateTime string.
			get { return Name + "$3$" + firstArgumentType?.ToString() + "$" + secondArgumentType?.ToString(); }
		}

        /// <summary>
        /// Seven overloads are added: the three same-type pairs plus Time-DateTime, Date-DateTime,
        /// DateTime-Date and DateTime-Time. Date with Time in either order is not registered here.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new DateDiffMethod(DataType.Time, DataType.Time));
            dataMethods.Add(new DateDiffMethod(DataType.Date, DataType.Date));
			dataMethods.Add(new DateDiffMethod(DataType.DateTime, DataType.DateTime));

			dataMethods.Add(new DateDiffMethod(DataType.Time, DataType.DateTime));
			dataMethods.Add(new DateDiffMethod(DataType.Date, DataType.DateTime));
			dataMethods.Add(new DateDiffMethod(DataType.DateTime, DataType.Date));
			dataMethods.Add(new DateDiffMethod(DataType.DateTime, DataType.Time));
        }
	}
}
