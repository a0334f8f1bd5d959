namespace Elteno.Dxp.Data.Adapters.Hana
{
	/// <summary>
	/// The aggregation of a measure as the MEASURE_AGGREGATOR column of the measure metadata gives
	/// it (the MDSCHEMA_MEASURES values of OLE DB for OLAP).
	/// </summary>
	internal enum AggregationType
	{
		/// <summary>The aggregation is not known.</summary>
		NOT_DEFINED = 0,

		/// <summary>The values are summed.</summary>
		SUM = 1,

		/// <summary>The values are counted.</summary>
		COUNT = 2,

		/// <summary>The smallest value.</summary>
		MIN = 3,

		/// <summary>The largest value.</summary>
		MAX = 4,

		/// <summary>The mean of the values.</summary>
		AVERAGE = 5,

		/// <summary>The variance of the values.</summary>
		VARIANCE = 6,

		/// <summary>The measure is not aggregated.</summary>
		NO_AGGREGATION = 9,

		/// <summary>The measure is calculated by a formula.</summary>
		FORMULA = 127
	}
}
