/*
 * Defines the XML shapes for credentials profiles: a root that holds entries, and each entry with
 * an optional whitelist, a profile attribute, and clear-text or Base64 forms of username, password
 * and token. These are read through properties that prefer the Base64 form.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Configuration
{
	/// <summary>
	/// Used for configuring credentials profiles via the command line interface.
	/// </summary>
	[EltenoInternal]
	[XmlType("credentials")]
	public class DataAdapterCredentials
	{
		/// <summary>
		/// Gets or sets the profile entries. Intended for deserializing, don't use.
		/// </summary>
		[XmlElement("entry")]
		public DataAdapterCredentialsElement[] Entries { get; set; }
	}

	/// <summary>
	/// Used for configuring credentials profiles via the command line interface.
	/// </summary>
	[EltenoInternal]
	[XmlType("entry")]
	public class DataAdapterCredentialsElement
	{
		/// <summary>
		/// Each whitelist entry pairs a connector id with a server regular expression.
		/// </summary>
		[XmlElement("allowed-usages")]
		public DataAdapterCredentialsWhitelist Whitelist { get; set; }

		[XmlAttribute("profile")]
		public string Profile { get; set; }

		[XmlElement("username")]
		public string ClearTextUsername { get; set; }

		[XmlElement("base64-username")]
		public string Base64EncodedUsername { get; set; }

		[XmlElement("password")]
		public string ClearTextPassword { get; set; }

		[XmlElement("base64-password")]
		public string Base64EncodedPassword { get; set; }

		[XmlElement("token")]
		public string ClearTextToken { get; set; }

		[XmlElement("base64-token")]
		public string Base64EncodedToken { get; set; }

		public string Username => Base64Decode(Base64EncodedUsername, ClearTextUsername);

		public string Password => Base64Decode(Base64EncodedPassword, ClearTextPassword);

		public string Token => Base64Decode(Base64EncodedToken, ClearTextToken);

		/// <summary>
		/// A non-empty Base64 value wins and is decoded as UTF-8. Only an empty or missing one
		/// falls back to the clear text, so an entry with both uses the Base64 value. Invalid
		/// Base64 raises FormatException from the property getter.
		/// </summary>
		static string Base64Decode(string encoded, string clearTextFallback)=>
			!string.IsNullOrEmpty(encoded)
				? Encoding.UTF8.GetString(Convert.FromBase64String(encoded))
				: clearTextFallback;
	}

	[EltenoInternal]
	public class DataAdapterCredentialsWhitelist
	{
		[XmlElement("entry")]
		public DataAdapterCredentialsWhitelistElement[] Entries { get; set; }
	}

	[EltenoInternal]
	public class DataAdapterCredentialsWhitelistElement
	{
		[XmlAttribute("server-regex")]
		public string ServerRegex { get; set; }

		[XmlAttribute("connector-id")]
		public string TypeId { get; set; }
	}
}
