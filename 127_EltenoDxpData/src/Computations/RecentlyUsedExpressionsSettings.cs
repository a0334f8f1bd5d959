/*
 * Stores a most-recent-first list of expression strings as a server-scoped preference, together
 * with a limit on how many entries to keep, which defaults to 10. AddExpression copies the stored
 * list, moves or inserts the new expression at the front, trims the list to the limit and writes
 * the copy back through the preference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;


namespace Elteno.Dxp.Data.Computations
{
    /// <summary>
    /// Preferences for the recently used expressions
    /// </summary>
    [PersistenceVersion(2, 0)]
    internal class RecentlyUsedExpressionsSettings : PreferenceBase
    {
        private readonly PreferenceProperty<IList<string>> recentExpressions;
        private readonly PreferenceProperty<int> numberOfExpressionsToRemember;

        public RecentlyUsedExpressionsSettings()
        {
            // The default is supplied as a factory method, so each use gets a fresh empty list.
            this.recentExpressions = this.AddPreference(new PreferenceProperty<IList<string>>("RecentExpressions", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, DefaultRecentExpressions));
            this.numberOfExpressionsToRemember = this.AddPreference(new PreferenceProperty<int>("NumberOfExpressionsToRemember", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, 10));
        }

        #region PreferenceBase

        public override string Category
        {
            get { return "Ncfe"; }
        }

        public override string SubCategory
        {
            get { return "RecentlyUsedExpressionsSettings"; }
        }

        #endregion

        public IList<string> RecentExpressions
        {
            get
            {
                return recentExpressions.Value;
            }

            private set
            {
                recentExpressions.Value = value;
            }
        }

        public int NumberOfExpressionsToRemember
        {
            get
            {
                return numberOfExpressionsToRemember.Value;
            }
            set
            {
                numberOfExpressionsToRemember.Value = value;
            }
        }

        public void AddExpression(string expression)
        {
            // The limit is read once, before the list is changed.
            int numberOfExpressionsToRemember = this.NumberOfExpressionsToRemember;
            // Works on a copy, and the stored list is replaced only at the end.
            var list = new List<string>(RecentExpressions);
            // Removing an existing entry first moves it to the front instead of duplicating it.
            // For example, adding b to [a, b, c] gives [b, a, c].
            if (list.Contains(expression))
            {
                list.Remove(expression);
            }

            // append inserts in the beginning of the list
            list.Insert(0, expression);

            // Trims from the end, dropping the oldest entries. With a limit of 3, adding d to [b,
            // a, c] gives [d, b, a]. A limit of 0 leaves the list empty.
            while (list.Count > numberOfExpressionsToRemember)
            {
                list.RemoveAt(list.Count - 1);
            }

            // Writes through the private setter, which assigns the new list to the persisted
            // preference.
            RecentExpressions = list;
        }

        private List<string> DefaultRecentExpressions()
        {
            return new List<string>();
        }
    }
}
