/*
 * Collects, for an add-data flow, the names of inputs, tables and columns affected by circular
 * references or by replacing a table with external data, and turns them into warning messages for
 * the user. Callers fill the four sets and may fold in other results with Merge. They then check
 * HasIssues and call ToJson, which returns one title/message bundle per non-empty set. Because the
 * collections are hash sets, each name is held at most once, so repeated reports of the same name
 * collapse into one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.AddData
{
	/// <summary>
	/// Object containing validation results after a data flow has been completed.
	/// </summary>
	class AddDataValidation
	{
		/// <summary>
		/// The sets have getters only, so callers add to the same instances rather than replacing
		/// them.
		/// </summary>
		internal HashSet<string> InputsThatWillBeEmbeddedDueToCircularReference { get; } = new HashSet<string>();

        internal HashSet<string> InputsThatWillUseManualRefreshDueToCircularReference { get; } = new HashSet<string>();

        internal HashSet<string> TablesThatWillBeEmdeddedByReplaceWithExternal { get; } = new HashSet<string>();

        internal HashSet<string> ColumnsToRemoveBeforeReplaceWithExternal { get; } = new HashSet<string>();

        /// <summary>
        /// True exactly when ToJson would return at least one bundle, since both test the same four
        /// sets.
        /// </summary>
        internal bool HasIssues()
        {
            return InputsThatWillBeEmbeddedDueToCircularReference.Any()
                || InputsThatWillUseManualRefreshDueToCircularReference.Any()
                || TablesThatWillBeEmdeddedByReplaceWithExternal.Any()
                || ColumnsToRemoveBeforeReplaceWithExternal.Any();
        }

        /// <summary>
        /// Bundles come in a fixed order: circular embed, circular manual refresh,
        /// replace-and-embed, then replace-and-delete. Names are joined with Environment.NewLine
        /// into the format argument, so a set {A, B} puts A and B on separate lines, in HashSet
        /// enumeration order, which is not sorted.
        /// </summary>
        internal List<JsonBundle> ToJson()
        {
            var messages = new List<JsonBundle>();

            if (InputsThatWillBeEmbeddedDueToCircularReference.Any())
            {
                messages.Add(new JsonBundle
                {
                    ["title"] = Elteno.Dxp.Data.Properties.Resources.CyclicDependencyWarningCaption,
                    ["message"] = Localization.Format(Elteno.Dxp.Data.Properties.Resources.DataTableCircularReferenceCausesEmbedWarning, string.Join(Environment.NewLine, InputsThatWillBeEmbeddedDueToCircularReference)),
                });
            }

            if (InputsThatWillUseManualRefreshDueToCircularReference.Any())
            {
                messages.Add(new JsonBundle
                {
                    ["title"] = Elteno.Dxp.Data.Properties.Resources.CyclicDependencyWarningCaption,
                    ["message"] = Localization.Format(Elteno.Dxp.Data.Properties.Resources.DataTableCircularReferenceCausesManualRefreshWarning, string.Join(Environment.NewLine, InputsThatWillUseManualRefreshDueToCircularReference)),
                });
            }

            if (TablesThatWillBeEmdeddedByReplaceWithExternal.Any())
            {
                messages.Add(new JsonBundle
                {
                    ["title"] = Elteno.Dxp.Data.Properties.Resources.ReplaceDataTableWithExternalWillEmbedTitle,
                    ["message"] = Localization.Format(Elteno.Dxp.Data.Properties.Resources.ReplaceDataTableWithExternalWillEmbed, string.Join(Environment.NewLine, TablesThatWillBeEmdeddedByReplaceWithExternal))
                });
            }

            if (ColumnsToRemoveBeforeReplaceWithExternal.Any())
            {
                messages.Add(new JsonBundle
                {
                    ["title"] = Elteno.Dxp.Data.Properties.Resources.ReplaceDataTableWithExternalWillDeleteTitle,
                    ["message"] = Localization.Format(Elteno.Dxp.Data.Properties.Resources.ReplaceDataTableWithExternalWillDelete, string.Join(Environment.NewLine, ColumnsToRemoveBeforeReplaceWithExternal))
                });
            }

            return messages;
        }

        /// <summary>
        /// Unions each of the other object's sets into the matching set here, so a name present in
        /// both ends up here only once.
        /// </summary>
        internal void Merge(AddDataValidation validation)
        {
            this.InputsThatWillBeEmbeddedDueToCircularReference.AddRange(validation.InputsThatWillBeEmbeddedDueToCircularReference);
            this.InputsThatWillUseManualRefreshDueToCircularReference.AddRange(validation.InputsThatWillUseManualRefreshDueToCircularReference);
            this.TablesThatWillBeEmdeddedByReplaceWithExternal.AddRange(validation.TablesThatWillBeEmdeddedByReplaceWithExternal);
            this.ColumnsToRemoveBeforeReplaceWithExternal.AddRange(validation.ColumnsToRemoveBeforeReplaceWithExternal);
        }
    }
}
