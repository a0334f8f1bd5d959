/*
 * Marks a layer as foreground or background, for use only inside the assembly.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	[DoNotUseOutsideAssembly]
	enum LayerType
	{
		Foreground,
		Background
	}
}
