using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// A range method generating random numbers between two limits.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RandBetweenMethod : ColumnMethod<int>
	{
		/// <summary>
		/// Create a new instance of the RandBetweenMethod.
		/// </summary>
		public RandBetweenMethod()
			: base("RandBetween", "Elteno", false, SpecifyArgumentTypes())
		{
		}

		/// <summary>
		/// The display name of this method.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.RandBetweenMethod_DisplayName; }
		}

		/// <summary>
		/// The description of this method.
		/// </summary>
		public override string Description
		{
			get { return Properties.Resources.RandBetweenMethod_Description; }
		}

		/// <summary>
		/// The section of this method.
		/// </summary>
		public override string Section
		{
			get { return Sections.MathFunctions; }
		}

		internal override string QueryOperatorName
		{
			get
			{
				return this.Name;
			}
		}

		/// <summary>
		/// The main calculation code for the RandBetween method.
		/// </summary>
		/// <param name="columnBuilder">The column builder to use when building the resulting column.</param>
		/// <param name="rowCount">The number of rows in the resulting column.</param>
		/// <param name="arguments">The argument to this method. 0: the column specifying the lower range end, 1: the column specifying the upper range end, 2: the seed column.</param>
		protected override void CalculateColumnCore(ColumnBuilder<int> columnBuilder, int rowCount, IList<IDataColumn> arguments)
		{
			// When there are no rows, the method returns at once, which also skips reading the
			// seed column.
			if (rowCount == 0)
			{
				return;
			}

			CachedDataColumn seedColumn = arguments[2] as CachedDataColumn;

			// A seed is only used when the seed column has exactly one distinct value. With none,
			// or with several, every row is invalid so that the output stays reproducible.
			if (seedColumn.ImplementationColumn.DistinctValues.Count != 1)
			{
				for (int i = 0; i < rowCount; i++)
				{
					columnBuilder.AddInvalidItem();
				}
				return;
			}

			// Seeding from that single value makes the same seed always produce the same sequence.
			int seedValue = (int)seedColumn.ImplementationColumn.DistinctValues[0];
			MersenneTwister random = new MersenneTwister(seedValue);
			var lowerRange = DataColumn.GetImplementationColumn(arguments[0]);
			var upperRange = DataColumn.GetImplementationColumn(arguments[1]);
			IDataPropertyRegistry propertyRegistry = seedColumn.ImplementationColumn.CursorContext.TypeCheckContext.PropertyRegistry;
			GlobalMethodRegistry methodRegistry = seedColumn.ImplementationColumn.CursorContext.TypeCheckContext.GlobalMethodRegistry;
			// A single cursor walks the lower-bound and upper-bound columns together, so that the
			// bounds for a row come from that same row.
			DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(propertyRegistry, methodRegistry, lowerRange, upperRange));
			var lowerRangeCursor = cursorBuilder.Create<int>(lowerRange);
			var upperRangeCursor = cursorBuilder.Create<int>(upperRange);
			using (var cursor = cursorBuilder.Build())
			{
				while (cursor.MoveNext())
				{
					if (lowerRangeCursor.IsCurrentValueValid && upperRangeCursor.IsCurrentValueValid)
					{
						int low = lowerRangeCursor.CurrentValue;
						int high = upperRangeCursor.CurrentValue;
						
						// Bounds given in reverse order are swapped; for example, 10 and 3 are
						// treated as the range 3 to 10.
						if (low > high)
						{
							int temp = high;
							high = low;
							low = temp;
						}

						// Adding one makes the upper bound inclusive for Next, whose upper limit
						// is exclusive, so that 3 and 10 can return 10. At int.MaxValue the value
						// is not incremented, which avoids overflow.
						if (high < int.MaxValue)
							high = high + 1;

						try
						{
							columnBuilder.AddItem(random.Next(low, high));
						}
						catch (ArgumentOutOfRangeException)
						{
							// If the generator rejects the range, the row becomes invalid instead
							// of stopping the column.
							columnBuilder.AddInvalidItem();
						}
					}
					else
					{
						// When either bound is null, that row is invalid, and no random number is
						// drawn for it.
						columnBuilder.AddInvalidItem();
					}
				}
			}
		}

		private static Framework.ImmutableCollections.ImmutableList<CalculationType> SpecifyArgumentTypes()
		{
			return CalculationType.Columns(DataType.Integer, DataType.Integer, DataType.Integer);
		}
	}
}
