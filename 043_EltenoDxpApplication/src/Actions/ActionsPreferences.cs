using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Preferences related to actions.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class ActionsPreferences : PreferenceBase
	{
		/// <summary>
		/// The property name for the data limit when exporting rows as input to external services.
		/// </summary>
		public const string PropertyNameDataViewParameterRowLimit = "Row limit for data view input to external services";
		/// <summary>
		/// The setting limits how many rows of a data view are passed as input to external
		/// services.
		/// </summary>
		private readonly PreferenceProperty<int> dataViewParameterRowLimit;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public ActionsPreferences()
		{
			// Default is 1000 rows, stored per machine rather than per user.
			dataViewParameterRowLimit = AddPreference(new PreferenceProperty<int>(PropertyNameDataViewParameterRowLimit, "1.0", PreferencePersistenceScope.Local, PreferenceUsage.SingleUser, 1000));
		}

		/// <summary>
		/// Data view parameter row limit.
		/// </summary>
		public int DataViewParameterRowLimit
		{
			get
			{
				return dataViewParameterRowLimit.Value;
			}
			set
			{
				dataViewParameterRowLimit.Value = value;
			}
		}

		/// <summary>
		/// The category is "Application".
		/// </summary>
		public override string Category
		{
			get { return "Application"; }
		}

		/// <summary>
		/// The subcategory is "Actions".
		/// </summary>
		public override string SubCategory
		{
			get { return "Actions"; }
		}

	}
}
