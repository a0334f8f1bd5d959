/*
 * Checks that a Timestamp built from a negative TimeSpan is still an interval after a
 * BinaryFormatter round trip, and that it keeps its sign in both milliseconds and seconds.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using DraraNor.SB;
using Xunit;

namespace DraraNor.SB.Tests
{
    /// <summary>
    /// A negative interval keeps its sign through .NET serialization and in its seconds.
    /// </summary>
    public class TimestampNegativeIntervalTests
    {
        [Fact]
        public void NegativeIntervalRoundTripsThroughBinaryFormatterAndGivesNegativeSeconds()
        {
            Timestamp interval = new Timestamp(TimeSpan.FromMilliseconds(-1500));
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();

            formatter.Serialize(stream, interval);
            // The stream is rewound first, because Deserialize would otherwise start reading at
            // the end of what was just written.
            stream.Position = 0;
            var back = (Timestamp)formatter.Deserialize(stream);

            Assert.True(back.IsInterval());
            Assert.Equal(-1500, back.ToMsecs());
            // -1500 ms gives -1 second, so seconds are truncated toward zero rather than floored
            // to -2.
            Assert.Equal(-1, back.ToSecs());
        }
    }
}
