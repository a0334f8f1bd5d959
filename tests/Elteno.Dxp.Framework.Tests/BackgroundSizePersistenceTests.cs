using System.IO;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// A background size with one side left "auto", written and read back by the document format.
	/// </summary>
	public class BackgroundSizePersistenceTests
	{
		[Fact]
		public void ASizeWithAnAutoWidthIsReadBack()
		{
			var size = new BackgroundSize(BackgroundSizeType.WidthAndHeightSpecified, null, 100);
			var formatter = new NotBinaryFormatter();
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, size);
				stream.Position = 0;

				var loaded = (BackgroundSize)formatter.Deserialize(stream);

				Assert.Equal(size, loaded);
				Assert.Null(loaded.Width);
			}
		}
	}
}
