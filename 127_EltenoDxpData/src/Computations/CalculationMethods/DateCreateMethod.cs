/*
 * Registers a row function named Date that builds a calendar date from three integer columns, read
 * as year, month and day, and returns the Date type. The base constructor receives
 * RemoveNullValues and the argument list. CalculateRowValueCore turns a combination that DateTime
 * rejects into a null row instead of an error.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// The fixed method for the Date function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DateCreateMethod : RowMethod<DateTime>
	{
		/// <summary>
		/// Constructs a new instance of <see cref="DateCreateMethod"/>.
		/// </summary>
		public DateCreateMethod() : base("Date", "Elteno", DataType.Date, MethodProperties.RemoveNullValues, SpecifyArgumentTypes())
		{
		}

		/// <inheritdoc />
		public override string Description
		{
			get
			{
				return Resources.DateMethod_Description;
			}
		}

		/// <inheritdoc />
		public override string Section
		{
			get
			{
				return Sections.ConversionFunctions;
			}
		}

		/// <inheritdoc />
		public override string DisplayName
		{
			get
			{
				return Resources.DateMethod_DisplayName;
			}
		}

		/// <summary>
		/// The query key is the bare name Date, because only one signature exists.
		/// </summary>
		internal override string QueryOperatorName => Name;

		/// <inheritdoc />
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
		{
			try
			{
				var year = arguments[0] as DataValue<int>;
				var month = arguments[1] as DataValue<int>;
				var day = arguments[2] as DataValue<int>;
				// The DateTime constructor throws ArgumentOutOfRangeException, which is an
				// ArgumentException, for values such as month 13. With 2023, 2, 30 the catch below
				// sets this row to null.
				result.ValidValue = new DateTime(year.ValidValue, month.ValidValue, day.ValidValue);
			}
			catch (ArgumentException)
			{
				result.SetNullValue();
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
			Justification = "No-fault code - Parameter is checked by Validation.ThrowIfEmpty.")]
		private static ImmutableList<CalculationType> SpecifyArgumentTypes()
		{
			// The order here is the index order used in CalculateRowValueCore: 0 is year, 1 is
			// month and 2 is day.
			return CalculationType.Columns(new[] { DataType.Integer, DataType.Integer , DataType.Integer });
		}
	}
}
