/*
 * Keeps a per-machine list of trusted script hashes, each with a last-use time, in an XML file
 * under the local application settings directory. ReadFromFile parses that file into a
 * hash-to-time map. InitializeTrustService hands each stored hash to a ScriptTrustService as an
 * OldScripts entry. WriteToFile writes the map back to the same path, replacing the file.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Framework.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Elteno.Dxp.Framework.ScriptTrust
{
	internal sealed class ScriptTrustLegacyOfflineCache
	{
		//Cannot use ImmutableDictionary because it lacks indexed getter
		readonly Dictionary<string, DateTime> trustedScripts; // Script Hash -> Last Use

		/// <summary>
		/// Keeps the caller's dictionary by reference without copying it, so later changes made
		/// through that reference show up here and in WriteToFile.
		/// </summary>
		internal ScriptTrustLegacyOfflineCache(Dictionary<string, DateTime> trustedScripts)
		{
			this.trustedScripts = trustedScripts;
		}

		[DoNotUseOutsideAssembly]
		internal static string GetFilePath()
		{
			return Path.Combine(ProductConstants.GetLocalApplicationSettingsDirectory(), "TrustedAnalysisScripts.xml");
		}

		/// <summary>
		/// Read local script trust from file.
		/// If no trust is found null will be returned.
		/// </summary>
		/// <returns>A new ScriptTrustLegacyOfflineCache.</returns>
		internal static ScriptTrustLegacyOfflineCache ReadFromFile()
		{
			string filePath = GetFilePath();
			// A missing file yields null rather than an empty cache, so callers must check for
			// null.
			if (!File.Exists(filePath))
				return null;
			try
			{
				var trustedScripts = new Dictionary<string, DateTime>();
				using (Stream stream = File.OpenRead(filePath))
				using (XmlReader reader = SafeXmlHelper.CreateReader(stream, null))
				{
					// Reads the whole document in one forward pass; only elements named
					// TrustedScript are used, at any depth, and every other element is skipped.
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							switch (reader.LocalName)
							{
								case "TrustedScript":
								{
									string hash = null;
									// Stays DateTime.MinValue when the element has no LastUse
									// attribute.
									var lastUse = DateTime.MinValue;

									// Walks the element's attributes in whatever order they
									// appear, so Hash and LastUse may come in either order.
									while (reader.MoveToNextAttribute())
									{
										switch (reader.LocalName)
										{
											case "Hash":
												hash = reader.ReadContentAsString();
												break;
											case "LastUse":
												lastUse = reader.ReadContentAsDateTime();
												break;
											default:
												// Ignore unkown attribute.
												break;
										}
									}

									// Elements without a Hash attribute are dropped; for a
									// repeated hash, the LastUse read last wins.
									if (hash != null)
									{
										trustedScripts[hash] = lastUse;
									}
									break;
								}
							}
						}
					}
				}
				return new ScriptTrustLegacyOfflineCache(trustedScripts);
			}
			catch (IOException e)
			{
				// Read failures are logged and end in null, the same result as a missing file.
				ScriptTrustService.Log.Error($"Failed to read legacy trusted scripts cache '{filePath}'.", e);
			}
			catch (UnauthorizedAccessException e)
			{
				ScriptTrustService.Log.Error($"Failed to read legacy trusted scripts cache '{filePath}'.", e);
			}
			catch (XmlException e)
			{
				ScriptTrustService.Log.Error($"XML exception when reading legacy trusted scripts cache '{filePath}'.", e);
			}
			return null;
		}

		[DoNotUseOutsideAssembly]
		internal void InitializeTrustService(ScriptTrustService scriptTrustService)
		{
			foreach (var script in trustedScripts)
			{
				string scriptHash = script.Key;
				// Only the hash is passed on, so the stored last-use time plays no part in trust,
				// and every entry is registered as OldScripts.
				scriptTrustService.AddTrustedScriptFromOfflineCache(ScriptTrustService.ScriptType.OldScripts, scriptHash);
			}
		}

		internal void WriteToFile()
		{
			string filePath = GetFilePath();
			try
			{
				var parentDir = Path.GetDirectoryName(filePath);
				// Creates the settings directory on first write so that opening the FileStream
				// below does not fail because the folder is missing.
				if (!string.IsNullOrEmpty(parentDir) && !Directory.Exists(parentDir))
				{
					Directory.CreateDirectory(parentDir);
				}
				// FileMode.Create truncates any existing file, so the whole map is rewritten on
				// each call.
				using (Stream fs = new FileStream(filePath, FileMode.Create))
				{
					var settings = new XmlWriterSettings {Indent = true};
					var writer = XmlWriter.Create(fs, settings);
					writer.WriteStartDocument();
					writer.WriteStartElement("TrustedScripts");
					lock (trustedScripts)
					{
						foreach (var script in trustedScripts)
						{
							writer.WriteStartElement("TrustedScript");
							writer.WriteAttributeString("Hash", script.Key);
							// Times are written in UTC form by XmlConvert, which ReadFromFile
							// parses back with ReadContentAsDateTime.
							writer.WriteAttributeString("LastUse", XmlConvert.ToString(script.Value, XmlDateTimeSerializationMode.Utc));
							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();
					writer.WriteEndDocument();
					writer.Flush();
				}
			}
			catch (IOException e)
			{
				// Write failures are only logged; the in-memory map is left unchanged.
				ScriptTrustService.Log.Error($"Failed to write trusted scripts cache '{filePath}'.", e);
			}
			catch (UnauthorizedAccessException e)
			{
				ScriptTrustService.Log.Error($"Failed to write trusted scripts cache '{filePath}'.", e);
			}
		}
	}
}
