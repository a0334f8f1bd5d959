using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Data.Expressions
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute, Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(8, 0)]
    internal sealed class FiscalCalendarPreferences : PreferenceBase
	{
		private readonly PreferenceProperty<int> offsetInMonths;
		
		public FiscalCalendarPreferences()
		{
			// Registers a server-stored, single-user integer setting tagged "1.0" with a default of 0, so
			// a fiscal year starting with the calendar year needs no stored value.
			var prop = new PreferenceProperty<int>(nameof(OffsetInMonths), "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 0);
			this.offsetInMonths = this.AddPreference<int>(prop);
		}

		public int OffsetInMonths { get { return this.offsetInMonths.Value; } }

		public override string Category { get { return "Application"; } }

		public override string SubCategory { get { return "Fiscal Year"; } }
	}
}
