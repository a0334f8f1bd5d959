using System;
using System.Drawing;

using JetBrains.Annotations;

using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Styles;

[ActionModsApi("2.0", ActionModsApproval.NotRequired, ActionModCapability.Extends, "Extension class does not need to be explicitly approved.")]
[PublicAPI]
[ApiVersion("7.5.0")]
public static class DrawingStyleExtensions
{
  [ApiVersion("7.5.0")]
  public static Color GetEffectiveBackgroundColor(this StyleProperties thisStyleProperties)
  {
    return thisStyleProperties.Box.GetBackgroundColorInHierarchy().ToColor();
  }

  /// <summary>
  /// Get the font details for this StyleProperties.
  /// </summary>
  /// <param name="styleProperties">The StyleProperties instance to get the font for.</param>
  /// <returns>The deep copy of a font.</returns>
  [ApiVersion("7.5.0")]
  [Obsolete("This API will not work on Linux. Please use CreateFontMetadata instead.")]
  public static Font CreateFont(this StyleProperties styleProperties)
  {
    // Returns a clone so callers may dispose the font without affecting the cached instance.
    return (Font)styleProperties.Box.CreateCachedFont().ConvertToSystemDrawing().Clone();
  }

  /// <summary>
  /// Gets the font details for this StyleProperties.
  /// </summary>
  /// <param name="thisStyleProperties">The StyleProperties instance to get the font for.</param>
  /// <returns>The font details.</returns>
  [ApiVersion("12.5.0")]
  public static FontMetadata CreateFontMetadata(this StyleProperties thisStyleProperties)
  {
    return thisStyleProperties.Box.GetFontInfo().ToMetadata();
  }

  [ApiVersion("7.5.0")]
  public static Color ToColor(this ColorInfo thisColor)
  {
    return Color.FromArgb(thisColor.ToArgb());
  }

  internal static FontStyleFlags ToFontStyleFlags(SfFontStyle style)
  {
    // Casts directly, so the two flag enums must keep identical numeric values.
    return (FontStyleFlags)style;
  }

  internal static SfFontStyle ToSfFontStyle(FontStyleFlags style)
  {
    return (SfFontStyle)style;
  }

  internal static TextAlign ToTextAlign(SfStringAlignment alignment)
  {
    switch (alignment)
    {
      case SfStringAlignment.Near: return TextAlign.Left;
      case SfStringAlignment.Center: return TextAlign.Center;
      case SfStringAlignment.Far: return TextAlign.Right;
      // Any value outside the three known alignments is rejected rather than mapped to a default.
      default: throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
    }
  }

  internal static SfStringAlignment ToStringAlignment(TextAlign align) {
    switch (align) {
      case TextAlign.Left: return SfStringAlignment.Near;
      case TextAlign.Center: return SfStringAlignment.Center;
      case TextAlign.Right: return SfStringAlignment.Far;
      default: throw new ArgumentOutOfRangeException(nameof(align), align, null);
    }
  }

  internal static Point OffsetY(this Point point, int delta) {
    return new Point(point.X, point.Y + delta);
  }

  internal static Point OffsetX(this Point point, int delta) {
    return new Point(point.X + delta, point.Y);
  }

  internal static Size Add(this Size size, Size deltaSize) {
    return Size.Add(size, deltaSize);
  }

  /// <summary>
  /// Each dimension is clamped at zero; e.g. (10, 5) minus (4, 8) gives (6, 0), never a negative
  /// size.
  /// </summary>
  internal static Size SafeSubtract(this Size size, Size deltaSize) {
    return new Size(Math.Max(0, size.Width - deltaSize.Width), Math.Max(0, size.Height - deltaSize.Height));
  }

  internal static Size SafeSubtractHeight(this Size size, int delta) {
    return SafeSubtract(size, new Size(0, delta));
  }

  internal static Size SafeSubtractWidth(this Size size, int delta) {
    return SafeSubtract(size, new Size(delta, 0));
  }

  /// <summary>
  /// Gets the size implied by the padding, border and margin of the provided style.
  /// </summary>
  /// <param name="style">The style.</param>
  /// <returns>The padding, border and margin of the provided style.</returns>
  internal static Size GetPaddingBorderMargin(this IBoxStyle style)
  {
    // A null style adds no space, so callers can pass styles that are absent.
    if (style == null)
    {
      return Size.Empty;
    }

    Size result = new Size();
    // Both vertical sides sum margin, border and padding; e.g. 2+1+3 top and 2+1+3 bottom give a
    // height of 12.
    result.Height += style.MarginTop + style.BorderTopWidth + style.PaddingTop;
    result.Height += style.MarginBottom + style.BorderBottomWidth + style.PaddingBottom;
    result.Width += style.MarginLeft + style.BorderLeftWidth + style.PaddingLeft;
    result.Width += style.MarginRight + style.BorderRightWidth + style.PaddingRight;
    return result;
  }

  /// <summary>
  /// Calculates the border rectangle given the margins of the box style, and a rectangle describing the available space within its parent.
  /// </summary>
  /// <param name="style">The style to calculate the border rectangle for.</param>
  /// <param name="fullRect">The rectangle representing the available space.</param>
  /// <returns>The border rectangle of the rectangle, inside the provided full rectangle.</returns>
  internal static Rectangle GetBorderRectangle(this IBoxStyle style, Rectangle fullRect)
  {
    int marginTop = style.MarginTop;
    int marginLeft = style.MarginLeft;
    int x = fullRect.X + marginLeft;
    int y = fullRect.Y + marginTop;
    // Width and height are clamped at zero when the margins exceed the available space, while x
    // and y still shift by the full margin.
    int width = Math.Max(0, fullRect.Width - marginLeft - style.MarginRight);
    int height = Math.Max(0, fullRect.Height - marginTop - style.MarginBottom);
    return new Rectangle(x, y, width, height);
  }

