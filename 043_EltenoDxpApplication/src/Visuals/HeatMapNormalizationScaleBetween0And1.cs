namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Data.Transformations;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A normalization option that rewrites each value of a heat map row as a value between 0 and 1 within its row
	/// (<see cref="NormalizationMethods.ScaleBetween0And1"/>).
	/// </summary>
	/// <seealso cref="HeatMapNormalization"/>
	/// <seealso cref="HeatMap"/>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class HeatMapNormalizationScaleBetween0And1 : HeatMapNormalization
	{
		[DoNotUseOutsideAssembly]
		internal HeatMapNormalizationScaleBetween0And1()
		{
		}

		private HeatMapNormalizationScaleBetween0And1(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		internal override NormalizationMethods NormalizationMethod
		{
			get { return NormalizationMethods.ScaleBetween0And1; }
		}
	}
}
