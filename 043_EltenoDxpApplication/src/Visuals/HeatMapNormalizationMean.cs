namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Data.Transformations;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A normalization option that rewrites each value of a heat map row as its value divided by the mean of its row
	/// (<see cref="NormalizationMethods.Mean"/>).
	/// </summary>
	/// <seealso cref="HeatMapNormalization"/>
	/// <seealso cref="HeatMap"/>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class HeatMapNormalizationMean : HeatMapNormalization
	{
		[DoNotUseOutsideAssembly]
		internal HeatMapNormalizationMean()
		{
		}

		private HeatMapNormalizationMean(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		internal override NormalizationMethods NormalizationMethod
		{
			get { return NormalizationMethods.Mean; }
		}
	}
}
