/*
 * S-PLUS list that holds components and attributes. Its constructors wrap each given SplusObject
 * in a Component, or first turn each string array into a Vector and wrap that. Length is derived
 * from the component count and is written as an XML attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Tibco.SplusServer.Api.Domain
{
	public class List : SplusObject
  {
		private List<Attr> attrs = new List<Attr>();
		private List<Component> components = new List<Component>();

		public List()
		{
		}


		/// <summary>
		/// Unlike the constructors that take string arrays, this one does not check for null, so a
		/// null array fails inside the foreach.
		/// </summary>
		public List(params SplusObject[] values)
		{
		foreach (SplusObject o in values)
		{
			Components.Add(new Component(o));
		}
		}

		public List(IEnumerable<SplusObject> values)
		{
			foreach (SplusObject o in values)
			{
				Components.Add(new Component(o));
			}
		}

		/// <summary>
		/// A null outer array leaves the list empty; each inner array becomes one Vector component,
		/// in order.
		/// </summary>
		public List(params string[][] values)
		{
			if (values != null)
			{
				foreach (string[] strArray in values)
				{
					Components.Add(new Component(new Vector(strArray)));
				}
			}
		}

		public List(IEnumerable<string[]> values)
		{
			if (values != null)
			{
				foreach (string[] strArray in values)
				{
					Components.Add(new Component(new Vector(strArray)));
				}
			}
		}

		[XmlAttribute("named")]
		public string Named { get; set; }

		public List<Attr> Attrs
		{
			get
			{
				return attrs;
			}
			set
			{
				attrs = value;
			}
		}


		public List<Component> Components
		{
			get
			{
				return components;
			}
			set
			{
				components = value;
			}
		}

		[XmlAttribute("class")]
		public string Class { get; set; }


		[XmlAttribute("length")]
		public int Length {
			get
			{
				int numberOfComponents = 0;
				if (Components != null)
				{
					numberOfComponents = Components.Count;
				}

				return numberOfComponents;
			}
			// Assignments are discarded and the getter always recomputes, so deserializing the
			// length attribute has no effect.
			set { }
		}

	}
}
