/*
 * Base class for controls embedded in an HTML text area. Each control is a document node with a
 * persisted Guid id, a size, and an optional font and color, while subclasses supply rendering,
 * edits and change triggers. The id, in "N" form, must match in three places: the token in the
 * text area markup, the span id from CreateSpan and the selector in CreateResizeScript. Both
 * constructors create the Initialize and Update event relays. The deserializing constructor
 * upgrades older stored forms of the id, font and color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.HtmlTextAreaControls {
	[Serializable]
	[PersistenceVersion(17, 0)]
	internal abstract class HtmlTextAreaControl : DocumentNode {
		#region Property Name Classes

		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			protected PropertyNames() { }

			public static readonly StyledPropertyName<FontInfo> Font = new FontPropertyName("Font", FontCategory.TextAreaText);

			public static readonly PropertyName Initialize = CreatePropertyName("Initialize");
			public static readonly PropertyName Update = CreatePropertyName("Update");
		}

		#endregion

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			protected PrivatePropertyNames() { }

			public static readonly StyledPropertyName<Color> Color = CreateStyledPropertyName("Color", System.Drawing.Color.Black);

			public static readonly PropertyName Id = CreatePropertyName("Id");
			public static readonly PropertyName Size = CreatePropertyName("Size");
		}

		#region Constants and Fields

		/// <summary>
		/// {0} takes the id in Guid "N" form, which is 32 hex digits with no hyphens, as produced
		/// by GenerateToken.
		/// </summary>
		private const string ControlTokenFormatString = @"<EltenoControl id=""{0}"" />";

		private static readonly StatelessDependencyDeclarer InitializeTrigger = InitializeTriggerImpl;
		private static readonly StatelessDependencyDeclarer UpdateTrigger = UpdateTriggerImpl;

		private readonly UndoableProperty<Guid> id;
		/// <summary>
		/// Size.Empty (0x0) means the size is not set, and in that case Size reports DefaultSize.
		/// </summary>
		private readonly UndoableProperty<Size> size;

		#endregion

		/// <summary>
		/// A new control gets a fresh Guid and an unset size; its font and color stay null until
		/// they are assigned.
		/// </summary>
		protected HtmlTextAreaControl() {
			this.CreateProperty(PrivatePropertyNames.Id, out this.id, Guid.NewGuid());

			this.CreateProperty(PrivatePropertyNames.Size, out this.size, Size.Empty);

			this.CreateEventRelay(PropertyNames.Initialize, InitializeTrigger, EventRelayMode.PropagateEventsInAffectedViews);

			this.CreateEventRelay(PropertyNames.Update, UpdateTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		protected HtmlTextAreaControl(SerializationInfo info, StreamingContext context) : base(info, context) {
			PersistenceVersionAttribute persistedVersion = this.GetPersistedVersion(info, context, typeof(HtmlTextAreaControl));

			// Data older than major version 8 has no id of its own, so the node's document id is
			// reused.
			if (persistedVersion.MajorVersion < 8) {
				this.CreateProperty(PrivatePropertyNames.Id, out this.id, this.DocumentNodeId);
			} else if (context.IsCloneSerialization() && !context.KeepDocumentNodeIDsForClone()) {
				this.CreateProperty(PrivatePropertyNames.Id, out this.id, Guid.NewGuid());
			} else {
				this.DeserializeProperty(info, context, PrivatePropertyNames.Id, out this.id);
			}

			// Before major version 10, font and color were stored as one CSS string. They are set
			// only if TryParseCss succeeds; otherwise both stay unset.
			if (persistedVersion.MajorVersion < 10) {
				SfFont font;
				Color color;
				if (TryParseCss((info.GetValue("CssStyle", typeof(string)) as string ?? string.Empty).Trim(), out font, out color)) {
					this.SetNullableProperty(PropertyNames.Font, new FontInfo?(new FontInfo(font)));
					this.SetNullableProperty(PrivatePropertyNames.Color, new Color?(color));
				}
			} else {
				this.DeserializeProperty<FontInfo>(info, context, PropertyNames.Font);
				this.DeserializeProperty(info, context, PrivatePropertyNames.Color);
			}

			this.DeserializeProperty(info, context, PrivatePropertyNames.Size, out this.size);

			// The relays are created here too, because deserialization does not run the
			// parameterless constructor.
			this.CreateEventRelay(PropertyNames.Initialize, InitializeTrigger, EventRelayMode.PropagateEventsInAffectedViews);

			this.CreateEventRelay(PropertyNames.Update, UpdateTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		#region Properties

		/// <summary>
		/// Returns the stored color, or black from the key's default when none is set. The setter
		/// always stores a value, so ColorSetting is non-null afterwards.
		/// </summary>
		public Color Color {
			get {
				Color? color = this.GetNullableProperty(PrivatePropertyNames.Color);
				return color != null ? color.Value : PrivatePropertyNames.Color.DefaultValue;
			}
			set { this.SetNullableProperty(PrivatePropertyNames.Color, new Color?(value)); }
		}

		public Color? ColorSetting {
			get { return this.GetNullableProperty(PrivatePropertyNames.Color); }
			set { this.SetNullableProperty(PrivatePropertyNames.Color, value); }
		}

		/// <summary>
		/// Emits only the values that are set, each as name:value;. With neither font nor color
		/// set, the result is an empty string, and pair order follows the dictionary's enumeration.
		/// </summary>
		public string CssStyle {
			get {
				Dictionary<string, string> map = new Dictionary<string, string>();
				Color? color = this.ColorSetting;
				if (color != null) {
					map["color"] = ColorTranslator.ToHtml(color.Value);
				}

				FontInfo? font = this.Font;
				if (font != null) {
					font.Value.ApplyToCssMap(map);
				}

				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> pair in map) {
					sb.AppendFormat("{0}:{1};", pair.Key, pair.Value);
				}

				return sb.ToString();
			}
		}

		public virtual Size DefaultSize {
			get { return new Size(200, 50); }
		}

		public virtual bool EnableEditMode {
			get { return true; }
		}

		public FontInfo? Font {
			get { return this.GetNullableProperty(PropertyNames.Font); }
			set { this.SetNullableProperty(PropertyNames.Font, value); }
		}

		public string FormattedId {
			get { return this.Id.ToString("N"); }
		}

		/// <summary>
		/// Both dimensions must be positive, so a stored 300x0 counts as unset.
		/// </summary>
		public bool HasSizeSet {
			get {
				Size value = this.size.Value;
				return value.Width > 0 && value.Height > 0;
			}
		}

		public Guid Id {
			get { return this.id.Value; }
		}

		public virtual Size MaxSize {
			get { return new Size(10000, 10000); }
		}

		public virtual Size MinSize {
			get { return new Size(1, 1); }
		}

		/// <summary>
		/// An unset size reports DefaultSize without clamping; a set size is clamped per dimension
		/// into MinSize..MaxSize. With the base limits, a stored 20000x30 yields 10000x30, and
		/// 300x0 yields 200x50.
		/// </summary>
		public Size Size {
			get {
				if (!this.HasSizeSet) {
					return this.DefaultSize;
				}

				Size min = this.MinSize;
				Size max = this.MaxSize;
				int width = Math.Max(min.Width, Math.Min(max.Width, this.size.Value.Width));
				int height = Math.Max(min.Height, Math.Min(max.Height, this.size.Value.Height));
				return new Size(width, height);
			}
		}

		public virtual bool WrapModifyInTransaction {
			get { return true; }
		}

		#endregion

		/// <summary>
		/// Builds a jQuery call that sets width, height and their limits in pixels on the span
		/// whose id is FormattedId. For an unset base control it sets 'width':'200px' and
		/// 'height':'50px'.
		/// </summary>
		protected static string CreateResizeScript(HtmlTextAreaControl control) {
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat(@"$('#{0}').css(", control.FormattedId);
			sb.Append(@"{");
			sb.AppendFormat(@"'width':'{0}px',", control.Size.Width);
			sb.AppendFormat(@"'height':'{0}px',", control.Size.Height);
			sb.AppendFormat(@"'min-width':'{0}px',", control.MinSize.Width);
			sb.AppendFormat(@"'min-height':'{0}px',", control.MinSize.Height);
			sb.AppendFormat(@"'max-width':'{0}px',", control.MaxSize.Width);
			sb.AppendFormat(@"'max-height':'{0}px'", control.MaxSize.Height);
			sb.Append(@"});");

			return sb.ToString();
		}

		#region Serialization overrides

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			this.SerializeProperty(info, context, this.id);

			this.SerializeProperty(info, context, this.size);

			this.SerializeProperty(info, context, PropertyNames.Font);
			this.SerializeProperty(info, context, PrivatePropertyNames.Color);
		}

		/// <summary>
		/// A control without its own font copies the font of its HtmlTextArea ancestor.
		/// </summary>
		protected override void OnConfigure() {
			base.OnConfigure();

			if (this.Font == null) {
				this.Font = this.Context.GetAncestor<HtmlTextArea>().Font;
			}
		}

		#endregion

		#region HTML generator methods

		protected virtual Box CreateBox() {
			return null;
		}

		/// <summary>
		/// A null or empty innerHtml gives the display form: class HtmlTextAreaControl plus any
		/// classes from CreateBox, with an empty body. Non-empty innerHtml gives the edit/export
		/// form: no class, a #dfdfdf background and innerHtml as the body. Both forms carry the
		/// limits and the clamped Size as inline pixel styles.
		/// </summary>
		protected string CreateSpan(string innerHtml = null) {
			StringBuilder output = new StringBuilder();
			bool forEditMode = !string.IsNullOrEmpty(innerHtml);

			output.AppendFormat(@"<span id=""{0}""", this.FormattedId);
			if (!forEditMode) {
				output.Append(@" class=""HtmlTextAreaControl");
				var box = this.CreateBox();
				if (box != null) {
					output.Append(' ');
					output.Append(box.GetHtmlCssClassesString());
				}
				output.Append('"');
			}

			output.AppendFormat(@" style=""");
			output.AppendFormat(@"min-width: {0}px;", this.MinSize.Width);
			output.AppendFormat(@"min-height: {0}px;", this.MinSize.Height);
			output.AppendFormat(@"max-width: {0}px;", this.MaxSize.Width);
			output.AppendFormat(@"max-height: {0}px;", this.MaxSize.Height);
			output.AppendFormat(@"width: {0}px;", this.Size.Width);
			output.AppendFormat(@"height: {0}px;", this.Size.Height);
			if (forEditMode) {
				output.AppendFormat(@"background-color: #{0};", "dfdfdf");
			}
			output.Append(@""">");
			if (forEditMode) {
				output.Append(innerHtml);
			}
			output.Append(@"</span>");

			return output.ToString();
		}

		#endregion

		public static string GenerateToken(Guid id) {
			return Localization.FormatInvariant(ControlTokenFormatString, id.ToString("N"));
		}

		public HtmlTextAreaControl Duplicate() {
			return this.DuplicateSubtree<HtmlTextAreaControl>();
		}

		/// <summary>
		/// The default is the runtime type name, which is never empty, so GetHtmlForExport always
		/// gets the edit-mode span from this default.
		/// </summary>
		public virtual string GetEditModeText() {
			return this.GetType().Name;
		}

		public string GetHtmlForExport() {
			return this.CreateSpan(this.GetEditModeText());
		}

		public byte[] GetImageBytes(string key) {
			return this.GetImageBytesCore(key);
		}

		public string GetToken() {
			return GenerateToken(this.Id);
		}

		public virtual void Initialize(StringBuilder scriptBuilder, HtmlRenderContext context) {
		}

		public abstract CapabilitesFlags Capabilites { get; }

		/// <summary>
		/// By default ModifyCore runs inside one transaction, so everything it changes is grouped
		/// together.
		/// </summary>
		public void Modify(object value) {
			if (this.WrapModifyInTransaction) {
				this.Transactions.ExecuteTransaction(delegate {
					ModifyCore(value);
				});
			} else {
				ModifyCore(value);
			}
		}

		protected abstract void ModifyCore(object value);

		/// <summary>
		/// Null or empty output becomes an empty string; anything else is trimmed.
		/// </summary>
		public string Render(HtmlRenderContext context) {
			string html = this.RenderCore(context);
			return string.IsNullOrEmpty(html) ? string.Empty : html.Trim();
		}

		protected abstract string RenderCore(HtmlRenderContext context);

		/// <summary>
		/// With checkDefault, a value equal to DefaultSize is not stored while no size is set, so
		/// the control stays unset and keeps following DefaultSize. Clamping happens only when Size
		/// is read.
		/// </summary>
		public void SetSize(Size value, bool checkDefault = true) {
			if (checkDefault && !this.HasSizeSet && value == this.DefaultSize) {
				return;
			}

			this.size.Value = value;
		}

		public virtual void Update(StringBuilder scriptBuilder, UrlGenerator urlGenerator, int clientGeneration) {
		}

		protected virtual byte[] GetImageBytesCore(string key) {
			return null;
		}

		/// <summary>
		/// The base class never fires Initialize or Update on its own; subclasses return their
		/// triggers here.
		/// </summary>
		protected virtual Trigger GetInitializationTriggerCore() {
			return Trigger.NeverTrigger;
		}

		protected virtual Trigger GetUpdateTriggerCore() {
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Initialize fires on the subclass trigger or on any change to size, color or font, while
		/// Update below uses only the subclass trigger.
		/// </summary>
		private static Trigger InitializeTriggerImpl(DocumentNode node) {
			Trigger control = ((HtmlTextAreaControl)node).GetInitializationTriggerCore();
			Trigger property = Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.Size, PrivatePropertyNames.Color, HtmlTextAreaControl.PropertyNames.Font);
			return Trigger.CreateCompositeTrigger(control, property);
		}

		/// <summary>
		/// All five of font-family, font-weight, font-size, font-style and color must be present,
		/// or parsing fails. Each declaration needs exactly one colon to be kept; names are
		/// lowercased and values trimmed.
		/// </summary>
		private static bool TryParseCss(string cssString, out SfFont font, out Color color) {
			Dictionary<string, string> propertyMap = new Dictionary<string, string>();

			foreach (string property in cssString.Split(';')) {
				string[] tokens = property.Split(':');
				if (tokens.Length == 2) {
					propertyMap[tokens[0].Trim().ToLowerInvariant()] = tokens[1].Trim();
				}
			}

			string fontFamily, fontWeight, fontSize, fontStyle, colorValue;
			if (propertyMap.TryGetValue("font-family", out fontFamily) &&
				propertyMap.TryGetValue("font-weight", out fontWeight) &&
				propertyMap.TryGetValue("font-size", out fontSize) &&
				propertyMap.TryGetValue("font-style", out fontStyle) &&
				propertyMap.TryGetValue("color", out colorValue)) {
				try {
					// Stripping trailing p, x and t turns both "12px" and "12pt" into 12. A value
					// with no unit is truncated to int and converted through
					// FontSizeConverter.FontSizeToPt.
					var size = float.Parse(fontSize.TrimEnd('t', 'x', 'p'), CultureInfo.InvariantCulture);
					SfGraphicsUnit graphicsUnit;
					if (fontSize.EndsWith("px", StringComparison.OrdinalIgnoreCase)) {
						graphicsUnit = SfGraphicsUnit.Pixel;
					} else if (fontSize.EndsWith("pt", StringComparison.OrdinalIgnoreCase)) {
						graphicsUnit = SfGraphicsUnit.Point;
					} else {
						size = (float)HtmlTextArea.FontSizeConverter.FontSizeToPt((int)size);
						graphicsUnit = SfGraphicsUnit.Point;
					}

					SfFontStyle fontStyles = SfFontStyle.Regular;
					if ("italic".Equals(fontStyle, StringComparison.OrdinalIgnoreCase)) {
						fontStyles |= SfFontStyle.Italic;
					}
					if ("bold".Equals(fontWeight, StringComparison.OrdinalIgnoreCase)) {
						fontStyles |= SfFontStyle.Bold;
					}

					// The "font-weight" property is of type integer between 100 and 900.
					int intFontWeight;
					// A numeric weight also counts as bold: 700 adds Bold, while 400 does not.
					if (int.TryParse(fontWeight, out intFontWeight)) {
						if (intFontWeight >= 700) {
							fontStyles |= SfFontStyle.Bold;
						}
					}

					// Only the first family of a comma-separated list is used.
					SfFontFamily family = SfFontFamily.GetFamily(fontFamily.Split(',')[0]);
					font = SfFont.GetFont(family, size, fontStyles, graphicsUnit);

					// "rgb(r,g,b)" is parsed by hand into an opaque color; any other form goes to
					// ColorTranslator.FromHtml. A wrong component count or a non-integer component
					// returns false. A component outside 0..255 makes Color.FromArgb throw an
					// ArgumentException, which is caught below.
					if (colorValue.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase) &&
						colorValue.EndsWith(")", StringComparison.OrdinalIgnoreCase)) {
						color = Color.Black;
						string[] colorValues = colorValue.Substring(4, colorValue.Length - 5).Split(',');
						if (colorValues.Length != 3) {
							return false;
						}

						int red, green, blue;
						bool parsed = int.TryParse(colorValues[0], out red);
						parsed = int.TryParse(colorValues[1], out green) && parsed;
						parsed = int.TryParse(colorValues[2], out blue) && parsed;
						if (!parsed) {
							return false;
						}

						color = Color.FromArgb(0xff, red, green, blue);
					} else {
						color = ColorTranslator.FromHtml(colorValue);
					}

					return true;
				} catch (FormatException) {
					// Ignore.
				} catch (ArgumentException) {
					// Ignore.
				}
			}

			// Missing properties and caught parse errors end here, with a null font and black.
			font = null;
			color = Color.Black;
			return false;
		}

		private static Trigger UpdateTriggerImpl(DocumentNode node) {
			return ((HtmlTextAreaControl)node).GetUpdateTriggerCore();
		}

		/// <summary>
		/// These are bit flags that can be combined; for example, MutableWidth | MutableHeight is
		/// 3.
		/// </summary>
		[Flags]
		public enum CapabilitesFlags {
			None = 0,
			MutableWidth = 0x01,
			MutableHeight = 0x02,
			MutableColor = 0x04,
			MutableFont = 0x08
		}
	}
}
