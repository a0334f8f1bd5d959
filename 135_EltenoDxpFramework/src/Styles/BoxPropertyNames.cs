/*
 * Declares the style properties a box can carry, most as a static StyledPropertyName built from a
 * CSS-style name, a default value, a flag and an optional unit, and offers a reflection-based
 * listing of them. The static fields are the single source: EnumerateProperties finds them by
 * scanning this class, so a new field of that type shows up in the listing with no other
 * registration. Reading any field or calling EnumerateProperties runs the static initializers
 * first, so every value is set before it is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Elteno.Dxp.Framework.Styles
{
    /// <summary>
    /// The class is abstract and holds only statics, so it acts as a container of names; deriving
    /// from DocumentNode.PropertyNames is what lets CreateStyledPropertyName and CreatePropertyName
    /// be called unqualified here.
    /// </summary>
    internal abstract class BoxPropertyNames : DocumentModel.DocumentNode.PropertyNames
    {
        /// <summary>
        /// GetFields without FlattenHierarchy returns only statics declared on BoxPropertyNames, so
        /// names defined in base classes are not listed, and OfType drops any value that isn't a
        /// StyledPropertyName, including null. The query is lazy, so the reflection runs again each
        /// time the result is enumerated. Field order from GetFields is not guaranteed, so callers
        /// shouldn't depend on it.
        /// </summary>
        internal static IEnumerable<DocumentModel.StyledPropertyName> EnumerateProperties()
        {
            return typeof(BoxPropertyNames)
                .GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)
                .Select(fieldInfo => fieldInfo.GetValue(null))
                .OfType<DocumentModel.StyledPropertyName>();
        }

        /// <summary>
        /// The third argument is true for color, the font entries, secondary-color, the three
        /// text-align entries, color-palette, stroke, stroke-width and fill, and false for the
        /// rest. The fourth is "px" on border radii, border widths, font-size, margins and padding,
        /// and null elsewhere.
        /// </summary>
        internal static readonly DocumentModel.StyledPropertyName<ColorInfo> BackgroundColor = CreateStyledPropertyName("background-color", ColorInfo.Transparent, false, null);
        /// <summary>
        /// Reference-typed properties default to null and need the explicit type argument, since a
        /// null literal gives the compiler nothing to infer T from.
        /// </summary>
        internal static readonly DocumentModel.StyledPropertyName<BackgroundImage> BackgroundImage = CreateStyledPropertyName<BackgroundImage>("background-image", null, false, null);
        internal static readonly DocumentModel.StyledPropertyName<BackgroundRepeat> BackgroundRepeat = CreateStyledPropertyName<BackgroundRepeat>("background-repeat", null, false, null);
        internal static readonly DocumentModel.StyledPropertyName<BackgroundSize> BackgroundSize = CreateStyledPropertyName<BackgroundSize>("background-size", null, false, null);

        internal static readonly DocumentModel.StyledPropertyName<LineHeight> LineHeight = CreateStyledPropertyName<LineHeight>("line-height", null, false, null);

        /// <summary>
        /// Border colors default to White, while their widths default to 0 and border-style
        /// defaults to None.
        /// </summary>
        internal static readonly DocumentModel.StyledPropertyName<ColorInfo> BorderBottomColor = CreateStyledPropertyName("border-bottom-color", ColorInfo.White, false, null);
        internal static readonly DocumentModel.StyledPropertyName<BorderRadius> BorderBottomLeftRadius = CreateStyledPropertyName("border-bottom-left-radius", BorderRadius.Zero, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<BorderRadius> BorderBottomRightRadius = CreateStyledPropertyName("border-bottom-right-radius", BorderRadius.Zero, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<int> BorderBottomWidth = CreateStyledPropertyName("border-bottom-width", 0, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<ColorInfo> BorderLeftColor = CreateStyledPropertyName("border-left-color", ColorInfo.White, false, null);
        internal static readonly DocumentModel.StyledPropertyName<int> BorderLeftWidth = CreateStyledPropertyName("border-left-width", 0, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<ColorInfo> BorderRightColor = CreateStyledPropertyName("border-right-color", ColorInfo.White, false, null);
        internal static readonly DocumentModel.StyledPropertyName<int> BorderRightWidth = CreateStyledPropertyName("border-right-width", 0, false, "px");
        /// <summary>
        /// Styles.BorderStyle is qualified because inside this class the simple name BorderStyle
        /// binds to the field declared here, not to the type.
        /// </summary>
        internal static readonly DocumentModel.StyledPropertyName<BorderStyle> BorderStyle = CreateStyledPropertyName("border-style", Styles.BorderStyle.None, false, null);
        internal static readonly DocumentModel.StyledPropertyName<ColorInfo> BorderTopColor = CreateStyledPropertyName("border-top-color", ColorInfo.White, false, null);
        internal static readonly DocumentModel.StyledPropertyName<BorderRadius> BorderTopLeftRadius = CreateStyledPropertyName("border-top-left-radius", BorderRadius.Zero, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<BorderRadius> BorderTopRightRadius = CreateStyledPropertyName("border-top-right-radius", BorderRadius.Zero, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<int> BorderTopWidth = CreateStyledPropertyName("border-top-width", 0, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<BoxShadow> BoxShadow = CreateStyledPropertyName<BoxShadow>("box-shadow", null, false, null);

        internal static readonly DocumentModel.StyledPropertyName<Textorientation> TextOrientation = CreateStyledPropertyName<Textorientation>("text-orientation", null, false, null);


        /// <summary>
        /// Color defaults to Black, while secondary-color defaults to White.
        /// </summary>
        internal static readonly DocumentModel.StyledPropertyName<ColorInfo> Color = CreateStyledPropertyName("color", ColorInfo.Black, true, null);
        /// <summary>
        /// ElementName is a plain PropertyName with no default or unit, created by
        /// CreatePropertyName rather than the styled factory.
        /// </summary>
        internal static readonly DocumentModel.PropertyName ElementName = CreatePropertyName("ElementName");
        internal static readonly DocumentModel.StyledPropertyName<string> FontFamily = CreateStyledPropertyName("font-family", "Arial", true, null);
        internal static readonly DocumentModel.StyledPropertyName<float> FontSize = CreateStyledPropertyName("font-size", 11f, true, "px");
        internal static readonly DocumentModel.StyledPropertyName<FontStyle> FontStyle = CreateStyledPropertyName("font-style", Styles.FontStyle.Normal, true, null);
        internal static readonly DocumentModel.StyledPropertyName<FontVariant> FontVariant = CreateStyledPropertyName("font-variant", Styles.FontVariant.Normal, true, null);
        internal static readonly DocumentModel.StyledPropertyName<FontWeight> FontWeight = CreateStyledPropertyName("font-weight", Styles.FontWeight.Normal, true, null);
        internal static readonly DocumentModel.StyledPropertyName<int> MarginBottom = CreateStyledPropertyName("margin-bottom", 0, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<int> MarginLeft = CreateStyledPropertyName("margin-left", 0, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<int> MarginRight = CreateStyledPropertyName("margin-right", 0, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<int> MarginTop = CreateStyledPropertyName("margin-top", 0, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<int> PaddingBottom = CreateStyledPropertyName("padding-bottom", 0, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<int> PaddingLeft = CreateStyledPropertyName("padding-left", 0, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<int> PaddingRight = CreateStyledPropertyName("padding-right", 0, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<int> PaddingTop = CreateStyledPropertyName("padding-top", 0, false, "px");
        internal static readonly DocumentModel.StyledPropertyName<ColorInfo> SecondaryColor = CreateStyledPropertyName("secondary-color", ColorInfo.White, true, null);
        internal static readonly DocumentModel.StyledPropertyName<TextAlign> TextAlign = CreateStyledPropertyName("text-align", Styles.TextAlign.Left, true, null);
        internal static readonly DocumentModel.StyledPropertyName<VerticalTextAlign> VerticalTextAlign = CreateStyledPropertyName("vertical-text-align", Styles.VerticalTextAlign.Top, true, null);
        /// <summary>
        /// This entry defaults to DataType, not Left as text-align does.
        /// </summary>
        internal static readonly DocumentModel.StyledPropertyName<TableTextAlign> TableTextAlign = CreateStyledPropertyName("table-text-align", Styles.TableTextAlign.DataType, true, null);        
        internal static readonly DocumentModel.StyledPropertyName<ColorInfoPalette> ColorPalette = CreateStyledPropertyName<ColorInfoPalette>("color-palette", null, true, null);

        internal static readonly DocumentModel.StyledPropertyName<Paint> Stroke = CreateStyledPropertyName("stroke", Paint.None, true, null);
        /// <summary>
        /// stroke-width defaults to 1 and, unlike the other widths here, carries no "px" unit.
        /// </summary>
        internal static readonly DocumentModel.StyledPropertyName<int> StrokeWidth = CreateStyledPropertyName("stroke-width", 1, true, null);
        internal static readonly DocumentModel.StyledPropertyName<Paint> Fill = CreateStyledPropertyName("fill", Paint.None, true, null);
    }
}
