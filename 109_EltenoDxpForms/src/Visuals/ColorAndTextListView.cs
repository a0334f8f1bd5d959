using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;

namespace Elteno.Dxp.Forms.Visuals;

/// <summary>
/// A color and text list box with swatches and check boxes.
/// </summary>
[DoNotUseOutsideAssembly]
internal class ColorAndTextListView : CheckedListBox
{
	private const int ListPadding = 2;

	/// <summary>
	/// Constructor
	/// </summary>
	public ColorAndTextListView()
	{
		InitializeControl();
	}

	private void InitializeControl()
	{
		CheckOnClick = true;
		SelectionMode = SelectionMode.One;
		DisplayMember = "EmptyDisplayString";
	}

	/// <summary>
	/// Gets an item at the given index.
	/// </summary>
	public ColorAndTextItem this[int index] => (ColorAndTextItem)Items[index];

	/// <inheritdoc />
	protected override void OnDrawItem(DrawItemEventArgs e)
	{
		// The base drawing paints the check box; the colour and text are then drawn beside it.
		base.OnDrawItem(e);

		if (Items.Count == 0)
		{
			return;
		}

		// The check box is taken as square, one row high, so the swatch starts after its width
		// plus padding. For a 16-pixel row the offset is 18.
		var xOffset = e.Bounds.Height + ListPadding;
		ColorAndTextRenderer.DrawItem(e, this[e.Index], false, xOffset, false);
	}

	/// <summary>
	/// Gets the index of the item with the given tag.
	/// </summary>
	/// <param name="tag">tag object</param>
	/// <returns>The index of the item with the given tag, or -1 if there is no item with a matching tag.</returns>
	public int GetIndexByTag(object tag)
	{
		foreach (ColorAndTextItem obj in Items)
		{
			if (tag == obj.Tag)
			{
				return Items.IndexOf(obj);
			}
		}
		return -1;
	}

	/// <summary>
	/// Sets the checked state of the specified item.
	/// </summary>
	/// <param name="item">item to modify</param>
	/// <param name="isChecked">new checked state</param>
	public void SetItemChecked(ColorAndTextItem item, bool isChecked)
	{
		// An item that is not in the list gives index -1, which the base method rejects.
		var index = Items.IndexOf(item);
		SetItemChecked(index, isChecked);
	}
}
