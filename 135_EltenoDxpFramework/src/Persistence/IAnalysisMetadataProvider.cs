/*
 * Creates AnalysisMetadata on request.
 */
namespace Elteno.Dxp.Framework.Persistence
{
	interface IAnalysisMetadataProvider
	{
		AnalysisMetadata CreateAnalysisMetadata();
	}
}
