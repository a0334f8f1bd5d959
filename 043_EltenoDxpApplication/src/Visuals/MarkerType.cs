using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The shapes a <see cref="MarkerShape"/> can have: filled shapes, their outlines, shapes drawn
	/// with lines, and <see cref="Custom"/> for a marker that is no built-in shape.
	/// </summary>
	[ApiVersion("2.0")]
	public enum MarkerType
	{
		/// <summary>
		/// A Square marker.
		/// </summary>
		Square = 0,

		/// <summary>
		/// A Circle marker.
		/// </summary>
		Circle = 1,

		/// <summary>
		/// A Diamond marker.
		/// </summary>
		Diamond = 2,

		/// <summary>
		/// A Triangle up marker.
		/// </summary>
		TriangleUp = 3,

		/// <summary>
		/// A Triangle down marker.
		/// </summary>
		TriangleDown = 4,

		/// <summary>
		/// A Triangle left marker.
		/// </summary>
		TriangleLeft = 5,

		/// <summary>
		/// A Triangle right marker.
		/// </summary>
		TriangleRight = 6,

		/// <summary>
		/// A Horizontal rectangle marker.
		/// </summary>
		HorizontalRectangle = 7,

		/// <summary>
		/// A Vertical rectangle marker.
		/// </summary>
		VerticalRectangle = 8,

		/// <summary>
		/// A Plus marker.
		/// </summary>
		Plus = 9,

		/// <summary>
		/// A Cross marker.
		/// </summary>
		Cross = 10,

		/// <summary>
		/// A Star four marker.
		/// </summary>
		StarFour = 11,

		/// <summary>
		/// A Star five marker.
		/// </summary>
		StarFive = 12,

		/// <summary>
		/// A Pentagon marker.
		/// </summary>
		Pentagon = 13,

		/// <summary>
		/// A Right pointing arrow marker.
		/// </summary>
		RightPointingArrow = 14,

		/// <summary>
		/// A Left pointing arrow marker.
		/// </summary>
		LeftPointingArrow = 15,

		/// <summary>
		/// A Up pointing arrow marker.
		/// </summary>
		UpPointingArrow = 16,

		/// <summary>
		/// A Down pointing arrow marker.
		/// </summary>
		DownPointingArrow = 17,

		/// <summary>
		/// A Square outline marker.
		/// </summary>
		SquareOutline = 18,

		/// <summary>
		/// A Circle outline marker.
		/// </summary>
		CircleOutline = 19,

		/// <summary>
		/// A Diamond outline marker.
		/// </summary>
		DiamondOutline = 20,

		/// <summary>
		/// A Triangle up outline marker.
		/// </summary>
		TriangleUpOutline = 21,

		/// <summary>
		/// A Triangle down outline marker.
		/// </summary>
		TriangleDownOutline = 22,

		/// <summary>
		/// A Triangle left outline marker.
		/// </summary>
		TriangleLeftOutline = 23,

		/// <summary>
		/// A Triangle right outline marker.
		/// </summary>
		TriangleRightOutline = 24,

		/// <summary>
		/// A Horizontal rectangle outline marker.
		/// </summary>
		HorizontalRectangleOutline = 25,

		/// <summary>
		/// A Vertical rectangle outline marker.
		/// </summary>
		VerticalRectangleOutline = 26,

		/// <summary>
		/// A Plus outline marker.
		/// </summary>
		PlusOutline = 27,

		/// <summary>
		/// A Cross outline marker.
		/// </summary>
		CrossOutline = 28,

		/// <summary>
		/// A Star four outline marker.
		/// </summary>
		StarFourOutline = 29,

		/// <summary>
		/// A Star five outline marker.
		/// </summary>
		StarFiveOutline = 30,

		/// <summary>
		/// A Pentagon outline marker.
		/// </summary>
		PentagonOutline = 31,

		/// <summary>
		/// A Right pointing arrow outline marker.
		/// </summary>
		RightPointingArrowOutline = 32,

		/// <summary>
		/// A Left pointing arrow outline marker.
		/// </summary>
		LeftPointingArrowOutline = 33,

		/// <summary>
		/// A Up pointing arrow outline marker.
		/// </summary>
		UpPointingArrowOutline = 34,

		/// <summary>
		/// A Down pointing arrow outline marker.
		/// </summary>
		DownPointingArrowOutline = 35,

		/// <summary>
		/// A Horizontal line marker.
		/// </summary>
		HorizontalLine = 36,

		/// <summary>
		/// A Vertical line marker.
		/// </summary>
		VerticalLine = 37,

		/// <summary>
		/// A Plus line marker.
		/// </summary>
		PlusLine = 38,

		/// <summary>
		/// A Cross line marker.
		/// </summary>
		CrossLine = 39,

		/// <summary>
		/// A Star six line marker.
		/// </summary>
		StarSixLine = 40,

		/// <summary>
		/// A Right pointing arrow line marker.
		/// </summary>
		RightPointingArrowLine = 41,

		/// <summary>
		/// A Left pointing arrow line marker.
		/// </summary>
		LeftPointingArrowLine = 42,

		/// <summary>
		/// A Up pointing arrow line marker.
		/// </summary>
		UpPointingArrowLine = 43,

		/// <summary>
		/// A Down pointing arrow line marker.
		/// </summary>
		DownPointingArrowLine = 44,

		/// <summary>
		/// A marker that is no built-in shape; no <see cref="MarkerShape"/> is made of it.
		/// </summary>
		Custom = 45,

		/// <summary>
		/// A point drawn as a line across its category, not as a shape.
		/// </summary>
		Line = 46,

		/// <summary>
		/// A point drawn as a bar, not as a shape.
		/// </summary>
		Bar = 47
	}
}
