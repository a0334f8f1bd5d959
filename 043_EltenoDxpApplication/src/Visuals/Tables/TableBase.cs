/*
 * Abstract base for pivot and data tables that adds table-specific style handling on top of
 * Visualization. When style overrides from documents older than persistence version 46.0 are
 * loaded, rules for a fixed set of total and header containment nodes are dropped and a fixed set
 * of color and font properties is stripped from every remaining rule. Override style sheets are
 * built after ordering the rules with RuleOrder, and a font style sheet supplied by a derived
 * class through GetFontOverrideRules is combined with them. BuildFontAss is the helper for writing
 * such font rules as text.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	/// <summary>
	/// The abstract base class representing a pivot or a data table.
	/// </summary>
	[Serializable]
	[ApiVersion("10.0.0")]
	[PersistenceVersion(36, 0)]
	[PersistenceCompatibilityTypeAdded(36, 0)]
	public abstract class TableBase : Visualization
	{
		/// <summary>
		/// Properties stripped from every rule in pre-46.0 style overrides.
		/// </summary>
		internal static readonly string[] AddedTableStylingProperties = new[]{
			"background-color",
			"color",
			"font-weight",
			"font-style"};

		/// <summary>
		/// Containment nodes whose rules are dropped whole from pre-46.0 style overrides.
		/// </summary>
		internal static readonly string[] AddedTableStylingLevelContainmentNodes = new[] {
			"visual-content table-cell.row-header.grand-total-row",
			"visual-content table-cell.row-header.sub-total",
			"visual-content table-cell.row-header.top-left-header",
			"visual-content table-cell.value-cell.grand-total-column",
			"visual-content table-cell.column-header.grand-total-column",
			"visual-content table-cell.value-cell.grand-total-row",
			"visual-content table-cell.value-cell.sub-total"};

		internal const int MaxRowHeight = 100;
		internal const int MinRowHeight = 1;

		internal abstract PixelPoint InternalScrollPosition { get; set; }

		/// <summary>
		/// Constructs a new default instance of TableBase.
		/// </summary>
		[Protected]
		internal TableBase()
			: base()
		{
		}

		/// <summary>
		/// This serialization constructor is called when object data will be deserialized.
		/// Do not use this constructor directly. It must exist so that object deserialization 
		/// works correctly.
		/// </summary>
		[Protected]
		internal TableBase(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		[Protected]
		internal virtual Trigger GetContextMenuTriggerCore()
		{
			// The returned trigger fires when this visual's StyleSheet property changes.
			return Trigger.CreatePropertyTrigger(this, VisualContent.PropertyNames.StyleSheet);
		}

		internal override string TransformStyleOverrides(PersistenceVersionAttribute persistenceVersion, string styleOverridesJson)
		{
			styleOverridesJson = base.TransformStyleOverrides(persistenceVersion, styleOverridesJson);
			if (persistenceVersion.IsLessThan(46, 0) && styleOverridesJson != null)
			{
				// A non-empty JSON text without a 'rules' key makes the StyleBundle constructor
				// throw ArgumentException; an empty string yields an empty bundle.
				var bundle = new StyleBundle(styleOverridesJson);

				foreach (string containmentNode in AddedTableStylingLevelContainmentNodes)
				{
					bundle.RemoveContainmentNode(containmentNode);
				}

				// The returned string is rebuilt from the bundle only when RemoveProperties
				// reports that a property was removed; otherwise the text from the base transform
				// is returned.
				if (bundle.RemoveProperties(AddedTableStylingProperties))
				{
					styleOverridesJson = bundle.ToJson();
				}
			}
			return styleOverridesJson;
		}

		internal override StyleSheet GetOverrideStyleSheet(JsonBundle styleOverrideBundle)
		{
			// The rules are ordered before the base class builds the plot's style sheet from the
			// bundle.
			RuleOrder.Sort(styleOverrideBundle);
			StyleSheet plotStyle = base.GetOverrideStyleSheet(styleOverrideBundle);
			StyleSheet fontStyleSheet = GetFontOverrideStyleSheet();
			if (fontStyleSheet == null)
			{
				return plotStyle;
			}
			// With no font rules the plot's sheet is returned alone; otherwise the plot's sheet is
			// added as an override on the font sheet.
			return fontStyleSheet.AddOverride(plotStyle);
		}

		internal StyleSheet GetFontOverrideStyleSheet()
		{
			string fontOverrideRules = GetFontOverrideRules();
			if (String.IsNullOrEmpty(fontOverrideRules))
			{
				return null;
			}
			return StyleSheet.Parse(fontOverrideRules);
		}

		internal virtual string GetFontOverrideRules()
		{
			// This base returns no rules, so no font sheet is created unless a derived class
			// supplies some.
			return String.Empty;
		}

		internal static void BuildFontAss(FontInfo font, string selector, StringBuilder builder)
		{
			// A null font writes nothing, so callers can pass any table or header font without
			// checking it first.
			if (font.IsNull)
			{
				return;
			}
			builder.Append(selector);
			builder.Append("\r\n");
			// The doubled braces are escaped literal braces, so the output is the selector, a line
			// break, then the font's text inside braces, followed by a line break.
			builder.Append(Localization.FormatInvariant("{{\r\n{0}}}", font.ToAssString()));
			builder.Append("\r\n");
		}
	}
}
