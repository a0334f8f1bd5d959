using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Used by a plot 2D area that renders a panel and needs different panel mappers depending on the rendering target.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IPlot2dPanelMultiMapperProvider
	{
		/// <summary>
		/// Sets the mappers on the given panel, since the mappers needed depend on the rendering
		/// target.
		/// </summary>
		void SetMappers(Plot2dPanel panel);
	}
}
