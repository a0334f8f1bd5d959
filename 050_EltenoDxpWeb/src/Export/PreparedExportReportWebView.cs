/*
 * Keeps a browser sidebar for a prepared export report in step with the report model and its
 * document. Content is sent as JSON bundles through the Elteno.Export.Prepared.Sidebar.update
 * script: all parts at once when the view initializes, on getSettings and when an update is
 * required, and one part at a time when a model trigger fires. Client commands arrive in
 * InvokeModifyImpl as a method name plus JSON arguments. Each editing handler parses its
 * arguments, raises BeginEdit, then changes the model, mostly inside one transaction. Page
 * expansion is kept only in this view, and section property editors are attached as child views
 * that forward their BeginEdit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Framework;

namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// Web view that represents a snapshot of an analysis and what will be exported to a, for example,
	/// pdf and composite output such as pptx.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PreparedExportReportWebView : NestingWebView<PreparedExportReport>
	{
		/// <summary>
		/// Holds Page.Id values, not DocumentNodeId values, of pages expanded in the analysis tree;
		/// this state lives only in this view, so no model trigger fires when it changes.
		/// </summary>
		private readonly HashSet<Guid> expandedPages = [];

		/// <summary>
		/// Event that is fired when editing starts.
		/// </summary>
		public event EventHandler? BeginEdit;

		/// <summary>
		/// Gets or sets a value indicating whether the inline name editor of a node should be opened.
		/// </summary>
		public bool OpenRename { get; set; }

		/// <summary>
		/// Label used when a page has no filtering scheme reference.
		/// </summary>
		private static string NoneString => WebControlResources.DataFunctionInputControl_None;

		/// <summary>
		/// Initializes a new instance of the <see cref="PreparedExportReportWebView" /> class.
		/// </summary>
		/// <param name="preparedExportReport">The prepared export model object for which the view represents</param>
		public PreparedExportReportWebView(PreparedExportReport preparedExportReport)
			: base(preparedExportReport)
		{
			// Set up model listeners
			var pageCollection = preparedExportReport.GetAncestor<Document>().Pages;

			// Fires on changes to the page list, page titles, the visual lists of pages and visual
			// titles, all of which appear in the analysis content part.
			var pageCollectionTrigger = Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(pageCollection, DocumentNodeListBase<Page>.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(pageCollection, typeof(Page), propertyNames: new[] { Page.PropertyNames.Title }),
				Trigger.CreateSubTreeTrigger(pageCollection, typeof(VisualCollection), propertyNames: new[] { VisualCollection.PropertyNames.Items }),
				Trigger.CreateSubTreeTrigger(pageCollection, typeof(Visual), propertyNames: new[] { Visual.PropertyNames.Title }));

			// This handler resends only the analysis content part, not the whole settings bundle.
			this.EventManager.AddEventHandler(UpdatePageCollectionOverview, pageCollectionTrigger);

			// Fires when any node collection inside the report gains or loses items, or when a
			// section repeater reports an update.
			var reportContentTrigger = Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(preparedExportReport, typeof(PreparedExportReportNodeCollection), propertyNames: new[] { DocumentNodeListBase<PreparedExportReportBaseNode>.PropertyNames.Items }),
				Trigger.CreateSubTreeTrigger(preparedExportReport, typeof(PreparedExportReportSectionRepeaterBase), propertyNames: new[] { PreparedExportReportSectionRepeaterBase.PropertyNames.RepeaterUpdated }));
			this.EventManager.AddEventHandler(UpdateReportContent, reportContentTrigger);

			// Margin text or overridden style changes resend both the report content and the
			// margin decorations, without font lists.
			var pageMarginDecorationsTrigger = Trigger.CreateSubTreeTrigger(preparedExportReport, typeof(MarginTextDecorationArea), propertyNames: new[] { MarginTextDecorationArea.PropertyNames.Text, MarginTextDecorationArea.PropertyNames.OverriddenStyleProperties });
			this.EventManager.AddEventHandler(this.UpdatePageMarginTextDecorations, pageMarginDecorationsTrigger);

			// Issues are the only part registered through the thread-safe handler variant.
			this.EventManager.AddThreadSafeEventHandler(this.UpdateIssues, Trigger.CreatePropertyTrigger(this.Model, PreparedExportReport.PropertyNames.Issues));
		}

		/// <inheritdoc/>
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, PreparedExportReport snapshotNode)
		{
			// includeFonts is true only here, so the font lists go out in the initial script
			// alone; later full refreshes leave them out.
			var settings = CreateSettingsBundle(snapshotNode, true);
			scriptBuilder.AppendFormat("Elteno.Export.Prepared.Sidebar.update({0});", settings.ToJson());

			// Child repeater views exist only after ShowProperties has added one, so an open
			// section editor is rebuilt after the sidebar's own init.
			if (TryGetChildOfType(out PreparedExportReportFilterRepeaterWebView? filterRepeater))
			{
				scriptBuilder.Append(filterRepeater.GetInitializationScripts());
			}

			if (TryGetChildOfType(out PreparedExportReportBookmarkRepeaterWebView? bookmarkRepeater))
			{
				scriptBuilder.Append(bookmarkRepeater.GetInitializationScripts());
			}
		}

		/// <inheritdoc />
		protected override IReadResult InvokeReadImpl(string method, string args, PreparedExportReport snapshotNode, WebView<PreparedExportReport>.ReadContext readContext)
		{
			// Ordinal, case-sensitive match; any other read method goes to the base class.
			if ("getSettings".Equals(method, StringComparison.Ordinal))
			{
				return CreateSettingsBundle(snapshotNode).AsReadResult();
			}

			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		/// <inheritdoc />
		protected override void OnUpdateRequired(bool isStreaming)
		{
			// Full refresh from the current model, without font lists.
			var settings = CreateSettingsBundle(this.Model);
			this.Update("Elteno.Export.Prepared.Sidebar.update({0});", settings.ToJson());
		}

		/// <inheritdoc />
		protected override void InvokeModifyImpl(string method, string args)
		{
			// Unknown method names fall through and do nothing.
			switch (method)
			{
				case "removeNode":
					this.RemoveNode(args);
					break;
				case "removeNodes":
					this.RemoveNodes(args);
					break;
				case "updateExportSettings":
					this.UpdateExportSettings(args);
					break;
				// The expand cases resend the analysis content themselves because expansion state
				// is not in the model and no trigger reacts to it.
				case "toggleExpand":
					this.ToggleExpand(args);
					this.UpdatePageCollectionOverview();
					break;
				case "expand":
					this.ToggleExpand(args, true);
					this.UpdatePageCollectionOverview();
					break;
				case "collapse":
					this.ToggleExpand(args, false);
					this.UpdatePageCollectionOverview();
					break;
				case "moveNodes":
					this.MoveNodes(args);
					break;
				case "moveNodesDown":
					this.MoveNodesDown(args);
					break;
				case "moveNodesUp":
					this.MoveNodesUp(args);
					break;
				case "addNodes":
					this.AddNodes(args);
					break;
				case "addPage":
					this.AddPage(args);
					break;
				case "addVisual":
					this.AddVisual(args);
					break;
				case "addBookmarkSection":
					this.AddSection(args, SectionType.Bookmark);
					break;
				case "addFilterSection":
					this.AddSection(args, SectionType.Filter);
					break;
				case "showProperties":
					// A missing nodeId does nothing; page nodes and other node kinds are ignored,
					// and section properties open without a transaction handler.
					if (JsonBundle.Deserialize(args).TryGetGuid("nodeId", out var nodeId))
					{
						switch (this.Model.GetReportTreeNode(nodeId))
						{
							case PreparedExportReportVisualNode visualNode:
								this.ShowVisualProperties(visualNode);
								break;
							case PreparedExportReportSectionNode sectionNode:
								this.ShowProperties(sectionNode, null);
								break;
						}
					}
					break;
				case "updateVisualProperties":
					this.UpdateVisualProperties(args);
					break;
				case "setMarginTextDecorationArea":
					{
						var areaArgs = JsonBundle.Deserialize(args);
						// An areaName that resolves to None, which is also the default passed
						// here, ends the call before BeginEdit is raised.
						var areaName = areaArgs.GetEnumValue("areaName", MarginTextDecorationPosition.None);
						if (areaName == MarginTextDecorationPosition.None)
						{
							return;
						}

						this.RaiseBeginEdit();
						var area = this.Model.PageMarginTextDecorations.GetArea(areaName);
						// GetArea can return null, in which case no values are set.
						area?.SetValues(areaArgs);
					}
					break;
				case "setMultipleMarginTextDecorationAreas":
					{
						var areasArgs = JsonBundle.Deserialize(args);
						// BeginEdit is raised once before the loop, even when every entry is then
						// skipped.
						this.RaiseBeginEdit();
						foreach (var areaArgsBundle in areasArgs.GetBundles("areas"))
						{
							var areaName = areaArgsBundle.GetEnumValue("areaName", MarginTextDecorationPosition.None);
							if (areaName == MarginTextDecorationPosition.None)
							{
								continue;
							}

							var area = this.Model.PageMarginTextDecorations.GetArea(areaName);
							if (area != null)
							{
								// Only the overridden style JSON is written, read from the key
								// "overrideStyleProperties".
								area.OverriddenStylePropertiesJson = areaArgsBundle.GetBundle("overrideStyleProperties").ToJson();
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Returns null for a null page or when the document has at most one filtering scheme.
		/// Otherwise the page-limiting label is followed by the page's scheme name, or the None
		/// label; for schemes A and B with the page on B, the result is the label plus "B".
		/// </summary>
		private static string? GetDataLimitingDescription(Page? page)
		{
			if (page is null)
			{
				return null;
			}

			var document = page.GetAncestor<Document>();
			var filteringSchemes = document.Data.Filterings;
			if (filteringSchemes.Count <= 1)
			{
				//No need to show information when there is only one filtering scheme.
				return null;
			}

			string currentFilteringScheme = page.FilterPanel.FilteringSchemeReference?.FilteringSelectionReference.Name ?? NoneString;

			return WebControlResources.PreparedExportReport_PageDataLimiting + currentFilteringScheme;
		}

		/// <summary>
		/// The tooltip overloads share one form: the title, a hidden suffix for pages, then a CRLF
		/// and the data-limiting text when there is any.
		/// </summary>
		private static string GetTooltip(Visual visual)
		{
			var dataLimitingDescription = GetDataLimitingDescription(visual);

			if (string.IsNullOrEmpty(dataLimitingDescription))
			{
				return visual.Title;
			}

			return visual.Title + "\r\n" + dataLimitingDescription;
		}

		private static string GetTooltip(PreparedExportReportVisualNode node)
		{
			// The title comes from the node while the description comes from its VisualReference;
			// a null reference gives the title alone.
			var dataLimitingDescription = GetDataLimitingDescription(node.VisualReference);

			if (string.IsNullOrEmpty(dataLimitingDescription))
			{
				return node.Title;
			}

			return node.Title + "\r\n" + dataLimitingDescription;
		}

		/// <summary>
		/// A hidden page titled "Sales" with one filtering scheme yields "Sales (" + hidden label +
		/// ")".
		/// </summary>
		private static string GetTooltip(Page page)
		{
			var dataLimitingDescription = GetDataLimitingDescription(page);

			if (string.IsNullOrEmpty(dataLimitingDescription))
			{
				return page.Title + HiddenPageInfo(page);
			}

			return page.Title + HiddenPageInfo(page) + "\r\n" + dataLimitingDescription;
		}

		private static string GetTooltip(PreparedExportReportPageNode node)
		{
			var dataLimitingDescription = GetDataLimitingDescription(node.PageReference);

			if (string.IsNullOrEmpty(dataLimitingDescription))
			{
				return node.Title + HiddenPageInfo(node.PageReference);
			}

			return node.Title + HiddenPageInfo(node.PageReference) + "\r\n" + dataLimitingDescription;
		}

		/// <summary>
		/// Returns an empty string for null or visible pages, so the suffix only marks hidden ones.
		/// </summary>
		private static string HiddenPageInfo(Page? page)
		{
			if (page is not null && !page.Visible)
			{
				return " (" + WebControlResources.TabControlPageHidden + ")";
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns null unless the visual is a Visualization and the document has at least two
		/// filtering schemes. Above that threshold it never returns null: an empty list gives the
		/// no-limiting text, so visual tooltips always gain a second line.
		/// </summary>
		private static string? GetDataLimitingDescription(Visual? visual)
		{
			if (visual is null)
			{
				return null;
			}

			var visualization = visual.As<Visualization>();
			if (visualization is null)
			{
				return null;
			}

			var document = visualization.GetAncestor<Document>();
			var filteringSchemes = document.Data.Filterings;
			if (filteringSchemes.Count <= 1)
			{
				//No need to show information when there is only one filtering scheme.
				return null;
			}

			var dataLimitingModel = visualization.Data;
			var list = new List<string>();

			// With active filtering on, the enclosing page's current scheme is named first.
			if (dataLimitingModel.UseActiveFiltering)
			{
				var page = visual.GetAncestor<Page>();
				var currentFilteringScheme = page.FilterPanel.FilteringSchemeReference?.FilteringSelectionReference.Name ?? NoneString;
				list.Add(WebControlResources.PreparedExportReport_VisualDataLimitingCurrentFilteringScheme.FormatInvariant(currentFilteringScheme));
			}

			// Each document filtering that limits this visualization adds its name; with active
			// filtering off and limits A and C, the result is the description label plus "A\r\nC".
			foreach (var filter in document.Data.Filterings.Where(f => ((IDataLimitingModel)dataLimitingModel).IsLimitedBy(f)))
			{
				list.Add(filter.Name);
			}

			if (list.Count == 0)
			{
				return WebControlResources.PreparedExportReport_VisualNoDataLimiting;
			}

			return WebControlResources.PreparedExportReport_VisualDataLimitingDescription + string.Join("\r\n", list);
		}

		/// <summary>
		/// Flattens the report tree depth-first, adding each node before its children, so list
		/// order matches tree order. depth and parentId let the client rebuild the nesting.
		/// </summary>
		private static void AddReportContentBundles(PreparedExportReportNodeCollection reportTreeNodes, ICollection<JsonBundle> pageBundles, int depth)
		{
			Guid parentId = Guid.Empty;
			// Root-level nodes get Guid.Empty; deeper collections take the id of their enclosing
			// section node.
			if (depth > 0)
			{
				parentId = reportTreeNodes.GetAncestor<PreparedExportReportSectionNode>().DocumentNodeId;
			}

			foreach (var node in reportTreeNodes)
			{
				// For a root of [Page P, Section S [Visual V]], the entries are P (depth 0), S
				// (depth 0) and V (depth 1, parentId S). Sections use a fixed header title rather
				// than their own title.
				var pageBundle = new JsonBundle
				{
					{ "id", node.DocumentNodeId },
					{ "title", node is PreparedExportReportSectionNode ? WebControlResources.PreparedExportRepeaterHeader : node.Title },
					{ "isSection", node is PreparedExportReportSectionNode },
					{ "showPropertiesButton", node.HasEditableProperties },
					{ "icon", node.GetNodeIcon() },
					{ "depth", depth },
					{ "parentId", parentId }
				};

				pageBundles.Add(pageBundle);

				// Nodes of any other type keep the common fields but get no type field.
				switch (node)
				{
					case PreparedExportReportSectionNode sectionNode:
						pageBundle["type"] = "section";
						pageBundle["description"] = sectionNode.Description;
						AddReportContentBundles(sectionNode.PreparedExportReportNodes, pageBundles, depth + 1);
						break;
					case PreparedExportReportVisualNode visualNode:
						pageBundle["type"] = "visual";
						pageBundle["tooltip"] = GetTooltip(visualNode);
						break;
					case PreparedExportReportPageNode pageNode:
						pageBundle["type"] = "page";
						pageBundle["tooltip"] = GetTooltip(pageNode);
						// visible is null when the page node no longer references a page.
						pageBundle["visible"] = pageNode.PageReference?.Visible;
						break;
				}
			}
		}

		/// <summary>
		/// Groups issues first by category and then by source, giving a map from category name to
		/// source to description array. For example, two issues of category X from source "Pie"
		/// give {"X": {"Pie": [d1, d2]}}; no issues give an empty bundle.
		/// </summary>
		private static JsonBundle CreateIssuesBundle(PreparedExportReport preparedExportReport)
		{
			var issuesBundle = new JsonBundle();

			foreach (var issuesByCategory in preparedExportReport.Issues.GroupBy(issue => issue.Category))
			{
				var issuesBySourceBundle = new JsonBundle();
				foreach (var issuesBySource in issuesByCategory.GroupBy(issue => issue.Source))
				{
					issuesBySourceBundle.Add(issuesBySource.Key, issuesBySource.Select(issue => issue.Description).ToArray());
				}

				issuesBundle[issuesByCategory.Key.ToString()] = issuesBySourceBundle;
			}

			return issuesBundle;
		}

		/// <summary>
		/// Despite the key "pages", the list holds every report node, including sections and
		/// visuals, in tree order.
		/// </summary>
		private static JsonBundle CreateReportContentBundle(PreparedExportReport preparedExportReport)
		{
			var bundle = new JsonBundle();

			var pages = new List<JsonBundle>();
			AddReportContentBundles(preparedExportReport.Nodes, pages, 0);

			bundle["pages"] = pages;

			return bundle;
		}

		/// <summary>
		/// Lists each document page in order, with its expansion flag from this view and its
		/// visuals.
		/// </summary>
		private JsonBundle CreateAnalysisContentBundle(PreparedExportReport preparedExportReport)
		{
			var document = preparedExportReport.GetAncestor<Document>();
			var bundle = new JsonBundle();

			var pageBundles = new List<JsonBundle>();
			foreach (var page in document.Pages)
			{
				var pageBundle = new JsonBundle
				{
					{ "id", page.DocumentNodeId },
					{ "title", page.Title },
					{ "expanded", expandedPages.Contains(page.Id) },
					{ "visible", page.Visible },
					{ "tooltip", GetTooltip(page) },
				};

				var visualBundles = new List<JsonBundle>();
				foreach (var visual in page.Visuals)
				{
					// visualId carries the DocumentNodeId of the panel holding the visual;
					// AddVisual and AddNodes match incoming ids against VisualPanels the same way.
					var panel = page.FindPanelWithContent(visual);
					var visualBundle = new JsonBundle
					{
						{ "title", visual.Title },
						{ "visualId", panel.DocumentNodeId },
						{ "icon", PreparedExportReportVisualNode.GetIconForVisual(visual) },
						{ "tooltip", GetTooltip(visual) }
					};
					visualBundles.Add(visualBundle);
				}

				pageBundle["visuals"] = visualBundles;
				pageBundles.Add(pageBundle);
			}

			bundle["pages"] = pageBundles.ToArray();
			return bundle;
		}

		/// <summary>
		/// One entry per area keyed by its enum name, plus the predefined texts; font lists are
		/// added only when a document is passed.
		/// </summary>
		private static JsonBundle CreatePageMarginDecorationsBundle(Document? document, PageMarginTextDecorations decorations)
		{
			var decorationBundle = new JsonBundle();

			var areas = new JsonBundle();
			decorationBundle.Add("areas", areas);

			foreach (var keyvaluePair in decorations.GetAreas())
			{
				areas.Add(keyvaluePair.Key.ToString(), keyvaluePair.Value.CreateSettingsBundle(keyvaluePair.Key));
			}

			decorationBundle["predefinedTexts"] = MarginTextDecorationArea.GetPredefinedTexts();

			if (document is not null)
			{
				// availableFontFamilies feeds fontList while fontFamilies feeds preferredFontList.
				var (fontFamilies, customFontFamilies, availableFontFamilies, missingFontFamilies, missingFontReplacementFamilies) = StylingEditorWebControl.GetFontFamilyNames(document);
				decorationBundle["fontList"] = availableFontFamilies;
				decorationBundle["preferredFontList"] = fontFamilies;
				decorationBundle["customFontList"] = customFontFamilies;
				decorationBundle["missingFontList"] = missingFontFamilies;
				decorationBundle["missingFontReplacements"] = missingFontReplacementFamilies;
			}

			return decorationBundle;
		}

		/// <summary>
		/// Builds an ExportSettings from the report so its ToBundle serialization can be reused;
		/// the 1000x600 size and the two default visualization settings do not come from the
		/// report. Any annotation value other than Hidden counts as shown, and the three-state
		/// value is also passed.
		/// </summary>
		private static JsonBundle CreateExportSettings(PreparedExportReport preparedExportReport)
		{
			var exportSettings = new ExportSettings(
			preparedExportReport.Paper,
			preparedExportReport.IsLandscape,
			preparedExportReport.VisualizationAreaScale,
			preparedExportReport.VisualizationAreaAspectRatio,
			new System.Drawing.Size(1000, 600),
			VisualizationExportSettings.CreateDefault(),
			VisualizationExportSettings.CreateDefault())
			.WithProportions(preparedExportReport.Proportion)
			.WithMargin(preparedExportReport.SheetMargin)
			.WithRasterQuality(preparedExportReport.RasterQuality)
			.WithShowAnnotations(preparedExportReport.ShowAnnotations != Visibility.Hidden)
			.WithShowAnnotationsThreeState(preparedExportReport.ShowAnnotations)
			.WithResetMarking(preparedExportReport.ResetMarking)
			.WithResetFiltering(preparedExportReport.ResetFiltering);

			var settingsBundle = exportSettings.ToBundle();
			// Adds the selectable options beside the current values.
			ExportPreview.AppendAvailableOptionsToBundle(settingsBundle);

			return settingsBundle;
		}

		private static PreparedExportReport.DropPosition GetDropPosition(string? value)
		{
			// Parsing ignores case; a missing or unknown value falls back to NotSet.
			if (Enum.TryParse<PreparedExportReport.DropPosition>(value, true, out var dropPosition))
			{
				return dropPosition;
			}

			return PreparedExportReport.DropPosition.NotSet;
		}

		/// <summary>
		/// Partial update: the payload carries only the analysisContent part.
		/// </summary>
		private void UpdatePageCollectionOverview()
		{
			var bundle = new JsonBundle
			{
				{
					"preparedExportReport", new JsonBundle
					{
						{ "analysisContent", this.CreateAnalysisContentBundle(this.Model) }
					}
				}
			};


			this.Update("Elteno.Export.Prepared.Sidebar.update({0});", bundle.ToJson());
		}

		private void UpdateReportContent()
		{
			var bundle = new JsonBundle
			{
				{
					"preparedExportReport", new JsonBundle
					{
						{ "reportContent", CreateReportContentBundle(this.Model) }
					}
				}
			};


			this.Update("Elteno.Export.Prepared.Sidebar.update({0});", bundle.ToJson());
		}

		private void UpdateIssues()
		{
			var bundle = new JsonBundle
			{
				{
					"preparedExportReport", new JsonBundle
					{
						{ "issues", CreateIssuesBundle(this.Model) }
					}
				}
			};

			this.Update("Elteno.Export.Prepared.Sidebar.update({0});", bundle.ToJson());
		}

		/// <summary>
		/// Passing a null document leaves the font lists out of this update.
		/// </summary>
		private void UpdatePageMarginTextDecorations()
		{
			var bundle = new JsonBundle
			{
				{
					"preparedExportReport", new JsonBundle
					{
						{ "reportContent", CreateReportContentBundle(this.Model) },
						{ "pageMarginDecorations", CreatePageMarginDecorationsBundle(null, this.Model.PageMarginTextDecorations) }
					}
				}
			};

			this.Update("Elteno.Export.Prepared.Sidebar.update({0});", bundle.ToJson());
		}

		/// <summary>
		/// The signature matches EventHandler so it can subscribe to a child view's BeginEdit and
		/// re-raise it with the child as sender; direct calls use this view as sender.
		/// </summary>
		private void RaiseBeginEdit(object? sender = null, EventArgs? eventArgs = null)
		{
			this.BeginEdit?.Invoke(sender ?? this, eventArgs ?? EventArgs.Empty);
		}

		/// <summary>
		/// Wraps all six parts under "preparedExportReport", the same key the partial updates use.
		/// </summary>
		private JsonBundle CreateSettingsBundle(PreparedExportReport preparedExportReport, bool includeFonts = false)
		{
			var exportBundle = new JsonBundle
			{
				{ "viewId", this.Id },
				{ "analysisContent", this.CreateAnalysisContentBundle(preparedExportReport) },
				{ "reportContent", CreateReportContentBundle(preparedExportReport) },
				{ "pageMarginDecorations", CreatePageMarginDecorationsBundle(includeFonts ? preparedExportReport.GetAncestor<Document?>() : null, preparedExportReport.PageMarginTextDecorations) },
				{ "exportSettings", CreateExportSettings(preparedExportReport) },
				{ "issues", CreateIssuesBundle(preparedExportReport) }
			};

			return new JsonBundle
			{
				{ "preparedExportReport", exportBundle }
			};
		}

		/// <summary>
		/// Guid.Parse throws FormatException on a malformed id before any node is moved.
		/// </summary>
		private void MoveNodesIntoNode(string[] items, Guid destId, PreparedExportReport.DropPosition dropPos)
		{
			List<Guid> guids = [];
			foreach (var id in items)
			{
				guids.Add(Guid.Parse(id));
			}

			this.Model.MoveNodes(guids, destId, dropPos);
		}

		private void RemoveNode(string args)
		{
			// The TryGetGuid result is ignored; if no report node matches, the method returns
			// without raising BeginEdit.
			JsonBundle.Deserialize(args).TryGetGuid("nodeId", out var nodeId);

			var node = this.Model.GetReportTreeNode(nodeId);
			if (node is null)
			{
				return;
			}

			var parent = node.GetAncestor<PreparedExportReportNodeCollection>();

			// Sheet nodes are removed from their own parent collection directly.
			if (node is PreparedExportReportSheetNode sheetNode)
			{
				this.RaiseBeginEdit();
				parent.Remove(sheetNode);
			}
			else if (node is PreparedExportReportSectionNode sectionNodeToRemove)
			{
				// Section node; move all child items to the same level before removing...
				this.RaiseBeginEdit();

				// A section's children are moved After the section and the section is then removed
				// in one transaction. For example, [S [A, B], C] becomes [A, B, C].
				List<string> items = [];
				foreach (var node2 in sectionNodeToRemove.PreparedExportReportNodes)
				{
					items.Add(node2.DocumentNodeId.ToString());
				}

				var destId = sectionNodeToRemove.DocumentNodeId;
				this.Model.Transactions.ExecuteTransaction(() =>
				{
					this.MoveNodesIntoNode([.. items], destId, PreparedExportReport.DropPosition.After);
					parent.Remove(sectionNodeToRemove);
				});
			}
		}

		private void RemoveNodes(string args)
		{
			var bundle = JsonBundle.Deserialize(args);

			// A missing items array does nothing.
			var items = bundle.GetStringArray("items", true);

			if (items is null)
			{
				return;
			}

			// Every id is parsed before BeginEdit, so a malformed id throws before an edit starts.
			List<Guid> removableNodeIds = [];
			foreach (var id in items)
			{
				removableNodeIds.Add(Guid.Parse(id));
			}

			this.RaiseBeginEdit();

			this.Model.Transactions.ExecuteTransaction(() => this.Model.RemoveNodes(removableNodeIds));
		}

		/// <summary>
		/// All values are applied in one transaction. The DPI maps back to a raster quality, and
		/// ShowAnnotations true becomes Inherit and false becomes Hidden, the reverse of
		/// CreateExportSettings.
		/// </summary>
		private void UpdateExportSettings(string args)
		{
			this.RaiseBeginEdit();

			var exportSettings = new ExportSettings(JsonBundle.Deserialize(args));

			this.Model.Transactions.ExecuteTransaction(() =>
			{
				this.Model.Paper = exportSettings.Paper;
				this.Model.IsLandscape = exportSettings.UseLandscapeOrientation;
				this.Model.Proportion = exportSettings.Proportions;
				this.Model.VisualizationAreaAspectRatio = exportSettings.VisualizationAreaAspectRatio;
				this.Model.VisualizationAreaScale = exportSettings.VisualizationAreaScale;
				this.Model.RasterQuality = ExportSettings.GetRasterQuality(exportSettings.RasterDpi);
				this.Model.SheetMargin = exportSettings.Margin;
				this.Model.ShowAnnotations = exportSettings.ShowAnnotations ? Visibility.Inherit : Visibility.Hidden;
				this.Model.ResetMarking = exportSettings.ResetMarking;
				this.Model.ResetFiltering = exportSettings.ResetFiltering;
			});

		}

		private void UpdateVisualProperties(string args)
		{
			// Expects the same shape ShowVisualProperties sends: settings holding nodeId and
			// activeVisualization.
			var settingsBundle = JsonBundle.Deserialize(args).GetBundle("settings");
			if (!settingsBundle.TryGetGuid("nodeId", out var nodeId))
			{
				return;
			}

			var visualExportBundle = settingsBundle.GetBundle("activeVisualization");

			// If the node is not a visual node or the bundle is absent, it returns before
			// BeginEdit.
			if (this.Model.GetReportTreeNode(nodeId) is not PreparedExportReportVisualNode visual || visualExportBundle is null)
			{
				return;
			}

			this.RaiseBeginEdit();

			visual.ExportSettings = new VisualizationExportSettings(visualExportBundle);
		}

		/// <summary>
		/// Existing child views are disposed first, so at most one repeater editor is open. A
		/// section with any other repeater type ends with no editor.
		/// </summary>
		private void ShowProperties(PreparedExportReportSectionNode sectionNode, IdempotentAggregatedTransactionHandler? transactionHandler)
		{
			this.DisposeChildren();
			if (sectionNode.ReportRepeater is PreparedExportReportSectionBookmarkRepeater sectionBookmarkRepeater)
			{
				var bookmarkWebView = new PreparedExportReportBookmarkRepeaterWebView(sectionBookmarkRepeater, transactionHandler);

				// The child's edits surface as this view's BeginEdit.
				bookmarkWebView.BeginEdit += this.RaiseBeginEdit;
				this.AddChild(bookmarkWebView);
				this.UpdateWithoutExchangingSnapshot(bookmarkWebView.GetInitScript(sectionBookmarkRepeater));
			}
			else if (sectionNode.ReportRepeater is PreparedExportReportSectionFilterRepeater sectionFilterRepeater)
			{
				var filterWebView = new PreparedExportReportFilterRepeaterWebView(sectionFilterRepeater, transactionHandler);
				filterWebView.BeginEdit += this.RaiseBeginEdit;
				this.AddChild(filterWebView);
				this.UpdateWithoutExchangingSnapshot(filterWebView.GetInitScript(sectionFilterRepeater));
			}
		}

		/// <summary>
		/// Does nothing when the node has lost its visual.
		/// </summary>
		private void ShowVisualProperties(PreparedExportReportVisualNode node)
		{
			var visual = node.VisualReference;
			if (visual is null)
			{
				return;
			}

			var settingsBundle = new JsonBundle();
			settingsBundle["nodeId"] = node.DocumentNodeId;
			var exportContext = visual.InternalContent.GetExportContext();
			// Trellis support picks the unfold label, and table plots get the frozen-columns label
			// instead of the row-headers one.
			var unfoldText = exportContext.SupportsTrellis
				? WebControlResources.ExportPreviewUnfoldOptionExportTrellis
				: WebControlResources.ExportPreviewUnfoldOptionExportEntireTable;

			var exportSettingsBundle = node.ExportSettings.ToBundle();

			exportSettingsBundle["isTrellis"] = exportContext.SupportsTrellis;
			exportSettingsBundle["unfoldText"] = unfoldText;
			exportSettingsBundle["repeatRowHeadersText"] = visual.InternalContent is TablePlotBase
				? WebControlResources.ExportPreviewUnfoldOptionRepeatFrozenColumns
				: WebControlResources.ExportPreviewUnfoldOptionRepeatRowHeaders;

			settingsBundle["activeVisualization"] = exportSettingsBundle;

			// The popout script is built with invariant formatting and carries this view's id.
			this.UpdateWithoutExchangingSnapshot(FormattableString.Invariant($"Elteno.Export.Prepared.Sidebar.showVisualPropertiesPopout('{this.Id}', {JsonSerializer.Serialize(settingsBundle)});"));
		}

		private void AddSection(string args, SectionType sectionType)
		{
			var bundle = JsonBundle.Deserialize(args);

			// items may be null, in which case the new section stays empty at the top of the root.
			var items = bundle.GetStringArray("items", true);
			this.DisposeChildren();

			this.RaiseBeginEdit();

			// Introduce transaction to be able to update nodes, expand, ...
			var transactionHandler = new IdempotentAggregatedTransactionHandler(this.Model);
			// The handler is begun before the transaction and passed to ShowProperties, or
			// disposed below if no section was made.
			transactionHandler.Begin();

			PreparedExportReportSectionNode? sectionNode = null;

			this.Model.Transactions.ExecuteTransaction(() =>
			{
				switch (sectionType)
				{
					case SectionType.Filter:
						sectionNode = new PreparedExportReportSectionNode(new PreparedExportReportSectionFilterRepeater());
						break;
					case SectionType.Bookmark:
						sectionNode = new PreparedExportReportSectionNode(new PreparedExportReportSectionBookmarkRepeater());
						break;
					default:
						// This return leaves only the lambda; sectionNode stays null, and the
						// handler is disposed after the transaction.
						return;
				}

				var newGuid = sectionNode.DocumentNodeId;

				this.Model.Nodes.Insert(0, sectionNode);

				if (items is not null && items.Length > 0)
				{
					// place the new section before the first item
					var destId = Guid.Parse(items[0]);
					// For items [X, Y], the section first goes before X in X's collection, then X
					// and Y move into it as its first children.
					this.Model.MoveNodes([newGuid], destId, PreparedExportReport.DropPosition.Before);

					// and then move all the items into the new container
					this.MoveNodesIntoNode(items, newGuid, PreparedExportReport.DropPosition.First);
				}

				// AutoConfigure runs last, inside the same transaction, after any items have been
				// moved in.
				sectionNode.AutoConfigure();
			});

			if (sectionNode != null)
			{
				this.ShowProperties(sectionNode, transactionHandler);
			}
			else
			{
				transactionHandler.Dispose();
			}
		}

		/// <summary>
		/// The visualId is a panel id from the analysis content; if several panels match, the last
		/// one found wins.
		/// </summary>
		private void AddVisual(string args)
		{
			var bundle = JsonBundle.Deserialize(args);

			bundle.TryGetGuid("visualId", out var visualId);
			bundle.TryGetGuid("destId", out var destId);
			var dropPos = GetDropPosition(bundle.GetString("dropPos"));

			Visual? visual = null;
			foreach (var page in this.Model.GetAncestor<Document>().Pages)
			{
				foreach (var vp in page.VisualPanels)
				{
					if (vp.DocumentNodeId == visualId)
					{
						visual = vp.Visual;
					}
				}
			}

			// An unknown panel id returns before BeginEdit.
			if (visual is null)
			{
				return;
			}

			this.RaiseBeginEdit();
			this.Model.Transactions.ExecuteTransaction(() =>
			{
				// The node is appended to the root, read back at the last index, then moved to the
				// drop target.
				this.Model.Nodes.Insert(this.Model.Nodes.Count, new PreparedExportReportVisualNode(visual));

				var newGuid = this.Model.Nodes[this.Model.Nodes.Count - 1].DocumentNodeId;

				this.Model.MoveNodes([newGuid], destId, dropPos);
			});
		}

		private void AddPage(string args)
		{
			var bundle = JsonBundle.Deserialize(args);

			bundle.TryGetGuid("pageId", out var pageId);
			bundle.TryGetGuid("destId", out var destId);
			var dropPos = bundle.GetString("dropPos");

			// Pages are matched by DocumentNodeId; an unknown id returns before BeginEdit.
			Page? page = this.Model.GetAncestor<Document>().Pages.FirstOrDefault(pg => pg.DocumentNodeId == pageId);
			if (page is null)
			{
				return;
			}

			this.RaiseBeginEdit();
			this.Model.Transactions.ExecuteTransaction(() =>
			{
				var node = new PreparedExportReportPageNode(page);

				// Inserted before the last root node, or at 0 when the root is empty, then moved
				// to the target.
				this.Model.Nodes.Insert(Math.Max(0, this.Model.Nodes.Count - 1), node);
				this.Model.MoveNodes([node.DocumentNodeId], destId, GetDropPosition(dropPos));
			});
		}

		/// <summary>
		/// Each id is tried first as a page and then as a visual panel; ids matching neither are
		/// dropped. A malformed id throws before BeginEdit.
		/// </summary>
		private void AddNodes(string args)
		{
			var bundle = JsonBundle.Deserialize(args);

			bundle.TryGetGuid("destId", out var destId);

			List<PreparedExportReportBaseNode> nodeList = [];
			var items = bundle.GetStringArray("items", true);
			if (items is null)
			{
				return;
			}

			var dropPos = GetDropPosition(bundle.GetString("dropPos"));


			foreach (var itemId in items)
			{
				var id = Guid.Parse(itemId);
				Page? page = this.Model.GetAncestor<Document>().Pages.FirstOrDefault(pg => pg.DocumentNodeId == id);
				if (page is not null)
				{
					nodeList.Add(new PreparedExportReportPageNode(page));
				}
				else
				{
					Visual? visual = null;
					foreach (var pg in this.Model.GetAncestor<Document>().Pages)
					{
						foreach (var vp in pg.VisualPanels)
						{
							if (vp.DocumentNodeId == id)
							{
								visual = vp.Visual;
							}
						}
					}

					if (visual is not null)
					{
						nodeList.Add(new PreparedExportReportVisualNode(visual));
					}
				}
			}

			this.RaiseBeginEdit();
			this.Model.Transactions.ExecuteTransaction(() =>
			{
				// All new nodes are inserted together at Count-1 (0 when empty) and moved as one
				// group.
				this.Model.Nodes.InsertRange(Math.Max(0, this.Model.Nodes.Count - 1), nodeList);
				var guids = nodeList.Select(n => n.DocumentNodeId).ToList();
				this.Model.MoveNodes(guids, destId, dropPos);
			});
		}

		private void MoveNodes(string args)
		{
			var bundle = JsonBundle.Deserialize(args);

			bundle.TryGetGuid("destId", out var destId);
			var items = bundle.GetStringArray("items", true);
			// The drop position is parsed even when items is null.
			var dropPos = GetDropPosition(bundle.GetString("dropPos"));

			if (items is null)
			{
				return;
			}

			this.RaiseBeginEdit();

			try
			{
				// BeginEdit has already been raised when an InvalidOperationException is swallowed
				// here.
				this.Model.Transactions.ExecuteTransaction(() => this.MoveNodesIntoNode(items, destId, dropPos));
			}
			catch (InvalidOperationException)
			{
				//One of the guids is no longer valid because it has been removed.
			}
		}

		/// <summary>
		/// Finds the first selected node in tree order. If its previous sibling is a section, the
		/// selection becomes that section's last children; if the sibling is another node, the
		/// selection goes before it. If the node is first in its collection, the selection moves
		/// before the enclosing section. For [A, S [B], C], selecting C puts it last in S, and
		/// selecting B puts it before S.
		/// </summary>
		private void MoveNodesUp(string args)
		{
			var bundle = JsonBundle.Deserialize(args);
			var items = bundle.GetStringArray("items", true);
			if (items is null || items.Length == 0)
			{
				return;
			}

			var itemGuids = items.Select(Guid.Parse).ToList();

			// Skipping the first entry drops the report root. If no selected id appears,
			// FirstOrDefault yields Guid.Empty and a null node ends the method.
			var flatList = this.Model.GetFlatList().Skip(1); // skip root
			var firstVisible = flatList.FirstOrDefault(id => itemGuids.Contains(id));

			var node = this.Model.GetReportTreeNode(firstVisible);
			if (node is null)
			{
				return;
			}

			var parent = node.GetAncestor<PreparedExportReportNodeCollection>();

			var nodeIndex = parent.IndexOf(node);
			if (nodeIndex > 0)
			{
				this.RaiseBeginEdit();
				var dest = parent[nodeIndex - 1];
				if (dest is PreparedExportReportSectionNode)
				{
					this.Model.Transactions.ExecuteTransaction(() => this.Model.MoveNodes(itemGuids, dest.DocumentNodeId, PreparedExportReport.DropPosition.Last));
				}
				else
				{
					this.Model.Transactions.ExecuteTransaction(() => this.Model.MoveNodes(itemGuids, dest.DocumentNodeId, PreparedExportReport.DropPosition.Before));
				}
			}
			else
			{
				// At the top of the root there is no enclosing section, so nothing moves and
				// BeginEdit is not raised.
				var grandparent = node.GetAncestor<PreparedExportReportSectionNode>();
				if (grandparent is not null)
				{
					this.RaiseBeginEdit();
					this.Model.Transactions.ExecuteTransaction(() => this.Model.MoveNodes(itemGuids, grandparent.DocumentNodeId, PreparedExportReport.DropPosition.Before));
				}
			}
		}

		/// <summary>
		/// Mirrors MoveNodesUp from the last selected node in tree order. A following section takes
		/// the selection as its first children, while a following node gets the selection after it,
		/// and a node last in its collection moves after its enclosing section.
		/// </summary>
		private void MoveNodesDown(string args)
		{
			var bundle = JsonBundle.Deserialize(args);
			var items = bundle.GetStringArray("items", true);
			if (items is null || items.Length == 0)
			{
				return;
			}

			var itemGuids = items.Select(Guid.Parse).ToList();

			// Reversing the flat list makes FirstOrDefault find the last selected id; unlike
			// MoveNodesUp, the root is not skipped.
			var flatList = this.Model.GetFlatList().Reverse();
			var lastVisible = flatList.FirstOrDefault(id => itemGuids.Contains(id));

			var node = this.Model.GetReportTreeNode(lastVisible);
			if (node is null)
			{
				return;
			}

			var parent = node.GetAncestor<PreparedExportReportNodeCollection>();

			var nodeIndex = parent.IndexOf(node);
			if (nodeIndex < parent.Count - 1)
			{
				this.RaiseBeginEdit();
				var dest = parent[nodeIndex + 1];
				if (dest is PreparedExportReportSectionNode)
				{
					this.Model.Transactions.ExecuteTransaction(() => this.Model.MoveNodes(itemGuids, dest.DocumentNodeId, PreparedExportReport.DropPosition.First));
				}
				else
				{
					this.Model.Transactions.ExecuteTransaction(() => this.Model.MoveNodes(itemGuids, dest.DocumentNodeId, PreparedExportReport.DropPosition.After));
				}
			}
			else
			{
				var grandparent = node.GetAncestor<PreparedExportReportSectionNode>();
				if (grandparent is not null)
				{
					this.RaiseBeginEdit();
					this.Model.Transactions.ExecuteTransaction(() => this.Model.MoveNodes(itemGuids, grandparent.DocumentNodeId, PreparedExportReport.DropPosition.After));
				}
			}
		}

		/// <summary>
		/// The pages hold DocumentNodeIds, but expansion is stored by Page.Id. Unparsable or
		/// unknown ids are skipped. A null expand flips each page, true adds it and false removes
		/// it.
		/// </summary>
		private void ToggleExpand(string args, bool? expand = null)
		{
			foreach (var pg in JsonBundle.Deserialize(args).GetStringArray("pages", true))
			{
				if (Guid.TryParse(pg, out var pageId))
				{
					var page = this.Model.GetAncestor<Document>().Pages.FirstOrDefault(pg => pg.DocumentNodeId == pageId);
					if (page is not null)
					{
						if (expand.HasValue)
						{
							if (expand.Value)
							{
								this.expandedPages.Add(page.Id);
							}
							else
							{
								this.expandedPages.Remove(page.Id);
							}
						}
						else if (this.expandedPages.Contains(page.Id))
						{
							this.expandedPages.Remove(page.Id);
						}
						else
						{
							this.expandedPages.Add(page.Id);
						}
					}
				}
			}
		}

		/// <summary>
		/// Selects which repeater AddSection puts in the new section node.
		/// </summary>
		private enum SectionType
		{
			Filter, Bookmark
		}
	}
}
