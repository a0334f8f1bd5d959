/*
 * Checks that each transfer request reads back unchanged after being written to a byte stream. A
 * request is written through its Write method. The command byte is read off first, and the rest is
 * passed to the request's reading constructor. Each test ends by checking that the whole stream
 * was consumed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Tests
{
	/// <summary>
	/// Requests as the Essbase adapter writes them and its client process reads them.
	/// </summary>
	public class TransferTests
	{
		/// <summary>
		/// Writes into a memory stream, flushes the writer's buffer and rewinds to position 0 so
		/// the reader starts at the first byte. The writer is not disposed, because disposing it
		/// would also close the stream the reader needs.
		/// </summary>
		private static BinaryReader Sent(Action<BinaryWriter> write)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			write(writer);
			writer.Flush();
			stream.Position = 0;
			return new BinaryReader(stream);
		}

		[Fact]
		public void OpenConnectionRequestCarriesServerCredentialsAndCube()
		{
			var request = new OpenConnectionRequest("127.0.0.1", new AuthenticationSettings(true, "admin", null), "Sample", "Basic", 30000);

			var reader = Sent(request.Write);

			// Write puts the command byte first. The reading constructor expects that byte to have
			// been consumed already, which is why it is read here.
			Assert.Equal(OpenConnectionRequest.CommandByte, reader.ReadByte());
			var received = new OpenConnectionRequest(reader);
			Assert.Equal("127.0.0.1", received.ServerAddress);
			Assert.True(received.AuthenticationSettings.UseDatabaseCredentials);
			Assert.Equal("admin", received.AuthenticationSettings.UserId);
			// The null password given at construction comes back as an empty string after the
			// round trip.
			Assert.Equal(string.Empty, received.AuthenticationSettings.Password);
			Assert.Equal("Sample", received.ActiveApplication);
			Assert.Equal("Basic", received.ActiveCube);
			Assert.Equal(30000, received.OperationTimeout);
			// Position equal to Length shows the reading constructor used every byte that Write
			// produced, with nothing left over.
			Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
		}

		[Fact]
		public void ConfigureLoggingRequestKeepsEveryLoggerLevel()
		{
			var levels = new Dictionary<string, LogLevelEnum> { { "Essbase.Api", LogLevelEnum.Warning }, { "Essbase.Mdx", LogLevelEnum.Trace } };
			var request = new ConfigureLoggingRequest(LogLevelEnum.Error, levels, 1000);

			var reader = Sent(request.Write);

			Assert.Equal(ConfigureLoggingRequest.CommandByte, reader.ReadByte());
			var received = new ConfigureLoggingRequest(reader);
			Assert.Equal(1000, received.OperationTimeout);
			Assert.Equal(LogLevelEnum.Error, received.DefaultLogLevel);
			// The dictionary is compared as a whole, so both logger names and their levels must
			// survive the round trip.
			Assert.Equal(levels, received.LogLevelConfiguration);
			Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
		}
	}
}
