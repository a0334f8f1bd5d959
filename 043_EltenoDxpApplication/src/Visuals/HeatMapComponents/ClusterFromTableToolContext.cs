using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Clustering;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents {
	/// <summary>
	/// Declares the persistence version used for saved documents of this type.
	/// </summary>
	[PersistenceVersion(6, 0)]
	[Serializable]
	internal sealed class ClusterFromTableToolContext : CustomNode {
		private readonly UndoableCrossReferenceProperty<DataTable> dataTableReference;
		
		/// <summary>
		/// Measures are stored as expression strings because parsed expressions are not serialized;
		/// the parsed form lives in measuresParsed.
		/// </summary>
		private readonly UndoableList<string> measures;
		private readonly UndoableProperty<bool> showRowDendrogram;
		private readonly UndoableProperty<bool> showColumnDendrogram;
		private readonly UndoableProperty<HierarchicalClusteringSettings> rowClusteringSettings;
		private readonly UndoableProperty<HierarchicalClusteringSettings> columnClusteringSettings;
		private readonly UndoableProperty<HeatMapEmptyValueReplacement> rowEmptyValueReplacement;
		private readonly UndoableProperty<HeatMapEmptyValueReplacement> columnEmptyValueReplacement;
		private readonly UndoableProperty<HeatMapNormalization> rowNormalization;
		private readonly UndoableProperty<HeatMapNormalization> columnNormalization;
		/// <summary>
		/// Derived from measures and never saved; it is rebuilt from the stored strings whenever
		/// the Measures property changes.
		/// </summary>
		[NonSerialized] private readonly RuntimeProperty<ImmutableList<ColumnExpressionParsed>> measuresParsed;

		public ClusterFromTableToolContext() {
			// No table at start, so the measure list starts empty until a table is chosen.
			CreateProperty(PropertyNames.DataTableReference, out dataTableReference, null);
            CreateProperty(PropertyNames.ShowRowDendrogram, out showRowDendrogram, false);
			CreateProperty(PropertyNames.ShowColumnDendrogram, out showColumnDendrogram, false);
			// Row and column clustering both default to (Pearson) correlation, UPGMA (average linkage) and
			// average value ordering weight.
			CreateProperty(PropertyNames.RowClusteringSettings, out rowClusteringSettings, new HierarchicalClusteringSettings(HierarchicalClusteringSimilarityDistanceMeasure.Correlation,
																									 HierarchicalClusteringMethod.UPGMA,
			                                                                                                                  HierarchicalClusteringOrderingWeight.AverageValue));
			CreateProperty(PropertyNames.ColumnClusteringSettings, out columnClusteringSettings, new HierarchicalClusteringSettings(
																									HierarchicalClusteringSimilarityDistanceMeasure.Correlation,
																									HierarchicalClusteringMethod.UPGMA,
			                                                                                                                  HierarchicalClusteringOrderingWeight.AverageValue));
			
			CreateProperty(PropertyNames.Measures, out measures);
			// Empty values are replaced with the constant 0 by default, for rows and columns
			// alike.
			CreateProperty(PropertyNames.RowEmptyValueReplacement, out rowEmptyValueReplacement, (HeatMapEmptyValueReplacement)HeatMapEmptyValueReplacement.CreateConstantEmptyValueReplacement(0d));
			CreateProperty(PropertyNames.ColumnEmptyValueReplacement, out columnEmptyValueReplacement, (HeatMapEmptyValueReplacement)HeatMapEmptyValueReplacement.CreateConstantEmptyValueReplacement(0d));
			// Null normalization is the default for both rows and columns.
			CreateProperty(PropertyNames.RowNormalization, out rowNormalization, null);
			CreateProperty(PropertyNames.ColumnNormalization, out columnNormalization, null);

			// Must come after measures is created, since the computed property reads that list.
			InitRuntimeProperties(out measuresParsed);
		}

		#region Property names

		/// <summary>
		/// This class defines property name tokens used by this <see cref="ClusterFromTableToolContext" /> type.
		/// </summary>
		public abstract new class PropertyNames : CustomNode.PropertyNames {
			/// <summary>
			/// Defines a property name for the Data table reference.
			/// </summary>
			public static readonly PropertyName DataTableReference = CreatePropertyName("DataTableReference");

			/// <summary>
			/// Defines a property name for the "Show row dendrogram" option.
			/// </summary>
			public static readonly PropertyName ShowRowDendrogram = CreatePropertyName("ShowRowDendrogram");

			/// <summary>
			/// Defines a property name for the "Show column dendrogram" option.
			/// </summary>
			public static readonly PropertyName ShowColumnDendrogram = CreatePropertyName("ShowColumnDendrogram");

			/// <summary>
			/// Defines a property name for the <see cref="RowClusteringSettings" /> property.
			/// </summary>
			public static readonly PropertyName RowClusteringSettings = CreatePropertyName("RowClusteringSettings");

			/// <summary>
			/// Defines a property name for the <see cref="ColumnClusteringSettings" /> property.
			/// </summary>
			public static readonly PropertyName ColumnClusteringSettings = CreatePropertyName("ColumnClusteringSettings");

			/// <summary>
			/// Defines a property name for the <see cref="Measures" /> property.
			/// </summary>
			public static readonly PropertyName Measures = CreatePropertyName("Measures");

			/// <summary>
			/// Defines a property name for the <see cref="RowEmptyValueReplacement" /> property.
			/// </summary>
			public static readonly PropertyName RowEmptyValueReplacement = CreatePropertyName("RowEmptyValueReplacement");

			/// <summary>
			/// Defines a property name for the <see cref="ColumnEmptyValueReplacement" /> property.
			/// </summary>
			public static readonly PropertyName ColumnEmptyValueReplacement = CreatePropertyName("ColumnEmptyValueReplacement");

			/// <summary>
			/// Defines a property name for the <see cref="RowNormalization" /> property.
			/// </summary>
			public static readonly PropertyName RowNormalization = CreatePropertyName("RowNormalization");

			/// <summary>
			/// Defines a property name for the <see cref="ColumnNormalization" /> property.
			/// </summary>
			public static readonly PropertyName ColumnNormalization = CreatePropertyName("ColumnNormalization");
		}
		#endregion

		/// <summary>
		/// Kept apart from the public names so the runtime-only MeasuresParsed name is not exposed.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			public static readonly PropertyName MeasuresParsed = CreatePropertyName("MeasuresParsed");
		}

		#region Properties

		/// <summary>
		/// The data table the columns in the fields are referencing
		/// </summary>
		public DataTable DataTableReference {
			get { return dataTableReference.Value; }
			set {
				dataTableReference.Value = value;
			}
		}

		/// <summary>
		/// The "Show row dendrogram" option.
		/// </summary>
		public bool ShowRowDendrogram {
			get { return showRowDendrogram.Value; }
			set {
				showRowDendrogram.Value = value;
			}
		}

		/// <summary>
		/// The "Show column dendrogram" option.
		/// </summary>
		public bool ShowColumnDendrogram {
			get { return showColumnDendrogram.Value; }
			set {
				showColumnDendrogram.Value = value;
			}
		}

		/// <summary>
		/// The settings for clustering of rows.
		/// </summary>
		public HierarchicalClusteringSettings RowClusteringSettings {
			get { return rowClusteringSettings.Value; }
			set {
				rowClusteringSettings.Value = value;
			}
		}

		/// <summary>
		/// The settings for clustering of columns.
		/// </summary>
		public HierarchicalClusteringSettings ColumnClusteringSettings {
			get { return columnClusteringSettings.Value; }
			set {
				columnClusteringSettings.Value = value;
			}
		}

		/// <summary>
		/// All the measures used/defined for this heat map
		/// </summary>
		public ImmutableList<ColumnExpressionParsed> Measures {
			// Reads the cached parsed list, not the stored strings; it is recomputed only when the
			// Measures property changes, so a value just assigned through the setter may not be
			// visible here until that recomputation runs.
			get { return measuresParsed.Value; }
			// Only each measure's InputString is stored, so anything else held by the passed
			// expressions is lost and the list is parsed again from the strings. Passing null
			// throws when the loop enumerates it.
			set {
				var newNames = new List<string>();
				foreach (ColumnExpressionParsed column in value) {
					newNames.Add(column.InputString);
				}

				// Replacing the whole string list in one call fires the Measures trigger that
				// rebuilds measuresParsed.
				measures.ReplaceAll(newNames);
			}
		}

		/// <summary>
		/// Empty value replacement to use for rows
		/// </summary>
		public HeatMapEmptyValueReplacement RowEmptyValueReplacement {
			get { return rowEmptyValueReplacement.Value; }
			set {
				rowEmptyValueReplacement.Value = value;
			}
		}

		/// <summary>
		/// Empty value replacement to use for columns
		/// </summary>
		public HeatMapEmptyValueReplacement ColumnEmptyValueReplacement {
			get { return columnEmptyValueReplacement.Value; }
			set {
				columnEmptyValueReplacement.Value = value;
			}
		}

		/// <summary>
		/// Normalization to use for rows
		/// </summary>
		public HeatMapNormalization RowNormalization {
			get { return rowNormalization.Value; }
			set {
				rowNormalization.Value = value;
			}
		}

		/// <summary>
		/// Normalization to use for columns
		/// </summary>
		public HeatMapNormalization ColumnNormalization {
			get { return columnNormalization.Value; }
			set {
				columnNormalization.Value = value;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// A table qualifies only if it is included in axis controls and is not continuously
		/// streaming. A null table throws.
		/// </summary>
		internal static bool SupportedTable(DataTable table) {
			return table.IncludeInAxisControls && !table.IsContinuousStreaming;
		}

		/// <summary />
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);

			// register event handler triggered by change of DataTableReference property
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, DataTableChanged, Trigger.CreatePropertyTrigger(this, PropertyNames.DataTableReference));
		}

		/// <summary />
		protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, StreamingContext context) {
			// Every undoable property has to be listed here, or its value is lost when saved;
			// measuresParsed is left out because it is rebuilt.
			base.GetObjectData(info, context);

			SerializeProperty(info, context, dataTableReference);
			SerializeProperty(info, context, measures);
			SerializeProperty(info, context, showRowDendrogram);
			SerializeProperty(info, context, showColumnDendrogram);
			SerializeProperty(info, context, rowClusteringSettings);
			SerializeProperty(info, context, columnClusteringSettings);
			SerializeProperty(info, context, rowEmptyValueReplacement);
			SerializeProperty(info, context, columnEmptyValueReplacement);
			SerializeProperty(info, context, rowNormalization);
			SerializeProperty(info, context, columnNormalization);
		}

		/// <summary>
		/// Restores each value from its property name, so the names read here must match those
		/// written in GetObjectData; reading order does not matter, unlike the names.
		/// </summary>
		private ClusterFromTableToolContext(SerializationInfo info, StreamingContext context)
  : base(info, context) {
            DeserializeProperty(info, context, PropertyNames.DataTableReference, out dataTableReference);
            DeserializeProperty(info, context, PropertyNames.Measures, out measures);
            DeserializeProperty(info, context, PropertyNames.ShowRowDendrogram, out showRowDendrogram);
            DeserializeProperty(info, context, PropertyNames.ShowColumnDendrogram, out showColumnDendrogram);
            DeserializeProperty(info, context, PropertyNames.RowClusteringSettings, out rowClusteringSettings);
            DeserializeProperty(info, context, PropertyNames.ColumnClusteringSettings, out columnClusteringSettings);
            
            DeserializeProperty(info, context, PropertyNames.RowEmptyValueReplacement, out rowEmptyValueReplacement);
            DeserializeProperty(info, context, PropertyNames.ColumnEmptyValueReplacement, out columnEmptyValueReplacement);
            DeserializeProperty(info, context, PropertyNames.RowNormalization, out rowNormalization);
            DeserializeProperty(info, context, PropertyNames.ColumnNormalization, out columnNormalization);
            
            // The runtime property is not serialized, so it must be set up again after loading,
            // the same way the public constructor does it.
            InitRuntimeProperties(out measuresParsed);
        }

		/// <summary>
		/// Kept in static delegates so one declarer and one computer serve every instance, with the
		/// node passed in.
		/// </summary>
		private static readonly StatelessDependencyDeclarer MeasuresParsedTrigger = MeasuresParsedTrigger_;

		private static Trigger MeasuresParsedTrigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger((ClusterFromTableToolContext)node, PropertyNames.Measures);
		}

		private static readonly StatelessPropertyComputer<ImmutableList<ColumnExpressionParsed>> MeasuresParsedCompute = MeasuresParsedCompute_;

		/// <summary>
		/// Parses every stored measure string against this node, keeping the stored order;
		/// duplicates are kept, and an empty string list gives an empty list rather than null.
		/// </summary>
		private static ImmutableList<ColumnExpressionParsed> MeasuresParsedCompute_(DocumentNode node) {
			var builder = new ImmutableListBuilder<ColumnExpressionParsed>(new ColumnExpressionParsed[0]);

			// The field is read directly because the Measures property returns this computed
			// value, so reading it here would be circular.
			foreach (string expression in ((ClusterFromTableToolContext)node).measures) {
				builder.Add(ColumnExpressionParsed.Create(expression, node));
			}

			return builder.Build();
		}

		/// <summary>
		/// Runs deferred after DataTableReference changes. Any measures the user chose are
		/// discarded: they are either cleared or replaced by the measures selected from the new
		/// table.
		/// </summary>
		private void DataTableChanged(DocumentNode changedNode, PropertyName propertyName) {
			if (DataTableReference == null) {
				measures.Clear();
			} else {
				// Goes through the Measures setter so the selected expressions are stored as
				// strings and the parsed cache is refreshed like any other edit.
				Measures = HeatMap.SelectMeasuresFromTable(DataTableReference, String.Empty);
			}
		}

		#region Runtime properties

		private void InitRuntimeProperties(out RuntimeProperty<ImmutableList<ColumnExpressionParsed>> runtimeProperty) {
			CreateRuntimeProperty(PrivatePropertyNames.MeasuresParsed, out runtimeProperty, MeasuresParsedTrigger, MeasuresParsedCompute);
		}

		#endregion
		#endregion
	}
}
