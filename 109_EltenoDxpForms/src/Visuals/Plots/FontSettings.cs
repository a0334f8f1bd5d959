/*
 * Wraps one named font value behind a getter and a setter, so a page can read, write and watch it
 * without knowing where it is stored. The first constructor takes the accessors directly and,
 * without a trigger getter, reports a trigger that never fires; the second binds all three to one
 * font property of a document node. FontPropertyPage shows these by Name and edits them through
 * FontInfo.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Specific font settings storage for special cases
	/// when simple StyledPropertyName<FontInfo> isn't
	/// fine grained enough, such as when there are 
	/// multiple components (such as for specifics).
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FontSettings
	{
		private readonly FontCategory category;
		private readonly Func<FontInfo> getter;
		private readonly string name;
		private readonly Action<FontInfo> setter;
		private readonly Func<Trigger> triggerGetter;
		private bool supportsBoldAndItalic;

		public FontSettings(
			string name,
			FontCategory category,
			Func<FontInfo> getter,
			Action<FontInfo> setter,
			Func<Trigger> triggerGetter = null,
			bool supportsBoldAndItalic = true)
		{
			this.name = name;
			this.category = category;
			this.getter = getter;
			this.setter = setter;
			this.triggerGetter = triggerGetter;
			this.supportsBoldAndItalic = supportsBoldAndItalic;
		}

		public FontSettings(string name, DocumentNode documentNode, PropertyName propertyName)
		{
			var fontPropertyName = propertyName as FontPropertyName;
			// Any property name that is not a FontPropertyName is rejected.
			Robustness.Validate(fontPropertyName != null, "Invalid font property name.");

			this.name = name;
			category = fontPropertyName.FontCategory;
			// A missing property value reads as the default FontInfo.
			getter = () => documentNode.GetNullableProperty(fontPropertyName) ?? default(FontInfo);
			setter = value => documentNode.SetNullableProperty(fontPropertyName, value);
			triggerGetter = () => Trigger.CreatePropertyTrigger(documentNode, fontPropertyName);
			supportsBoldAndItalic = true;
		}

		public FontCategory Category
		{
			get { return category; }
		}

		public bool SupportsBoldAndItalic
		{
			get { return supportsBoldAndItalic; }
		}

		public FontInfo FontInfo
		{
			get { return getter(); }
			// Every read and write goes straight to the accessors; nothing is cached here.
			set { setter(value); }
		}

		public string Name
		{
			get { return name; }
		}

		public Trigger CreateFontInfoTrigger()
		{
			// Without a trigger getter, a trigger that never fires is returned; otherwise a new
			// trigger is made on each call.
			return triggerGetter == null ? Trigger.NeverTrigger : triggerGetter();
		}
	}
}
