/*
 * Sets a string preference property twice without saving. UndoChanges must then return to the
 * saved state, with no user value and a null value, not to the first change.
 */
using Elteno.Dxp.Framework.Preferences;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Undoing the unsaved changes of a <see cref="PreferenceProperty{T}"/>.
	/// </summary>
	public class PreferenceUndoTests
	{
		[Fact]
		public void UndoAfterTwoChangesGoesBackToTheSavedState()
		{
			var property = new PreferenceProperty<string>("Greeting", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser);

			property.Value = "first";
			property.Value = "second";
			property.UndoChanges();

			Assert.False(property.HasUserValue);
			Assert.Null(property.Value);
		}
	}
}
