using Elteno.Dxp.Internal;
using PersistenceVersion = Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
	/// <summary>
	/// Multipatch type according to the ESRI MultiPatch specification
	/// <a href="http://www.esri.com/library/whitepapers/pdfs/multipatch-faq-graphics.pdf">http://www.esri.com/library/whitepapers/pdfs/multipatch-faq-graphics.pdf</a>
	/// </summary>
	[DoNotUseOutsideAssembly]
    [PersistenceVersion(5, 0)]
    internal enum MultiPatchTypes
	{
		/// <summary>
		/// Explicit numbers match the ESRI multipatch part type codes and are persisted, so they
		/// must stay fixed.
		/// </summary>
		TriangleStrip = 0,
		TriangleFan = 1,
		OuterRing = 2,
		InnerRing = 3,
		FirstRing = 4,
		Ring = 5
	}
}
