using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

/*
    Parses a GeoTIFF image to extract the image's extent data.
*/
namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoTiff
{
    /// <summary>
    /// Parser for GeoTiff images.
    /// </summary>
    internal class GeoTiffParser
    {
        #region Class fields

        /// <summary>
        /// Maps GeoKey names to their values as text. Only names listed in geoKeyNames are stored,
        /// and it is filled by ParseGeoKeyDirectory only in a full parse.
        /// </summary>
        private readonly Dictionary<string, string> geoKeys = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by field name from fieldTagNames. Each tag may appear once, because Add throws on
        /// a duplicate.
        /// </summary>
        private readonly Dictionary<string, GeoTiffField> geoTiffFields = new Dictionary<string, GeoTiffField>();
        /// <summary>
        /// Cached on the first successful GetExtent. A null result is not cached, so it is
        /// recomputed on every call.
        /// </summary>
        private GeoTiffExtentData extent;
        /// <summary>
        /// True when the file starts with "MM" (big-endian); its numbers are then read with
        /// BigEndianBinaryReader.
        /// </summary>
        private bool bigEndian;

        #region Model Types

        /// <summary>
        /// Keys are the model type as stored in geoKeys, so lookups use the raw key text.
        /// </summary>
        private readonly Dictionary<string, string> modelType = new Dictionary<string, string>
        {
            { "1", "ModelTypeProjected" },
            { "2", "ModelTypeGeographic" },
            { "3", "ModelTypeGeocentric" }
        };

        #endregion

        #region ProjectionCoordnateTransformationCodes

        /// <summary>
        /// GeoTIFF valid projection codes.
        /// </summary>
        private readonly Dictionary<string, string> projectionTypeCodes = new Dictionary<string, string>
        {
            { "1", "CT_TransverseMercator" },
            { "2", "CT_TransvMercator_Modified_Alaska" },
            { "3", "CT_ObliqueMercator" },
            { "4", "CT_ObliqueMercator_Laborde" },
            { "5", "CT_ObliqueMercator_Rosenmund" },
            { "6", "CT_ObliqueMercator_Spherical" },
            { "7", "CT_Mercator" },
            { "8", "CT_LambertConfConic_2SP" },
            { "9", "CT_LambertConfConic_Helmert" },
            { "10", "CT_LambertAzimEqualArea" },
            { "11", "CT_AlbersEqualArea" },
            { "12", "CT_AzimuthalEquidistant" },
            { "13", "CT_EquidistantConic" },
            { "14", "CT_Stereographic" },
            { "15", "CT_PolarStereographic" },
            { "16", "CT_ObliqueStereographic" },
            { "17", "CT_Equirectangular" },
            { "18", "CT_CassiniSoldner" },
            { "19", "CT_Gnomonic" },
            { "20", "CT_MillerCylindrical" },
            { "21", "CT_Orthographic" },
            { "22", "CT_Polyconic" },
            { "23", "CT_Robinson" },
            { "24", "CT_Sinusoidal" },
            { "25", "CT_VanDerGrinten" },
            { "26", "CT_NewZealandMapGrid" },
            { "27", "CT_TransvMercator_SouthOriented" },
            { "28", "CT_CylindricalEqualArea" }
        };

        #endregion

        #region Units

        /// <summary>
        /// A list of the linear unit codes that we read from the GeoTIFF.
        /// </summary>
        private readonly Dictionary<string, string> linearUnitCodes = new Dictionary<string, string>
        {
            { "9001", "m" },
            { "9002", "ft" },
            { "9003", "us-ft" },
            { "9006", "ind-ft" },
            { "9007", "link" },
            { "9013", "ind-yd" },
            { "9014", "fath" },
            { "9015", "kmi" },
        };

        #endregion

        #region Fields Available in the GeoTIFF

        /// <summary>
        /// A list of the field names (the GeoTIFF has this data organized by a tag code) that
        /// can be found in the GeoTIFF.
        /// </summary>
        private readonly Dictionary<string, string> fieldTagNames = new Dictionary<string, string>
        {
            { "256", "ImageWidth" },
            { "257", "ImageLength" },
            { "33550", "ModelPixelScaleTag" },
            { "34264", "ModelTransformationTag" },
            { "33922", "ModelTiepointTag" },
            { "34735", "GeoKeyDirectoryTag" },
            { "34736", "GeoDoubleParamsTag" },
            { "34737", "GeoAsciiParamsTag" }
        };

        /// <summary>
        /// A list of the field types (what type the data is represented as.)
        /// </summary>
        private readonly Dictionary<string, string> fieldTypeNames = new Dictionary<string, string>
        {
            { "1", "BYTE" },
            { "2", "ASCII" },
            { "3", "SHORT" },
            { "4", "LONG" },
            { "5", "RATIONAL" },
            { "6", "SBYTE" },
            { "7", "UNDEFINED" },
            { "8", "SSHORT" },
            { "9", "SLONG" },
            { "10", "SRATIONAL" },
            { "11", "FLOAT" },
            { "12", "DOUBLE" }
        };

        #endregion

        #region Ellipsoids

        /// <summary>
        /// A list of the ellipsoids that are available in the GeoTIFF format. Used to generate proj4 strings.
        /// </summary>
        private readonly Dictionary<string, string> geoKeyEllipsoids = new Dictionary<string, string>
        {
            { "7001", "airy" },
            { "7002", "mod_airy" },
            { "7003", "aust_SA" },
            { "7004", "bessel" },
            { "7006", "bess_nam" },
            { "7008", "clrk66" },
            { "7019", "GRS80" },
            { "7020", "helmert" },
            { "7023", "GRS67" },
            { "7024", "krass" },
            { "7025", "NWL9D" },
            { "7027", "plessis" },
            { "7030", "WGS84" },
            { "7034", "clrk80" },
            { "7035", "sphere" }
        };

        #endregion

        #region GeoKeys and their Name

        /// <summary>
        /// A list of the GeoKeys that are available in the GeoTIFF format which we expect to find.
        /// </summary>
        private readonly Dictionary<string, string> geoKeyNames = new Dictionary<string, string>
        {
            { "1024", "GTModelTypeGeoKey" },
            { "1025", "GTRasterTypeGeoKey" },
            { "1026", "GTCitationGeoKey" },
            { "2048", "GeographicTypeGeoKey" },
            { "2049", "GeogCitationGeoKey" },
            { "2050", "GeogGeodeticDatumGeoKey" },
            { "2051", "GeogPrimeMeridianGeoKey" },
            { "2052", "GeogLinearUnitsGeoKey" },
            { "2053", "GeogLinearUnitSizeGeoKey" },
            { "2054", "GeogAngularUnitsGeoKey" },
            { "2055", "GeogAngularUnitSizeGeoKey" },
            { "2056", "GeogEllipsoidGeoKey" },
            { "2057", "GeogSemiMajorAxisGeoKey" },
            { "2058", "GeogSemiMinorAxisGeoKey" },
            { "2059", "GeogInvFlatteningGeoKey" },
            { "2060", "GeogAzimuthUnitsGeoKey" },
            { "2061", "GeogPrimeMeridianLongGeoKey" },
            { "2062", "GeogTOWGS84GeoKey" },
            { "3072", "ProjectedCSTypeGeoKey" },
            { "3073", "PCSCitationGeoKey" },
            { "3074", "ProjectionGeoKey" },
            { "3075", "ProjCoordTransGeoKey" },
            //LinearUnitsGeoKey is the official name but its the same as GeogLinearUnitsGeoKey
            { "3076", "ProjLinearUnitsGeoKey" },
            { "3077", "ProjLinearUnitSizeGeoKey" },
            { "3078", "ProjStdParallel1GeoKey" },
            { "3079", "ProjStdParallel2GeoKey" },
            { "3080", "ProjNatOriginLongGeoKey" },
            { "3081", "ProjNatOriginLatGeoKey" },
            { "3082", "ProjFalseEastingGeoKey" },
            { "3083", "ProjFalseNorthingGeoKey" },
            { "3084", "ProjFalseOriginLongGeoKey" },
            { "3085", "ProjFalseOriginLatGeoKey" },
            { "3086", "ProjFalseOriginEastingGeoKey" },
            { "3087", "ProjFalseOriginNorthingGeoKey" },
            { "3088", "ProjCenterLongGeoKey" },
            { "3089", "ProjCenterLatGeoKey" },
            { "3090", "ProjCenterEastingGeoKey" },
            { "3091", "ProjCenterNorthingGeoKey" },
            { "3092", "ProjScaleAtNatOriginGeoKey" },
            { "3093", "ProjScaleAtCenterGeoKey" },
            { "3094", "ProjAzimuthAngleGeoKey" },
            { "3095", "ProjStraightVertPoleLongGeoKey" },
            { "3096", "ProjRectifiedGridAngleGeoKey" },
            { "4096", "VerticalCSTypeGeoKey" },
            { "4097", "VerticalCitationGeoKey" },
            { "4098", "VerticalDatumGeoKey" },
            { "4099", "VerticalUnitsGeoKey" }
        };

        #endregion

        #region Valid Reader Field Valid Types

        //Field Types that should have a length of 1 byte
        private readonly List<string> length1FieldType = new List<string> { "BYTE", "ASCII", "SBYTE", "UNDEFINED" };

        //Field Types that should have a length of 2 byte
        private readonly List<string> length2FieldType = new List<string> { "SHORT", "SSHORT" };

        //Field Types that should have a length of 4 byte
        private readonly List<string> length4FieldType = new List<string> { "LONG", "SLONG", "FLOAT" };

        //Field Types that should 8 byte
        private readonly List<string> length8FieldType = new List<string> { "RATIONAL", "SRATIONAL", "DOUBLE" };

        #endregion

        #endregion

        /// <summary>
        /// Default constructor to evaluate the TIFF for geo tags.
        /// </summary>
        /// <param name="imageContents">Stream of the TIFF image to parse for the geo tags.</param>
        /// <param name="shallowParse">True if just parsing the header to detect if this is a geotiff.</param>
        public GeoTiffParser(Stream imageContents, bool shallowParse = false)
        {
            if (imageContents != null)
            {
                // With a null stream nothing is parsed, so IsGeoTiff returns false and GetExtent
                // returns null.
                ParseImage(imageContents, shallowParse);
            }
        }

        /// <summary>
        /// Get the GeoTIFF extent from the data found in the GeoKey Directory tag.
        /// </summary>
        /// <returns>The extent as an instance of GeoTiffExtentData or null if no GeoTIFF is set or found.</returns>
        public GeoTiffExtentData GetExtent()
        {
            // Later calls reuse the first computed extent even if the fields would give another.
            if (extent != null)
            {
                return extent;
            }

            // Width and length are required because they locate the far image corners.
            if (geoTiffFields == null || geoTiffFields.Count == 0 ||
                !geoTiffFields.ContainsKey("ImageWidth") ||
                !geoTiffFields.ContainsKey("ImageLength"))
            {
                return null;
            }

            string code = GetCrsCode();

            // These are the counts read by GetFieldValues. A single SHORT or LONG is the whole
            // 4-byte value field of the entry.
            double imageCornerX = Convert.ToInt32(geoTiffFields["ImageWidth"].Values.ElementAt(0));
            double imageCornerY = Convert.ToInt32(geoTiffFields["ImageLength"].Values.ElementAt(0));

            // calulate the geotiff extent
            double maxX;
            // Image coordinates start at the top-left with y growing downward. (width, 0) gives
            // the right edge, (0, 0) the left edge and top, and (0, height) the bottom. Only these
            // three corners are transformed, and the bounds are taken as axis-aligned. For
            // example, tie (0, 0, 0, 500000, 4200000, 0), scale (30, 30) and a 1000 x 800 image
            // give maxX 530000, minX 500000, maxY 4200000 and minY 4176000.
            PointD pt = ImageToProjectedCoordinateSystem(imageCornerX, 0);
            if (pt != PointD.Empty)
            {
                maxX = pt.X;
            }
            else
            {
                return null;
            }

            double minX, maxY;
            pt = ImageToProjectedCoordinateSystem(0, 0);
            if (pt != PointD.Empty)
            {
                minX = pt.X;
                maxY = pt.Y;
            }
            else
            {
                return null;
            }

            double minY;
            pt = ImageToProjectedCoordinateSystem(0, imageCornerY);
            if (pt != PointD.Empty)
            {
                minY = pt.Y;
            }
            else
            {
                return null;
            }

            // Check to see if the binding code is being used
            // only if the extent has been successfully computed.
            if (ProjectionService.IsSupportedIdentifier(code))
            {
                extent = new GeoTiffExtentData(minX, minY, maxX, maxY, null, code);
                return extent;
            }

            // Requires GTModelTypeGeoKey. GetCrsCode returns an empty code when it is absent, and
            // this indexer then throws KeyNotFoundException.
            string geoProj4 = GenerateProj4Definition(geoKeys["GTModelTypeGeoKey"]);

            //Need no_defs because some proj4 strings end with +wktext, which says to read the definition from the wkt string
            geoProj4 += " +no_defs";

            //Consider any projection string not containing proj= as invalid
            if (string.IsNullOrEmpty(geoProj4) || !geoProj4.ContainsOrdinal("+proj"))
            {
                return null;
            }

            extent = new GeoTiffExtentData(minX, minY, maxX, maxY, geoProj4, null);
            return extent;
        }

        /// <summary>
        /// Indicates whether the parsed image contains geo information.
        /// </summary>
        /// <returns>True if the image has a GeoKey directory with at least a header.</returns>
        public bool IsGeoTiff()
        {
            // The directory header is four values (version, revision, minor revision, key count).
            // ParseGeoKeyDirectory relies on value 3 existing.
            return geoTiffFields.ContainsKey("GeoKeyDirectoryTag") && (geoTiffFields["GeoKeyDirectoryTag"].Values.Count >= 4);
        }

        /// <summary>
        /// Create instance of GeoTiffParser with previous behavior of only doing shallow parse of the TIFF.
        /// Should only be used by isTiff() since that does not have geo data and numerous trips to the layer blobs can be costly.
        /// </summary>
        /// <param name="imageFile"></param>
        /// <returns>True if the image contains a GeoKey directory.</returns>
        internal static bool IsGeotiff(IFileHandle imageFile)
        {
            try
            {
                // The parser sets Position, so the source is wrapped to be seekable.
                using (Stream s = SeekableStream.MakeSeekable(imageFile.OpenRead(), "sst"))
                {
                    GeoTiffParser parser = new GeoTiffParser(s, true);
                    return parser.IsGeoTiff();
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Generates the PROJ4 projection string based on the GeoKey contents.
        /// </summary>
        /// <returns>
        /// The PROJ4 projection string.
        /// </returns>
        private string GenerateProj4Definition(string modelType)
        {
            // For a geographic model the string starts as "+proj=longlat". A recognised coordinate
            // transformation then replaces it by assignment rather than appending.
            string proj4 = string.Empty;

            //The model type needs to be checked first to get the correct proj4 string
            if (this.modelType.ContainsKey(modelType) && this.modelType[modelType].EqualsOrdinal("ModelTypeGeographic"))
            {
                proj4 += "+proj=longlat";
            }

            if (geoKeys.ContainsKey("ProjCoordTransGeoKey") && projectionTypeCodes.ContainsKey(geoKeys["ProjCoordTransGeoKey"]))
            {
                var projCT = geoKeys["ProjCoordTransGeoKey"];
                switch (projectionTypeCodes[projCT])
                {
                    case "CT_TransverseMercator":
                        proj4 = "+proj=tmerc";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+k", "ProjScaleAtNatOriginGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_Mercator":
                        proj4 = "+proj=merc";
                        proj4 += Proj4ParamFromGeoKey("+lat_ts", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+k", "ProjScaleAtNatOriginGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_CassiniSoldner":
                        proj4 = "+proj=cass";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_ObliqueStereographic":
                        proj4 = "+proj=stere";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+k", "ProjScaleAtNatOriginGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_Stereographic":
                        proj4 = "+proj=stere";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjCenterLatGeoKey", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjCenterLongGeoKey", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+k", "ProjScaleAtNatOriginGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;
                    
                    case "CT_PolarStereographic":
                        proj4 = "+proj=stere";
                        if (geoKeys.ContainsKey("ProjNatOriginLatGeoKey"))
                        {
                            // A positive origin latitude selects the north pole, and zero or
                            // negative selects the south. Without the origin latitude key only
                            // "+proj=stere" is emitted.
                            if (Convert.ToDouble(geoKeys["ProjNatOriginLatGeoKey"]) > 0)
                            {
                                proj4 += " +lat_0=90";
                            }
                            else
                            {
                                proj4 += " +lat_0=-90";
                            }
                            // The same origin latitude is reused as the latitude of true scale.
                            proj4 += Proj4ParamFromGeoKey("+lat_ts", "ProjNatOriginLatGeoKey");
                            proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjNatOriginLongGeoKey");
                            proj4 += Proj4ParamFromGeoKey("+k", "ProjScaleAtNatOriginGeoKey");
                            proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                            proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        }
                        break;

                    case "CT_Equirectangular":
                        proj4 = "+proj=eqc";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjCenterLatGeoKey", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjCenterLongGeoKey", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lat_ts", "ProjStdParallel1GeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_Gnomonic":
                        proj4 = "+proj=gnom";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjCenterLatGeoKey", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjCenterLongGeoKey", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_Orthographic":
                        proj4 = "+proj=ortho";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjCenterLatGeoKey", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjCenterLongGeoKey", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_LambertAzimEqualArea":
                        proj4 = "+proj=laea";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjCenterLatGeoKey", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjCenterLongGeoKey", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_AzimuthalEquidistant":
                        proj4 = "+proj=aeqd";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjCenterLatGeoKey", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjCenterLongGeoKey", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_MillerCylindrical":
                        proj4 = "+proj=mill";
                        proj4 += " +R_A";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjCenterLatGeoKey", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjCenterLongGeoKey", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_Polyconic":
                        proj4 = "+proj=poly";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_AlbersEqualArea":
                        proj4 = "+proj=aea";
                        proj4 += Proj4ParamFromGeoKey("+lat_1", "ProjStdParallel1GeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lat_2", "ProjStdParallel2GeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_EquidistantConic":
                        proj4 = "+proj=eqdc";
                        proj4 += Proj4ParamFromGeoKey("+lat_1", "ProjStdParallel1GeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lat_2", "ProjStdParallel2GeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjCenterLatGeoKey", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjCenterLongGeoKey", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_Robinson":
                        proj4 = "+proj=robin";
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjCenterLongGeoKey", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_VanDerGrinten":
                        proj4 = "+proj=vandg";
                        proj4 += " +R_A";
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjCenterLongGeoKey", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_Sinusoidal":
                        proj4 = "+proj=sinu";
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjCenterLongGeoKey", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_LambertConfConic_2SP":
                        proj4 = "+proj=lcc";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjFalseOriginLatGeoKey", "ProjNatOriginLatGeoKey");
                        //There are multiple false origin longitude params. grab the first one available.
                        string offsetLon = Proj4ParamFromGeoKey("+lon_0", "ProjFalseOriginLongGeoKey");
                        // The false origin longitude is used unless it is absent or exactly "
                        // +lon_0=0". In those cases the natural origin longitude is tried instead.
                        if (!string.IsNullOrEmpty(offsetLon) && !offsetLon.EqualsOrdinal(" +lon_0=0"))
                        {
                            proj4 += offsetLon;
                        }
                        else
                        {
                            proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjNatOriginLongGeoKey");
                        }
                        
                        proj4 += Proj4ParamFromGeoKey("+lat_1", "ProjStdParallel1GeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lat_2", "ProjStdParallel2GeoKey");
                        // Natural false easting and northing are preferred over the false origin
                        // ones.
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey", "ProjFalseOriginEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey", "ProjFalseOriginNorthingGeoKey");
                        break;

                    case "CT_LambertConfConic_Helmert":
                        proj4 = "+proj=lcc";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjNatOriginLatGeoKey");
                        // One standard parallel, placed at the origin latitude.
                        proj4 += Proj4ParamFromGeoKey("+lat_1", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+k", "ProjScaleAtNatOriginGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_CylindricalEqualArea":
                        proj4 = "+proj=cea";
                        proj4 += Proj4ParamFromGeoKey("+lat_ts", "ProjStdParallel1GeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_NewZealandMapGrid":
                        proj4 = "+proj=nzmg";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjNatOriginLatGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+lon_0", "ProjNatOriginLongGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    case "CT_ObliqueMercator":
                        proj4 = "+proj=omerc";
                        proj4 += Proj4ParamFromGeoKey("+lat_0", "ProjCenterLatGeoKey");
                        string lonc = Proj4ParamFromGeoKey("+lonc", "ProjCenterLongGeoKey");
                        // lonc is always emitted and defaults to 0 when the centre longitude is
                        // missing.
                        if (string.IsNullOrEmpty(lonc))
                        {
                            proj4 += " +lonc=0";
                        }
                        else
                        {
                            proj4 += lonc;
                        }
                        proj4 += Proj4ParamFromGeoKey("+alpha", "ProjAzimuthAngleGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+gamma", "ProjRectifiedGridAngleGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+k", "ProjScaleAtCenterGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+x_0", "ProjFalseEastingGeoKey");
                        proj4 += Proj4ParamFromGeoKey("+y_0", "ProjFalseNorthingGeoKey");
                        break;

                    // This also discards an earlier "+proj=longlat", so GetExtent rejects the
                    // result for lacking "+proj".
                    default:
                        // Unsupported coordinate transformations produce no proj4 string.
                        proj4 = string.Empty;
                        break;
                }
            }

            //Add a +units tag to indicate the units of measure for the extent
            if (geoKeys.ContainsKey("ProjLinearUnitsGeoKey") && linearUnitCodes.ContainsKey(geoKeys["ProjLinearUnitsGeoKey"]))
            {
                proj4 += " +units=" + this.linearUnitCodes[geoKeys["ProjLinearUnitsGeoKey"]];
            }

            //Add datum in case it's not already there
            if (geoKeys.ContainsKey("GeographicTypeGeoKey"))
            {
                switch (geoKeys["GeographicTypeGeoKey"])
                {
                    case "4267":
                        proj4 += " +datum=NAD27";
                        break;

                    case "4269":
                        proj4 += " +datum=NAD83";
                        break;

                    case "4326":
                        proj4 += " +datum=WGS84";
                        break;

                    case "4230":
                        // An existing towgs84 is kept, so only the ellipsoid is added.
                        if (proj4.ContainsOrdinal("towgs84"))
                        {
                            proj4 += " +ellps=intl";
                        }
                        else
                        {
                            proj4 += " +ellps=intl +towgs84=-87,-98,-121,0,0,0,0";
                        }
                        break;
                }
            }

            // Runs only when no "datum" text is present yet. The 4230 branch above adds "ellps"
            // rather than "datum", so it does not stop this step.
            if (geoKeys.ContainsKey("GeogGeodeticDatumGeoKey") && !proj4.ContainsOrdinal("datum"))
            {
                switch (geoKeys["GeogGeodeticDatumGeoKey"])
                {
                    case "6267":
                        proj4 += " +datum=NAD27";
                        break;

                    case "6269":
                        proj4 += " +datum=NAD83";
                        break;

                    case "6326":
                        proj4 += " +datum=WGS84";
                        break;

                    case "6230":
                        if (proj4.ContainsOrdinal("towgs84"))
                        {
                            proj4 += " +ellps=intl";
                        }
                        else
                        {
                            proj4 += " +ellps=intl +towgs84=-87,-98,-121,0,0,0,0";
                        }
                        break;
                }
            }

            // The citation match applies only when neither a datum nor an ellipsoid has been set
            // yet.
            if (geoKeys.ContainsKey("GTCitationGeoKey") && !proj4.ContainsOrdinal("datum") && !proj4.ContainsOrdinal("ellps") && geoKeys["GTCitationGeoKey"].ContainsOrdinal("NAD_1983_2011_Michigan_GeoRef_Meters"))
            {
                proj4 += " +ellps=GRS80 +towgs84=0,0,0,0,0,0,0";
            }

            //If the datum is not set yet, add it. Should be, but just in case.
            if (!proj4.ContainsOrdinal("datum") && !proj4.ContainsOrdinal("ellps"))
            {
                if (geoKeys.ContainsKey("GeogEllipsoidGeoKey") && geoKeyEllipsoids.ContainsKey(geoKeys["GeogEllipsoidGeoKey"]))
                {
                    proj4 += " +ellps=" + geoKeyEllipsoids[geoKeys["GeogEllipsoidGeoKey"]];
                }
                else if (geoKeys.ContainsKey("GeogSemiMajorAxisGeoKey"))
                {
                    if (geoKeys.ContainsKey("GeogSemiMinorAxisGeoKey") || geoKeys.ContainsKey("GeogInvFlatteningGeoKey"))
                    {
                        // The semi-major axis is floored to whole units. A given semi-minor axis
                        // is used as stored. A derived one is floored, for example a = 6378137 and
                        // 1/f = 298.257223563 give b = floor(6356752.314) = 6356752.
                        double major = Math.Floor(Convert.ToDouble(geoKeys["GeogSemiMajorAxisGeoKey"], CultureInfo.InvariantCulture));
                        string minor = string.Empty;
                        if (geoKeys.ContainsKey("GeogSemiMinorAxisGeoKey"))
                        {
                            minor = geoKeys["GeogSemiMinorAxisGeoKey"];
                        }
                        else
                        {
                            var invFlat = Convert.ToDouble(geoKeys["GeogInvFlatteningGeoKey"], CultureInfo.InvariantCulture);
                            minor = Math.Floor((1 - (1 / invFlat)) * major).ToString(CultureInfo.InvariantCulture);
                        }
                        proj4 += string.Format(" +a={0} +b={1}", major, minor);
                    }
                }

                if (geoKeys.ContainsKey("GeogTOWGS84GeoKey"))
                {
                    proj4 += " +towgs84=" + geoKeys["GeogTOWGS84GeoKey"];
                }
            }

            return proj4;
        }

        /// <summary>
        /// Helper function to read the geokeys and return the proj4 param string. The returned string starts with a space.
        /// </summary>
        /// <param name="proj4Parameter">Name of the Proj4 parameter (with no '=' appended)</param>
        /// <param name="prefferedGeoKey">The main GeoKey to find</param>
        /// <param name="backupGeoKeys">
        /// An optional list of backup GeoKeys to try and grab in case the preferred one isn't found.
        /// </param>
        /// <returns>
        /// An empty string if the parameter wasn't found.
        /// </returns>
        private string Proj4ParamFromGeoKey(string proj4Parameter, string prefferedGeoKey, params string[] backupGeoKeys)
        {
            // Example: ProjFalseEastingGeoKey "500000" gives " +x_0=500000". Backup keys are tried
            // in the order given, and the first present one wins.
            if (String.IsNullOrEmpty(prefferedGeoKey) || String.IsNullOrEmpty(proj4Parameter))
            {
                return String.Empty;
            }
            else if (geoKeys.ContainsKey(prefferedGeoKey))
            {
                return " " + proj4Parameter + "=" + geoKeys[prefferedGeoKey];
            }
            else
            {
                if (backupGeoKeys.Length == 0)
                {
                    return String.Empty;
                }

                foreach (var geoKey in backupGeoKeys)
                {
                    if (geoKeys.ContainsKey(geoKey))
                    {
                        return " " + proj4Parameter + "=" + geoKeys[geoKey];
                    }
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Parse a TIFF image in order to retrieve any GeoTags (TIFF found in Image File Directory IFD)
        /// </summary>
        /// <param name="imageContents">Stream of the TIFF image to parse for the geo tags.</param>
        /// <param name="shallowParse">True if just parsing the header to detect if this is a geotiff.</param>
        private void ParseImage(Stream imageContents, bool shallowParse = false)
        {
            // leaveOpen is true so the caller's stream stays open. The byte order is "II"
            // (little-endian) or "MM" (big-endian) at the start of the file. The stream must be
            // seekable because every read sets Position.
            imageContents.Position = 0;
            this.bigEndian = imageContents.ReadByte() == 'M';
            using (BinaryReader br = this.bigEndian ? new BigEndianBinaryReader(imageContents) : new BinaryReader(imageContents, Encoding.UTF8, true))
            {
                // The offset of the first Image File Directory.
                imageContents.Position = 4;
                // Bytes 4 to 7 of the TIFF header hold the first directory offset.
                string iFDOffset = GetBytes(imageContents, br, 4, 4);

                try
                {
                    int fileOffset;
                    // An offset above int.MaxValue fails TryParse, and then no field is read.
                    if (int.TryParse(iFDOffset, out fileOffset))
                    {
                        this.ParseFileDirectory(imageContents, br, fileOffset);
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    //This can happen with a malformed TIFF file.
                }

                // A shallow parse reads the TIFF fields only. geoKeys stays empty.
                if (shallowParse)
                {
                    return;
                }

                if (this.IsGeoTiff())
                {
                    this.ParseGeoKeyDirectory();
                }
                else
                {
                    this.extent = null;
                }
            }
        }

        /// <summary>
        /// Converts the Image Coordiate System to the Projected Coordinate System for the given bounding box corner.
        /// PointD.Empty will be returned if an unhandled coordinate transformation occurred.
        /// </summary>
        /// <param name="x">the x value (longitude) for the point to translate from IFC to PCS</param>
        /// <param name="y">the y value (latitude) for the point to translate from IFC to PCS</param>
        /// <returns>The image-to-world transformed point.</returns>
        private PointD ImageToProjectedCoordinateSystem(double x, double y)
        {
            int tieCount = geoTiffFields.ContainsKey("ModelTiepointTag") && geoTiffFields["ModelTiepointTag"].Values != null &&  geoTiffFields["ModelTiepointTag"].Values.Count > 0 ? geoTiffFields["ModelTiepointTag"].Values.Count : 0;

            int pixelScaleCount = geoTiffFields.ContainsKey("ModelPixelScaleTag") && geoTiffFields["ModelPixelScaleTag"].Values != null && geoTiffFields["ModelPixelScaleTag"].Values.Count > 0 ? geoTiffFields["ModelPixelScaleTag"].Values.Count : 0;

            int transformationCount = geoTiffFields.ContainsKey("ModelTransformationTag") && geoTiffFields["ModelTransformationTag"].Values != null && geoTiffFields["ModelTransformationTag"].Values.Count > 0 ? geoTiffFields["ModelTransformationTag"].Values.Count : 0;

            // A 16-value ModelTransformationTag is a 4x4 row-major matrix and takes precedence
            // over tiepoints. Only rows 0 and 1 are used, with z ignored. For example,
            // values[0]=30, [1]=0, [3]=500000, [4]=0, [5]=-30, [7]=4200000 map pixel (10, 20) to
            // (500300, 4199400).
            if (transformationCount == 16)
            {
                List<string> values = geoTiffFields["ModelTransformationTag"].Values;
                if (values != null)
                {
                    var values2 = values.Select(v => Convert.ToDouble(v, CultureInfo.InvariantCulture)).ToArray();
                    var tempX = x;
                    var tempY = y;

                    x = (tempX * values2[0]) + (tempY * values2[1]) + values2[3];
                    y = (tempX * values2[4]) + (tempY * values2[5]) + values2[7];
                }

                return new PointD(x, y);
            }

            // Only the first tiepoint (I, J, K, X, Y, Z) is used, so at least 5 values are needed
            // for index 4. For example, tie (10, 20, 0, 1000, 2000, 0) with scale (2, 3) maps
            // pixel (110, 20) to x = 100 * 2 + 1000 = 1200. Pixel (10, 120) maps to y = -(100 * 3)
            // + 2000 = 1700.
            if (pixelScaleCount >= 2 && tieCount >= 5)
            {
                List<double> pixelScales = new List<double>();
                foreach (string pixelScaleVal in geoTiffFields["ModelPixelScaleTag"].Values)
                {
                    pixelScales.Add(Convert.ToDouble(pixelScaleVal, CultureInfo.InvariantCulture));
                }

                List<double> tieValues = new List<double>();
                foreach (string tieVal in geoTiffFields["ModelTiepointTag"].Values)
                {
                    tieValues.Add(Convert.ToDouble(tieVal, CultureInfo.InvariantCulture));
                }

                x = ((x - tieValues[0]) * pixelScales[0]) + tieValues[3];
                // Raster rows grow downward while model y grows northward, hence the negation.
                y = (y - tieValues[1]) * -1 * pixelScales[1] + tieValues[4]; //must negate this value so we don't get inverted imagery so -1d

                return new PointD(x, y);
            }

            // Reached when there is neither a 16-value matrix nor both a pixel scale and a
            // tiepoint. GetExtent then returns null.
            return PointD.Empty;
        }

        /// <summary>
        /// Extracts all potential tiffTags from the IFD (Tiff File Directory)
        /// </summary>
        /// <param name="stream">the image stream of the GeoTiff</param>
        /// <param name="binaryReader">used to read the Filedirectory value</param>
        /// <param name="byteOffset">the offset of the Image File Directory</param>
        private void ParseFileDirectory(Stream stream, BinaryReader binaryReader, int byteOffset)
        {
            //The first two bytes of the IFD are the number of directory entries (i.e. the number of fields) in the file. The remainder of the IFD is the set of all directory entries.
            // Only the count's low byte is read, which a big-endian file holds second. At the end
            // of the stream ReadByte returns -1, and the loop below then runs zero times.
            stream.Position = this.bigEndian ? byteOffset + 1 : byteOffset;
            int fileDirectoryCount = stream.ReadByte();

            stream.Position = byteOffset + 2;

            // Each directory entry is 12 bytes: tag (2), type (2), count (4), value or offset (4).
            // Entry i starts at byteOffset + 2 + 12 * i. For example, with the directory at 8, the
            // third entry starts at 8 + 2 + 24 = 34.
            int start = byteOffset + 2;
            for (int i = 0; i < fileDirectoryCount; i++)
            {
                string tiffTagHex = GetBytes(stream, binaryReader, 2, start);
                string dataTypeHex = GetBytes(stream, binaryReader, 2, start + 2);
                string typeCountHex = GetBytes(stream, binaryReader, 4, start + 4);
                string valueOffsetHex = GetBytes(stream, binaryReader, 4, start + 8);

                // Entries whose tag is not one of the eight in fieldTagNames, or whose type code
                // is unknown, are skipped. A tag that appears twice makes Add throw
                // ArgumentException, which ParseImage does not catch, so it leaves the
                // constructor.
                if (this.fieldTagNames.ContainsKey(tiffTagHex) && this.fieldTypeNames.ContainsKey(dataTypeHex))
                {
                    string field = this.fieldTagNames[tiffTagHex];
                    string dataType = this.fieldTypeNames[dataTypeHex];
                    List<string> values = this.GetFieldValues(stream, binaryReader, dataType, Convert.ToUInt32(typeCountHex), Convert.ToUInt32(valueOffsetHex));
                    this.geoTiffFields.Add(field, new GeoTiffField(dataType, values));
                }

                start += 12;
            }
        }

        /// <summary>
        /// Populate the geoTiffFields with the information available in the TIFF GeoKeyDirectory.
        /// </summary>
        private void ParseGeoKeyDirectory()
        {
            // The key count is value 3 of the header, clamped to the whole 4-value entries
            // actually present. For example, a header claiming 10 keys with 28 values gives (28 -
            // 4) / 4 = 6 keys read. A partial trailing entry is dropped by the integer division.
            int numberOfKeys = Convert.ToInt32(this.geoTiffFields["GeoKeyDirectoryTag"].Values[3]);
            int availableKeys = (this.geoTiffFields["GeoKeyDirectoryTag"].Values.Count - 4) / 4;
            numberOfKeys = Math.Min(numberOfKeys, availableKeys);
            for (int i = 0; i < numberOfKeys; i++)
            {
                //Each key is represented as a geoKey, tiffTagLocation, countValue and valueOffset
                string geoKey = this.geoTiffFields["GeoKeyDirectoryTag"].Values[4 + (i * 4)];
                // Location 0 means the offset value is the key value itself. Otherwise it names
                // the tag holding the values.
                string tffTagLocation = this.geoTiffFields["GeoKeyDirectoryTag"].Values[5 + (i * 4)]; //Actually labled this way: tiffTagLocation if tiffTagLocation = 0 then Value_Offset contains the value of the GeoKey itself
                int countValue = Convert.ToInt32(this.geoTiffFields["GeoKeyDirectoryTag"].Values[6 + (i * 4)]);
                double valueOffset = Convert.ToDouble(this.geoTiffFields["GeoKeyDirectoryTag"].Values[7 + (i * 4)]);

                // The GeoKey value we want to get.
                string keyValue = string.Empty;

                if (tffTagLocation.Equals("0", StringComparison.InvariantCulture))
                {
                    // Inline values are numbers written with the invariant culture, for example
                    // "1" or "4326".
                    keyValue = valueOffset.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    if (this.fieldTagNames.ContainsKey(tffTagLocation) &&
                        this.fieldTagNames[tffTagLocation].Equals("GeoDoubleParamsTag", StringComparison.InvariantCulture) &&
                        this.geoTiffFields.ContainsKey("GeoDoubleParamsTag"))
                    {
                        List<string> values = this.geoTiffFields["GeoDoubleParamsTag"].Values;
                        // TOWGS84 is read from the double params. At offset 0 it is taken only
                        // when there are exactly 7 doubles; any other count at offset 0 leaves the
                        // value empty.
                        if ((this.geoKeyNames.ContainsKey(geoKey) && this.geoKeyNames[geoKey].EqualsOrdinal("GeogTOWGS84GeoKey")) && values.Count > 1)
                        {
                            if ((FloatingPoint.AlmostEqual(valueOffset, 0)) && (values.Count == 7))
                            {
                                keyValue = string.Join(",", values.ToArray());
                            }
                            else if (valueOffset > 0 && valueOffset < values.Count)
                            {
                                // The range runs from the offset to the end of the doubles, not to
                                // offset + count. For example, 10 doubles at offset 5 give 5
                                // values plus 2 padding zeros, and 10 doubles at offset 3 give
                                // values 3..9.
                                int index = Convert.ToInt32(valueOffset);
                                int totalCount = values.Count;
                                List<string> newDoubleParams = values.GetRange(index, totalCount - index);

                                // towgs84 in proj will look like {312.7f,-83.23f,-347.72f,0.0f,0.0f,0.0f,0.0f}, if we do not make tge array have a length of 7 then the proj4Params in the transformation will fail since an index out of bounds will happen.
                                int numOfElementInArray = newDoubleParams.Count;
                                if (numOfElementInArray < 7)
                                {
                                    for (int k = 0; k < (7 - numOfElementInArray); k++)
                                    {
                                        newDoubleParams.Add("0");
                                    }
                                }

                                keyValue = string.Join(",", newDoubleParams.ToArray());
                            }
                        }
                        else if (valueOffset >= 0 && valueOffset < values.Count)
                        {
                            keyValue = values.ElementAt((int)valueOffset);
                        }
                    }
                    else if (this.fieldTagNames.ContainsKey(tffTagLocation) &&
                        this.fieldTagNames[tffTagLocation].Equals("GeoAsciiParamsTag", StringComparison.InvariantCulture) &&
                        this.geoTiffFields.ContainsKey("GeoAsciiParamsTag"))
                    {
                        string asciiString = string.Empty;
                        List<string> values = this.geoTiffFields["GeoAsciiParamsTag"].Values;

                        // The guard keeps every index inside the list. Otherwise the key keeps an
                        // empty string. Characters are read from valueOffset up to index
                        // countValue - 2, then the last one at countValue - 1 is checked
                        // separately.
                        if (countValue > 0 && countValue <= values.Count && valueOffset >= 0 && valueOffset <= countValue - 1)
                        {
                            for (int j = (int)valueOffset; j < countValue - 1; j++)
                            {
                                asciiString += ((char)Convert.ToInt32(values.ElementAt(j))).ToString();
                            }

                            if (Convert.ToInt32(values.ElementAt(countValue - 1)) != 124)
                            {
                                asciiString += ((char)Convert.ToInt32(values[countValue - 1])).ToString();
                            }
                        }

                        keyValue = asciiString;
                    }
                }

                // GeoKey ids not in geoKeyNames are dropped. A key is stored even when its value
                // stayed empty, and a repeated key overwrites the earlier value.
                if (this.geoKeyNames.ContainsKey(geoKey))
                {
                    this.geoKeys[this.geoKeyNames[geoKey]] = keyValue;
                }
            }
        }

        /// <summary>
        /// Attempt to get a useful CRS code from the geotiff contents.
        /// </summary>
        /// <returns>A string containing the CRS code, or an empty string if it could not read the CRS code..</returns>
        private string GetCrsCode()
        {
            string crsCode = string.Empty;
            // Without a model type there is no code, and an empty string is returned.
            if (!this.geoKeys.ContainsKey("GTModelTypeGeoKey"))
            {
                return crsCode;
            }

            int modelGeoKey = Convert.ToInt32(this.geoKeys["GTModelTypeGeoKey"]);
            string modelType = GetModelTypeName(modelGeoKey);
            switch (modelType)
            {
                case "ModelTypeGeographic":
                    // For example, GeographicTypeGeoKey "4326" gives "EPSG:4326".
                    if (this.geoKeys.ContainsKey("GeographicTypeGeoKey"))
                    {
                        crsCode = "EPSG:" + this.geoKeys["GeographicTypeGeoKey"];
                    }

                    break;

                case "ModelTypeProjected":
                    if (this.geoKeys.ContainsKey("ProjectedCSTypeGeoKey"))
                    {
                        crsCode = "EPSG:" + this.geoKeys["ProjectedCSTypeGeoKey"];
                    }

                    break;
                // Unlike the projected model case, a projected code is returned here as the bare
                // number without the "EPSG:" prefix. Value 32767 is never returned as a code.
                case "user-defined":
                    if (this.geoKeys.ContainsKey("GTCitationGeoKey") && (this.geoKeys["GTCitationGeoKey"].ContainsOrdinal("WGS_1984_Web_Mercator_Auxiliary_Sphere")))
                    {
                        crsCode = "EPSG:3857";
                    }
                    else if (this.geoKeys.ContainsKey("ProjectedCSTypeGeoKey") && !this.geoKeys["ProjectedCSTypeGeoKey"].EqualsOrdinal("32767"))
                    {
                        crsCode = this.geoKeys["ProjectedCSTypeGeoKey"];
                    }
                    else if (this.geoKeys.ContainsKey("GeographicTypeGeoKey") && !this.geoKeys["GeographicTypeGeoKey"].EqualsOrdinal("32767"))
                    {
                        crsCode = "EPSG:" + this.geoKeys["GeographicTypeGeoKey"];
                    }

                    break;
                // Covers undefined, geocentric, reserved and private model codes. The citation is
                // checked last here, but first in the user-defined case.
                default:

                    if (this.geoKeys.ContainsKey("ProjectedCSTypeGeoKey") && !this.geoKeys["ProjectedCSTypeGeoKey"].EqualsOrdinal("32767"))
                    {
                        crsCode = this.geoKeys["ProjectedCSTypeGeoKey"];
                    }
                    else if (this.geoKeys.ContainsKey("GeographicTypeGeoKey") && !this.geoKeys["GeographicTypeGeoKey"].EqualsOrdinal("32767"))
                    {
                        crsCode = "EPSG:" + this.geoKeys["GeographicTypeGeoKey"];
                    }
                    else if (this.geoKeys.ContainsKey("GTCitationGeoKey") && (this.geoKeys["GTCitationGeoKey"].ContainsOrdinal("WGS_1984_Web_Mercator_Auxiliary_Sphere")))
                    {
                        crsCode = "EPSG:3857";
                    }

                    break;
            }

            return crsCode;
        }

        /// <summary>
        /// One portion of reading the fields present in the GeoKeyDirectoryTag portion of the TIFF
        /// </summary>
        /// <param name="stream">Image stream of the TIFF</param>
        /// <param name="binaryReader">binaryreader already open for reading because it was used for reading the contents of the TIFF.</param>
        /// <param name="fieldTypeName">The datatype name found according to the GEOTIFF spec. Allowed by this app are:  BYTE, ASCII, SHORT, LONG, RATIONAL, SSHORT, SLONG, DOUBLE, UNDEFINED, SRATIONAL and FLOAT</param>
        /// <param name="typeCount">The number of Types to read.</param>
        /// <param name="valueOffset">The offset to seek for reading the field</param>
        /// <returns> A list of all of the values for the associated fieldName.</returns>
        private List<string> GetFieldValues(Stream stream, BinaryReader binaryReader, string fieldTypeName, uint typeCount, uint valueOffset)
        {
            List<string> values = new List<string>();

            int fieldTypeLength = this.GetFieldTypeLength(fieldTypeName);

            // Values of four bytes or less sit inside the entry's own offset field, so the raw
            // 4-byte field is kept as one string. For example, a SHORT with count 2 fills 4 bytes
            // and yields one value, not two. fieldTypeLength * typeCount is computed as long (int
            // times uint), so a large count cannot overflow here. A big-endian file puts the
            // values at the start of the field, so the unused bytes after them are shifted out.
            if (fieldTypeLength * typeCount <= 4)
            {
                values.Add((this.bigEndian ? valueOffset >> (int)(8 * (4 - fieldTypeLength * typeCount)) : valueOffset).ToString());
            }
            else
            {
                // The field data has to lie within the stream.
                long dataLength = (long)fieldTypeLength * typeCount;
                // Example: offset 1000 with 4 doubles needs 32 bytes, so a 1020-byte stream
                // throws. ParseImage does not catch this.
                if ((long)valueOffset + dataLength > stream.Length)
                {
                    throw new EndOfStreamException();
                }

                for (int i = 0; i < typeCount; i++)
                {
                    int pos = fieldTypeLength * i;
                    if (fieldTypeLength >= 8)
                    {
                        // Rationals add two values per item, numerator then denominator, so
                        // Values.Count is 2 * typeCount. Doubles add one value per item.
                        if (fieldTypeName.Equals("RATIONAL", StringComparison.InvariantCulture) || fieldTypeName.Equals("SRATIONAL", StringComparison.InvariantCulture))
                        {
                            values.Add(GetBytes(stream, binaryReader, 4, valueOffset + pos));
                            values.Add(GetBytes(stream, binaryReader, 4, valueOffset + pos + 4));
                        }
                        else if (fieldTypeName.Equals("DOUBLE", StringComparison.InvariantCulture))
                        {
                            values.Add(GetBytes(stream, binaryReader, 8, valueOffset + pos));
                        }
                    }
                    else
                    {
                        values.Add(GetBytes(stream, binaryReader, fieldTypeLength, valueOffset + pos));
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// A holder method that reads the proper number of bytes for a given data type and returns a string value of that number.
        /// </summary>
        /// <param name="stream">The open image stream.  Helps in getting the position of the bytes and their type to read.</param>
        /// <param name="binaryReader">The open binary reader.</param>
        /// <param name="numberOfBytes">The number of bytes we need to read based on the field type</param>
        /// <param name="offset">distance from the start of the file of the bytes in question</param>
        /// <returns>
        /// String value of the number read from the stream.  Return type is string to make it more comopatiable with all
        /// of the other methods though this alters the String back to an INT and LONG prior to the function returning in most all usages.
        /// </returns>
        private static string GetBytes(Stream stream, BinaryReader binaryReader, int numberOfBytes, long offset)
        {
            // Seek to the offset.
            stream.Position = offset;

            if (numberOfBytes <= 1)
            {
                return binaryReader.ReadByte().ToString();
            }

            if (numberOfBytes <= 2)
            {
                return binaryReader.ReadUInt16().ToString();
            }

            if (numberOfBytes <= 3)
            {
                // A 3-bytes number doesn't exist, so 4 bytes are read and shifted right by 8 bits.
                return (binaryReader.ReadUInt32() >> 8).ToString();
            }

            if (numberOfBytes <= 4)
            {
                return (binaryReader.ReadUInt32()).ToString();
            }

            if (numberOfBytes <= 8)
            {
                // G15 with the invariant culture keeps 15 significant digits and a '.' separator,
                // matching the invariant parsing elsewhere.
                return binaryReader.ReadDouble().ToString("G15", CultureInfo.InvariantCulture);
            }

            // Lengths above 8 produce an empty string.
            return string.Empty;
        }

        /// <summary>
        /// An accessor for getting the field type length.
        /// GeoTIFF valid types:
        ///                     BYTE, ASCII, SHORT, LONG, RATIONAL, SSHORT, SLONG, DOUBLE, UNDEFINED, SRATIONAL, DOUBLE, FLOAT
        /// </summary>
        /// <param name="fieldTypeName">The field type name.</param>
        /// <returns>The number of bytes any 1 value in the the given fieldTypeName field type will take.</returns>
        private int GetFieldTypeLength(string fieldTypeName)
        {
            // Unknown names give 0. GetFieldValues only ever passes names from fieldTypeNames.
            int fieldLength = 0;
            if (this.length1FieldType.Contains(fieldTypeName))
            {
                fieldLength = 1;
            }
            else if (this.length2FieldType.Contains(fieldTypeName))
            {
                fieldLength = 2;
            }
            else if (this.length4FieldType.Contains(fieldTypeName))
            {
                fieldLength = 4;
            }
            else if (this.length8FieldType.Contains(fieldTypeName))
            {
                fieldLength = 8;
            }

            return fieldLength;
        }

        /// <summary>
        /// Translate the ModelType to the GeoTIFF meaning.
        /// GeoTIFF valid types:
        /// 0: undefined
        /// 1: Projected
        /// 2: Geographic
        /// 3: Geocentric
        /// 0?32767, 32768/65535: user-defined
        ///
        /// Summary of GeoKey Values for GTModelTypeGeoKey
        /// 0: GTModelTypeGeoKey is undefined.
        /// 1: Projection Coordinate System
        /// 2: Geographic latitude-longitude System
        /// 3: Geocentric (X,Y,Z) Coordinate System
        /// 32767: user-defined
        /// </summary>
        /// <param name="modelTypeCode">the model type code PROJECTED = 1, GEOGRAPHIC = 2 and GEOCENTRIC = 3</param>
        /// <returns>An at least somewhat human readable model type.</returns>
        private static string GetModelTypeName(int modelTypeCode)
        {
            string code = string.Empty;

            switch (modelTypeCode)
            {
                case 0:
                    code = "undefined";
                    break;
                case 1:
                    code = "ModelTypeProjected";
                    break;
                case 2:
                    code = "ModelTypeGeographic";
                    break;
                case 3:
                    code = "ModelTypeGeocentric";
                    break;
                case 32767:
                    code = "user-defined";
                    break;
                default:
                    // Negative codes also fall into the reserved group.
                    if (modelTypeCode < 32767)
                    {
                        code = "GeoTIFF Reserved Codes";
                    }
                    else if (modelTypeCode > 32767)
                    {
                        code = "Private User Implementations";
                    }

                    break;
            }

            return code;
        }

        /// <summary>
        /// Reads the numbers of a big-endian ("MM") TIFF, leaving the stream open.
        /// </summary>
        private sealed class BigEndianBinaryReader : BinaryReader
        {
            public BigEndianBinaryReader(Stream input)
                : base(input, Encoding.UTF8, true)
            {
            }

            public override ushort ReadUInt16()
            {
                return BitConverter.ToUInt16(this.ReadReversed(2), 0);
            }

            public override uint ReadUInt32()
            {
                return BitConverter.ToUInt32(this.ReadReversed(4), 0);
            }

            public override double ReadDouble()
            {
                return BitConverter.ToDouble(this.ReadReversed(8), 0);
            }

            private byte[] ReadReversed(int count)
            {
                // Like the little-endian reads, a number cut off by the end of the stream throws
                // EndOfStreamException.
                byte[] bytes = this.ReadBytes(count);
                if (bytes.Length < count)
                {
                    throw new EndOfStreamException();
                }

                Array.Reverse(bytes);
                return bytes;
            }
        }
    }
}
