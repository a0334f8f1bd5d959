using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals;

/// <summary>
/// An item to be inserted into a color and text list or combobox.
/// </summary>
[DoNotUseOutsideAssembly]
internal class ColorAndTextItem
{
	private Color color;
	private string text;
	private object tag;

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="color">color for the item</param>
	/// <param name="text">text for the item</param>
	/// <param name="tag">tag for the item</param>
	/// <param name="isDefault">indicates if this item should be the default item</param>
	public ColorAndTextItem(Color color, string text, object tag, bool isDefault)
	{
		this.color = color;
		this.text = text;
		this.tag = tag;
		Default = isDefault;
	}

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="color">color for the item</param>
	/// <param name="text">text for the item</param>
	/// <param name="tag">tag for the item</param>
	public ColorAndTextItem(Color color, string text, object tag) : this(color, text, tag, false)
	{
		// The chained constructor has already set these fields, so reassigning them changes
		// nothing.
		this.color = color;
		this.text = text;
		this.tag = tag;
	}

	/// <summary>
	/// Gets/sets the color displayed for the item in the list.
	/// </summary>
	public Color Color
	{
		get => color;
		set => color = value;
	}

	/// <summary>
	/// Gets/sets the text displayed for the item in the list.
	/// </summary>
	public string Text
	{
		get => text;
		set => text = value;
	}

	/// <summary>
	/// Gets/sets an object associated with the item.
	/// </summary>
	public object Tag
	{
		get => tag;
		set => tag = value;
	}

	/// <summary>
	/// Gets/sets whether or not this item should be indicated as the default.
	/// </summary>
	public bool Default { get; set; }

	/// <summary>
	/// Serves as the list view's display member, so its built-in text stays empty and only the
	/// custom rendering shows.
	/// </summary>
	public string EmptyDisplayString => string.Empty;
}
