using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.LiveApps.Tests
{
    public class LiveAppsAdapterTests
    {
        /// <summary>
        /// The case types of an application become a tree schema: the case type is the root
        /// table, an array attribute is a table of its own, and a structured attribute is read
        /// from the case type that it names by id.
        /// </summary>
        [Fact]
        public void CaseSchemaOfAnApplicationGivesItsTables()
        {
            const string json = @"[
                { ""id"": 1, ""isCase"": true, ""applicationId"": ""4711"", ""name"": ""Claim"", ""label"": ""Insurance claim"",
                  ""attributes"": [
                    { ""name"": ""amount"", ""label"": ""Amount"", ""type"": ""Number"" },
                    { ""name"": ""tags"", ""label"": ""Tags"", ""type"": ""Text"", ""isArray"": true },
                    { ""name"": ""address"", ""label"": ""Address"", ""type"": 2, ""isStructuredType"": true } ] },
                { ""id"": 2, ""name"": ""Address"", ""label"": ""Address"",
                  ""attributes"": [ { ""name"": ""city"", ""label"": ""City"", ""type"": ""Text"" } ] } ]";

            // The tree schema type is internal to the adapters' base, so it is read by reflection.
            object schema = typeof(LiveAppsParser).GetMethod("ParseCaseSchema").Invoke(null, new object[] { json });

            Assert.Equal("Insurance claim", schema.GetType().GetProperty("Name").GetValue(schema));
            Assert.Equal("4711", schema.GetType().GetProperty("Identifier").GetValue(schema));
            var tables = (List<TableIdentifier>)schema.GetType().GetMethod("GetTables").Invoke(schema, new object[] { true });
            Assert.Equal(2, tables.Count);
        }

        [Fact]
        public void AttributeTypesMapToValueTypesAndUnknownTypesAreText()
        {
            Assert.Equal(DataValueType.String, LiveAppsParser.AttributeTypeToDataValueType("Text"));
            Assert.Equal(DataValueType.Double, LiveAppsParser.AttributeTypeToDataValueType("Number"));
            Assert.Equal(DataValueType.Date, LiveAppsParser.AttributeTypeToDataValueType("Date"));
            Assert.Equal(DataValueType.Time, LiveAppsParser.AttributeTypeToDataValueType("Time"));
            Assert.Equal(DataValueType.String, LiveAppsParser.AttributeTypeToDataValueType("Something"));
        }

        /// <summary>
        /// The host is the default one unless the region names the European or Australian data
        /// centre; the match is ordinal.
        /// </summary>
        [Fact]
        public void RegionPicksTheHostPrefix()
        {
            string host = Properties.Settings.Default.BaseUrl;
            Assert.Equal("https://" + host, LiveAppsAdapter.GetBaseUrl("liveapps"));
            Assert.Equal("https://eu." + host, LiveAppsAdapter.GetBaseUrl("eu"));
            Assert.Equal("https://au." + host, LiveAppsAdapter.GetBaseUrl("au"));
            Assert.Equal("https://" + host, LiveAppsAdapter.GetBaseUrl("EU"));
        }

        [Fact]
        public void CredentialsWrapperKeepsPasswordAndAccountThroughJson()
        {
            string json = new LiveAppsCredentialsWrapper("s3cret", "acc-1").ToJson();

            LiveAppsCredentialsWrapper read = LiveAppsCredentialsWrapper.Deserialize(json);

            Assert.Equal("s3cret", read.Password);
            Assert.Equal("acc-1", read.AccountId);
        }
    }
}
