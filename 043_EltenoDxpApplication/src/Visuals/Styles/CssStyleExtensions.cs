/*
 * Turns a parsed style sheet into CSS text, and offers a few helpers for HTML output and for
 * walking up the box tree. The document path writes two blocks of default values scoped to the
 * style root class, then one block per rule, with each selector prefixed by that class. The
 * override path skips the defaults and prefixes selectors with "#" plus the container id instead.
 * Both paths share one private generator, and only properties in the fixed list are written. The
 * result is wrapped in a JsonBundle under "css", or returned as UTF-8 bytes for the built-in
 * theme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using INode = Elteno.Dxp.Framework.Styles.ContainmentModel.INode;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Application.Visuals.Styles
{
	internal static class CssStyleExtensions
	{
		/// <summary>
		/// Every element gets this class, and ElementCssPrefix plus an element name gives its
		/// per-element class, as built in DrawingStyleExtensions.GetHtmlCssClasses.
		/// </summary>
		public const string ElementCssClass = "sf-element";
		public const string ElementCssPrefix = ElementCssClass + "-";
		public const string StyleRootCssClass = "sfc-style-root";


		/// <summary>
		/// Writes an empty style element with id "styleManager" and then a stylesheet link; the
		/// AppendLine afterwards is needed because AppendFormat does not end the line.
		/// </summary>
		public static void AppendHeadIncludes(StringBuilder builder, string defaultThemeUrl)
		{
			builder.AppendLine("<style id=\"styleManager\"></style>");
			builder.AppendFormat("<link rel=\"stylesheet\" href=\"{0}\" type=\"text/css\" />", defaultThemeUrl);
			builder.AppendLine();
		}

		/// <summary>
		/// Passes a null root and container id, which selects document mode: defaults are written
		/// and selectors are scoped by the style root class.
		/// </summary>
		public static JsonBundle GenerateHtmlCssForDocument(this StyleSheet styleSheet)
		{
			using (Timing.BeginBlock("Styles.GenerateHtmlCssForDocument"))
				return GenerateHtmlCss(styleSheet, null, null);
		}


		/// <summary>
		/// When rootNode is not null, containerId must be non-empty, or the private overload throws
		/// InvalidOperation.
		/// </summary>
		public static JsonBundle GenerateHtmlCssForOverride(this StyleSheet styleSheet, INode rootNode, string containerId)
		{
			return GenerateHtmlCss(styleSheet, rootNode, containerId);
		}

		/// <summary>
		/// Starts from the parent, so the box itself never matches, and compares nodes by
		/// reference; returns null when no ancestor has this style node.
		/// </summary>
		public static Box GetAncestor(this Box thisBox, INode styleNode)
		{
			Box parentBox = thisBox.Parent;
			while (parentBox != null && !ReferenceEquals(styleNode, parentBox.StyleNode))
				parentBox = parentBox.Parent;
			return parentBox;
		}

		/// <summary>
		/// Scopes the theme under the class "sfc-default-theme" rather than StyleRootCssClass, and
		/// returns raw bytes instead of a bundle.
		/// </summary>
		public static byte[] GetDefaultThemeCssBytes()
		{
			var text = GenerateHtmlCss(Elteno.Dxp.Framework.Styles.StyleSheet.Parse(Themes.LightSfx.StyleSheetText), "sfc-default-theme", null, null);
			return Encoding.UTF8.GetBytes(text);
		}


		/// <summary>
		/// Returns true only when the property is StrokeWidth itself and its default, compared by
		/// object.Equals, equals the boxed int 1.
		/// </summary>
		private static bool ExcludeFromTheme(this StyledPropertyName styledPropertyName)
		{
			// Exclude default Stroke.Width value
			return ReferenceEquals(styledPropertyName, BoxPropertyNames.StrokeWidth) && Equals(styledPropertyName.DefaultValueAsObject, 1);
		}

		/// <summary>
		/// This list is the only gate for output: default blocks follow its order, and any
		/// declaration whose property is not listed is dropped.
		/// </summary>
		private static IEnumerable<StyledPropertyName> EnumeratePropertiesTranslatingToCss()
		{
			yield return BoxPropertyNames.FontFamily;
			yield return BoxPropertyNames.FontSize;
			yield return BoxPropertyNames.FontStyle;
			yield return BoxPropertyNames.FontWeight;
			yield return BoxPropertyNames.TextAlign;
			yield return BoxPropertyNames.FontVariant;
			yield return BoxPropertyNames.Color;
			yield return BoxPropertyNames.BackgroundColor;
			yield return BoxPropertyNames.BackgroundImage;
			yield return BoxPropertyNames.BackgroundRepeat;
			yield return BoxPropertyNames.BackgroundSize;
			yield return BoxPropertyNames.LineHeight;
			yield return BoxPropertyNames.BorderStyle;
			yield return BoxPropertyNames.BorderTopColor;
			yield return BoxPropertyNames.BorderRightColor;
			yield return BoxPropertyNames.BorderBottomColor;
			yield return BoxPropertyNames.BorderLeftColor;
			yield return BoxPropertyNames.BorderTopWidth;
			yield return BoxPropertyNames.BorderRightWidth;
			yield return BoxPropertyNames.BorderBottomWidth;
			yield return BoxPropertyNames.BorderLeftWidth;
			yield return BoxPropertyNames.BorderTopLeftRadius;
			yield return BoxPropertyNames.BorderTopRightRadius;
			yield return BoxPropertyNames.BorderBottomRightRadius;
			yield return BoxPropertyNames.BorderBottomLeftRadius;
			yield return BoxPropertyNames.BoxShadow;
			yield return BoxPropertyNames.PaddingTop;
			yield return BoxPropertyNames.PaddingBottom;
			yield return BoxPropertyNames.PaddingLeft;
			yield return BoxPropertyNames.PaddingRight;
			yield return BoxPropertyNames.MarginTop;
			yield return BoxPropertyNames.MarginBottom;
			yield return BoxPropertyNames.MarginLeft;
			yield return BoxPropertyNames.MarginRight;
			yield return BoxPropertyNames.Stroke;
			yield return BoxPropertyNames.StrokeWidth;
			yield return BoxPropertyNames.Fill;
		}

		private static string GenerateHtmlCss(StyleSheet styleSheet, string styleRootCssClass, INode rootNode, string containerId)
		{
			// With StyleRootCssClass this gives ".sfc-style-root".
			var styleRootClassString = "." + styleRootCssClass;

			StringBuilder builder = new StringBuilder();
			// Writes each pair with no spaces, for example "color:red;".
			Action<string, string> append = (name, valueStr) => { builder.AppendFormat("{0}:{1};", name, valueStr); };
			if (rootNode == null)
			{
				// CSS for style root
				builder.AppendLine(styleRootClassString + "." + ElementCssClass + ",");
				builder.AppendLine(styleRootClassString + " ." + ElementCssClass + " { ");

				// Non-inherited defaults are set on every element, while inherited ones are set
				// once on the root and reach descendants through CSS inheritance.
				foreach (StyledPropertyName propName in EnumeratePropertiesTranslatingToCss().Where(p => !p.Inherited))
					propName.AppendHtmlStyleDefaultValue(append);
				builder.AppendLine(" }");

				builder.AppendLine(styleRootClassString + " { ");
				foreach (StyledPropertyName propName in EnumeratePropertiesTranslatingToCss().Where(p => p.Inherited && !ExcludeFromTheme(p)))
					propName.AppendHtmlStyleDefaultValue(append);
				builder.AppendLine(" }");
			}

			// Selectors of the document style sheet are prefixed with the style root class, selectors of overrides with the container id.
			Func<Selector, string> styleRootSelectorHtmlCss = selector => ContainmentModel.IsStyleRoot(selector.FirstElementName) ? styleRootClassString + selector.HtmlCssSelector : styleRootClassString + " " + selector.HtmlCssSelector;
			// If the selector starts with the root node's own name, the id is joined with no space
			// so it targets the container itself; otherwise a space makes it a descendant
			// selector.
			Func<Selector, string> overrideSelectorHtmlCss = selector =>
			{
				var containerIdSelector = "#" + containerId;
				if (selector.FirstElementName.EqualsOrdinal(rootNode.Name))
					return containerIdSelector + selector.HtmlCssSelector;
				else
					return containerIdSelector + " " + selector.HtmlCssSelector;
			};

			// Keyed by the property's internal name so declarations can be matched by string; a
			// repeated name keeps the last entry.
			Dictionary<string, StyledPropertyName> propertyNamesLookup = new Dictionary<string, StyledPropertyName>();
			foreach (StyledPropertyName styledPropertyName in EnumeratePropertiesTranslatingToCss())
			{
				propertyNamesLookup[((PropertyName)styledPropertyName).Internals.Name] = styledPropertyName;
			}

			Func<Selector, string> selectorHtmlCssSelector = rootNode != null ? overrideSelectorHtmlCss : styleRootSelectorHtmlCss;



			// CSS for rules
			foreach (RuleStatement rule in styleSheet.Rules)
			{
				// A new environment per rule is passed to AppendHtmlStyle so that values are
				// evaluated against this sheet and rule.
				StyleExpressionEnvironment styleExpressionEnvironment = new StyleExpressionEnvironment(styleSheet, rule);
				string cssSelectorString = selectorHtmlCssSelector(rule.Selector);

				builder.Append(cssSelectorString);
				builder.AppendLine("{");
				foreach (StyleDeclaration styleDeclaration in rule.Declarations)
				{
					// Declarations whose expression is an em-unit number are skipped; all other
					// expressions go on to the lookup.
					if (!(styleDeclaration.Expr is NumberExpression expression) || !expression.IsEmUnit)
					{
						if (propertyNamesLookup.TryGetValue(styleDeclaration.PropertyName, out StyledPropertyName propertyName))
						{
							propertyName.AppendHtmlStyle(append, styleExpressionEnvironment);
						}
					}

				}
				// A rule still produces a block, with empty braces, when none of its declarations
				// translate.
				builder.AppendLine("}");
				builder.AppendLine();
			}
			return builder.ToString();
		}

		private static JsonBundle GenerateHtmlCss(StyleSheet styleSheet, INode rootNode, string containerId)
		{
			// Override selectors need the id prefix, so a missing id stops generation before any
			// text is built.
			if (rootNode != null && string.IsNullOrEmpty(containerId))
			{
				throw ExceptionHelper.InvalidOperation("Attempt to generate override CSS without container id.");
			}

			var text = GenerateHtmlCss(styleSheet, StyleRootCssClass, rootNode, containerId);
			return new JsonBundle().Add("css", text);
		}
	}
}
