using Elteno.Dxp.Framework.Persistence;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Compatibility callbacks of a partially opened file, copied for a clone of its document.
	/// </summary>
	public class CompatibilityCallbackCloneTests
	{
		[Fact]
		public void ACallbackForANodeTheCloneLacksDoesNotStopTheCopy()
		{
			var callbacks = new CompatibilityCallbackCollection();
			callbacks.AddCompatibilityConfigureCallback(new NoteDocument("removed"), (items, node) => { });

			Assert.Null(Record.Exception(() => callbacks.Clone(new NoteDocument("clone"))));
		}
	}
}
