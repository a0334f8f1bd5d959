/*
 * Holds a comment's creation time, thread id and anchor as an immutable value with value equality,
 * and reads and writes it as a Comment XML element whose Anchor child is handled by CommentAnchor.
 */
using System;
using System.Xml;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.AnalyticItems
{
	internal class Comment
	{
		private readonly DateTime created;

		private readonly Guid threadId;

		private readonly CommentAnchor anchor;

		public DateTime Created => created;

		public Guid ThreadId => threadId;

		public CommentAnchor Anchor => anchor;

		public Comment(DateTime created, Guid threadId, CommentAnchor anchor)
		{
			this.created = created;
			this.threadId = threadId;
			this.anchor = anchor;
		}

		/// <summary>
		/// object.Equals returns true for two nulls, false when only one side is null, and
		/// otherwise calls Equals, so neither operator throws on null.
		/// </summary>
		public static bool operator ==(Comment comment1, Comment comment2)
		{
			return object.Equals(comment1, comment2);
		}

		public static bool operator !=(Comment comment1, Comment comment2)
		{
			return !object.Equals(comment1, comment2);
		}

		public override bool Equals(object obj)
		{
			Comment comment = obj as Comment;
			// This goes through the overloaded operator, which returns false for a non-null
			// argument without calling back into Equals.
			if (comment == null)
			{
				return false;
			}
			if (created == comment.created && object.Equals(threadId, comment.threadId))
			{
				return object.Equals(anchor, comment.anchor);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return ((23 * 37 + created.GetHashCode()) * 37 + threadId.GetHashCode()) * 37 + anchor.GetHashCode();
		}

		internal static Comment ReadFromXml(XmlElement parentXmlElement)
		{
			// Returns null when the parent has no Comment child, so callers must treat the comment
			// as optional.
			if (!(parentXmlElement.SelectSingleNode("Comment") is XmlElement xmlElement))
			{
				return null;
			}
			// Created is written as UTC and read back converted to local time, so the same instant
			// round-trips while its Kind differs.
			DateTime created = System.Xml.XmlConvert.ToDateTime(xmlElement.GetAttribute("Created"), XmlDateTimeSerializationMode.Local);
			Guid threadId = System.Xml.XmlConvert.ToGuid(xmlElement.GetAttribute("ThreadId"));
			CommentAnchor anchor = CommentAnchor.ReadFromXml(xmlElement);
			return new Comment(created, threadId, anchor);
		}

		internal void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("Comment");
			writer.WriteAttributeString("Created", System.Xml.XmlConvert.ToString(created, XmlDateTimeSerializationMode.Utc));
			writer.WriteAttributeString("ThreadId", System.Xml.XmlConvert.ToString(threadId));
			anchor.WriteToXml(writer);
			writer.WriteEndElement();
		}
	}
}
