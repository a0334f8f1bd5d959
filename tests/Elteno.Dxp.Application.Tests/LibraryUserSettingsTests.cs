/*
 * Checks the most recently used list in LibraryUserSettings. It holds at most ten items, newest
 * first, and moves an item that is added again to the front instead of listing it twice. Removing
 * an id it does not hold has no effect, and the list it hands out is a copy.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.UserSettings;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The library dialogs remember recently used items in <see cref="LibraryUserSettings"/>.
	/// </summary>
	public class LibraryUserSettingsTests
	{
		[Fact]
		public void MruList_KeepsTheTenNewestItemsNewestFirst()
		{
			var settings = new LibraryUserSettings();
			// Twelve fresh ids, two more than the list keeps.
			var ids = Enumerable.Range(0, 12).Select(i => Guid.NewGuid()).ToArray();
			foreach (var id in ids)
			{
				settings.MruListAddItem(id);
			}

			// The newest ten stay, in reverse order of adding, so the oldest two, ids[0] and
			// ids[1], are dropped.
			Assert.Equal(Enumerable.Reverse(ids).Take(10), settings.MruList);
		}

		[Fact]
		public void MruList_MovesAReusedItemToTheFrontAndForgetsRemovedOnes()
		{
			var settings = new LibraryUserSettings();
			Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();
			settings.MruListAddItem(a);
			settings.MruListAddItem(b);
			settings.MruListAddItem(c);
			settings.MruListAddItem(a);
			// a was added again last, so it moves ahead of c and b and appears only once.
			Assert.Equal(new[] { a, c, b }, settings.MruList);

			// The second id was never added, so only c is removed.
			settings.MruListRemoveItems(new[] { c, Guid.NewGuid() });
			Assert.Equal(new[] { a, b }, settings.MruList);

			// The list handed out is a copy.
			settings.MruList[0] = Guid.Empty;
			Assert.Equal(a, settings.MruList[0]);
		}
	}
}
