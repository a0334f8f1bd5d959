/*
 * Stores a fixed snapshot of an annotation: its text, minimized state, anchored position, size,
 * optional font size and colors, and last-modified time. The snapshot is taken from a live
 * Annotation or read from an XML element, then written back to XML or fed into a hash. The XML
 * reader and WriteToXmlCore use the same attribute names and the same Location and Size child
 * elements, so a written item can be read back. A value that is missing from the XML leaves its
 * field at the type default, such as null, false, (0,0) or DateTime.MinValue.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Xml;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;


namespace Elteno.Dxp.Application.AnalyticItems
{
	[DoNotUseOutsideAssembly]
	internal class AnnotationAnalyticItem : AnalyticItem
	{
		private readonly string content;
		private readonly bool minimized;
		private readonly PointF location;
		private readonly HorizontalAnchor horizontalAnchor;
		private readonly VerticalAnchor verticalAnchor;
		private readonly float? fontSize;
		private readonly ColorInfo? fontColor;
		private readonly ColorInfo? backgroundColor;
		private readonly DateTime lastModified;
		private Size size;

		/// <summary>
		/// Splits annotation.Location into a point and two anchors, so each part can be hashed and
		/// serialized on its own.
		/// </summary>
		public AnnotationAnalyticItem(Annotation annotation)
		{
			content = annotation.Content;
			minimized = annotation.Minimized;
			location = annotation.Location.Position;
			size = annotation.Size;
			fontColor = annotation.FontColor;
			backgroundColor = annotation.BackgroundColor;
			fontSize = annotation.FontSize;
			horizontalAnchor = annotation.Location.HorizontalAnchor;
			verticalAnchor = annotation.Location.VerticalAnchor;
			lastModified = annotation.LastModified;
		}

		[SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification = "Runtime casting is needed for use of XmlNodes.")]
		public AnnotationAnalyticItem(XmlElement xmlElement)
		{
			// Every attribute is optional. If Content is absent, content stays null, and
			// WriteToXmlCore later passes that null to Encode.
			XmlNode contentNode = xmlElement.Attributes.GetNamedItem("Content");
			if (contentNode != null)
			{
				// Decode reverses the XmlStringConvert.Encode that WriteToXmlCore applies to the
				// content.
				content = XmlStringConvert.Decode(contentNode.Value);
			}

			XmlNode minimizedNode = xmlElement.Attributes.GetNamedItem("Minimized");
			if (minimizedNode != null)
			{
				minimized = XmlConvert.ToBoolean(minimizedNode.Value);
			}

			XmlNode fontSizeNode = xmlElement.Attributes.GetNamedItem("FontSize");
			if (fontSizeNode != null)
			{
				// The writer stores a float. It is read back as a double and narrowed again, so a
				// float written here round-trips unchanged.
				fontSize = (float)XmlConvert.ToDouble(fontSizeNode.Value);
			}

			XmlNode fontColorNode = xmlElement.Attributes.GetNamedItem("FontColor");
			if (fontColorNode != null)
			{
				// Colors are stored as a signed ARGB integer produced by ToArgb. For example,
				// opaque white is -1.
				fontColor = new ColorInfo(XmlConvert.ToInt32(fontColorNode.Value));
			}

			XmlNode backgroundColorNode = xmlElement.Attributes.GetNamedItem("BackgroundColor");
			if (backgroundColorNode != null)
			{
				backgroundColor = new ColorInfo(XmlConvert.ToInt32(backgroundColorNode.Value));
			}

			XmlNode lastModifiedNode = xmlElement.Attributes.GetNamedItem("LastModified");
			if (lastModifiedNode != null)
			{
				// Utc mode matches the writer, so the stored time keeps its meaning as UTC.
				lastModified = XmlConvert.ToDateTime(lastModifiedNode.Value, XmlDateTimeSerializationMode.Utc);
			}

			XmlNode horizontalAnchorNode = xmlElement.Attributes.GetNamedItem("HorizontalAnchor");
			if (horizontalAnchorNode != null)
			{
				// Anchors are stored as the enum's integer value, and the cast accepts any integer
				// without checking it.
				horizontalAnchor = (HorizontalAnchor)XmlConvert.ToInt32(horizontalAnchorNode.Value);
			}

			XmlNode verticalAnchorNode = xmlElement.Attributes.GetNamedItem("VerticalAnchor");
			if (verticalAnchorNode != null)
			{
				verticalAnchor = (VerticalAnchor)XmlConvert.ToInt32(verticalAnchorNode.Value);
			}

			// Both x and y must be present. If either is missing, location stays at (0,0).
			XmlNode locationNode = xmlElement.SelectSingleNode("Location");
			if (locationNode != null && locationNode.Attributes != null)
			{
				XmlNode xNode = locationNode.Attributes.GetNamedItem("x");
				XmlNode yNode = locationNode.Attributes.GetNamedItem("y");
				if (xNode != null && yNode != null)
				{
					location = new PointF(XmlConvert.ToSingle(xNode.Value), XmlConvert.ToSingle(yNode.Value));
				}
			}

			// Size follows the same rule as Location: if Width or Height is missing, size stays at
			// 0 by 0.
			XmlNode sizeNode = xmlElement.SelectSingleNode("Size");
			if (sizeNode != null && sizeNode.Attributes != null)
			{
				XmlNode widthNode = sizeNode.Attributes.GetNamedItem("Width");
				XmlNode heightNode = sizeNode.Attributes.GetNamedItem("Height");
				if (widthNode != null && heightNode != null)
				{
					size = new Size(XmlConvert.ToInt32(widthNode.Value), XmlConvert.ToInt32(heightNode.Value));
				}
			}
		}

		public string Content
		{
			get { return content; }
		}

		public bool Minimized
		{
			get { return minimized; }
		}

		public PointF Location
		{
			get { return location; }
		}

		public HorizontalAnchor HorizontalAnchor
		{
			get { return horizontalAnchor; }
		}

		public VerticalAnchor VerticalAnchor
		{
			get { return verticalAnchor; }
		}

		public Size Size
		{
			get { return size; }
		}

		public float? FontSize
		{
			get { return fontSize; }
		}

		public ColorInfo? FontColor
		{
			get { return fontColor; }
		}

		public ColorInfo? BackgroundColor
		{
			get { return backgroundColor; }
		}

		public DateTime LastModified
		{
			get { return lastModified; }
		}

		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Fields are added in a fixed order. An optional value that has no value adds nothing,
		/// instead of adding a placeholder.
		/// </summary>
		internal override void AddToHash(HashValueBuilder hash)
		{
			hash.Add(content);
			hash.Add(minimized);
			hash.Add(location.X);
			hash.Add(location.Y);
			hash.Add((int) horizontalAnchor);
			hash.Add((int) verticalAnchor);
			if (fontSize.HasValue)
			{
				hash.Add(fontSize.Value);
			}

			if (fontColor.HasValue)
			{
				hash.Add(fontColor.Value.ToArgb());
			}

			if (backgroundColor.HasValue)
			{
				hash.Add(backgroundColor.Value.ToArgb());
			}
			hash.Add(Size.Width);
			hash.Add(Size.Height);
			hash.Add(lastModified);
		}

		/// <summary>
		/// Optional attributes are left out when the value is null, which matches the null checks
		/// in the XML constructor. LastModified, the anchors, Location and Size are always written.
		/// </summary>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("AnnotationsConfiguration");
			writer.WriteAttributeString("Content", XmlStringConvert.Encode(content));
			writer.WriteAttributeString("Minimized", XmlConvert.ToString(minimized));

			if (fontSize.HasValue)
			{
				writer.WriteAttributeString("FontSize", XmlConvert.ToString(fontSize.Value));
			}

			if (fontColor.HasValue)
			{
				writer.WriteAttributeString("FontColor", XmlConvert.ToString(fontColor.Value.ToArgb()));
			}

			if (backgroundColor.HasValue)
			{
				writer.WriteAttributeString("BackgroundColor", XmlConvert.ToString(backgroundColor.Value.ToArgb()));
			}

			writer.WriteAttributeString("LastModified", XmlConvert.ToString(lastModified, XmlDateTimeSerializationMode.Utc));
			writer.WriteAttributeString("HorizontalAnchor", XmlConvert.ToString((int) horizontalAnchor));
			writer.WriteAttributeString("VerticalAnchor", XmlConvert.ToString((int) verticalAnchor));

			writer.WriteStartElement("Location");
			writer.WriteAttributeString("x", XmlConvert.ToString(location.X));
			writer.WriteAttributeString("y", XmlConvert.ToString(location.Y));
			writer.WriteEndElement();

			writer.WriteStartElement("Size");
			writer.WriteAttributeString("Width", XmlConvert.ToString(size.Width));
			writer.WriteAttributeString("Height", XmlConvert.ToString(size.Height));
			writer.WriteEndElement();

			writer.WriteEndElement(); // AnnotationsConfiguration
		}
	}
}
