/*
 * A box that can supply font values from an optional FontInfo through IStyledPropertyOverride. It
 * covers family, size, style and weight, and answers for each one only when that member of the
 * FontInfo is set. All other properties, and all properties when no FontInfo is given, report no
 * override.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using INode = Elteno.Dxp.Framework.Styles.ContainmentModel.INode;

namespace Elteno.Dxp.Application.Visuals.Styles
{
	internal class FontOverrideBox : Box, IStyledPropertyOverride
	{
		private readonly FontInfo? fontInfo;

		public FontOverrideBox(INode styleNode, Box parent, StyleSheet overrideStyleSheet = null, FontInfo? fontInfo = null)
			: base(styleNode, parent, overrideStyleSheet)
		{
			this.fontInfo = fontInfo;
		}

		public FontOverrideBox(IIndexedNode styleNode, Box parent, StyleSheet overrideStyleSheet = null, FontInfo? fontInfo = null)
			: base(styleNode, parent, overrideStyleSheet)
		{
			this.fontInfo = fontInfo;
		}

		/// <summary>
		/// This constructor never sets fontInfo, so TryGetValue returns false for every property.
		/// </summary>
		protected FontOverrideBox(INode styleNode, StyleSheet styleSheet)
			: base(styleNode, styleSheet)
		{
		}

		bool IStyledPropertyOverride.TryGetValue<T>(StyledPropertyName<T> propertyName, out T value)
		{
			if (!fontInfo.HasValue)
			{
				value = default(T);
				return false;
			}

			// When the matched member is empty, control falls through the remaining checks, which
			// cannot match, and ends at false.
			if (BoxPropertyNames.FontFamily.Equals(propertyName))
				if (!string.IsNullOrEmpty(fontInfo.Value.Family))
				{
					value = (T)(object)fontInfo.Value.Family;
					return true;
				}

			if (BoxPropertyNames.FontSize.Equals(propertyName))
				if (fontInfo.Value.Size.HasValue)
				{
					value = (T)(object)fontInfo.Value.Size;
					return true;
				}

			if (BoxPropertyNames.FontStyle.Equals(propertyName))
				if (fontInfo.Value.Italic.HasValue)
				{
					// A set Italic flag maps true to FontStyle.Italic and false to
					// FontStyle.Normal; Bold maps to FontWeight the same way.
					value = (T)(object)(fontInfo.Value.Italic.Value ? FontStyle.Italic : FontStyle.Normal);
					return true;
				}

			if (BoxPropertyNames.FontWeight.Equals(propertyName))
				if (fontInfo.Value.Bold.HasValue)
				{
					value = (T)(object)(fontInfo.Value.Bold.Value ? FontWeight.Bold : FontWeight.Normal);
					return true;
				}

			value = default(T);
			return false;
		}

	}
}
