namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Identifies the type of data hierarchy generation.
	/// </summary>
	[ApiVersion("2.0")]
	public enum HierarchyNestingMode
	{
		/// <summary>
		/// Nodes for each hierarchy value are added beneath every parent node.
		/// </summary>
		[ApiVersion("2.0")]
		Nested,

		/// <summary>
		/// Rows are added to each node. Each node in a particular level of the hierarchy will have
		/// the same number of data rows. This leads to a hierarchy tree which is cross tabulated
		/// when rendered.
		/// </summary>
		[ApiVersion("2.0")]
		Cross
	}
}
