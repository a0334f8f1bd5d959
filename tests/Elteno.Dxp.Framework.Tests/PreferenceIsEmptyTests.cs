/*
 * Defines a preference with one int property whose default is 2. Setting its group value to that
 * same 2 marks a group value as present while IsEmpty stays true. So IsEmpty compares values with
 * their defaults rather than checking whether a value was set.
 */
using Elteno.Dxp.Framework.Preferences;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// <see cref="PreferenceBase.IsEmpty"/> for a preference whose values equal its defaults.
	/// </summary>
	public class PreferenceIsEmptyTests
	{
		private sealed class DigitsPreference : PreferenceBase
		{
			public readonly PreferenceProperty<int> Digits;

			public DigitsPreference()
			{
				Digits = AddPreference(new PreferenceProperty<int>("Digits", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 2));
			}

			public override string Category => "Formatting";

			public override string SubCategory => "Numbers";
		}

		[Fact]
		public void AGroupValueEqualToTheDefaultLeavesThePreferenceEmpty()
		{
			var preference = new DigitsPreference();

			preference.Digits.GroupValue = 2;

			Assert.True(preference.Digits.HasGroupValue);
			Assert.True(preference.IsEmpty);
		}
	}
}
