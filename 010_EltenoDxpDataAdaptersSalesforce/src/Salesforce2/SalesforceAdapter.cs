/*
 * Immutable Salesforce data adapter holding a sandbox flag and a sandbox URL, read from and
 * written to XML. It reports connection and display info from those values and opens a
 * SalesforceAdapterConnection per connect call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
	[ImmutableObject(true)]
	internal class SalesforceAdapter : DataAdapter
	{
		private const string UseSandboxUrlXmlLocalName = "UseSandboxUrl";
		private const string SandboxUrlXmlLocalName = "SandboxUrl";

		/// <summary>
		/// A new id is made per instance, so two adapters read from the same XML still pass
		/// different ids to their connections.
		/// </summary>
		private readonly Guid adapterIdentifier = Guid.NewGuid();
		private readonly bool useSandbox;
		private readonly string sandboxUrl;

		protected override DataAdapterCapabilities CapabilitiesCore { get; } = new SalesforceCapabilities();

		public SalesforceAdapter(bool useSandbox, string sandboxUrl)
		{
			this.useSandbox = useSandbox;
			this.sandboxUrl = sandboxUrl;
		}

		internal SalesforceAdapter(XmlElement adapterElement)
		{
			// A missing element defaults to "False"; text other than "True" or "False" (in any
			// case) makes bool.Parse throw FormatException.
			useSandbox = bool.Parse(adapterElement.ReadElementString(UseSandboxUrlXmlLocalName, bool.FalseString));
			sandboxUrl = adapterElement.ReadElementString(SandboxUrlXmlLocalName, string.Empty);
		}

		/// <summary>
		/// The sandbox counts as in use when the flag is set or the URL is non-empty, for example
		/// flag false with a URL of "x" gives true.
		/// </summary>
		internal bool UseSandbox => useSandbox || !string.IsNullOrEmpty(sandboxUrl);

		internal string SandboxUrl => sandboxUrl;

		protected override DataAdapterTypeIdentifier TypeIdentifierCore => SalesforceAdapterFactory.TypeIdSingleton;

		protected override DataSourceInfo? ConnectionInfoCore
		{
			get
			{
				if (UseSandbox)
				{
					// The Server entry may be empty when only the flag is set.
					return new DataSourceInfo(new Dictionary<string, string>
					{
						["Server"] = SandboxUrl
					});
				}

				return new DataSourceInfo();
			}
		}

		protected override AdapterDisplayInfo? AdapterDisplayInfoCore
		{
			get
			{
				var displayInfo = new List<LocalizedKeyValuePair>();
				if (UseSandbox)
				{
					// The indication line has an empty key, and the URL line follows it.
					displayInfo.Add(new LocalizedKeyValuePair(string.Empty, Properties.Resources.SandboxUrlIndication));
					displayInfo.Add(new LocalizedKeyValuePair(Properties.Resources.SandboxUrl, sandboxUrl));
				}	

				return new AdapterDisplayInfo(displayInfo);
			}
		}

		internal static DataAdapterMethodError TestCredentials(AdapterCredentialsValue credentials, bool useSandbox, out string sandboxUrl)
		{
			var error = SalesforceAdapterConnection.TestCredentials(credentials.Username, credentials.Password, useSandbox, out var urls);
			// The out URL is the InstanceName of the test result, or empty when the test returned
			// no URLs.
			sandboxUrl = urls != null ? urls.InstanceName : string.Empty;
			return error;
		}

		internal static DataAdapterMethodError TestCredentials(AdapterCredentialsValue credentials, bool useSandbox)
		{
			var error = SalesforceAdapterConnection.TestCredentials(credentials.Username, credentials.Password, useSandbox, out _);
			return error;
		}

		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			// The derived UseSandbox is passed on, not the raw flag.
			return new SalesforceAdapterConnection(UseSandbox, adapterIdentifier, executionContext, credentials);
		}

		protected override bool HasCustomCredentialsPromptModelCore()
		{
			return true;
		}

		protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
		{
			return new SalesforceCredentialsPromptModel(executionContext, this, options);
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			base.WriteToXmlCore(writer);
			// Both elements are written only when the sandbox is in use, either by the flag or by a
			// non-empty URL.
			if (UseSandbox)
			{
				// True is written even when only the URL made UseSandbox true, so reading the XML
				// back sets the flag as well.
				writer.WriteElementString(UseSandboxUrlXmlLocalName, bool.TrueString);
				writer.WriteElementString(SandboxUrlXmlLocalName, sandboxUrl);
			}
		}
	}
}
