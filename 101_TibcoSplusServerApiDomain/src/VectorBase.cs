/*
 * Base class for vector-like objects whose values are kept as text Items, together with a DataType
 * and a list of attributes for XML serialization. The typed views convert the text on each access.
 * ItemsAsArray builds an array of the CLR type given by DataTypeConversion. For factor and ordered
 * vectors it decodes the codes through the label attribute vector, and for other types it parses
 * each item with DataTypeParser. Length is computed from Items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Tibco.SplusServer.Api.Domain.Converter;

namespace Tibco.SplusServer.Api.Domain
{
	public class VectorBase : SplusObject, IVector
	{
		[XmlAttribute("type")]
		public DataType Type { get; set; }
		[XmlIgnore]
		public System.Type SystemType
		{
			get
			{
				return DataTypeConversion.Table[this.Type];
			}
		}
		
		public List<Attr> Attrs {
			get { return this.attrs; }
			set { this.attrs = value; }
		}
		private List<Attr> attrs = new List<Attr>();
		
		public List<Item> Items {
			get { return this.items; }
			set { this.items = value; }
		}
		private List<Item> items = new List<Item>();
		
		[XmlIgnore]
		public double[] NumericItems {
			// These casts throw InvalidCastException unless the mapped CLR type is double for
			// NumericItems or string for StringItems.
			get { return (double[]) this.ItemsAsArray; }
		}
		[XmlIgnore]
		public string[] StringItems {
			get { return (string[]) this.ItemsAsArray; }
		}
		[XmlIgnore]
		public int[] IntegerItems {
			get { 
				// Integer vectors map to double arrays, so the check is for double before
				// converting to int.
				if (!typeof(double).Equals(this.SystemType)) {
					throw new InvalidOperationException("Type is not int but " + this.SystemType);
				}
				return DataConversionUtil.ToIntArray((double[]) this.ItemsAsArray);
			}
		}
		[XmlIgnore]
		public Array ItemsAsArray
		{
			get
			{
				// In factor arrays, elements stay null for NA and for codes of zero or less.
				Array result = Array.CreateInstance(this.SystemType, this.Items.Count);
				if (DataType.factor == this.Type || DataType.ordered == this.Type) {
					Vector labelVector = AttrFinder.FindLabelAttrVector(this.Attrs.AsReadOnly());
					
					int index = -1;
					for (int i = 0; i < this.Items.Count; i++) {
						string val = this.Items[i].Content;
						if (!"NA".Equals(val)) {
							index = int.Parse(val);
							if (index > 0) {
								// Codes are 1-based; for example code "2" reads the label at index
								// 1.
								index--;
								result.SetValue(labelVector.Items[index].Content, i);
							}
						}
					}
				} else {
					for (int i = 0; i < result.GetLength(0); i++) {
						// Each item is parsed by the parser registered for this DataType.
						result.SetValue(DataTypeParser.Table[(DataType) this.Type](this.Items[i].Content), i);
					}
				}
				return result;
			}
		}
		
		[XmlAttribute("name")]
		public override string Name {
			get { return this._name; }
			set { this._name = value; }
		}
		protected string _name;
		
		[XmlAttribute("length")]
		public int Length
		{
			get
			{
				int result = 0;
				if (this.Items != null) {
					result = this.Items.Count;
				}
				return result;
			}
			// The empty setter lets XmlSerializer, which writes only read/write properties, emit
			// the length attribute; incoming values are discarded.
			set
			{
			}
		}

		public ItemConverter ItemConverter {
			get {
				// Asks the factory for a new converter on every access.
				return ItemConverterFactory.Instance.Create(this);
			}
		}
		
		/// <summary>
		/// Each element is stored by its invariant-culture text, so numbers are formatted
		/// independently of the current culture.
		/// </summary>
		protected static List<Item> constructItemsList(Array array)
		{
			List<Item> items = new List<Item>();
			for(int i=0; i<array.Length; i++) {
				items.Add(new Item(Convert.ToString(array.GetValue(i), CultureInfo.InvariantCulture)));
			}
			return items;
		}
	}
}
