/*
 * Checks that a SupportedFileExtension built anew with the same description and extension finds
 * the stored one in a HashSet.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// <see cref="SupportedFileExtension"/> as a key of hashed collections.
	/// </summary>
	public class SupportedFileExtensionHashTests
	{
		[Fact]
		public void AnEqualFileExtensionIsFoundInAHashSet()
		{
			var extensions = new HashSet<SupportedFileExtension> { new SupportedFileExtension("Access database", "mdb") };

			// A separate instance, so it is found only if its hash code and Equals agree with the
			// stored one.
			Assert.True(extensions.Contains(new SupportedFileExtension("Access database", "mdb")));
		}
	}
}
