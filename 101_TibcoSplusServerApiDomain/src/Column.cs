/*
 * Builds column vectors whose values are kept as text Items in VectorBase. Factor and ordered
 * columns are encoded by the params Item[] constructor. The distinct non-null items become a
 * sorted level list, attached as a ".Label" character attribute, and each item is replaced by its
 * 1-based level position, with null stored as "NA". The typed-array constructors convert their
 * values through constructItemsList, which returns a List<Item>, so they reach the list
 * constructor and are stored without that encoding.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class Column : VectorBase
	{
		[XmlAttribute("subType")]
		public string SubType { get; set; }
		
		public Column(): base()
		{
		}

		/// <summary>
		/// Stores the given list directly, with no factor encoding even when aType is factor or
		/// ordered.
		/// </summary>
		public Column(DataType aType, List<Item> aItems) {
			this.Type = aType;
			this.Items = aItems;
		}
		
		 public Column(DataType aType,  params Item[] aItems) {
			 this.Type = aType;
			 
			 if (aType == DataType.factor || aType == DataType.ordered) {
				 // Collect all unique strings and sort them
				 List<Item> factorLevels = new List<Item>();
				 for (int i=0; i<aItems.Length; i++) {
					 // Duplicates are found through Item equality, so each distinct value becomes
					 // exactly one level; null items are left out of the levels.
					 if (aItems[i] != null && !factorLevels.Contains(aItems[i])) {
						 factorLevels.Add(aItems[i]);
					 }
				 }
				 factorLevels.Sort();
				 
				 // compute lookup index for unique strings
				 SortedDictionary<Item, int> factorLevelIndexLookup = new SortedDictionary<Item, int>();
				 for (int i=0; i<factorLevels.Count; i++) {
					 factorLevelIndexLookup.Add(factorLevels[i], i);
				 }
				 
				 this.Attrs.Add(new Attr(".Label", (SplusObject) new Vector(DataType.character, factorLevels)));
				 
				 this.Items = new List<Item>();
				 for (int j=0; j<aItems.Length; j++) {
					 int index;
					 if (aItems[j] == null) {
						 this.Items.Add(new Item("NA"));
					 } else if (factorLevelIndexLookup.TryGetValue(aItems[j], out index)) {
						 // Example: items b, a, b give levels [a, b] and stored codes 2, 1, 2; a
						 // null item in the same position would be stored as NA instead.
						 this.Items.Add(new Item("" + (index + 1)));
					 }
				 }
				 return;
			 }
			
			 this.Items = new List<Item>(aItems);
		 }
		
		 public Column(params int[] aItems) : this(DataType.integer, constructItemsList(aItems)) {
		 }
		
		 public Column(params double[] aItems) : this(DataType.numeric, constructItemsList(aItems)) {
		 }
		
		 public Column(params string[] aItems) : this(DataType.character, constructItemsList(aItems)) {
		 }
		
		 /// <summary>
		 /// The data type comes from the runtime array type, and that lookup runs before the items
		 /// are built, so an unsupported array type throws ArgumentException first.
		 /// </summary>
		 public Column(Array array, string name) : this(DataTypeConversion.DetermineDataTypeFromSystemType(array.GetType()), constructItemsList(array)) {
			 this._name = name;
		 }
	}
}
