/*
 * Checks a mod's JSON manifest against per-API-version rules and then exposes its fields through
 * read-only accessors. TryLoadFromFile reads the text and hands it to TryParse. TryParse
 * deserializes it and runs Verify, which gathers every problem as a message string instead of
 * stopping at the first one. A ModManifest is built around the bundle only when Verify reports no
 * issues. The static version tables link file format versions to mod API versions, and the
 * AllowedEntries tables decide which JSON keys each section may hold at a given API version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// The constructor is private and is called only by TryParse after verification passes. So any
	/// instance has non-empty name, id, icon, version and apiVersion strings, and version and
	/// apiVersion parse as versions.
	/// </summary>
	internal sealed class ModManifest
	{
		public const string Filename = "mod-manifest.json";
		/// <summary>
		/// This must stay in step with the newest entry of SupportedVersions. Verify rejects higher
		/// apiVersion values and falls back to it when apiVersion cannot be parsed.
		/// </summary>
		public static readonly Version CurrentApiVersion = new Version(1, 3);
		private readonly JsonBundle bundle;

		/// <summary>
		/// Parsed again on each read. Verification already confirmed that the string parses, so
		/// this does not throw for an instance from TryParse.
		/// </summary>
		public Version ApiVersion => Version.Parse(bundle.GetString("apiVersion", null));

		/// <summary>
		/// Returns an empty sequence, not null, when either the dataViewDefinition section or its
		/// axes entry is absent, so callers can enumerate without checking.
		/// </summary>
		public IEnumerable<JsonBundle> Axes
		{
			get
			{
				if (!bundle.ContainsKey("dataViewDefinition"))
				{
					return Enumerable.Empty<JsonBundle>();
				}

				var viewDefinition = bundle.GetBundle("dataViewDefinition");
				if (!viewDefinition.ContainsKey("axes"))
				{
					return Enumerable.Empty<JsonBundle>();
				}

				return viewDefinition.GetBundles("axes");
			}
		}

		/// <summary>
		/// Returns null when dataViewDefinition or its colorAxis entry is absent.
		/// </summary>
		public JsonBundle ColorAxis
		{
			get
			{
				if (!bundle.ContainsKey("dataViewDefinition"))
				{
					return null;
				}

				var viewDefinition = bundle.GetBundle("dataViewDefinition");
				if (!viewDefinition.ContainsKey("colorAxis"))
				{
					return null;
				}

				return viewDefinition.GetBundle("colorAxis");
			}
		}

		/// <summary>
		/// Returns the tooltip section whenever it is present, whatever the apiVersion. Verify only
		/// validates it for API 1.3 and later.
		/// </summary>
		public JsonBundle Tooltip
		{
			get
			{
				if (!bundle.ContainsKey("dataViewDefinition"))
				{
					return null;
				}

				var viewDefinition = bundle.GetBundle("dataViewDefinition");
				if (!viewDefinition.ContainsKey("tooltip"))
				{
					return null;
				}

				return viewDefinition.GetBundle("tooltip");
			}
		}

		/// <summary>
		/// Builds a new list on each read and appends the icon path, so the result names every file
		/// the mod ships, icon included.
		/// </summary>
		public IEnumerable<string> Files
		{
			get
			{
				var files = bundle.GetStringArray("files", true).ToList();
				files.Add(Icon);

				return files;
			}
		}

		/// <summary>
		/// Gets the external resources which a mod requests be included along with the mod and run in the context of it.
		/// </summary>
		public string[] ExternalResources
		{
			get
			{
				if (!bundle.ContainsKey("externalResources"))
				{
					return Array.Empty<string>();
				}

				return bundle.GetStringArray("externalResources", true);
			}
		}

		/// <summary>
		/// Required and non-empty once verified, so Files always appends a real path.
		/// </summary>
		public string Icon => bundle.GetString("icon", null);

		public string Id => bundle.GetString("id", null);

		/// <summary>
		/// TryGet with a JsonBundle target yields null both when the key is missing and when the
		/// value cannot be read as an object.
		/// </summary>
		public JsonBundle Legend
		{
			get
			{
				if (bundle.TryGet("legend", out JsonBundle legend))
				{
					return legend;
				}

				return null;
			}
		}

		/// <summary>
		/// Optional: null when the key is absent. It is not checked by Verify, so it is parsed only
		/// here.
		/// </summary>
		public Version ManifestVersion => bundle.ContainsKey("manifestVersion") ? Version.Parse(bundle.GetString("manifestVersion", null)) : null;

		public string Name => bundle.GetString("name", null);

		/// <summary>
		/// Empty sequence when the key is absent. Individual entries were checked by Verify for
		/// name, type and defaultValue.
		/// </summary>
		public IEnumerable<JsonBundle> Properties
		{
			get
			{
				if (!bundle.ContainsKey("properties"))
				{
					return Enumerable.Empty<JsonBundle>();
				}

				return bundle.GetBundles("properties");
			}
		}

		public Version Version => Version.Parse(bundle.GetString("version", null));

		/// <summary>
		/// Loading from disk runs the full checks: future API versions are rejected and the
		/// dataViewDefinition key list is always enforced. Only I/O and access errors are turned
		/// into issue messages; other exception types are not caught here.
		/// </summary>
		public static bool TryLoadFromFile(string filePath, out ModManifest manifest, out string[] issues)
		{
			try
			{
				var json = File.ReadAllText(filePath);
				return TryParse(json, out manifest, out issues, false, true);
			}
			catch (IOException e)
			{
				issues = new[] { e.Message };
			}
			catch (UnauthorizedAccessException e)
			{
				issues = new[] { e.Message };
			}

			manifest = null;
			return false;
		}

		/// <summary>
		/// Defaults are the lenient mode: strictCheck off skips the dataViewDefinition key
		/// allowlist for API versions up to 1.3. When JSON is valid but verification fails, issues
		/// comes from Verify and manifest is null.
		/// </summary>
		public static bool TryParse(string json, out ModManifest manifest, out string[] issues,
			bool allowFutureApiVersions = false, bool strictCheck = false)
		{
			if (JsonBundle.TryDeserialize(json, out var bundle))
			{
				if (Verify(bundle, out issues, allowFutureApiVersions, strictCheck))
				{
					manifest = new ModManifest(bundle);
					return true;
				}
			}
			else
			{
				issues = new[] { Resources.ModManifest_TryParse_InvalidJson };
			}

			manifest = null;
			return false;
		}

		private ModManifest(JsonBundle bundle)
		{
			this.bundle = bundle.ValidateNotNull();
		}

		/// <summary>
		/// Entries must stay ordered newest first, because GetSupportedModVersion returns the first
		/// entry whose key the given format version reaches.
		/// </summary>
		private static readonly KeyValuePair<PersistenceVersionAttribute, Version>[] SupportedVersions =
		{
			new KeyValuePair<PersistenceVersionAttribute, Version>( new PersistenceVersionAttribute( 52, 0 ), new Version( 1, 3 ) ),
			new KeyValuePair<PersistenceVersionAttribute, Version>( new PersistenceVersionAttribute( 51, 0 ), new Version( 1, 2 ) ),
			new KeyValuePair<PersistenceVersionAttribute, Version>( new PersistenceVersionAttribute( 50, 0 ), new Version( 1, 1 ) ),
			new KeyValuePair<PersistenceVersionAttribute, Version>( new PersistenceVersionAttribute( 47, 0 ), new Version( 1, 0 ) ),
		};

		/// <summary>
		/// Walks the table from newest to oldest. For example, format version 51,0 fails the 52,0
		/// test, matches 51,0 and yields API 1.2, while 48,0 falls through to 47,0 and yields 1.0.
		/// A format below 47,0 matches nothing and gets null.
		/// </summary>
		public static Version GetSupportedModVersion(PersistenceVersionAttribute fileFormatVersion)
		{
			foreach (var version in SupportedVersions)
			{
				if (fileFormatVersion.IsGreaterThanOrEqual(version.Key))
				{
					return version.Value;
				}
			}

			// No supported mod API version for this file format version.
			return null;
		}

		/// <summary>
		/// Scans product-to-format mappings in reversed compatibility order, followed by the
		/// current product, and returns the first product whose supported API version is at least
		/// the requested one. A product supporting 1.3 therefore also satisfies a request for 1.2.
		/// The reversal decides which qualifying product is found first.
		/// </summary>
		public static string GetEarliestProductVersion(Version apiVersion)
		{
			List<KeyValuePair<string, PersistenceVersionAttribute>> persistenceToProductVersionMap =
				Enumerable.Reverse(PersistenceVersionAttribute.CompatibilityVersions).ToList();

			// The running product is appended last, so it is only reported when no compatibility
			// entry supports the API version.
			persistenceToProductVersionMap.Add(new KeyValuePair<string, PersistenceVersionAttribute>(ProductConstants.ProductShortVersion,
				PersistenceVersionAttribute.Current));

			foreach (var mapping in persistenceToProductVersionMap.ToList())
			{
				var supportedModVersion = GetSupportedModVersion(mapping.Value);
				if (supportedModVersion != null && supportedModVersion >= apiVersion)
				{
					return mapping.Key;
				}
			}

			// With no matching product, the toggle turns what would be an exception into a
			// placeholder label.
			if (FeatureToggles.AllowFutureMods)
			{
				return "(From the future)";
			}
			throw ExceptionHelper.InvalidOperation("Attempt to find product version for non supported mod API version {0}.".Printf(apiVersion.ToString(2)));
		}

		public string ToJson()
		{
			return bundle.ToJson();
		}

		/// <summary>
		/// Maps API versions to the complete set of keys a JSON section may hold from that version
		/// on. Each later set replaces the earlier one rather than adding to it, so a new version
		/// must repeat every key that remains allowed.
		/// </summary>
		private class AllowedEntries
		{
			private readonly SortedList<Version, string[]> allowedEntriesPerVersion;

			public AllowedEntries Add(Version version, params string[] allowedEntries)
			{
				// SortedList rejects a duplicate version with an exception, so each version may be
				// registered once per table.
				allowedEntriesPerVersion.Add(version, allowedEntries);
				return this;
			}

			/// <summary>
			/// Every table starts with a 1.0 set, which is what later versions are compared
			/// against.
			/// </summary>
			public static AllowedEntries Create(params string[] allowedEntriesForVersion1_0)
			{
				return new AllowedEntries().Add(new Version(1, 0), allowedEntriesForVersion1_0);
			}

			private AllowedEntries()
			{
				allowedEntriesPerVersion = new SortedList<Version, string[]>();
			}

			/// <summary>
			/// Picks the set of the highest registered version not above the manifest's API
			/// version. For a version below 1.0 nothing matches and the set stays empty, so every
			/// key is reported. Keys outside the chosen set are then reported, either as a feature
			/// of a named version or with the section's own message.
			/// </summary>
			public void Verify(JsonBundle bundle, Version modManifestVersion, string message, List<string> issuesList)
			{
				var allowedEntries = Array.Empty<string>();
				// Iterating the sorted keys in reverse finds the newest qualifying version first.
				foreach (var version in allowedEntriesPerVersion.Keys.Reverse())
				{
					if (modManifestVersion >= version)
					{
						allowedEntries = allowedEntriesPerVersion[version];
						break;
					}
				}

				foreach (var key in bundle.GetKeys())
				{
					if (!allowedEntries.Contains(key))
					{
						// Check if this is actually a valid key in a later version of the API. If it is, we'll output a better error message
						var keyFoundInLaterVersion = false;
						// Ascending order reports the earliest version that knows the key. For
						// example, "tooltip" under dataViewDefinition in a 1.2 manifest is not in
						// the 1.0 set, is found in the 1.3 set, and gives a not-supported message
						// naming 1.3 and 1.2.
						foreach (var version in allowedEntriesPerVersion.Keys)
						{
							if (allowedEntriesPerVersion[version].Contains(key))
							{
								issuesList.Add(Resources.ModManifest_Verify___ApiFeatureNotSupported.Printf(key, version.ToString(2),
									modManifestVersion.ToString(2)));
								keyFoundInLaterVersion = true;
								break;
							}
						}

						if (!keyFoundInLaterVersion)
						{
							// The message is a format string whose placeholder receives the
							// offending key.
							issuesList.Add(message.Printf(key));
						}
					}
				}
			}
		}

		private static readonly AllowedEntries AllowedAxisEntries = AllowedEntries.Create("name",
			"displayName",
			"mode",
			"preferredDualMode",
			"placement",
			"dataTypes",
			"dropTarget",
			"allowMultipleMeasures",
			"allowNonAggregatingMeasures",
			"legendItem",
			"propertyControl",
			"automaticConfiguration");

		private static readonly AllowedEntries AllowedColorAxisEntries = AllowedEntries.Create("mode",
			"preferredDualMode",
			"dataTypes",
			"dropTarget",
			"legendItem",
			"automaticConfiguration",
			"allowNonAggregatingMeasures");

		/// <summary>
		/// Tooltip keys are empty in 1.0, so any tooltip key at 1.0 to 1.2 is reported as a 1.3
		/// feature. From 1.3 only "enabled" is allowed.
		/// </summary>
		private static readonly AllowedEntries AllowedTooltipEntries = AllowedEntries.Create(/*1.0*/)
			.Add(new Version(1, 3), "enabled");

		private static readonly AllowedEntries AllowedLegendEntries = AllowedEntries.Create("defaultPlacement",
			"defaultVisibility");
		private static readonly AllowedEntries AllowedAxisLegendItemEntries = AllowedEntries.Create("title", "defaultVisibility");
		private static readonly AllowedEntries AllowedAxisPropertyControlEntries = AllowedEntries.Create("title", "visibility");
		private static readonly AllowedEntries AllowedAxisAutoConfigEntries = AllowedEntries.Create("expressionHeuristics", "priority");
		private static readonly AllowedEntries AllowedAxisDataTypesEntries = AllowedEntries.Create("allowNumeric",
			"allowDateTime",
			"allowTimeSpan",
			"allowBoolean",
			"allowString");
		private static readonly AllowedEntries AllowedColorAxisLegendItemEntries = AllowedEntries.Create("defaultVisibility");
		private static readonly AllowedEntries AllowedPropertyEntries = AllowedEntries.Create("name", "type", "defaultValue");
		private static readonly AllowedEntries AllowedTopLevelEntries = AllowedEntries.Create("name",
			"id",
			"version",
			"externalResources",
			"files",
			"properties",
			"dataViewDefinition",
			"apiVersion",
			"icon",
			"legend");
		/// <summary>
		/// The 1.3 set repeats axes and colorAxis because sets replace earlier ones rather than
		/// extend them.
		/// </summary>
		private static readonly AllowedEntries AllowedDataViewDefinitionEntries = AllowedEntries.Create("axes", "colorAxis")
			.Add(new Version( 1, 3 ), "axes", "colorAxis", "tooltip");

		/// <summary>
		/// Compared case-insensitively against axis names, so differently cased spellings of these
		/// are rejected as well.
		/// </summary>
		private static readonly string[] InvalidModAxisNames =
		{
			"color",
			"\"__Dummy__\"",
			"__Dummy__",
			"__Dummy_Constant__",
			"__GeocodingValidationCount__",
			"Interactive",
			"__Subset__",
			"__PivotId__",
			"__UnpivotId__",
			"__Marking__",
			"__RowId__"
		};

		/// <summary>
		/// Runs every check and collects all failures in one list, so a single call reports every
		/// problem at once. The local functions capture bundle and issuesList, and each adds to the
		/// same list.
		/// </summary>
		private static bool Verify(JsonBundle bundle, out string[] issues, bool allowFutureApiVersions = false, bool strictCheck = false)
		{
			var issuesList = new List<string>();

			// A key that is missing and a key whose string is empty produce the same
			// missing-property issue. The follow-up check runs only on a non-empty value.
			void VerifyNonEmptyStringEntry(string name, Action<string, string> verifyAction = null)
			{
				var entry = bundle.GetString(name, null);
				if (string.IsNullOrEmpty(entry))
				{
					issuesList.Add(Resources.ModManifest_Verify___ManifestIsMissingRequiredProperty.Printf(name));
				}
				else
				{
					verifyAction?.Invoke(name, entry);
				}
			}
			
			// Reports a value that Version.TryParse rejects, such as "1.x". Only a value that
			// parses is handed to the follow-up action.
			void VerifyVersionEntry(string name, string value, Action<string, Version> versionAction = null)
			{
				if (!Version.TryParse(value, out var version))
				{
					issuesList.Add(Resources.ModManifest_Verify___ManifestPropertyInvalidVersion.Printf(name, value));
				}
				else
				{
					versionAction?.Invoke(value, version);
				}
			}

			// Version comparison counts a missing build part as lower than zero. So "1.3.0"
			// compares greater than 1.3 and is reported here, while "1.2" and "1.3" pass.
			void VerifyApiVersion(string value, Version apiVersion)
			{
				if (allowFutureApiVersions || FeatureToggles.AllowFutureMods)
				{
					return;
				}
				if (apiVersion <= CurrentApiVersion)
				{
					return;
				}
				issuesList.Add(Resources.ModManifest_Verify___ApiVersionNotSupported.Printf(value, CurrentApiVersion.ToString(2)));
			}

			// Compares the value with its trimmed form. " My Mod" differs and is reported; the
			// ignore-case comparison has no effect because trimming never changes case.
			void VerifyNoLeadingOrTrailingWhitespace(string name, string value)
			{
				if (!string.Equals(value?.Trim(), value, StringComparison.OrdinalIgnoreCase))
				{
					issuesList.Add(Resources.ModManifest_Verify___NoLeadingOrTrailingWhitespace.Printf(name, value));
				}
			}

			// After the separator list is substituted into the pattern, a value must begin and end
			// with a letter or digit, with the separators allowed only in between. "my.mod_2"
			// passes, while "-mod", "mod_" and "my mod" are reported. The regex is rebuilt on
			// every call.
			void VerifyOnlyAllowedCharacters(string name, string value)
			{
				char[] seperatorChars = { '-', '.', '_' };
				Regex nameValidator = new Regex( "^[a-zA-Z0-9]+[a-zA-Z0-9{0}]*(?<=[a-zA-Z0-9])$".Printf(string.Join(string.Empty, seperatorChars)) );
				if (!nameValidator.IsMatch(value))
				{
					issuesList.Add(Resources.ModManifest_Verify___OnlyAllowedCharacters.Printf(name, value));
				}
			}

			// "version" is required by the preceding non-empty check; here it only has to parse as
			// a version.
			void VerifyMissingOptionalVersionEntry(string name, string value)
			{
				VerifyVersionEntry(name, value);
			}

			void VerifyApiVersionEntry(string name, string value)
			{
				VerifyVersionEntry(name, value, VerifyApiVersion);
			}

			// These five top-level strings are required. The follow-up checks run only when a
			// value is present.
			VerifyNonEmptyStringEntry("name", VerifyNoLeadingOrTrailingWhitespace);
			VerifyNonEmptyStringEntry("id", VerifyOnlyAllowedCharacters);
			VerifyNonEmptyStringEntry("icon");
			VerifyNonEmptyStringEntry("version", VerifyMissingOptionalVersionEntry);
			VerifyNonEmptyStringEntry( "apiVersion", VerifyApiVersionEntry ); 

			// When future versions are allowed, validation ends after the required fields,
			// skipping key allowlists, files, properties, the view definition and the legend.
			if (allowFutureApiVersions)
			{
				issues = issuesList.ToArray();
				return issuesList.Count == 0;
			}

			// An unparsable apiVersion has already been reported. Falling back to the current
			// version lets the key tables still apply, so the other problems are reported as well.
			if (!Version.TryParse(bundle.GetString("apiVersion", null), out var apiVersion))
			{
				// Mod is invalid so let's fallback to current version
				apiVersion = CurrentApiVersion;
			}
			
			AllowedTopLevelEntries.Verify(bundle, apiVersion, Resources.ModManifest_Verify___Top_level_key___0___not_allowed, issuesList);

			// The result is null-checked before use, so a missing externalResources key skips
			// these checks.
			var externalResources = bundle.GetStringArray("externalResources", true);
			if (externalResources != null)
			{
				// An empty string also fails the absolute-URI test below, so it produces two
				// issues.
				if (externalResources.Contains( string.Empty, StringComparer.InvariantCultureIgnoreCase))
				{
					issuesList.Add(Resources.ModManifest_Verify_It_is_not_allowed_to_declare_an_empty_string_as_an_external_resource);
				}
				foreach (var t in externalResources)
				{
					// Only absolute URIs pass; a relative path such as "lib/x.js" is reported.
					if (!Uri.TryCreate(t, UriKind.Absolute, out _))
					{
						issuesList.Add(Resources.ModManifest_Verify_External_resource___0___is_not_a_valid_URI_.Printf(t));
					}
				}
			}

			var files = bundle.GetStringArray("files", true);
			if (files == null || files.Length == 0)
			{
				issuesList.Add(Resources.ModManifest_Verify___There_are_no_files);
			}
			else
			{
				// The manifest file must not list itself; the comparison ignores case.
				if (files.Contains(Filename, StringComparer.InvariantCultureIgnoreCase))
				{
					issuesList.Add(Resources.ModManifest_Verify___Manifest_not_part_of_files.Printf(Filename));
				}
				// Every mod must ship an index.html, matched without regard to case.
				if (!files.Contains("index.html", StringComparer.InvariantCultureIgnoreCase))
				{
					issuesList.Add(Resources.ModManifest_Verify___The_file__index_html__is_missing);
				}

				// Each path must be relative, must not begin with "elteno/" in any casing, and may
				// only use word characters, slashes, dots, underscores and hyphens. For example
				// "css/site.css" passes, while "a b.js" or a backslash path fails.
				foreach (var t in files)
				{
					if (t.StartsWith("/", StringComparison.OrdinalIgnoreCase))
					{
						issuesList.Add(Resources.ModManifest_Verify___The_filepath___0___must_be_relative_.Printf(t));
					}
					if (t.StartsWith("elteno/", StringComparison.OrdinalIgnoreCase))
					{
						issuesList.Add(Resources.ModManifest_Verify___The_filepath___0___must_not_start_with__elteno___.Printf(t));
					}
					if (!Regex.IsMatch(t, @"^[\w\/._-]*$"))
					{
						issuesList.Add(Resources.ModManifest_Verify___The_filepath_contains_invalid_chars.Printf(t));
						// Only the first path with invalid characters is reported, although its
						// slash and prefix checks above have already run.
						break;
					}
				}
			}

			// GetBundles may yield null here, which the check below guards against. The accessor
			// instead tests the key first.
			var properties = bundle.GetBundles("properties");
			if (properties != null)
			{
				foreach (var propertyBundle in properties)
				{
					AllowedPropertyEntries.Verify(propertyBundle, apiVersion, Resources.ModManifest_Verify___Property___0___is_not_allowed, issuesList);

					var propertyName = propertyBundle.GetString("name", null);
					if (string.IsNullOrEmpty(propertyName))
					{
						issuesList.Add(Resources.ModManifest_Verify___PropertyEntryLacksRequiredField.Printf("name"));
					}
					else
					{
						// Property names follow the same character rules as the mod id.
						VerifyOnlyAllowedCharacters("name", propertyName);
					}

					var type = propertyBundle.GetString("type", null);
					if (string.IsNullOrEmpty(type))
					{
						issuesList.Add(Resources.ModManifest_Verify___PropertyEntryLacksRequiredField.Printf("type"));
					}
					else
					{
						// The type must be one of these exact lower-case words; VerifyEnumValue
						// matches case-sensitively.
						VerifyEnumValue("type", type, issuesList, "string", "integer", "double", "boolean");
					}

					// Only the presence of defaultValue is required; its value is not checked
					// against the declared type.
					if (!propertyBundle.ContainsKey("defaultValue"))
					{
						issuesList.Add(Resources.ModManifest_Verify___PropertyEntryLacksRequiredField.Printf("defaultValue"));
					}
				}
			}

			// Both sections are optional and are checked only when their value reads as an object.
			if (bundle.TryGet("dataViewDefinition", out JsonBundle viewDefinition))
			{
				VerifyViewDefinition(viewDefinition, issuesList, apiVersion, strictCheck);
			}

			if (bundle.TryGet("legend", out JsonBundle legend))
			{
				VerifyLegend(legend, issuesList, apiVersion);
			}

			issues = issuesList.ToArray();
			return issuesList.Count == 0;
		}

		#region View definition verification

		/// <summary>
		/// Reports a missing or empty property, naming the section and the key, and still returns
		/// the value so callers can skip checks that need it.
		/// </summary>
		private static string RequireSectionProperty(string section, string name, JsonBundle sectionBundle, List<string> issues)
		{
			var result = sectionBundle.GetString(name, null);
			if (string.IsNullOrEmpty(result))
			{
				issues.Add(Resources.ModManifest_Verify___SectionIsMissingRequiredProperty.Printf(section, name));
			}
			return result;
		}

		/// <summary>
		/// The drop target section gets no key allowlist, only its required icon and description.
		/// </summary>
		private static void VerifyDropTargetDefinition(JsonBundle axisBundle, List<string> issues)
		{
			var section = "dropTarget";

			var dropTarget = axisBundle.GetBundle(section);
			if (dropTarget == null)
			{
				return; // Drop target is allowed to be omitted, and the whole section is optional.
			}

			var icon = RequireSectionProperty(section, "icon", dropTarget, issues);
			// The icon must name a member of the predefined icon enum. Enum.TryParse is
			// case-sensitive here and also accepts numeric strings.
			if (!string.IsNullOrEmpty(icon) && !Enum.TryParse(icon, out DropTargetIcon.Predefined parsedType))
			{
				issues.Add(Resources.ModManifest_Verify___Invalid_drop_target_icon.FormatInvariant(icon));
			}

			RequireSectionProperty(section, "description", dropTarget, issues);
		}

		/// <summary>
		/// The allowed keys are passed in because regular axes may carry a title in their legend
		/// item while the color axis may not.
		/// </summary>
		private static void VerifyAxisLegendItem(JsonBundle axisBundle, List<string> issues,
			AllowedEntries allowedEntries, Version apiVersion)
		{
			var section = "legendItem";

			var legendItem = axisBundle.GetBundle(section);
			if (legendItem == null)
			{
				return;
			}

			allowedEntries.Verify(legendItem, apiVersion, Resources.ModManifest_VerifyAxisLegendItem_PropertyNotAllowed, issues);
			VerifyOptionalEnumEntry(legendItem, issues, "defaultVisibility", "visible", "hidden");
		}

		/// <summary>
		/// Runs in a second pass after every axis name has been collected, so a title that clashes
		/// with a later axis's name is still caught. A title equal to the axis's own name is
		/// allowed and not recorded.
		/// </summary>
		private static void VerifyAxisPropertyControl(HashSet<string> declaredAxisNames, HashSet<string> propertyControlTitles, JsonBundle axisBundle,
			List<string> issues, Version apiVersion)
		{
			var axisName = axisBundle.GetString("name", null);
			if (string.IsNullOrEmpty(axisName))
			{
				return; // already reported via the missing name handling previously!
			}

			var section = "propertyControl";

			var propertyControl = axisBundle.GetBundle(section);
			if (propertyControl == null)
			{
				return;
			}

			AllowedAxisPropertyControlEntries.Verify(propertyControl, apiVersion,
				Resources.ModManifest_VerifyAxisPropertyControl_PropertyNotAllowed, issues);

			// A title that is present but blank is reported and comes back as null, which skips
			// the uniqueness check.
			var title = VerifyOptionalNonEmptyStringEntry(propertyControl, issues, "title");

			VerifyOptionalEnumEntry(propertyControl, issues, "visibility", "visible", "hidden");

			// For example, with axes "X" and "Y", a title of "Y" on X is reported against X. If
			// two axes both use the title "Size", the second one is reported. Comparisons are
			// case-sensitive.
			if (title != null && !title.EqualsOrdinal(axisName))
			{
				if (declaredAxisNames.Contains(title) || propertyControlTitles.Contains(title))
				{
					issues.Add(Resources.ModManifest_Verify___PropertyControlTitle_not_unique.Printf(axisName));
				}

				propertyControlTitles.Add(title);
			}
		}

		private static void VerifyAxisAutoConfiguration(JsonBundle axisBundle, List<string> issues,
			AllowedEntries allowedEntries, Version apiVersion)
		{
			var section = "automaticConfiguration";

			var automaticConfiguration = axisBundle.GetBundle(section);
			if (automaticConfiguration == null)
			{
				return;
			}

			allowedEntries.Verify(automaticConfiguration, apiVersion, Resources.ModManifest_VerifyAxisAutoConfiguration_PropertyNotAllowed, issues);

			VerifyOptionalEnumEntry(automaticConfiguration, issues, "expressionHeuristics", "none", "default");
			// Priority must fit a 32-bit integer, so "1.5" and "3000000000" are both reported.
			VerifyOptionalIntegerEntry(automaticConfiguration, issues, "priority");
		}

		private static void VerifyAxisDataTypes(JsonBundle axisBundle, List<string> issues, Version apiVersion)
		{
			var section = "dataTypes";

			var dataTypes = axisBundle.GetBundle(section);
			if (dataTypes == null)
			{
				return;
			}

			// Data type restrictions are rejected for categorical axes. Returning early avoids
			// piling further issues onto an already invalid section.
			if (axisBundle.GetString("mode", null) == "categorical")
			{
				issues.Add(Resources.ModManifest_VerifyAxisDataTypes_DataTypesOnCategoricalAxis);
				return; // Don't perform any more checks.
			}

			AllowedAxisDataTypesEntries.Verify(dataTypes, apiVersion, Resources.ModManifest_VerifyAxisDataTypes_PropertyNotAllowed, issues);

			// Every key is checked as a boolean, including keys the allowlist above has already
			// reported.
			foreach (var key in dataTypes.GetKeys())
			{
				VerifyOptionalBooleanEntry(dataTypes, issues, key);
			}
		}

		private static void VerifyOptionalEnumEntry(JsonBundle bundle, List<string> issues, string name, params string[] allowedValues)
		{
			var actual = bundle.GetString(name, null);
			// Absent or empty values count as omitted and are not checked.
			if (!string.IsNullOrEmpty(actual))
			{
				VerifyEnumValue(name, actual, issues, allowedValues);
			}
		}

		private static void VerifyEnumValue(string name, string value, List<string> issues, params string[] allowedValues)
		{
			// Exact, case-sensitive match. The message lists the choices quoted, for example
			// 'visible', 'hidden'.
			if (!allowedValues.Contains(value))
			{
				issues.Add(Resources.ModManifest_VerifyEnumValue_UnsupportedValueForProperty.Printf(
					name, value,
					string.Join(", ", allowedValues.Select(s => "'" + s + "'"))));
			}
		}

		private static void VerifyOptionalIntegerEntry(JsonBundle bundle, List<string> issues, string name)
		{
			var value = bundle.GetString(name, null);
			if (!string.IsNullOrEmpty(value))
			{
				try
				{
					// The converted value is discarded; only the exception matters. Parsing uses
					// the invariant culture so results do not depend on the machine's locale.
					Convert.ToInt32(value, CultureInfo.InvariantCulture);
				}
				catch (Exception e) when (e is FormatException || e is System.OverflowException)
				{
					issues.Add(Resources.ModManifest_VerifyOptionalEnumEntry_UnsupportedValueForProperty.Printf(name, value));
				}
			}
		}

		private static string VerifyOptionalNonEmptyStringEntry(JsonBundle bundle, List<string> issues, string name)
		{
			// Only a value that is present but blank is an issue. Otherwise the result is whatever
			// TryGet produced.
			if (bundle.TryGet(name, out string value) && String.IsNullOrWhiteSpace(value))
			{
				issues.Add(Resources.ModManifest_VerifyOptionalEnumEntry_UnsupportedValueForProperty.Printf(name, value));
				return null;
			}

			return value;
		}

		private static void VerifyOptionalBooleanEntry(JsonBundle bundle, List<string> issues, string name)
		{
			var value = bundle.GetString(name, null);
			if (!string.IsNullOrEmpty(value))
			{
				try
				{
					// Convert.ToBoolean accepts "true" or "false" in any casing; "1" or "yes"
					// throw FormatException and are reported.
					Convert.ToBoolean(value, CultureInfo.InvariantCulture);
				}
				catch (Exception e) when (e is FormatException || e is System.OverflowException)
				{
					issues.Add(Resources.ModManifest_VerifyOptionalEnumEntry_UnsupportedValueForProperty.Printf(name, value));
				}
			}
		}
		#endregion

		/// <summary>
		/// Validates axes, colorAxis and tooltip, each only when present, adding to the shared
		/// issue list.
		/// </summary>
		private static void VerifyViewDefinition(JsonBundle bundle, List<string> issues, Version apiVersion, bool strictCheck)
		{
			// The dataViewDefinition key allowlist is enforced only in strict mode or for API
			// versions above 1.3. Otherwise unknown keys in this section are not reported.
			if (strictCheck || apiVersion > new Version(1, 3))
			{
				AllowedDataViewDefinitionEntries.Verify(bundle, apiVersion, Resources.ModManifest_VerifyDataViewDefinition_PropertyNotAllowed, issues);
			}

			if (bundle.ContainsKey("axes"))
			{
				var axes = bundle.GetBundles("axes");
				// Only names that pass every check are collected. The second pass uses this set to
				// detect clashes with property control titles.
				var axisNames = new HashSet<string>();
				foreach (var axisBundle in axes)
				{
					AllowedAxisEntries.Verify(axisBundle, apiVersion, Resources.ModManifest_Verify___Axis_property___0___is_not_allowed, issues);

					var axisName = axisBundle.GetString("name", null);
					if (string.IsNullOrEmpty(axisName))
					{
						issues.Add(Resources.ModManifest_Verify___The_axis_lacks_a_name);
					}
					else if (InvalidModAxisNames.Contains(axisName, StringComparer.InvariantCultureIgnoreCase))
					{
						issues.Add(Resources.ModManifest_Verify___Axis_name_is_invalid.Printf(axisName));
					}
					else if (axisNames.Contains(axisName))
					{
						issues.Add(Resources.ModManifest_Verify___Axis_name_not_unique.Printf(axisName));
					}
					else
					{
						axisNames.Add(axisName);
					}

					var mode = axisBundle.GetString("mode", null);
					if (string.IsNullOrEmpty(mode))
					{
						// The message names the axis when it has a name.
						if (string.IsNullOrEmpty(axisName))
						{
							issues.Add(Resources.ModManifest_Verify___An_axis_lacks_a_mode);
						}
						else
						{
							issues.Add(Resources.ModManifest_Verify___An_axis_with_name_lacks_a_mode.Printf(axisName));
						}
					}
					else
					{
						VerifyEnumValue("mode", mode, issues, "continuous", "categorical", "dual");
					}

					VerifyOptionalEnumEntry(axisBundle, issues, "preferredDualMode", "continuous", "categorical");
					VerifyOptionalEnumEntry(axisBundle, issues, "placement", "bottom", "left", "top", "right", "none");
					VerifyAxisLegendItem(axisBundle, issues, AllowedAxisLegendItemEntries, apiVersion);
					VerifyDropTargetDefinition(axisBundle, issues);
					VerifyAxisAutoConfiguration(axisBundle, issues, AllowedAxisAutoConfigEntries, apiVersion);
					VerifyAxisDataTypes(axisBundle, issues, apiVersion);
					VerifyOptionalBooleanEntry(axisBundle, issues, "allowMultipleMeasures");
					VerifyOptionalBooleanEntry(axisBundle, issues, "allowNonAggregatingMeasures");
				}

				// Property controls are checked only after the first loop has collected every axis
				// name.
				var propertyControlTitles = new HashSet<string>();
				foreach (var axisBundle in axes)
				{
					VerifyAxisPropertyControl(axisNames, propertyControlTitles, axisBundle, issues, apiVersion);
				}
			}

			// The color axis has no name, so it skips name checks and uses its own key list and
			// legend item keys.
			if (bundle.ContainsKey("colorAxis"))
			{
				var axisBundle = bundle.GetBundle("colorAxis");
				AllowedColorAxisEntries.Verify(axisBundle, apiVersion, Resources.ModManifest_Verify___Axis_property___0___is_not_allowed, issues);

				var mode = axisBundle.GetString("mode", null);
				if (string.IsNullOrEmpty(mode))
				{
					issues.Add( Resources.ModManifest_VerifyViewDefinition___The_colorAxis_lacks_a_mode);
				}
				else
				{
					VerifyEnumValue("mode", mode, issues, "continuous", "categorical", "dual");
				}

				VerifyOptionalEnumEntry(axisBundle, issues, "preferredDualMode", "continuous", "categorical");
				VerifyAxisLegendItem(axisBundle, issues, AllowedColorAxisLegendItemEntries, apiVersion);
				VerifyDropTargetDefinition(axisBundle, issues);
				VerifyAxisAutoConfiguration(axisBundle, issues, AllowedAxisAutoConfigEntries, apiVersion);
				VerifyOptionalBooleanEntry(axisBundle, issues, "allowNonAggregatingMeasures");
				VerifyAxisDataTypes(axisBundle, issues, apiVersion);
			}

			// Below API 1.3 the tooltip section is not examined here; in strict mode the allowlist
			// above reports it as a 1.3 feature.
			if (bundle.ContainsKey( "tooltip" ) && apiVersion >= new Version( 1, 3 ))
			{
				var tooltipBundle = bundle.GetBundle("tooltip");
				AllowedTooltipEntries.Verify(tooltipBundle, apiVersion,
					Resources.ModManifest_VerifyViewDefinition___0___is_declared_as_a_tooltip_property_where_it_is_not_allowed_, issues);
				// "enabled" is required and must read as a boolean.
				if ( !tooltipBundle.TryGet( "enabled", out bool enabledEntry ) )
				{
					issues.Add(Resources.ModManifest_VerifyViewDefinition_The_tooltip_is_declared_without_the_required_property__enabled_);
				}
			}
		}

		/// <summary>
		/// Only the key allowlist and two optional enum values are checked. Legend placement is
		/// limited to left or right.
		/// </summary>
		private static void VerifyLegend(JsonBundle bundle, List<string> list, Version apiVersion)
		{
			AllowedLegendEntries.Verify(bundle, apiVersion, Resources.ModManifest_VerifyLegend___Legend_property___0___is_not_allowed_, list);

			VerifyOptionalEnumEntry(bundle, list, "defaultPlacement", "left", "right");
			VerifyOptionalEnumEntry(bundle, list, "defaultVisibility", "visible", "hidden");
		}
	}
}
