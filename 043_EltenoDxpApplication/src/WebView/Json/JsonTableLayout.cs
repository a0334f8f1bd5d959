/*
 * Builds the JSON-facing objects for the web table view. JsonTableLayout takes a snapshot of a
 * table layout's options, sizes, scroll state and styling in its constructor and exposes them
 * through read-only properties. Its font is exposed through JsonFont as CSS-ready strings. Marking
 * and SplitterDisplacement are mutable holders whose parameterless constructors and setters allow
 * filling them one property at a time. JsonPoint, JsonRectangle and JsonSize each wrap a
 * System.Drawing struct, convert implicitly to and from it, and serialize themselves through
 * JsonSerializer.ToJson.
 */
using System.Drawing;

using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.WebView.Json
{
	/// <summary>
	/// Every value is captured once in the constructor, so a new instance is needed whenever the
	/// layout, viewport or scroll state changes.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class JsonTableLayout : JsonBase<JsonTableLayout>
	{
		private readonly JsonPixelPoint _scrollPosition;
		private readonly JsonPixelSize _contentCellsSize;
		private readonly int _rowHeight;
		private readonly int _frozenRowsHeight;
		private readonly int _frozenColumnsWidth;
		private readonly bool _allowMoveHeaders;
		private readonly JsonSize _viewportSize;
		private readonly bool _allowMarking;
		private readonly bool _allowColumnResize;
		private readonly bool _allowFrozenColumnsInteraction;
		private readonly bool _allowHighlight;
		private readonly int _selectionIndicationMode;
		private readonly JsonPixelRectangle _markableArea;
		private readonly int _maxColumnWidth;
		private readonly bool _allowFrozenRowResize;
		private readonly bool _allowRowResize;
		private readonly FontInfo? font;
		private readonly bool _allowRightClickIndication;
		private readonly int _mouseWheelScrollLines;
		private readonly int _doubleClickTime;
		private readonly bool _allowAdjustColumnWidth;
		private readonly int _nonMovableColumnsWidth;
		private readonly int _generation;
		private readonly bool _hideTableScrollbars;
		private readonly string _css;
		private readonly string _gradientBackgroundColor;
		private readonly string _gradientBackgroundTransparentColor;
		private readonly bool _allowReplaceValues;
		private readonly bool _isAwaitingStreamingData;

		public bool isStatic { get; }

		public int generation { get { return _generation; } }

		/// <summary>
		/// Hard-wired to false; this type never reports an error.
		/// </summary>
		public bool isError { get { return false; } }

		public JsonPixelPoint scrollPosition { get { return _scrollPosition; } }
		public JsonPixelSize contentCellsSize { get { return _contentCellsSize; } }

		public int rowHeight { get { return _rowHeight; } }

		public int frozenRowsHeight { get { return _frozenRowsHeight; } }

		public int frozenColumnsWidth { get { return _frozenColumnsWidth; } }

		public bool allowMoveHeaders { get { return _allowMoveHeaders; } }

		public JsonSize viewportSize { get { return _viewportSize; } }

		public bool allowMarking { get { return _allowMarking; } }

		public bool allowFrozenColumnsInteraction
		{
			get { return _allowFrozenColumnsInteraction; }
		}

		public bool allowColumnResize { get { return _allowColumnResize; } }

		public bool allowHighlight { get { return _allowHighlight; } }

		public int selectionIndicationMode { get { return _selectionIndicationMode; } }

		public JsonPixelRectangle markableArea { get { return _markableArea; } }

		public int maxColumnWidth { get { return _maxColumnWidth; } }

		public bool allowFrozenRowResize { get { return _allowFrozenRowResize; } }

		public bool allowRowResize { get { return _allowRowResize; } }

		/// <summary>
		/// Returns null when the layout has no font. Otherwise it builds a new JsonFont from the
		/// cached font on every read.
		/// </summary>
		public JsonFont tableFont { get { return font.HasValue == false ? null : new JsonFont(font.Value.ToCachedFont()); } }

		public bool allowRightClickIndication { get { return _allowRightClickIndication; } }

		public int mouseWheelScrollLines { get { return _mouseWheelScrollLines; } }

		public int doubleClickTime { get { return _doubleClickTime; } }

		public bool allowAdjustColumnWidth { get { return _allowAdjustColumnWidth; } }

		public int nonMovableColumnsWidth { get { return _nonMovableColumnsWidth; } }

		public bool autoHideTableScrollbars { get { return _hideTableScrollbars; } }

		public string css { get { return _css; } }

		public string gradientBackgroundColor { get { return _gradientBackgroundColor; } }

		public string gradientBackgroundTransparentColor { get { return _gradientBackgroundTransparentColor; } }

		public bool snapToRow { get; private set; }

		public bool allowReplaceValues { get { return _allowReplaceValues; } }

		public bool isAwaitingStreamingData { get { return _isAwaitingStreamingData; } }

		public JsonPixelPoint scrollMax { get; }
		public bool scrolledToHorizontalMax { get; }
		public bool scrolledToVerticalMax { get; }
		public JsonPixelSize scrollSize { get; }

		public JsonTableLayout(TableLayoutInternal tableLayout, Size viewportSize, int mouseWheelScrollLines,
			int doubleClickTime, int clientLayoutGeneration, bool autoHideTableScrollbars, ColorInfo gradientBackgroundColor,
			Visuals.Components.PixelPoint scrollPosition, bool _scrolledToHorizontalMax, bool _scrolledToVerticalMax, bool isAwaitingStreamingData,
			Visuals.Components.PixelSize _scrollSize, Visuals.Components.PixelPoint _scrollMax, bool _isStatic, string css = null)
		{
			_allowFrozenRowResize = tableLayout.Options.AllowResizeFrozenRows;
			_allowRowResize = tableLayout.Options.AllowResizeRows;
			// A fixed cap that does not depend on the table layout.
			_maxColumnWidth = 10000;
			_markableArea = (JsonPixelRectangle)tableLayout.MarkableArea;
			_selectionIndicationMode = (int)tableLayout.Options.SelectionIndicationMode;
			_allowHighlight = tableLayout.Options.AllowHighlight;
			_allowFrozenColumnsInteraction = tableLayout.Options.AllowFrozenColumnsInteraction;
			_allowMarking = tableLayout.Options.AllowMarking;
			_allowRightClickIndication = tableLayout.Options.AllowRightClickIndication;
			// The Size argument becomes a JsonSize through the implicit operator declared on
			// JsonSize.
			_viewportSize = viewportSize;
			_contentCellsSize = new JsonPixelSize(tableLayout.ContentCellsWidth, tableLayout.ContentCellsHeight);
			_scrollPosition = (JsonPixelPoint)scrollPosition;
			_rowHeight = tableLayout.RowHeight;
			_frozenRowsHeight = tableLayout.FrozenRowsHeight;
			_frozenColumnsWidth = tableLayout.FrozenColumnsWidth;
			_allowMoveHeaders = tableLayout.Options.AllowMoveHeaders;
			_allowColumnResize = tableLayout.Options.AllowResizeColumns;
			font = tableLayout.Font;
			_mouseWheelScrollLines = mouseWheelScrollLines;
			_doubleClickTime = doubleClickTime;
			_allowAdjustColumnWidth = tableLayout.Options.AllowResizeToFit;
			_nonMovableColumnsWidth = tableLayout.NonMovableColumnsWidth;
			_generation = clientLayoutGeneration;
			_hideTableScrollbars = autoHideTableScrollbars;
			_css = css;
			// Both gradient strings come from the same color. The transparent one is built by
			// passing 0 as the second ColorInfo argument before converting to a CSS rgba string.
			_gradientBackgroundColor = gradientBackgroundColor.ToCssRgba();
			_gradientBackgroundTransparentColor = new ColorInfo(gradientBackgroundColor, 0).ToCssRgba();
			// Snapping is on only when the option is set and one row fits in the height left after
			// the frozen rows. For example, viewport 100, frozen rows 30 and row height 80 gives
			// 80 <= 70, which is false, so snapping stays off even with the option enabled.
			this.snapToRow = tableLayout.RowHeight <= viewportSize.Height - tableLayout.FrozenRowsHeight && tableLayout.Options.SnapToRow;
			_allowReplaceValues = tableLayout.Options.AllowReplaceValues;
			_isAwaitingStreamingData = isAwaitingStreamingData;
			this.isStatic = _isStatic;
			this.scrolledToHorizontalMax = _scrolledToHorizontalMax;
			this.scrolledToVerticalMax = _scrolledToVerticalMax;
			// Scroll size and scroll maximum are rebuilt as new JSON objects from their
			// components.
			this.scrollSize = new JsonPixelSize(_scrollSize.Width, _scrollSize.Height);
			this.scrollMax = new JsonPixelPoint(_scrollMax.X, _scrollMax.Y);
		}
	}

	/// <summary>
	/// Wraps a font and turns its weight, family, size, style and line height into CSS value
	/// strings.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class JsonFont : JsonBase<JsonTableLayout>
	{
		private readonly SfFont font;

		public JsonFont(SfFont font)
		{
			this.font = font;
		}

		public string fontWeight
		{
			get { return font.Bold == false ? "normal" : "bold"; }
		}

		public string fontFamily
		{
			// Quoting the family name keeps names that contain spaces valid as a CSS font-family
			// value.
			get { return "'" + font.FontFamily.Name + "'"; }
		}

		public string fontSize
		{
			// Invariant culture keeps the decimal separator a dot, so a 9.5-point font becomes
			// "9.5pt" on any server locale.
			get { return font.SizeInPoints.ToString(Localization.InvariantCulture) + "pt"; }
		}

		public string fontStyle
		{
			get { return font.Italic == false ? "normal" : "italic"; }
		}

		public string lineHeight
		{
			get
			{
				// Line height is given in pixels, from FontHeightCache, while the size is given in
				// points.
				int height = FontHeightCache.GetHeight(font);
				return height.ToString(System.Globalization.CultureInfo.InvariantCulture) + "px";
			}
		}
	}

	/// <summary>
	/// Points default to null when the parameterless constructor is used. The array passed in is
	/// stored by reference.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class Marking : JsonBase<Marking>
	{
		private JsonPoint[] points;
		private bool altMode;
		private bool alongAxisMarking;

		public Marking()
		{
		}

		public Marking(JsonPoint[] points, bool altMode, bool alongAxisMarking)
		{
			this.points = points;
			this.altMode = altMode;
			this.alongAxisMarking = alongAxisMarking;
		}
		public JsonPoint[] Points
		{
			get { return points; }
			set { points = value; }
		}

		public bool AltMode
		{
			get { return altMode; }
			set { altMode = value; }
		}

		public bool AlongAxisMarking
		{
			get { return alongAxisMarking; }
			set { alongAxisMarking = value; }
		}
	}

	class JsonPoint : JsonBase<JsonPoint>
	{
		/// <summary>
		/// The field is a mutable struct, so the x and y setters change the stored point in place.
		/// </summary>
		private Point point;

		public JsonPoint()
		{
			point = Point.Empty;
		}

		public JsonPoint(int x, int y)
		{
			point = new Point(x, y);
		}

		/// <summary>
		/// Private; reached only through the implicit conversion from Point.
		/// </summary>
		JsonPoint(Point point)
		{
			this.point = point;
		}

		public int x { get { return point.X; } set { point.X = value; } }

		public int y { get { return point.Y; } set { point.Y = value; } }

		/// <summary>
		/// The argument must not be null, because reading its field on a null reference throws.
		/// </summary>
		public static implicit operator Point(JsonPoint point)
		{
			return point.point;
		}

		public static implicit operator JsonPoint(Point point)
		{
			return new JsonPoint(point);
		}

		public static string ToJson(JsonPoint p)
		{
			return JsonSerializer.Serialize(p);
		}
	}

	[DoNotUseOutsideAssembly]
	class JsonRectangle : JsonBase<JsonRectangle>
	{
		/// <summary>
		/// Same wrapping pattern as JsonPoint, but this constructor from Rectangle is public.
		/// </summary>
		private Rectangle rectangle;

		public JsonRectangle()
		{
			rectangle = Rectangle.Empty;
		}

		public JsonRectangle(int x, int y, int width, int height)
		{
			rectangle = new Rectangle(x, y, width, height);
		}

		public JsonRectangle(Rectangle rectangle)
		{
			this.rectangle = rectangle;
		}

		public int x { get { return rectangle.X; } set { rectangle.X = value; } }

		public int y { get { return rectangle.Y; } set { rectangle.Y = value; } }

		public int width { get { return rectangle.Width; } set { rectangle.Width = value; } }

		public int height { get { return rectangle.Height; } set { rectangle.Height = value; } }

		/// <summary>
		/// A null argument throws when its field is read.
		/// </summary>
		public static implicit operator Rectangle(JsonRectangle rectangle)
		{
			return rectangle.rectangle;
		}

		public static implicit operator JsonRectangle(Rectangle rectangle)
		{
			return new JsonRectangle(rectangle);
		}

		public static string ToJson(JsonRectangle rec)
		{
			return JsonSerializer.Serialize(rec);
		}
	}

	[DoNotUseOutsideAssembly]
	class JsonSize : JsonBase<JsonSize>
	{
		/// <summary>
		/// Same wrapping pattern as JsonPoint. The Size constructor is private and reached only
		/// through the implicit conversion.
		/// </summary>
		private Size size;

		public JsonSize()
		{
			size = Size.Empty;
		}

		public JsonSize(int width, int height)
		{
			size = new Size(width, height);
		}

		JsonSize(Size size)
		{
			this.size = size;
		}

		public int width
		{
			get { return size.Width; }
			set { size.Width = value; }
		}

		public int height
		{
			get { return size.Height; }
			set { size.Height = value; }
		}

		/// <summary>
		/// A null argument throws when its field is read.
		/// </summary>
		public static implicit operator Size(JsonSize size)
		{
			return size.size;
		}

		public static implicit operator JsonSize(Size size)
		{
			return new JsonSize(size);
		}

		public static string ToJson(JsonSize size)
		{
			return JsonSerializer.Serialize(size);
		}
	}

	class SplitterDisplacement : JsonBase<SplitterDisplacement>
	{
		private int splitterIdentifier;
		private int displacement;
		private int[] snapIdentifiers;

		/// <summary>
		/// Defaults are identifier -1, displacement 0 and an empty snap array, so SnapIdentifiers
		/// is non-null unless it is set later.
		/// </summary>
		public SplitterDisplacement()
		{
			splitterIdentifier = -1;
			displacement = 0;
			snapIdentifiers = new int[0];
		}

		/// <summary>
		/// The snap array is stored by reference, so later changes by the caller show through
		/// SnapIdentifiers.
		/// </summary>
		public SplitterDisplacement(int splitterIdentifier, int displacement, int[] snapIdentifiers)
		{
			this.splitterIdentifier = splitterIdentifier;
			this.displacement = displacement;
			this.snapIdentifiers = snapIdentifiers;
		}

		public int SplitterIdentifier
		{
			get { return splitterIdentifier; }
			set { splitterIdentifier = value; }
		}

		public int Displacement
		{
			get { return displacement; }
			set { displacement = value; }
		}

		public int[] SnapIdentifiers
		{
			get { return snapIdentifiers; }
			set { snapIdentifiers = value; }
		}
	}
}
