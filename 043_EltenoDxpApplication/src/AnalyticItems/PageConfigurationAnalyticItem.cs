/*
 * Captures a page's layout for a bookmark and rebuilds it on a document: page identity,
 * visualization area size, minimum size, visuals, their panels, splitters and crosses. The data
 * comes either from a live Page or from a PageConfiguration XML element, and is written back out
 * as that element. Apply picks or creates a target page according to the apply context, then adds
 * or updates the visuals. Only when every stored visual was created or matched, and the bookmark
 * should be applied, does it go on to restore panel order and bounds, area size, minimum size,
 * splitters and crosses. The visuals and visualPanels lists are filled in step and written and
 * read in that order, and Apply pairs them by index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
	[DoNotUseOutsideAssembly]
	internal sealed class PageConfigurationAnalyticItem : AnalyticItem
	{
		/// <summary>
		/// Left null when the XML being read has no Page element.
		/// </summary>
		private readonly PageContextItem pageContext;
		private readonly VisualizationAreaSizeItem visualizationAreaSize;
		private readonly PageMinimumSizeItem pageMinimumSizeItem;
		/// <summary>
		/// Index i here and index i in visualPanels describe the same panel, because both are
		/// filled from the same loop over the page's panels.
		/// </summary>
		private readonly List<VisualAnalyticItem> visuals = new List<VisualAnalyticItem>();
		private readonly List<VisualPanelAnalyticItem> visualPanels = new List<VisualPanelAnalyticItem>();
		private readonly List<SplitterAnalyticItem> splitters = new List<SplitterAnalyticItem>();
		private readonly List<CrossAnalyticItem> crosses = new List<CrossAnalyticItem>();

		/// <summary>
		/// Snapshots the live page; each visual panel contributes exactly one visual item and one
		/// panel item, in the page's panel order.
		/// </summary>
		public PageConfigurationAnalyticItem(Page page, BookmarkManager bookmarkManager, Bookmark.Properties properties)
		{
			this.pageContext = new PageContextItem(page);
			Document document = page.Context.GetAncestor<Document>();
			// The area size belongs to the document's page collection, not to this page, so it is
			// read from the ancestor Document.
			this.visualizationAreaSize = new VisualizationAreaSizeItem(document.Pages.VisualizationAreaSize);
			this.pageMinimumSizeItem = new PageMinimumSizeItem(page);
			foreach (SplitterModel splitter in page.Splitters)
				this.splitters.Add(new SplitterAnalyticItem(splitter));
			foreach (CrossModel cross in page.Crosses)
				this.crosses.Add(new CrossAnalyticItem(cross));
			foreach (VisualPanel visual in page.VisualPanels)
			{
				this.visuals.Add(VisualAnalyticItem.Create(visual.Visual, bookmarkManager, properties));
				this.visualPanels.Add(new VisualPanelAnalyticItem(visual));
			}
		}

		/// <summary>
		/// Every section is optional: a missing size element falls back to a default item, and a
		/// missing list section leaves its list empty.
		/// </summary>
		public PageConfigurationAnalyticItem(XmlElement xmlElement, AnalyticItemSerializationContext context)
		{
			XmlElement pageElement = xmlElement.SelectSingleNode("Page") as XmlElement;
			if (pageElement != null)
				this.pageContext = new PageContextItem(pageElement);
			XmlElement vizAreaSizeElement = xmlElement.SelectSingleNode("VisualizationAreaSize") as XmlElement;
			this.visualizationAreaSize = vizAreaSizeElement != null ? new VisualizationAreaSizeItem(vizAreaSizeElement) : new VisualizationAreaSizeItem();
			XmlElement pageMinimumSizeElement = xmlElement.SelectSingleNode("PageMinimumSize") as XmlElement;
			this.pageMinimumSizeItem = pageMinimumSizeElement != null ? new PageMinimumSizeItem(pageMinimumSizeElement) : new PageMinimumSizeItem();
			// Page is parsed above before this, because each visual item is built with the
			// already-read page context.
			XmlNode visualsNode = xmlElement.SelectSingleNode("Visuals");
			if (visualsNode != null)
			{
				foreach (object o in visualsNode.ChildNodes)
				{
					// ChildNodes can hold whitespace or comment nodes; only elements become items,
					// so the list order follows the element order.
					XmlElement childElement = o as XmlElement;
					if (childElement != null)
						this.visuals.Add(new VisualAnalyticItem(childElement, this.pageContext, context));
				}
			}
			XmlNode visualPanelsNode = xmlElement.SelectSingleNode("VisualPanels");
			if (visualPanelsNode != null)
			{
				foreach (object o in visualPanelsNode.ChildNodes)
				{
					XmlElement childElement = o as XmlElement;
					if (childElement != null)
						this.visualPanels.Add(new VisualPanelAnalyticItem(childElement));
				}
			}
			XmlNode splitterNode = xmlElement.SelectSingleNode("Splitters");
			if (splitterNode != null)
			{
				foreach (object o in splitterNode.ChildNodes)
				{
					XmlElement childElement = o as XmlElement;
					if (childElement != null)
						this.splitters.Add(new SplitterAnalyticItem(childElement));
				}
			}
			XmlNode crossNodes = xmlElement.SelectSingleNode("Crosses");
			if (crossNodes != null)
			{
				foreach (object o in crossNodes.ChildNodes)
				{
					XmlElement childElement = o as XmlElement;
					if (childElement != null)
						this.crosses.Add(new CrossAnalyticItem(childElement));
				}
			}
		}

		/// <summary>
		/// Chooses the target page by mode: single-visual adding uses the active page (or a new one
		/// when there is none), full adding always creates a new page titled like the stored one,
		/// and otherwise the stored page is looked up by id, then title.
		/// </summary>
		public void Apply(Document document, BookmarkApplyContext context)
		{
			Page page;
			if (context.AddContent)
			{
				if (context.OnlyAddSpecificVisualization)
				{
					page = document.Pages.ActivePage;
					if (page == null)
						page = document.Pages.AddNewAutoConfigured();
				}
				else
				{
					page = document.Pages.AddNewAutoConfigured();
					page.Title = this.pageContext.Title;
				}
			}
			else
			{
				page = this.pageContext.GetObjectToBind(document, context);
			}
			// A null page ends Apply after a single issue report, before any visual is touched.
			if (page == null)
			{
				context.ReportIssue(Properties.Resources.BookmarkApplyIssueThePageDoesNotExist, this.pageContext.Title);
				return;
			}
			// True only when createdVisuals lines up one to one with the stored visuals, which the
			// index-based layout restoration below depends on.
			bool viewContentCreatedFromScratch;
			List<Visual> createdVisuals = new List<Visual>();
			if (context.AddContent)
			{
				if (context.OnlyAddSpecificVisualization)
				{
					// Single-visual mode never restores layout; if no stored visual has the
					// requested id, nothing is added and no issue is reported.
					viewContentCreatedFromScratch = false;
					VisualAnalyticItem visualAnalyticItem =
						this.visuals.FirstOrDefault((v) => { return v.VisualContext.VisualId == context.IdOfSpecificVisualizationToAdd; });
					if (visualAnalyticItem != null)
					{
						Visual createdVisual = visualAnalyticItem.AddTo(page, context);
						if (createdVisual == null)
						{
							context.ReportIssue(Properties.Resources.Bookmark_FailedToCreateVisualization, visualAnalyticItem.VisualContext.TypeName);
							return;
						}
					}
				}
				else
				{
					// One visual that fails to be created clears the flag, so the page keeps
					// whatever layout the additions produced.
					viewContentCreatedFromScratch = true;
					foreach (VisualAnalyticItem visual in this.visuals)
					{
						Visual createdVisual = visual.AddTo(page, context);
						if (createdVisual != null)
							createdVisuals.Add(createdVisual);
						else
							viewContentCreatedFromScratch = false;
					}
				}
			}
			else
			{
				// Example: 3 stored visuals and a page with 3 visuals, but one not found, ends
				// with the flag false; a page with 4 visuals fails at once.
				viewContentCreatedFromScratch = this.visuals.Count == page.Visuals.Count;
				foreach (VisualAnalyticItem visual in this.visuals)
				{
					Visual current;
					if (visual.TryGetVisual(document, context, out current))
					{
						visual.Apply(current, context);
						createdVisuals.Add(current);
					}
					else
					{
						viewContentCreatedFromScratch = false;
					}
				}
			}

			if (viewContentCreatedFromScratch && context.BookmarkShouldBeApplied)
			{
				// For each stored index i, the panel showing createdVisuals[i] is searched from j
				// = i on and moved to i, so slots 0..i-1 already settled stay put. Example: page
				// [B, A], created [A, B]: i=0 finds A at 1 and moves it to 0, giving [A, B]; i=1
				// finds B in place.
				for (int i = 0; i < this.visualPanels.Count; ++i)
				{
					//Make sure the visual panels appeats in the correct order.
					for (int j = i; j < page.VisualPanels.Count; ++j)
					{
						if (page.VisualPanels[j].Visual == createdVisuals[i])
						{
							page.VisualPanels.Move(j, i);
							break;
						}
					}
					// Bounds are copied by index, which is only correct after the move above has
					// placed the matching panel at i.
					page.VisualPanels[i].RelativeBounds = this.visualPanels[i].RelativeBounds;
				}

				// Writes onto the document-wide area size object, so this affects every page that
				// shares it.
				VisualizationAreaSize areaSize = page.Context.GetAncestor<Document>().Pages.VisualizationAreaSize;
				areaSize.Size = this.visualizationAreaSize.Size;
				areaSize.FitToWindow = this.visualizationAreaSize.FitToWindow;

				page.HasMinimumHeight = this.pageMinimumSizeItem.HasMinimumHeight;
				page.HasMinimumWidth = this.pageMinimumSizeItem.HasMinimumWidth;
				page.MinimumHeight = this.pageMinimumSizeItem.MinimumHeight;
				page.MinimumWidth = this.pageMinimumSizeItem.MinimumWidth;

				// Splitters are cleared and rebuilt in stored order because the connecting loop
				// below pairs page.Splitters[i] with this.splitters[i] by index.
				page.Splitters.Clear();
				foreach (SplitterAnalyticItem splitter in this.splitters)
				{
					page.Splitters.Add(new SplitterModel(splitter.RelativeBounds, splitter.Orientation, splitter.FixedPosition));
				}

				// Each cross attaches itself to the page rather than being added here.
				page.Crosses.Clear();
				foreach (CrossAnalyticItem cross in this.crosses)
				{
					cross.Attach(page);
				}

				// Runs only after both splitters and crosses are in place, so each connection step
				// sees the fully rebuilt layout.
				for (int i = 0; i < this.splitters.Count; i++)
				{
					SplitterAnalyticItem possibleEmbededSplitter = this.splitters[i];
					SplitterModel splitterModel = page.Splitters[i];
					possibleEmbededSplitter.ConnectAdjacentControls(splitterModel, page);
				}

			}
		}

		/// <summary>
		/// Beyond this item, only the visuals are visited; panels, splitters, crosses and size
		/// items are not.
		/// </summary>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			foreach (VisualAnalyticItem visual in this.visuals)
				visual.Accept(visitor);
		}

		/// <summary>
		/// The reading constructor looks up each child by name, so this element order is not needed
		/// for reading back.
		/// </summary>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("PageConfiguration");
			this.pageContext.WriteToXml(writer);
			this.visualizationAreaSize.WriteToXml(writer);
			this.pageMinimumSizeItem.WriteToXml(writer);
			writer.WriteElement("Visuals", this.visuals);
			writer.WriteElement("VisualPanels", this.visualPanels);
			writer.WriteElement("Splitters", this.splitters);
			writer.WriteElement("Crosses", this.crosses);
			writer.WriteEndElement();
		}
	}
}
