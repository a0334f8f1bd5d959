using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Elteno.Dxp.Data.Access.Adapters;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// A data adapter error as it arrives after crossing a serialization boundary.
	/// </summary>
	public class DataAdapterExceptionTests
	{
		/// <summary>
		/// An exception read back from its serialized form still describes its error.
		/// </summary>
		[Fact]
		public void DeserializedExceptionStillDescribesItsError()
		{
			var formatter = new BinaryFormatter();
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, new DataAdapterException("The server refused the query."));
				stream.Position = 0;

				var copy = (DataAdapterException)formatter.Deserialize(stream);

				Assert.Contains("The server refused the query.", copy.ToString());
			}
		}
	}
}
