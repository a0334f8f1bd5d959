/*
 * Shared components needing an extra pass with the factory implement PostProcess.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	interface IPostProcessedSharedComponent
	{
		void PostProcess(SharedComponentFactory sharedComponentFactory);
	}
}
