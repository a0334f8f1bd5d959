/*
 * Drives the coordinate system preferences dialog in the web client. The constructor reads the
 * current CRS identifier from a MapChart or MapChartLayer and loads an XML projection tree. It
 * turns that XML into a nested list of items, fills a lookup of leaves by identifier, and makes a
 * flat pre-order copy that records each item's depth. The client pulls data through named read
 * calls: style colors, the nested and flat item lists, and a tooltip for one identifier. Named
 * modify calls either raise Closing, Ok or Help, or apply a chosen projection straight to the
 * document node. The read bundles are built under a shared lock.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Web.CoordinateSystemPreferences
{
	/// <summary>
	/// WebView for showing the Coordinate System Preferences dialog.
	/// </summary>
	internal sealed class CoordinateSystemPreferencesWebView : WebView<DocumentNode>
	{
		public event EventHandler Closing;
		public event EventHandler Ok;
		public event EventHandler Help;

		private readonly object _syncObject = new object();

		private XmlNode _fullXmlNode;
		private string _selectedCrsIdentifier;
		private List<CoordinateSystemPreferencesTreeViewItem> _treeViewItems;
		private List<CoordinateSystemPreferencesTreeViewItem> _treeViewVirtualItems;
		private Dictionary<string, CoordinateSystemPreferencesTreeViewItem> _leavesDictionary;
		/// <summary>
		/// The node the dialog was opened for; changeCrs writes the projection back to it.
		/// </summary>
		private DocumentNode _documentNode;

		/// <summary>
		/// Initializes a new instance of the <see cref="CoordinateSystemPreferencesWebView"/> class.
		/// </summary>
		/// <param name="document">The document.</param>
		public CoordinateSystemPreferencesWebView(DocumentNode document)
			: base(document)
		{
			_documentNode = document;
			_treeViewItems = new List<CoordinateSystemPreferencesTreeViewItem>();
			if (document is MapChart mapChartDocument)
			{
				_selectedCrsIdentifier = mapChartDocument.Projection.Identifier;
			}
			else if(document is MapChartLayer mapChartLayerDocument)
			{
				_selectedCrsIdentifier = mapChartLayerDocument.Projection.Identifier;
			}
			// A map chart gets only the static CRS tree. Any other node, such as a layer, gets
			// static plus custom projections taken from its ancestor MapChart.
			_fullXmlNode = document is MapChart ? ProjectionService.StaticCrsTree : ProjectionService.GetStaticAndCustomProjections(document.Context.GetAncestor<MapChart>());
			// Must exist before PopulateTreeViewItems runs, because GetTreeNodeFromXmlNode adds
			// leaves to it while building the tree.
			_leavesDictionary = new Dictionary<string, CoordinateSystemPreferencesTreeViewItem>();
			_treeViewItems = PopulateTreeViewItems();
			// Must run after _treeViewItems is filled, since it flattens that list.
			_treeViewVirtualItems = GetVirtualData();
		}

		internal bool IsWebPlayer { get; set; }

		/// <summary>
		/// Sets the 'selected' CRS.
		/// </summary>
		/// <param name="identifier">The new CRS to select.</param>
		public void SetSelectedCrsIdentifier(string identifier)
		{
			_selectedCrsIdentifier = identifier;
		}

		/// <summary>
		/// Walks the tree depth-first with an explicit stack. Roots and children are pushed in
		/// reverse so they pop in their original order. For roots A (children A1, A2) and B, the
		/// result is A, A1, A2, B. The flat list keeps groups as well as leaves.
		/// </summary>
		private List<CoordinateSystemPreferencesTreeViewItem> GetVirtualData()
		{
			var items = _treeViewItems;
			var virtualItems = new List<CoordinateSystemPreferencesTreeViewItem>();
			var stack = new Stack<CoordinateSystemPreferencesTreeViewItem>();

			for (var i = items.Count - 1; i >= 0; i--)
			{
				stack.Push(items[i]);
			}

			while (stack.Any())
			{
				var node = stack.Pop();
				virtualItems.Add(node);

				if (node.Nodes.Any())
				{
					for (var i = node.Nodes.Count - 1; i >= 0; i--)
					{
						stack.Push(node.Nodes[i]);
					}
				}
			}
			return virtualItems;
		}

		/// <summary>
		/// Initializes the view.
		/// </summary>
		private JsonBundle GetInitializationBundle(DocumentNode snapshotNode)
		{
			lock (_syncObject)
			{
				var settings = new JsonBundle
				{
					["dialogTitle"] = WebControlResources.CoordinateSystemPreferencesDialogTitle,
					["buttonTextCancel"] = WebControlResources.CoordinateSystemPreferencesDialogButtonCancel,
					["buttonTextOk"] = WebControlResources.CoordinateSystemPreferencesDialogButtonOk,
					["buttonTextHelp"] = WebControlResources.CoordinateSystemPreferencesDialogButtonHelp,
					["initialProjection"] = _selectedCrsIdentifier,
					["cspItems"] = new List<object>()
				};

				// The web player flag picks the Dialog containment path instead of ModalDialog.
				// The same choice is repeated for every box below.
				var crsPanelBox = Box.CreatePath(IsWebPlayer ? Framework.Styles.ContainmentModel.CrsPanel[Framework.Styles.ContainmentModel.Dialog] :
					Framework.Styles.ContainmentModel.CrsPanel[Framework.Styles.ContainmentModel.ModalDialog], snapshotNode);
				settings["crsPanelBackgroundColor"] = crsPanelBox.BackgroundColor.ToCssColor();
				settings["crsPanelColor"] = crsPanelBox.Color.ToCssColor();

				// The box is mutable: classes and pseudo-classes stack up and change the resolved
				// styles. Each group of reads must clear them before the next, or later colors
				// would come from the wrong combined selector.
				crsPanelBox.AddClass("text-box");
				settings["crsPanelTextBoxBoxShadow"] = crsPanelBox.BoxShadow.ToHtmlCss();
				settings["crsPanelTextBoxBackgroundColor"] = crsPanelBox.BackgroundColor.ToCssColor();
				settings["crsPanelTextBoxColor"] = crsPanelBox.Color.ToCssColor();

				crsPanelBox.AddPseudoClass("focus");
				settings["crsPanelTextBoxFocusBoxShadow"] = crsPanelBox.BoxShadow.ToHtmlCss();
				crsPanelBox.ClearPseudoClasses();
				crsPanelBox.ClearClasses();

				crsPanelBox.AddClass("add-button");
				settings["crsPanelAddButtonBackgroundColor"] = crsPanelBox.BackgroundColor.ToCssColor();
				settings["crsPanelAddButtonColor"] = crsPanelBox.Color.ToCssColor();
				settings["crsPanelAddButtonBorderTopColor"] = crsPanelBox.BorderTopColor.ToCssColor();

				crsPanelBox.AddPseudoClass("hover");
				settings["crsPanelAddButtonHoverBackgroundColor"] = crsPanelBox.BackgroundColor.ToCssColor();
				crsPanelBox.ClearPseudoClasses();
				crsPanelBox.ClearClasses();

				crsPanelBox.AddClass("row-header");
				settings["crsPanelRowHeaderBackgroundColor"] = crsPanelBox.BackgroundColor.ToCssColor();
				settings["crsPanelRowHeaderBorderColor"] = crsPanelBox.BorderTopColor.ToCssColor();
				// text-box is added on top of row-header, so the row header text color is resolved
				// with both classes active.
				crsPanelBox.AddClass("text-box");
				settings["crsPanelRowHeaderColor"] = crsPanelBox.Color.ToCssColor();
				crsPanelBox.ClearClasses();

				var crsPanelHighlightBox = Box.CreatePath(IsWebPlayer ? Framework.Styles.ContainmentModel.CrsPanelHighlight[Framework.Styles.ContainmentModel.Dialog] :
					Framework.Styles.ContainmentModel.CrsPanelHighlight[Framework.Styles.ContainmentModel.ModalDialog], snapshotNode);
				settings["crsPanelHighlightBackgroundColor"] = crsPanelHighlightBox.BackgroundColor.ToCssColor();
				settings["crsPanelHighlightColor"] = crsPanelHighlightBox.Color.ToCssColor();

				var treeviewBlockBox = Box.CreatePath(IsWebPlayer ? Framework.Styles.ContainmentModel.TreeViewBlock[Framework.Styles.ContainmentModel.Dialog] :
					Framework.Styles.ContainmentModel.TreeViewBlock[Framework.Styles.ContainmentModel.ModalDialog], snapshotNode);
				settings["treeviewBlockBorderColor"] = treeviewBlockBox.BorderTopColor.ToCssColor();
				settings["treeviewBlockColor"] = treeviewBlockBox.Color.ToCssColor();

				var treeviewBlockOddBox = Box.CreatePath(IsWebPlayer ? Framework.Styles.ContainmentModel.TreeViewOddBlock[Framework.Styles.ContainmentModel.Dialog] :
					Framework.Styles.ContainmentModel.TreeViewOddBlock[Framework.Styles.ContainmentModel.ModalDialog], snapshotNode);
				settings["treeviewBlockOddBackgroundColor"] = treeviewBlockOddBox.BackgroundColor.ToCssColor();
				// The focus pseudo-class is read for the box shadow color key, but the value sent
				// is the box's Color.
				treeviewBlockOddBox.AddPseudoClass("focus");
				settings["treeviewBlockFocusBoxShadowColor"] = treeviewBlockOddBox.Color.ToCssColor();
				treeviewBlockOddBox.ClearPseudoClasses();
				treeviewBlockOddBox.AddPseudoClass("hover");
				settings["treeviewBlockHoverColor"] = treeviewBlockOddBox.Color.ToCssColor();
				treeviewBlockOddBox.ClearPseudoClasses();
				treeviewBlockOddBox.AddPseudoClass("selected");
				settings["treeviewBlockSelectedColor"] = treeviewBlockOddBox.Color.ToCssColor();

				var treeviewBlockEvenBox = Box.CreatePath(IsWebPlayer ? Framework.Styles.ContainmentModel.TreeViewEvenBlock[Framework.Styles.ContainmentModel.Dialog] :
					Framework.Styles.ContainmentModel.TreeViewEvenBlock[Framework.Styles.ContainmentModel.ModalDialog], snapshotNode);
				// The odd-block box is created anew rather than reused, so the leftover selected
				// pseudo-class on the odd box does not affect it.
				settings["treeviewBlockEvenBackgroundColor"] = treeviewBlockEvenBox.BackgroundColor.ToCssColor();

				var treeViewHeaderBox = Box.CreatePath(IsWebPlayer ? Framework.Styles.ContainmentModel.TreeViewHeader[Framework.Styles.ContainmentModel.Dialog] :
					Framework.Styles.ContainmentModel.TreeViewHeader[Framework.Styles.ContainmentModel.ModalDialog], snapshotNode);
				settings["treeviewHeaderBackgroundColor"] = treeViewHeaderBox.BackgroundColor.ToCssColor();
				settings["treeviewHeaderBorderColor"] = treeViewHeaderBox.BorderTopColor.ToCssColor();
				settings["treeviewHeaderColor"] = treeViewHeaderBox.Color.ToCssColor();

				var treeViewHeaderDragElementBox = Box.CreatePath(IsWebPlayer ? Framework.Styles.ContainmentModel.TreeViewHeaderDragElement[Framework.Styles.ContainmentModel.Dialog] :
					Framework.Styles.ContainmentModel.TreeViewHeaderDragElement[Framework.Styles.ContainmentModel.ModalDialog], snapshotNode);
				settings["treeviewHeaderDragElementBackgroundColor"] = treeViewHeaderDragElementBox.BackgroundColor.ToCssColor();

				// Sent so the client can tell web player and modal dialog hosting apart; cspItems
				// above stays empty here and the items arrive later through getTreeViewItems.
				settings["IsWebPlayer"] = IsWebPlayer;

				return settings;
			}
		}

		private JsonBundle GetTreeViewItemToolTipBundle(string epsg)
		{
			lock (_syncObject)
			{
				CoordinateSystemPreferencesTreeViewItem cspTreeViewItem = null;
				// The argument string is used as the key exactly as received. An unknown
				// identifier leaves the item null, and the tooltip falls back to a plain message.
				if (_leavesDictionary.ContainsKey(epsg))
				{
					cspTreeViewItem = _leavesDictionary[epsg];
				}
				var toolTipCspItemBundle = new JsonBundle
				{
					["cspItemToolTip"] = GetCspItemToopTip(cspTreeViewItem)
				};
				return toolTipCspItemBundle;
			}
		}

		private JsonBundle GetTreeviewItemsBundle()
		{
			lock (_syncObject)
			{
				var bundle = new JsonBundle
				{
					["cspItems"] = GetCspItems(_treeViewItems),
					["cspVirtualItems"] = GetCspVirtualItems(_treeViewVirtualItems)
				};
				return bundle;
			}
		}

		/// <summary>
		/// Returns either a JSON bundle of the leaf's details or a plain string, so the client's
		/// cspItemToolTip value can be either type.
		/// </summary>
		private static object GetCspItemToopTip(CoordinateSystemPreferencesTreeViewItem cspTreeViewItem)
		{
			if (cspTreeViewItem != null)
			{
				var toolTip = new JsonBundle
				{
					["id"] = cspTreeViewItem.Tag,
					["scope"] = cspTreeViewItem.Scope,
					["revisionDate"] = cspTreeViewItem.RevisionDate,
					["area"] = cspTreeViewItem.Area,
					["primeMeridian"] = cspTreeViewItem.PrimeMeridian,
					["unit"] = cspTreeViewItem.Unit,
					["datum"] = cspTreeViewItem.Datum,
					["ellipsoid"] = cspTreeViewItem.Ellipsoid
				};
				return toolTip;
			}
			return "No information available for this CRS!";
		}

		/// <summary>
		/// Builds the nested form recursively. A leaf keeps an empty children list rather than
		/// none. Every item is sent expanded with an empty tooltip, since tooltips are fetched one
		/// at a time through getTreeViewItemToolTip.
		/// </summary>
		private List<object> GetCspItems(List<CoordinateSystemPreferencesTreeViewItem> cspTreeViewItems)
		{
			var cspItems = new List<object>();
			foreach (var cspTreeViewItem in cspTreeViewItems)
			{
				var cspBundle = new JsonBundle
				{
					["label"] = cspTreeViewItem.Text,
					["isChecked"] = cspTreeViewItem.Checked,
					["value"] = cspTreeViewItem.Tag,
					["proj4Parameters"] = cspTreeViewItem.Proj4Parameters,
					["expanded"] = true,
					["toolTipText"] = string.Empty,
					["children"] = new List<object>()
				};
				if (cspTreeViewItem.Nodes.Count > 0)
				{
					cspBundle["children"] = GetCspItems(cspTreeViewItem.Nodes);
				}
				cspItems.Add(cspBundle);
			}
			return cspItems;
		}

		/// <summary>
		/// Builds the flat form from the pre-order list. It has no children; isLeaf and level are
		/// given instead, so the client can rebuild indentation without nesting.
		/// </summary>
		private static List<object> GetCspVirtualItems(IEnumerable<CoordinateSystemPreferencesTreeViewItem> cspTreeViewVirtualItems)
		{
			return cspTreeViewVirtualItems.Select(cspTreeViewItem => new JsonBundle
			{
				["label"] = cspTreeViewItem.Text,
				["isChecked"] = cspTreeViewItem.Checked,
				["value"] = cspTreeViewItem.Tag,
				["proj4Parameters"] = cspTreeViewItem.Proj4Parameters,
				["expanded"] = true,
				["toolTipText"] = string.Empty,
				["isLeaf"] = !cspTreeViewItem.Nodes.Any(),
				["level"] = cspTreeViewItem.Level
			}).Cast<object>().ToList();
		}

		/// <summary>
		/// Gets the initialization script.
		/// </summary>
		/// <param name="scriptBuilder">The script builder.</param>
		/// <param name="snapshotNode">The snapshot node.</param>
		/// <summary>
		/// The view registers no triggers, so no update is ever scheduled for it.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{
		}

		/// <summary>
		/// Calls the client's show function with this view's Id and the same bundle that
		/// getInitializationBundle returns.
		/// </summary>
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DocumentNode snapshotNode)
		{
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
			JsonBundle settings = GetInitializationBundle(snapshotNode);
			scriptBuilder.AppendFormat("Elteno.CoordinateSystemPreferences.show('{0}', {1});", Id, settings.ToJson());
		}

		/// <summary>
		/// Invoke a read command.
		/// </summary>
		/// <param name="method">The method.</param>
		/// <param name="args">The arguments for method, a JSON array string.</param>
		/// <param name="snapshotNode">The document node containing a snapshot of this document.</param>
		/// <param name="rdContext">Read context for the WebView</param>
		/// <returns>The result of the invoked method.</returns>
		protected override IReadResult InvokeReadImpl(string method, string args, DocumentNode snapshotNode, WebView<DocumentNode>.ReadContext rdContext)
		{
			// Method names are matched case-sensitively; any other name is passed to the base
			// class.
			if ("getInitializationBundle".Equals(method, StringComparison.Ordinal))
			{
				return GetInitializationBundle(snapshotNode).AsReadResult();
			}
			if ("getTreeViewItems".Equals(method, StringComparison.Ordinal))
			{
				return GetTreeviewItemsBundle().AsReadResult();
			}
			if ("getTreeViewItemToolTip".Equals(method, StringComparison.Ordinal))
			{
				return GetTreeViewItemToolTipBundle(args).AsReadResult();
			}
			return base.InvokeReadImpl(method, args, snapshotNode, rdContext);
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			// cancel and ok return at once. help does not, but then only falls through to the
			// changeCrs test, which cannot match.
			if ("cancel".Equals(method, StringComparison.Ordinal))
			{
				Closing?.Invoke(this, EventArgs.Empty);
				return;
			}

			if ("ok".Equals(method, StringComparison.Ordinal))
			{
				// The args are expected to be a JSON object with Identifier, DisplayName and Proj4
				// keys. ok only raises the event with the projection; it does not apply it.
				var jsonObject = JsonBundle.Deserialize(args);
				ProjectionItem projectionItem = new ProjectionItem(jsonObject["Identifier"].ToString(), jsonObject["DisplayName"].ToString(), jsonObject["Proj4"].ToString());
				Ok?.Invoke(this, new CoordinateSystemPreferencesEventArgs { ProjectionItem = projectionItem });
				return;
			}
			if ("help".Equals(method, StringComparison.Ordinal))
			{
				Help?.Invoke(this, EventArgs.Empty);
			}
			if ("changeCrs".Equals(method, StringComparison.Ordinal))
			{
				// Unlike ok, changeCrs applies the projection straight to the document node and
				// raises no event.
				var jsonObject = JsonBundle.Deserialize(args);
				ProjectionItem projectionItem = new ProjectionItem(jsonObject["Identifier"].ToString(), jsonObject["DisplayName"].ToString(), jsonObject["Proj4"].ToString());
				ProjectionService.SetProjection(_documentNode, projectionItem);
			}
		}

		/// <summary>
		/// Recursively populates the 'tree view items' list based on the xml nodes
		/// </summary>
		/// <returns></returns>
		private List<CoordinateSystemPreferencesTreeViewItem> PopulateTreeViewItems()
		{
			var returnNodes = new List<CoordinateSystemPreferencesTreeViewItem>();
			// Each direct child of the root XML node is converted at level 0 with no search text.
			// Children that yield null, such as empty groups or nodes that are neither SRS nor
			// named groups, are dropped.
			foreach (XmlNode childNode in _fullXmlNode.ChildNodes)
			{
				var cspTreeViewItem = GetTreeNodeFromXmlNode(childNode, false, string.Empty, 0);
				if (cspTreeViewItem != null)
				{
					returnNodes.Add(cspTreeViewItem);
				}
			}
			return returnNodes;
		}

		/// <summary>
		/// Recursively creates a tree node from an xml node
		/// </summary>
		/// <param name="xmlNode">The xml node to create the tree node from</param>
		/// <param name="includeAll"></param>
		/// <param name="searchString"></param>
		/// <param name="currentLevel"></param>
		/// <returns></returns>
		private CoordinateSystemPreferencesTreeViewItem GetTreeNodeFromXmlNode(XmlNode xmlNode, bool includeAll, string searchString, int currentLevel)
		{
			// PopulateTreeViewItems always passes an empty string, so from there no filtering
			// happens. A non-empty string keeps a leaf only if its name or identifier contains it,
			// or if includeAll was set because an ancestor group's name matched.
			var isSearching = !string.IsNullOrEmpty(searchString);

			if (xmlNode.Name.EqualsOrdinal("SRS"))
			{
				// Describes a 'Leaf' in a type hierarchy (such as a projection type) by the referenced data entries.
				var xmlChildNodes = new Dictionary<string, XmlNode>
				{
					{"srsName", xmlNode.SelectSingleNode("srsName")},
					{"srsID", xmlNode.SelectSingleNode("srsID")},
					{"srsProj4String", xmlNode.SelectSingleNode("srsProj4String")},
					{"srsScope", xmlNode.SelectSingleNode("srsScope")},
					{"srsArea", xmlNode.SelectSingleNode("srsArea")},
					{"srsUnit", xmlNode.SelectSingleNode("srsUnit")},
					{"srsDatum", xmlNode.SelectSingleNode("srsDatum")},
					{"srsEllipsoid", xmlNode.SelectSingleNode("srsEllipsoid")},
					{"srsPrimeMeridian", xmlNode.SelectSingleNode("srsPrimeMeridian")},
					{"srsRevisionDate", xmlNode.SelectSingleNode("srsRevisionDate")}
				};

				// Lists the missing tags in a builder, but the loop above does not stop; the
				// InnerText reads that follow still use the same entries.
				if (xmlChildNodes.Values.Contains(null))
				{
					var stringBuilder = new StringBuilder();
					stringBuilder.AppendLine("The following crs tags are missing from ProjectionList.xml file:");
					foreach (var node in xmlChildNodes.Where(item => item.Value == null))
					{
						stringBuilder.AppendLine("<" + node.Key + "/><" + node.Key + "/>");
					}
				}

				// Gets all child nodes from the SRS node
				var srsName = xmlChildNodes["srsName"].InnerText;
				var identifier = xmlChildNodes["srsID"].InnerText;
				var proj4String = xmlChildNodes["srsProj4String"].InnerText;
				var srsScope = xmlChildNodes["srsScope"].InnerText;
				var srsArea = xmlChildNodes["srsArea"].InnerText;
				var srsUnit = xmlChildNodes["srsUnit"].InnerText;
				var srsDatum = xmlChildNodes["srsDatum"].InnerText;
				var srsEllipsoid = xmlChildNodes["srsEllipsoid"].InnerText;
				var srsPrimeMeridian = xmlChildNodes["srsPrimeMeridian"].InnerText;
				var srsRevisionDateString = xmlChildNodes["srsRevisionDate"].InnerText;

				// Attempts to convert the date string to a date time.
				var parseSuccess = DateTime.TryParseExact(srsRevisionDateString, "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var srsRevisionDate);
				var srsRevisionDateFormattedString = string.Empty;

				// Gets the formatted date for display 
				if (parseSuccess)
				{
					// Formats the date and time in the current culture and keeps the text before
					// the first space. In en-US, "3/7/2015 12:00:00 AM" gives "3/7/2015".
					srsRevisionDateFormattedString = srsRevisionDate.ToString(CultureInfo.CurrentCulture).Split(' ')[0];
				}

				if (isSearching && !srsName.ToLower(CultureInfo.CurrentCulture).ContainsOrdinal(searchString) &&
					!identifier.ToLower(CultureInfo.CurrentCulture).ContainsOrdinal(searchString) && !includeAll)
				{
					return null;
				}

				// Text holds three columns: the localized name, the identifier as ProjectionItem
				// formats it for display, and the raw identifier. Tag also holds the raw
				// identifier, which is what the client sends back as the value.
				var cspTreeViewItem = new CoordinateSystemPreferencesTreeViewItem { Text = new List<string>() };
				cspTreeViewItem.Text.Add(Dxp.Internal.Utilities.Localization.Format("{0}", srsName));
				cspTreeViewItem.Text.Add(ProjectionItem.ConvertToIdentifierForDisplay(identifier));
				cspTreeViewItem.Text.Add(identifier);
				// Leaves are always checked, so every group that survives pruning ends up checked
				// as well.
				cspTreeViewItem.Checked = true;
				cspTreeViewItem.Tag = identifier;
				cspTreeViewItem.Proj4Parameters = proj4String;
				cspTreeViewItem.Scope = srsScope;
				cspTreeViewItem.RevisionDate = srsRevisionDateFormattedString;
				cspTreeViewItem.Area = srsArea;
				cspTreeViewItem.PrimeMeridian = srsPrimeMeridian;
				cspTreeViewItem.Unit = srsUnit;
				cspTreeViewItem.Datum = srsDatum;
				cspTreeViewItem.Ellipsoid = srsEllipsoid;
				cspTreeViewItem.Level = currentLevel;

				// When an identifier appears more than once in the XML, every copy stays in the
				// tree, but tooltips use the first one found.
				if (!_leavesDictionary.ContainsKey(identifier))
				{
					_leavesDictionary.Add(identifier, cspTreeViewItem);
				}

				return cspTreeViewItem;
			}

			// A group node needs a displayName attribute. Nodes without attributes, such as text
			// or comment nodes, have Attributes null and return null at the end.
			if (xmlNode.Attributes?["displayName"] != null)
			{
				var displayName = xmlNode.Attributes["displayName"].Value;
				var currentCspTreeViewItem = new CoordinateSystemPreferencesTreeViewItem(new List<string> { displayName });
				currentCspTreeViewItem.Level = currentLevel;
				// The group keeps its own level and its children get one more. A group at 0 has
				// leaves at 1.
				currentLevel++;
				var allLeafsChecked = true;

				foreach (XmlNode childNode in xmlNode.ChildNodes)
				{
					// Once a group's name matches the search, includeAll is passed down, so all of
					// its descendants are kept regardless of their own names.
					var childIncludeAll = includeAll || isSearching && displayName.ToLower(CultureInfo.CurrentCulture).ContainsOrdinal(searchString);
					var cspTreeViewItem = GetTreeNodeFromXmlNode(childNode, childIncludeAll, searchString, currentLevel);

					if (cspTreeViewItem != null)
					{
						allLeafsChecked &= cspTreeViewItem.Checked;
						currentCspTreeViewItem.Nodes.Add(cspTreeViewItem);
					}
				}

				currentCspTreeViewItem.Checked = allLeafsChecked;

				// Returning null for a group with no kept children prunes empty branches all the
				// way up, because the parent also skips null results.
				if (currentCspTreeViewItem.Nodes.Count == 0)
				{
					return null;
				}

				return currentCspTreeViewItem;
			}

			return null;
		}
	}

	/// <summary>
	/// The player-hosted variant sets IsWebPlayer. That switches every style lookup to the Dialog
	/// containment, and the flag is also sent to the client.
	/// </summary>
	internal sealed class CoordinateSystemPreferencesWebViewControl : WebViewControl<DocumentNode, CoordinateSystemPreferencesWebView>
	{
		public CoordinateSystemPreferencesWebViewControl(DocumentNode documentNode) : base(documentNode)
		{
			View.IsWebPlayer = true;
		}
	}
}
