/*
 * Holds a list of items that starts out empty, so Items is never null until a caller assigns null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class Dimension
	{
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

		private List<Item> items = new List<Item>();


	}
}
