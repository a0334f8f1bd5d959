/*
 * Menu entry that adds a new comment at the point captured when the menu was built, first making
 * comments visible if they are hidden.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
	[DoNotUseOutsideAssembly]
	internal class AddNewCommentDropDownMenuItem : DropDownMenuItem
	{
		private readonly BookmarkManager bookmarkManager;
		private readonly Action<Point, bool> addNewCommentAction;
		private readonly Point pointOfRightClick;

		public AddNewCommentDropDownMenuItem(BookmarkManager bookmarkManager, Action<Point, bool> addNewCommentAction, Point point)
			: base("AddNewComment", WebControlResources.AddNewCommentDropDownMenuItemText, null)
		{
			this.bookmarkManager = bookmarkManager;
			this.addNewCommentAction = addNewCommentAction;
			this.pointOfRightClick = point;
		}

		public override bool OnClicked()
		{
			// Checking first keeps a click from toggling comments when they are already shown.
			if (!bookmarkManager.CommentsVisible)
			{
				bookmarkManager.ToggleCommentsVisible();
			}
			// This entry always passes false as the second argument.
			addNewCommentAction(pointOfRightClick, false);
			return true;
		}
	}
}
