/*
 * Drives generated SOAP clients against a SoapServer that answers one request with a canned body.
 * Each test checks the XML the client sent and the values it read from the reply. One test turns a
 * SOAP fault into a UserDirectoryServiceException. The last test calls the preference repair
 * routine directly, without any server.
 */
using System;
using System.ServiceModel;
using Elteno.Dxp.Services.Preferences;
using Elteno.Dxp.Services.UserDirectory;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Xunit;

namespace Elteno.Dxp.Services.Tests
{
	public class SoapClientTests
	{
		/// <summary>
		/// Namespaces of the user directory and library messages, used to build the canned replies
		/// and to find the request's root element.
		/// </summary>
		private const string UserDir = "http://elteno.tibco.com/ws/2008/10/userdir.xsd";
		private const string Library = "http://elteno.tibco.com/ws/2008/12/library.xsd";

		/// <summary>
		/// Builds a client of any generated type on a basic HTTP binding aimed at the server's
		/// address plus "Service"; the ten-second send and receive timeouts keep a stalled server
		/// from holding up the test for long.
		/// </summary>
		private static T Client<T>(Func<BasicHttpBinding, EndpointAddress, T> create, SoapServer server)
		{
			var binding = new BasicHttpBinding { SendTimeout = TimeSpan.FromSeconds(10), ReceiveTimeout = TimeSpan.FromSeconds(10) };
			return create(binding, new EndpointAddress(server.Address + "Service"));
		}

		[Fact]
		public void SearchUsers_SendsTheExpressionAndReadsTheSearchHandle()
		{
			using (var server = new SoapServer(
				$"<searchUsersResponse xmlns=\"{UserDir}\"><return xmlns=\"\"><id>s-17</id><size>42</size></return></searchUsersResponse>"))
			{
				var client = Client((b, a) => new UserDirectoryServiceClient(b, a), server);
				SearchResult result = client.searchUsers("ad.*");
				// Waiting lets the server task finish storing RequestBody before it is read.
				server.WaitForRequest();

				Assert.Contains($"<searchUsers xmlns=\"{UserDir}\">", server.RequestBody);
				// The argument element carries an empty namespace, as the return element in the
				// reply does.
				Assert.Contains("<regularExpression xmlns=\"\">ad.*</regularExpression>", server.RequestBody);
				Assert.Equal("s-17", result.id);
				Assert.Equal(42, result.size);
			}
		}

		[Fact]
		public void SaveItem_SendsTheItemAndReadsTheSavedItem()
		{
			using (var server = new SoapServer(
				$"<saveItemResponse xmlns=\"{Library}\"><return xmlns=\"\"><id>0f8fad5b-d9cb-469f-a165-70867728950e</id><title>Sales</title>" +
				"<type><id>t1</id><label>dxp</label><container>false</container></type><size>1024</size><hidden>false</hidden></return></saveItemResponse>"))
			{
				var client = Client((b, a) => new LibraryServiceClient(b, a), server);
				LibraryItem saved = client.saveItem(new LibraryItem { title = "Sales", parentId = "p-1" }, "att-9", new Fields[0]);
				server.WaitForRequest();

				Assert.Contains("<title>Sales</title>", server.RequestBody);
				Assert.Contains("<parentId>p-1</parentId>", server.RequestBody);
				Assert.Contains("<attachmentID xmlns=\"\">att-9</attachmentID>", server.RequestBody);
				Assert.Equal("Sales", saved.title);
				Assert.Equal("dxp", saved.type.label);
				Assert.Equal(1024L, saved.size);
			}
		}

		[Fact]
		public void ServerFault_BecomesAServiceExceptionWithTheServerCode()
		{
			using (var server = new SoapServer(
				"<s:Fault xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><faultcode>s:Server</faultcode><faultstring>no such principal</faultstring>" +
				"</s:Fault>",
				500))
			{
				var client = Client((b, a) => new UserDirectoryServiceClient(b, a), server);
				// Record.Exception captures whatever the call throws, so it can be handed to
				// CreateCustomException.
				Exception raised = Record.Exception(() => client.getUser("nobody"));
				server.WaitForRequest();

				// Mono's WCF client reads no typed fault detail, so the fault carries only its code.
				var wrapped = Assert.IsType<UserDirectoryServiceException>(UserDirectoryServiceException.CreateCustomException(raised));
				Assert.Equal("Server", wrapped.FaultCode);
				Assert.Equal("no such principal", wrapped.Message);

				// An exception that is no SOAP fault is passed on as it is.
				var other = new InvalidOperationException("local");
				Assert.Same(other, UserDirectoryServiceException.CreateCustomException(other));
			}
		}

		[Fact]
		public void ReceivedPreferences_RepairOnlyTheKnownNamesOfTheStatisticsCategory()
		{
			var preferences = new[]
			{
				new Preference { key = new PreferenceKey { categoryName = "Elteno Statistics Services", name = "MATLABR URL" } },
				new Preference { key = new PreferenceKey { categoryName = "Elteno Statistics Services", name = "SASR Software URL" } },
				new Preference { key = new PreferenceKey { categoryName = "Other", name = "MATLABR URL" } },
			};

			// Only names in the statistics category change: the trailing R of the two known names
			// becomes the registered sign, the same name in another category is kept, and a null
			// array is accepted.
			Preferences.PreferenceService.FixPreferencesFromJa16SjistildeCharacterSet(preferences);
			Preferences.PreferenceService.FixPreferencesFromJa16SjistildeCharacterSet(null);

			Assert.Equal("MATLAB® URL", preferences[0].key.name);
			Assert.Equal("SAS® Software URL", preferences[1].key.name);
			Assert.Equal("MATLABR URL", preferences[2].key.name);
		}
	}
}
