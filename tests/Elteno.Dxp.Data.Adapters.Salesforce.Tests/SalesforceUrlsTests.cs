using System;
using Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Tests
{
    public class SalesforceUrlsTests
    {
        /// <summary>
        /// After sign-in the adapter reaches the REST API of the signed-in instance: the object
        /// list, and queries whose SOQL text goes URL-encoded into the q parameter.
        /// </summary>
        [Fact]
        public void SessionUrlsPointAtTheInstanceRestApi()
        {
            var urls = new SalesforceUrls("https://eu12.my.example.com/services/Soap/u/54.0/00D", "session-1", "ana", "Ana B");

            Assert.Equal("https://eu12.my.example.com", urls.InstanceName);
            Assert.Equal("https://eu12.my.example.com/services/data/v" + SalesforceUrls.ApiVersion + "/sobjects/", urls.Tables());
            Assert.Equal(
                "https://eu12.my.example.com/services/data/v" + SalesforceUrls.ApiVersion + "/query/?q=SELECT+Id+FROM+Account+WHERE+Name+%3D+%27a%26b%27",
                urls.TableQuery("SELECT Id FROM Account WHERE Name = 'a&b'"));
            Assert.Equal("https://eu12.my.example.com/servlet/servlet.ReportList?sessionId=session-1", urls.Reports());
        }

        /// <summary>
        /// The user locale defaults to en-US and takes the dash form; a session needs a server and
        /// a session id.
        /// </summary>
        [Fact]
        public void LocaleDefaultsAndSessionIsRequired()
        {
            Assert.Equal("en-US", new SalesforceUrls("https://a.example.com", "s", "u", "f").UserLocale);
            Assert.Equal("de-DE", new SalesforceUrls("https://a.example.com", "s", "u", "f", "de_DE").UserLocale);
            Assert.ThrowsAny<ArgumentException>(() => new SalesforceUrls("https://a.example.com", "", "u", "f"));
            Assert.ThrowsAny<ArgumentException>(() => new SalesforceUrls(null, "s", "u", "f"));
        }
    }
}
