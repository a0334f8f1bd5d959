/*
 * Tests BinaryResultSerializer.Deserialize on replies built with the request serializer. It checks
 * that the reply is read back into its payload and a SplusDataResult parsed from the status XML.
 * It also checks how the warnings JSON decides the warning list, and that replies with a bad
 * prefix, the wrong number of parts or the parts out of order are refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Tibco.SplusServer.Api.Domain;
using Tibco.SplusServer.Api.Domain.Binary;
using Tibco.SplusServer.Api.Domain.Exceptions;
using Xunit;

namespace Tibco.SplusServer.Api.Domain.Tests
{
    public class BinaryResultTests
    {
        /// <summary>
        /// The expected values show how the attributes are read: error code 101 becomes a
        /// JobDoesNotExistException, and createdMillis 86400000, 24 hours after the Unix epoch,
        /// becomes 1970-01-02 UTC. The warnings are JSON with escaped quotes inside the strings.
        /// </summary>
        private const string StatusXml =
            "<SplusDataResult jobId=\"job-7\" errorCode=\"101\" createdMillis=\"86400000\">" +
            "<SplusError>no such job</SplusError>" +
            "<SplusWarnings>{\"count\": 2, \"warnings\": [\"first \\\"one\\\"\", \"second\"]}</SplusWarnings>" +
            "</SplusDataResult>";

        // A reply is laid out like a request without the result-type byte after the prefix, so
        // the request serializer builds the parts and that one byte is dropped.
        private static byte[] Reply(params BinaryArgument[] parts)
        {
            // Take(3) and Skip(4) keep bytes 0 to 2 and everything from byte 4 on, so only byte 3
            // is removed.
            byte[] request = BinaryRequestSerializer.Serialize(new BinaryDataRequest(SerializationType.SBDF, parts));
            return request.Take(3).Concat(request.Skip(4)).ToArray();
        }

        private static BinaryArgument StatusPart(string xml)
        {
            // The status part is named "SplusDataResult" and typed SPXML.
            return new BinaryArgument("SplusDataResult", Encoding.UTF8.GetBytes(xml), SerializationType.SPXML);
        }

        [Fact]
        public void ReplyIsReadBackIntoStatusAndPayload()
        {
            // 300 bytes, with the cast wrapping 256 to 299 round to 0 to 43.
            byte[] payload = Enumerable.Range(0, 300).Select(i => (byte) i).ToArray();
            BinaryDataResult result = BinaryResultSerializer.Deserialize(
                Reply(StatusPart(StatusXml), new BinaryArgument("SerializedResult", payload, SerializationType.DaldatroSerialize)));

            // The request was built with SBDF, but the result reports DaldatroSerialize, so the
            // type is taken from the payload part.
            Assert.Equal(SerializationType.DaldatroSerialize, result.SerializationType);
            Assert.Equal(payload, result.SerializedData);
            SplusDataResult status = result.SplusDataResult;
            Assert.Equal("job-7", status.JobId);
            Assert.True(status.HasError);
            Assert.True(status.HasException());
            Assert.IsType<JobDoesNotExistException>(status.GetException());
            Assert.Equal(new[] { "first \"one\"", "second" }, status.WarningList);
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), status.GetCreatedTime().ToUniversalTime());
        }

        [Fact]
        public void WarningCountDecidesTheShapeOfTheList()
        {
            var result = new SplusDataResult();
            // A count of 0 gives null, not an empty list; a count of 1 accepts a single string in
            // place of an array; text that is not JSON also gives null.
            result.Warnings = "{\"count\": 0, \"warnings\": []}";
            Assert.Null(result.WarningList);
            result.Warnings = "{\"count\": 1, \"warnings\": \"only\"}";
            Assert.Equal(new[] { "only" }, result.WarningList);
            result.Warnings = "not json";
            Assert.Null(result.WarningList);
        }

        [Fact]
        public void MalformedRepliesAreRefused()
        {
            byte[] good = Reply(StatusPart(StatusXml), new BinaryArgument("SerializedResult", new byte[1], SerializationType.SBDF));

            byte[] badPrefix = (byte[]) good.Clone();
            // Zeroing the first byte breaks the prefix.
            badPrefix[0] = 0;
            Assert.Throws<InvalidDataException>(() => BinaryResultSerializer.Deserialize(badPrefix));

            // A reply with a third part is refused, so exactly two parts are required.
            byte[] threeParts = Reply(StatusPart(StatusXml), new BinaryArgument("SerializedResult", new byte[1], SerializationType.SBDF),
                new BinaryArgument("Extra", new byte[1], SerializationType.SBDF));
            Assert.Throws<InvalidDataException>(() => BinaryResultSerializer.Deserialize(threeParts));

            // The payload comes before the status here, and that order is refused too.
            byte[] swapped = Reply(new BinaryArgument("SerializedResult", new byte[1], SerializationType.SBDF), StatusPart(StatusXml));
            Assert.Throws<InvalidDataException>(() => BinaryResultSerializer.Deserialize(swapped));
        }
    }
}
