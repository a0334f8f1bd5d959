/*
 * Holds the row names as Items; the type and a derived length are serialized as XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class RowNames
	{
		private List<Item> items = new List<Item>();

		public RowNames()
		{
		}

		public RowNames(String[] rowNames)
		{
			foreach (String rowName in rowNames)
			{
				Items.Add(new Item(rowName));
			}
		}

		[XmlAttribute("type")]
		public string Type { get; set; }

		public List<Item> Items
		{
			get
			{
				return items;
			}
			set
			{
				items = value;
			}
		}

		[XmlAttribute("length")]
		public int Length
		{
			get
			{
				int count = 0;
				if (Items != null)
				{
					count = Items.Count;
				}
				return count;
			}
			// Assigned values are discarded, and the length always comes from Items.
			set { }
		}

		[XmlIgnore]
		public Array ItemsAsArray
		{
			get
			{
				// Copies each item's Content into a new string array, in order; if Items is null
				// this throws, even though Length returns 0 in that case.
				Array aArray = Array.CreateInstance(typeof(string), Items.Count);
				for (int i = 0; i < aArray.GetLength(0); i++)
				{
					aArray.SetValue(Items[i].Content, i);
				}
				return aArray;
			}
		}
	}
}
