using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Tools;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations {
	[PersistenceVersion(10, 10)]
	[DoNotUseOutsideAssembly]
	[Serializable]
	internal sealed class LineSimilarityCalculationSettings : CalculationSettings {
		private const string DefaultDistanceMeasure = "correlation";

		#region DependencyIdentifiers

		#region CalculationDependencyIdentifiers

		/// <summary>
		/// Dependency kinds for calculation implementations
		/// </summary>
		[DoNotUseOutsideAssembly]
		public new abstract class CalculationDependencyIdentifiers : CalculationSettings.CalculationDependencyIdentifiers {
			/// <summary>
			/// The data filtering selection
			/// </summary>
			internal static readonly CalculationDependencyIdentifier DataFilteringSelection = CreateIdentifier("DataFilteringSelection");

			/// <summary>
			/// Data marking selection
			/// </summary>
			internal static readonly CalculationDependencyIdentifier DataMarkingSelection = CreateIdentifier("DataMarkingSelection");

			/// <summary>
			/// Input data columns and X axis.
			/// </summary>
			internal static readonly CalculationDependencyIdentifier InputColumns = CreateIdentifier("InputColumns");
		}

		#endregion

		#endregion

		#region PropertyNames

		#region PropertyNames

		/// <summary>
		/// Names of serializable properties specific to this class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		public new abstract class PropertyNames : CalculationSettings.PropertyNames {
			/// <summary>
			/// The <see cref="DistanceMeasure"/> property name.
			/// </summary>
			public static readonly PropertyName DistanceMeasure = DocumentNode.PropertyNames.CreatePropertyName("DistanceMeasure");

			/// <summary>
			/// The <see cref="FixedMasterValues"/> property name.
			/// </summary>
			public static readonly PropertyName FixedMasterValues = DocumentNode.PropertyNames.CreatePropertyName("FixedMasterValues");

			/// <summary>
			/// The <see cref="MasterMethod"/> property name.
			/// </summary>
			public static readonly PropertyName MasterMethod = DocumentNode.PropertyNames.CreatePropertyName("MasterMethod");

			/// <summary>
			/// The <see cref="MatrixProvider"/> property name.
			/// </summary>
			public static readonly PropertyName MatrixProvider = DocumentNode.PropertyNames.CreatePropertyName("MatrixProvider");

			/// <summary>
			/// The <see cref="TargetTableReference"/> property name.
			/// </summary>
			public static readonly PropertyName TargetTableReference = DocumentNode.PropertyNames.CreatePropertyName("TargetTable");
		}

		#endregion

		#endregion

		#region Fields

		#region Private

		private readonly UndoableProperty<string> distanceMeasure;
		private readonly UndoableProperty<List<double>> fixedMasterValues;
		private readonly UndoableProperty<MasterMethod> masterMethod;
		private readonly UndoableProperty<LineChartMatrixProvider> matrixProvider;

		/// <summary>
		/// Referencing the table where additional markings and similarity columns will be created.
		/// This is useful if you want the matrix provider to hold a reference to a LineChart and
		/// target to a table that the LineChart is not part of.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataTable> targetTable;

		#endregion

		#endregion

		#region Constructors

		#region Public

		public LineSimilarityCalculationSettings() {
			CreateProperty(PropertyNames.MatrixProvider, out matrixProvider, null);
			CreateProperty(PropertyNames.FixedMasterValues, out fixedMasterValues, null);
			// A new calculation starts with an averaged reference profile and correlation as its
			// distance measure.
			CreateProperty(PropertyNames.MasterMethod, out masterMethod, Data.Tools.MasterMethod.Average);
			CreateProperty(PropertyNames.TargetTableReference, out targetTable, null);
			CreateProperty(PropertyNames.DistanceMeasure, out distanceMeasure, DefaultDistanceMeasure);
		}

		#endregion

		#region Protected

		/// <summary>
		/// Constructor for deserialization
		/// </summary>
		/// <param name="info">The serialization info</param>
		/// <param name="context">The streaming context</param>
		private LineSimilarityCalculationSettings(SerializationInfo info, StreamingContext context) : base(info, context) {
			// The order here need not match GetObjectData, because each property is read back by
			// its name.
			DeserializeProperty(info, context, PropertyNames.MatrixProvider, out matrixProvider);
			DeserializeProperty(info, context, PropertyNames.FixedMasterValues, out fixedMasterValues);
			DeserializeProperty(info, context, PropertyNames.MasterMethod, out masterMethod);
			DeserializeProperty(info, context, PropertyNames.TargetTableReference, out targetTable);
			DeserializeProperty(info, context, PropertyNames.DistanceMeasure, out distanceMeasure);
		}

		#endregion

		#endregion

		#region Properties

		#region Public

		/// <summary>
		/// Gets and sets the distance measure
		/// </summary>
		public string DistanceMeasure {
			get { return distanceMeasure.Value; }
			set { distanceMeasure.Value = value; }
		}

		/// <summary>
		/// Gets and sets the fixed master values
		/// </summary>
		public List<double> FixedMasterValues {
			get { return fixedMasterValues.Value; }
			set { fixedMasterValues.Value = value; }
		}

		/// <summary>
		/// Gets and sets the master method
		/// </summary>
		public MasterMethod MasterMethod {
			get { return masterMethod.Value; }
			set { masterMethod.Value = value; }
		}

		/// <summary>
		/// Gets the matrix provider, which is assembled from the line chart.
		/// </summary>
		public LineChartMatrixProvider MatrixProvider {
			get { return matrixProvider.Value; }
			private set { matrixProvider.Value = value; }
		}

		/// <summary>
		/// This throws when no line chart has been set, because MatrixProvider is null until
		/// SetInputLineChart runs.
		/// </summary>
		public NumericCrossMatrixProvider CrossMatrixProvider => MatrixProvider.MatrixProvider;

		/// <summary>
		/// The table where the similarity columns and additional markings are added.
		/// </summary>
		public DataTable TargetTableReference {
			// Holds the table where similarity and rank columns are written, which may differ from
			// the line chart's own table.
			get { return targetTable.Value; }
			set { targetTable.Value = value; }
		}

		/// <summary>
		/// Returns the update behavior of the calculation settings
		/// </summary>
		public override CalculationUpdateBehavior UpdateBehavior {
			get {
				// The calculation never recomputes on its own and must be run explicitly.
				return CalculationUpdateBehavior.Invalidate;
			}
		}

		internal override bool UsesTableFilterSetInvalidation {
			get { return false; }
		}

		#endregion

		#endregion

		#region Methods

		#region Public

		/// <summary>
		/// Returns whether fixed master values has an error.
		/// </summary>
		/// <returns>Whether fixed master values has an error.</returns>
		public bool HasFixedMasterValuesError() {
			// A null, empty, NaN or infinite list counts as an error, so a fixed profile must have
			// at least one finite value.
			if (fixedMasterValues.Value == null) {
				return true;
			}
			if (fixedMasterValues.Value.Count == 0) {
				return true;
			}
			foreach (double d in fixedMasterValues.Value) {
				if (double.IsNaN(d)) {
					return true;
				}
				if (double.IsInfinity(d)) {
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Internal

		/// <summary>
		/// Sets the line chart and generates a clone from this.
		/// </summary>
		internal void SetInputLineChart(LineChart lineChart) {
			// The factory clones the whole visual that contains the line chart, so the provider
			// can work from a copy rather than the chart on the page.
			MatrixProvider = new LineChartMatrixProvider(lineChart, (l) => {
				return l.Context.GetAncestor<Visual>().Clone();
			});
		}

		#endregion

		internal void EnsureConsistency() {
			DependenciesChanged();
		}

		#region Protected

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);
			// After a document is loaded the dependencies are rebuilt, because they are derived
			// from the matrix provider and are not stored with the settings.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, (n, p) => {
				DependenciesChanged();
			}
			, Trigger.CreatePropertyTrigger(this, PropertyNames.MatrixProvider));
		}

		/// <summary>
		/// Populates the serialization information for this object.
		/// </summary>
		/// <param name="info">The serialization info</param>
		/// <param name="context">The streaming context</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, matrixProvider);
			SerializeProperty(info, context, fixedMasterValues);
			SerializeProperty(info, context, targetTable);
			SerializeProperty(info, context, masterMethod);
			SerializeProperty(info, context, distanceMeasure);
		}

		/// <summary>
		/// Relation dependencies are included only when the provider depends on a marking
		/// selection.
		/// </summary>
		internal override bool IncludeDependenciesThroughRelations() {
			return MatrixProvider != null && MatrixProvider.MatrixProvider.DataMarkingSelectionDependencies.Count > 0;
		}

		#endregion

		#endregion

		#region Private

		/// <summary>
		/// Rebuilds the calculation's dependencies from the matrix provider. If none is set, the
		/// input columns become an empty list.
		/// </summary>
		private void DependenciesChanged() {
			if (this.MatrixProvider != null) {
				var columns = this.CrossMatrixProvider.ColumnDependencies;
				// These are the columns that line similarity calculations have already produced.
				var existingResultSet = this.Context.GetAncestor<LineSimilarityCalculation>().GetAllResultColumns();
				bool hasExistingResultColumn = false;
				foreach (var c in columns) {
					if (existingResultSet.Contains(c)) {
						hasExistingResultColumn = true;
						break;
					}
				}
				// An input column that is itself a result column would make the calculation depend
				// on its own output. The inputs are emptied and the provider is cleared so that no
				// such cycle is registered.
				if (hasExistingResultColumn) {
					AddDependency(CalculationDependencyIdentifiers.InputColumns, new List<DataColumn>());
					this.MatrixProvider.Clear();
				} else {
					// Only the first filtering and marking selection is registered as a
					// dependency, even when the provider lists more than one.
					if (this.CrossMatrixProvider.DataFilteringSelectionDependencies.Count > 0) {
						this.AddDependency(CalculationDependencyIdentifiers.DataFilteringSelection, CrossMatrixProvider.DataFilteringSelectionDependencies[0]);
					}
					if (this.CrossMatrixProvider.DataMarkingSelectionDependencies.Count > 0) {
						this.AddDependency(CalculationDependencyIdentifiers.DataMarkingSelection, CrossMatrixProvider.DataMarkingSelectionDependencies[0]);
					}
					this.AddDependency(CalculationDependencyIdentifiers.InputColumns, columns);
					// Tells the framework that every input column must be available before the
					// result counts as correct, for example 12 columns needs 12 sub-dependencies.
					SetHowManySubDependenciesNeededForCorrectCalculation(CalculationDependencyIdentifiers.InputColumns, columns.Count);
				}
			} else {
				AddDependency(CalculationDependencyIdentifiers.InputColumns, new List<DataColumn>());
			}
		}

		#endregion
	}
}
