using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// The user's defaults of the unpivot transformation dialog: whether rows whose value is
	/// empty are removed. This class is not intended to be used directly by clients.
	/// </summary>
	[PersistenceVersion(1, 0)]
	[DoNotUseOutsideAssemblyAttribute]
	internal class UnpivotDefaultSettings : PreferenceBase
	{
		private readonly PreferenceProperty<bool> removeNull;

		/// <summary>
		/// This constructor is called automatically by the framework.
		/// <remarks>This constructor should not be called directly.</remarks>
		/// </summary>
		public UnpivotDefaultSettings()
		{
			removeNull = AddPreference(new PreferenceProperty<bool>("RemoveNull", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
		}

		/// <summary> Gets the category. </summary>
		public override string Category
		{
			get { return "Transformations"; }
		}

		/// <summary> Gets the subcategory. </summary>
		public override string SubCategory
		{
			get { return "Unpivot"; }
		}

		/// <summary>Gets or sets whether rows with an empty value are removed by default.</summary>
		public bool RemoveNull
		{
			get { return removeNull.Value; }
			set { removeNull.Value = value; }
		}
	}
}
