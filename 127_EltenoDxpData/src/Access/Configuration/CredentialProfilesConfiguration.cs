/*
 * Registers data adapter credentials profiles with CredentialsService, from configuration entries
 * or from a directory of XML files, and writes credentials back out as a profile entry. The list
 * overload builds each entry's whitelist, skips entries without a profile name, and registers only
 * entries whose credentials parse. The directory overload deserializes one entry per file and then
 * passes the collected list to the list overload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.Access.Configuration
{
	internal static class CredentialProfilesConfiguration
	{
		/// <summary>
		/// Profile attribute value written by GenerateCredentialsProfileXml.
		/// </summary>
		public const string ExportName = "Profile name";

		public static void RegisterProfiles(CredentialsService credentialsService, IReadOnlyList<DataAdapterCredentialsElement> adapterCredentials)
		{
			Log.DebugFormat(CultureInfo.InvariantCulture, "Found '{0}' data adapter credentials entries.", adapterCredentials.Count);
			foreach (var entry in adapterCredentials)
			{
				var entryWhitelist = new List<AdapterCredentialsWhitelist.Entry>();
				if (entry.Whitelist != null)
				{
					foreach (var wentry in entry.Whitelist.Entries)
					{
						// A whitelist entry whose constructor throws ArgumentException for its
						// regular expression is dropped with a warning; the other entries are
						// still used.
						try
						{
							var whitelistEntry = new AdapterCredentialsWhitelist.Entry(wentry.TypeId, wentry.ServerRegex);
							entryWhitelist.Add(whitelistEntry);
						}
						catch (ArgumentException ex)
						{
							Log.WarnFormat("Invalid regular expression used in whitelist: '{0}'.", wentry.ServerRegex);
						}
					}
				}
				var whitelist = new AdapterCredentialsWhitelist(entryWhitelist);

				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat("Registering data adapter credentials profile '{0}'. Whitelist: {1}.", entry.Profile, String.Join(", ", entryWhitelist));
				}

				// This check comes after the whitelist is built and logged, so a nameless entry
				// still appears in the debug log.
				if (string.IsNullOrEmpty(entry.Profile))
				{
					Log.Warn("Profile name is empty.");
					continue;
				}

				if (TryParseCredentials(entry, whitelist, out var credentials))
				{
					credentialsService.SetCredentials(new AdapterCredentialsProfileName(entry.Profile), credentials);
				}
			}
		}

		static bool TryParseCredentials(DataAdapterCredentialsElement entry, AdapterCredentialsWhitelist whitelist, out AdapterProfileCredentials credentials)
		{
			var token = entry.Token;
			// A token takes precedence: when one is present, username and password are ignored,
			// and a token that fails to parse rejects the entry instead of falling back to them.
			if (!string.IsNullOrEmpty(token))
			{
				if (AdapterToken.TryParseProfile(entry.Profile, token, out var t))
				{
					credentials = new AdapterProfileCredentials(whitelist, t);
					return true;
				}

				Log.WarnFormat("Could not parse credentials profile '{0}'.", entry.Profile);
				credentials = null;
				return false;
			}

			// Only the password is required for basic credentials; a missing username becomes an
			// empty string.
			if (string.IsNullOrEmpty(entry.Password))
			{
				Log.WarnFormat("No password specified for credentials profile '{0}'.", entry.Profile);
				credentials = null;
				return false;
			}

			var basicCredentials = new BasicAdapterCredentials(entry.Username ?? string.Empty, entry.Password);
			credentials = new AdapterProfileCredentials(entry.Profile, whitelist, basicCredentials);
			return true;
		}

		public static void RegisterProfiles(CredentialsService credentialsService, string directory)
		{
			var dirInfo = new DirectoryInfo(directory);
			if (!dirInfo.Exists)
			{
				Log.InfoFormat("No such directory: '{0}'.", directory);
				return;
			}

			var serializer = new XmlSerializer(typeof(DataAdapterCredentialsElement));
			var entries = new List<DataAdapterCredentialsElement>();

			foreach (var file in dirInfo.EnumerateFiles())
			{
				try
				{
					using (var inputStream = file.OpenRead())
					using (var xmlReader = System.Xml.XmlReader.Create(inputStream))
					{
						var entry = (DataAdapterCredentialsElement)serializer.Deserialize(xmlReader);
						// Files without a profile attribute are named after the file; for example,
						// "prod.xml" gives the profile "prod.xml", since FileInfo.Name keeps the
						// extension.
						if (entry.Profile == null)
						{
							entry.Profile = file.Name;
						}

						Log.DebugFormat("Found profile '{0}' in directory '{1}'.", entry.Profile, directory);
						entries.Add(entry);
					}
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
				{
					Log.Error("Failed to load profile from file '" + file.FullName + "'.", ex);
				}
			}

			RegisterProfiles(credentialsService, entries);
		}

		public static string GenerateCredentialsProfileXml(AdapterCredentials credentials)
		{
			var builder = new System.Text.StringBuilder();
			using (var xmlWriter = System.Xml.XmlWriter.Create(builder, new System.Xml.XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
			{
				xmlWriter.WriteStartElement("entry");
				xmlWriter.WriteAttributeString("profile", ExportName);
				// Handle runs one of the two callbacks: the first writes username and password
				// elements, the second writes a token element holding the profile JSON.
				credentials.Handle(
					x =>
					{
						xmlWriter.WriteElementString("username", x.Username);
						xmlWriter.WriteElementString("password", x.Password);
					},
					x =>
					{
						xmlWriter.WriteElementString("token", x.ToProfileJson());
					});

				xmlWriter.WriteEndElement();
			}

			return builder.ToString();
		}

		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CredentialProfilesConfiguration));
	}
}
