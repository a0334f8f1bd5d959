/*
 * Base for exporters that need a typed view of a visual's content: it stores the content's visual
 * and converts it back to T with As<T>() on each access.
 */
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.VisualExport
{
	[DoNotUseOutsideAssembly]
	internal abstract class VisualContentExporterBase<T> : VisualExporterBase where T : class, IEltenoVisualContent
	{
		public VisualContentExporterBase(T visualContent) : base(visualContent.Visual)
		{ }

		protected T VisualContent { get { return Visual.As<T>(); } }
	}
}
