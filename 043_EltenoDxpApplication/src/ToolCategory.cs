using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// The menu a tool was placed in before version 3.2.0; replaced by <see cref="MenuCategory"/>.
	/// </summary>
	[ApiVersion("2.0.3")]
	public enum ToolCategory
	{
		/// <summary>
		/// The topmost "Tools" menu (<see cref="MenuCategory.Default"/>).
		/// </summary>
		[ApiVersion("2.0.3")]
		General,

		/// <summary>
		/// The "Export" menu (<see cref="MenuCategory.Export"/>).
		/// </summary>
		[ApiVersion("2.0.3")]
		Export
	}
}
