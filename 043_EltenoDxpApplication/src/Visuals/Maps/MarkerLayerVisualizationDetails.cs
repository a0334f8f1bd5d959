using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps;

/// <summary>
/// DetailCategory for a <see cref="MarkerLayerVisualization"/>. It will be populated with
/// details from parts on the visualization, that are currently enabled.
/// </summary>
[Serializable]
[ApiVersion("6.5.0")]
[PersistenceVersion(14, 0)]
public sealed class MarkerLayerVisualizationDetails : Details
{
    /// <summary>
    /// Default constructor.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal MarkerLayerVisualizationDetails()
    {
    }

    #region Deserialization
    /// <summary>
    /// Deserialization constructor; all detail items come from the base class state, so nothing is
    /// read here.
    /// </summary>
    private MarkerLayerVisualizationDetails(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
    #endregion

    /// <summary>
    /// The details item representing the color.
    /// </summary>
    public NamedDetailItem Color
    {
        // Returns null when no item is registered under "Color" or when it is not a
        // NamedDetailItem; the same applies to every getter below.
        [ApiVersion("6.5.0")]
        get { return GetDetailItem("Color") as NamedDetailItem; }
    }

    /// <summary>
    /// The details item representing the marker.
    /// </summary>
    public NamedDetailItem Marker
    {
        [ApiVersion("6.5.0")]
        get { return GetDetailItem("Marker") as NamedDetailItem; }
    }

    /// <summary>
    /// The details item representing the shape.
    /// </summary>
    public NamedDetailItem Shape
    {
        [ApiVersion("6.5.0")]
        get { return GetDetailItem("Shape") as NamedDetailItem; }
    }

    /// <summary>
    /// The details item representing the size.
    /// </summary>
    public NamedDetailItem Size
    {
        [ApiVersion("6.5.0")]
        get { return GetDetailItem("Size") as NamedDetailItem; }
    }

    /// <summary>
    /// The details item representing rotation.
    /// </summary>
    public NamedDetailItem Rotation
    {
        // Rotation has a later API version than the other items, so callers targeting older API
        // levels must not rely on it.
        [ApiVersion("7.10.0")]
        get { return GetDetailItem("Rotation") as NamedDetailItem; }
    }
}
