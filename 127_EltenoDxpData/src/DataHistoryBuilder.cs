using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using static Elteno.Dxp.Framework.Utilities.UIPath;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Provides methods for building a <see cref="DataHistory"/> tree.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Methods for adding information are available to allow the creation of a tree of <see cref="DataHistory"/> information.
	/// Each addition method returns a new instance of <see cref="DataHistoryBuilder"/>, which in turn allows for new additional information being added before or after the current node, or as a child to the current node.
	/// </para>
	/// <para>
	/// If a method is called with <see langword="null"/> argument or otherwise will produce <see langword="null"/> information it is silently ignored.
	/// </para>
	/// </remarks>
	[ApiVersion("2.1.0")]
	public sealed class DataHistoryBuilder
	{
		private readonly bool isMenuPath;
		private readonly bool isUnnamedItem;
		private string information;
		private readonly ImmutableList<string> values;
		private readonly bool valuesArePreformatted;
		private DataHistoryBuilder next;
		private DataHistoryBuilder details;

		/// <summary>
		/// Tail of the details chain, kept so appending does not walk the whole list each time.
		/// </summary>
		private DataHistoryBuilder lastDetail;

		private DataHistoryBuilder(string info, ImmutableList<string> value, bool isMenuPath, bool isUnnamedItem, bool valuesArePreformatted)
		{
			this.information = info;
			this.values = value;
			this.isMenuPath = isMenuPath;
			this.isUnnamedItem = isUnnamedItem;
			this.valuesArePreformatted = valuesArePreformatted;
		}

		internal string MainInformation
		{
			get
			{
				return information;
			}
			set
			{
				information = value;
			}
		}

		internal DataExecutionInfo DataExecutionInfo { get; set; }

		/// <summary>
		/// Add information about the details of the operation being described by this file.
		/// </summary>
		/// <param name="information">The additional details.</param>
		[ApiVersion("2.1.0")]
		public void AddDetail(string information)
		{
			// A null values list marks a plain text detail, while an empty list marks a group
			// whose content comes from child details.
			AddDetail(new DataHistoryBuilder(information, null, false, false, false));
		}

		/// <summary>
		/// Adds a nested list of details about the operation being described.
		/// </summary>
		/// <param name="information">The main description of the detail subtree.</param>
		/// <returns>Data history builder representing this set of parameters for in-depth data history information.</returns>
		/// <example>
		///   <code source="DXPTest/TestDataHistoryBuilder.cs" region="AddDetailGroupExample" language="c#"/>
		///   <code source="DXPTest/TestDataHistoryBuilder.cs" region="AddDetailGroupExample" language="vb"/>
		/// </example>
		[ApiVersion("2.1.0")]
		public DataHistoryBuilder AddDetailGroup(string information)
		{
			return AddDetail(new DataHistoryBuilder(information, ImmutableList<string>.Empty, false, false, false));
		}

		internal DataHistoryBuilder AddDetailText(string information)
		{
			return AddDetail(new DataHistoryBuilder(information, null, false, false, false));
		}

		internal static DataHistoryBuilder Create(string info, string value)
		{
			return new DataHistoryBuilder(info, new ImmutableList<string>(value), false, false, false);
		}

		internal static DataHistoryBuilder CreatePreformatted(string info, string value)
		{
			return new DataHistoryBuilder(info, new ImmutableList<string>(value), false, false, true);
		}

		internal static DataHistoryBuilder CreateSelectMenuPath(Entry info)
		{
			return CreateMenuPath(Localization.Format(Resources.DataTableHistory_SelectMenuItem, info.Path));
		}

		internal static DataHistoryBuilder CreateMenuPath(Entry info)
		{
			return CreateMenuPath(info.Path);
		}

		internal static DataHistoryBuilder CreateMenuPath(string info)
		{
			return new DataHistoryBuilder(info, ImmutableList<string>.Empty, true, false, false);
		}

		internal void AddPreformattedDetail(string description, string value)
		{
			this.AddDetail(new DataHistoryBuilder(description, new ImmutableList<string>(value), false, false, true));
		}

		[DoNotUseOutsideAssembly]
		internal void AddTransformations(IList<DataTransformation> transformations, IDictionary<Guid, DataExecutionInfo> dataExecutionInfoDictionary)
		{
			if (transformations.Count > 0)
			{
				DataHistoryBuilder transformationDescription = AddDetailGroup(Resources.DataTableHistory_AddTransformationDescription);

				// Counter for letter prefixes: 1 gives "a. ", 2 gives "b. ", and so on.
				int alphabeticalIncrementor = 1;
				foreach (DataTransformation transformation in transformations)
				{
					DataExecutionInfo dataExecutionInfo = null;
					if (dataExecutionInfoDictionary != null)
					{
						// A missing dictionary or a missing id leaves the execution info null for
						// that transformation.
						dataExecutionInfoDictionary.TryGetValue(transformation.Id, out dataExecutionInfo);
					}

					DataHistoryBuilder historyElement = transformationDescription.AddUnnamedItem();
					transformation.GenerateDataHistory(historyElement, dataExecutionInfo);

					// The prefix is added after GenerateDataHistory, because that call is what
					// sets MainInformation on the unnamed item.
					historyElement.MainInformation = NumberTranslator.ConvertToLowerLetter(alphabeticalIncrementor) + ". " + historyElement.MainInformation;
					alphabeticalIncrementor++;
				}
			}
		}

		internal void AddDetail(string description, IDictionary<string, string> values)
		{
			var list = new ImmutableListBuilder<string>();

			foreach (var kvp in values)
			{
				// The separator between key and value is an en dash, not a hyphen.
				list.Add(kvp.Key + " – " + kvp.Value);
			}

			AddDetail(description, list.Build());
		}

		internal void AddDetail(string description, IList<string> keys, IList<string> values)
		{
			// Keys and values are paired by index, so lists of different length are rejected
			// before anything is added.
			if (keys.Count != values.Count)
			{
				throw ExceptionHelper.InvalidOperation("Expected same amount of keys and values");
			}

			var list = new ImmutableListBuilder<string>();

			for (int i = 0; i < keys.Count; i++)
			{
				string key = keys[i];
				string value = values[i];

				list.Add(key + " – " + value);
			}

			AddDetail(description, list.Build());
		}

		internal DataHistoryBuilder AddUnnamedItem()
		{
			return this.AddDetail(new DataHistoryBuilder(string.Empty, ImmutableList<string>.Empty, false, true, false));
		}

		internal DataHistoryBuilder AddDetail(string information, string value)
		{
			return AddDetail(new DataHistoryBuilder(information, new ImmutableList<string>(value), false, false, false));
		}

		internal void AddNames(string title, IDictionary<DataColumnSignature, DataColumnSignature> signatures)
		{
			var dictionary = new Dictionary<string, string>();

			foreach (var kvp in signatures)
			{
				// Several source columns with the same name are merged into one line; for example,
				// A→X and A→Y give "A – X, Y".
				if (!dictionary.ContainsKey(kvp.Key.Name))
				{
					dictionary.Add(kvp.Key.Name, kvp.Value.Name);
				}
				else
				{
					dictionary[kvp.Key.Name] = dictionary[kvp.Key.Name] + ", " + kvp.Value.Name;
				}
			}

			AddDetail(title, dictionary);
		}

		internal void AddNames(string title, IEnumerable<DataColumnSignature> signatures)
		{
			var list = new ImmutableListBuilder<string>();

			foreach (var signature in signatures)
			{
				list.Add(signature.Name);
			}

			AddDetail(title, list.Build());
		}

		internal void AddNames(string title, IEnumerable<DataColumn> columns)
		{
			var list = new ImmutableListBuilder<string>();

			foreach (var column in columns)
			{
				list.Add(column.Name);
			}

			AddDetail(title, list.Build());
		}

		internal DataHistoryBuilder AddDetail(string information, ImmutableList<string> values)
		{
			// An empty list is shown as the localized "None" value rather than as a node with no
			// values.
			return AddDetail(new DataHistoryBuilder(information, values.Count == 0 ? new ImmutableList<string>(Resources.None) : values, false, false, false));
		}

		internal DataHistoryBuilder AddDetail(DataHistoryBuilder info)
		{
			if (info != null)
			{
				if (lastDetail == null)
				{
					details = info;
					lastDetail = info;
				}
				else
				{
					// The appended node may already carry its own next chain; the loop below moves
					// lastDetail to the real end so later appends go after it.
					lastDetail.next = info;
					lastDetail = lastDetail.next;
				}

				while (lastDetail.next != null)
				{
					lastDetail = lastDetail.next;
				}
			}

			// The added node is returned, not this builder, so callers can nest details under it.
			// A null input returns null and changes nothing.
			return info;
		}

		internal DataHistoryEntry BuildDataHistoryTree()
		{
			// The queue walks the tree breadth first, and the stack records that order so that
			// popping visits each node after its details and next nodes. Those children must
			// already be in historyEntries when their parent is built.
			Queue<DataHistoryBuilder> queue = new Queue<DataHistoryBuilder>();
			Stack<DataHistoryBuilder> stack = new Stack<DataHistoryBuilder>();
			stack.Push(this);
			queue.Enqueue(this);

			while (queue.Count > 0)
			{
				DataHistoryBuilder current = queue.Dequeue();

				if (current.details != null)
				{
					stack.Push(current.details);
					queue.Enqueue(current.details);
				}

				// A node without information is not linked to its next sibling, so its next chain
				// is left out of the tree.
				if (current.information != null && current.next != null)
				{
					stack.Push(current.next);
					queue.Enqueue(current.next);
				}
			}

            Dictionary<DataHistoryBuilder, DataHistoryEntry> historyEntries = new Dictionary<DataHistoryBuilder, DataHistoryEntry>();
			while (stack.Count > 0)
			{
				DataHistoryBuilder current = stack.Pop();
                DataHistoryEntry entry = null;

				// A node without information but with details is replaced by its first detail
				// entry. A node with neither information nor details maps to null.
				if (current.information == null && current.details != null)
				{
					entry = historyEntries[current.details];
				}
				else if (current.information != null)
				{
					DataHistoryEntry detailNode = null;
					DataHistoryEntry nextNode = null;

					if (current.details != null)
					{
						detailNode = historyEntries[current.details];
					}
					if (current.next != null)
					{
						nextNode = historyEntries[current.next];
					}

					entry = new DataHistoryEntry(current.information, current.values, detailNode, nextNode, current.isMenuPath, current.isUnnamedItem, current.valuesArePreformatted);
                }

                historyEntries[current] = entry;
			}

			// If this root has no information and no details, the result is null.
			return historyEntries[this];
		}

		/// <summary>
		/// Adds a new node to the end of the current sequence of nodes, useful for working with few overview nodes, eg. "YearTable created", no example needed.
		/// </summary>
		/// <param name="entry">Node to be added to the end of current sequence of nodes.</param>
		internal void AddNextEntry(DataHistoryBuilder entry)
		{
			DataHistoryBuilder current = this;
			while (current.next != null)
			{
				current = current.next;
			}

			// An existing next chain is not touched; the entry is only linked after its last node.
			current.next = entry;
		}
	}
}
