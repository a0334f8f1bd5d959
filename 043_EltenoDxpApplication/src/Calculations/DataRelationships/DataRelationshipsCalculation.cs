/*
 * Runs a data relationships calculation and stores its output as one result table. CalculateCore
 * picks a statistics calculator from the comparison method in the settings. It runs that
 * calculator over the chosen Y and X columns of the source table, limited to the selected rows.
 * GetIdentifiedColumns then labels each returned column with a result identifier, so
 * DataRelationshipsCalculationResults can find it again by measure. The class also feeds the data
 * history and the data overview, and it is serialized through its base class only.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations.DataRelationships;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Calculations.DataRelationships
{
	/// <summary>
	/// Represents a data relationships calculation.
	/// </summary>
	[PersistenceVersion(3, 0)]
	[Serializable]
	[ApiVersion("2.1.0")]
	public sealed class DataRelationshipsCalculation : Calculation<DataRelationshipsCalculationSettings, DataRelationshipsCalculationResults>
	{
		/// <summary>
		/// Property names of the <see cref="DataRelationshipsCalculation"/> class.
		/// </summary>
		[ApiVersion("2.1.0")]
		public abstract new class PropertyNames : Calculation<DataRelationshipsCalculationSettings, DataRelationshipsCalculationResults>.PropertyNames
		{
		}

		/// <summary>
		/// Tells the base class which kind of data pool reference this calculation belongs to.
		/// </summary>
		internal override DataPoolReferenceType DataPoolReferenceType
		{
			get { return DataPoolReferenceType.DataRelationships; }
		}

		/// <summary>
		/// Starts with default settings (linear regression, no columns) and empty results, and the
		/// base class takes ownership of both.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataRelationshipsCalculation()
			: base(new DataRelationshipsCalculationSettings(), new DataRelationshipsCalculationResults())
		{
		}

		/// <inheritdoc/>
		protected override void CalculateCore(ResultAccumulator resultAccumulator)
		{
			// The calculator chosen here decides how many output columns come back and in what
			// order, so it must stay in step with the mapping in GetIdentifiedColumns.
			DataRelationshipsCalculatorBase drCalculator;
			switch (CalculationSettings.ComparisonMethod)
			{
				case ComparisonMethod.Anova:
					drCalculator = new AnovaCalculator();
					break;
				case ComparisonMethod.ChiSquare:
					drCalculator = new ChiSquareCalculator();
					break;
				case ComparisonMethod.KruskalWallis:
					drCalculator = new KruskalWallisCalculator();
					break;
				case ComparisonMethod.LinearRegression:
					// Both linear regression choices use the same calculator; the flag tells it
					// whether to also produce intercept and slope columns.
					drCalculator = new LinearRegressionCalculator(false);
					break;
				case ComparisonMethod.LinearRegressionWithInterceptAndSlope:
					drCalculator = new LinearRegressionCalculator(true);
					break;
				case ComparisonMethod.Spearman:
					drCalculator = new SpearmanCalculator();
					break;
				default:
					// An unrecognised method fails here, before any data is read or any table is
					// added.
					throw new NotSupportedException(Localization.FormatInvariant("{0} is an unknown comparisonmethod.", CalculationSettings.ComparisonMethod));
			}

			// The settings return an empty selection if the source table is gone, every row if no
			// filtering selection is set, and otherwise the filtered rows of that table.
			var selection = CalculationSettings.GetSelectedRows();

			// Y columns are passed before X columns. Disposable objects made while computing go
			// into the accumulator's collection, so they are cleaned up together with the results.
			var outputColumns = drCalculator.Execute(
				Context.GetService<DataManager>(),
				CalculationSettings.SourceDataTable,
				CalculationSettings.YColumns,
				CalculationSettings.XColumns,
				selection,
				resultAccumulator.DisposableCollection);

			// The first run has no output table yet, so the table takes the name of the enclosing
			// Data.Calculation. A later run reuses the current output table's name, so renaming
			// the table survives recalculation.
			string name;
			if (CalculationResults.OutputTable == null)
				name = CalculationSettings.Context.GetAncestor<Data.Calculation>().Name;
			else
				name = CalculationResults.OutputTable.Name;
			// The table is registered under the OutputColumns identifier, which is the same key
			// the results class uses to find OutputTable and each measure column.
			resultAccumulator.AddTable(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.OutputColumns, name, GetIdentifiedColumns(CalculationSettings.ComparisonMethod, outputColumns));
		}

		/// <summary>
		/// Labels the calculator's output columns by position, using one fixed layout per method.
		/// An index past the end of resultColumns throws, so each layout assumes the calculator
		/// returned at least that many columns.
		/// </summary>
		private static List<CalculationColumnBuilderContext> GetIdentifiedColumns(ComparisonMethod comparisonMethod, IList<ColumnBuilder> resultColumns)
		{
			List<CalculationColumnBuilderContext> ret = new List<CalculationColumnBuilderContext>();
			if (comparisonMethod == ComparisonMethod.Anova)
			{
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.Y, resultColumns[0]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.X, resultColumns[1]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.PValue, resultColumns[2]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.FStat, resultColumns[3]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.S2Btwn, resultColumns[4]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.S2Wthn, resultColumns[5]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.DfBtwn, resultColumns[6]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.DfWthn, resultColumns[7]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.N, resultColumns[8]));
			}
			else if (comparisonMethod == ComparisonMethod.ChiSquare)
			{
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.Y, resultColumns[0]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.X, resultColumns[1]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.PValue, resultColumns[2]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.Chi2Stat, resultColumns[3]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.Df, resultColumns[4]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.N, resultColumns[5]));
			}
			else if (comparisonMethod == ComparisonMethod.KruskalWallis)
			{
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.Y, resultColumns[0]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.X, resultColumns[1]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.PValue, resultColumns[2]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.HStat, resultColumns[3]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.Df, resultColumns[4]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.N, resultColumns[5]));
			}
			else if (comparisonMethod == ComparisonMethod.LinearRegression ||
					 comparisonMethod == ComparisonMethod.LinearRegressionWithInterceptAndSlope)
			{
				// Linear regression uses a running index because the intercept and slope columns
				// are optional and move the columns that follow them.
				int columnNo = 0;
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.Y, resultColumns[columnNo++]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.X, resultColumns[columnNo++]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.PValue, resultColumns[columnNo++]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.FStat, resultColumns[columnNo++]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.RSq, resultColumns[columnNo++]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.R, resultColumns[columnNo++]));
				// With eight columns, Df and N sit at positions 6 and 7. With more than eight, the
				// intercept (A) and slope (B) take positions 6 and 7, which moves Df to 8 and N to
				// 9.
				if (resultColumns.Count > 8)
				{
					ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.A, resultColumns[columnNo++]));
					ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.B, resultColumns[columnNo++]));
				}
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.Df, resultColumns[columnNo++]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.N, resultColumns[columnNo]));
			}
			else if (comparisonMethod == ComparisonMethod.Spearman)
			{
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.Y, resultColumns[0]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.X, resultColumns[1]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.PValue, resultColumns[2]));
				// Spearman's columns at positions 3 and 4 are registered under the FStat and RSq
				// identifiers, so they are read back as those measures.
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.FStat, resultColumns[3]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.RSq, resultColumns[4]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.Df, resultColumns[5]));
				ret.Add(new CalculationColumnBuilderContext(DataRelationshipsCalculationResults.CalculationResultsIdentifiers.N, resultColumns[6]));
			}
			else
			{
				// This can be reached only by a method that CalculateCore accepts but that has no
				// layout here.
				throw new NotSupportedException("DataRelationshipsComparison method : " + comparisonMethod.ToString() + " is not supported by this method");
			}
			return ret;
		}

		/// <inheritdoc/>
		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{
			// If the source table has been deleted, the history records the deleted-source text
			// instead of a table name, so building the history does not depend on the table
			// existing.
			if (CalculationSettings.SourceDataTable != null)
				builder.AddDetail(Properties.Resources.DataTableHistory_RelationCalcSource, CalculationSettings.SourceDataTable.Name);
			else
				builder.AddDetail(Properties.Resources.DataTableHistory_RelationCalcSource, Properties.Resources.DataTableHistory_DataRelationships_SourceDeleted);
			builder.AddDetail(Properties.Resources.DataTableHistory_RelationCalcComparison, CalculationSettings.ComparisonMethod.ToString());
			// The Y and X column names are added as two separate lists, in the same order that
			// CalculateCore passes the columns to the calculator.
			builder.AddNames(Properties.Resources.DataTableHistory_RelationCalcSelectY, CalculationSettings.YColumns);
			builder.AddNames(Properties.Resources.DataTableHistory_RelationCalcSelectX, CalculationSettings.XColumns);
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			// Shows this calculation in the data overview as a function node with its own icon and
			// the calculation's name.
			return DataSourceNode.CreateFx("icon_data_relationships.svg", Name);
		}

		/// <summary>
		/// Used for deserialization. This class adds no state of its own; settings and results are
		/// restored by the base class.
		/// </summary>
		private DataRelationshipsCalculation(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// There are no fields of this class to write, so everything is persisted by the base
			// class.
			base.GetObjectData(info, context);
		}
	}
}
