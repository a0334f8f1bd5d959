/*
 * Runs the server side of a browser dialog that edits a document's custom styles. The control
 * builds a JSON bundle for the dialog holding the current settings, default values read from the
 * resolved style sheet and, on first open, font lists. The client calls back with ShowEditor,
 * CloseEditor or StyleChange. A StyleChange is written into the document's CustomStylesJson.
 * Property triggers on CustomStylesJson and UseCustomStyles then queue update or close scripts,
 * but only while the editor is flagged visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Framework
{
	[DoNotUseOutsideAssembly]
	internal sealed class StylingEditorWebControl : WebControlBase
	{
		/// <summary>
		/// These names are added to the installed families and to the preferred fonts, so they are
		/// never reported as missing.
		/// </summary>
		private static readonly List<string> ApplicationFonts = new List<string>
		{
			"Roboto",
			"Roboto Light"
		};

		private readonly Document document;
		/// <summary>
		/// Set true by ShowStyleEditor and false by the CloseEditor callback; both trigger handlers
		/// return early while it is false, so no scripts are queued for a closed dialog.
		/// </summary>
		private bool editorVisible;
		/// <summary>
		/// Generation number last received in a StyleChange callback; reset to 0 when the editor
		/// opens and sent back in every argument bundle.
		/// </summary>
		private int lastKnownClientGeneration;
		/// <summary>
		/// Node the client reported when it last closed; it is passed to the next create call, or
		/// an empty string if none was reported yet.
		/// </summary>
		private string lastVisibleContainmentNode;
		public StylingEditorWebControl(Document document)
		{
			this.document = document;

			// Runs UpdateStyleChanges on every change of CustomStylesJson, including the change
			// made by the StyleChange callback itself.
			EventManager.AddEventHandler(UpdateStyleChanges, Trigger.CreatePropertyTrigger(Document,
				Document.PropertyNames.CustomStylesJson));
			EventManager.AddEventHandler(UpdateCustomStyleActive,
				Trigger.CreatePropertyTrigger(Document, Document.PropertyNames.UseCustomStyles));
		}

		protected override bool IsScriptNode => true;

		internal Document Document => document;

		/// <summary>
		/// Create lists of the font family names that can be chosen in the UI and that are used by the custom styles.
		/// </summary>
		/// <returns>A tuple of five lists:
		/// - The preferred fonts, including the application fonts, sorted.
		/// - The fonts used by the custom styles, sorted.
		/// - All installed font families and application fonts, including the missing ones, sorted.
		/// - The preferred or used font families that are not installed.
		/// - The fallback families of the missing font families.</returns>
		public static Tuple<List<string>, List<string>, List<string>, List<string>, List<string>> GetFontFamilyNames(
			Document document)
		{
			// Union removes duplicates, so an application font that is also installed appears
			// once.
			var preloadedFontFamilies = SfFontFamily.Families.Select(ff => ff.Name).Union(ApplicationFonts).ToList();
			var usedCustomFonts = document.GetAllCustomStyleFonts().ToList();
			usedCustomFonts.Sort(string.Compare);
			var preferredFonts = document.GetService<PreferenceManager>().GetPreference<ApplicationPreferences>()
				.PreferredFonts.Union(ApplicationFonts).ToList();
			preferredFonts.Sort(string.Compare);

			// Example: preferred {Arial, Roboto, Roboto Light}, used {Foo}, installed {Arial,
			// Roboto}; the preloaded list already has Roboto Light from the union, so missing is
			// {Foo}.
			var missingFontFamilies = preferredFonts.Union(usedCustomFonts).Except(preloadedFontFamilies).ToList();
			// Each missing name yields the family name of the 9-point regular font created for it,
			// so this list stays index-aligned with the missing list.
			var missingFontReplacements = missingFontFamilies
				.Select(n => FontInfo.SafeCreateCachedFont(SfFontFamily.GetFamily(n), 9, SfFontStyle.Regular).FontFamily.Name).ToList();
			// Missing names are appended only after the replacements are computed, then the full
			// list is sorted again, so the client can offer them too.
			preloadedFontFamilies.AddRange(missingFontFamilies);
			preloadedFontFamilies.Sort(string.Compare);

			return new Tuple<List<string>, List<string>, List<string>, List<string>, List<string>>(
				preferredFonts, usedCustomFonts, preloadedFontFamilies, missingFontFamilies, missingFontReplacements);
		}

		/// <summary>
		/// Handles the three dialog callbacks and returns true for them; any other identifier is
		/// passed to the base class.
		/// </summary>
		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			switch (callbackIdentifier)
			{
				case "ShowEditor":
					ShowStyleEditor();
					return true;
				case "CloseEditor":
					// CloseEditor arguments are JSON carrying the node that was current in the
					// dialog.
					var data = JsonBundle.Deserialize(arguments);
					lastVisibleContainmentNode = data.GetString("currentNode");
					editorVisible = false;
					return true;
				case "StyleChange":
					var bundle = JsonBundle.Deserialize(arguments);
					// The generation is stored before CustomStylesJson is assigned, because that
					// assignment fires UpdateStyleChanges, whose arguments echo
					// lastKnownClientGeneration.
					lastKnownClientGeneration = bundle.GetInt("generation");

					// The whole settings sub-bundle replaces the document's custom styles JSON;
					// nothing is merged.
					document.CustomStylesJson = bundle.GetBundle("settings").ToJson();
					return true;
				default:
					return base.ApplyActionCore(callbackIdentifier, arguments);
			}
		}

		protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
		{
			base.GetContentInitializationScripts(scriptBuilder);
			// Registers the client dialog script against this control's Id.
			scriptBuilder.AppendFormat("Elteno.Visuals.CustomStylingDialog.initialize('{0}');",
				Id);
		}

		/// <summary>
		/// Returns defaultValue when the variable is absent or its expression gives no value of
		/// type T in env.
		/// </summary>
		private static T GetVariableValueOrDefault<T>(StyleSheet styleSheet, StyleExpressionEnvironment env,
			string name, T defaultValue)
		{
			T val;
			StyleExpression expr;
			return styleSheet.Variables.TryGetValue(name, out expr) && expr.TryGetValue(env, out val) ? val : defaultValue;
		}

		/// <summary>
		/// ShowStyleEditor passes true; UpdateStyleChanges passes false, so its update bundles
		/// carry no font lists.
		/// </summary>
		private string CreateScriptArguments(bool includeFontList)
		{
			var bundle = new JsonBundle();
			bundle["id"] = Id;
			// CustomStylesJson is deserialized again on each call, so the bundle reflects the
			// document's current value.
			bundle["settings"] = JsonBundle.Deserialize(document.CustomStylesJson);
			bundle["defaultValues"] = GetDefaultValues();
			bundle["generation"] = lastKnownClientGeneration;
			if (includeFontList)
			{
				(List<string> preferred, List<string> custom, List<string> applicationFonts, List<string> missing,
					List<string> missingReplacements) = GetFontFamilyNames(
					document);
				bundle["fontList"] = applicationFonts;
				bundle["preferredFontList"] = preferred;
				bundle["customFontList"] = custom;
				bundle["missingFontList"] = missing;
				bundle["missingFontReplacements"] = missingReplacements;
			}

			return bundle.ToJson();
		}

		private JsonBundle GetDefaultValues()
		{
			var styleSheet = Document.StyleManager.StyleSheet;
			var env = StyleExpressionEnvironment.Create(styleSheet, null);

			var json = new JsonBundle();
			var styleEditor = new JsonBundle();
			// Any theme other than DarkSfx is reported as the light base theme.
			styleEditor["baseTheme"] = Document.CurrentKnownTheme == KnownTheme.DarkSfx ? Themes.DarkSfx.Name : Themes.LightSfx.Name;

			// Luminance is fixed at 0.5 whatever the style sheet holds; with neither h nor s
			// defined the base colour is FromHsl(0, 0, 0.5).
			var hue = GetVariableValueOrDefault(styleSheet, env, "h", 0f);
			var sat = GetVariableValueOrDefault(styleSheet, env, "s", 0f);
			var lum = 0.5f;
			styleEditor["baseColor"] = ColorInfo.FromHsl(hue, sat, lum).ToCssColor();

			styleEditor["accentColor"] = GetVariableValueOrDefault(styleSheet, env, "accent3", new ColorInfo(38, 162, 237)).ToCssColor();

			var vizArea = Box.CreatePath(ContainmentModel.Visual, styleSheet);
			// Sum of the Visual box's right and top margins, for example 4 and 6 give 10.
			styleEditor["visualizationMargin"] = vizArea.MarginRight + vizArea.MarginTop;

			styleEditor["activeVisualizationBorderColor"] = GetVariableValueOrDefault(styleSheet, env, "visual-active-border-color", new ColorInfo(142, 142, 142)).ToCssColor();
			styleEditor["activePageTabBackgroundColor"] = GetVariableValueOrDefault(styleSheet, env, "page-tab-active-background-color", new ColorInfo(142, 142, 142)).ToCssColor();
			styleEditor["font-family"] = GetVariableValueOrDefault<string>(styleSheet, env, "customFontFamily", null);
			styleEditor["color"] = GetVariableValueOrDefault(styleSheet, env, "customFontColor", new ColorInfo(0, 0, 0)).ToCssColor();

			json["general"] = styleEditor;

			// Each entry pairs a containmentNode name the client knows with a box bundle of values
			// read from the style sheet; the list keeps the order the entries are added in.
			var rules = new List<JsonBundle>();

			var rule = new JsonBundle();
			var builder = new StyleSettingsBuilder(rule, ContainmentModel.PageNavigationBar, styleSheet);
			builder.SetFontFamily().SetFontSize().SetColor();
			var pageSettings = new JsonBundle();
			pageSettings["containmentNode"] = "page-navigation-bar";
			pageSettings["box"] = rule;
			rules.Add(pageSettings);

			rule = new JsonBundle();
			builder = new StyleSettingsBuilder(rule, ContainmentModel.VisualizationArea, styleSheet);
			builder.SetBackgroundColor().SetPadding(WebControlResources.StylingEditor_VisAreaPaddingTitle);
			pageSettings = new JsonBundle();
			pageSettings["containmentNode"] = "visualization-area";
			pageSettings["box"] = rule;
			rules.Add(pageSettings);

			rule = new JsonBundle();
			var pageBox = Box.CreatePath(ContainmentModel.Page, styleSheet);
			builder = new StyleSettingsBuilder(rule, ContainmentModel.Visual, styleSheet);
			// Transparent visual backgrounds are disabled in the dialog whenever the page
			// background is transparent.
			builder.SetFontFamily().SetFontSize().SetColor().SetFontStyle().SetFontWeight().SetBackgroundColor(null, pageBox.BackgroundColor.IsTransparent).SetBorderStyle().SetBorderWidth().SetBorderColor().SetBorderRadius().SetPadding();

			pageSettings = new JsonBundle();
			pageSettings["containmentNode"] = "visual";
			pageSettings["box"] = rule;
			rules.Add(pageSettings);

			rule = new JsonBundle();
			// Path for table cells inside tabular content; the odd-row pseudo class is added
			// before the builder reads it, which is why the Box constructor is used instead of a
			// node.
			var tableCell = Box.CreatePath(ContainmentModel.TableCell[ContainmentModel.TabularContent], styleSheet);
			tableCell.AddPseudoClass("odd-row");
			builder = new StyleSettingsBuilder(rule, tableCell);
			builder.SetBackgroundColor(WebControlResources.StylingEditor_BackgroundColorOddTableCells);

			pageSettings = new JsonBundle();
			pageSettings["containmentNode"] = "table-cell:odd-row";
			pageSettings["box"] = rule;
			rules.Add(pageSettings);

			rule = new JsonBundle();
			builder = new StyleSettingsBuilder(rule, ContainmentModel.VisualTitle, styleSheet);
			builder.SetFontFamily().SetFontSize().SetFontWeight().SetFontStyle().SetTextAlign()
				.SetColor().SetBackgroundColor()
				.SetMargin().SetPadding().SetBorderStyle().SetBorderWidth().SetBorderRadius().SetBorderColor();

			pageSettings = new JsonBundle();
			pageSettings["containmentNode"] = "visual-title";
			pageSettings["box"] = rule;
			rules.Add(pageSettings);

			rule = new JsonBundle();
			var scaleContent = ContainmentModel.ScaleArea[ContainmentModel.VisualContent];
			builder = new StyleSettingsBuilder(rule, scaleContent, styleSheet);
			builder.SetFontFamily().SetFontSize().SetColor();

			pageSettings = new JsonBundle();
			pageSettings["containmentNode"] = "scale-area";
			pageSettings["box"] = rule;
			rules.Add(pageSettings);

			rule = new JsonBundle();
			// Scale lines and ticks are shapes, so only their stroke colour is read, and each gets
			// its own title.
			var shapeBuilder = new ShapeSettingsBuilder(rule, ContainmentModel.ScaleLine[scaleContent], styleSheet);
			shapeBuilder.SetStroke();
			rule["stroke_title"] = WebControlResources.StyleEditor_LineColor;

			pageSettings = new JsonBundle();
			pageSettings["containmentNode"] = "scale-line";
			pageSettings["box"] = rule;
			rules.Add(pageSettings);

			rule = new JsonBundle();
			shapeBuilder = new ShapeSettingsBuilder(rule, ContainmentModel.ScaleTick[scaleContent], styleSheet);
			shapeBuilder.SetStroke();
			rule["stroke_title"] = WebControlResources.StyleEditor_TickColor;

			pageSettings = new JsonBundle();
			pageSettings["containmentNode"] = "scale-tick";
			pageSettings["box"] = rule;
			rules.Add(pageSettings);

			pageSettings = new JsonBundle();
			pageSettings["containmentNode"] = "axis-tray";
			rule = new JsonBundle();
			var axisTrayArea = ContainmentModel.AxisTray[ContainmentModel.AxisTrayArea];
			builder = new StyleSettingsBuilder(rule, axisTrayArea, styleSheet);
			builder.SetFontFamily().SetFontSize().SetFontWeight().SetFontStyle().SetColor();
			pageSettings["box"] = rule;
			rules.Add(pageSettings);

			rule = new JsonBundle();
			builder = new StyleSettingsBuilder(rule, ContainmentModel.Annotation, styleSheet);
			// Passing true always disables a transparent annotation background in the dialog.
			builder.SetFontFamily().SetFontSize().SetColor().SetFontStyle().SetFontWeight()
				.SetBackgroundColor(null, true)
				.SetBorderStyle().SetBorderWidth().SetBorderColor().SetPadding();

			pageSettings = new JsonBundle();
			pageSettings["containmentNode"] = "annotation";
			pageSettings["box"] = rule;
			rules.Add(pageSettings);

			json["rules"] = rules;

			return json;

		}

		/// <summary>
		/// Fluent helper: each setter writes CSS-named keys read from one resolved box into the
		/// shared bundle and returns this for chaining. Keys with an underscore, such as
		/// background_title, are dialog labels and flags, not CSS properties.
		/// </summary>
		private class StyleSettingsBuilder
		{
			private readonly IBoxStyle box;
			private readonly JsonBundle bundle;

			public StyleSettingsBuilder(JsonBundle bundle, ContainmentModel.INode node, StyleSheet styleSheet)
				: this(bundle, Box.CreatePath(node, styleSheet))
			{
			}

			public StyleSettingsBuilder(JsonBundle bundle, Box box)
			{
				this.bundle = bundle;
				this.box = box;

			}

			public StyleSettingsBuilder SetBackgroundColor(string title = null, bool disableTransparent = false)
			{
				if (!string.IsNullOrEmpty(title))
				{
					bundle["background_title"] = title;
				}
				bundle["background_disable_transparent"] = disableTransparent;

				bundle["background-color"] = box.BackgroundColor.ToCssColor();
				return this;
			}

			public StyleSettingsBuilder SetBorderColor()
			{
				bundle["border-top-color"] = box.BorderTopColor.ToCssColor();
				bundle["border-right-color"] = box.BorderRightColor.ToCssColor();
				bundle["border-bottom-color"] = box.BorderBottomColor.ToCssColor();
				bundle["border-left-color"] = box.BorderLeftColor.ToCssColor();
				return this;
			}

			public StyleSettingsBuilder SetBorderRadius()
			{
				// Only the X component of each corner radius is sent.
				bundle["border-top-left-radius"] = box.BorderTopLeftRadius.X;
				bundle["border-top-right-radius"] = box.BorderTopRightRadius.X;
				bundle["border-bottom-left-radius"] = box.BorderBottomLeftRadius.X;
				bundle["border-bottom-right-radius"] = box.BorderBottomRightRadius.X;
				return this;
			}

			public StyleSettingsBuilder SetBorderStyle()
			{
				// hack to simulate a CSS rule for setting border-style: a solid border will be rendered if border style is not BorderStyle.None
				bundle["border-style"] = box.BorderStyle == BorderStyle.None ? "none" : "solid";
				return this;
			}

			public StyleSettingsBuilder SetBorderWidth()
			{
				bundle["border-top-width"] = box.BorderTopWidthRaw;
				bundle["border-right-width"] = box.BorderRightWidthRaw;
				bundle["border-bottom-width"] = box.BorderBottomWidthRaw;
				bundle["border-left-width"] = box.BorderLeftWidthRaw;
				return this;
			}

			public StyleSettingsBuilder SetColor()
			{
				bundle["color"] = box.Color.ToCssColor();
				return this;
			}

			public StyleSettingsBuilder SetFontFamily()
			{
				bundle["font-family"] = box.FontFamily;
				return this;
			}

			public StyleSettingsBuilder SetFontSize()
			{
				// The box font size is in pixels; it is converted to points and rounded before
				// sending.
				bundle["font-size"] = Math.Round(FontInfo.PixelsToPoints(box.FontSize));
				return this;
			}

			public StyleSettingsBuilder SetFontStyle()
			{
				// Enum values go out as their names.
				bundle["font-style"] = box.FontStyle.ToString();
				return this;
			}

			public StyleSettingsBuilder SetFontWeight()
			{
				bundle["font-weight"] = box.FontWeight.ToString();
				return this;
			}

			public StyleSettingsBuilder SetMargin()
			{
				bundle["margin-top"] = box.MarginTop;
				bundle["margin-right"] = box.MarginRight;
				bundle["margin-bottom"] = box.MarginBottom;
				bundle["margin-left"] = box.MarginLeft;
				return this;
			}

			public StyleSettingsBuilder SetPadding(string title = null)
			{
				if (!string.IsNullOrEmpty(title))
				{
					bundle["padding_title"] = title;
				}
				bundle["padding-top"] = box.PaddingTop;
				bundle["padding-right"] = box.PaddingRight;
				bundle["padding-bottom"] = box.PaddingBottom;
				bundle["padding-left"] = box.PaddingLeft;
				return this;
			}

			public StyleSettingsBuilder SetTextAlign()
			{
				bundle["text-align"] = box.TextAlign.ToString();
				return this;
			}
		}

		/// <summary>
		/// Same fluent pattern as StyleSettingsBuilder, but reads a resolved Shape for a node
		/// instead of a Box.
		/// </summary>
		private class ShapeSettingsBuilder
		{
			private readonly JsonBundle bundle;
			private readonly Shape shape;
			public ShapeSettingsBuilder(JsonBundle bundle, ContainmentModel.INode node, StyleSheet styleSheet)
			{
				this.bundle = bundle;
				shape = Shape.CreatePath(node, styleSheet);
			}

			public ShapeSettingsBuilder SetStroke()
			{
				// Sends the string "None" when the shape has no stroke colour.
				bundle["stroke"] = shape.StrokeColor.HasValue ? shape.StrokeColor.Value.ToCssColor() : "None";
				return this;
			}
		}

		/// <summary>
		/// Turns custom styles on, resets the generation counter to 0, marks the editor visible,
		/// and queues the create script with the full argument bundle, including the font lists.
		/// </summary>
		private void ShowStyleEditor()
		{
			document.UseCustomStyles = true;
			lastKnownClientGeneration = 0;
			editorVisible = true;
			// CreateScriptArguments runs when the delegate is invoked, not when it is created
			// here.
			Action<StringBuilder> invocation = delegate (StringBuilder sb) {
				sb.AppendFormat(
					"Elteno.Visuals.CustomStylingDialog.create({0}, '{1}');",
					CreateScriptArguments(true), HttpUtility.JavaScriptStringEncode(lastVisibleContainmentNode ?? string.Empty));
			};

			EnqueueScript(nameof(ShowStyleEditor), invocation);
		}

		/// <summary>
		/// While the editor is visible, a switch of UseCustomStyles to false queues a close script;
		/// switching it on queues nothing.
		/// </summary>
		private void UpdateCustomStyleActive()
		{
			if (!editorVisible)
			{
				return;
			}

			if (!document.UseCustomStyles)
			{
				Action<StringBuilder> invocation = delegate (StringBuilder sb) {
					sb.AppendFormat(
						"Elteno.Visuals.CustomStylingDialog.close();"
					);
				};

				// Uses the same queue key as UpdateStyleChanges, so both handlers share one key.
				EnqueueScript(nameof(ShowStyleEditor) + "_update" + Id, invocation);
			}

		}
		/// <summary>
		/// While the editor is visible, queues an update carrying the current settings and echoed
		/// generation, without font lists.
		/// </summary>
		private void UpdateStyleChanges()
		{
			if (!editorVisible)
			{
				return;
			}
			Action<StringBuilder> invocation = delegate (StringBuilder sb) {
				sb.AppendFormat(
					"Elteno.Visuals.CustomStylingDialog.instance.update({0});",
					CreateScriptArguments(false));
			};
			// An empty or null custom styles JSON closes the dialog instead of updating it.
			if (string.IsNullOrEmpty(Document.CustomStylesJson))
			{
				invocation = delegate (StringBuilder sb) {
					sb.AppendFormat(
						"Elteno.Visuals.CustomStylingDialog.close();");
				};
			}

			EnqueueScript(nameof(ShowStyleEditor) + "_update" + Id, invocation);
		}
	}
}
