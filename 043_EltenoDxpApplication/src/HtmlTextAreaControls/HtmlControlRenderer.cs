/*
 * Builds the HTML placeholder elements and the JavaScript snippets for property controls
 * (drop-down, label, list box, slider, text box) in an HTML text area. The Render methods write an
 * element whose id is the control's FormattedId, and the Get...Script methods write client calls
 * that take that same id to initialize or refresh it. Item lists are capped at MaxItems, with a
 * leading "none" entry when the value provider asks for one. GetSelectedIndices counts positions
 * the same way, so server indices point at the matching client entries. Text placed inside quoted
 * JavaScript strings goes through EscapeControlChars first.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
	internal static class HtmlControlRenderer
	{
		/// <summary>
		/// Upper bound on the entries sent in a client item list; values beyond it are neither
		/// rendered nor checked for selection.
		/// </summary>
		private const int MaxItems = 1000;
		
		#region HtmlTextArea controls getting rendered and script generation

		/// <summary>
		/// Sends the display names as a JSON bundle to the client initializer, then appends the
		/// update script so the current selection is applied right after initialization. Example: a
		/// "none" alternative plus values A, B gives items ["none text", "A", "B"].
		/// </summary>
		public static string GetDropDownScript(PropertyControl control, HtmlRenderContext context)
		{
			ValueProvider valueProvider = control.ValueProvider;

			var items = new List<string>();
			if (valueProvider.IncludeNoneAlternative)
			{
				items.Add(Properties.Resources.NoneSelectedOptionText);
			}

			foreach (var valueContainer in valueProvider.Values)
			{
				// The count includes the "none" entry, so when it is present at most MaxItems - 1
				// values are added.
				if (items.Count >= MaxItems)
				{
					break;
				}

				items.Add(valueContainer.DisplayName);
			}

			JsonBundle initializer = new JsonBundle();
			initializer["items"] = items.ToArray();
			initializer["hasSizeSet"] = control.HasSizeSet;
			initializer["renderPurpose"] = context.RenderPurpose.ToString();

			StringBuilder s = new StringBuilder();
			s.AppendFormat("Elteno.PropertyControls.DropDown.initialize(\"{0}\",{1});", control.FormattedId, initializer.ToJson());
			s.Append(GetDropDownUpdateScript(control));
			return s.ToString();
		}

		/// <summary>
		/// Sends a single index; zero or several matches become -1. With a "none" alternative and
		/// no match, GetSelectedIndices returns [0], which selects "none". Without that alternative
		/// it returns [], which becomes -1.
		/// </summary>
		public static string GetDropDownUpdateScript(PropertyControl control)
		{
			int selectedIndex = -1;
			IList<int> selectedIndices = GetSelectedIndices(control);
			if (selectedIndices.Count == 1) // if none got selected (maybe out of range), then we'll just select "none"
			{
				selectedIndex = selectedIndices[0];
			}

			StringBuilder s = new StringBuilder();
			// Invariant culture keeps the index, including -1, as plain digits for JavaScript.
			s.AppendFormat(CultureInfo.InvariantCulture, "Elteno.PropertyControls.DropDown.update(\"{0}\",{1});", control.FormattedId, selectedIndex);
			return s.ToString();
		}

		/// <summary>
		/// Writes nothing when there is no data property, matching RenderLabel, which then emits no
		/// span. Otherwise it fills the label with either an img tag whose URL comes from
		/// urlGenerator or the formatted, escaped value text.
		/// </summary>
		public static string GetLabelScript(PropertyControl control, UrlGenerator urlGenerator)
		{
			StringBuilder s = new StringBuilder();
			if (control.DataProperty != null)
			{
				string imageFileName = control.GetImageFileName();
				if (imageFileName != null)
				{
					s.AppendFormat("var label = document.getElementById(\"{0}\");", control.FormattedId);
					// The URL sits in single quotes inside the double-quoted JavaScript string
					// being built.
					s.AppendFormat("label.innerHTML = \"<img src='{0}' ", urlGenerator(imageFileName));
					if (control.HasSizeSet)
					{
						s.AppendFormat(CultureInfo.InvariantCulture, " style='width: {0}px; height: {1}px;'", control.Size.Width, control.Size.Height);
					}

					s.Append("/>\";");
				}
				else
				{
					s.AppendFormat("var label = document.getElementById(\"{0}\");", control.FormattedId);
					// GetLabelContent already HTML-encodes the text; EscapeControlChars then lets
					// it sit inside the double-quoted JavaScript literal.
					s.AppendFormat("label.innerHTML = \"{0}\";", EscapeControlChars(GetLabelContent(control)));
				}
			}

			return s.ToString();
		}

		/// <summary>
		/// The scrollbar is disabled for every render purpose except Display. Item display names
		/// are read inside the suppression scope, which the using block disposes even if
		/// enumeration throws. The selection is then applied with client generation 0.
		/// </summary>
		public static string GetListBoxInitializeScript(PropertyControl control, RenderPurpose renderPurpose)
		{
			StringBuilder s = new StringBuilder();

            JsonBundle initializer = new JsonBundle();
			initializer["SupportsMultiSelect"] = control.SupportsMultiSelect;
            initializer["HasSizeSet"] = control.HasSizeSet;
            initializer["Size"] = control.Size.ToBundle();
			initializer["scrollbarDisabled"] = renderPurpose != RenderPurpose.Display;

			List<string> items = new List<string>();
			if (control.ValueProvider.IncludeNoneAlternative)
			{
				items.Add(Properties.Resources.NoneSelectedOptionText);
			}

			using (new DataViewEvaluationOnApplicationThreadSuppression())
			{
				var itemCount = 0;
				foreach (NameValuePair valueContainer in control.ValueProvider.Values)
				{
					// Unlike the drop-down, this counter excludes the "none" entry, so up to
					// MaxItems values are added after it.
					if (itemCount >= MaxItems)
					{
						break;
					}

					items.Add(valueContainer.DisplayName);
					itemCount++;
				}
			}

			initializer["Items"] = items.ToArray();

            s.AppendFormat("Elteno.PropertyControls.ListBox.initialize(\"{0}\", {1});", control.FormattedId, initializer.ToJson());
            s.Append(GetListBoxUpdateScript(control, 0));

			return s.ToString();
		}

		/// <summary>
		/// Passes the selected positions as a JavaScript array literal together with
		/// clientGeneration.
		/// </summary>
		public static string GetListBoxUpdateScript(PropertyControl control, int clientGeneration)
		{
			StringBuilder s = new StringBuilder();
			IList<int> selectedIndices = GetSelectedIndices(control);
			s.AppendFormat("Elteno.PropertyControls.ListBox.selectIndices(\"{0}\", {1}, {2});", control.FormattedId, BuildIndicesArray(selectedIndices), clientGeneration);
			return s.ToString();
		}

		/// <summary>
		/// Uses the first element of a list-valued property. The selected index is found by
		/// object.Equals against each value, and the last match wins. Example: "none" plus values
		/// 10, 20, 30 and a property value of 20 give items ["none text", "10", "20", "30"] and
		/// selectedIndex 2. A null value with "none" gives 0; otherwise no match leaves -1.
		/// </summary>
		public static string GetSliderScript(PropertyControl control)
		{
			object dataPropertyValue = control.DataProperty.Value;
			IEnumerable<object> valueList = dataPropertyValue as IEnumerable<object>;
			if (control.DataProperty.Metadata.IsListValued && valueList != null)
			{
				dataPropertyValue = valueList.FirstOrDefault();
			}

			string formattedValue = string.Empty;
			if (dataPropertyValue != null)
			{
				formattedValue = control.DataProperty.Metadata.DataType.Formatter.Format(dataPropertyValue);
			}

			bool showMinMaxLabels = control.ValueProvider.IsRange;

			int selectedIndex = -1;
			int index = 0;
			List<string> items = new List<string>();

			if (control.ValueProvider.IncludeNoneAlternative)
			{
				items.Add(Properties.Resources.NoneSelectedOptionText);
				if (dataPropertyValue == null)
				{
					selectedIndex = 0;
				}

				// Shifts later positions by one so they line up with the "none" entry at 0.
				index++;
			}

			foreach (NameValuePair valueContainer in control.ValueProvider.Values)
			{
				if (items.Count >= MaxItems)
				{
					break;
				}

				if (object.Equals(dataPropertyValue, valueContainer.Value))
				{
					selectedIndex = index;
				}

				items.Add(valueContainer.DisplayName);
				index++;
			}

			JsonBundle initializer = new JsonBundle();
			initializer["showMinMaxLabels"] = showMinMaxLabels;
			initializer["values"] = items.ToArray();
			initializer["selectedIndex"] = selectedIndex;
			initializer["formattedValue"] = formattedValue;

			// The id goes inside single quotes here, while the other scripts use double quotes.
			return Localization.FormatInvariant("Elteno.HtmlTextArea.initializeSlider('{0}',{1});", control.FormattedId, initializer.ToJson());
		}

		/// <summary>
		/// Initializes the text box, then sets its error message and colour. The message is empty
		/// when there is no input error, and the colour is empty when no ColorSetting exists;
		/// otherwise ColorTranslator.ToHtml gives an HTML colour string.
		/// </summary>
		public static string GetTextBoxScript(PropertyControl control)
		{
			StringBuilder s = new StringBuilder();
            s.AppendFormat("TextBoxControl.initialize(\"{0}\");", control.FormattedId);
            
            // Error message stuff
            string cssColor = string.Empty;
			Color? c = control.ColorSetting;
			if (c != null)
			{
              cssColor = ColorTranslator.ToHtml((Color)c);
			}

			Pair<string, string> tup = GetTextBoxValue(control);
			s.AppendFormat(CultureInfo.InvariantCulture, "TextBoxControl.setErrorMessage(\"{0}\", \"{1}\", \"{2}\");", control.FormattedId, EscapeControlChars(tup.Second), cssColor);
			return s.ToString();
		}

		/// <summary>
		/// Refreshes the shown text, which may be the rejected user input, and then resets the
		/// error message and colour the same way as GetTextBoxScript.
		/// </summary>
		public static string GetTextBoxUpdateScript(PropertyControl control)
		{
			Pair<string, string> tup = GetTextBoxValue(control);
			StringBuilder s = new StringBuilder();
			s.AppendFormat("TextBoxControl.update(\"{0}\", \"{1}\");", control.FormattedId, EscapeControlChars(tup.First));
			
			// Error message stuff
			string cssColor = string.Empty;
			Color? c = control.ColorSetting;
			if (c != null)
			{
				cssColor = ColorTranslator.ToHtml((Color)c);
			}

			s.AppendFormat("TextBoxControl.setErrorMessage(\"{0}\", \"{1}\", \"{2}\");", control.FormattedId, EscapeControlChars(tup.Second), cssColor);
			return s.ToString();
		}

		#endregion

		/// <summary>
		/// Parses a comma-separated list with the invariant culture, for example "0,2,5" gives [0,
		/// 2, 5]. A null or empty string gives an empty list, and a non-numeric piece makes
		/// Convert.ToInt32 throw.
		/// </summary>
		public static List<int> ParseInputArguments(string arguments)
		{
			List<int> inputArguments = new List<int>();
			if (!String.IsNullOrEmpty(arguments))
			{
				string[] input = arguments.Split(',');
				inputArguments = new List<int>();
				foreach (string num in input)
				{
					inputArguments.Add(Convert.ToInt32(num, Localization.InvariantCulture));
				}
			}

			return inputArguments;
		}

		/// <summary>
		/// Emits an empty span that the drop-down script fills in. The style attribute is left open
		/// so that a width can follow CssStyle before the closing quote. The CSS classes come from
		/// the control's Box path plus "property".
		/// </summary>
		public static string RenderDropDown(PropertyControl control)
		{
			StringBuilder s = new StringBuilder();
			s.AppendFormat(@"<span id=""{0}""", control.FormattedId);
			s.AppendFormat(@" style=""{0}", control.CssStyle);
			if (control.HasSizeSet)
			{
				s.AppendFormat(CultureInfo.InvariantCulture, "width: {0}px;", control.Size.Width);
			}

			s.Append('"');
			Box box = Box.CreatePath(ContainmentModel.Control, control);
			box.AddClasses(new[] { "property" });
			s.AppendFormat(@" class=""{0}""", box.GetHtmlCssClassesString());
			s.Append('>');
			s.AppendLine("</span>");
			return s.ToString();
		}

		/// <summary>
		/// The span exists only when there is a data property, the same condition GetLabelScript
		/// checks.
		/// </summary>
		public static string RenderLabel(PropertyControl control)
		{
			StringBuilder s = new StringBuilder();
			if (control.DataProperty != null)
			{
				s.AppendFormat(@"<span id=""{0}"" style=""{1}""></span>", control.FormattedId, control.CssStyle);
			}

			return s.ToString();
		}

		public static string RenderListBox(PropertyControl control)
		{
			StringBuilder s = new StringBuilder();
			s.AppendFormat(@"<span id=""{0}""", control.FormattedId);
			s.AppendFormat(@" style=""{0}", control.CssStyle);
			if (control.HasSizeSet)
			{
				s.AppendFormat(CultureInfo.InvariantCulture, "width: {0}px;", control.Size.Width);
				s.AppendFormat(CultureInfo.InvariantCulture, "height:{0}px;", control.Size.Height);
			}

			s.Append('"');
			Box box = Box.CreatePath(ContainmentModel.Control, control);
			box.AddClasses(new[] { "property", "list-box" });
			s.AppendFormat(@" class=""{0}""", box.GetHtmlCssClassesString());
			s.Append('>');
			s.AppendLine("</span>");
			return s.ToString();
		}

		/// <summary>
		/// The width always comes from Size, whether or not HasSizeSet is true.
		/// </summary>
		public static string RenderSlider(PropertyControl control)
		{
			StringBuilder s = new StringBuilder();
			s.AppendFormat(CultureInfo.InvariantCulture, @"<span id=""{0}"" style=""display: inline-block; width: {1}px;""", control.FormattedId, control.Size.Width);
			Box box = Box.CreatePath(ContainmentModel.Control, control);
			box.AddClasses(new[] { "property", "slider" });
			s.AppendFormat(@" class=""{0}""", box.GetHtmlCssClassesString());
			s.Append("></span>");
			return s.ToString();
		}

		/// <summary>
		/// A multi-line control becomes a textarea with fixed width and height; otherwise it
		/// becomes a text input with only a fixed width. In both cases the text comes from
		/// GetTextBoxValue and is HTML-encoded.
		/// </summary>
		public static string RenderTextBox(PropertyControl control, bool multiLine)
		{
			StringBuilder s = new StringBuilder();
			string sizeStyle = string.Empty;
			string text = GetTextBoxValue(control).First;
			if (multiLine)
			{
				s.AppendFormat(CultureInfo.InvariantCulture, @"<textarea id=""{0}""", control.FormattedId);
				if (control.HasSizeSet)
				{
					// Sets width and height to fixed.
					sizeStyle = Localization.FormatInvariant("width: {0}px; height: {1}px;", control.Size.Width, control.Size.Height);
				}

				s.AppendFormat(CultureInfo.InvariantCulture, @" style=""{0}{1}""", control.CssStyle, sizeStyle);
				Box box = Box.CreatePath(ContainmentModel.Control, control);
				box.AddClasses(new[] { "property", "text-box" });
				s.AppendFormat(@" class=""{0}""", box.GetHtmlCssClassesString());
				s.Append('>');
				s.Append(HttpUtility.HtmlEncode(text));
				s.Append("</textarea>");
			}
			else
			{
				s.AppendFormat(CultureInfo.InvariantCulture, @"<input type=""text"" id=""{0}""", control.FormattedId);
				if (control.HasSizeSet)
				{
					// Sets width to fixed.
					sizeStyle = Localization.FormatInvariant("width: {0}px;", control.Size.Width);
				}

				s.AppendFormat(CultureInfo.InvariantCulture, @" style=""{0}{1}""", control.CssStyle, sizeStyle);
				Box box = Box.CreatePath(ContainmentModel.Control, control);
				box.AddClasses(new[] { "property", "text-box" });
				s.AppendFormat(@" class=""{0}""", box.GetHtmlCssClassesString());
				s.AppendFormat(CultureInfo.InvariantCulture, " value=\"{0}\"/>", HttpUtility.HtmlEncode(text));
			}

			return s.ToString();
		}

		#region private methods

		/// <summary>
		/// Builds a JavaScript array literal: [] gives "[]", and [1, 3] gives "[1 ,3]". The last
		/// element is appended outside the loop so that no separator follows it.
		/// </summary>
		private static string BuildIndicesArray(IList<int> list)
		{
			if (list.Count == 0)
			{
				return "[]";
			}

			StringBuilder s = new StringBuilder();
			s.Append('[');
			for (int i = 0; i < list.Count - 1; i++)
			{
				s.Append(list[i].ToString(Localization.InvariantCulture));
				s.Append(" ,");
			}

			s.Append(list[list.Count - 1].ToString(Localization.InvariantCulture));

			s.Append(']');
			return s.ToString();
		}

		/// <summary>
		/// Backslashes are doubled first, so the backslashes added by the later replacements are
		/// not doubled again. Example: a"b followed by a newline becomes a\"b\n. Null or empty
		/// input gives an empty string.
		/// </summary>
		private static string EscapeControlChars(string str)
		{
			if (String.IsNullOrEmpty(str))
			{
				return String.Empty;
			}

			str = str.ReplaceOrdinal("\\", @"\\");
			str = str.ReplaceOrdinal("\r", @"\r");
			str = str.ReplaceOrdinal("\n", @"\n");
			str = str.ReplaceOrdinal("'", @"\'");
			str = str.ReplaceOrdinal("\"", @"\""");
			return str;
		}

		/// <summary>
		/// A list value gives each item formatted, HTML-encoded and followed by &lt;br/&gt;,
		/// including after the last item. A single value is encoded first and then has its newlines
		/// turned into &lt;br/&gt;, so the tags are not encoded. Empty results become &amp;nbsp;,
		/// so the label never gets empty content.
		/// </summary>
		private static string GetLabelContent(PropertyControl control)
		{
			object value = control.DataProperty.Value;
			string labelText = null;

			if (value != null)
			{
				if (control.DataProperty.Metadata.IsListValued)
				{
					StringBuilder s = new StringBuilder();
					IDataFormatter formatter = control.GetFormatter();
					IEnumerable enumerable = control.DataProperty.Value as IEnumerable;
					if (enumerable != null)
					{
						foreach (object item in enumerable)
						{
							s.Append(HttpUtility.HtmlEncode(formatter.Format(item)));
							s.Append("<br/>");
						}
					}

					labelText = s.ToString();
				}
				else
				{
					labelText = HttpUtility.HtmlEncode(control.GetFormatter().Format(value));
					labelText = labelText.ReplaceOrdinal("\n", "<br/>");
				}
			}

			if (string.IsNullOrEmpty(labelText))
			{
				labelText = "&nbsp;";
			}

			return labelText;
		}

		/// <summary>
		/// Returns the client positions of the values found in the data property, starting at 1
		/// when a "none" entry occupies position 0. Example: "none" plus values A, B, C and a
		/// property holding [B, C] gives [2, 3]. If "none" exists and nothing matched, [0] is
		/// returned.
		/// </summary>
		private static IList<int> GetSelectedIndices(PropertyControl control)
		{
			List<int> selectedIndices = new List<int>();
			bool hasNoneAlternative = control.ValueProvider.IncludeNoneAlternative ? true : false;

			// Reads the property's values once per call instead of once per candidate.
			var propertyHelper = new PropertyHelper(control.DataProperty);

			int itemCount = hasNoneAlternative ? 1 : 0;
			foreach (var valueContainer in control.ValueProvider.Values)
			{
				if (itemCount >= MaxItems)
				{
					break;
				}

				// The null check guards Exists, which reads the comparer from the data property.
				if (control.DataProperty != null && propertyHelper.Exists(valueContainer.Value))
				{
					selectedIndices.Add(itemCount);
				}

				itemCount++;
			}

			if (control.ValueProvider.IncludeNoneAlternative && selectedIndices.Count == 0)
			{
				selectedIndices.Add(0);
			}

			return selectedIndices;
		}

		/// <summary>
		/// Returns the display text as First and the error message as Second. A pending input error
		/// takes precedence, showing the rejected input and its message. Otherwise the formatted
		/// property value is shown, using the first element for list-valued properties.
		/// </summary>
		private static Pair<string, string> GetTextBoxValue(PropertyControl control)
		{
			string text = string.Empty;
			string message = string.Empty;
			if (control.InputError.HasError)
			{
				text = control.InputError.Value;
				message = control.InputError.Message;
			}
			else if (control.DataProperty != null && control.DataProperty.Value != null)
			{
				object dataPropertyValue = control.DataProperty.Value;
				IEnumerable<object> valueList = dataPropertyValue as IEnumerable<object>;
				if (control.DataProperty.Metadata.IsListValued && valueList != null)
				{
					dataPropertyValue = valueList.FirstOrDefault();
				}

				text = control.GetFormatter().Format(dataPropertyValue);
			}

			return new Pair<string, string>(text, message);
		}

		#endregion

		/// <summary>
		/// A helper for examining the contents of a managed data property.
		/// </summary>
		private class PropertyHelper
		{
			/// <summary>
			/// May be null; BuildValueList then yields an empty list.
			/// </summary>
			private readonly ManagedDataProperty dataProperty;
			/// <summary>
			/// Snapshot of the property's values taken at construction.
			/// </summary>
			private readonly List<object> values;

			public PropertyHelper(ManagedDataProperty dataProperty)
			{
				this.dataProperty = dataProperty;
				this.values = this.BuildValueList();
			}

			/// <summary>
			/// Tests if a value exists in the data property.
			/// </summary>
			public bool Exists(object value)
			{
				// Any ArgumentException from a comparison ends the search and returns false.
				IComparer comparer = this.dataProperty.Metadata.DataType.DefaultComparer;
				try
				{
					foreach (var x in this.values)
					{
						if (comparer.Compare(x, value) == 0)
						{
							return true;
						}
					}
				}
				catch (ArgumentException)
				{
					// Some combinations can not be compared.
				}

				return false;
			}

			/// <summary>
			/// A list-valued property contributes each element, and a single-valued one contributes
			/// its value even when that value is null.
			/// </summary>
			private List<object> BuildValueList()
			{
				List<object> list = new List<object>();
				if (this.dataProperty != null)
				{
					if (this.dataProperty.Metadata.IsListValued)
					{
						IEnumerable value = this.dataProperty.Value as IEnumerable;
						if (value != null)
						{
							foreach (var x in value)
							{
								list.Add(x);
							}
						}
					}
					else
					{
						list.Add(this.dataProperty.Value);
					}
				}

				return list;
			}
		}
	}
}
