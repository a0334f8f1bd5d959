/*
 * Places a comment at an X and Y position, optionally tied to a visual by id. It is an immutable
 * value with tolerant equality and an Anchor XML element form that Comment reads and writes.
 */
using System;
using System.Xml;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.AnalyticItems
{
	internal struct CommentAnchor
	{
		/// <summary>
		/// Used when no Anchor element is present: no visual and position 0,0.
		/// </summary>
		public static readonly CommentAnchor Empty = new CommentAnchor(null, 0.0, 0.0);

		private readonly Guid? visualId;

		private readonly double x;

		private readonly double y;

		public Guid? VisualId => visualId;

		public double X => x;

		public double Y => y;

		public CommentAnchor(Guid? visualId, double x, double y)
		{
			this.visualId = visualId;
			this.x = x;
			this.y = y;
		}

		public static bool operator ==(CommentAnchor anchor1, CommentAnchor anchor2)
		{
			// Boxes both values and ends in Equals(object).
			return object.Equals(anchor1, anchor2);
		}

		public static bool operator !=(CommentAnchor anchor1, CommentAnchor anchor2)
		{
			return !object.Equals(anchor1, anchor2);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is CommentAnchor))
			{
				return false;
			}
			return Equals((CommentAnchor)obj);
		}

		public bool Equals(CommentAnchor other)
		{
			// Ids must match exactly, with two null ids counting as equal, while coordinates only
			// need to be almost equal under FloatingPoint.AlmostEqual.
			if (VisualId == other.VisualId && FloatingPoint.AlmostEqual(X, other.X))
			{
				return FloatingPoint.AlmostEqual(Y, other.Y);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return ((23 * 37 + VisualId.GetHashCode()) * 37 + X.GetHashCode()) * 37 + Y.GetHashCode();
		}

		internal static CommentAnchor ReadFromXml(XmlElement parentXmlElement)
		{
			if (!(parentXmlElement.SelectSingleNode("Anchor") is XmlElement xmlElement))
			{
				return Empty;
			}
			Guid? value = null;
			// A missing or empty VisualId attribute reads as null, matching WriteToXml, which
			// omits the attribute when there is no id.
			string attribute = xmlElement.GetAttribute("VisualId");
			if (!string.IsNullOrEmpty(attribute))
			{
				value = System.Xml.XmlConvert.ToGuid(attribute);
			}
			double x = System.Xml.XmlConvert.ToDouble(xmlElement.GetAttribute("X"));
			double y = System.Xml.XmlConvert.ToDouble(xmlElement.GetAttribute("Y"));
			return new CommentAnchor(value, x, y);
		}

		internal void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("Anchor");
			if (VisualId.HasValue)
			{
				writer.WriteAttributeString("VisualId", System.Xml.XmlConvert.ToString(VisualId.Value));
			}
			writer.WriteAttributeString("X", System.Xml.XmlConvert.ToString(X));
			writer.WriteAttributeString("Y", System.Xml.XmlConvert.ToString(Y));
			writer.WriteEndElement();
		}
	}
}
