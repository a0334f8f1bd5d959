using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Scripting
{
	/// <summary>
	/// The list of scripts of an <see cref="HtmlTextArea"/>. See also <see cref="ScriptExecutor"/>.
	/// </summary>
	[ApiVersion("12.0.0")]
	public sealed class HtmlTextAreaScriptCollection : IList<HtmlTextAreaScript>
	{
		/// <summary>
		/// The collection keeps no scripts of its own: every member reads or writes
		/// textArea.CustomJavaScripts, so the text area holds the only state.
		/// </summary>
		private readonly HtmlTextArea textArea;

		internal HtmlTextAreaScriptCollection(HtmlTextArea textArea)
		{
			this.textArea = textArea;
		}

		/// <summary>
		/// Gets the number of scripts in the collection.
		/// </summary>
		public int Count { [ApiVersion("12.0.0")] get { return textArea.CustomJavaScripts.Count; } }

		/// <summary>
		/// Gets a value indicating whether the collection is read only. Currently, this always returns false.
		/// </summary>
		public bool IsReadOnly { [ApiVersion("12.0.0")] get { return false; } }

		/// <summary>
		/// Gets or sets a script at a specific position in the collection.
		/// </summary>
		public HtmlTextAreaScript this[int index]
		{
			[ApiVersion("12.0.0")]
			get
			{
				Robustness.ValidateArgumentIndex(nameof(index), this.Count, index);
				// Each read builds a new wrapper, so two reads of one index give different
				// instances; comparisons here use Equals, never reference identity.
				return CreateWrapperScript(textArea.CustomJavaScripts[index]);
			}
			[ApiVersion("12.0.0")]
			set
			{
				Robustness.ValidateArgumentIndex(nameof(index), this.Count, index);
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				// The wrapper is converted into a managed script inside the transaction, so the
				// replacement and any script definition it adds to the document's ScriptManager
				// are recorded as one step.
				textArea.Transactions.ExecuteTransaction(() => textArea.CustomJavaScripts[index] = this.CreateManagedScript(value));
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A System.Collections.Generic.IEnumerator&lt;HtmlTextAreaScript&gt; that can be used to iterate through the collection.</returns>
		[ApiVersion("12.0.0")]
		public IEnumerator<HtmlTextAreaScript> GetEnumerator()
		{
			return textArea.CustomJavaScripts.Select(CreateWrapperScript).GetEnumerator();
		}

		[ApiVersion("12.0.0")]
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Adds a script to the end of the collection.
		/// </summary>
		/// <param name="script">The script to be added.</param>
		[ApiVersion("12.0.0")]
		public void Add(HtmlTextAreaScript script)
		{
			Robustness.ValidateArgumentNotNull(nameof(script), script);
			// Only JavaScript is accepted here. The check runs before the transaction so that an
			// unsupported language throws without changing the document.
			if (!script.ScriptDefinition.Language.Equals(ScriptLanguage.JavaScript))
			{
				throw ExceptionHelper.Argument("Script language '{0}' is not supported by HtmlTextArea.", script.ScriptDefinition.Language);
			}
			textArea.Transactions.ExecuteTransaction(() =>
			{
				var managedScript = this.CreateManagedScript(script);
				textArea.CustomJavaScripts.Add(managedScript);
			});
		}

		/// <summary>
		/// Adds a range of Scripts to the end of the collection.
		/// </summary>
		/// <param name="scripts">An enumerable of scripts that will be appended to the collection.</param>
		[ApiVersion("12.0.0")]
		public void AddRange(IEnumerable<HtmlTextAreaScript> scripts)
		{
			Robustness.ValidateArgumentNotNull(nameof(scripts), scripts);
			// Each Add opens its own transaction inside this outer one, so the whole range forms
			// one unit. If a script in the middle has an unsupported language, Add throws partway
			// through the enumeration.
			textArea.Transactions.ExecuteTransaction(() => scripts.ForEach(this.Add));
		}

		/// <summary>
		/// Removes all scripts from this collection.
		/// </summary>
		[ApiVersion("12.0.0")]
		public void Clear()
		{
			// Unlike the other changes, this call is not wrapped in a transaction.
			textArea.CustomJavaScripts.Clear();
		}

		/// <summary>
		/// Determines whether a script is in the collection.
		/// </summary>
		/// <param name="script">The script to check for.</param>
		/// <returns>true if item is in this collection; otherwise, false.</returns>
		[ApiVersion("12.0.0")]
		public bool Contains(HtmlTextAreaScript script)
		{
			Robustness.ValidateArgumentNotNull(nameof(script), script);
			return this.Any(s => s.Equals(script));
		}

		/// <summary>
		/// Copies the entire collection to a compatible one-dimension array, starting at the specified index of the array.
		/// </summary>
		/// <param name="array">The array to copy to.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		[ApiVersion("12.0.0")]
		public void CopyTo(HtmlTextAreaScript[] array, int arrayIndex)
		{
			Robustness.ValidateArgumentNotNull(nameof(array), array);
			// The upper bound is array.Length - Count + 1, so arrayIndex can be at most
			// array.Length - Count. Example: with a length of 5 and 3 scripts, valid start indexes
			// are 0 to 2.
			Robustness.ValidateArgumentIndex(nameof(arrayIndex), array.Length - this.Count + 1, arrayIndex);
			foreach (var script in this)
			{
				array[arrayIndex++] = script;
			}
		}

		/// <summary>
		/// Removes the first occurrence of a specific script from this collection.
		/// </summary>
		/// <param name="script">The script to remove.</param>
		/// <returns>true if item was removed from this collection.</returns>
		[ApiVersion("12.0.0")]
		public bool Remove(HtmlTextAreaScript script)
		{
			Robustness.ValidateArgumentNotNull(nameof(script), script);
			int index = IndexOf(script);
			if (index != -1)
			{
				RemoveAt(index);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes the script at the specified position.
		/// </summary>
		/// <param name="index">Specifies the position to remove.</param>
		[ApiVersion("12.0.0")]
		public void RemoveAt(int index)
		{
			Robustness.ValidateArgumentIndex(nameof(index), this.Count, index);
			textArea.CustomJavaScripts.RemoveAt(index);
		}

		/// <summary>
		/// Removes all scripts that match the supplied predicate.
		/// </summary>
		/// <param name="match">Defines the scripts to remove.</param>
		/// <remarks>
		/// Attempting to modify the parameter value from within a predicate will throw a <see cref="System.InvalidOperationException"/>.
		/// </remarks>
		[ApiVersion("12.0.0")]
		public void RemoveAll(System.Predicate<HtmlTextAreaScript> match)
		{
			Robustness.ValidateArgumentNotNull(nameof(match), match);
			// The predicate receives a new wrapper for each managed script, so it sees the
			// script's definition and its arguments cast to string, not the internal nodes.
			textArea.CustomJavaScripts.InternalRemoveAll(managedScript => match(CreateWrapperScript(managedScript)));
		}

		/// <summary>
		/// Gets the index of the specified script in this collection.
		/// </summary>
		/// <param name="script">The script to find.</param>
		/// <returns>The zero based index; or -1 if value is not found.</returns>
		/// <remarks>
		/// The search is of linear complexity. If multiple matches are found, the index of the first match is returned.
		/// </remarks>
		[ApiVersion("12.0.0")]
		public int IndexOf(HtmlTextAreaScript script)
		{
			Robustness.ValidateArgumentNotNull(nameof(script), script);
			// TakeWhile counts the scripts that come before the first match. If nothing matches,
			// it counts them all, which gives Count and therefore -1.
			int index = this.TakeWhile(s => !s.Equals(script)).Count();
			return index < this.Count ? index : -1;
		}

		/// <summary>
		/// Inserts an item at a specific position in the collection.
		/// </summary>
		/// <param name="index">The index to insert at.</param>
		/// <param name="script">The script to insert.</param>
		[ApiVersion("12.0.0")]
		public void Insert(int index, HtmlTextAreaScript script)
		{
			// The bound is Count + 1, so inserting at index Count is allowed and appends the
			// script.
			Robustness.ValidateArgumentIndex(nameof(index), this.Count + 1, index);
			Robustness.ValidateArgumentNotNull(nameof(script), script);
			textArea.Transactions.ExecuteTransaction(() =>
			{
				var managedScript = this.CreateManagedScript(script);
				textArea.CustomJavaScripts.Insert(index, managedScript);
			});
		}

		private static HtmlTextAreaScript CreateWrapperScript(Application.HtmlTextAreaControls.ManagedJavaScript managedScript)
		{
			// Every argument value is cast to string. An expression or node argument whose value
			// is not a string throws InvalidCastException here.
			return new HtmlTextAreaScript(managedScript.ScriptApplication.ManagedScriptReference.ScriptDefinition,
				managedScript.ScriptApplication.GetArguments()
					.ToDictionary(kvp => kvp.Key, kvp => (string)kvp.Value.Value));
		}

		private Application.HtmlTextAreaControls.ManagedJavaScript CreateManagedScript(HtmlTextAreaScript script)
		{
			// The text area must already sit inside a Document, because the script definitions are
			// owned by that document's ScriptManager.
			ScriptManager manager = textArea.GetAncestor<Document>().ScriptManager;

			// An equivalent script that is already registered is reused, so adding the same script
			// twice does not register a duplicate definition.
			var scriptDefinition = manager.GetScripts().FirstOrDefault(s => s.IsEquivalentTo(script.ScriptDefinition))
				?? script.ScriptDefinition;
			// A new definition is added to the manager only when none is registered for the
			// matched definition.
			var managedScriptDefinition = manager.GetManagedScriptDefinition(scriptDefinition)
				?? manager.Add(script.ScriptDefinition);

			var internalScript = new ManagedScript { ManagedScriptReference = managedScriptDefinition };
			foreach (var arg in script.ParameterValues)
			{
				// The wrapper only carries plain values, so every argument is stored as a literal.
				// ValidateLiteralValue therefore throws for null values or unsupported types.
				internalScript.AddArgument(arg.Key, new ManagedScriptArgumentLiteralValue(arg.Value));
			}

			return new Application.HtmlTextAreaControls.ManagedJavaScript { ScriptApplication = internalScript };
		}
	}
}
