using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;

namespace Elteno.Dxp.Forms.Visuals;

/// <summary>
/// A color and text combobox with color swatches.
/// </summary>
[DoNotUseOutsideAssembly]
internal class ColorAndTextComboBox : ComboBox
{
	/// <summary>
	/// Constructor
	/// </summary>
	public ColorAndTextComboBox()
	{
		DisplayMember = "Name";
		DrawMode = DrawMode.OwnerDrawFixed;
	}

	/// <inheritdoc />
	protected override void OnDrawItem(DrawItemEventArgs e)
	{
		// A negative index is drawn for the empty edit area, which has no item, so the base
		// drawing handles it.
		if (e.Index < 0)
		{
			base.OnDrawItem(e);
			return;
		}
		// Text is drawn one pixel lower here, with background drawing enabled.
		ColorAndTextRenderer.DrawItem(e, (ColorAndTextItem)Items[e.Index], true);
	}

	/// <summary>
	/// Gets the tag of the selected item.
	/// </summary>
	/// <typeparam name="T">type to get</typeparam>
	/// <returns>The selected item tag object, or null if there is no selected item.</returns>
	public T GetSelectedItemTag<T>() where T : class
	{
		// Returns null when nothing is selected or the tag is not a T; throws if the item is not a
		// ColorAndTextItem.
		return SelectedItem == null ? null : ((ColorAndTextItem)SelectedItem).Tag as T;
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
			// Tags are matched by reference, so an equal but distinct object is not found.
			if (tag == obj.Tag)
			{
				return Items.IndexOf(obj);
			}
		}
		return -1;
	}
}
