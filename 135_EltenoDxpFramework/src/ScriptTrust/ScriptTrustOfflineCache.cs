/*
 * Keeps trusted script entries grouped by server URI in TrustedAnalysisScripts2.xml under the
 * local application settings directory; each entry is a pair of script type and hash. ReadFromFile
 * loads the file into that map, or starts empty. InitializeTrustService registers every pair with
 * a ScriptTrustService. Update adds or removes pairs for one server, and WriteToFile saves the
 * whole map. Reading never yields null: a missing or unreadable file gives an empty cache that can
 * still be updated and written.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Elteno.Dxp.Framework.ScriptTrust
{
	internal sealed class ScriptTrustOfflineCache
	{
		//Cannot use ImmutableDictionary because it lacks indexed getter
		readonly Dictionary<string, Set<KeyValuePair<ScriptTrustService.ScriptType, string>>> trustedScripts; // Server Uri -> List of TrustedScript

		/// <summary>
		/// Both constructors are private, so instances come only from ReadFromFile.
		/// </summary>
		ScriptTrustOfflineCache(Dictionary<string, Set<KeyValuePair<ScriptTrustService.ScriptType, string>>> trustedScripts)
		{
			this.trustedScripts = trustedScripts;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		ScriptTrustOfflineCache() : this(new Dictionary<string, Set<KeyValuePair<ScriptTrustService.ScriptType, string>>>())
		{
		}

		/// <summary>
		/// Read local script trust from file.
		/// If no trust is found, an empty ScriptTrustOfflineCache() will be returned.
		/// </summary>
		public static ScriptTrustOfflineCache ReadFromFile()
		{
			var filePath = GetFilePath();
			// A missing file gives an empty cache instead of null, so callers can call Update and
			// WriteToFile on it directly.
			if (!File.Exists(filePath))
				return new ScriptTrustOfflineCache();
			try
			{
				var trustedScripts = new Dictionary<string, Set<KeyValuePair<ScriptTrustService.ScriptType, string>>>();
				using (Stream stream = File.OpenRead(filePath))
				{
					var document = SafeXmlHelper.LoadXmlDocument(stream);
					// Expects Servers/Server/TrustedScripts/TrustedScript nesting; a Server
					// element without a ServerUri attribute is keyed by the empty string.
					foreach (XmlElement server in document.SelectElements("Servers/Server"))
					{
						var serverUri = server.ReadAttribute("ServerUri", string.Empty);
						var trustedScriptsOnServer = new Set<KeyValuePair<ScriptTrustService.ScriptType, string>>();
						foreach (XmlElement trustedScript in server.SelectElements("TrustedScripts/TrustedScript"))
						{
							var hash = trustedScript.ReadAttribute("Hash", string.Empty);
							var scriptTypeString = trustedScript.ReadAttribute("ScriptType", string.Empty);
							// An empty or absent ScriptType attribute maps to OldScripts, so
							// entries written without a type still load; any other string goes
							// through ScriptTrustService.GetType.
							var scriptType = string.IsNullOrEmpty(scriptTypeString) ? ScriptTrustService.ScriptType.OldScripts : ScriptTrustService.GetType(scriptTypeString);

							// The pair of type and hash identifies an entry, not the hash alone.
							trustedScriptsOnServer.Add(new KeyValuePair<ScriptTrustService.ScriptType, string>(scriptType, hash));
						}
						// Add requires each ServerUri to appear only once in the file; a second
						// Server with the same URI throws ArgumentException, which is not among
						// the exceptions caught below.
						trustedScripts.Add(serverUri, trustedScriptsOnServer);
					}
				}
				return new ScriptTrustOfflineCache(trustedScripts);
			}
			catch (IOException e)
			{
				ScriptTrustService.Log.Error($"Failed to read trusted scripts cache '{filePath}'.", e);
			}
			catch (UnauthorizedAccessException e)
			{
				ScriptTrustService.Log.Error($"Failed to read trusted scripts cache '{filePath}'.", e);
			}
			catch (XmlException e)
			{
				ScriptTrustService.Log.Error($"XML exception when reading trusted scripts cache '{filePath}'.", e);
			}
			// After any logged read failure the method returns a new empty cache, so entries
			// parsed before the failure are dropped.
			return new ScriptTrustOfflineCache();
		}

		public void InitializeTrustService(ScriptTrustService scriptTrustService)
		{
			foreach (var serverTrust in trustedScripts)
			{
				foreach (var script in serverTrust.Value)
				{
					// Pairs from all servers are registered together; the server URI plays no part
					// here.
					scriptTrustService.AddTrustedScriptFromOfflineCache(script.Key, script.Value);
				}
			}
		}

		public void Update(string currentServer, Dictionary<KeyValuePair<ScriptTrustService.ScriptType, string>, bool> scriptTrust)
		{
			// Creates the set for a server the first time its URI is seen.
			if (!trustedScripts.TryGetValue(currentServer, out Set<KeyValuePair<ScriptTrustService.ScriptType, string>> trustedScriptsOnServer))
			{
				trustedScriptsOnServer = new Set<KeyValuePair<ScriptTrustService.ScriptType, string>>();
				trustedScripts.Add(currentServer, trustedScriptsOnServer);
			}

			// A true value adds the pair and false removes it, while pairs missing from
			// scriptTrust are left as they are; for example, {(OldScripts,"a"): true,
			// (OldScripts,"b"): false} adds "a" and drops "b" for this server only.
			foreach (KeyValuePair<KeyValuePair<ScriptTrustService.ScriptType, string>, bool> kv in scriptTrust)
			{
				if (kv.Value)
				{
					trustedScriptsOnServer.Add(kv.Key);
				}
				else
				{
					trustedScriptsOnServer.Remove(kv.Key);
				}
			}
		}

		public void WriteToFile()
		{
			var filePath = GetFilePath();
			try
			{
				var parentDir = Path.GetDirectoryName(filePath);
				if (!string.IsNullOrEmpty(parentDir) && !Directory.Exists(parentDir))
				{
					Directory.CreateDirectory(parentDir);
				}

				// FileMode.Create replaces the file, so it ends up holding exactly the current
				// map.
				using (Stream fs = new FileStream(filePath, FileMode.Create))
				{
					var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true };
					using (var writer = XmlWriter.Create(fs, settings))
					{
						writer.WriteStartDocument();
						writer.WriteStartElement("Servers");
						foreach (KeyValuePair<string, Set<KeyValuePair<ScriptTrustService.ScriptType, string>>> server in trustedScripts)
						{
							writer.WriteStartElement("Server");
							writer.WriteAttributeString("ServerUri", server.Key);
							writer.WriteStartElement("TrustedScripts");
							foreach (KeyValuePair<ScriptTrustService.ScriptType, string> script in server.Value)
							{
								writer.WriteStartElement("TrustedScript");
								writer.WriteAttributeString("Hash", script.Value);
								// ScriptType is written with the enum's ToString, and ReadFromFile
								// passes that string to GetType on load.
								writer.WriteAttributeString("ScriptType", script.Key.ToString());
								writer.WriteEndElement();
							}
							// Closes TrustedScripts first and then Server, mirroring the two start
							// calls above.
							writer.WriteEndElement();
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
						writer.WriteEndDocument();
						writer.Flush();
					}
				}
			}
			catch (IOException e)
			{
				// Write failures are only logged; the cache in memory stays as it was.
				ScriptTrustService.Log.Error($"Failed to write trusted scripts cache '{filePath}'.", e);
			}
			catch (UnauthorizedAccessException e)
			{
				ScriptTrustService.Log.Error($"Failed to write trusted scripts cache '{filePath}'.", e);
			}
		}

		[DoNotUseOutsideAssembly]
		internal static string GetFilePath()
		{
			// Uses a different file name from the legacy cache, so the two files can exist side by
			// side in the same directory.
			return Path.Combine(ProductConstants.GetLocalApplicationSettingsDirectory(), "TrustedAnalysisScripts2.xml");
		}
	}
}
