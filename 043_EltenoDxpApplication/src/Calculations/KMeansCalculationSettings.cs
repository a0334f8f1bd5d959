/*
 * Holds the persisted, undoable settings of a K-means clustering calculation: distance measure,
 * maximum cluster count, start time, target table and the line chart matrix provider that supplies
 * the input data. The property triggers, the constructors and GetObjectData all go through the
 * same five UndoableProperty fields. Setting the matrix provider through SetInputLineChart fires a
 * property trigger that runs DependenciesChanged. That method registers the provider's input
 * columns and filter selection as calculation dependencies. It refuses inputs that are themselves
 * results of the owning KMeansCalculation, which would otherwise make the calculation depend on
 * its own output.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Serialized through the SerializationInfo constructor and GetObjectData; both must name the
	/// same properties, so any new property must be added there and in the public constructor.
	/// </summary>
	[Serializable]
	[PersistenceVersion(10, 10)]
	[DoNotUseOutsideAssembly]
	internal sealed class KMeansCalculationSettings : CalculationSettings
	{
		/// <summary>
		/// Used as the initial MaxClusterCount for new settings; deserialized settings keep their
		/// stored value instead.
		/// </summary>
		private const int DefaultMaxClusterCount = 9;
		/// <summary>
		/// Initial DistanceMeasure for new settings.
		/// </summary>
		private const string DefaultDistanceMeasure = "correlation";

		private readonly UndoableProperty<string> distanceMeasure;
		private readonly UndoableProperty<LineChartMatrixProvider> matrixProvider;
		private readonly UndoableProperty<int> maxClusterCount;
		/// <summary>
		/// Starts as DateTime.MinValue in new settings.
		/// </summary>
		private readonly UndoableProperty<DateTime> startTime;
		/// <summary>
		/// A cross reference to a table rather than an owned value.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataTable> targetTable;

		/// <summary>
		/// Every property is created with its default: no matrix provider, no target table, 9
		/// clusters, DateTime.MinValue start time and "correlation" distance.
		/// </summary>
		public KMeansCalculationSettings()
			: base()
		{
			CreateProperty(PropertyNames.MatrixProvider, out matrixProvider, (LineChartMatrixProvider)null);
			CreateProperty(PropertyNames.TargetTableReference, out targetTable, (DataTable)null);
			CreateProperty(PropertyNames.MaxClusterCount, out maxClusterCount, DefaultMaxClusterCount);
			CreateProperty(PropertyNames.StartTime, out startTime, DateTime.MinValue);
			CreateProperty(PropertyNames.DistanceMeasure, out distanceMeasure, DefaultDistanceMeasure);
		}

		/// <summary>
		/// Restores each property by the same PropertyName that GetObjectData writes it under.
		/// </summary>
		private KMeansCalculationSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.MatrixProvider, out matrixProvider);
			DeserializeProperty(info, context, PropertyNames.TargetTableReference, out targetTable);
			DeserializeProperty(info, context, PropertyNames.MaxClusterCount, out maxClusterCount);
			DeserializeProperty(info, context, PropertyNames.StartTime, out startTime);
			DeserializeProperty(info, context, PropertyNames.DistanceMeasure, out distanceMeasure);
		}

		#region Public properties

		public string DistanceMeasure
		{
			get { return distanceMeasure.Value; }
			set { distanceMeasure.Value = value; }
		}

		public int MaxClusterCount
		{
			get { return maxClusterCount.Value; }
			set { maxClusterCount.Value = value; }
		}

		public DateTime StartTime
		{
			get { return startTime.Value; }
			set { startTime.Value = value; }
		}

		public DataTable TargetTableReference
		{
			get { return targetTable.Value; }
			set { targetTable.Value = value; }
		}

		/// <summary>
		/// Changes to inputs invalidate the result instead of requiring another update mode.
		/// </summary>
		public override CalculationUpdateBehavior UpdateBehavior
		{
			get { return CalculationUpdateBehavior.Invalidate; }
		}

		#endregion Public properties

		#region Internal properties

		internal LineChartMatrixProvider MatrixProvider
		{
			get { return matrixProvider.Value; }
			// Private, so a provider is only set through SetInputLineChart, and a null value is
			// rejected. The getter can still return null for new settings.
			private set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				matrixProvider.Value = value;
			}
		}

		/// <summary>
		/// Reads through matrixProvider without a null check, so callers must first make sure
		/// MatrixProvider is set, as DependenciesChanged does.
		/// </summary>
		internal NumericCrossMatrixProvider CrossMatrixProvider
		{
			get { return matrixProvider.Value.MatrixProvider; }
		}

		/// <summary>
		/// Opts this calculation out of invalidation through table filter sets; filter dependencies
		/// are declared explicitly in DependenciesChanged instead.
		/// </summary>
		internal override bool UsesTableFilterSetInvalidation
		{
			get { return false; }
		}

		#endregion Internal properties

		/// <summary>
		/// True only when a provider exists and its cross matrix provider reports at least one
		/// marking selection dependency. The null check comes first, so settings without a chart
		/// return false.
		/// </summary>
		internal override bool IncludeDependenciesThroughRelations()
		{
			return MatrixProvider != null && MatrixProvider.MatrixProvider.DataMarkingSelectionDependencies.Count > 0;
		}

		/// <summary>
		/// Builds the function the matrix provider uses to copy a line chart. It clones the whole
		/// ancestor Visual and returns the clone, not the LineChart inside it.
		/// </summary>
		internal static Func<LineChart, Visual> CreateCloner(DataColumn resultColumn)
		{
			return new Func<LineChart, Visual>(l =>
			{
				Visual visual = l.Context.GetAncestor<Visual>().Clone();
				LineChart lc = visual.As<LineChart>();
				// Matches only when the clone is trellised by panels on exactly one simple column
				// that, once qualified with the chart's table name, equals the cluster result
				// column. For example, panels on "<Cluster>" where Cluster is the result column.
				if (lc.Trellis.TrellisMode == TrellisMode.Panels &&
					resultColumn != null &&
					lc.Trellis.PanelAxis.PlotExpression.IsSingle &&
					lc.Trellis.PanelAxis.PlotExpression.AxisExpressions[0].IsSimpleColumn &&
					lc.Trellis.PanelAxis.PlotExpression.AxisExpressions[0].QualifyNames(lc.DataConfiguration.DataTable.Name).FirstColumnNameQualified.Equals(resultColumn.QualifiedName))
				{
					// Clears the panel axis so the copied chart is not split by the calculation's
					// own output column.
					lc.Trellis.PanelAxis.PlotExpression = Data.Expressions.PlotExpressionParsed.EmptyCategorical;
				}
				return visual;
			});
		}

		/// <summary>
		/// Requires a KMeansCalculation ancestor, since the cloner is built around that
		/// calculation's cluster column.
		/// </summary>
		internal void SetInputLineChart(LineChart lineChart)
		{
			DataColumn clusterColumn = Context.GetAncestor<KMeansCalculation>().CalculationResults.ClusterColumn;
			MatrixProvider = new LineChartMatrixProvider(lineChart, CreateCloner(clusterColumn));
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// Runs DependenciesChanged, even without a view, each time the MatrixProvider property
			// changes, so the dependencies always follow the current chart.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, (n, p) => DependenciesChanged(), new Trigger[]
			                             {Trigger.CreatePropertyTrigger(this, PropertyNames.MatrixProvider)});
		}

		/// <summary>
		/// Recomputes dependencies on request, independent of the MatrixProvider trigger.
		/// </summary>
		internal void EnsureConsistency()
		{
			DependenciesChanged();
		}

		/// <summary>
		/// Writes each property under its PropertyName after the base data; the deserialization
		/// constructor reads them back.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, matrixProvider);
			SerializeProperty(info, context, targetTable);
			SerializeProperty(info, context, maxClusterCount);
			SerializeProperty(info, context, startTime);
			SerializeProperty(info, context, distanceMeasure);
		}

		/// <summary>
		/// Replaces the InputColumns dependency, and possibly adds a FilterSelection dependency,
		/// from the current matrix provider. Without a provider, it leaves an empty input column
		/// list.
		/// </summary>
		private void DependenciesChanged()
		{
			if (MatrixProvider != null)
			{
				IList<DataColumn> inputColumns = CrossMatrixProvider.ColumnDependencies;
				HashSet<DataColumn> resultColumns = Context.GetAncestor<KMeansCalculation>().GetAllResultColumns();
				// Detects a cycle: an input column that is also any result column of the owning
				// calculation.
				if (inputColumns.Any(column => resultColumns.Contains(column)))
				{
					// On a cycle the dependency becomes an empty list and the provider's data is
					// cleared. The method returns before any FilterSelection dependency is added.
					AddDependency(CalculationDependencyIdentifiers.InputColumns, new List<DataColumn>());
					MatrixProvider.Clear();
					return;
				}

				AddDependency(CalculationDependencyIdentifiers.InputColumns, inputColumns);
				// Asks for as many sub-dependencies as there are input columns. For example, three
				// columns give a count of 3.
				SetHowManySubDependenciesNeededForCorrectCalculation(CalculationDependencyIdentifiers.InputColumns, inputColumns.Count);
				if (CrossMatrixProvider.DataFilteringSelectionDependencies.Count > 0)
				{
					// Only the first filtering selection dependency is registered; it is cast to
					// DataSelection.
					AddDependency(CalculationDependencyIdentifiers.FilterSelection, (DataSelection)CrossMatrixProvider.DataFilteringSelectionDependencies[0]);
				}
			}
			else
			{
				AddDependency(CalculationDependencyIdentifiers.InputColumns, new List<DataColumn>());
			}
		}

		#region Dependency handling
		/// <summary>
		/// Identifiers under which DependenciesChanged registers its dependencies.
		/// </summary>
		[DoNotUseOutsideAssembly]
		public abstract new class CalculationDependencyIdentifiers : CalculationSettings.CalculationDependencyIdentifiers
		{
			/// <summary>
			/// The dependency identifier for the filter selection.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly CalculationDependencyIdentifier FilterSelection = CreateIdentifier("FilterSelection");
			/// <summary>
			/// The dependency identifier for the input columns.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly CalculationDependencyIdentifier InputColumns = CreateIdentifier("InputColumns");

			protected CalculationDependencyIdentifiers() { }
		}
		#endregion

		#region Property Names
		/// <summary>
		/// Contains the names of the properties for this class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		public abstract new class PropertyNames : CalculationSettings.PropertyNames
		{
			public static readonly PropertyName DistanceMeasure = DocumentNode.PropertyNames.CreatePropertyName("DistanceMeasure");
			public static readonly PropertyName MatrixProvider = DocumentNode.PropertyNames.CreatePropertyName("MatrixProvider");
			public static readonly PropertyName MaxClusterCount = DocumentNode.PropertyNames.CreatePropertyName("MaxClusterCount");
			public static readonly PropertyName StartTime = DocumentNode.PropertyNames.CreatePropertyName("StartTime");
			/// <summary>
			/// The property is named TargetTableReference in code, but its persisted name is
			/// "TargetTable".
			/// </summary>
			public static readonly PropertyName TargetTableReference = DocumentNode.PropertyNames.CreatePropertyName("TargetTable");

			protected PropertyNames() : base() { }
		}
		#endregion
	}
}
