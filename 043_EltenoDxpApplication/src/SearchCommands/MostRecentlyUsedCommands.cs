namespace Elteno.Dxp.Application.SearchCommands
{
    using System.Collections.Generic;

    using Elteno.Dxp.Framework.Preferences;
    using Elteno.Dxp.Framework.Persistence;
	using Framework.Services;
    /// <summary>
    /// The stored list is ordered newest first.
    /// </summary>
    [PersistenceVersion(4, 0)]
    internal sealed class MostRecentlyUsedCommands : PreferenceBase
    {
        private PreferenceProperty<IList<string>> mostRecentlyUsed;

        public MostRecentlyUsedCommands()
        {
            this.mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<string>>(
               "MostRecentlyUsedCommands",
               "1.0",
               PreferencePersistenceScope.Local,
               PreferenceUsage.NotEditable,
               new List<string>()));
        }

        /// <summary>
        /// Gets the most recently used commands
        /// </summary>
        public IList<string> MostRecentlyUsed
        {
            get
            {
                return this.mostRecentlyUsed.Value;
            }
        }

        public void AddUsed(string commandName)
        {
            // Works on a copy and assigns it back as a new value, so the preference change goes
            // through the property setter.
            var mru = new List<string>(this.MostRecentlyUsed);

            // Remove from list
            if (mru.Contains(commandName))
            {
                mru.Remove(commandName);
            }

            // Truncate list
            if (mru.Count >= MruSize)
            {
                mru.Remove(mru[mru.Count - 1]);
            }

            // Put it first in the list
            mru.Insert(0, commandName);
            this.mostRecentlyUsed.Value = mru;
        }

        private const int MruSize = 10;

        /// <summary>
        /// Gets the name of the category of preferences.
        /// </summary>
        public override string Category
        {
            get { return "Commands"; }
        }

        /// <summary>
        /// Gets the name of the subcategory of preferences. The subcategory is a sub group within the category.
        /// </summary>
        public override string SubCategory
        {
            get { return "MostRecentlyUsedCommands"; }
        }
    }
}
