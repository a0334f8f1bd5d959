using System;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	/// <summary>
	/// A string value with an optional name. The name is serialized as an XML attribute and the
	/// content as XML text. Equality, hashing and ordering all depend on the pair of Content and
	/// Name.
	/// </summary>
	public class Item : IComparable<Item>
	{
		private string _name;
		private string _content;

		[XmlAttribute("name")]
		public virtual string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		[XmlText]
		public virtual string Content
		{
			get
			{
				return _content;
			}
			set
			{
				_content = value;
			}
		}

		public Item()
		{
		}

		public Item(String aContent)
		{
			_content = aContent;
		}

		public Item(String aName, String aContent)
		{
			_name = aName;
			_content = aContent;
		}

		/// <summary>
		/// Combines the content hash and then the name hash using the factor 31, with a null part
		/// counting as 0. Items that are equal under Equals therefore produce the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			var prime = 31;
			var result = 1;
			result = prime * result + ((Content == null) ? 0 : Content.GetHashCode());
			result = prime * result + ((Name == null) ? 0 : Name.GetHashCode());

			return result;
		}

		/// <summary>
		/// Orders by content first and breaks ties by name, using string.CompareTo, which is
		/// culture-sensitive. Null counts as empty here, so a null-content item and an
		/// empty-content item compare as 0 even though Equals calls them unequal. other must not be
		/// null.
		/// </summary>
		public int CompareTo(Item other)
		{
			var cont = (Content == null) ? "" : Content;
			var otherCont = (other.Content == null) ? "" : other.Content;
			var contResult = cont.CompareTo(otherCont);
			var name = (Name == null) ? "" : Name;
			var otherName = (other.Name == null) ? "" : other.Name;
			if (contResult == 0)
			{
				contResult = name.CompareTo(otherName);
			}

			return contResult;
		}

		public override bool Equals(Object other)
		{
			if (other == null)
			{
				return false;
			}

			var otherItem = other as Item;

			return (otherItem != null) && Equals(otherItem);
		}

		/// <summary>
		/// Both Name and Content must match, and a null member matches only another null.
		/// </summary>
		public bool Equals(Item otherItem)
		{
			if ((object)otherItem == null)
			{
				return false;
			}
			var equal = false;
			if (((Name == null && otherItem.Name == null) || (Name != null && Name.Equals(otherItem.Name))) && ((Content == null && otherItem.Content == null) || (Content != null && Content.Equals(otherItem.Content))))
			{
				equal = true;
			}
			return equal;
		}
	}
}
