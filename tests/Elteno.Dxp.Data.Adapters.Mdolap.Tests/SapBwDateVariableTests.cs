using System;
using System.Globalization;
using System.Threading;
using Elteno.Dxp.Data.Adapters.SapBw;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Tests
{
    /// <summary>
    /// The dates a user types for an SAP BW date variable ([0DATE]), which are parsed in one of
    /// the listed layouts whatever the user's culture.
    /// </summary>
    public class SapBwDateVariableTests
    {
        [Fact]
        public void DateCaptions_InDashAndSlashLayouts_AreReadUnderAnyCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(Conversions.TryConvertDate("2021-03-05", out DateTime iso, out _));
                Assert.Equal(new DateTime(2021, 3, 5), iso);

                Assert.True(Conversions.TryConvertDate("05/03/2021", out DateTime slashed, out _));
                Assert.Equal(new DateTime(2021, 3, 5), slashed);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
