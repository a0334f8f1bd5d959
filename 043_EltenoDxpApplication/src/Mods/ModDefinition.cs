/*
 * Wraps an executable mod definition together with an optional trust signature. It moves that pair
 * between an ASiC-E container (a signed zip whose payload entry is mod.zip), manifest files,
 * uploaded files and .NET serialization. Factory methods build the inner definition first. They
 * then either sign it with a SigningService, take the signature found in the container, or leave
 * it null for unsigned mods. Trust questions are answered by building a SignatureInfo from the
 * signature and the content hash and checking it against the session's current
 * SignatureTrustService, so results follow that service's trust state at call time. ReadResult
 * carries partial outcomes, so a card can still show metadata and issues when the full definition
 * cannot be built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// Represents a mod definition and implements functionality to turn such a definition into binary content or back again.
	/// </summary>
	/// <remarks> This class is immutable and thread safe.</remarks>
	[Serializable]
	[Immutable]
	[NotPersisted]
	internal sealed class ModDefinition : ISerializable, IModCardData, ISignedEntity
	{
		/// <summary>
		/// The file name used when reading ModDefinition using the ASICE container format.
		/// </summary>
		public const string AsiceContainerEntryModZip = "mod.zip";

		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ModDefinition));


		/// <summary>
		/// Source of the id, name, versions, axes, files, icon and hash exposed below; the public
		/// constructor rejects null here.
		/// </summary>
		private readonly ExecutableModDefinition executableModDefinition;
		/// <summary>
		/// May be null, which marks the mod as unsigned; the content is kept the same either way.
		/// </summary>
		private readonly ITrustSignature signature;

		public ModDefinition(ExecutableModDefinition executableModDefinition, ITrustSignature signature)
		{
			this.executableModDefinition = Robustness.ValidateNotNull(executableModDefinition);
			this.signature = signature;
			// The key is derived once from the content hash, so two instances with the same
			// content get the same key.
			CacheKey = ComputeCacheKey(executableModDefinition);
		}

		private ModDefinition(SerializationInfo info, StreamingContext context)
		{
			executableModDefinition = (ExecutableModDefinition)info.GetValue("ExecutableModDefinition",
				typeof(ExecutableModDefinition));
			signature = (ITrustSignature)info.GetValue("Signature",
				typeof(ITrustSignature));
			// GetObjectData stores only the signature and the inner definition, so the cache key
			// is recomputed here rather than read back.
			CacheKey = ComputeCacheKey(executableModDefinition);
		}

		/// <summary>
		/// Gets the API version of the mod.
		/// </summary>
		public Version ApiVersion => executableModDefinition.ApiVersion;

		public ExecutableModDefinition.AxisDefinition[] Axes => executableModDefinition.Axes;

		/// <summary>
		/// The private setter is used only by the constructors, so the key never changes after
		/// construction.
		/// </summary>
		public string CacheKey { get; private set; }

		public ExecutableModDefinition.ModColorAxis ColorAxis => executableModDefinition.ColorAxis;

		public bool HasTooltips => executableModDefinition.HasTooltips;

		public string[] ExternalResources => executableModDefinition.ExternalResources;

		/// <summary>
		/// Content hash string; ModDefinitionCache keys on it and compares it against the hash
		/// stored on library entries.
		/// </summary>
		public string Hash => executableModDefinition.TrustHash.HashString;

		/// <summary>
		/// The id used to uniquely identify the mod definition.
		/// </summary>
		public string Id => executableModDefinition.Id;

		/// <summary>
		/// Gets the name of the mod.
		/// </summary>
		public string Name => executableModDefinition.Name;

		/// <summary>
		/// A new SignatureInfo is built on every read, pairing the stored signature (possibly null)
		/// with the content hash; each trust check below goes through it.
		/// </summary>
		public SignatureInfo SignatureInfo
		{
			get
			{
				var icon = GetSvgIconBytes();
				// When icon bytes exist they are decoded as UTF-8 text and passed as the icon;
				// otherwise a default icon path under Images/Mods is used.
				var iconName = icon != null ? Encoding.UTF8.GetString(icon) : "Images/Mods/mod_default_icon.svg";
				return new SignatureInfo(signature, executableModDefinition.TrustHash, EntityType.VisualizationMod,
					new ModEntityMetaData(Id, iconName, Name, Version, Framework.ModTrust.ModType.Visualization), AuthorRole.Developer);
			}
		}

		/// <summary>
		/// Gets the version of the mod.
		/// </summary>
		public Version Version => executableModDefinition.Version;

		/// <summary>
		/// Joins the mod visual type name and the mod id with a dot, so an id of abc gives the type
		/// name followed by .abc.
		/// </summary>
		public PreferenceIds.InternalId InternalId
			=> PreferenceIds.InternalId.FromInternalString(VisualTypeIdentifiers.Mod.Name + "." + Id);

		/// <summary>
		/// The user-presentable description of the mod definition.
		/// </summary>
		public string Description => $"{Id} {Version}, {Name}";

		/// <summary>
		/// Builds the definition from the uploaded files plus the manifest JSON and signs it at
		/// once with the given service.
		/// </summary>
		public static ModDefinition CreateFromUploadedFiles(Dictionary<string, byte[]> data, string manifestJson,
			SigningService signingService)
		{
			ExecutableModDefinition d = ExecutableModDefinition.CreateFromUploadedFiles(data, manifestJson);
			ITrustSignature s = d.CreateSignature(signingService);
			return new ModDefinition(d, s);
		}

		/// <summary>
		/// Produces a mod with a null signature, so its trust depends only on how the trust service
		/// treats unsigned content.
		/// </summary>
		public static ModDefinition CreateUnsigned(ModManifest manifest, ModFileSystemEntry[] files)
		{
			return CreateUnsigned(ExecutableModDefinition.Create(manifest, files));
		}

		/// <summary>
		/// Returns false with a null definition when the manifest cannot be parsed; otherwise the
		/// definition is signed with signingService. In both cases issues come from the manifest
		/// parse.
		/// </summary>
		public static bool TryCreateFromManifestFile(
			string manifestFilePath, SigningService signingService, out ModDefinition modDefinition,
			out string[] issues)
		{
			ExecutableModDefinition executableModDefinition;
			if (!ExecutableModDefinition.TryCreateFromManifestFile(manifestFilePath, out executableModDefinition,
				out issues))
			{
				modDefinition = null;
			}
			else
			{
				ITrustSignature s = executableModDefinition.CreateSignature(signingService);
				modDefinition = new ModDefinition(executableModDefinition, s);
			}

			return modDefinition != null;
		}

		/// <summary>
		/// Thin wrapper over TryReadFromAsice that drops the partial metadata and icon; success
		/// means a full definition was built.
		/// </summary>
		public static bool TryCreateFromModFile(string modFilePath, out ModDefinition modDefinition,
			out string[] issues)
		{
			ReadResult readResult = TryReadFromAsice(modFilePath);
			modDefinition = readResult.ModDefinition;
			issues = readResult.Issues;
			return modDefinition != null;
		}

		/// <summary>
		/// Same as the file overload but reads from an already open stream, which the caller still
		/// owns and must dispose.
		/// </summary>
		public static bool TryCreateFromModStream(Stream modStream, out ModDefinition modDefinition, out string[] issues)
		{
			ReadResult readResult = TryReadFromAsice(modStream);
			modDefinition = readResult.ModDefinition;
			issues = readResult.Issues;
			return modDefinition != null;
		}

		/// <summary>
		/// Same parse as TryCreateFromManifestFile but skips signing, leaving the signature null.
		/// </summary>
		public static bool TryCreateUnsignedFromManifestFile(string manifestFilePath, out ModDefinition modDefinition,
			out string[] issues)
		{
			ExecutableModDefinition executableModDefinition;
			if (!ExecutableModDefinition.TryCreateFromManifestFile(manifestFilePath, out executableModDefinition,
				out issues))
			{
				modDefinition = null;
				return false;
			}

			modDefinition = CreateUnsigned(executableModDefinition);
			return true;
		}


		/// <summary>
		/// Opens the file read-only while still allowing other readers. Only I/O and access errors
		/// from opening or closing the file are turned into a single-issue result here, because the
		/// stream overload handles its own read failures. Other exceptions from File.Open
		/// propagate.
		/// </summary>
		public static ReadResult TryReadFromAsice(string fileName)
		{
			try
			{
				using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					return TryReadFromAsice(stream);
				}
			}
			catch (Exception exception) when(exception is IOException || exception is UnauthorizedAccessException)
			{
				Logger.Error("Failed to read Mod", exception);
				return ReadResult.Create(exception.Message);
			}
		}

		/// <summary>
		/// Reading has two stages: first the container is unpacked and its mod.zip payload is
		/// extracted with its signature, then the payload is parsed into an executable definition.
		/// </summary>
		public static ReadResult TryReadFromAsice(Stream stream)
		{
			try
			{
				AsicContainer.ReadResult asicContainerReadResult =
					AsicContainer.TryRead(stream, AsiceContainerEntryModZip);
				AsicContainer asicContainer = asicContainerReadResult.AsicContainer;
				// Container failure: only the container's issues are returned, with no metadata or
				// icon.
				if (asicContainer == null)
				{
					return ReadResult.Create(asicContainerReadResult.Issues);
				}

				ExecutableModDefinition.ReadResult readResult =
					ExecutableModDefinition.TryRead(asicContainer.ContentBytes);
				ExecutableModDefinition executableModDefinition = readResult.ModDefinition;
				// Payload failure: metadata, icon and issues are still passed on so callers can
				// show a card for a mod that cannot run.
				if (executableModDefinition == null)
				{
					return ReadResult.Create(readResult.Metadata, readResult.SvgIconBytes, readResult.Issues);
				}

				// The container's signature, which may be null, becomes the mod's signature.
				return ReadResult.Create(new ModDefinition(executableModDefinition, asicContainer.Signature));
			}
			catch (Exception exception)
			{
				// Any other failure is logged and reported as one generic invalid-content issue,
				// so this overload does not throw for malformed input.
				Logger.Error("Failed to read Mod", exception);
				return ReadResult.Create(Framework.Properties.Resources.SignatureTrust_TryReadFromAsice_InvalidContent);
			}
		}

		/// <summary>
		/// Asks the session's trust service for the certificate bytes behind the signature; the
		/// result may be null.
		/// </summary>
		public byte[] GetCertificateBytes()
		{
			SignatureTrustService trustService = SessionOverrides.CurrentOverrides.SignatureTrustService;
			byte[] certificateBytes = SignatureInfo.GetCertificateBytes(trustService);
			return certificateBytes != null ? certificateBytes : null;
		}

		/// <summary>
		/// There are three outcomes: the verified signer's display name, an invalid-signature text
		/// when verification produced an error, or an unsigned text when there is neither a
		/// verified signature nor an error.
		/// </summary>
		public string GetAuthorDisplayName()
		{
			SignatureTrustService trustService = SessionOverrides.CurrentOverrides.SignatureTrustService;
			SignatureVerificationResult verification = SignatureInfo.VerifySignature(trustService);
			VerifiedSignature verifiedSignature = verification.VerifiedSignature;
			if (verifiedSignature != null)
			{
				return verifiedSignature.SignerInfo.DisplayInfo.DisplayName;
			}

			if (verification.Error != null)
			{
				return Properties.Resources.ModDefinition_GetAuthorDisplayName___Invalid_signature;
			}

			return Properties.Resources.ModDefinition_GetAuthorDisplayName___Unsigned;
		}

		/// <summary>
		/// The card JSON has two parts: metadata from GetMetadata, and signature data verified
		/// against the session's current trust service. The same mod can therefore render
		/// differently as trust changes.
		/// </summary>
		public JsonBundle GetCardBundle()
		{
			JsonBundle cardBundle = new JsonBundle()
				.Add("metadata", GetMetadata().ToBundle());
			SignatureTrustService trustService = SessionOverrides.CurrentOverrides.SignatureTrustService;
			var signature = SignatureInfo;
			JsonBundle signatureData = CreateSignatureBundle(signature, trustService);
			cardBundle
				.Add("signature", signatureData);
			return cardBundle;
		}

		/// <summary>
		/// Public and static so signature JSON can be built for any SignatureInfo; the author name
		/// follows the same three cases as GetAuthorDisplayName.
		/// </summary>
		public static JsonBundle CreateSignatureBundle(SignatureInfo signatureInfo, SignatureTrustService trustService)
		{
			var verification = signatureInfo.VerifySignature(trustService);
			var signatureStatus = verification.SignatureStatus;
			var verifiedSignature = verification.VerifiedSignature;
			var error = verification.Error;
			string authorDisplayName;
			if (verifiedSignature != null)
			{
				authorDisplayName = verifiedSignature.SignerInfo.DisplayInfo.DisplayName;
			}
			else if (error != null)
			{
				authorDisplayName = Properties.Resources.ModDefinition_GetAuthorDisplayName___Invalid_signature;
			}
			else
			{
				authorDisplayName = Properties.Resources.ModDefinition_GetAuthorDisplayName___Unsigned;
			}

			// Subject is an empty string rather than null when nothing was verified.
			string subject = verifiedSignature?.Subject ?? string.Empty;

			return new JsonBundle()
				.Add("authorDisplayName", authorDisplayName)
				.Add("subject", subject)
				.Add("status", signatureStatus)
				.Add("verifiedSignature", verifiedSignature?.ToBundle()) // Nullable value is supported
				.Add("unverifiedSignature", error?.ToBundle())
				.Add("invalidReason", error?.Message)
				.Add("hash", signatureInfo.TypedHash.Hash.HashString);
		}

		/// <summary>
		/// The hash passed here is the content hash, the same value the cache keys on.
		/// </summary>
		public ModMetadata GetMetadata()
		{
			return new ModMetadata(Id, Name, Version, ApiVersion, Hash, GetSvgIconBytes());
		}

		/// <summary>
		/// Only these two values are written, and their names must match those read in the
		/// serialization constructor; CacheKey is rebuilt there.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Signature", signature);
			info.AddValue("ExecutableModDefinition", executableModDefinition);
		}

		public SvgReadResult GetSvgIcon()
		{
			return new SvgReadResult(GetSvgIconBytes());
		}

		public byte[] GetSvgIconBytes()
		{
			return executableModDefinition.IconBytes;
		}

		/// <summary>
		/// Gate for executable content: returns null unless the session's trust service trusts this
		/// mod.
		/// </summary>
		public ExecutableModDefinition GetTrustedModDefinition()
		{
			SignatureTrustService trustService = SessionOverrides.CurrentOverrides.SignatureTrustService;
			if (!IsTrusted(trustService))
			{
				return null;
			}

			return executableModDefinition;
		}

		/// <summary>
		/// A null argument falls back to the session's current trust service.
		/// </summary>
		public bool IsTrusted(SignatureTrustService trustService = null)
		{
			if (trustService == null)
			{
				trustService = SessionOverrides.CurrentOverrides.SignatureTrustService;
			}

			return SignatureInfo.IsTrusted(trustService);
		}

		/// <summary>
		/// Throws while CommandHistory is executing, so it must be called outside a command
		/// transaction. It first lets the trust service synchronize, then reports trust against
		/// that same service instance.
		/// </summary>
		public bool SyncTrustBeforeAdd()
		{
			if (CommandHistory.IsExecuting)
			{
				throw ExceptionHelper.InvalidOperation(
					"Attempt to synchronize trust inside an transaction", Array.Empty<object>());
			}

			SignatureTrustService trustService = SessionOverrides.CurrentOverrides.SignatureTrustService;
			SignatureInfo.SyncTrustIfNeeded(trustService);
			return IsTrusted(trustService);
		}

		/// <summary>
		/// The path match is ordinal, so case must match exactly; when several entries match, the
		/// first one wins.
		/// </summary>
		public bool TryGetFileEntry(string path, out ModFileSystemEntry entry)
		{
			entry = executableModDefinition.Files.FirstOrDefault((ModFileSystemEntry f) =>
				f.RelativePath.EqualsOrdinal(path));
			return entry != null;
		}

		/// <summary>
		/// Writes the zip payload and signature under mod.zip, the same entry name TryReadFromAsice
		/// expects, so written mods can be read back.
		/// </summary>
		public void WriteAsiceZip(Stream stream)
		{
			new AsicContainer(executableModDefinition.ModZipBytes, signature)
				.WriteAsiceZip(stream, AsiceContainerEntryModZip);
		}

		/// <summary>
		/// Encodes the digest string as UTF-8, converts it to URL-friendly base64 and truncates to
		/// 20 characters. For example, a 30-byte digest string gives 40 base64 characters, of which
		/// the first 20 are kept.
		/// </summary>
		private static string ComputeCacheKey(ExecutableModDefinition executableModDefinition)
		{
			return Strings.Truncate(Encoding.UTF8.GetBytes(executableModDefinition.TrustHash.DigestValue)
				.AsUrlFriendlyBase64String(), 20);
		}

		private static ModDefinition CreateUnsigned(ExecutableModDefinition executableModDefinition)
		{
			return new ModDefinition(executableModDefinition, null);
		}

		/// <summary>
		/// The result of reading a mod definition.
		/// </summary>
		public class ReadResult : IModCardData
		{
			/// <summary>
			/// Issues is normalized to an empty array, so callers can read Issues.Length without a
			/// null check.
			/// </summary>
			private ReadResult(ModDefinition modDefinition, ModMetadata modMetadata, byte[] modIconSvgBytes,
				string[] issues)
			{
				SvgIconBytes = modIconSvgBytes;
				Issues = issues ?? Array.Empty<string>();
				Metadata = modMetadata;
				ModDefinition = modDefinition;
			}

			public string[] Issues { get; }

			/// <summary>
			/// Valid only with a full definition and no issues; a result carrying metadata alone is
			/// never valid.
			/// </summary>
			public bool IsValid => ModDefinition != null && Issues.Length == 0;

			public ModMetadata Metadata { get; }

			public ModDefinition ModDefinition { get; }

			public byte[] SvgIconBytes { get; }

			/// <summary>
			/// Success case: metadata and icon are derived from the definition and the issue list
			/// is empty.
			/// </summary>
			public static ReadResult Create(ModDefinition modDefinition)
			{
				return new ReadResult(modDefinition, modDefinition.GetMetadata(), modDefinition.GetSvgIconBytes(),
					null);
			}

			/// <summary>
			/// Partial case, used when the payload was readable enough to yield metadata and
			/// possibly an icon.
			/// </summary>
			public static ReadResult Create(ModMetadata metadata, byte[] modIconSvgBytes, params string[] issues)
			{
				return new ReadResult(null, metadata, modIconSvgBytes, issues);
			}

			/// <summary>
			/// Failure carrying nothing but issues; Metadata and SvgIconBytes stay null.
			/// </summary>
			public static ReadResult Create(params string[] issues)
			{
				return new ReadResult(null, null, null, issues);
			}

			public byte[] GetCertificateBytes()
			{
				return ModDefinition?.GetCertificateBytes();
			}

			/// <summary>
			/// Without a definition there is no signature to verify, so the card falls back to
			/// whatever metadata exists (possibly none) and an unknown-user author.
			/// </summary>
			public JsonBundle GetCardBundle()
			{
				if (ModDefinition != null)
				{
					return ModDefinition.GetCardBundle();
				}

				JsonBundle cardBundle = new JsonBundle()
					.Add("metadata", GetMetadata()?.ToBundle());
				JsonBundle signatureData = new JsonBundle()
					.Add("authorDisplayName",
						Properties.Resources.ModDefinition_GetAuthorDisplayName___Unknown_user);
				cardBundle
					.Add("signature", signatureData);
				return cardBundle;
			}

			public ModMetadata GetMetadata()
			{
				return Metadata;
			}

			public SvgReadResult GetSvgIcon()
			{
				return new SvgReadResult(SvgIconBytes);
			}
		}

		/// <summary>
		/// The mode of a visualization mod axis.
		/// </summary>
		public enum AxisMode
		{
			/// <summary>
			/// An axis mode where a continuous value can be chosen.
			/// </summary>
			Continuous,

			/// <summary>
			/// An axis mode where a categorical value can be chosen.
			/// </summary>
			Categorical,

			/// <summary>
			/// An axis mode where both continous and categorical value can be chosen.
			/// </summary>
			Dual,

			/// <summary>
			/// An axis mode where multiple continous value can be chosen.
			/// </summary>
			MultipleContinuous
		}

		/// <summary>
		/// The placement for the axis.
		/// </summary>
		[Serializable]
		[PersistenceVersion(47, 0)]
		[PersistenceCompatibilityTypeAdded(47, 0)]
		public enum AxisPlacement
		{
			/// <summary>
			/// No placement is defined.
			/// </summary>
			None,

			/// <summary>
			/// The bottom placement for the axis.
			/// </summary>
			Bottom,

			/// <summary>
			/// The left placement for the axis.
			/// </summary>
			Left,

			/// <summary>
			/// The top placement for the axis.
			/// </summary>
			Top,

			/// <summary>
			/// The right placement for the axis.
			/// </summary>
			Right
		}

		/// <summary>
		/// The data type of an axis.
		/// </summary>
		public enum DataType
		{
			/// <summary>
			/// Indicates that the axis value should be numeric.
			/// </summary>
			Number,

			/// <summary>
			/// Indicates that the axis value should be string.
			/// </summary>
			String
		}
	}
}
