/*
 * Registers one boolean connector preference, persisted at server scope for a single user and
 * defaulting to false, and exposes its current value through RsrMdx. Category and SubCategory
 * place it under Connectors and SAP BW.
 */
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Data.Adapters.SapBw
{

    [PersistenceVersion(1, 0)]
    internal sealed class SapBwPreferences : CustomPreference
    {
        private const string SubCategoryName = "SAP BW";

        /// <summary>
        /// Name under which the flag is registered together with version "1.0".
        /// </summary>
        private const string RsrMdxProperty = "UseSapFunctionsAllowingMoreThanOneMillionCells";
        private readonly PreferenceProperty<bool> rsrMdx;


        public SapBwPreferences()
        {
            this.rsrMdx = this.AddPreference(new PreferenceProperty<bool>(
                SapBwPreferences.RsrMdxProperty, "1.0",
                PreferencePersistenceScope.Server,
                PreferenceUsage.SingleUser,
                false));
        }

        public override string Category
        {
            get { return "Connectors"; }
        }

        public override string SubCategory
        {
            get { return SapBwPreferences.SubCategoryName; }
        }

        public bool RsrMdx
        {
            get { return this.rsrMdx.Value; }
        }
    }
}
