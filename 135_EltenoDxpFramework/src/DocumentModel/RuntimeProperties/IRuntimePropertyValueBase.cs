/*
 * Base of runtime property values, reduced to disposal; IRuntimePropertyValue extends it.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	[DoNotUseOutsideAssembly]
	interface IRuntimePropertyValueBase
	{
		void Dispose();
	}
}
