/*
 * Gives access to the single table made by a data relationships calculation, and to each statistic
 * column in it. Every column, and the table itself, is found through static identifiers under the
 * OutputColumns group. These are the same identifiers the calculation uses when it registers its
 * output. TryGetColumn turns a public Measure value into one of those identifiers and reports
 * whether a column was found.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Calculations.DataRelationships
{
	/// <summary>
	/// Provides access to the results of a <see cref="DataRelationshipsCalculation"/>.
	/// </summary>
	[PersistenceVersion(3, 0)]
	[Serializable]
	[ApiVersion("2.1.0")]
	public sealed class DataRelationshipsCalculationResults : CalculationResults
	{
		/// <summary>
		/// Property names of the <see cref="DataRelationshipsCalculationResults"/> class.
		/// </summary>
		[ApiVersion("2.1.0")]
		public abstract new class PropertyNames : CalculationResults.PropertyNames
		{
		}

		/// <summary>
		/// These identifiers are shared with DataRelationshipsCalculation. If an identifier or its
		/// name string changes, both the stored results and the lookups in TryGetColumn must change
		/// with it.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal new abstract class CalculationResultsIdentifiers : CalculationResults.CalculationResultsIdentifiers
		{
			public static readonly CalculationResultsIdentifier OutputColumns = CreateIdentifier("OutputColumns");
			public static readonly CalculationResultsIdentifier Y = CreateIdentifier("Y");
			public static readonly CalculationResultsIdentifier X = CreateIdentifier("X");
			public static readonly CalculationResultsIdentifier PValue = CreateIdentifier("p-value");
			public static readonly CalculationResultsIdentifier FStat = CreateIdentifier("FStat");
			public static readonly CalculationResultsIdentifier S2Btwn = CreateIdentifier("S2Btwn");
			public static readonly CalculationResultsIdentifier S2Wthn = CreateIdentifier("S2Wthn");
			public static readonly CalculationResultsIdentifier DfBtwn = CreateIdentifier("dfBtwn");
			public static readonly CalculationResultsIdentifier DfWthn = CreateIdentifier("dfWthn");
			public static readonly CalculationResultsIdentifier Chi2Stat = CreateIdentifier("Chi2-stat");
			public static readonly CalculationResultsIdentifier Df = CreateIdentifier("Df");
			public static readonly CalculationResultsIdentifier HStat = CreateIdentifier("H-stat");
			public static readonly CalculationResultsIdentifier RSq = CreateIdentifier("RSq");
			public static readonly CalculationResultsIdentifier A = CreateIdentifier("Y-intercept (a)");
			public static readonly CalculationResultsIdentifier B = CreateIdentifier("Slope (b)");
			public static readonly CalculationResultsIdentifier R = CreateIdentifier("R");
			public static readonly CalculationResultsIdentifier N = CreateIdentifier("N");
		}

		/// <summary>
		/// The result table.
		/// </summary>
		[ApiVersion("2.1.0")]
		public DataTable OutputTable
		{
			// Returns null before any calculation has registered output columns. Otherwise it
			// returns the table that holds those columns.
			get
			{
				var column = GetColumnsResult(CalculationResultsIdentifiers.OutputColumns);
				if (column == null)
					return null;
				return column.DataTable;
			}
		}

		/// <summary>
		/// Tries to return a column containing the specified result value.
		/// </summary>
		/// <param name="measure"> The result value </param>
		/// <param name="column"> The resulting column, if found. </param>
		/// <returns> A boolean value indicating success or failure. </returns>
		[ApiVersion("2.1.0")]
		public bool TryGetColumn(Measure measure, out DataColumn column)
		{
			// Every measure is looked up inside the OutputColumns group. Which identifiers exist
			// there depends on the method that ran: for example, an Anova run registers S2Btwn but
			// not HStat, and only linear regression with intercept and slope registers A and B.
			switch (measure)
			{
				case Measure.Y:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.Y);
					break;
				case Measure.X:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.X);
					break;
				case Measure.PValue:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.PValue);
					break;
				case Measure.FStat:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.FStat);
					break;
				case Measure.S2Btwn:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.S2Btwn);
					break;
				case Measure.S2Wthn:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.S2Wthn);
					break;
				case Measure.DfBtwn:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.DfBtwn);
					break;
				case Measure.DfWthn:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.DfWthn);
					break;
				case Measure.Chi2Stat:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.Chi2Stat);
					break;
				case Measure.Df:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.Df);
					break;
				case Measure.HStat:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.HStat);
					break;
				case Measure.RSq:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.RSq);
					break;
				case Measure.R:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.R);
					break;
				case Measure.N:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.N);
					break;
				// The lower-case measures a and b map to the intercept (A) and slope (B)
				// identifiers.
				case Measure.a:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.A);
					break;
				case Measure.b:
					column = GetColumn(CalculationResultsIdentifiers.OutputColumns, CalculationResultsIdentifiers.B);
					break;
				default:
					// A measure value outside this list throws instead of returning false, so
					// false means only that no column was found for a known measure.
					throw new ArgumentException(Localization.FormatInvariant("{0} is not a recognized DataRelationships result column", measure));
			}
			// Success is simply whether GetColumn returned a column; the out value is null when it
			// did not.
			return column != null;
		}

		/// <summary>
		/// Creates empty results; DataRelationshipsCalculation's constructor makes one of these for
		/// each new calculation.
		/// </summary>
		internal DataRelationshipsCalculationResults()
		{
		}

		/// <summary>
		/// Deserialization constructor. All stored results are restored by the base class.
		/// </summary>
		private DataRelationshipsCalculationResults(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// This class keeps no fields of its own, so only the base class data is written.
			base.GetObjectData(info, context);
		}
	}
}
