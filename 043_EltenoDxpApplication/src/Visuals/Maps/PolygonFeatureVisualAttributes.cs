using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using DocumentModel = Elteno.Dxp.Framework.DocumentModel;
using Utilities = Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Maps;

/// <summary>
/// The main purpose of this class is to enable the user to change the visual properties of features.
/// </summary>
[Serializable]
[PersistenceVersion(14, 0)]
[ApiVersion("6.5.0")]
public sealed class PolygonFeatureVisualAttributes : DocumentModel.DocumentNode
{
    private readonly DocumentModel.UndoableProperty<Color> borderColor;
    private readonly DocumentModel.UndoableProperty<float> borderWidth;

    /// <summary>
    /// The <see cref="DocumentModel.PropertyName"/>s that every <see cref="PolygonFeatureVisualAttributes"/> has, apart from
    /// those in <see cref="DocumentModel.DocumentNode.PropertyNames"/> and those declared using <see cref="DocumentModel.EntityPart"/>
    /// methods.
    /// </summary>
    [ApiVersion("6.5.0")]
    public abstract class PropertyNames : DocumentModel.DocumentNode.PropertyNames
    {
        /// <summary>BorderColor</summary>
        [ApiVersion("6.5.0")]
        public static readonly DocumentModel.PropertyName BorderColor = CreatePropertyName("BorderColor");

        /// <summary>BorderWidth</summary>
        [ApiVersion("6.5.0")]
        public static readonly DocumentModel.PropertyName BorderWidth = CreatePropertyName("BorderWidth");
    }

    /// <summary>
    /// New instances start with a white border one unit wide.
    /// </summary>
    internal PolygonFeatureVisualAttributes()
    {
        CreateProperty(PropertyNames.BorderColor, out this.borderColor, initialValue: Color.White);
        CreateProperty(PropertyNames.BorderWidth, out this.borderWidth, initialValue: 1f);
    }

    #region Deserialization

    private PolygonFeatureVisualAttributes(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // The border color is stored under the same name in every persisted version.
        DeserializeProperty(info, context, PropertyNames.BorderColor, out borderColor);
        // Files older than 14.0 kept the width under "BorderWeight"; only the width was renamed.
        if (GetPersistedVersion(info, context, typeof(PolygonFeatureVisualAttributes)).IsLessThan(14, 0))
        {
            CreateProperty(PropertyNames.BorderWidth, out this.borderWidth,
                initialValue: info.GetSingle("BorderWeight"));
        }
        else
        {
            // From version 14.0 on, the width is stored under the BorderWidth property name.
            DeserializeProperty(info, context, PropertyNames.BorderWidth, out borderWidth);
        }
    }

    #endregion

    /// <summary>
    /// Gets or sets the border possible colors for features in <see cref="PolygonF"/> spatial region.
    /// </summary>
    public Color BorderColor
    {
        [ApiVersion("6.5.0")]
        get { return this.borderColor.Value; }
        [ApiVersion("6.5.0")]
        set { this.borderColor.Value = value; }
    }

    /// <summary>
    /// Gets or sets the border width in em-space, for features in a <see cref="PolygonF"/> spatial region.
    /// </summary>
    public float BorderWidth
    {
        [ApiVersion("6.5.0")]
        get { return borderWidth.Value; }
        [ApiVersion("6.5.0")]
        set
        {
            // The border width must lie in the range 0 to 6, the same as the point size.
            Utilities.Robustness.ValidateArgumentRange(nameof(value), 0, 6, value);
            borderWidth.Value = value;
        }
    }

    [DoNotUseOutsideAssembly]
    internal void InitializeFromPre65(PolygonFeatureVisualAttributes other)
    {
        // Both values go through their undoable properties, so the copy can be undone.
        borderColor.Value = other.borderColor.Value;
        borderWidth.Value = other.borderWidth.Value;
    }

    /// <summary>
    /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
    /// <param name="context">The destination for this serialization.</param>
    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        SerializeProperty(info, context, borderColor);
        // Always writes the BorderWidth name, never "BorderWeight".
        SerializeProperty(info, context, borderWidth);
    }
}