  /// <summary>
  /// Calculates the content rectangle for the rectangle which would fit in the provided full rectangle.
  /// </summary>
  /// <param name="style">The style to calculate the content rectangle for.</param>
  /// <param name="fullRect">The rectangle representing the available space.</param>
  /// <returns>The content rectangle; the interior of the rectangle; inside the provided full rectangle.</returns>
  internal static Rectangle GetContentRectangle(this IBoxStyle style, Rectangle fullRect)
  {
    Rectangle borderRect = GetBorderRectangle(style, fullRect);
    int borderTop = style.BorderTopWidth;
    int borderLeft = style.BorderLeftWidth;
    int paddingTop = style.PaddingTop;
    int paddingLeft = style.PaddingLeft;
    // Insets the border rectangle by border and padding on each side; e.g. width 100 with border 1
    // and padding 4 on both sides leaves 90.
    int x = borderRect.X + borderLeft + paddingLeft;
    int y = borderRect.Y + borderTop + paddingTop;
    int width = Math.Max(0, borderRect.Width - borderLeft - paddingLeft - style.BorderRightWidth - style.PaddingRight);
    int height = Math.Max(0, borderRect.Height - borderTop - paddingTop - style.BorderBottomWidth - style.PaddingBottom);
    return new Rectangle(x, y, width, height);
  }

  internal static SfFont CreateCachedFont(this IBoxStyle style)
  {
    return FontInfo.SafeCreateCachedFont(style.FontFamily, style.FontSize, style.ToFontStyle(), SfGraphicsUnit.Pixel);
  }

  internal static FontInfo GetFontInfo(this IBoxStyle style)
  {
    return new FontInfo(
      style.FontFamily
      , style.FontSize
      , style.FontWeight.IsBold()
      , style.FontStyle == FontStyle.Italic
      , false
      , false);
  }

  internal static void DrawBackground(this IBoxStyle style, SfGraphics graphics, RectangleF rectangle)
  {
    // Layers are painted from the outermost visible ancestor inward, so the style's own fill ends
    // on top.
    foreach (IBoxStyle current in style.GetVisibleElementsBackToFront())
    {
      using SfBrush brush = current.CreateFillBrush(Rectangle.Round(rectangle));
      // A null brush means a transparent solid background, and that layer is skipped.
      if (brush != null)
      {
        graphics.FillRectangle(brush, rectangle);
      }
    }
  }

  internal static ColorInfo GetBackgroundColorInHierarchy(this IBoxStyle style)
  {
    // Returns the first, outermost entry of the back-to-front list: the nearest opaque ancestor,
    // or the topmost ancestor reached if none is opaque.
    foreach (IBoxStyle current in style.GetVisibleElementsBackToFront())
    {
      return current.BackgroundColor;
    }
    // Reached only if the list is empty, which the list construction never produces since it
    // always holds the style itself.
    return style.BackgroundColor;
  }

  internal static SfBrush CreateFillBrush(this IBoxStyle boxStyle, RectangleF bounds)
  {
    // A linear gradient takes precedence over the background color.
    if (boxStyle.BackgroundImage is LinearGradient gradient)
    {
      return CreateLinearGradientBrush(gradient, bounds);
    }
    return boxStyle.BackgroundColor.IsTransparent ? null : CreateSolidBrush(boxStyle.BackgroundColor.ToColor());
  }

  internal static SfLinearGradientBrush CreateLinearGradientBrush(LinearGradient gradient, RectangleF bounds)
  {
    float startX = bounds.X;
    float startY = bounds.Y;
    // For horizontal gradients the end is kept at least one unit past the start, so a zero-width
    // bounds still gives distinct gradient points.
    float endX = gradient.Direction == GradientDirection.ToBottom ? bounds.X : Math.Max(bounds.Right, startX + 1);
    // ToBottom keeps X fixed and ToRight keeps Y fixed; any other direction runs diagonally to the
    // bottom-right corner.
    float endY = gradient.Direction == GradientDirection.ToRight ? bounds.Top : Math.Max(bounds.Bottom, startY + 1);
    return new SfLinearGradientBrush(new PointF(startX, startY), new PointF(endX, endY), gradient.FromColor.ToColor(), gradient.ToColor.ToColor()) { GammaCorrection = FeatureToggles.GammaCorrectColorInterpolation };
  }

  private static SfBrush CreateSolidBrush(Color color) {
    return new SfSolidBrush(color);
  }

  private static bool IsOpaque(this IBoxStyle style) {
    return style.BackgroundColor.IsOpaque;
  }

  /// <summary>
  /// Collects the style and its ancestors up to and including the first one with an opaque
  /// background, then reverses so the outermost comes first.
  /// </summary>
  private static System.Collections.Generic.List<IBoxStyle> GetVisibleElementsBackToFront(this IBoxStyle style)
  {
    IBoxStyle current = style;
    System.Collections.Generic.List<IBoxStyle> results = [style];
    while (current != null && !current.IsOpaque())
    {
      // Assumes each box style is also a styled element; an ancestor that is not a box style ends
      // the walk.
      current = ((IStyledElement)current).Parent as IBoxStyle;
      if (current != null)
      {
        results.Add(current);
      }
    }
    results.Reverse();
    return results;
  }
}
