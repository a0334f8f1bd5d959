/*
 * Shape types keyed by their shapefile type codes. The numbers are explicit because they are not
 * sequential: for example, Polygon is 5, and its Z and M forms add 10 and 20 to give 15 and 25.
 */
using Elteno.Dxp.Internal;
using PersistenceVersion = Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
    /// <summary>
    /// Shape file type.
    /// http://www.esri.com/library/fliers/pdfs/shapefile_whitepaper.pdf
    /// </summary>
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(5, 0)]
    internal enum ShapeFileType
    {
        NullShape = 0,
        Point = 1,
        PolyLine = 3,
        Polygon = 5,
        MultiPoint = 8,
        PointZ = 11,
        PolyLineZ = 13,
        PolygonZ = 15,
        MultiPointZ = 18,
        PointM = 21,
        PolyLineM = 23,
        PolygonM = 25,
        MultiPointM = 28,
        MultiPatch = 31
    }
}
