/*
 * Holds one prepared export report as a persisted document node: its undoable page settings, its
 * margin text decorations and a tree of report nodes in which sections can nest further nodes. Two
 * runtime properties follow ThemeName (the parsed style sheet and its text), and a third collects
 * issues from margin texts and top-level nodes whenever the triggers in IssuesChangedTrigger fire.
 * Tree methods find, extract, move and remove nodes by DocumentNodeId, walking depth first.
 * Exporting calls BuildResultCache first, which can reset filters and markings inside a transient
 * transaction, and then passes that cache to GetExportResultSheets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

#pragma warning disable 1591 // members internal

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	using Bookmark = Elteno.Dxp.Application.AnalyticItems.Bookmark;
	/// <summary>
	/// Stored state is written in GetObjectData and read back in the deserializing constructor, so
	/// a new stored property has to be added to both, under the same PropertyName.
	/// </summary>
	[Serializable]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	[PersistenceVersion(33, 0)]
	internal sealed class PreparedExportReport : DocumentNode
	{
		/// <summary>
		/// Holds only the top-level nodes; a section keeps its children in its own
		/// PreparedExportReportNodes collection, which is why the tree methods below recurse into
		/// each node.
		/// </summary>
		private readonly PreparedExportReportNodeCollection nodes;
		private readonly UndoableProperty<string> title;
		private readonly UndoableProperty<string> description;
		private readonly PageMarginTextDecorations pageMarginTextDecorations;
		private readonly UndoableProperty<PaperSize> paper;
		private readonly UndoableProperty<bool> isLandscape;
		private readonly UndoableProperty<float> visualizationAreaAspectRatio;
		private readonly UndoableProperty<float> visualizationAreaScale;
		private readonly UndoableProperty<SheetMargin> sheetMargin;
		private readonly UndoableProperty<RasterQuality> rasterQuality;
		private readonly UndoableProperty<string> themeName;
		private readonly UndoableProperty<bool> resetMarking;
		private readonly UndoableProperty<bool> resetFiltering;
		private readonly UndoableProperty<Visibility> showAnnotations;
		private readonly UndoableProperty<Proportions> proportion;

		/// <summary>
		/// Created, serialized and read back in the same way as the undoable properties around it,
		/// but typed as an UndoableViewProperty.
		/// </summary>
		private readonly UndoableViewProperty<Size> customSize;

		/// <summary>
		/// These runtime fields are not serialized; both constructors rebuild them through
		/// InitRuntimeProperties and they are recomputed from ThemeName.
		/// </summary>
		[NonSerialized] private readonly RuntimeProperty<StyleSheet> styleSheet;
		[NonSerialized] private readonly RuntimeProperty<string> styleSheetText;
		/// <summary>
		/// Static delegates shared by every instance; each one receives the node and casts it back
		/// to PreparedExportReport.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ThemeNameChangedTriggerDeclarer = ThemeNameChangedTrigger;
		private static readonly StatelessPropertyComputer<StyleSheet> StyleSheetComputer = ComputeStyleSheet;
		private static readonly StatelessPropertyComputer<string> StyleSheetTextComputer = ComputeStyleSheetText;

		/// <summary>
		/// Cached issues from margin texts and top-level nodes; the Issues getter adds live
		/// bookmark checks on top of this value.
		/// </summary>
		[NonSerialized] private readonly RuntimeProperty<ImmutableList<Issue>> issues;
		private static readonly StatelessDependencyDeclarer IssuesChangedTriggerDeclarer = IssuesChangedTrigger;
		private static readonly StatelessPropertyComputer<ImmutableList<Issue>> IssuesComputer = ComputeIssues;

		/// <summary>
		/// The title is stored as given and is not made unique here; Create and Duplicate run
		/// CreateUniqueName first. Defaults are A4 portrait, normal margins, good raster quality,
		/// no theme, both resets on, fit to sheet, and aspect ratio and scale of 1.
		/// </summary>
		public PreparedExportReport(string title)
		{
			CreateProperty(PropertyNames.Title, out this.title, title);
			CreateProperty(PropertyNames.Description, out description, string.Empty);
			CreateProperty(PropertyNames.SheetMargin, out sheetMargin, Export.SheetMargin.Normal);
			CreateProperty(PropertyNames.RasterQuality, out rasterQuality, Export.RasterQuality.Good);
			CreateProperty(PropertyNames.ThemeName, out themeName, (string) null);
			CreateReadOnlyProperty(PropertyNames.PageMarginTextDecorations, new PageMarginTextDecorations(), out pageMarginTextDecorations);

			CreateReadOnlyProperty(PrivatePropertyNames.Nodes, new PreparedExportReportNodeCollection(), out nodes);

			CreateProperty(PropertyNames.Paper, out paper, PaperSize.A4);
			CreateProperty(PropertyNames.IsLandscape, out isLandscape, false);
			CreateProperty(PropertyNames.ShowAnnotations, out showAnnotations, Visibility.Inherit);
			CreateProperty(PropertyNames.ResetMarking, out resetMarking, true);
			CreateProperty(PropertyNames.ResetFiltering, out resetFiltering, true);
			CreateProperty(PropertyNames.Proportion, out proportion, Proportions.FitToSheet);
			CreateProperty(PropertyNames.CustomSize, out customSize, Size.Empty);
			CreateProperty(PropertyNames.VisualizationAreaAspectRatio, out visualizationAreaAspectRatio, 1f);
			CreateProperty(PropertyNames.VisualizationAreaScale, out visualizationAreaScale, 1f);

			// Runtime properties are created after all stored properties, in the same way as in
			// the deserializing constructor.
			InitRuntimeProperties(out styleSheet, out styleSheetText, out issues);
		}

		/// <summary>Initializes a new instance of the <see cref="PreparedExportReport"/> class when deserializing.</summary>
		/// <param name="info">The serialization data.</param>
		/// <param name="context">The streaming context.</param>
		public PreparedExportReport(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Reads the same properties that GetObjectData writes, each looked up by its
			// PropertyName.
			DeserializeProperty(info, context, PropertyNames.Title, out title);
			DeserializeProperty(info, context, PropertyNames.Description, out description);
			DeserializeProperty(info, context, PropertyNames.ThemeName, out themeName);

			DeserializeProperty(info, context, PropertyNames.SheetMargin, out sheetMargin);
			DeserializeProperty(info, context, PropertyNames.RasterQuality, out rasterQuality);
			DeserializeProperty(info, context, PropertyNames.Paper, out paper);
			DeserializeProperty(info, context, PropertyNames.IsLandscape, out isLandscape);
			DeserializeProperty(info, context, PropertyNames.ShowAnnotations, out showAnnotations);
			DeserializeProperty(info, context, PropertyNames.ResetMarking, out resetMarking);
			DeserializeProperty(info, context, PropertyNames.ResetFiltering, out resetFiltering);
			DeserializeProperty(info, context, PropertyNames.Proportion, out proportion);
			DeserializeProperty(info, context, PropertyNames.CustomSize, out customSize);
			DeserializeProperty(info, context, PropertyNames.VisualizationAreaAspectRatio, out visualizationAreaAspectRatio);
			DeserializeProperty(info, context, PropertyNames.VisualizationAreaScale, out visualizationAreaScale);

			DeserializeReadOnlyProperty(info, context, PropertyNames.PageMarginTextDecorations, out pageMarginTextDecorations);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Nodes, out nodes);
			InitRuntimeProperties(out styleSheet, out styleSheetText, out issues);
		}

		public PreparedExportReportNodeCollection Nodes
		{
			get { return nodes; }
		}

		public string Title
		{
			get { return title.Value; }
			set
			{
				// An unchanged value is skipped, so a report never collides with its own title. A
				// new value is made unique among the document's reports, so renaming to "Sales"
				// while another report is "Sales" stores "Sales (2)". A blank value becomes the
				// default report name.
				if (value != Title)
				{
					title.Value = CreateUniqueName(Context.GetAncestor<Document>(), value);
				}
			}
		}

		public string Description
		{
			get { return description.Value; }
			set { description.Value = value; }
		}

		public Proportions Proportion
		{
			get { return proportion.Value; }
			set { proportion.Value = value; }
		}

		public Size CustomSize {
		    get { return customSize.Value; }
		    set { customSize.Value = value; }
		}

		public float VisualizationAreaAspectRatio
		{
		    get { return visualizationAreaAspectRatio.Value; }
		    set { visualizationAreaAspectRatio.Value = value; }
		}

		public float VisualizationAreaScale
		{
		    get { return visualizationAreaScale.Value; }
		    set { visualizationAreaScale.Value = value; }
		}

		public string ThemeName
		{
			get { return themeName.Value; }
			set
			{
				// Only null or the exact name of a default theme (ordinal, case-sensitive) is
				// stored; any other value is ignored and the previous theme name is kept.
				if (value == null || Themes.Default.Any(t => t.Name.Equals(value, StringComparison.Ordinal)))
				{
					themeName.Value = value;
				}
			}
		}

		/// <summary>
		/// Null when no default theme has a name matching ThemeName.
		/// </summary>
		public StyleSheet StyleSheet
		{
			get { return styleSheet.Value; }
		}

		public string StyleSheetText
		{
			get { return styleSheetText.Value; }
		}

		public SheetMargin SheetMargin
		{
			get { return sheetMargin.Value; }
			set { sheetMargin.Value = value; }
		}

		public RasterQuality RasterQuality
		{
			get { return rasterQuality.Value; }
			set { rasterQuality.Value = value; }
		}

		public PaperSize Paper
		{
			get { return paper.Value; }
			set { paper.Value = value; }
		}

		public bool IsLandscape
		{
			get { return isLandscape.Value; }
			set { isLandscape.Value = value; }
		}

		public Visibility ShowAnnotations
		{
			get { return showAnnotations.Value; }
			set { showAnnotations.Value = value; }
		}

		internal bool ResetFiltering
		{
			get { return resetFiltering.Value; }
			set { resetFiltering.Value = value; }
		}

		internal bool ResetMarking
		{
			get { return resetMarking.Value; }
			set { resetMarking.Value = value; }
		}

		internal PageMarginTextDecorations PageMarginTextDecorations
		{
			get { return pageMarginTextDecorations; }
		}

		internal ImmutableList<Issue> Issues
		{
			// Missing-bookmark checks run on every read rather than being cached. Each section
			// with a bookmark repeater adds at most one issue, because the loop stops at the first
			// unknown bookmark id. These issues come before the cached ones, and when none are
			// found the cached list is returned unchanged.
			get
			{
				var computedIssues = new List<Issue>();
				var bookmarkManager = Context.GetService<BookmarkManager>();
				foreach (var node in GetNodesFlatList().OfType<PreparedExportReportSectionNode>())
				{
					var bookmarkRepeater = node.ReportRepeater as PreparedExportReportSectionBookmarkRepeater;
					if (bookmarkRepeater != null)
					{
						foreach (var id in bookmarkRepeater.Bookmarks)
						{
							Bookmark result;
							if (!bookmarkManager.TryGetBookmark(id, out result))
							{
								computedIssues.Add(new Issue(node, Properties.Resources.PreparedExportReportIssueMissingBookmarkInRepeater));
								break;
							}
						}
					}
				}

				if (computedIssues.Any())
				{
					computedIssues.AddRange(issues.Value);
					return new ImmutableList<Issue>(computedIssues);
				}
				else
				{
					return issues.Value;
				}
			}
		}

		internal bool ExportRequiresLiveNode
		{
			// Checks only the top-level nodes; if any one of them needs a live node, the whole
			// report does.
			get { return Nodes.Any(n => n.ExportRequiresLiveNode); }
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Writes the stored properties in this order; the runtime properties are left out and
			// are recomputed after loading.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, title);
			SerializeProperty(info, context, description);
			SerializeProperty(info, context, themeName);
			SerializeProperty(info, context, sheetMargin);
			SerializeProperty(info, context, rasterQuality);
			SerializeProperty(info, context, paper);
			SerializeProperty(info, context, isLandscape);
			SerializeProperty(info, context, showAnnotations);
			SerializeProperty(info, context, resetFiltering);
			SerializeProperty(info, context, resetMarking);
			SerializeProperty(info, context, proportion);
			SerializeProperty(info, context, customSize);
			SerializeProperty(info, context, visualizationAreaAspectRatio);
			SerializeProperty(info, context, visualizationAreaScale);

			SerializeReadOnlyProperty(info, context, PropertyNames.PageMarginTextDecorations, pageMarginTextDecorations);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Nodes, nodes);
		}

		/// <summary>Provides access to property names in this class.</summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// These names hide the base class names of the same text, so the properties of this
			/// class get their own PropertyName instances.
			/// </summary>
			internal new static readonly PropertyName Title = CreatePropertyName("Title");
			internal new static readonly PropertyName Description = CreatePropertyName("Description");
			internal new static readonly PropertyName ThemeName = CreatePropertyName("ThemeName");
			/// <summary>
			/// StyleSheet, StyleSheetText and Issues name runtime properties only; they are never
			/// passed to SerializeProperty.
			/// </summary>
			internal static readonly PropertyName StyleSheet = CreatePropertyName("StyleSheet");
			internal static readonly PropertyName StyleSheetText = CreatePropertyName("StyleSheetText");
			internal static readonly PropertyName SheetMargin = CreatePropertyName("SheetMargin");
			internal static readonly PropertyName RasterQuality = CreatePropertyName("RasterQuality");
			internal static readonly PropertyName Paper = CreatePropertyName("Paper");
			internal static readonly PropertyName IsLandscape = CreatePropertyName("IsLandscape");
			internal static readonly PropertyName ShowAnnotations = CreatePropertyName("ShowAnnotations");
			internal static readonly PropertyName ResetFiltering = CreatePropertyName("ResetFiltering");
			internal static readonly PropertyName ResetMarking = CreatePropertyName("ResetMarking");
			internal static readonly PropertyName Proportion = CreatePropertyName("Proportion");
			internal static readonly PropertyName CustomSize = CreatePropertyName("CustomSize");
			internal static readonly PropertyName VisualizationAreaAspectRatio = CreatePropertyName("VisualizationAreaAspectRatio");
			internal static readonly PropertyName VisualizationAreaScale = CreatePropertyName("VisualizationAreaScale");

			internal static readonly PropertyName PageMarginTextDecorations = CreatePropertyName("PageMarginTextDecorations");

			internal static readonly PropertyName Issues = CreatePropertyName("Issues");
		}

		/// <summary>Provides access to private property names in this class.</summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Kept private so the node collection is reached only through the Nodes property,
			/// while still being used as a serialization key.
			/// </summary>
			public static readonly PropertyName Nodes = CreatePropertyName("Nodes");
		}

		/// <summary>
		/// StyleSheet and StyleSheetText are recomputed only when ThemeName changes.
		/// </summary>
		private static Trigger ThemeNameChangedTrigger(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger((PreparedExportReport) node, PropertyNames.ThemeName);
		}

		/// <summary>
		/// Issues are recomputed when the title changes, when any base node or repeater in the
		/// subtree changes its Issues, when any node collection's items change, or when margin area
		/// text changes. Whether a bookmark still exists is not among these triggers, so the Issues
		/// getter checks it on every read.
		/// </summary>
		private static Trigger IssuesChangedTrigger(DocumentNode node)
		{
			PreparedExportReport report = (PreparedExportReport) node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(report, PropertyNames.Title),
				Trigger.CreateSubTreeTrigger(report, typeof(PreparedExportReportBaseNode), PreparedExportReportBaseNode.PropertyNames.Issues),
				Trigger.CreateSubTreeTrigger(report, typeof(PreparedExportReportSectionRepeaterBase), PreparedExportReportSectionRepeaterBase.PropertyNames.Issues),
				Trigger.CreateSubTreeTrigger(report, typeof(PreparedExportReportNodeCollection), DocumentNodeListBase<PreparedExportReportBaseNode>.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(report, typeof(MarginTextDecorationArea), MarginTextDecorationArea.PropertyNames.Text));
		}

		/// <summary>
		/// Parses the theme's style sheet text each time ThemeName changes; when no default theme
		/// matches, the result is null.
		/// </summary>
		private static StyleSheet ComputeStyleSheet(DocumentNode node)
		{
			PreparedExportReport thisNode = (PreparedExportReport)node;
			var theme = Themes.Default.FirstOrDefault(t => t.Name.EqualsOrdinal(thisNode.ThemeName));
			if (theme == null)
			{
				return null;
			}
			else
			{
				return StyleSheet.Parse(theme.StyleSheetText);
			}
		}

		/// <summary>
		/// Returns the unparsed text of the same theme that ComputeStyleSheet parses, or null when
		/// none matches.
		/// </summary>
		private static string ComputeStyleSheetText(DocumentNode node)
		{
			PreparedExportReport thisNode = (PreparedExportReport)node;
			var theme = Themes.Default.FirstOrDefault(t => t.Name.EqualsOrdinal(thisNode.ThemeName));
			if (theme == null)
			{
				return null;
			}
			else
			{
				return theme.StyleSheetText;
			}
		}

		/// <summary>
		/// Each margin area with non-empty text is run through a fresh ExportSheetContextStack, and
		/// each error string that comes back becomes an Issue tagged with that area's position. The
		/// issues of each top-level node are then appended in collection order.
		/// </summary>
		private static ImmutableList<Issue> ComputeIssues(DocumentNode node)
		{
			PreparedExportReport thisNode = (PreparedExportReport)node;

			var computedIssues = new List<Issue>();
			foreach (var area in thisNode.PageMarginTextDecorations.GetAreas())
			{
				if (!string.IsNullOrEmpty(area.Value.Text))
				{
					using (var stack = new ExportSheetContextStack())
					{
						List<string> issues;
						stack.Process(area.Value.Text, thisNode, out issues);
						computedIssues.AddRange(issues.Select(error => new Issue(area.Key, error)));
					}
				}
			}
			foreach (var node2 in thisNode.Nodes)
			{
				foreach (var issue in node2.Issues)
				{
					computedIssues.Add(issue);
				}
			}

			return new ImmutableList<Issue>(computedIssues);
		}

		/// <summary>
		/// Blank names fall back to the default report name. Without a document the name is
		/// returned as is. Otherwise a suffix counting up from 2 is added until no report title
		/// matches: with "Report" and "Report (2)" taken, "Report" gives "Report (3)". The
		/// comparison uses ==, so "report" and "Report" count as different names.
		/// </summary>
		internal static string CreateUniqueName(Document document, string suggestedName = null)
		{
			if (string.IsNullOrWhiteSpace(suggestedName))
			{
				suggestedName = Properties.Resources.PreparedReportDefaultName;
			}
			if (document == null)
			{
				return suggestedName;
			}
			var nameSuffix = string.Empty;
			var count = 2;
			while (document.PreparedExportReports.Any(r => r.Title == suggestedName + nameSuffix))
			{
				// FormatInvariant keeps the number's format the same under any culture.
				nameSuffix = Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant(" ({0})", count++);
			}
			return suggestedName + nameSuffix;
		}

		/// <summary>
		/// Creates a <see cref="PreparedExportReport"/> from a Document and adds it.
		/// </summary>
		/// <param name="document">The document where the report is added to once created.</param>
		/// <param name="autoCreatePages"><c>true</c> if pages should be inserted in the created report.</param>
		/// <param name="suggestedName">The preferred report name.</param>
		/// <returns>A <see cref="PreparedExportReport"/>.</returns>
		internal static PreparedExportReport Create(Document document, bool autoCreatePages = true, string suggestedName = "")
		{
			// Adding the report, its pages and the footer all happen inside one ExecuteTransaction
			// call. The default empty suggestedName resolves to the default report name.
			return document.Transactions.ExecuteTransaction(() =>
			{
				var report = new PreparedExportReport(CreateUniqueName(document, suggestedName));
				document.PreparedExportReports.InternalAdd(report);
				if (autoCreatePages)
				{
					// One page node is added per visible page, in the order that OnlyVisible
					// yields them, all at top level.
					foreach (var page in document.Pages.OnlyVisible)
					{
						report.Nodes.InternalAdd(new PreparedExportReportPageNode(page));
					}
				}

				var footer = document.Context.GetService<PreferenceManager>().GetPreference<ApplicationPreferences>().PageFooterForExports;
				if (footer.Length > 0)
				{
					var footerArea = report.PageMarginTextDecorations.GetArea(MarginTextDecorationPosition.FooterCenter);
					if (footerArea != null)
					{
						// When the footer preference is non-empty, the center footer gets this
						// placeholder expression and not a copy of the preference text.
						footerArea.Text = "${Report.DefaultFooter}";
					}
				}
				return report;
			});
		}

		/// <summary>
		/// The fields are readonly, so they are passed as out arguments; C# allows this only when
		/// the call comes from a constructor, and both constructors do so.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<StyleSheet> styleSheet, out RuntimeProperty<string> styleSheetText, out RuntimeProperty<ImmutableList<Issue>> issues)
		{
			CreateRuntimeProperty(PropertyNames.StyleSheet, out styleSheet, ThemeNameChangedTriggerDeclarer, StyleSheetComputer);
			CreateRuntimeProperty(PropertyNames.StyleSheetText, out styleSheetText, ThemeNameChangedTriggerDeclarer, StyleSheetTextComputer);
			CreateRuntimeProperty(PropertyNames.Issues, out issues, IssuesChangedTriggerDeclarer, IssuesComputer);
		}

		/// <summary>
		/// An empty Guid returns null. Otherwise the search is depth first: each top-level node is
		/// compared, then its subtree is searched before the next sibling, and the first match is
		/// returned.
		/// </summary>
		public PreparedExportReportBaseNode GetReportTreeNode(Guid reportTreeNodeId)
		{
			if (reportTreeNodeId == default (Guid))
			{
				return null;
			}
			foreach (var node in Nodes)
			{
				if (node.DocumentNodeId.Equals(reportTreeNodeId))
				{
					return node;
				}

				var result = node.GetReportTreeNode(reportTreeNodeId);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Uses the same depth-first order as GetReportTreeNode. When removeNode is true, a
		/// top-level match is removed here and a nested one is removed by its owning node; the node
		/// is returned in both cases.
		/// </summary>
		public PreparedExportReportBaseNode ExtractPreparedExportReportNode(Guid preparedExportReportNodeId, bool removeNode)
		{
			if (preparedExportReportNodeId == default (Guid))
			{
				return null;
			}
			for (var i = 0; i < Nodes.Count; i++)
			{
				if (Nodes[i].DocumentNodeId.Equals(preparedExportReportNodeId))
				{
					var node = Nodes[i];
					if (removeNode)
					{
						Nodes.RemoveAt(i);
					}
					return node;
				}

				var result = Nodes[i].ExtractPreparedExportReportTreeNode(preparedExportReportNodeId, removeNode);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// The flat list is built before returning, so the ids come from the nodes that existed at
		/// call time, in the order each node's GetFlatList appends them.
		/// </summary>
		public IEnumerable<Guid> GetFlatList()
		{
			var nodeList = new List<PreparedExportReportBaseNode>();
			foreach (var node in Nodes)
			{
				node.GetFlatList(nodeList);
			}
			return nodeList.Select(node => node.DocumentNodeId);
		}

		public List<PreparedExportReportBaseNode> GetNodesFlatList()
		{
			var nodeList = new List<PreparedExportReportBaseNode>();
			foreach (var node in Nodes)
			{
				node.GetFlatList(nodeList);
			}
			return nodeList;
		}

		/// <summary>
		/// Iterates lazily and yields every id held by a bookmark repeater, including ids that the
		/// BookmarkManager no longer knows and ids listed by more than one section.
		/// </summary>
		public IEnumerable<Guid> GetBookmarkReferences()
		{
			var bookmarkManager = Context.GetService<BookmarkManager>();
			foreach (var node in GetNodesFlatList().OfType<PreparedExportReportSectionNode>())
			{
				var bookmarkRepeater = node.ReportRepeater as PreparedExportReportSectionBookmarkRepeater;
				if (bookmarkRepeater != null)
				{
					foreach (var bookmark in bookmarkRepeater.Bookmarks)
					{
						yield return bookmark;
					}
				}
			}
		}

		/// <summary>
		/// Each id is found anywhere in the tree and detached from whichever collection holds it.
		/// </summary>
		internal void RemoveNodes(List<Guid> removableNodes)
		{
			var destCollection = Nodes;
			foreach (var nodeId in removableNodes)
			{				
				var node = ExtractPreparedExportReportNode(nodeId, true);
				destCollection.Remove(node);
			}
		}

		/// <summary>
		/// Moves nodes around in the tree.
		/// First - inserts nodes first in the destination report or section.
		/// Last - inserts nodes last in the destination report or section.
		/// Before - inserts nodes before the review page or an item in a report or section.
		/// After - inserts nodes after the review page or an item in a report or section.
		/// </summary>
		/// <param name="nodeIds">Ids of nodes to be dragged from the tree.</param>
		/// <param name="destId">The destination node id.</param>
		/// <param name="position">The position to insert the nodes a the destination.</param>
		internal void MoveNodes(List<Guid> nodeIds, Guid destId, DropPosition position)
		{
			// An unset position is treated as After.
			if (position == DropPosition.NotSet)
			{
				position = DropPosition.After;
			}
			int index = default(int);
			var destNode = GetReportTreeNode(destId);

			// The target collection is the top-level list unless a destination is found. First or
			// Last onto a section targets that section's children; any other case targets the
			// collection that holds the destination, which is its parent section's list or the top
			// level.
			PreparedExportReportNodeCollection collection = Nodes;
			if (destNode != null)
			{
				var destSection = destNode as PreparedExportReportSectionNode;
				if (destSection != null && (position == DropPosition.First || position == DropPosition.Last))
				{
					collection = destSection.PreparedExportReportNodes;
				}
				else
				{
					var parentSection = destNode.Context.GetAncestor<PreparedExportReportSectionNode>();
					if (parentSection != null)
					{
						collection = parentSection.PreparedExportReportNodes;
					}
				}
			}

			// check if the destination node is a section, if so can't move the items into the section itself
			for(var parent = collection.Context.GetAncestor<PreparedExportReportSectionNode>(); parent != null; parent = parent.Context.GetAncestor<PreparedExportReportSectionNode>())
			{
				if (nodeIds.Contains(parent.DocumentNodeId))
				{
					throw ExceptionHelper.InvalidOperation("Can not section into child section of self");
				}
			}

			// check if any of the selected reports nodes is a section with children in the list to move. In that case can always move the children
			foreach (var child in GetFlatList()
											.Where(nodeIds.Contains)
											.Select(guid => ExtractPreparedExportReportNode(guid, false))
											.ToArray())
			{
				for (var parent = child.Context.GetAncestor<PreparedExportReportSectionNode>(); parent != null; parent = parent.Context.GetAncestor<PreparedExportReportSectionNode>())
				{
					if (nodeIds.Contains(parent.DocumentNodeId))
					{
						nodeIds.Remove(child.DocumentNodeId);
						break;
					}
				}
			}

			// Nodes are extracted in tree order, not nodeIds order, and all of them are removed
			// before the index is computed. Example: moving A from [A,B,C] After C leaves [B,C], C
			// is at 1, the index is 2, and the result is [B,C,A].
			var objectsToMove = GetFlatList()
											.Where(nodeIds.Contains)
											.Select(guid => ExtractPreparedExportReportNode(guid, true))
											.ToArray();

			switch (position)
			{
				case DropPosition.First:
					index = 0;
					break;
				case DropPosition.Last:
					index = collection.Count;
					break;
				case DropPosition.Before:
					index = collection.IndexOf(destNode);
					break;
				case DropPosition.After:
					index = collection.IndexOf(destNode) + 1;
					break;
				default:
					break;
			}
			// The index is clamped to between 0 and Count; Last on a three-item collection gives 3
			// and appends.
			collection.InsertRange(Math.Min(collection.Count, Math.Max(index,0)), objectsToMove);
		}

		/// <summary>
		/// Builds all result sheets and caches them.
		/// </summary>
		internal PreparedExportReportRepeaterResultCache BuildResultCache(int? maxRepetitions = null)
		{
			PreparedExportReportSectionNode.ResetRepeaterCounter();
			using (ResetMarking || ResetFiltering ? BeginTransientTransaction() : null)
			{
				var document = Context.GetAncestor<Document>();

				if (ResetFiltering)
				{
					foreach (var filteringScheme in document.FilteringSchemes)
					{
						filteringScheme.ResetAllFilters();
					}
				}

				if (ResetMarking)
				{
					foreach (DataMarkingSelection marking in document.Data.Markings)
					{
						foreach (DataTable dataTable in document.Data.Tables)
						{
							marking.ClearMarking(dataTable);
						}
					}
				}

				var cache = new PreparedExportReportRepeaterResultCache(Context.GetAncestor<Document>());
				try
				{
					var sections = Nodes.OfType<PreparedExportReportSectionNode>();
					foreach (var section in sections)
					{
						using (var stack = new ExportSheetContextStack())
						{
							// Only top-level sections are walked here, each with its own context
							// stack; repetitions default to 100 when no limit is given.
							section.AddRepeaterStatesToCache(cache, stack, maxRepetitions ?? 100);
						}
					}
				}
				catch (ProgressCanceledException)
				{
					cache.Dispose();
					throw;
				}
				return cache;
			}
		}

		/// <summary>
		/// Yields lazily, node by node, the sheets each top-level node produces from the given
		/// cache.
		/// </summary>
		internal IEnumerable<PreparedExportReportSheetResult> GetExportResultSheets(PreparedExportReportRepeaterResultCache cache)
		{
			foreach (var node in Nodes)
			{
				foreach (var exportSheetResult in node.GetPreparedExportReportSheetResults(cache))
				{
					yield return exportSheetResult;
				}
			}
		}

		/// <summary>
		/// The copied report receives a unique title within the same transaction; duplicating
		/// "Sales" while "Sales" exists gives "Sales (2)".
		/// </summary>
		internal PreparedExportReport Duplicate()
		{
			var preparedReport = default (PreparedExportReport);
			Transactions.ExecuteTransaction(new Executor(() => 
			{
				var document = Context.GetAncestor<Document>();
				preparedReport = DuplicateSubtree<PreparedExportReport>();
				preparedReport.Title = CreateUniqueName(document, preparedReport.Title);
			}));
			return preparedReport;
		}

		#region Issues

		/// <summary>
		/// One reported problem. The constructor that is used sets the category, Source holds
		/// either a margin position name or a node id string, and severity defaults to Error.
		/// </summary>
		internal struct Issue
		{
			internal enum Categories
			{
				PageMarginDecorations,
				ReportContent,
				Other,
			}

			internal enum SeverityLevel
			{
				Info,
				Warning,
				Error
			}

			internal readonly Categories Category;
			internal readonly string Source;
			internal readonly string Description;
			internal readonly SeverityLevel Severity;

			internal Issue(MarginTextDecorationPosition position, string description, SeverityLevel? severity = null)
			{
				Category = Categories.PageMarginDecorations;
				Source = position.ToString();
				Description = description;
				Severity = severity ?? SeverityLevel.Error;
			}

			internal Issue(DocumentNode source, string description, SeverityLevel? severity = null)
			{
				// Repeaters and report nodes count as report content; any other node, such as the
				// report itself, falls under Other.
				if (source is PreparedExportReportSectionRepeaterBase || source is PreparedExportReportBaseNode)
				{
					Category = Categories.ReportContent;
				}
				else
				{
					Category = Categories.Other;
				}
				Source = source.DocumentNodeId.ToString();
				Description = description;
				Severity = severity ?? SeverityLevel.Error;
			}

		}
		#endregion

		/// <summary>
		/// Position of moved nodes relative to the destination in MoveNodes, where NotSet is
		/// handled as After.
		/// </summary>
		internal enum DropPosition
		{
			NotSet,
			Before,
			After,
			First,
			Last
		}

	}
}
