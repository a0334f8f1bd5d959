using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Maps
{
/// <summary>
/// Represents a projection.
/// </summary>
/// <remarks>
/// <para>
/// A projection is used to transform coordinates, usually from/to (lat, long) spherical
/// coordinates to/from cartesian coordinates, although Wgs84 is also supported
/// </para>
/// <para>
///     The predefined projections are: <br />
///     <br />
///     None = []  <br />
///     WebMercator = [epsg:3857] <br />
///     Wgs84 = [epsg:4326] <br />
/// </para>
/// </remarks>
[Serializable]
[Immutable]
[PersistenceVersion(44, 0)]
[ApiVersion("6.5.0")]
public sealed class Projection : IEquatable<Projection>, ISerializable
{
    /// <summary>
    /// Identifiers are compared ordinally, so only this exact upper-case spelling marks the
    /// instance as Web Mercator and enables longitude wrapping and the special clamping in
    /// TryProjectTo.
    /// </summary>
    private const string WebMercatorIdentifier = "EPSG:3857";
    private const string Wgs84Identifier = "EPSG:4326";
    private readonly string identifier = string.Empty;
    private readonly string proj4Definition = string.Empty;
    private readonly GeographicExtent limitingExtent;
    private readonly GeographicExtent worldExtent;
    private readonly bool isWebMercator;
    private readonly bool isWgs84;
    
    /// <summary>
    /// A Text that describes the projection, to be shown to end users where some specific
    /// projection is selected. Default is an empty string (no name).
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal string DisplayName { get; } = string.Empty;

    /// <summary>
    /// Returns a <see cref="Projection"/> object with specified EPSG code.
    /// </summary>
    /// <param name="identifier">
    /// The EPSG code of a projection, for example "EPSG:3857"
    /// </param>
    /// <exception cref="ArgumentException">
    /// If identifier is not a valid EPSG code supported by Geoplot.
    /// </exception>
    /// <exception cref="ArgumentNullException">
    /// If identifier is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// If identifier is an empty string.
    /// </exception>
    [ApiVersion("6.5.0")]
    public Projection(string identifier)
    {
        // Null and empty are rejected before Trim, so a whitespace-only identifier passes this
        // check but then fails the support test below once trimmed.
        Robustness.ValidateArgumentNotNullOrEmptyString("identifier", identifier);

        // The flags and the support check below use the trimmed value, so " EPSG:3857 " is treated
        // exactly as WebMercator.
        this.identifier = identifier.Trim();
        this.isWebMercator = WebMercatorIdentifier.EqualsOrdinal(this.identifier);
        this.isWgs84 = Wgs84Identifier.EqualsOrdinal(this.identifier);
        // Custom identifiers skip the PROJ support lookup; they only need the
        // CustomIdentifierPrefix, and their definition comes from the other constructor or from a
        // loaded document.
        if (!(ProjectionService.IsSupportedIdentifier(this.identifier) ||
            ProjectionItem.IsCustomProjection(this.identifier)))
        {
            throw new ArgumentException(Localization.Format("EPSG code '{0}' is not supported.", this.identifier));
        }
    }

    /// <summary>
    /// Returns a <see cref="Projection"/> object with specified custom EPSG code and Proj4 transform.
    /// </summary>
    /// <param name="identifier">
    /// The EPSG code of a projection, for example "EPSG:3857"
    /// </param>
    /// <param name="proj4Definition">
    /// The Proj4 transform string associated with the provided projection.
    /// </param>
    /// <param name="displayName">
    /// The name of the projection, for display in the View.
    /// </param>
    [ApiVersion("10.8.0")]
    public Projection(string identifier, string proj4Definition, string displayName) : this(identifier)
    {
        Robustness.ValidateArgumentNotNullOrEmptyString("proj4Definition", proj4Definition);
        Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);
        this.proj4Definition = proj4Definition.Trim();
        this.DisplayName = displayName.Trim();
        // A custom projection has no known bounds, so both extents are set to the widest integer
        // box; this keeps WorldExtent and LimitingExtent from asking ProjectionService about an
        // identifier it does not know.
        this.limitingExtent = GeographicExtent.Create(this, int.MinValue, int.MinValue, int.MaxValue, int.MaxValue);
        this.worldExtent = GeographicExtent.Create(this, int.MinValue, int.MinValue, int.MaxValue, int.MaxValue);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Projection"/> class, with identifier
    /// that returns an empty string.
    /// </summary>
    private Projection()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Projection"/> class, specified
    /// by a SerializationInfo and StreamingContext. Required for decompression (or
    /// decoding) of data serialized by GetObjectData.
    /// </summary>
    /// <param name="info">
    /// The SerializationInfo that holds the serialized object data about the type to
    /// be decompressed.
    /// </param>
    /// <param name="context">
    /// The StreamingContext that indicates the format of the serialization.
    /// </param>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
        Justification = "Even if it looks as though it is not called, it is.")]
    private Projection(SerializationInfo info, StreamingContext context)
    {
        var epsgIdentifier = info.GetString("Identifier");
        // Documents may hold a localized "None" or "Imported" identifier, and this maps it back to
        // the language-neutral form before the flags are computed.
        this.identifier = ProjectionItem.LocalToPredefinedIdentifier(epsgIdentifier);
        this.isWebMercator = WebMercatorIdentifier.EqualsOrdinal(this.identifier);
        this.isWgs84 = Wgs84Identifier.EqualsOrdinal(this.identifier);
        // The definition is only read from version 43 data, and only when it is non-empty;
        // otherwise the projection falls back to the service lookup by identifier, as a predefined
        // one does.
        if (context.GetPersistedVersion(info, typeof(Projection)).GreaterThanOrEqual(43, 0) &&
            info.TryGetValue("Proj4Definition", out string s) && !string.IsNullOrEmpty(s) &&
            info.TryGetValue("DisplayName", out string d))
        {
            this.proj4Definition = s;
            this.DisplayName = d;
            #pragma warning disable 612
            this.limitingExtent = GeographicExtent.Create(this, int.MinValue, int.MinValue, int.MaxValue,
                int.MaxValue);
            this.worldExtent = GeographicExtent.Create(this, int.MinValue, int.MinValue, int.MaxValue,
                int.MaxValue);
            #pragma warning restore 612
        }
    }

    /// <summary>
    /// A <see cref="Projection"/> object with an identifier that returns an empty string.
    /// This object indicates "no projection".
    /// </summary>
    [ApiVersion("6.5.0")]
    public static readonly Projection None = new Projection();

    /// <summary>
    /// <see cref="Projection"/> object with identifier "EPSG:3857".
    /// </summary>
    [ApiVersion("6.5.0")]
    public static readonly Projection WebMercator = new Projection(WebMercatorIdentifier);

    /// <summary>
    /// <see cref="Projection"/> object with identifier "EPSG:4326".
    /// </summary>
    [ApiVersion("6.5.0")]
    public static readonly Projection Wgs84 = new Projection(Wgs84Identifier);
    
    /// <summary>
    /// Gets the EPSG code for the <see cref="Projection"/>. Will return an empty string
    /// if the <see cref="Projection"/> is None; e.g. no projection has been selected.
    /// </summary>
    public string Identifier
    {
        [ApiVersion("6.5.0")]
        get { return this.identifier; }
    }

    /// <summary>
    /// Gets the EPSG code for the <see cref="Projection"/>. Will return the "None" string
    /// if the <see cref="Projection"/> is None; e.g. no projection has been selected.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal string DisplayNameShort
    {
        // An empty identifier means None, which is shown with the localized resource text instead
        // of a blank.
        get { return this.identifier.Length > 0 ? this.identifier : Properties.Resources.NoneCrsString; }
    }

    /// <summary>
    /// Gets the Proj4 definition for the <see cref="Projection"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal string Proj4Definition
    {
        // Only custom projections store a definition; predefined ones look it up each time by
        // identifier.
        get { return string.IsNullOrEmpty(proj4Definition) ? ProjectionService.GetProj4Definition(this.identifier) : proj4Definition; }
    }

    /// <summary>
    /// Gets the world extent for the projection. An estimation of the geographic extent
    /// that is covered by the entire projection area.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal GeographicExtent WorldExtent
    {
        // A stored extent is only present for custom projections; a null here makes TryProjectTo
        // return false.
        get { return this.worldExtent ?? ProjectionService.GetWorldExtent(this); }
    }

    /// <summary>
    /// Gets the limiting extent for the projection. An estimation of the maximum geographic extent
    /// that can be used to view the projection. For most projections this should be the entire world,
    /// but for e.g. WebMercator the maximum should be the same as the world extent.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal GeographicExtent LimitingExtent
    {
        get { return this.limitingExtent ?? ProjectionService.GetLimitingExtent(this); }
    }

    #region Operators and Comparisons

    /// <summary>
    /// Compares two <see cref="Projection"/> values.
    /// </summary>
    /// <returns>
    /// true if the values are equal; otherwise false.
    /// </returns>
    [ApiVersion("6.5.0")]
    public static bool operator ==(Projection first, Projection second)
    {
        if (ReferenceEquals(first, second))
        {
            return true;
        }
        if ((object) first == null || (object) second == null)
        {
            return false;
        }
        return first.Equals(second);
    }

    /// <summary>
    /// Compares two <see cref="Projection"/> values.
    /// </summary>
    /// <returns>
    /// true to indicate the values are not equal; otherwise false.
    /// </returns>
    [ApiVersion("6.5.0")]
    public static bool operator !=(Projection first, Projection second)
    {
        return !(first == second);
    }

    /// <summary>
    /// Indicates whether this instance and a specified object are equal.
    /// </summary>
    /// <returns>
    /// true if obj and this instance are the same type and represent the same value; otherwise, false.
    /// </returns>
    [ApiVersion("6.5.0")]
    public override bool Equals(object obj)
    {
        var projection = obj as Projection;
        if (projection == null)
        {
            return false;
        }
        return this.Equals(projection);
    }

    /// <summary>
    /// Returns the hash code for this <see cref="Projection"/>.
    /// </summary>
    /// <returns>
    /// A 32-bit signed integer hash code.
    /// </returns>
    [ApiVersion("6.5.0")]
    public override int GetHashCode()
    {
        // Hashing uses the identifier alone, matching Equals, so two projections with the same
        // identifier but different definitions or names count as equal.
        return this.identifier.GetHashCodeOrdinal();
    }
    #endregion

    #region IEquatable<Projection> Members
    [ApiVersion("6.5.0")]
    public bool Equals(Projection other)
    {
        if (other == null)
        {
            return false;
        }
        return other.identifier.EqualsOrdinal(this.identifier);
    }
    #endregion

    [ApiVersion("6.5.0")]
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // The identifier is always written; definition and name are written only for version 43 or
        // later, matching what the deserializing constructor reads.
        info.AddValue("Identifier", this.identifier);
        if (context.GetPersistingVersion().GreaterThanOrEqual(43, 0))
        {
            info.AddValue("Proj4Definition", this.proj4Definition);
            info.AddValue("DisplayName", this.DisplayName);
        }
    }

    [DoNotUseOutsideAssembly]
    internal bool CanProjectTo(Projection projection)
    {
        Robustness.ValidateArgumentNotNull("projection", projection);

        // Compatible if we're both None, or both have a Proj4 definition.
        if (Equals(None))
        {
            // None can only project to None, since it has no definition to transform with.
            return projection.Equals(None);
        }
        if (Equals(projection))
        {
            return true;
        }
        return projection.Proj4Definition != null && Proj4Definition != null;
    }

    [DoNotUseOutsideAssembly]
    internal PointD ProjectTo(Projection toProjection, PointD point, bool clampOutliers = true)
    {
        // A one-element array lets the single point go through the batch path; the return value is
        // ignored, so on failure the point comes back as NaN.
        var tmp = new[] { point };
        TryProjectTo(toProjection, tmp, clampOutliers);
        return tmp[0];
    }

    [DoNotUseOutsideAssembly]
    internal bool TryProjectTo(Projection toProjection, PointD point, out PointD newPoint)
    {
        var tmp = new[] { point };
        var success = TryProjectTo(toProjection, tmp, false);
        newPoint = tmp[0];
        // With clampOutliers false, out-of-range results are set to NaN instead of clamped, so NaN
        // is also reported as failure.
        return success && !double.IsNaN(newPoint.X) && !double.IsNaN(newPoint.Y);
    }

    [DoNotUseOutsideAssembly]
    internal bool TryProjectTo(Projection toProjection, PointD[] points, bool clampOutliers)
    {
        var count = points.Length;

        var xs = new double[count];
        var ys = new double[count];
        var rolled = new int[count];
        var backRolled = new int[count];

        var toWorldExtent = toProjection.WorldExtent;
        var fromWorldExtent = this.WorldExtent;

        if (fromWorldExtent == null || toWorldExtent == null)
        {
            return false;
        }

        var isWgs = this.isWgs84;
        var isWeb = this.isWebMercator;
        var isToWgs = toProjection.isWgs84;
        var isToWeb = toProjection.isWebMercator;

        // Any pairing of Wgs84 and WebMercator counts as compatible, so their input is not clamped
        // to the source world extent below.
        var isCompatible = (isWgs && isToWeb) || (isWeb && isToWgs) || (isWgs && isToWgs) || (isWeb && isToWeb);
        var isDifferent = this != toProjection;

        var fromXRange = fromWorldExtent.XRange;
        var fromYRange = fromWorldExtent.YRange;

        for (var i = 0; i < count; i++)
        {
            xs[i] = points[i].X;
            ys[i] = points[i].Y;
            if (clampOutliers)
            {
                // Latitudes are clamped to about ±85.05 degrees before going to Web Mercator,
                // whose y grows without bound toward the poles.
                if (isWgs && isToWeb)
                {
                    ys[i] = Math.Min(ys[i], OldWgs84LimitingExtent.YRange.High);
                    ys[i] = Math.Max(ys[i], OldWgs84LimitingExtent.YRange.Low);
                }
                else if (!isCompatible && isDifferent)
                {
                    ys[i] = Math.Min(ys[i], fromYRange.High);
                    ys[i] = Math.Max(ys[i], fromYRange.Low);
                    xs[i] = Math.Min(xs[i], fromXRange.High);
                    xs[i] = Math.Max(xs[i], fromXRange.Low);
                }
            }
            // Only the two predefined systems wrap longitude; the number of whole spans removed is
            // stored so it can be added back after projecting.
            if (isWgs || isWeb)
            {
                if (xs[i] < fromXRange.Low)
                {
                    // Example with a range of -180 to 180 and span 360: x = -200 gives (-380 %
                    // 360) + 180 = 160, and rolled = Ceiling(-380 / 360) = -1.
                    var rolledX = (xs[i] + fromXRange.Low) % fromXRange.Span - fromXRange.Low;
                    rolled[i] = (int)Math.Ceiling((xs[i] + fromXRange.Low) / fromXRange.Span);
                    xs[i] = rolledX;
                }
                if (xs[i] > fromXRange.High)
                {
                    // Example with the same range: x = 200 gives (380 % 360) - 180 = -160, and
                    // backRolled = Floor(380 / 360) = 1.
                    var backRolledX = (xs[i] + fromXRange.High) % fromXRange.Span - fromXRange.High;
                    backRolled[i] = (int)Math.Floor((xs[i] + fromXRange.High) / fromXRange.Span);
                    xs[i] = backRolledX;
                }
            }
        }


        if (CxxProject(toProjection, xs, ys))
        {
            var isToDiscrete = isToWgs || isToWeb;
            var toXRange = toWorldExtent.XRange;
            var toYRange = toWorldExtent.YRange;
            var toLimitingExtent = toProjection.WorldExtent;
            for (var i = 0; i < count; i++)
            {
                points[i] = new PointD(xs[i], ys[i]);
                if (isToDiscrete)
                {
                    // The stored span counts are multiplied by the target span, so a point wrapped
                    // once in degrees is moved back by one full Web Mercator width.
                    points[i].X = points[i].X + toXRange.Span * rolled[i];
                    points[i].X = points[i].X + toXRange.Span * backRolled[i];
                }
                if (toLimitingExtent != null)
                {
                    if (clampOutliers)
                    {
                        // Wrapped targets keep their x beyond the world range so date-line
                        // crossings stay continuous; only an infinite x is clamped there.
                        if (!isToDiscrete || double.IsInfinity(points[i].X))
                        {
                            points[i].X = Math.Min(points[i].X, toXRange.High);
                            points[i].X = Math.Max(points[i].X, toXRange.Low);
                        }
                        points[i].Y = Math.Min(points[i].Y, toYRange.High);
                        points[i].Y = Math.Max(points[i].Y, toYRange.Low);
                    }
                    else
                    {
                        if (points[i].Y < toYRange.Low || points[i].Y > toYRange.High ||
                            (!isToDiscrete && (points[i].X < toXRange.Low || points[i].X > toXRange.High)))
                        {
                            points[i].X = double.NaN;
                            points[i].Y = double.NaN;
                        }
                    }
                }
            }
            return true;
        }

        // When the transform fails every point is set to NaN, so callers that ignore the return
        // value still see no stale coordinates.
        for (var i = 0; i < count; i++)
        {
            points[i].X = double.NaN;
            points[i].Y = double.NaN;
        }

        return false;
    }
    internal bool CxxProject(Projection toProjection, double[] x, double[] y)
    {
        var from = this;
        // None has no definition, so None to None must return before the cache lookup.
        if (from == None && toProjection == None)
        {
            return true; // No work for us to do, None <==> None
        }
        var fromProj4 = ProjectionCache.GetProjection(from.Proj4Definition);
        var toProj4 = ProjectionCache.GetProjection(toProjection.Proj4Definition);

        if ((object)fromProj4 == null || (object)toProj4 == null)
        {
            return false;
        }
        // Cache entries are keyed by definition, so two projections with the same definition share
        // an object and no transform is needed.
        if ((object)fromProj4 == (object)toProj4)
        {
            return true;
        }
        // All transforms are serialized through one static lock around the native call.
        lock (Proj4ThreadLock)
        {
            return CxxProjection.Project(fromProj4, toProj4, x, y, null, (ulong)x.Length);
        }
    }

    private class CxxProjectionCache : IDisposable
    {
        public CxxProjection GetProjection(string proj4Definition)
        {
            if (proj4Definition == null)
            {
                return null;
            }

            // Lookup and insertion share one lock, so each definition creates at most one native
            // object.
            lock (cacheLock)
            {
                CxxProjection projection;
                if (cache.TryGetValue(proj4Definition, out projection))
                {
                    return projection;
                }

                projection = new CxxProjection(proj4Definition);
                cache.Add(proj4Definition, projection);
                return projection;
            }
        }

        public void Dispose()
        {
            lock (cacheLock)
            {
                foreach (var kv in cache)
                {
                    kv.Value.Dispose();
                }
                cache.Clear();
            }
        }
        private readonly object cacheLock = new object();
        private readonly Dictionary<string, CxxProjection> cache = new Dictionary<string, CxxProjection>();
    }
    
    /// <summary>
    /// These latitude limits are the Web Mercator bounds expressed in degrees; they are used only
    /// to clamp Wgs84 input headed to Web Mercator.
    /// </summary>
    private static readonly GeographicExtent OldWgs84LimitingExtent =
        GeographicExtent.Create(Wgs84, -180.0, -85.0511287776451, 180.0, 85.0511287776451);
    private static readonly object Proj4ThreadLock = new object();
    private static readonly CxxProjectionCache ProjectionCache = new CxxProjectionCache();
}
}
