// A stand-in for Topten.RichTextKit (the fork the drawing layer uses, with replaceable font
// metrics and character matching), written from its callers in 133_EltenoDxpDrawing.

namespace Topten.RichTextKit
{
	/// <summary>
	/// Horizontal placement of each line within the block's width.
	/// </summary>
	public enum TextAlignment
	{
		Auto,
		Left,
		Center,
		Right,
	}
}
