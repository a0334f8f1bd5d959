namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Data.Transformations;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A normalization option that rewrites each value of a heat map row as its value divided by the standard deviation of its row
	/// (<see cref="NormalizationMethods.StandardDeviation"/>).
	/// </summary>
	/// <seealso cref="HeatMapNormalization"/>
	/// <seealso cref="HeatMap"/>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class HeatMapNormalizationStandardDeviation : HeatMapNormalization
	{
		[DoNotUseOutsideAssembly]
		internal HeatMapNormalizationStandardDeviation()
		{
		}

		private HeatMapNormalizationStandardDeviation(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		internal override NormalizationMethods NormalizationMethod
		{
			get { return NormalizationMethods.StandardDeviation; }
		}
	}
}
