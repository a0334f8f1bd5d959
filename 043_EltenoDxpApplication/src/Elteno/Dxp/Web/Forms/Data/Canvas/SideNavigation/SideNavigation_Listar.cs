/*
 * Defines the JSON payloads of a navigation tree: State holds an array of Header, each Header
 * holds an array of Item, and InitialState pairs a State with a search string. SelectArgs,
 * ExpandedChangedArgs and SearchArgs each carry a single value, which is a Guid, a HeaderType or a
 * string. Every class writes itself with Json.NET under its JsonProperty names and reads itself
 * back through its static FromJson, which builds the object through its only constructor.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Web.Forms.Data.Canvas.SideNavigation {
	/// <summary>
	/// Id has the same Guid type as Item.Id and is written in Json.NET's hyphenated text form.
	/// </summary>
	[TypeScriptDto("DataCanvas/SideNavigation", "SelectArgs")]
	internal class SelectArgs : IJsonable {

		public SelectArgs(
			Guid id
		) {
			this.Id = id;
		}

		[JsonProperty("id")]
		public Guid Id { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static SelectArgs FromJson(string json) {
			return JsonConvert.DeserializeObject<SelectArgs>(json);
		}
	}

	/// <summary>
	/// Only a HeaderType is carried, the same type stored in Header.Type; no header name or index
	/// is included.
	/// </summary>
	[TypeScriptDto("DataCanvas/SideNavigation", "ExpandedChangedArgs")]
	internal class ExpandedChangedArgs : IJsonable {

		public ExpandedChangedArgs(
			HeaderType type
		) {
			this.Type = type;
		}

		[JsonProperty("type")]
		public HeaderType Type { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static ExpandedChangedArgs FromJson(string json) {
			return JsonConvert.DeserializeObject<ExpandedChangedArgs>(json);
		}
	}

	[TypeScriptDto("DataCanvas/SideNavigation", "SearchArgs")]
	internal class SearchArgs : IJsonable {

		public SearchArgs(
			String value
		) {
			this.Value = value;
		}

		[JsonProperty("value")]
		public String Value { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static SearchArgs FromJson(string json) {
			return JsonConvert.DeserializeObject<SearchArgs>(json);
		}
	}

	/// <summary>
	/// Headers nest their Items, so serializing one State writes the whole tree in a single call.
	/// </summary>
	[TypeScriptDto("DataCanvas/SideNavigation", "State")]
	internal class State : IJsonable {

		public State(
			Header[] headers
		) {
			this.Headers = headers;
		}

		[JsonProperty("headers")]
		public Header[] Headers { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static State FromJson(string json) {
			return JsonConvert.DeserializeObject<State>(json);
		}
	}

	/// <summary>
	/// This class is distinct from the InitialState classes of the same name in the EditProperties
	/// and Canvas namespaces; the namespace decides which one a caller gets.
	/// </summary>
	[TypeScriptDto("DataCanvas/SideNavigation", "InitialState")]
	internal class InitialState : IJsonable {

		public InitialState(
			State state,
			String searchString
		) {
			this.State = state;
			this.SearchString = searchString;
		}

		[JsonProperty("state")]
		public State State { get; set; }

		[JsonProperty("searchString")]
		public String SearchString { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// This throws on malformed JSON, and missing headers or items arrive as null arrays, not
		/// empty ones.
		/// </summary>
		public static InitialState FromJson(string json) {
			return JsonConvert.DeserializeObject<InitialState>(json);
		}
	}

	/// <summary>
	/// Expanded and Selected are always written; SelectEnabled is nullable and dropped when null,
	/// so a header built without it has no selectEnabled key at all.
	/// </summary>
	[TypeScriptDto("DataCanvas/SideNavigation", "Header")]
	internal class Header : IJsonable {

		public Header(
			String name,
			HeaderType type,
			Boolean expanded,
			Item[] items,
			Boolean selected,
			bool? selectEnabled = default(bool?)
		) {
			this.Name = name;
			this.Type = type;
			this.Expanded = expanded;
			this.Items = items;
			this.Selected = selected;
			this.SelectEnabled = selectEnabled;
		}

		[JsonProperty("name")]
		public String Name { get; set; }

		[JsonProperty("type")]
		public HeaderType Type { get; set; }

		[JsonProperty("expanded")]
		public Boolean Expanded { get; set; }

		[JsonProperty("items")]
		public Item[] Items { get; set; }

		[JsonProperty("selected")]
		public Boolean Selected { get; set; }

		[JsonProperty("selectEnabled", NullValueHandling = NullValueHandling.Ignore)]
		public bool? SelectEnabled { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static Header FromJson(string json) {
			return JsonConvert.DeserializeObject<Header>(json);
		}
	}

	/// <summary>
	/// Tooltip is optional and omitted when null, so new Item("Orders", id, false) writes only
	/// name, id and selected.
	/// </summary>
	[TypeScriptDto("DataCanvas/SideNavigation", "Item")]
	internal class Item : IJsonable {

		public Item(
			String name,
			Guid id,
			Boolean selected,
			String tooltip = default(string)
		) {
			this.Name = name;
			this.Id = id;
			this.Selected = selected;
			this.Tooltip = tooltip;
		}

		[JsonProperty("name")]
		public String Name { get; set; }

		[JsonProperty("id")]
		public Guid Id { get; set; }

		[JsonProperty("selected")]
		public Boolean Selected { get; set; }

		[JsonProperty("tooltip", NullValueHandling = NullValueHandling.Ignore)]
		public String Tooltip { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static Item FromJson(string json) {
			return JsonConvert.DeserializeObject<Item>(json);
		}
	}
}
