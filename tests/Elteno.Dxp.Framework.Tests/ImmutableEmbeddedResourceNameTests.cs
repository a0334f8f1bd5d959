using System.IO;
using Elteno.Dxp.Framework.Persistence;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// An immutable embedded resource saved to its archive and read back, as bookmarks store them.
	/// </summary>
	public class ImmutableEmbeddedResourceNameTests
	{
		[Fact]
		public void ANameWithAnEscapeSequenceIsReadBackUnchanged()
		{
			const string name = "Sales_x0020_2024.png";
			var resource = new ImmutableEmbeddedResource(name, new MemoryStream(new byte[] { 1, 2, 3 }));
			var saved = new MemoryStream();
			resource.Save(saved);

			var read = ImmutableEmbeddedResource.Read(new MemoryStream(saved.ToArray()));

			Assert.Equal(name, read.Name);
		}
	}
}
