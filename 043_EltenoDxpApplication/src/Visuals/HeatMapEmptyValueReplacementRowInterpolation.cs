using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Replacement option indicating that a missing value is replaced by a value interpolated from its neighbours in the row.
	/// </summary>
	/// <seealso cref="HeatMapEmptyValueReplacement"/>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class HeatMapEmptyValueReplacementRowInterpolation : HeatMapEmptyValueReplacement
	{
		[DoNotUseOutsideAssembly]
		internal HeatMapEmptyValueReplacementRowInterpolation()
		{
		}

		private HeatMapEmptyValueReplacementRowInterpolation(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		internal static string DisplayName
		{
			get { return Resources.HeatMapEmptyValueReplacementRowInterapolation_DisplayName; }
		}
	}
}
