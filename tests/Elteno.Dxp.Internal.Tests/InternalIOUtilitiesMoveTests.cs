/*
 * Checks that InternalIOUtilities.Move, asked to move a file that does not exist onto an existing
 * one, throws an IOException and leaves the destination's contents as they were. Each run uses its
 * own random temporary folder, which is deleted with everything in it afterwards.
 */
using System.IO;
using Elteno.Dxp.Internal.Utilities;
using Xunit;

namespace Elteno.Dxp.Internal.Tests
{
	public class InternalIOUtilitiesMoveTests
	{
		[Fact]
		public void AFailedMoveKeepsTheExistingDestination()
		{
			var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			try
			{
				var destination = Path.Combine(folder, "settings.xml");
				File.WriteAllText(destination, "saved");

				Assert.ThrowsAny<IOException>(() => InternalIOUtilities.Move(Path.Combine(folder, "missing.xml"), destination));

				Assert.Equal("saved", File.ReadAllText(destination));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
