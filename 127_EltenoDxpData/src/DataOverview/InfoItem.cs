using System;
using System.Collections.Generic;
using System.Text;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.DataOverview
{
	internal abstract class InfoItem
	{
		internal abstract JsonBundle GenerateBundle();

		/// <summary>
		/// Walks the history tree depth-first without recursion and turns consecutive value-based
		/// entries into tables and all other entries into preformatted text, in their original
		/// order.
		/// </summary>
		internal static IEnumerable<InfoItem> FromDataHistoryEntry(DataHistoryEntry startEntry) {
			if (startEntry == null) {
				yield break;
			}
			// collects the preformatted text of entries that are not shown as table rows
			StringBuilder preformattedBuilder = new StringBuilder();
			// entries still to visit, with their indentation level and whether a parent forbids value-based formatting
			var entryStack = new Stack<Tuple<DataHistoryEntry, int, bool>>();
			entryStack.Push(Tuple.Create(startEntry, 0/*initial indentation level*/, false/*parent forbidding value-based formatting*/));
			// the table currently receiving value-based rows
			InfoItem.Table table = new InfoItem.Table();
			while (entryStack.Count > 0) {
				var top = entryStack.Pop();
				// null marks the end of an unnamed item
				if (top == null)
				{
					// Adds an empty row as a visual separator after each unnamed item, flushing
					// pending text first.
					foreach (var item in AddTableRow(table, string.Empty, string.Empty, valueIsPreformatted: false, preformattedBuilder))
					{
						yield return item;
					}
					continue;
				}
				DataHistoryEntry entry = top.Item1;
				int level = top.Item2;
				bool parentForbidsValueBasedFormatting = top.Item3;
				if (!entry.IsMenuPath)
				{
					if (!parentForbidsValueBasedFormatting && entry.IsEntirelyValueBasedSubtree)
					{
						if (entry.Values?.Count > 0)
						{
							var header = entry.MainInformation;
							var keyBuilder = new StringBuilder();
							// Each level indents the key by four spaces, so an entry at level 2
							// gets 8 leading spaces.
							keyBuilder.Append(' ', level * 4);
							keyBuilder.Append(header);
							foreach (var item in AddTableRow(table, keyBuilder.ToString(), entry.Values[0], entry.ValuesArePreformatted, preformattedBuilder))
							{
								yield return item;
							}
							// Values after the first become rows with an empty key, so a
							// multi-value entry spans several rows.
							for (var i = 1; i < entry.Values.Count; ++i)
							{
								foreach (var item in AddTableRow(table, string.Empty, entry.Values[i], entry.ValuesArePreformatted, preformattedBuilder))
								{
									yield return item;
								}
							}
						}
						else if (!entry.IsUnnamedItem)
						{
							var header = entry.MainInformation;
							var keyBuilder = new StringBuilder();
							keyBuilder.Append(' ', level * 4);
							keyBuilder.Append(header);
							// An entry with no values shows the localized "none" text only when it
							// also has no details.
							foreach (var item in AddTableRow(table, keyBuilder.ToString(), entry.DetailEntry == null ? Properties.Resources.None : string.Empty, valueIsPreformatted: false, preformattedBuilder))
							{
								yield return item;
							}
						}
					}
					else if (!entry.IsUnnamedItem)
					{
						// yield the current table before preformatted text is added
						if (table.HasRows)
						{
							// The current table is emitted and replaced so rows after this text go
							// into a new table below it.
							yield return table;
							table = new InfoItem.Table();
						}
						DataHistoryTextGenerator.AppendFullEntryInformation(preformattedBuilder, entry, level, string.Empty, 2);
					}
				}
				// The sibling is pushed before the details so that, with the stack being last-in
				// first-out, the details are visited first.
				if (entry.NextEntry != null) {
					entryStack.Push(Tuple.Create(entry.NextEntry, level, parentForbidsValueBasedFormatting));
				}
				// The null marker sits between the sibling and the details, so it pops after the
				// whole detail subtree and before the sibling.
				if (entry.IsUnnamedItem) {
					// marks the end of the unnamed item
					entryStack.Push(null);
				}
				if (entry.DetailEntry != null) {
					if (!entry.IsMenuPath)
					{
						if (!entry.IsUnnamedItem)
						{
							// Unnamed items do not indent their details, so their contents stay at
							// the item's own level.
							level++;
						}
						if (!parentForbidsValueBasedFormatting)
						{
							// Once set to true this flag stays true for the entire subtree; a
							// value-based child cannot turn tables back on.
							parentForbidsValueBasedFormatting = !entry.IsEntirelyValueBasedSubtree;
						}
					}
					entryStack.Push(Tuple.Create(entry.DetailEntry, level, parentForbidsValueBasedFormatting));
				}
			}
			// yield any remaining table rows
			if(table.HasRows)
			{
				yield return table;
			}
			string preformatted = preformattedBuilder.ToString();
			if (preformatted.Length > 0)
			{
				InfoItem.PreformattedText item = new InfoItem.PreformattedText(preformatted);
				yield return item;
			}
		}

		/// <summary>
		/// Adds a new row to the table. Any pending preformatted text is first yielded as a
		/// PreformattedText item, so the resulting sequence is empty or holds that single item.
		/// </summary>
		/// <param name="table">the Table to add a new Row to</param>
		/// <param name="key">the key of the new Row</param>
		/// <param name="value">the (first) value of the new Row</param>
		/// <param name="valueIsPreformatted">whether the value string is preformatted</param>
		/// <param name="preformattedBuilder">the StringBuilder to flush the Text of into a PreformattedText object in-between</param>
		/// <returns>the pending preformatted text, if any</returns>
		private static IEnumerable<InfoItem> AddTableRow(InfoItem.Table table, string key, string value, bool valueIsPreformatted, StringBuilder preformattedBuilder)
		{
			// flush the builder before we add this for the table to be in the right order
			string preformatted = preformattedBuilder.ToString();
			// The builder is cleared so the same text is not emitted twice, and the text goes out
			// before the row is added.
			preformattedBuilder.Clear();
			if (preformatted.Length > 0)
			{
				InfoItem.PreformattedText item = new InfoItem.PreformattedText(preformatted);
				yield return item;
			}
			var row = table.CreateRow(key);
			// The row is added only once the caller enumerates the result, so callers must iterate
			// it fully, even when they ignore the items.
			row.AddValue(value, valueIsPreformatted);
		}

		internal class Table : InfoItem
		{
			private readonly List<Row> rows;

			internal Table()
			{
				this.rows = new List<Row>();
			}

			public bool HasRows {
				get {
					return this.rows.Count > 0;
				}
			}

			internal override JsonBundle GenerateBundle() {
				List<JsonBundle> outerList = new List<JsonBundle>();
				JsonBundle tableBundle = new JsonBundle();
				tableBundle["type"] = "table";
				tableBundle["rows"] = outerList;
				foreach (Row row in this.rows) {
					List<JsonBundle> innerList = new List<JsonBundle>();
					foreach (Tuple<string, bool> value in row.Values) {
						JsonBundle rowBundle = new JsonBundle();
						rowBundle["value"] = value.Item1;
						rowBundle["preFormatted"] = value.Item2;
						// The magic which enables clicking GUIDs to show information in the library
						Guid guid;
						// Only values that parse as a GUID get the search fields, and only when
						// the feature toggle is on.
						if (FeatureToggles.DataCanvasDetailsGuidsAreClickableToSearchTheLibrary && Guid.TryParse(value.Item1, out guid))
						{
							rowBundle["contentBrowserSearchString"] = "id::" + guid;
							rowBundle["tooltip"] = "Search library for " + guid + " (PROTOTYPE)";
						}
						innerList.Add(rowBundle);
					}
					outerList.Add(new JsonBundle() {
						["Key"] = row.Header,
						["Value"] = innerList,
					});
				}
				return tableBundle;
			}

			internal Row CreateRow(string header)
			{
				Row row = new Row(header);
				this.rows.Add(row);
				return row;
			}

			internal class Row
			{
				private readonly List<Tuple<string, bool>> values;

				internal Row(string header)
				{
					this.Header = header;
					this.values = new List<Tuple<string, bool>>();
				}

				internal string Header {
					get;
					private set;
				}

				internal List<Tuple<string, bool>> Values
				{
					get
					{
						return this.values;
					}
				}

				internal void AddValue(string value, bool preFormatted) {
					this.values.Add(new Tuple<string, bool>(value, preFormatted));
				}
			}
		}

		internal class PreformattedText : InfoItem
		{
			private readonly string text;

			internal PreformattedText(string text)
			{
				this.text = text;
			}

			internal override JsonBundle GenerateBundle() {
				JsonBundle bundle = new JsonBundle();
				bundle["type"] = "preformattedText";
				bundle["text"] = this.text;
				return bundle;
			}
		}
	}
}
