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
public sealed class PointFeatureVisualAttributes : DocumentModel.DocumentNode
{
    private readonly DocumentModel.UndoableProperty<float> pointSize;

    /// <summary>
    /// The <see cref="DocumentModel.PropertyName"/>s that every <see cref="PointFeatureVisualAttributes"/> has, apart from
    /// those in <see cref="DocumentModel.DocumentNode.PropertyNames"/> and those declared using <see cref="DocumentModel.EntityPart"/>
    /// methods.
    /// </summary>
    [ApiVersion("6.5.0")]
    public abstract class PropertyNames : DocumentModel.DocumentNode.PropertyNames
    {
        /// <summary>PointSize</summary>
        [ApiVersion("6.5.0")]
        public static readonly DocumentModel.PropertyName PointSize = CreatePropertyName("PointSize");
    }

    /// <summary>
    /// A new instance starts with a point size of 1.
    /// </summary>
    internal PointFeatureVisualAttributes()
    {
        CreateProperty(PropertyNames.PointSize, out this.pointSize, initialValue: 1f);
    }

    #region Deserialization

    private PointFeatureVisualAttributes(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // Files persisted before version 14.0 stored this value under the key "PointWeight", so it
        // is read from there and used as the default of a fresh property.
        if (GetPersistedVersion(info, context, typeof(PointFeatureVisualAttributes)).IsLessThan(14, 0))
        {
            CreateProperty(PropertyNames.PointSize, out this.pointSize,
                initialValue: info.GetSingle("PointWeight"));
        }
        else
        {
            // From version 14.0 on, the value is stored under the PointSize property name.
            DeserializeProperty(info, context, PropertyNames.PointSize, out pointSize);
        }
    }

    #endregion

    /// <summary>
    /// Gets or sets the point size in em-space, for features in a <see cref="PointF"/> spatial region.
    /// </summary>
    public float PointSize
    {
        [ApiVersion("6.5.0")]
        get { return this.pointSize.Value; }
        [ApiVersion("6.5.0")]
        set
        {
            // Only values from 0 to 6 are accepted; anything else is rejected before the undoable
            // value changes.
            Utilities.Robustness.ValidateArgumentRange(nameof(value), 0, 6, value);
            this.pointSize.Value = value;
        }
    }

    [DoNotUseOutsideAssembly]
    internal void InitializeFromPre65(PointFeatureVisualAttributes other)
    {
        // Copies through the undoable property, so the copy takes part in undo like any user edit.
        this.pointSize.Value = other.pointSize.Value;
    }

    /// <summary>
    /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
    /// <param name="context">The destination for this serialization.</param>
    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        // Always writes the PointSize key, so a file saved now never contains "PointWeight".
        SerializeProperty(info, context, this.pointSize);
    }
}
