/*
 * Holds the settings for one box plot reference point and draws it. The settings are the
 * computation method it shows, visibility, an optional color, line style, marker shape, and
 * whether it draws as a horizontal line. The method is looked up by name through the context's
 * LicensedMethodRegistry on every access, and availability and rendering both depend on that
 * lookup. Settings other than the fixed method name are kept as undoable properties, and color is
 * nullable. GetObjectData writes each setting, and the serialization constructor reads them back,
 * converting colors stored by persistence versions before 17.0.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents settings for one of the reference points shown in boxplots.
    /// </summary>
    [Serializable()]
    [ApiVersion("2.0")]
    [PersistenceVersion(17, 0)]
    public sealed class BoxPlotReferencePoint : DocumentNode
    {
        private readonly UndoableProperty<LineStyle> lineStyle;
        private readonly UndoableProperty<MarkerShape> markerShape;
        /// <summary>
        /// Lookup key for the registry; it is set only in the constructors, has no setter, and is
        /// serialized as a read-only property.
        /// </summary>
        private readonly string methodName;
        private readonly UndoableProperty<bool> showAsLine;
        private readonly UndoableProperty<bool> visible;

        internal BoxPlotReferencePoint(string methodName, bool visible, ColorInfo? color, LineStyle lineStyle, MarkerType markerType)
        {
            this.methodName = methodName;
            CreateProperty(PropertyNames.Visible, out this.visible, visible);
            // A null color means no explicit color: Render then uses the box's color and ToString
            // shows "(theme)".
            this.ColorInfo = color;
            CreateProperty(PropertyNames.LineStyle, out this.lineStyle, lineStyle);
            // The marker type is wrapped in a new MarkerShape here, without the Circle/Square
            // check that the setters apply.
            CreateProperty(PropertyNames.MarkerShape, out this.markerShape, new MarkerShape(markerType));
            bool show = false;
            CreateProperty(PropertyNames.ShowAsLine, out showAsLine, show);

            // If the resolved method implements IAbstraction and reports Abstraction as true, the
            // point starts out drawn as a line instead of a marker.
            var abstraction = Method as IAbstraction;
            if (abstraction != null && abstraction.Abstraction)
                this.ShowAsLine = true;
        }

        private BoxPlotReferencePoint(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The persisted version decides which color format the stream holds.
            PersistenceVersionAttribute version = GetPersistedVersion(info, context, typeof(BoxPlotReferencePoint));
            DeserializeReadOnlyProperty(info, context, PropertyNames.MethodName, out methodName);
            DeserializeProperty(info, context, PropertyNames.Visible, out visible);
            DeserializeProperty(info, context, PropertyNames.LineStyle, out lineStyle);
            DeserializeProperty(info, context, PropertyNames.MarkerShape, out markerShape);
            DeserializeProperty(info, context, PropertyNames.ShowAsLine, out showAsLine);

            // Before 17.0 the color was a System.Drawing.Color. Black or white leaves the color
            // property unset (null), and any other value is stored as an explicit color.
            if(version.IsLessThan(17,0))
            {
                // Color was stored as a system color previously.
                ColorInfo color = global::Elteno.Dxp.Framework.Styles.ColorInfo.FromColor(info.GetValue<Color>(PropertyNames.Color.Internals.Name));
                if (color != global::Elteno.Dxp.Framework.Styles.ColorInfo.Black && color != global::Elteno.Dxp.Framework.Styles.ColorInfo.White)
                {
                    // The discarded out value is fine because the color is always read and written
                    // through the ColorTyped name.
                    CreateProperty(PropertyNames.Color, out UndoableProperty<ColorInfo> _, color);
                }
            }
            else
            {
                // From 17.0 on, the typed ColorInfo written by GetObjectData is read directly.
                DeserializeProperty(info, context, PropertyNames.ColorTyped);
            }
        }

        /// <summary>
        /// When this is false, the method cannot be found.
        /// </summary>
        public bool Available
        {
            // False when the registry returns null for methodName.
            [ApiVersion("2.0")]
            get { return Method != null; }
        }

        /// <summary>
        /// Gets or sets the color of the marker.
        /// </summary>
        public Color Color
        {
            [ApiVersion("2.0")]
            get { return global::Elteno.Dxp.Framework.Styles.ColorInfo.GetColor(this, PropertyNames.ColorTyped); }
            [ApiVersion("2.0")]
            set { ColorInfo = value.IsEmpty ? null : (ColorInfo?)new ColorInfo(value.ToArgb()); }
        }

        /// <summary>
        /// Gets or sets the line style. When reset to default, the current theme setting is inherited.
        /// </summary>
        public LineStyle LineStyle
        {
            [ApiVersion("2.0")]
            get { return lineStyle.Value; }
            [ApiVersion("2.0")]
            set { lineStyle.Value = value; }
        }

        /// <summary>
        /// Gets or sets the marker shape to use. When reset to default, the current theme setting is inherited.
        /// </summary>
        public MarkerShape MarkerShape
        {
            [ApiVersion("2.0")]
            get { return markerShape.Value; }
            [ApiVersion("2.0")]
            set
            {
                Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("Value", value);
                // The MarkerType setter enforces the same rule, so neither public path can select
                // a circle or square.
                if (value.MarkerType == MarkerType.Circle || value.MarkerType == MarkerType.Square)
                    throw new ArgumentException("The MarkerType cannot be a circle or a square.");

                markerShape.Value = value;
            }
        }

        /// <summary>
        /// Returns the name of the method used by this reference point.
        /// </summary>
        public string MethodName
        {
            [ApiVersion("2.0")]
            get { return methodName; }
        }
        
        /// <summary>
        /// True for methods that are marked as abstraction which will be shown as lines instead of shapes
        /// </summary>
        public bool ShowAsLine
        {
            [ApiVersion("2.0")]
            get { return showAsLine.Value; }
            [ApiVersion("7.6.0")]
            set { showAsLine.Value = value; }
        }

        /// <summary>
        /// Visibility status for this reference point
        /// </summary>
        public bool Visible
        {
            [ApiVersion("2.0")]
            get { return visible.Value; }
            [ApiVersion("2.0")]
            set { visible.Value = value; }
        }

        /// <summary>
        /// Backing nullable color, stored under ColorTyped; null means no explicit color was
        /// chosen.
        /// </summary>
        internal ColorInfo? ColorInfo
        {
            get { return GetNullableProperty(PropertyNames.ColorTyped); }
            set { SetNullableProperty(PropertyNames.ColorTyped, value); }
        }

        internal MarkerType MarkerType
        {
            get { return markerShape.Value.MarkerType; }
            set
            {
                if (value == MarkerType.Circle || value == MarkerType.Square)
                    throw new ArgumentException("The MarkerType cannot be a circle or a square.");

                // Setting the current type again leaves the existing MarkerShape object in place
                // rather than replacing it.
                if (value != markerShape.Value.MarkerType)
                    markerShape.Value = new MarkerShape(value);
            }
        }

        internal IPublicMethod Method
        {
            // Resolved on each access with no caching, so Available and Render reflect the
            // registry's current contents.
            get { return Context.GetService<LicensedMethodRegistry>().GetBoxPlotReferencePointMethod(methodName, false); }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            ColorInfo? color = ColorInfo;
            // With no color set, this yields text such as "Median: Color: (theme), Marker: ...,
            // LineStyle: ..." for a point whose method name is Median.
            return Localization.Format("{0}: Color: {1}, Marker: {2}, LineStyle: {3}", methodName, color.HasValue ? color.Value.ToString() : "(theme)", markerShape.Value.MarkerType, lineStyle.Value);
        }

        internal static BoxPlotReferencePoint GetDefaultObject(IPublicMethod method)
        {
            // Default settings come from the user preference defaults for the given method.
            BoxPlotPointPreference boxPlotPointPreference = BoxPlotPointPreference.GetDefaultObject(method);
            return new BoxPlotReferencePoint(boxPlotPointPreference.MethodName, boxPlotPointPreference.Visible, boxPlotPointPreference.ColorInfo, boxPlotPointPreference.LineStyle, MarkerTypeConvert.ToMarkerShapeType(boxPlotPointPreference.MarkerShape));
        }
        
        /// <summary>
        /// (x, y) is the center of the point; width is only used for line drawing, markerSize only
        /// for shapes, and plotBox supplies the fallback color.
        /// </summary>
        internal void Render(RenderContext ctx, float x, float y, float markerSize, float width, ColorInfo lineColor, Box plotBox)
        {
            // Nothing is drawn when the method cannot be resolved.
            if (!Available)
                return;

            if (ShowAsLine)
            {
                // The Double style gets a 3-pixel pen, and every other style gets 2.
                int lineWidth = lineStyle.Value == Visuals.LineStyle.Double ? 3 : 2;
                using (var pen = LineStyleRenderer.CreatePen(lineColor, lineWidth, lineStyle.Value))
                {
                    // The line is centered on x; for example, x = 100 and width = 40 draws from 80
                    // to 120 at height y.
                    ctx.DrawLine(pen, x - width / 2, y, x + width / 2, y);
                }
            }
            else
            {
                // Maps the single marker shape to a drawable shape of markerSize and takes the
                // only element of the result.
                var shape = ScatterLayer.MapMarkerShapesToShapes(new[] { markerShape.Value }, markerSize)[0];
                // NB explicitly set color as the reference point shape will otherwise use the same color as the box.
                shape.Color = ColorInfo.HasValue ? ColorInfo.Value : plotBox.Color;
                ctx.RenderShape(shape, x, y);
            }

        }
        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PropertyNames.MethodName, methodName);
            SerializeProperty(info, context, visible);
            // Color is always written in the typed ColorInfo form, which the 17.0-and-later branch
            // of the constructor reads.
            SerializeProperty(info, context, PropertyNames.ColorTyped);
            SerializeProperty(info, context, lineStyle);
            SerializeProperty(info, context, markerShape);
            SerializeProperty(info, context, showAsLine);
        }

        /// <summary>
        /// The property names for the BoxPlotReferencePoint class.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            [ApiVersion("2.0")]
            public static readonly PropertyName Color = CreateStyledPropertyName<ColorInfo>("Color", global::Elteno.Dxp.Framework.Styles.ColorInfo.Black);

            [ApiVersion("2.0")]
            public static readonly PropertyName LineStyle = CreatePropertyName("LineStyle");
            
            [ApiVersion("2.0")]
            public static readonly PropertyName MarkerShape = CreatePropertyName("MarkerShape");

            [ApiVersion("2.0")]
            public static readonly PropertyName Visible = CreatePropertyName("Visible");

            [ApiVersion("7.6.0")]
            public static readonly PropertyName ShowAsLine = CreatePropertyName("ShowAsLine");

            /// <summary>
            /// Internal name used only as the serialization key for methodName.
            /// </summary>
            internal static readonly PropertyName MethodName = CreatePropertyName("MethodName");

            /// <summary>
            /// The same PropertyName object as Color, cast to its typed form, so both names address
            /// one property.
            /// </summary>
            internal static readonly StyledPropertyName<ColorInfo> ColorTyped = (StyledPropertyName<ColorInfo>)Color;
        }
        
    }
}
