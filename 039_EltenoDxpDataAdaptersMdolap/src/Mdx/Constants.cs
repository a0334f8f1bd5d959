namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	internal static class MdxRelatedConstants
	{
		/// <summary>
		/// Names of intrinsic member properties used in MDX queries.
		/// </summary>
		public const string MemberCaption = "MEMBER_CAPTION";

		public const string MemberUniqueName = "MEMBER_UNIQUE_NAME";
	}

	/// <summary>
	/// MdxMeasureType Denotes the kind of hierarchical element
	/// </summary>
	internal enum MeasureType
	{
		/// <summary>
		/// Stored measure in a cube
		/// </summary>
		Regular,

		/// <summary>
		/// Calculated measure in a cube
		/// </summary>
		CalculatedMeasure,

		/// <summary>
		/// Calculated member in a cube
		/// </summary>
		CalculatedMember
	}
}
