using System.Data;
using System.Runtime.Serialization;
using Composite.Data.Common;
using Composite.Data.CompositeClient;
using Xunit;

namespace Composite.Data.Tests
{
    /// <summary>
    /// A channel that answers getrows with a batch set by the test, without a server.
    /// </summary>
    internal sealed class BatchChannel : ClientChannelConnection
    {
        public Result Batch;

        private BatchChannel() : base(null) { }

        /// <summary>
        /// Made without running a constructor, so no socket is opened.
        /// </summary>
        public static BatchChannel Create()
        {
            var channel = (BatchChannel) FormatterServices.GetUninitializedObject(typeof(BatchChannel));
            channel.logger = LogManager.GetLogger(LoggerFields.OFF, "");
            return channel;
        }

        public override Result getrows(int timeout, string requestIdOfExec) { return Batch; }
    }

    /// <summary>
    /// Warnings carried by fetched batches, added to those the reader already holds.
    /// </summary>
    public class ReaderWarningTests
    {
        [Fact]
        public void BatchWarningsAreAppendedAfterTheWarningGivenAtConstruction()
        {
            var channel = BatchChannel.Create();
            var execResult = new Result("exec", null, channel);
            execResult.setResponse("exec", new string[0], null, new object[0][]);
            channel.Batch = new Result("getrows", "1", channel);
            channel.Batch.setResponse("rows", new[] { "lastpart", "warnings=1" }, null,
                new[] { new object[] { "data" }, new object[] { "second" } });

            var reader = new CompositeDataReader(null, null, CommandBehavior.Default, null, channel, 0, execResult, new SQLWarning("first"));

            Assert.True(reader.Read());
            Assert.False(reader.Read());
            Assert.Equal("first", reader.getWarnings().Message);
            Assert.Equal("second", reader.getWarnings().getNextWarning().Message);
        }
    }
}
