/*
 * Title-panel button showing how many comment threads belong to a visual, visible only while
 * comments are shown and at least one thread exists. The count is read at construction and re-read
 * on each CommentsChanged event; that event and CommentsVisibleChanged invalidate the target
 * control so it redraws. Clicking runs a script that filters the comments panel to this visual.
 * Dispose removes both event handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots;

internal sealed class CommentsButtonSpecification : ButtonSpecification
{
	private readonly BookmarkManager bookmarkManager;
	private readonly WebControlBase invalidationTarget;
	private readonly Guid visualGuid;
	/// <summary>
	/// Cached count that Visible and AppendToBundle read; it changes only in the constructor and in
	/// CommentsChanged.
	/// </summary>
	private int numberOfThreads;

	public CommentsButtonSpecification(VisualContent visualContent, WebControlBase invalidationTarget)
		: base(WebControlResources.Comments_VisualTitlePanelButtonTooltip)
	{
		// When the content has no Visual, a newly generated Guid is used for the count and the
		// click script.
		visualGuid = visualContent.Visual?.DocumentNodeId ?? Guid.NewGuid();
		bookmarkManager = visualContent.Context.GetService<BookmarkManager>();
		numberOfThreads = bookmarkManager.GetCommentThreadCountForVisual(visualGuid);
		this.invalidationTarget = invalidationTarget;
		// These subscriptions tie the button to the bookmark manager until Dispose removes them;
		// any handler added here needs a matching removal there.
		bookmarkManager.CommentsVisibleChanged += this.invalidationTarget.InvalidateContent;
		bookmarkManager.CommentsChanged += CommentsChanged;
	}

	public override bool Visible => bookmarkManager.CommentsVisible && numberOfThreads > 0;

	public override string OnClickScript => string.Format(CultureInfo.InvariantCulture,
	"Elteno.Dxp.Web.Forms.AjaxService.Modify(Elteno.CommentsPanel.viewId, \"{0}\",  JSON.stringify({{\"VisualId\": \"{1}\"}}));",
	"FilterToVisual", visualGuid);

	protected override string GetSvgUrl()
	{
		return "Images/Comments/CommentsTitlePanelIcon.svg";
	}

	protected override IEnumerable<string> EnumerateClasses()
	{
		yield return "comments-button";
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);

		if (disposing)
		{
			bookmarkManager.CommentsVisibleChanged -= invalidationTarget.InvalidateContent;
			bookmarkManager.CommentsChanged -= CommentsChanged;
		}
	}

	protected override void AppendToBundle(JsonBundle bundle)
	{
		// With no threads no text is written, which matches the button being hidden in that case.
		if (numberOfThreads > 0)
			bundle["text"] = numberOfThreads;
	}

	private void CommentsChanged(object sender, CommentsChangedArgs args)
	{
		// The count is fetched again before invalidating, so the redraw uses the new value.
		numberOfThreads = bookmarkManager.GetCommentThreadCountForVisual(visualGuid);
		invalidationTarget.InvalidateContent();
	}
}
