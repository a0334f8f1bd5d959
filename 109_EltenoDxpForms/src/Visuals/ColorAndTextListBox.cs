using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application;

namespace Elteno.Dxp.Forms.Visuals;

/// <summary>
/// A color and text list box with color swatches and default item functionality.
/// </summary>
[DoNotUseOutsideAssembly]
internal class ColorAndTextListBox : ListBox
{
	/// <summary>
	/// Constructor
	/// </summary>
	public ColorAndTextListBox()
	{
		DisplayMember = "Name";
		DrawMode = DrawMode.OwnerDrawFixed;
	}

	/// <inheritdoc />
	protected override void OnDrawItem(DrawItemEventArgs e)
	{
		// Drawing can be requested while the list is empty, and Items[e.Index] would then throw.
		if (Items.Count == 0)
		{
			return;
		}

		ColorAndTextRenderer.DrawItem(e, (ColorAndTextItem)Items[e.Index]);
	}

	/// <summary>
	/// Sets the specified item as the default, deselecting the others.
	/// </summary>
	/// <param name="index">index of item to set as default</param>
	public void SetDefaultItem(int index)
	{
		// Checked before any flag changes, so a bad index leaves the current default untouched.
		if (index < 0 || index >= Items.Count)
		{
			throw new ArgumentException(Localization.Format("The specified index is out of bounds."));
		}

		// Every flag is cleared first so that at most one item is marked as default.
		foreach (var item in Items)
		{
			((ColorAndTextItem)item).Default = false;
		}
		((ColorAndTextItem)Items[index]).Default = true;
		// Refreshing the items redraws the list so the default marker follows the change.
		RefreshItems();
	}

	/// <summary>
	/// Gets the index of the default item.
	/// </summary>
	/// <returns>The index of the default item.</returns>
	public int GetDefaultItemIndex()
	{
		// Returns the first item flagged as default, or -1 when no item is.
		foreach (ColorAndTextItem obj in Items)
		{
			if (obj.Default)
			{
				return Items.IndexOf(obj);
			}
		}
		return -1;
	}

	/// <summary>
	/// Gets the tag of the default item.
	/// </summary>
	/// <typeparam name="T">type to get</typeparam>
	/// <returns>The default item tag object, or null if there is no default item.</returns>
	public T GetDefaultItemTag<T>() where T : class
	{
		foreach (ColorAndTextItem obj in Items)
		{
			if (obj.Default)
			{
				return obj.Tag as T;
			}
		}
		// Null when there is no default item, or when its tag is not a T.
		return default;
	}

	/// <summary>
	/// Gets the tag of the selected item.
	/// </summary>
	/// <typeparam name="T">type to get</typeparam>
	/// <returns>The selected item tag object, or null if there is no selected item.</returns>
	public T GetSelectedItemTag<T>() where T : class
	{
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
			// Tags are compared by reference.
			if (tag == obj.Tag)
			{
				return Items.IndexOf(obj);
			}
		}
		return -1;
	}

	/// <summary>
	/// Gets the item with the given tag.
	/// </summary>
	/// <param name="tag">tag object</param>
	/// <returns>The item with the given tag, or null if there is no item with a matching tag.</returns>
	public ColorAndTextItem GetItemByTag(object tag)
	{
		// Tags are compared by reference, so an equal but separate object does not match.
		foreach (ColorAndTextItem obj in Items)
		{
			if (tag == obj.Tag)
			{
				return obj;
			}
		}
		return null;
	}
}
