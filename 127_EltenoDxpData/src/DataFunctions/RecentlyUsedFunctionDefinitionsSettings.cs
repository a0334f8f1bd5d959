/*
 * Stores per-user preferences on the server: a most-recently-used list of function definition
 * GUIDs, how many of them to keep (10 by default), and an executor identifier name that defaults
 * to the S-PLUS executor's name. Add and remove both work on a copy of the stored list and then
 * assign the whole new list back, so the preference property always gets a new value instead of an
 * edited one.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Data.DataFunctions
{
    [PersistenceVersion(6, 0)]
    internal class RecentlyUsedFunctionDefinitionsSettings : PreferenceBase
    {
        private readonly PreferenceProperty<IList<Guid>> recentFunctionDefinitionGuids;
        private readonly PreferenceProperty<int> numberOfFunctionDefinitionsToRemember;
        private readonly PreferenceProperty<string> dataFunctionExecutorTypeIdentifierName;

        public RecentlyUsedFunctionDefinitionsSettings()
            : base()
        {
            recentFunctionDefinitionGuids = AddPreference(new PreferenceProperty<IList<Guid>>("RecentFunctionDefinitions", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, DefaultRecentFunctionDefinition));
            numberOfFunctionDefinitionsToRemember = AddPreference(new PreferenceProperty<int>("NumberOfFunctionDefinitionsToRemember", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 10));
            dataFunctionExecutorTypeIdentifierName = AddPreference(new PreferenceProperty<string>("DataFunctionExecutorTypeIdentifierName", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, DataFunctionExecutorTypeIdentifiers.SPlusExecutor.Name));
        }

        public override string Category
        {
            get { return "FunctionDefinition"; }
        }

        public override string SubCategory
        {
            get { return "RecentlyUsedFunctionDefinitionsSettings"; }
        }

        public IList<Guid> RecentFunctionDefinitionGuids
        {
            get { return recentFunctionDefinitionGuids.Value; }
            private set { recentFunctionDefinitionGuids.Value = value; }
        }

        public int NumberOfFunctionDefinitionsToRemember
        {
            get { return numberOfFunctionDefinitionsToRemember.Value; }
            set { numberOfFunctionDefinitionsToRemember.Value = value; }
        }

        public string DataFunctionExecutorTypeIdentifierName
        {
            get { return dataFunctionExecutorTypeIdentifierName.Value; }
            set { dataFunctionExecutorTypeIdentifierName.Value = value; }
        }

        /// <summary>
        /// Moves an existing GUID to the front or inserts a new one there, then trims from the end
        /// to the limit. With [A,B,C] and a limit of 3, adding B gives [B,A,C], and then adding D
        /// gives [D,B,A].
        /// </summary>
        public void AddFunctionDefinitionGuid(Guid functionDefinitionGuid)
        {
            int maxNumberOfItems = NumberOfFunctionDefinitionsToRemember;

            List<Guid> recentFunctions = new List<Guid>(RecentFunctionDefinitionGuids);
            recentFunctions.Remove(functionDefinitionGuid);
            recentFunctions.Insert(0, functionDefinitionGuid);

            // If the limit is zero or negative, this loop empties the list, so even the GUID just
            // added is dropped.
            while (recentFunctions.Count > maxNumberOfItems)
            {
                recentFunctions.RemoveAt(recentFunctions.Count - 1);
            }

            RecentFunctionDefinitionGuids = recentFunctions;
        }

        public void RemoveFunctionDefinitionGuid(Guid functionDefinitionGuid)
        {
            List<Guid> recentFunctions = new List<Guid>(RecentFunctionDefinitionGuids);

            // A GUID that is not in the list leaves the contents unchanged, but the copy is still
            // assigned back.
            if (recentFunctions.Contains(functionDefinitionGuid))
            {
                recentFunctions.Remove(functionDefinitionGuid);
            }

            RecentFunctionDefinitionGuids = recentFunctions;
        }

        /// <summary>
        /// Supplies the empty list used as the default value of the recent-definitions preference.
        /// </summary>
        private static List<Guid> DefaultRecentFunctionDefinition()
        {
            return new List<Guid>();
        }
    }
}
