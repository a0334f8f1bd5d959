/*
 * Declares the type identifier for each kind of embedded control, each built from a name and a
 * localized resource string. It also converts between RenderType and the seven identifiers that
 * have a RenderType counterpart.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.HtmlTextAreaControls {
	internal sealed class HtmlTextAreaControlTypeIdentifiers : TypeIdentifiers {
		internal static readonly TypeIdentifier Label = CreateEltenoTypeIdentifier("Elteno.Label", Resources.HtmlTextAreaControlLabel);
		internal static readonly TypeIdentifier TextBox = CreateEltenoTypeIdentifier("Elteno.TextBox", Resources.HtmlTextAreaControlTextBox);
		internal static readonly TypeIdentifier MultiLineTextBox = CreateEltenoTypeIdentifier("Elteno.MultiLineTextBox", Resources.HtmlTextAreaControlMultiLineTextBox);
		internal static readonly TypeIdentifier Action = CreateEltenoTypeIdentifier("Elteno.Action", Resources.HtmlTextAreaControlAction);
		internal static readonly TypeIdentifier PageNavigation = CreateEltenoTypeIdentifier("Elteno.PageNavigation", Resources.HtmlTextAreaControlPageNavigation);
		internal static readonly TypeIdentifier FilterControl = CreateEltenoTypeIdentifier("Elteno.FilterControl", Resources.HtmlTextAreaControlFilter);
		internal static readonly TypeIdentifier SparklineControl = CreateEltenoTypeIdentifier("Elteno.SparklineControl", Resources.HtmlTextAreaControlSparkline);
		internal static readonly TypeIdentifier CalculatedValueControl = CreateEltenoTypeIdentifier("Elteno.CalculatedValueControl", Resources.HtmlTextAreaControlCalculatedValue);
		internal static readonly TypeIdentifier IconControl = CreateEltenoTypeIdentifier("Elteno.IconControl", Resources.HtmlTextAreaControlIcon);
		internal static readonly TypeIdentifier BulletGraphControl = CreateEltenoTypeIdentifier("Elteno.BulletGraphControl", Resources.HtmlTextAreaControlBulletGraph);

		/// <summary>
		/// Together with Label, TextBox and MultiLineTextBox, these four are the only identifiers
		/// with a RenderType mapping. Action, PageNavigation, FilterControl, SparklineControl,
		/// CalculatedValueControl, IconControl and BulletGraphControl have none.
		/// </summary>
		internal static readonly TypeIdentifier Slider = CreateEltenoTypeIdentifier("Elteno.Slider", Resources.HtmlTextAreaControlSlider);
		internal static readonly TypeIdentifier DropDown = CreateEltenoTypeIdentifier("Elteno.DropDown", Resources.HtmlTextAreaControlDropDownList);
		internal static readonly TypeIdentifier ListBox = CreateEltenoTypeIdentifier("Elteno.ListBox", Resources.HtmlTextAreaControlListBox);
		internal static readonly TypeIdentifier MultiSelectListBox = CreateEltenoTypeIdentifier("Elteno.MultiSelectListBox", Resources.HtmlTextAreaControlListBoxMultipleSelect);

		/// <summary>
		/// Each of the seven input render types maps to its identifier. Any other RenderType,
		/// including None, yields null, so callers must handle a missing identifier.
		/// </summary>
		internal static TypeIdentifier RenderTypeToTypeIdentifier(RenderType renderType) {
			switch (renderType) {
				case RenderType.Label:
					return Label;
				case RenderType.TextBox:
					return TextBox;
				case RenderType.MultiLineTextBox:
					return MultiLineTextBox;
				case RenderType.ListBox:
					return ListBox;
				case RenderType.DropDown:
					return DropDown;
				case RenderType.MultiSelectListBox:
					return MultiSelectListBox;
				case RenderType.Slider:
					return Slider;
			}

			return null;
		}

		/// <summary>
		/// This is the inverse of RenderTypeToTypeIdentifier, so converting one of the seven types
		/// there and back returns the original RenderType. Each identifier is tested with Equals on
		/// the declared instance, in a fixed order.
		/// </summary>
		internal static RenderType TypeIdentifierToRenderType(TypeIdentifier typeIdentifier) {
			if (DropDown.Equals(typeIdentifier)) {
				return RenderType.DropDown;
			}
			if (TextBox.Equals(typeIdentifier)) {
				return RenderType.TextBox;
			}
			if (MultiLineTextBox.Equals(typeIdentifier)) {
				return RenderType.MultiLineTextBox;
			}
			if (Label.Equals(typeIdentifier)) {
				return RenderType.Label;
			}
			if (ListBox.Equals(typeIdentifier)) {
				return RenderType.ListBox;
			}
			if (MultiSelectListBox.Equals(typeIdentifier)) {
				return RenderType.MultiSelectListBox;
			}
			if (Slider.Equals(typeIdentifier)) {
				return RenderType.Slider;
			}

			// Identifiers without a render type, such as SparklineControl or IconControl, end up
			// here.
			return RenderType.None;
		}
	}
}
