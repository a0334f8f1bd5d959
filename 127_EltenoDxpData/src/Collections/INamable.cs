/*
 * Anything that exposes a read-only name.
 */
using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Collections
{
	internal interface INamable
	{
		string Name { get; }
	}
}
