using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;
#pragma warning disable CS0618 // Type or member is obsolete

namespace Elteno.Dxp.Data.Persistence
{
	/// <summary>
	/// Defines the new DataPoolReferenceTypes.
	/// </summary>
	internal enum DataPoolReferenceType
	{
		/// <summary>
		/// ListBoxFilter DataValueCursor
		/// </summary>
		ListBoxFilter = 0,

		/// <summary>
		/// Calculated column
		/// </summary>
		CalculatedColumn = 1,

		/// <summary>
		/// Add columns
		/// </summary>
		AddColumns = 2,

		/// <summary>
		/// OnDemandConnectorImport
		/// </summary>
		OnDemandConnectorImport = 3,

		/// <summary>
		/// OnDemandConnectorInDb
		/// </summary>
		OnDemandConnectorInDb = 4,

		/// <summary>
		/// Add rows
		/// </summary>
		AddRows = 5,

		/// <summary>
		/// Connector import.
		/// </summary>
		ConnectorImport = 6,

		/// <summary>
		/// Data access.
		/// </summary>
		DataAccess = 7,

		/// <summary>
		/// Hierarchy column.
		/// </summary>
		Hierarchy = 8,

		/// <summary>
		/// DataView column.
		/// </summary>
		DataView = 9,

		/// <summary>
		/// Remove rows.
		/// </summary>
		RemoveRows = 10,

		/// <summary>
		/// Frozen column.
		/// </summary>
		Frozen = 11,

		/// <summary>
		/// DB Connector import.
		/// </summary>
		ConnectorInDb = 12,

		/// <summary>
		/// External column producer.
		/// </summary>
		ExternalColumnProducer = 13,

		/// <summary>
		/// On-demand.
		/// </summary>
		OnDemand = 14,

		/// <summary>
		/// Remove columns.
		/// </summary>
		RemoveColumns = 15,

		/// <summary>
		/// Dendrogram pruning.
		/// </summary>
		DendrogramPruning = 16,

		/// <summary>
		/// Data Functions
		/// </summary>
		DataFunction = 17,

		/// <summary>
		/// A <see cref="Elteno.Dxp.Data.Transformations.DataTransformation"/>
		/// </summary>
		DataTransformation = 18,

		/// <summary>
		/// Data source
		/// </summary>
		DataSource = 19,

		/// <summary>
		/// DataTableDataSource
		/// </summary>
		DataTableDataSource = 20,

		/// <summary>
		/// Calculations
		/// </summary>
		Calculation = 21,

		///<summary>
		/// Calculations stand-in
		///</summary>
		CalculationStandIn = 26,

		/// <summary>
		/// Custom Calculations, columns added with AddColumns in custom calculations.
		/// </summary>
		CustomCalculation = 22,

		/// <summary>
		/// <see cref="Elteno.Dxp.Data.DataRelationships.DataRelationship"/>
		/// </summary>
		DataRelationships = 23,

		/// <summary>
		/// <see cref="Elteno.Dxp.Data.NumericDataSet.Computations.Similarity.LineSimilarity"/>
		/// </summary>
		LineSimilarity = 24,

		/// <summary>
		/// <see cref="Elteno.Dxp.Data.NumericDataSet.Computations.KMeans.KMeans"/>
		/// </summary>
		KMeans = 25,
		/// <summary>
		/// The data a crash dump keeps of every producer in the data pool.
		/// </summary>
		CrashDump = 27,
	}
}
