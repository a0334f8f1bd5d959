/*
 * Carries a script as a web control change: the text is trimmed, must end in ';' or '}', and is
 * written to a JSON bundle under "Script". MergeScriptChanges passes non-script changes through
 * lazily in their order, then yields one combined script change last. ScriptChanges adds script
 * changes to a collection supplied by its caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web
{
	internal sealed class ScriptChange : WebControlChange
	{
		public
		ScriptChange(string script)
			: base(WebControlChangedAction.Script)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("script", script);

			script = script.Trim();

			Robustness.Validate(script.EndsWith(";", StringComparison.Ordinal) || script.EndsWith("}", StringComparison.Ordinal), "Script is not properly terminated.");

			Script = script;
		}

		public
		ScriptChange(string format, params object[] args)
			: this(Localization.FormatInvariant(format, args))
		{ }

		public
		string Script
		{ get; private set; }

		public static
		IEnumerable<WebControlChange> MergeScriptChanges(IEnumerable<WebControlChange> changes)
		{
			StringBuilder scriptBuilder = new StringBuilder();

			foreach (WebControlChange change in changes)
			{
				if (change.ChangeAction == WebControlChangedAction.Script)
				{
					// Assumes every change with the Script action is a ScriptChange; any other
					// type throws here.
					ScriptChange scriptChange = (ScriptChange)change;
					// Scripts are joined with no separator, so "a();" and "b();" become
					// "a();b();".
					scriptBuilder.Append(scriptChange.Script);
				}
				else
				{
					yield return change;
				}
			}

			// With no script changes, only the passed-through changes are yielded.
			if (scriptBuilder.Length > 0)
			{
				yield return new ScriptChange(scriptBuilder.ToString());
			}
		}

		protected override
		void ToBundleCore(JsonBundle bundle)
		{
			bundle["Script"] = Script;
		}
	}

	internal sealed class ScriptChanges
	{
		private readonly ICollection<WebControlChange> changes;

		public
		ScriptChanges(ICollection<WebControlChange> changes)
		{
			// The caller's collection is kept by reference, so Add writes straight into it.
			this.changes = changes;
		}

		public
		void Add(ScriptChange script)
		{
			this.changes.Add(script);
		}

		public
		void Add(IEnumerable<ScriptChange> scripts)
		{
			foreach (ScriptChange script in scripts)
			{
				Add(script);
			}
		}
	}
}
