using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Internals.GeometryData;
using Elteno.Dxp.Data.Adapters.Internals.Rest;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Internals.Tests
{
    /// <summary>
    /// Text the adapters receive or send: well-known text of curved geometries, and the GET address
    /// of a web service built from its query parameters.
    /// </summary>
    public class WktCurveAndRestUrlTests
    {
        [Fact]
        public void CircularStringOfPlainCoordinatesParses()
        {
            Assert.True(WktParser.TryReadWkt("CIRCULARSTRING(1 0, 0 1, -1 0)", out var circle));
            Assert.Equal(GeometryType.CircularString, circle.Value.GeometryType);

            Assert.True(WktParser.TryReadWkt("COMPOUNDCURVE(CIRCULARSTRING(1 0, 0 1, -1 0), LINESTRING(-1 0, -2 0))", out var compound));
            Assert.Equal(GeometryType.CompoundCurve, compound.Value.GeometryType);
        }

        [Fact]
        public void GetUrlEscapesParameterValues()
        {
            var service = new WebServiceSpecification("cases", new Uri("https://example.test/cases"), null,
                new Dictionary<string, string> { ["$filter"] = "name eq 'A&B' AND size eq 1+2" });

            Assert.Equal("https://example.test/cases?$filter=name%20eq%20%27A%26B%27%20AND%20size%20eq%201%2B2", service.BuildGetUrl());
        }
    }
}
