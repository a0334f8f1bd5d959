using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// The user's choice of which column properties the data properties dialog hides.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(1, 0)]
	internal sealed class DataPropertiesVisibilityPreference : PreferenceBase
	{
		private readonly PreferenceProperty<string[]> hiddenProperties;

		/// <summary>
		/// Creates the preference; no property is hidden by default.
		/// </summary>
		public DataPropertiesVisibilityPreference()
		{
			this.hiddenProperties = AddPreference(new PreferenceProperty<string[]>(nameof(HiddenProperties), "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new string[0]));
		}

		/// <summary>The main category of this preference.</summary>
		public override string Category => "Application";

		/// <summary>The sub category of this preference.</summary>
		public override string SubCategory => "DataPropertiesVisibility";

		/// <summary>
		/// The names of the column properties that are hidden.
		/// </summary>
		public IList<string> HiddenProperties
		{
			get { return this.hiddenProperties.Value ?? new string[0]; }
			set { this.hiddenProperties.Value = value == null ? new string[0] : value.ToArray(); }
		}
	}
}
