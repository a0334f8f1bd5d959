/*
 * Runs K-means clustering over the numeric data set supplied by the settings' cross matrix
 * provider and writes one integer cluster column into the target table. CalculateCore checks the
 * line chart, its plot model and the sample in turn. If the chart or sample is missing, the plot
 * model has errors or the sample has no columns, it calls GenerateInvalidColumn, which emits a
 * column of nulls sized to the target table. Otherwise it builds an indirect column origin from
 * the dependent columns and tables, clusters the masked rows and maps each base row back to its
 * cluster through the mask. GenerateDataHistoryCore reports the settings and the output column for
 * the data history.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.NumericDataSet;
using Elteno.Dxp.Data.NumericDataSet.Computations.KMeans;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Represents the K-means clustering calculation.
	/// </summary>
	[Serializable]
	[ PersistenceVersion ( 2, 0 ) ]
	[ DoNotUseOutsideAssembly ]
	internal
	sealed
	class
	KMeansCalculation : Calculation<KMeansCalculationSettings, KMeansCalculationResults>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="KMeansCalculation" /> class.
		/// </summary>
		internal
		KMeansCalculation
		()
			: base ( new KMeansCalculationSettings (), new KMeansCalculationResults () )
		{
		}

		// Serialization support.
		private
		KMeansCalculation
		(
		SerializationInfo info,
		StreamingContext context
		)
			: base ( info, context )
		{
		}

		/// <summary>
		/// Default value: <see cref="DataPoolReferenceType.KMeans" />
		/// </summary>
		internal
		override
		DataPoolReferenceType
		DataPoolReferenceType
		{
			get { return DataPoolReferenceType.KMeans; }
		}

		/// <summary>
		/// Checks the validity and the consistency of the calculation settings.
		/// </summary>
		internal
		override
		void
		EnsureConsistency
		()
		{
			// Base checks run first, then the settings validate themselves.
			base.EnsureConsistency ();
			this.CalculationSettings.EnsureConsistency ();
		}

		/// <summary>
		/// Default value: <see cref="DataOverview.DataSourceNode.CreateFx(string,string)"/> with default icon and calculation name
		/// </summary>
		internal
		override
		DataSourceNode
		GetDataOverviewDataSourceNode ()
		{
			return DataSourceNode.CreateFx ( "icon_k-means.svg", this.Name );
		}

		protected
		override
		void
		CalculateCore
		(
		ResultAccumulator resultAccumulator
		)
		{
			// Without a line chart there is nothing to cluster, so a null column is produced
			// instead of an exception.
			LineChart rawData = this.CalculationSettings.CrossMatrixProvider.LineChart;
			if ( rawData == null )
			{
				this.GenerateInvalidColumn ( resultAccumulator );
				return;
			}

			// Filter selections are initialised only once a chart exists, and before its plot
			// model is checked for errors.
			this.CalculationSettings.CrossMatrixProvider.InitFilterSelections();

			if ( rawData.PlotDataModel.HasErrors )
			{
				this.GenerateInvalidColumn ( resultAccumulator );
				return;
			}

			// Retrieve the sample data set.
			Elteno.Dxp.Data.NumericDataSet.NumericDataSet sample = this.CalculationSettings.CrossMatrixProvider.NumericDataSet;
			// A missing sample, or one with zero columns, also falls back to the null column.
			if ( ( sample == null ) || ( sample.ColumnCount == 0 ) )
			{
				this.GenerateInvalidColumn ( resultAccumulator );
				return;
			}

			// Retrieve other parameters.
			int k = this.CalculationSettings.MaxClusterCount;
			// GetSimilarityMeasure throws NotSupportedException for any value other than euclidean
			// or correlation.
			string sim = this.CalculationSettings.DistanceMeasure;

			// Create indirect column origin.
			var parentOriginBuilder = new ImmutableListBuilder<ColumnOrigin> ();
			// Each dependent column adds its own origin. Each column of a dependent table adds one
			// origin, except hierarchy columns, which add one per level, so a three-level
			// hierarchy adds three entries.
			foreach ( DataColumn dc in this.DependsOnColumns )
			{
				parentOriginBuilder.Add ( dc.Source.ImplementationColumn.ColumnOrigin );
			}
			foreach ( DataTable dt in this.DependsOnTables )
			{
				foreach ( DataColumn col in dt.Columns )
				{
					IHierarchyColumnImpl impl = col.AsHierarchyColumnImpl ();
					if ( impl != null )
					{
						for ( int i = 0; i < impl.CxxDataHierarchyImpl.LevelCount; i ++ )
						{
							parentOriginBuilder.Add ( impl.CxxDataHierarchyImpl.GetLevelOrigin ( i ) );
						}
					}
					else
					{
						parentOriginBuilder.Add ( col.Source.ImplementationColumn.ColumnOrigin );
					}
				}
			}

			ColumnOrigin origin = ColumnOrigin.Indirect ( OriginCalculationType.KMeans, parentOriginBuilder.Build () );

			// Determine similarity measure.
			KMeansSimilarityMeasure similarityMeasure = GetSimilarityMeasure ( sim );

			// Masked Data Set.
			var sampleMasked = new NumericDataSetMasked ( sample );

			// Do the actual calculation.
			var cluster = new Clustering ( k, similarityMeasure, 100, sampleMasked.GetRows (), sampleMasked.ColumnCount );

			// Clustering sees only the rows in this mask, so cluster element numbers are positions
			// among masked rows, not base row indices.
			IndexSet mask = sampleMasked.Mask;
			string outName = this.GetClusterColumnName ();

			IDataPropertyContainer properties = DataPropertyRegistry.GetDefaultColumnProperties ();
			properties.SetProperty ( "Description", this.GetDescription (cluster.GenerateResultAnnotation()) );
			var cxxSession = this.Context.GetService<CxxSession> ();
			var globalMethodReg = this.Context.GetService<GlobalMethodRegistry> ();
			var builder = new ColumnBuilder<int> ( cxxSession, globalMethodReg, properties, outName, DataType.Integer, origin, resultAccumulator.DisposableCollection );
			// Maps each masked base index to its position in the masked rows. For example, mask
			// {2, 5, 9} gives 2→0, 5→1, 9→2. It stays null for a full mask, where index and
			// position coincide.
			Dictionary<int, int> reverseMaskIndexMap = null;
			if ( !mask.IsFull )
			{
				reverseMaskIndexMap = new Dictionary<int, int> ();
				int i = 0;
				foreach ( int maskIdx in mask )
				{
					reverseMaskIndexMap[ maskIdx ] = i ++;
				}
			}

			// With a mask capacity of one, exactly one item is written: the cluster of element 0,
			// or an invalid item if clustering produced no elements.
			if ( mask.Capacity == 1 )
			{
				if ( cluster.HasElements )
				{
					int clust = cluster.GetElementClusterNumber ( 0 );
					builder.AddItem ( clust );
				}
				else
				{
					builder.AddInvalidItem ();
				}
			}
			else
			{
				// Copy back to the column.
				foreach ( int maskIdx in this.CalculationSettings.CrossMatrixProvider.GetFeatureForEachBaseRow () )
				{
					// Negative feature indices and indices outside the mask become invalid items,
					// so the column keeps one entry per base row. With mask {2, 5, 9}, a feature
					// index of 5 reads cluster element 1.
					if ( ( maskIdx < 0 ) || ( !mask.HasIndex ( maskIdx ) ) )
					{
						builder.AddInvalidItem ();
					}
					else
					{
						int clusterIdx = ( reverseMaskIndexMap == null ) ? maskIdx : reverseMaskIndexMap[ maskIdx ];
						builder.AddItem ( cluster.GetElementClusterNumber ( clusterIdx ) );
					}
				}
			}
            // Properties are set before Build so that the built column carries the category tag.
            builder.Properties.SetProperty("EltenoDefaultCategory", ColumnCategory.Categories.ToString()); // Be able to tag this KMeans result column as type "Clustering"
			CxxDataColumn result = builder.Build ();
			// Registered under the same identifier as in GenerateInvalidColumn, so either path
			// fills the single ClusterColumn result.
			resultAccumulator.AddColumns ( KMeansCalculationResults.CalculationResultsIdentifiers.ClusterColumn, this.CalculationSettings.TargetTableReference, result );
		}
		
		protected
		override
		void
		GenerateDataHistoryCore
		(
		DataHistoryBuilder builder
		)
		{
			// The distance measure is shown as the raw settings string, and the cluster count is
			// formatted through Localization.
			builder.AddDetail ( Properties.Resources.DataTableHistory_DistanceMeasure, this.CalculationSettings.DistanceMeasure );
			builder.AddDetail ( Properties.Resources.DataTableHistory_KMeansMaxClusters, Localization.Format ( "{0}", this.CalculationSettings.MaxClusterCount ) );

			DataColumn dataColumn = this.CalculationResults.ClusterColumn;
			// Both names default to the None resource when there is no result column or no target
			// table yet.
			string columnName = Elteno.Dxp.Data.Properties.Resources.None;
			string parentTableName = Elteno.Dxp.Data.Properties.Resources.None;
			if ( dataColumn != null )
			{
				columnName = dataColumn.Name;
			}

			if ( this.CalculationSettings.TargetTableReference != null )
			{
				parentTableName = this.CalculationSettings.TargetTableReference.Name;
			}

			builder.AddDetail ( Properties.Resources.DataTableHistory_OutputColumnTable, parentTableName );
			builder.AddDetail ( Properties.Resources.DataTableHistory_ResultColumn, columnName );
		}

		// Serialization support.
		protected
		override
		void
		GetObjectData (
		SerializationInfo info,
		StreamingContext context
		)
		{
			// Serialize version and internal property values.
			base.GetObjectData ( info, context );

			// No other internal/private/hidden properties to serialize.
		}

		private
		static
		KMeansSimilarityMeasure
		GetSimilarityMeasure
		(
		string similaritySpec
		)
		{
			// Comparison is ordinal and case-insensitive, so "Euclidean" and "EUCLIDEAN" both
			// match.
			if ( similaritySpec.Equals ( "euclidean", StringComparison.OrdinalIgnoreCase ) )
			{
				return KMeansSimilarityMeasure.Euclidean;
			}
			if ( similaritySpec.Equals ( "correlation", StringComparison.OrdinalIgnoreCase ) )
			{
				return KMeansSimilarityMeasure.Correlation;
			}
			// The message names the parameter as similarityMeasure and includes the rejected
			// value.
			throw new NotSupportedException ( string.Format ( CultureInfo.InvariantCulture, "The value '{0}' for parameter '{1}' is not supported.", similaritySpec, "similarityMeasure" ) );
		}

		private
		void
		GenerateInvalidColumn
		(
		ResultAccumulator resultAccumulator
		)
		{
			var cxxSession = this.Context.GetService<CxxSession> ();
			var globalMethodReg = this.Context.GetService<GlobalMethodRegistry> ();
			DataTable parentTable = this.CalculationSettings.TargetTableReference;
			// The null integer column has parentTable.RowCount rows, matching the target table's
			// length, and takes the same name that a successful run would use.
			CxxViewResult clusterViewResult = ColumnFactory.CreateConstantNullColumn ( cxxSession, globalMethodReg, DataType.Integer, parentTable.RowCount, this.GetClusterColumnName () );
			resultAccumulator.AddColumns ( KMeansCalculationResults.CalculationResultsIdentifiers.ClusterColumn, this.CalculationSettings.TargetTableReference, clusterViewResult.Columns[ 0 ] );
		}

		private
		string
		GetClusterColumnName
		()
		{
			string outName;
			// An existing result column keeps its current name across reruns. Only the first run
			// takes the name of the ancestor calculation.
			if ( this.CalculationResults.ClusterColumn != null )
			{
				outName = this.CalculationResults.ClusterColumn.Name;
			}
			else
			{
				outName = this.CalculationSettings.Context.GetAncestor<Elteno.Dxp.Data.Calculation> ().Name;
			}

			return outName;
		}

		private
		string
		GetDescription
		(
		string calcInfo
		)
		{
			var result = new StringBuilder ();
			// The description is the clustering annotation, then a blank line, then the matrix
			// provider's description.
			result.AppendLine ( calcInfo ).AppendLine ();
			result.AppendLine ( this.CalculationSettings.MatrixProvider.Description );
			return result.ToString ();
		}

		/// <summary>
		/// Names of all properties defined by this class.
		/// </summary>
		public new abstract class PropertyNames : Calculation<KMeansCalculationSettings, KMeansCalculationResults>.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames" /> class.
			/// </summary>
			protected PropertyNames ()
			{
				// Empty.
			}
		}
	}
}
