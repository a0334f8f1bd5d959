/*
 * Read-only dictionary of prompt definitions keyed by string, together with a flag telling whether
 * prompting is possible. All lookup and enumeration members forward to a ReadOnlyDictionary built
 * over a copy of the input.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Elteno.Dxp.Data.Access.Modeling
{
	internal class PromptDefinitionCollection : IReadOnlyDictionary<string, PromptDefinition>
	{
		private readonly IReadOnlyDictionary<string, PromptDefinition> promptDefinitions;
		private readonly bool isPossibleToPrompt;

		/// <summary>
		/// Empty collection with prompting marked as not possible.
		/// </summary>
		public PromptDefinitionCollection()
			: this(new Dictionary<string, PromptDefinition>(), false)
		{
		}

		public PromptDefinitionCollection(IDictionary<string, PromptDefinition> promptDefinitions, bool isPossibleToPrompt)
		{
			// ToDictionary copies the entries first, so later edits to the caller's dictionary do
			// not show through. The copy uses the default string comparer, so a custom comparer on
			// the source is not kept, and a null argument throws.
			this.promptDefinitions = new ReadOnlyDictionary<string, PromptDefinition>(promptDefinitions.ToDictionary(p => p.Key, p => p.Value));
			this.isPossibleToPrompt = isPossibleToPrompt;
		}

		public bool IsPossibleToPrompt
		{
			get { return this.isPossibleToPrompt; }
		}

		public IEnumerable<string> Keys
		{
			get { return this.promptDefinitions.Keys; }
		}

		public IEnumerable<PromptDefinition> Values
		{
			get { return this.promptDefinitions.Values; }
		}

		public int Count
		{
			get { return this.promptDefinitions.Count; }
		}

		public PromptDefinition this[string key]
		{
			// Throws KeyNotFoundException for an absent key; TryGetValue is the way to probe a key
			// that may be missing.
			get { return this.promptDefinitions[key]; }
		}

		public IEnumerator<KeyValuePair<string, PromptDefinition>> GetEnumerator()
		{
			return this.promptDefinitions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public bool ContainsKey(string key)
		{
			return this.promptDefinitions.ContainsKey(key);
		}

		public bool TryGetValue(string key, out PromptDefinition value)
		{
			return this.promptDefinitions.TryGetValue(key, out value);
		}
	}
}
