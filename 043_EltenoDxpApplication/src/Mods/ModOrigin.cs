using System;
using System.IO;
using System.Runtime.Serialization;
using static Elteno.Dxp.Application.Extension.CustomLicense;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// Specifies the origin of a mod.
	/// </summary>
	[Serializable]
	[Immutable]
	[PersistenceVersion(47, 0)]
	[PersistenceCompatibilityTypeAdded(47, 0)]
	internal sealed class ModOrigin
	: ISerializable
	{
		#region Constructors

		/// <summary>
		/// Creates an origin instance that identifies a mod described using a location.
		/// </summary>
		/// <param name="origin">The value.</param>
		/// <param name="value">A string identifying the origin.</param>
		/// <param name="libraryId">The library ID for mods originating in a library.</param>
		/// <param name="libraryUri">The library URI for mods originating in a library.</param>
		public ModOrigin(OriginValue origin, string value, Guid libraryId = default(Guid), Uri libraryUri = null)
		{
			// No argument is validated, so Value and LibraryUri may be null and LibraryId may be
			// Guid.Empty for non-library origins.
			this.Origin = origin;
			this.Value = value;
			this.LibraryId = libraryId;
			this.LibraryUri = libraryUri;
		}

		/// <summary>
		/// The keys read here must match those written in GetObjectData; renaming one breaks saved
		/// documents.
		/// </summary>
		private ModOrigin(SerializationInfo info, StreamingContext context)
		{
			this.Origin = (OriginValue) info.GetValue("Origin", typeof(OriginValue));
			this.Value = info.GetString("Value");
			this.LibraryId = info.GetValue<Guid>("LibraryId");
			this.LibraryUri = info.GetValue<Uri>("LibraryUri");
		}

		#endregion

		#region Properties

		public Guid LibraryId { get; }

		public Uri LibraryUri { get; }

		public OriginValue Origin { get; }

		public string Value { get; }

		#endregion

		#region Static creators

		/// <summary>
		/// Creates an origin mod instance for a mod uploaded using the browser.
		/// </summary>
		/// <param name="url">The file url.</param>
		/// <returns>A mod origin instance.</returns>
		public static ModOrigin CreateClientUpload(string url)
		{
			return new ModOrigin(OriginValue.Upload, "File upload from " + url);
		}

		/// <summary>
		/// Creates an origin instance for a mod loaded from a file.
		/// </summary>
		/// <param name="filePath">The path to the file. Note that the file path must be validated before this function is called, and that it cannot point to a mod manifest file.</param>
		/// <returns>A mod origin instance.</returns>
		public static ModOrigin CreateFile(string filePath)
		{
			return new ModOrigin(OriginValue.File, filePath);
		}

		/// <summary>
		/// Creates an origin instance for a mod loaded using a mod manifest file.
		/// </summary>
		/// <param name="filePath">The path to the mod manifest file. Note that the file path must be validated before this function is called.</param>
		/// <returns>A mod origin instance.</returns>
		public static ModOrigin CreateManifestFile(string filePath)
		{
			return new ModOrigin(OriginValue.ManifestFile, filePath);
		}

		/// <summary>
		/// Creates an origin instance for a mod loaded from the library.
		/// </summary>
		/// <param name="libraryManager">The library manager instance.</param>
		/// <param name="libraryEntry">The library entry.</param>
		/// <returns>The origin instance.</returns>
		public static ModOrigin CreateLibrary(IInternalLibraryManager libraryManager, LibraryEntry libraryEntry)
		{
			// Library origins need the server's public endpoint so the mod can later be located
			// again on the same server.
			var serverInformation = libraryManager.ConnectivityService.Server;
#pragma warning disable CS0618 // Type or member is obsolete
			if (serverInformation == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to create library origin without server information");
			}
#pragma warning restore CS0618 // Type or member is obsolete

			// For library origins, Value holds the library path and LibraryId holds the entry's
			// ID.
			return new ModOrigin(OriginValue.Library, libraryEntry.Path, libraryEntry.Id, serverInformation.PublicEndpointUri);
		}

		/// <summary>
		/// Creates an origin instance for a mod where the origin is not known.
		/// </summary>
		/// <returns>The created origin instance.</returns>
		public static ModOrigin CreateUnknown()
		{
			return new ModOrigin(OriginValue.Unknown, "Unknown");
		}

		#endregion

		#region Other static members

		/// <summary>
		/// Creates an instance from a <see cref="JsonBundle"/> instance.
		/// </summary>
		/// <param name="bundle">The bundle.</param>
		/// <returns>The instance.</returns>
		public static ModOrigin FromBundle(JsonBundle bundle)
		{
			// A bundle without "Value" or "Origin" is not treated as a ModOrigin and yields null
			// rather than an exception.
			if (!bundle.TryGet("Value", out string value))
			{
				return null;
			}

			if (!bundle.ContainsKey("Origin"))
			{
				return null;
			}

			// An unrecognized origin name falls back to Unknown, which is then checked against the
			// development licence.
			var origin = bundle.GetEnumValue("Origin", OriginValue.Unknown);
			if (!bundle.TryGetGuid("LibraryId", out Guid libraryId))
			{
				libraryId = Guid.Empty;
			}

			// A missing or relative URI becomes null, matching the non-library constructors.
			if (!Uri.TryCreate(bundle.GetString("LibraryUri"), UriKind.Absolute, out Uri libraryUri))
			{
				libraryUri = null;
			}

			return new ModOrigin(origin, value, libraryId, libraryUri);
		}

		/// <summary>
		/// Creates an instance from a JSON string generated by the <see cref="ToJson"/> function.
		/// </summary>
		/// <param name="json">A JSON string containing the state of the instance.</param>
		/// <returns>The instance, or <c>null</c> if the JSON string was not a valid <see cref="ModOrigin"/> JSON string.</returns>
		public static ModOrigin FromJson(string json)
		{
			if (!JsonBundle.TryDeserialize(json, out JsonBundle bundle))
			{
				return null;
			}

			return FromBundle(bundle);
		}

		#endregion

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// Uri's == operator compares by value, so two separately parsed, equal URIs still
			// match.
			return obj is ModOrigin m &&
				   m.Origin == this.Origin &&
				   m.Value == this.Value &&
				   m.LibraryId == this.LibraryId &&
				   m.LibraryUri == this.LibraryUri;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Null Value and LibraryUri are skipped. Integer overflow wraps in the default
			// unchecked context, so large hashes do not throw.
			int retVal = this.Origin.GetHashCode();
			retVal = (retVal * 37) + this.LibraryId.GetHashCode();
			retVal = (this.Value == null) ? retVal : (retVal * 37) + this.Value.GetHashCodeOrdinal();
			retVal = (this.LibraryUri == null) ? retVal : (retVal * 37) + this.LibraryUri.GetHashCode();
			return retVal;
		}

		/// <inheritdoc />
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Origin", this.Origin);
			info.AddValue("Value", this.Value);
			info.AddValue("LibraryId", this.LibraryId);
			info.AddValue("LibraryUri", this.LibraryUri);
		}

		/// <summary>
		/// Gets a value indicating whether the current instance is allowed to be opened according to license.
		/// </summary>
		/// <param name="licenseManager">The license manager instance.</param>
		/// <returns>A value indicating whether the current instance is allowed to be opened according to license.</returns>
		public bool IsLicensedToOpen(LicenseManager licenseManager)
		{
			// ManifestFile, Upload and Unknown origins all fall through to the development
			// licence.
			switch (this.Origin)
			{
				case OriginValue.File:
					return licenseManager.IsEnabled(Functions.ModsLocalFile);

				case OriginValue.Library:
					return licenseManager.IsEnabled(Functions.ModsOpenFromLibrary);

				default:
					return licenseManager.IsEnabled(Functions.ModsDevelopment);
			}
		}

		/// <summary>
		/// Converts this instance into a <see cref="JsonBundle"/> instance.
		/// </summary>
		/// <returns>The converted instance.</returns>
		public JsonBundle ToBundle()
		{
			// Origin is stored by name, and FromBundle parses it back by name.
			return new JsonBundle()
				.Add("Origin", this.Origin.ToString())
				.Add("Value", this.Value)
				.Add("LibraryId", this.LibraryId)
				.Add("LibraryUri", this.LibraryUri?.ToString());
		}

		/// <summary>
		/// Writes this instance as a JSON string.
		/// </summary>
		/// <param name="writer">The writer to write the instance to.</param>
		public void ToJson(StreamWriter writer)
		{
			ToBundle().ToJson(writer);
		}

		/// <inheritdoc />
		public override string ToString()
		{
			// Library origins show the path and ID, since their Value is a library path rather
			// than a file.
			if (this.Origin == OriginValue.Library)
			{
				return string.Format("LibraryPath: {0}, LibraryId: {1}", this.Value, this.LibraryId);
			}

			return string.Format("Origin: {0}, Value: {1}", this.Origin, this.Value);
		}

		/// <summary>
		/// The kinds of mod origins.
		/// </summary>
		[PersistenceVersion(47, 0)]
		[PersistenceCompatibilityTypeAdded(47, 0)]
		public enum OriginValue
		{
			/// <summary>
			/// Binary serialization stores these by numeric value, so reordering or inserting
			/// members changes the meaning of saved documents.
			/// </summary>
			Unknown,
			File,
			ManifestFile,
			Library,
			Upload,

			/// <summary>
			/// The mod came embedded in the document it was opened with.
			/// </summary>
			Embedded
		}
	}
}
