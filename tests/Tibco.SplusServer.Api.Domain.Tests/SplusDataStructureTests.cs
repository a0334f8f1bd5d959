/*
 * Tests that a data frame reports its dimensions as rows then columns, and that vector doubles
 * come back unchanged while the thread culture uses a comma decimal separator.
 */
using System.Globalization;
using System.Threading;
using Tibco.SplusServer.Api.Domain;
using Xunit;

namespace Tibco.SplusServer.Api.Domain.Tests
{
    public class SplusDataStructureTests
    {
        [Fact]
        public void DataFrameDimHoldsRowsThenColumns()
        {
            // Two named columns of four values each should give a Dim of {4, 2}.
            var frame = new DataFrame(null, new[] { "a", "b" }, new[] { 1, 2, 3, 4 }, new[] { 5, 6, 7, 8 });

            Assert.Equal(new[] { 4, 2 }, frame.Dim.IntegerItems);
        }

        [Fact]
        public void NumbersReadBackTheSameUnderACommaDecimalCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // German formatting writes 1.5 as "1,5".
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var vector = new Vector(1.5, 2.25);

                Assert.Equal(new double?[] { 1.5, 2.25 }, (double?[])vector.ItemConverter.ToArray);
            }
            finally
            {
                // Restores the saved culture so later tests on this thread are unaffected.
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}
