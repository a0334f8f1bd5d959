/*
 * Creates IDataBlockLoader instances without tying callers to one implementation.
 */
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
	[DoNotUseOutsideAssembly]
	internal interface IDataBlockLoaderFactory
	{
		IDataBlockLoader CreateDataBlockLoader();
	}
}
