using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoAnalysisApplicationWrapper : IEltenoAnalysisApplication
	{
		private readonly AnalysisApplication analysisAppliction;

		public EltenoAnalysisApplicationWrapper(AnalysisApplication analysisApplication)
		{
			 analysisAppliction = analysisApplication;
		}

		public IEltenoDocumentMetadata DocumentMetadata
		{
			get { return new EltenoDocumentMetadataWrapper(analysisAppliction.DocumentMetadata); }
		}
	}
}
