using System;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using static Elteno.Dxp.Application.Mods.ModLibraryEntryExtensions;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// A class containing all metadata connected to a mod.
	/// </summary>
	internal sealed class ModMetadata
	{
		/// <summary>
		/// The largest SVG file size in bytes that is allowed to be stored in the library.
		/// </summary>
		public const int MaxIconByteSize = 32 * 1024; // 32 kB

		/// <summary>
		/// Initializes a new instance of the <see cref="ModMetadata"/> class.
		/// </summary>
		/// <param name="id">The unique ID of the mod. This is the same ID that has to be used when publishing the mod in the library.</param>
		/// <param name="name">The name of the mod.</param>
		/// <param name="version">The version.</param>
		/// <param name="apiVersion">The API version that the mod is targeting.</param>
		/// <param name="hash">A hash of the mod file.</param>
		/// <param name="svgIconBytes">Bytes from a SVG file if available, or <c>null</c>.</param>
		public ModMetadata(string id, string name, Version version, Version apiVersion, string hash, byte[] svgIconBytes)
		{
			// The three strings must be non-empty and both versions non-null, so a half-filled
			// library entry fails here rather than later.
			this.Id = Robustness.ValidateNotNullOrEmpty(id);
			this.Name = Robustness.ValidateNotNullOrEmpty(name);
			this.Version = Robustness.ValidateNotNull(version);
			this.ApiVersion = Robustness.ValidateNotNull(apiVersion);
			this.Hash = Robustness.ValidateNotNullOrEmpty(hash);
			// No size limit is applied here; the icon may be null or of any length, and the size
			// is checked only when writing back to the library.
			this.SvgIconBytes = svgIconBytes;
		}

		/// <summary>
		/// Gets the mod API version.
		/// </summary>
		/// <value>The API version.</value>
		public Version ApiVersion { get; }

		/// <summary>
		/// Gets the hash of the mod.
		/// </summary>
		/// <value>The hash.</value>
		public string Hash { get; }

		/// <summary>
		/// Gets the unique id of the mod.
		/// </summary>
		/// <value>The id.</value>
		public string Id { get; }

		/// <summary>
		/// Gets the name of the mod.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; }

		/// <summary>
		/// Gets a byte array containing the contents of the associated SVG icon if available, or <c>null</c> otherwise.
		/// </summary>
		/// <value>The svg icon bytes.</value>
		public byte[] SvgIconBytes { get; }

		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>The version.</value>
		public Version Version { get; }

		/// <summary>
		/// Create a <see cref="ModMetadata"/> object from a library entry.
		/// </summary>
		/// <param name="libraryEntry">The library entry.</param>
		/// <returns>The created mod metadata object.</returns>
		public static ModMetadata FromLibraryEntry(LibraryEntry libraryEntry)
		{
			// Stays null when the entry has no "SvgIcon" property or it is empty, which means the
			// mod has no icon.
			byte[] svgIconData = null;
			string svgIconDataString = ModLibraryEntryExtensions.GetModPropertyValue(libraryEntry, "SvgIcon");
			if (!string.IsNullOrEmpty(svgIconDataString))
			{
				// Throws FormatException if the stored text is not valid Base64.
				svgIconData = Convert.FromBase64String(svgIconDataString);
			}

			// The version strings are parsed before the constructor checks anything, so a missing
			// or malformed "Version" or "ApiVersion" throws from the Version constructor first.
			return new ModMetadata(
				ModLibraryEntryExtensions.GetModPropertyValue(libraryEntry, "Id"),
				ModLibraryEntryExtensions.GetModPropertyValue(libraryEntry, "Name"),
				new Version(ModLibraryEntryExtensions.GetModPropertyValue(libraryEntry, "Version")),
				new Version(ModLibraryEntryExtensions.GetModPropertyValue(libraryEntry, "ApiVersion")),
				ModLibraryEntryExtensions.GetModPropertyValue(libraryEntry, "Hash"),
				svgIconData);
		}

		/// <summary>
		/// Converts this instance to a <see cref="JsonBundle"/> instance.
		/// </summary>
		/// <returns>The converted instance.</returns>
		public JsonBundle ToBundle()
		{
			// The icon is left out of the bundle; only identity, versions and hash are written.
			var bundle = new JsonBundle
			{
				["id"] = this.Id,
				["name"] = this.Name,
				["version"] = this.Version.ToString(),
				["apiVersion"] = this.ApiVersion.ToString(),
				["hash"] = this.Hash
			};

			return bundle;
		}

		/// <summary>
		/// Updates a library entry with the metadata of this instance.
		/// </summary>
		/// <param name="libraryEntry">The library entry.</param>
		public void UpdateLibraryEntry(LibraryEntry libraryEntry)
		{
			ModLibraryEntryExtensions.SetModPropertyValue(libraryEntry, "Id", this.Id);
			ModLibraryEntryExtensions.SetModPropertyValue(libraryEntry, "Name", this.Name);
			ModLibraryEntryExtensions.SetModPropertyValue(libraryEntry, "Version", this.Version.ToString());
			ModLibraryEntryExtensions.SetModPropertyValue(libraryEntry, "ApiVersion", this.ApiVersion.ToString());
			ModLibraryEntryExtensions.SetModPropertyValue(libraryEntry, "Hash", this.Hash);
			// The limit is strict, so a 32768-byte icon is not stored; 32767 bytes become 43692
			// Base64 characters. An icon that is too large or null leaves any existing "SvgIcon"
			// value in the entry unchanged.
			if (this.SvgIconBytes != null && this.SvgIconBytes.Length < MaxIconByteSize)
			{
				ModLibraryEntryExtensions.SetModPropertyValue(libraryEntry, "SvgIcon", Convert.ToBase64String(this.SvgIconBytes));
			}
		}
	}
}
