/*
 * Suggests completions and answers word-classification queries for a style-sheet editor built on a
 * Scintilla control. SetContext rebuilds the lookup tables of elements, pseudo-classes, properties
 * and per-value-type keywords, and remembers the last valid style sheet for its variables.
 * GetAutoCompleteList turns the caret's byte offset into a character offset and has the styler
 * scan the current line into a StyleSheetIntellisenseContext. It then picks candidates from those
 * tables according to where the caret sits. The styler is linked back through SetContext in the
 * constructor, so it can call IsElement, IsFunction, IsProperty and IsMethodInScope while styling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Application.SyntaxHighlight
{
	internal sealed class StyleSheetIntellisense
	{
		private readonly IScintilla scintilla;

		private readonly StyleSheetStyler styler;

		private readonly HashSet<string> allFunctionNames = new HashSet<string>();

		/// <summary>
		/// Color function names offered wherever a color value is accepted; see AddColors.
		/// </summary>
		private readonly string[] colorFunctionsToAutoComplete = {"rgb", "rgba", "hsl", "hsla"};

		/// <summary>
		/// Upper-cased element names, used only for case-insensitive IsElement lookups;
		/// elementNamesToAutocomplete keeps the original spelling for display.
		/// </summary>
		private readonly HashSet<string> elementNames = new HashSet<string>();

		private readonly HashSet<string> elementNamesToAutocomplete = new HashSet<string>();

		private readonly HashSet<string> pseudoClassesToAutocomplete = new HashSet<string>();

		/// <summary>
		/// Upper-cased value keywords per property value type, for IsFunction; the
		/// ...ToAutoComplete twin holds the same words in display case.
		/// </summary>
		private readonly Dictionary<Type, HashSet<string>> functionNamesPerType = new Dictionary<Type, HashSet<string>>();

		private readonly Dictionary<Type, HashSet<string>> functionNamesToAutoCompletePerType = new Dictionary<Type, HashSet<string>>();

		private readonly Set<string> globalMethodNames = new Set<string>();

		private readonly Set<string> methodNames = new Set<string>();

		private readonly Set<string> navigationMethodNames = new Set<string>();

		/// <summary>
		/// Keys are upper-cased property names, including the shorthands, so every lookup must
		/// upper-case its input first.
		/// </summary>
		private readonly Dictionary<string, StyledPropertyName> propertyNames = new Dictionary<string, StyledPropertyName>();

		private readonly HashSet<string> propertyNamesToAutoComplete = new HashSet<string>();

		/// <summary>
		/// Each shorthand maps to one representative longhand, so its value suggestions come from
		/// that longhand's value type; for example, all radius shorthands share the type of
		/// BorderTopLeftRadius.
		/// </summary>
		private readonly Dictionary<string, StyledPropertyName> propertyShortHandsToAutoComplete = new Dictionary<string, StyledPropertyName>()
		                                                                                 	{
		                                                                                 		{"padding", BoxPropertyNames.PaddingTop},
		                                                                                 		{"margin", BoxPropertyNames.MarginTop},
		                                                                                 		{"border-width", BoxPropertyNames.BorderTopWidth},
		                                                                                 		{"border-color", BoxPropertyNames.BorderTopColor},
		                                                                                 		{"border-radius", BoxPropertyNames.BorderTopLeftRadius},
		                                                                                 		{"border-left-radius", BoxPropertyNames.BorderTopLeftRadius},
		                                                                                 		{"border-right-radius", BoxPropertyNames.BorderTopLeftRadius},
		                                                                                 		{"border-top-radius", BoxPropertyNames.BorderTopLeftRadius},
		                                                                                 		{"border-bottom-radius", BoxPropertyNames.BorderTopLeftRadius}
		                                                                                 	};

		/// <summary>
		/// Null until SetContext receives a valid sheet; an invalid sheet leaves the previous one
		/// in place, so variable completion survives while the text is temporarily broken.
		/// </summary>
		private StyleSheet lastKnownValidStyleSheet;

		public StyleSheetIntellisense(IScintilla scintilla, StyleSheetStyler styler)
		{
			this.scintilla = scintilla;
			this.styler = styler;

			// Gives the styler this instance as its context, so it can classify words during
			// PerformStyling.
			styler.SetContext(this);
		}

		public IScintilla Scintilla
		{
			get { return scintilla; }
		}

		public StyleSheetStyler Styler
		{
			get { return styler; }
		}

		public List<string> GetAutoCompleteList(out StyleSheetIntellisenseContext intellisenseContext)
		{
			List<string> autoCompletions = new List<string>();

			int index;
			int startIndex;
			int endIndex;
			// index is treated as a byte offset into the line's encoded bytes; startIndex and
			// endIndex are passed to the styler unchanged.
			string currentLineText = Scintilla.GetCurrentLine(out index, out startIndex, out endIndex);

			int utf16Index = index;
			System.Text.Encoding encoding = Scintilla.Encoding;
			// Differing lengths mean the line has multi-byte characters, so the byte offset must
			// be converted; for example, in UTF-8 the line "é:" is 2 chars but 3 bytes, and byte
			// index 3 becomes char index 2.
			if (currentLineText.Length != encoding.GetByteCount(currentLineText))
			{
				byte[] bytes = encoding.GetBytes(currentLineText);
				utf16Index = encoding.GetCharCount(bytes, 0, index);
			}

			intellisenseContext = Styler.PerformStyling(currentLineText, startIndex, endIndex, utf16Index);

			// Inside a block, the caret is either after a property's ':' (value completion) or at
			// a property name position.
			if (intellisenseContext.IsCaretInDeclarationBlock())
			{
				string leftHandSide;
				if (intellisenseContext.IsCaretInExpression(out leftHandSide))
				{
					StyledPropertyName styledPropertyName;
					// Value suggestions come from the property's value type; a name not in the
					// tables (for example before SetContext) yields no type-based values.
					if (propertyNames.TryGetValue(leftHandSide.ToUpperInvariant(), out styledPropertyName))
					{
						Type valueType = styledPropertyName.GetValueType();

						HashSet<string> alternativesForValues;
						if (functionNamesToAutoCompletePerType.TryGetValue(valueType, out alternativesForValues))
						{
							autoCompletions.AddRange(alternativesForValues);
						}
						// Font families are quoted so names containing spaces stay a single value;
						// only families with a Regular style are offered.
						if ("font-family".Equals(styledPropertyName.Internals.Name, StringComparison.OrdinalIgnoreCase))
						{
							foreach (Elteno.Dxp.Drawing.SfFontFamily family in Elteno.Dxp.Drawing.SfFontFamily.Families)
							{
								if (family.IsStyleAvailable(Elteno.Dxp.Drawing.Enums.SfFontStyle.Regular))
								{
									autoCompletions.Add("\"" + family.Name + "\"");
								}
							}
						}
					}
					// Variables are offered with their "$" prefix, taken from the last valid
					// sheet.
					if (intellisenseContext.InVariable && lastKnownValidStyleSheet != null)
					{
						autoCompletions.AddRange(lastKnownValidStyleSheet.Variables.Select(kvp => "$" + kvp.Key));
					}
				}
				else
				{
					// Not after a ':' inside a block means a property name is expected, so all
					// longhand and shorthand names are offered.
					autoCompletions.AddRange(propertyNamesToAutoComplete);
					autoCompletions.AddRange(propertyShortHandsToAutoComplete.Keys);
				}
			}
			else
			{
				string leftHandSide;
				if (intellisenseContext.IsCaretInExpression(out leftHandSide))
				{
					if (intellisenseContext.InVariable && lastKnownValidStyleSheet != null)
					{
						autoCompletions.AddRange(lastKnownValidStyleSheet.Variables.Select(kvp => "$" + kvp.Key));
					}
				}
				else if (intellisenseContext.InPseudoClassSelector)
				{
					autoCompletions.AddRange(pseudoClassesToAutocomplete);
				}
				else if (!intellisenseContext.IsCaretInComment())
				{
					autoCompletions.AddRange(elementNamesToAutocomplete);
				}
			}

			// The list is sorted with the default string comparer and is not de-duplicated, so a
			// word from two sources can appear twice.
			autoCompletions.Sort();

			return autoCompletions;
		}

		public bool IsElement(string word)
		{
			return elementNames.Contains(word.ToUpperInvariant());
		}

		/// <summary>
		/// When leftHandSide names a known property, only that property's value type's keywords
		/// count. For example, a type with no keyword set registers an empty set, so it answers
		/// false rather than falling back to allFunctionNames.
		/// </summary>
		public bool IsFunction(string leftHandSide, string word)
		{
			StyledPropertyName styledPropertyName;
			HashSet<string> alternativesForValues;
			if (!string.IsNullOrEmpty(leftHandSide) && propertyNames.TryGetValue(leftHandSide.ToUpperInvariant(), out styledPropertyName) && functionNamesPerType.TryGetValue(styledPropertyName.GetValueType(), out alternativesForValues))
			{
				return alternativesForValues.Contains(word.ToUpperInvariant());
			}

			return allFunctionNames.Contains(word.ToUpperInvariant());
		}

		public bool IsMethodInScope(string methodName, bool useGlobalMethodRegistry)
		{
			// These two names are always treated as in scope, whatever the registries hold.
			if ("PruneHierarchy".Equals(methodName, StringComparison.OrdinalIgnoreCase) || "SE".Equals(methodName, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if (useGlobalMethodRegistry)
			{
				// The method registries are scanned linearly with a case-insensitive comparison.
				return globalMethodNames.Any(m => m.Equals(methodName, StringComparison.OrdinalIgnoreCase)) || navigationMethodNames.Any(m => m.Equals(methodName, StringComparison.OrdinalIgnoreCase));
			}

			return methodNames.Any(m => m.Equals(methodName, StringComparison.OrdinalIgnoreCase)) || navigationMethodNames.Any(m => m.Equals(methodName, StringComparison.OrdinalIgnoreCase));
		}

		public bool IsProperty(string word)
		{
			return propertyNames.ContainsKey(word.ToUpperInvariant());
		}

		/// <summary>
		/// Call this before GetAutoCompleteList or any Is... lookup; until it runs, the element,
		/// pseudo-class, property and keyword tables are empty.
		/// </summary>
		public void SetContext(StyleSheet styleSheet, params ContainmentModel.INode[] rootNodes)
		{
			if (styleSheet.IsValid)
			{
				lastKnownValidStyleSheet = styleSheet;
			}

			elementNames.Clear();
			pseudoClassesToAutocomplete.Clear();
			elementNamesToAutocomplete.Clear();
			propertyNames.Clear();
			propertyNamesToAutoComplete.Clear();

			// Shorthands go in first, so a longhand with the same name is skipped below and
			// appears only once.
			foreach (var kvp in propertyShortHandsToAutoComplete)
			{
				propertyNames.Add(kvp.Key.ToUpperInvariant(), kvp.Value);
			}

			pseudoClassesToAutocomplete.AddRange(Elteno.Dxp.Application.Visuals.Styles.PseudoClasses.EnumerateAll());
			// A node is kept when it is, or descends from, one of the root nodes; with no
			// rootNodes, Any is false for every node and no element names are offered.
			elementNamesToAutocomplete.AddRange(ContainmentModel.EnumerateAllNodes().Where(n => rootNodes.Any(rn => ContainmentModel.IsNodeOrDescendant(rn).Invoke(n))).Select(n => n.Name));
			elementNames.AddRange(elementNamesToAutocomplete.Select(n => n.ToUpperInvariant()));

			foreach (StyledPropertyName styledPropertyName in BoxPropertyNames.EnumerateProperties())
			{
				string upperInvariant = styledPropertyName.Internals.Name.ToUpperInvariant();
				if (!propertyNames.ContainsKey(upperInvariant))
				{
					propertyNamesToAutoComplete.Add(styledPropertyName.Internals.Name);
					propertyNames.Add(upperInvariant, styledPropertyName);
				}
			}

			// This loop must run after propertyNames is complete, because it derives keyword sets
			// from the value types of those properties.
			functionNamesPerType.Clear();
			functionNamesToAutoCompletePerType.Clear();
			allFunctionNames.Clear();
			foreach (var kvp in propertyNames)
			{
				Type type = kvp.Value.GetValueType();
				// Only the first property seen for a value type builds its set, and later
				// properties with the same type reuse it. A type matching none of the branches
				// still registers an empty set.
				if (!functionNamesPerType.ContainsKey(type))
				{
					HashSet<string> autoCompleteValues = new HashSet<string>();
					if (type.IsEnum)
					{
						autoCompleteValues.AddRange(type.GetEnumNames());
					}
					else if (typeof(Elteno.Dxp.Framework.Styles.ColorInfo).IsAssignableFrom(type))
					{
						AddColors(autoCompleteValues);
					}
					else if (typeof(bool).IsAssignableFrom(type))
					{
						autoCompleteValues.Add("true");
						autoCompleteValues.Add("false");
					}
					else if (typeof(Elteno.Dxp.Framework.Styles.Paint).IsAssignableFrom(type))
					{
						autoCompleteValues.Add("none");
						autoCompleteValues.Add("currentColor");
						AddColors(autoCompleteValues);
					}
					else if (typeof(Elteno.Dxp.Framework.Styles.BackgroundImage).IsAssignableFrom(type))
					{
						autoCompleteValues.Add("none");
						autoCompleteValues.Add("linear-gradient");
						autoCompleteValues.Add("url");
						autoCompleteValues.AddRange(typeof(GradientDirection).GetEnumNames());
						AddColors(autoCompleteValues);
					}
					else if (typeof(Elteno.Dxp.Framework.Styles.BackgroundRepeat).IsAssignableFrom(type))
					{
						autoCompleteValues.Add("repeat");
						autoCompleteValues.Add("space");
						autoCompleteValues.Add("round");
						autoCompleteValues.Add("no-repeat");
					}
					else if (typeof(Elteno.Dxp.Framework.Styles.BackgroundSize).IsAssignableFrom(type))
					{
						autoCompleteValues.Add("auto");
						autoCompleteValues.Add("contain");
						autoCompleteValues.Add("cover");
					}
					else if (typeof(Elteno.Dxp.Framework.Styles.BoxShadow).IsAssignableFrom(type))
					{
						autoCompleteValues.Add("none");
						autoCompleteValues.Add("box-shadow");
						AddColors(autoCompleteValues);
					}
					else if (typeof(Elteno.Dxp.Framework.Styles.Textorientation).IsAssignableFrom(type))
					{
						autoCompleteValues.Add("none");
						autoCompleteValues.Add("text-orientation");
					}
					else if (typeof(Elteno.Dxp.Framework.Styles.LineHeight).IsAssignableFrom(type))
					{
						autoCompleteValues.Add("normal");
					}

					// The set used for lookups is upper-cased, while the autocomplete set keeps
					// the original spelling.
					HashSet<string> autoCompleteValuesToUpper = new HashSet<string>(autoCompleteValues.Select(w => w.ToUpperInvariant()));
					allFunctionNames.AddRange(autoCompleteValuesToUpper);
					functionNamesPerType.Add(type, autoCompleteValuesToUpper);
					functionNamesToAutoCompletePerType.Add(type, autoCompleteValues);
				}
			}
		}

		private void AddColors(HashSet<string> autoCompleteValues)
		{
			// Adds named colors from the ColorInfo table plus the rgb/rgba/hsl/hsla functions.
			autoCompleteValues.AddRange(Elteno.Dxp.Framework.Styles.ColorInfo.KnownColors.Select(p => p.Key));
			autoCompleteValues.AddRange(colorFunctionsToAutoComplete);
		}
	}
}
