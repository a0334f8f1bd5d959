using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Tests
{
	/// <summary>
	/// A query result in .NET transport holds the data table that the client process writes and
	/// nothing else: an object of any other type in it is refused before it is built.
	/// </summary>
	public class QueryResultTypesTests
	{
		/// <summary>A serializable class that notes when it is built from a stream.</summary>
		[Serializable]
		public sealed class Note : ISerializable
		{
			public static bool Built;

			public Note()
			{
			}

			private Note(SerializationInfo info, StreamingContext context)
			{
				Built = true;
			}

			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}
		}

		[Fact]
		public void AnObjectOtherThanATableIsRefusedUnbuilt()
		{
			var stream = new MemoryStream();
			stream.WriteByte(ExecuteMdxQueryResponse.DotNetTranportType);
			new BinaryFormatter().Serialize(stream, new Note());
			stream.Position = 0;
			Note.Built = false;

			Assert.Throws<SerializationException>(() => new ExecuteMdxQueryResponse(new BinaryReader(stream)));
			Assert.False(Note.Built);
		}
	}
}
