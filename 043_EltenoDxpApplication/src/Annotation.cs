/*
 * Document node for an annotation, keeping its content, location, size, minimized state, optional
 * font size and colors, and last-modified time as undoable properties. It is created from raw
 * values or from an AnnotationAnalyticItem, or restored through binary serialization. An internal
 * event handler stamps LastModified whenever any other property changes. ToBundle turns the
 * location into page coordinates against the visual's bounds for display, and the two style
 * helpers emit only the style settings that are set, either as JSON or as stylesheet text.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Application
{
	[Serializable]
	[PersistenceVersion(20, 0)]
	[PersistenceCompatibilityTypeAdded(20, 0)]
	internal sealed class Annotation : DocumentNode
	{
		private readonly UndoableProperty<string> content;

		private readonly UndoableProperty<AnnotationLocation> location;

		private readonly UndoableProperty<Size> size;

		private readonly UndoableProperty<bool> minimized;

		/// <summary>
		/// Null means no custom style; both style helpers skip null values.
		/// </summary>
		private readonly UndoableProperty<float?> fontSize;

		private readonly UndoableProperty<ColorInfo?> fontColor;

		private readonly UndoableProperty<ColorInfo?> backgroundColor;

		/// <summary>
		/// Set at construction and refreshed by the handler in DeclareInternalEventHandlers; there
		/// is no public setter.
		/// </summary>
		private readonly UndoableProperty<DateTime> lastModified;

		
		/// <summary>
		/// New annotations start expanded with no custom font or colors, and LastModified is the
		/// local creation time. JsonSize is turned into Size by an explicit cast.
		/// </summary>
		internal Annotation(string content, AnnotationLocation location, JsonSize size)
		{
			CreateProperty(PropertyNames.Minimized, out minimized, false);
			CreateProperty(PropertyNames.Content, out this.content, content);
			CreateProperty(PropertyNames.Location, out this.location, location);
			CreateProperty(PropertyNames.Size, out this.size, (Size)size);
			CreateProperty(PropertyNames.FontSize, out fontSize, null);
			CreateProperty(PropertyNames.FontColor, out fontColor, null);
			CreateProperty(PropertyNames.BackgroundColor, out backgroundColor, null);
			CreateProperty(PropertyNames.LastModified, out lastModified, DateTime.Now);
		}

		
		/// <summary>
		/// Copies every value from the analytic item, including its LastModified. The location is
		/// rebuilt from the item's point plus its horizontal and vertical anchors.
		/// </summary>
		internal Annotation(AnnotationAnalyticItem annotationAnalyticItem)
		{
			CreateProperty(PropertyNames.Minimized, out minimized, annotationAnalyticItem.Minimized);
			CreateProperty(PropertyNames.Content, out content, annotationAnalyticItem.Content);
			CreateProperty(PropertyNames.Location, out location, new AnnotationLocation(annotationAnalyticItem.Location, annotationAnalyticItem.HorizontalAnchor, annotationAnalyticItem.VerticalAnchor));
			CreateProperty(PropertyNames.Size, out size, annotationAnalyticItem.Size);
			CreateProperty(PropertyNames.FontSize, out fontSize, annotationAnalyticItem.FontSize);
			CreateProperty(PropertyNames.FontColor, out fontColor, annotationAnalyticItem.FontColor);
			CreateProperty(PropertyNames.BackgroundColor, out backgroundColor, annotationAnalyticItem.BackgroundColor);
			CreateProperty(PropertyNames.LastModified, out lastModified, annotationAnalyticItem.LastModified);
		}

		
		/// <summary>
		/// Values are read by PropertyName from SerializationInfo, a name-keyed store, so this
		/// order need not match GetObjectData.
		/// </summary>
		private Annotation(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Content, out content);
			DeserializeProperty(info, context, PropertyNames.Minimized, out minimized);
			DeserializeProperty(info, context, PropertyNames.Size, out size);
			DeserializeProperty(info, context, PropertyNames.Location, out location);
			DeserializeProperty(info, context, PropertyNames.FontSize, out fontSize);
			DeserializeProperty(info, context, PropertyNames.FontColor, out fontColor);
			DeserializeProperty(info, context, PropertyNames.BackgroundColor, out backgroundColor);
			DeserializeProperty(info, context, PropertyNames.LastModified, out lastModified);
		}

		
		public string Content { get { return content.Value; } set { content.Value = value; } }

		
		public bool Minimized { get { return minimized.Value; } set { minimized.Value = value; } }

		
		public AnnotationLocation Location { get { return location.Value; } set { location.Value = value; } }

		
		/// <summary>
		/// Keeps the current height and replaces the whole Size value in a single undoable change.
		/// </summary>
		public int Width { get { return size.Value.Width; } set { size.Value = new Size(value, size.Value.Height); } }

		
		/// <summary>
		/// Read-only here; height changes only through SetSize.
		/// </summary>
		public Size Size { get { return size.Value; } }

		public float? FontSize { get { return fontSize.Value; } set { fontSize.Value = value; } }

		public ColorInfo? FontColor { get { return fontColor.Value; } set { fontColor.Value = value; } }

		public ColorInfo? BackgroundColor { get { return backgroundColor.Value; } set { backgroundColor.Value = value; } }

		
		internal DateTime LastModified { get { return lastModified.Value; } }

		internal void SetSize(Size annotationSize)
		{
			size.Value = annotationSize;
		}

		/// <summary>
		/// An unset value adds no key, so an annotation without custom styling returns an empty
		/// bundle. For example, FontSize 12.5 becomes "12.5px".
		/// </summary>
		internal JsonBundle GetCustomStyleJson()
		{
			var customStyleJson = new JsonBundle();
			if (FontSize.HasValue)
				customStyleJson["font-size"] = FontSize.Value.ToString(CultureInfo.InvariantCulture) + "px";
			if (FontColor.HasValue)
				customStyleJson["color"] = FontColor.Value.ToCssColor();
			if (BackgroundColor.HasValue)
				customStyleJson["background-color"] = BackgroundColor.Value.ToCssColor();
			return customStyleJson;
		}

		/// <summary>
		/// Produces a block headed by the annotation containment name, with one tab-indented "name:
		/// value;" line per set value. With nothing set it returns just the name and empty braces.
		/// </summary>
		internal string GetCustomStyleSheetText()
		{
			var customStyleText = new StringBuilder();
			customStyleText.Append(ContainmentModel.Annotation.Name);
			customStyleText.Append("\n{\n");
			if (FontSize.HasValue)
				AppendStyleProperty(customStyleText, "font-size", FontSize.Value.ToString(CultureInfo.InvariantCulture) + "px");
			if (FontColor.HasValue)
				AppendStyleProperty(customStyleText, "color", FontColor.Value.ToCssColor());
			if (BackgroundColor.HasValue)
				AppendStyleProperty(customStyleText, "background-color", BackgroundColor.Value.ToCssColor());
			customStyleText.Append("}\n");
			return customStyleText.ToString();
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			// The trigger lists every property except LastModified, so stamping the time cannot
			// set off the handler again.
			Trigger propertyTrigger =
				Trigger.CreatePropertyTrigger(this, PropertyNames.Content, PropertyNames.Size, PropertyNames.Location, PropertyNames.Minimized, PropertyNames.FontSize, PropertyNames.FontColor, PropertyNames.BackgroundColor);
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, delegate
			{
				lastModified.Value = DateTime.Now;
			}, propertyTrigger);
			base.DeclareInternalEventHandlers(eventManager);
		}

		
		/// <summary>
		/// Any new property must be added here, in the deserialization constructor and in
		/// PropertyNames, or it will not round-trip.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, content);
			SerializeProperty(info, context, minimized);
			SerializeProperty(info, context, location);
			SerializeProperty(info, context, size);
			SerializeProperty(info, context, fontSize);
			SerializeProperty(info, context, fontColor);
			SerializeProperty(info, context, backgroundColor);
			SerializeProperty(info, context, lastModified);
		}

		private static void AppendStyleProperty(StringBuilder builder, string name, string value)
		{
			builder.AppendFormat(CultureInfo.InvariantCulture, "\t{0}: {1};\n", name, value);
		}

		/// <summary>
		/// The x and y values come from Location relative to visualBounds and the current Size, and
		/// are sent as floats. Width is sent as an int and height is not sent.
		/// </summary>
		internal JsonBundle ToBundle(Rectangle visualBounds)
		{
			JsonBundle jsonBundle = new JsonBundle();
			Point positionOnPage = Location.GetPositionOnPage(visualBounds, Size);
			jsonBundle.Add("id", DocumentNodeId);
			jsonBundle.Add("content", Content);
			jsonBundle.Add("minimized", Minimized);
			jsonBundle.Add("width", Size.Width);
			jsonBundle.Add("x", (float)positionOnPage.X);
			jsonBundle.Add("y", (float)positionOnPage.Y);
			JsonBundle customStyle = GetCustomStyleJson();
			jsonBundle.Add("styleSettings", customStyle);
			return jsonBundle;
		}

		
		/// <summary>
		/// Holds the PropertyName keys shared by property creation, the change trigger and
		/// serialization. It is abstract with a protected constructor, so it serves only as a
		/// container that can be derived from.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}

			
			public static readonly PropertyName Content = CreatePropertyName("Content");

			
			public static readonly PropertyName Minimized = CreatePropertyName("Minimized");

			
			public static readonly PropertyName Location = CreatePropertyName("Location");

			
			public static readonly PropertyName Size = CreatePropertyName("Size");

			public static readonly PropertyName FontSize = CreatePropertyName("FontSize");

			public static readonly PropertyName FontColor = CreatePropertyName("FontColor");

			public static readonly PropertyName BackgroundColor = CreatePropertyName("BackgroundColor");

			
			public static readonly PropertyName LastModified = CreatePropertyName("LastModified");
		}
	}
}
