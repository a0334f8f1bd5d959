/*
 * Turns a mod package (a zip holding a JSON manifest plus the files it lists) into an immutable,
 * serializable definition, and turns the manifest's axis, property and legend settings into the
 * visual's runtime objects. A definition is built one of four ways: from a manifest and in-memory
 * files (a zip is written for them), from an existing zip via TryRead, from a manifest on disk via
 * TryCreateFromManifestFile, or from uploaded files. Each path ends in the private constructor,
 * which copies manifest values into read-only fields and defers the trust hash over the zip bytes
 * until first use. Serialization keeps only the manifest JSON, the files and the zip bytes, and
 * rebuilds every other field by parsing the JSON again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// Used in addition to the public API <see cref="ModDefinition"/> and is
	/// responsible for reading a 'mod definition' zip-file.
	/// </summary>
	[NotPersisted]
	[Immutable]
	[Serializable]
	internal sealed class ExecutableModDefinition : ISerializable
	{
		/// <summary>
		/// Reserved axis name: GetAxisAutoConfigOptions and GetAxisDataTypes send this name to the
		/// color axis instead of looking it up in Axes.
		/// </summary>
		public const string ColorAxisName = "Color";

		private const string ManifestFileName = "mod-manifest.json";

		private readonly Version apiVersion;
		private readonly AxisDefinition[] axes;
		private readonly ModColorAxis colorAxis;
		private readonly string[] externalResources;
		private readonly ModFileSystemEntry[] files;
		private readonly string icon;
		private readonly string id;
		private readonly ModLegend legend;
		/// <summary>
		/// Manifest text produced by ModManifest.ToJson; it is the form that Write stores,
		/// WriteHashInputBytes hashes and GetObjectData serializes.
		/// </summary>
		private readonly string manifestJson;
		/// <summary>
		/// Exact package bytes; the trust hash and the signature are computed from these, not from
		/// the files array.
		/// </summary>
		private readonly ChunkedArray<byte> modZipBytes;
		private readonly string name;
		private readonly Property[] properties;
		private readonly Lazy<Hash> trustHash;
		private readonly Version version;
		private readonly bool hasTooltips;

		private ExecutableModDefinition( ChunkedArray<byte> modZipBytes, ModManifest manifest, ModFileSystemEntry[] files )
		{
			name = manifest.Name;
			id = manifest.Id;
			version = manifest.Version;
			apiVersion = manifest.ApiVersion;
			// Each manifest property and axis bundle becomes a parsed wrapper here, so a bad axis
			// mode fails at construction rather than later.
			properties = manifest.Properties.Select( e => new Property( e ) ).ToArray();
			colorAxis = manifest.ColorAxis != null ? new ModColorAxis( manifest.ColorAxis ) : null;
			axes = manifest.Axes.Select( e => new AxisDefinition( e ) ).ToArray();
			icon = manifest.Icon;
			manifestJson = manifest.ToJson();
			legend = manifest.Legend != null ? new ModLegend( manifest.Legend ) : null;
			externalResources = manifest.ExternalResources;
			hasTooltips = manifest.Tooltip != null && manifest.Tooltip.GetBool( "enabled", false );
			this.modZipBytes = modZipBytes;
			this.files = files;
			// Lazy, so the package is hashed only when TrustHash is first read, and then only once
			// per instance.
			trustHash = new Lazy<Hash>( ComputeTrustHashString );
		}

		/// <summary>
		/// Restores from the manifest JSON rather than from fields, so everything derived from the
		/// manifest is recomputed. Legend and hasTooltips are set here from the manifest as well.
		/// </summary>
		private ExecutableModDefinition( SerializationInfo info, StreamingContext context )
		{
			if ( !ModManifest.TryParse( info.GetString( "ManifestJson" ), out var manifest, out _, false, false ) )
				throw ExceptionHelper.InvalidOperation( "Unable to parse serialized manifest" );

			name = manifest.Name;
			id = manifest.Id;
			version = manifest.Version;
			apiVersion = manifest.ApiVersion;
			properties = manifest.Properties.Select( e => new Property( e ) ).ToArray();
			colorAxis = manifest.ColorAxis != null ? new ModColorAxis( manifest.ColorAxis ) : null;
			axes = manifest.Axes.Select( e => new AxisDefinition( e ) ).ToArray();
			icon = manifest.Icon;
			manifestJson = manifest.ToJson();
			externalResources = manifest.ExternalResources;
			legend = manifest.Legend != null ? new ModLegend( manifest.Legend ) : null;
			hasTooltips = manifest.Tooltip != null && manifest.Tooltip.GetBool( "enabled", false );
			// Zip bytes are stored as a plain array and wrapped back into a chunked array, so
			// TrustHash after deserialization hashes the same bytes.
			modZipBytes = ChunkedArray<byte>.FromArray( (byte[]) info.GetValue( "ZipBytes", typeof( byte[] ) ) );
			files = (ModFileSystemEntry[]) info.GetValue( "Files", typeof( ModFileSystemEntry[] ) );
			trustHash = new Lazy<Hash>( ComputeTrustHashString );
		}

		public Version ApiVersion => apiVersion;

		public AxisDefinition[] Axes => axes;

		public ModColorAxis ColorAxis => colorAxis;

		public bool HasTooltips => hasTooltips;

		public string[] ExternalResources => externalResources;

		public ModFileSystemEntry[] Files => files;

		/// <summary>
		/// Picks the first file whose relative path matches the manifest icon ordinally; null when
		/// the icon is not among the files.
		/// </summary>
		public byte[] IconBytes => files.FirstOrDefault( f => f.RelativePath.EqualsOrdinal( icon ) )?.Data;

		public string Id => id;

		public ModLegend Legend => legend;

		public string Name => name;

		public Property[] Properties => properties;

		public Hash TrustHash => trustHash.Value;

		public ChunkedArray<byte> ModZipBytes => modZipBytes;

		public Version Version => version;

		/// <summary>
		/// Writes a new zip with the manifest first and then each file in array order, so the
		/// resulting bytes, and the trust hash, depend on that order and on the manifest's JSON
		/// text.
		/// </summary>
		public static ExecutableModDefinition Create( ModManifest manifest, ModFileSystemEntry[] files )
		{
			using ( var zipStream = new ChunkedMemoryStream() )
			using ( var zipWriter = new ZipWriter( zipStream, true ) )
			{
				using ( var manifestStream = zipWriter.Stream4Entry( ManifestFileName ) )
				using ( var writer = new StreamWriter( manifestStream, new UTF8Encoding( false ) ) )
				{
					writer.Write( manifest.ToJson() );
				}

				foreach ( var file in files )
				{
					using ( var entryStream = zipWriter.Stream4Entry( file.RelativePath ) )
					{
						entryStream.Write( file.Data, 0, file.Data.Length );
					}
				}

				// Close runs before the bytes are taken, so the finished archive is what gets
				// hashed.
				zipWriter.Close();
				return Create( zipStream.ToChunkedArray(), manifest, files );
			}
		}

		public static ExecutableModDefinition Create( ChunkedArray<byte> modZipBytes, ModManifest manifest, ModFileSystemEntry[] files )
		{
			return new ExecutableModDefinition( modZipBytes, manifest, files );
		}

		/// <summary>
		/// Every file named in the manifest must be a key of data; a missing key throws from the
		/// dictionary indexer before any definition is built.
		/// </summary>
		public static ExecutableModDefinition CreateFromUploadedFiles( Dictionary<string, byte[]> data, string manifestJson )
		{
			var entries = new List<ModFileSystemEntry>();
			if ( !ModManifest.TryParse( manifestJson, out var manifest, out var issues, false, false ) )
				throw ExceptionHelper.InvalidOperation( Resources.ModVisualizationWebView_ErrorNotificationSummary_ManifestIsNotValid, string.Join( Environment.NewLine, issues ) );

			foreach ( var file in manifest.Files )
			{
				var entry = new ModFileSystemEntry( file, data[file], null );
				entries.Add( entry );
			}

			return Create( Robustness.ValidateNotNull( manifest ), entries.ToArray() );
		}

		/// <summary>
		/// Maps a manifest axis mode to a configuration: Continuous gives one numeric axis,
		/// MultipleContinuous a numeric axis taking several measures, Dual a general axis
		/// preferring preferredDualMode. Those three apply the data type flags and the split flag;
		/// Categorical applies neither. Any other mode throws NotSupported.
		/// </summary>
		public static AxisConfiguration From( ModDefinition.AxisMode mode, AxisMode preferredDualMode, ModAxisDataTypes dataTypes, bool supportsSplit = false )
		{
			AxisConfiguration configuration;
			switch ( mode )
			{
				case ModDefinition.AxisMode.Continuous:
					configuration = AxisConfiguration.NumericOnlySingleAxis();
					dataTypes.ApplyTo( configuration );
					configuration.SupportsSplit = supportsSplit;
					break;
				case ModDefinition.AxisMode.MultipleContinuous:
					configuration = AxisConfiguration.NumericOnlyMultipleAxis( false, true, false, false );
					dataTypes.ApplyTo( configuration );
					configuration.SupportsSplit = supportsSplit;
					break;
				case ModDefinition.AxisMode.Categorical:
					configuration = AxisConfiguration.CategoricalAxis();
					break;
				case ModDefinition.AxisMode.Dual:
					configuration = AxisConfiguration.GeneralSingleAxis( preferredDualMode );
					dataTypes.ApplyTo( configuration );
					configuration.SupportsSplit = supportsSplit;
					break;
				default:
					throw ExceptionHelper.NotSupported( "Unsupported axis mode" );
			}

			return configuration;
		}

		/// <summary>
		/// Loads a manifest from disk and reads the files it lists relative to the manifest's
		/// folder. All unreadable or out-of-folder files are collected and returned together as
		/// issues, and no definition is made.
		/// </summary>
		public static bool TryCreateFromManifestFile( string manifestFilePath, out ExecutableModDefinition executableModDefinition, out string[] issues )
		{
			executableModDefinition = null;
			if ( !ModManifest.TryLoadFromFile( manifestFilePath, out var manifest, out issues ) )
				return false;

			var entries = new List<ModFileSystemEntry>();
			var readIssues = new List<string>();
			var modFolder = Path.GetDirectoryName( manifestFilePath );
			// With no directory part in the path no files are read, so the definition is created
			// with an empty files array.
			if ( !string.IsNullOrEmpty( modFolder ) )
			{
				foreach ( var file in manifest.Files )
				{
					var filePath = Path.Combine( modFolder, file );
					// Rejects manifest entries that escape the mod folder, e.g. "../other/x.js",
					// before any bytes are read.
					if ( IsInsideFolder( modFolder, filePath ) && TryReadAllBytes( filePath, out var content ) )
						entries.Add( new ModFileSystemEntry( file, content, null ) );
					else
						readIssues.Add( Resources.ExecutableModDefinition_TryCreateFromManifestFile_CouldNotReadFileSpecifiedInManifest.Printf( filePath ) );
				}
			}

			if ( readIssues.Count > 0 )
			{
				issues = readIssues.ToArray();
				return false;
			}

			executableModDefinition = Create( manifest, entries.ToArray() );
			return true;
		}

		/// <summary>
		/// Buffers the whole stream into memory first, because the zip reader and the trust hash
		/// both need the full byte array.
		/// </summary>
		public static ReadResult TryRead( Stream stream )
		{
			using ( var buffer = new ChunkedMemoryStream() )
			{
				return TryRead( InternalIOUtilities.CopyContentTo( stream, buffer ).ToChunkedArray() );
			}
		}

		/// <summary>
		/// Outcomes: no manifest gives issues only; a manifest that fails strict parsing but passes
		/// lenient parsing gives metadata and icon bytes with the strict issues; a strict manifest
		/// with missing files gives metadata and missing-file issues; otherwise a full definition.
		/// Only the last has a ModDefinition.
		/// </summary>
		public static ReadResult TryRead( ChunkedArray<byte> zipBytes )
		{
			using ( var zipStream = new ChunkedMemoryStream( zipBytes ) )
			{
				// Position is reset so the reader starts at the first byte of the archive.
				zipStream.Position = 0L;
				using ( var zipReader = new ZipReader( zipStream ) )
				{
					// Returns an entry with null Data for a path absent from the zip instead of
					// throwing, so missing files can be reported as a list.
					ModFileSystemEntry ReadEntry( string relativePath )
					{
						using ( var entryStream = zipReader.Stream4Entry( relativePath ) )
						using ( var buffer = new ChunkedMemoryStream() )
						{
							if ( entryStream == null )
								return new ModFileSystemEntry( relativePath, null, null );

							return new ModFileSystemEntry( relativePath, ( (ChunkedMemoryStream) InternalIOUtilities.CopyContentTo( entryStream, buffer ) ).ToArray(), null );
						}
					}

					ModManifest manifest;
					ModMetadata metadata;
					using ( var manifestStream = zipReader.Stream4Entry( ManifestFileName ) )
					{
						if ( manifestStream == null )
							return ReadResult.Create( Resources.ModDefinition_TryRead___ModFileNotValid_NoManifest.Printf( ManifestFileName ) );

						using ( var reader = new StreamReader( manifestStream, Encoding.UTF8 ) )
						{
							var json = reader.ReadToEnd();
							// Strict parse first; on failure the lenient parse (fourth argument
							// true) is tried only to recover identifying metadata.
							if ( !ModManifest.TryParse( json, out manifest, out var issues, false, false ) )
							{
								if ( !ModManifest.TryParse( json, out manifest, out var lenientIssues, true, false ) )
									return ReadResult.Create( lenientIssues );

								// Reads the icon entry only for this partial result; the full path
								// takes the icon from IconBytes instead.
								var iconBytes = ReadEntry( manifest.Icon ).Data;
								metadata = new ModMetadata( manifest.Id, manifest.Name, manifest.Version, manifest.ApiVersion, "Not Applicable", iconBytes );
								return ReadResult.Create( metadata, iconBytes, issues );
							}
						}
					}

					var entries = manifest.Files.Select( ReadEntry ).ToArray();
					var missingFiles = entries
						.Where( e => e.Data == null )
						.Select( f => Resources.ModDefinition_TryRead___ModFileNotValid_MissingFile.Printf( f ) )
						.ToArray();
					// Missing entries are dropped from the definition but the original zip bytes
					// are kept, so the trust hash still covers the whole package.
					var modDefinition = Create( zipBytes, manifest, entries.Where( e => e.Data != null ).ToArray() );
					metadata = new ModMetadata( modDefinition.Id, modDefinition.Name, modDefinition.Version, modDefinition.ApiVersion, "Not Applicable", null );
					// A definition exists here but is not returned; the caller gets only metadata
					// and the issues, so IsValid is false.
					if ( missingFiles.Length != 0 )
						return ReadResult.Create( metadata, null, missingFiles );

					return ReadResult.Create( modDefinition, metadata );
				}
			}
		}

		/// <summary>
		/// Returns null when the manifest declares no color axis. The legend item visibility is
		/// copied from the manifest default.
		/// </summary>
		public ColorAxis CreateColorAxis()
		{
			if ( colorAxis != null )
			{
				var configuration = From( colorAxis.Mode, colorAxis.PreferredDualMode, colorAxis.DataTypes, colorAxis.AllowNonAggregatingMeasures );
				return new ColorAxis( ColorAxisName, configuration )
				{
					LegendItem = { Visible = colorAxis.LegendItem.VisibleByDefault }
				};
			}

			return null;
		}

		/// <summary>
		/// Yields one property per manifest entry whose type is exactly "string", "integer",
		/// "boolean" or "double"; other types are skipped. Default values are parsed here, so an
		/// unparsable default throws only when the sequence is enumerated; doubles use the
		/// invariant culture, so "1.5" parses everywhere.
		/// </summary>
		public IEnumerable<ModProperty> CreateProperties()
		{
			foreach ( var property in properties )
			{
				if ( "string".EqualsOrdinal( property.Type ) )
					yield return new StringModProperty( property.Name, property.DefaultValue );
				else if ( "integer".EqualsOrdinal( property.Type ) )
					yield return new IntModProperty( property.Name, int.Parse( property.DefaultValue ) );
				else if ( "boolean".EqualsOrdinal( property.Type ) )
					yield return new BoolModProperty( property.Name, bool.Parse( property.DefaultValue ) );
				else if ( "double".EqualsOrdinal( property.Type ) )
					yield return new DoubleModProperty( property.Name, double.Parse( property.DefaultValue, CultureInfo.InvariantCulture ) );
			}
		}

		/// <summary>
		/// Signs the digest of TrustHash, named "mod.zip", not the files themselves, so any change
		/// to the zip bytes alters what is signed.
		/// </summary>
		public ITrustSignature CreateSignature( SigningService signingService )
		{
			var asicManifest = AsicManifest.FromDigestValue( TrustHash.DigestValue, "mod.zip" );
			return signingService.CreateSignature( asicManifest );
		}

		/// <summary>
		/// The color axis result may be null when the manifest has none; for other names First
		/// throws when no axis matches.
		/// </summary>
		public ModAxisAutoConfiguration GetAxisAutoConfigOptions( string axisName )
		{
			if ( ColorAxisName.EqualsOrdinal( axisName ) )
				return ColorAxis?.AutoConfiguration;

			return Axes.First( a => a.Name.EqualsOrdinal( axisName ) ).AutoConfiguration;
		}

		public ModAxisDataTypes GetAxisDataTypes( string axisName )
		{
			if ( ColorAxisName.EqualsOrdinal( axisName ) )
				return ColorAxis?.DataTypes;

			return Axes.First( a => a.Name.EqualsOrdinal( axisName ) ).DataTypes;
		}

		/// <summary>
		/// Only these three values are stored; the serialization constructor must read the same
		/// keys.
		/// </summary>
		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue( "ManifestJson", manifestJson );
			info.AddValue( "Files", files );
			info.AddValue( "ZipBytes", modZipBytes.ToArray() );
		}

		public bool TryGetAxis( string name, out AxisDefinition axis )
		{
			// Ordinal, case-sensitive name match; returns false instead of throwing when absent.
			axis = Axes.FirstOrDefault( a => a.Name.EqualsOrdinal( name ) );
			return axis != null;
		}

		/// <summary>
		/// The folder prefix is concatenated directly to each entry name, so "mods/a/" gives
		/// "mods/a/mod-manifest.json"; manifest first, then files in array order.
		/// </summary>
		public void Write( ZipWriter zipWriter, string normalizedModFolder )
		{
			using ( var manifestStream = zipWriter.Stream4Entry( normalizedModFolder + ManifestFileName ) )
			using ( var writer = new StreamWriter( manifestStream, Encoding.UTF8 ) )
			{
				writer.Write( manifestJson );
			}

			foreach ( var file in files )
			{
				using ( var entryStream = zipWriter.Stream4Entry( normalizedModFolder + file.RelativePath ) )
				{
					entryStream.Write( file.Data, 0, file.Data.Length );
				}
			}
		}

		/// <summary>
		/// Writes manifest UTF-8 bytes followed by each file's data with no separators or names
		/// between them, a different input from the zip bytes used by TrustHash.
		/// </summary>
		public void WriteHashInputBytes( ChunkedMemoryStream ms )
		{
			var manifestBytes = Encoding.UTF8.GetBytes( manifestJson );
			ms.Write( manifestBytes, 0, manifestBytes.Length );
			foreach ( var file in files )
			{
				ms.Write( file.Data, 0, file.Data.Length );
			}
		}

		/// <summary>
		/// Both paths are made absolute, so ".." segments are resolved before comparing.
		/// </summary>
		private static bool IsInsideFolder( string folder, string filePath )
		{
			var root = Path.GetFullPath( folder );
			// The trailing separator keeps a sibling such as "C:\mods2\f.js" from matching root
			// "C:\mods"; the comparison ignores case.
			if ( !root.EndsWith( Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal ) )
				root += Path.DirectorySeparatorChar;

			return Path.GetFullPath( filePath ).StartsWith( root, StringComparison.OrdinalIgnoreCase );
		}

		/// <summary>
		/// Only IOException is turned into a false return with null content.
		/// </summary>
		private static bool TryReadAllBytes( string filePath, out byte[] content )
		{
			try
			{
				content = File.ReadAllBytes( filePath );
				return true;
			}
			catch ( IOException )
			{
			}

			content = null;
			return false;
		}

		private Hash ComputeTrustHashString()
		{
			return Hash.Compute( modZipBytes );
		}

		public sealed class Property
		{
			public string DefaultValue { get; }
			public string Name { get; }
			public string Type { get; }

			/// <summary>
			/// Each value is read as a string as written in the manifest; CreateProperties does the
			/// typed conversion.
			/// </summary>
			public Property( JsonBundle propertyBundle )
			{
				Name = propertyBundle.GetString( "name" );
				Type = propertyBundle.GetString( "type" );
				DefaultValue = propertyBundle.GetString( "defaultValue" );
			}
		}

		public sealed class AxisDefinition
		{
			public bool AllowNonAggregatingMeasures { get; }
			public ModAxisAutoConfiguration AutoConfiguration { get; }
			public ModAxisDataTypes DataTypes { get; }
			public ModAxisDropTarget DropTarget { get; }
			public ModAxisLegendItem LegendItem { get; }
			public ModDefinition.AxisMode Mode { get; }
			public string Name { get; }

			public ModDefinition.AxisPlacement Placement { get; }
			public AxisMode PreferredDualMode { get; }
			public ModAxisPropertyControl PropertyControl { get; }

			public AxisDefinition( JsonBundle axisBundle )
			{
				Name = axisBundle.GetString( "name" );
				// Case-insensitive parse of the mode; an unknown or absent mode makes Enum.Parse
				// throw.
				var mode = (ModDefinition.AxisMode) Enum.Parse( typeof( ModDefinition.AxisMode ), axisBundle.GetString( "mode" ), true );
				axisBundle.TryGet( "allowMultipleMeasures", out bool allowMultipleMeasures );
				// A continuous axis with allowMultipleMeasures true becomes MultipleContinuous,
				// e.g. mode "continuous" plus true gives MultipleContinuous; other modes ignore
				// the flag.
				Mode = mode == ModDefinition.AxisMode.Continuous && allowMultipleMeasures ? ModDefinition.AxisMode.MultipleContinuous : mode;
				var preferredDualMode = axisBundle.GetString( "preferredDualMode", "categorical" );
				// Any value other than "categorical", including an unknown one, means Continuous; a
				// missing value means Categorical.
				PreferredDualMode = "categorical".EqualsOrdinal( preferredDualMode ) ? AxisMode.Categorical : AxisMode.Continuous;
				// A missing placement is parsed as "none".
				Placement = (ModDefinition.AxisPlacement) Enum.Parse( typeof( ModDefinition.AxisPlacement ), axisBundle.GetString( "placement" ) ?? "none", true );

				var dropTargetBundle = axisBundle.GetBundle( "dropTarget" );
				if ( dropTargetBundle != null )
					DropTarget = new ModAxisDropTarget( dropTargetBundle );

				// Created even when the bundle is absent, so LegendItem, PropertyControl,
				// AutoConfiguration and DataTypes are non-null; DropTarget alone may be null.
				LegendItem = new ModAxisLegendItem( axisBundle.GetBundle( "legendItem" ) );

				PropertyControl = new ModAxisPropertyControl( axisBundle.GetBundle( "propertyControl" ), Name );

				AutoConfiguration = new ModAxisAutoConfiguration( axisBundle.GetBundle( "automaticConfiguration" ) );

				DataTypes = new ModAxisDataTypes( axisBundle.GetBundle( "dataTypes" ) );

				AllowNonAggregatingMeasures = axisBundle.GetBool( "allowNonAggregatingMeasures", false );
			}

			public ModAxis CreateModAxis()
			{
				// The allowNonAggregatingMeasures flag is passed as the split support flag of the
				// configuration.
				var configuration = From( Mode, PreferredDualMode, DataTypes, AllowNonAggregatingMeasures );
				return new ModAxis( Name, configuration, Placement )
				{
					LegendItem = { Visible = LegendItem.VisibleByDefault }
				};
			}

			/// <summary>
			/// Dual counts as both categorical and continuous; MultipleContinuous counts as
			/// continuous only.
			/// </summary>
			public bool SupportsCategorical() => Mode.Equals( ModDefinition.AxisMode.Dual ) || Mode.Equals( ModDefinition.AxisMode.Categorical );


			public bool SupportsContinuous() => Mode.Equals( ModDefinition.AxisMode.Dual ) || Mode.Equals( ModDefinition.AxisMode.Continuous ) || Mode.Equals( ModDefinition.AxisMode.MultipleContinuous );
		}

		public sealed class ModColorAxis
		{
			public bool AllowNonAggregatingMeasures { get; }
			public ModAxisAutoConfiguration AutoConfiguration { get; }
			public ModAxisDataTypes DataTypes { get; }
			public ModAxisDropTarget DropTarget { get; }
			public ModAxisLegendItem LegendItem { get; }
			public ModDefinition.AxisMode Mode { get; }

			public AxisMode PreferredDualMode { get; }

			/// <summary>
			/// Unlike AxisDefinition, there is no name, placement or property control, and
			/// allowMultipleMeasures is not read, so the mode is kept as written.
			/// </summary>
			public ModColorAxis( JsonBundle axisBundle )
			{
				var mode = (ModDefinition.AxisMode) Enum.Parse( typeof( ModDefinition.AxisMode ), axisBundle.GetString( "mode" ), true );
				Mode = mode;
				var preferredDualMode = axisBundle.GetString( "preferredDualMode", "categorical" );
				PreferredDualMode = "categorical".EqualsOrdinal( preferredDualMode ) ? AxisMode.Categorical : AxisMode.Continuous;

				var dropTargetBundle = axisBundle.GetBundle( "dropTarget" );
				if ( dropTargetBundle != null )
					DropTarget = new ModAxisDropTarget( dropTargetBundle );
				LegendItem = new ModAxisLegendItem( axisBundle.GetBundle( "legendItem" ) );
				AutoConfiguration = new ModAxisAutoConfiguration( axisBundle.GetBundle( "automaticConfiguration" ) );
				DataTypes = new ModAxisDataTypes( axisBundle.GetBundle( "dataTypes" ) );
				AllowNonAggregatingMeasures = axisBundle.GetBool( "allowNonAggregatingMeasures", false );
			}
		}

		public sealed class ModAxisLegendItem
		{
			public string Title { get; }
			public bool VisibleByDefault { get; }

			/// <summary>
			/// Visible when the bundle or its value is missing, or the value is exactly "visible";
			/// any other value, such as "hidden", hides it.
			/// </summary>
			public ModAxisLegendItem( JsonBundle legendItemBundle )
			{
				var defaultVisibility = legendItemBundle?.GetString( "defaultVisibility" );
				VisibleByDefault = defaultVisibility == null || "visible".EqualsOrdinal( defaultVisibility );
				Title = legendItemBundle?.GetString( "title" );
			}
		}

		public sealed class ModAxisPropertyControl
		{
			public string Title { get; }
			public bool Visible { get; }

			public ModAxisPropertyControl( JsonBundle propertyControlBundle, string defaultTitle )
			{
				var visibility = propertyControlBundle?.GetString( "visibility" );
				Visible = visibility == null || "visible".EqualsOrdinal( visibility );
				// Falls back to the axis name when no title is given.
				Title = propertyControlBundle?.GetString( "title" ) ?? defaultTitle;
			}
		}

		public sealed class ModAxisAutoConfiguration
		{
			public string ExpressionHeuristics { get; }
			/// <summary>
			/// Only the exact value "none" disables auto-configuration; a missing bundle gives
			/// "default", which is enabled.
			/// </summary>
			public bool IsAutoConfigureEnabled => !"none".EqualsOrdinal( ExpressionHeuristics );
			public int Priority { get; }

			public ModAxisAutoConfiguration( JsonBundle bundle )
			{
				ExpressionHeuristics = bundle?.GetString( "expressionHeuristics" ) ?? "default";
				Priority = bundle?.GetInt( "priority" ) ?? 0;
			}
		}

		public sealed class ModAxisDataTypes
		{
			public bool AllowBoolean { get; }

			public bool AllowDateTime { get; }
			public bool AllowNumeric { get; }
			public bool AllowString { get; }
			public bool AllowTimeSpan { get; }

			public ModAxisDataTypes( JsonBundle bundle )
			{
				// Numeric is allowed unless turned off; every other type is off unless turned on,
				// so a missing bundle gives numeric only.
				AllowNumeric = bundle?.GetBool( "allowNumeric", true ) ?? true;
				AllowBoolean = bundle?.GetBool( "allowBoolean" ) ?? false;
				AllowDateTime = bundle?.GetBool( "allowDateTime" ) ?? false;
				AllowString = bundle?.GetBool( "allowString" ) ?? false;
				AllowTimeSpan = bundle?.GetBool( "allowTimeSpan" ) ?? false;
			}

			public void ApplyTo( AxisConfiguration configuration )
			{
				configuration.SupportsNumeric = AllowNumeric;
				configuration.SupportsDateTime = AllowDateTime;
				configuration.SupportsBoolean = AllowBoolean;
				configuration.SupportsString = AllowString;
				configuration.SupportsTimeSpan = AllowTimeSpan;
			}
		}

		public sealed class ModLegend
		{
			public LegendDock Dock { get; }
			public bool VisibleByDefault { get; }

			public ModLegend( JsonBundle bundle )
			{
				// Any placement other than exactly "left", including a missing one, docks right.
				Dock = "left".EqualsOrdinal( bundle.GetString( "defaultPlacement" ) ) ? LegendDock.Left : LegendDock.Right;
				// Visible unless the value is exactly "hidden", the reverse default rule from
				// ModAxisLegendItem.
				VisibleByDefault = !"hidden".EqualsOrdinal( bundle.GetString( "defaultVisibility" ) );
			}
		}

		public sealed class ModAxisDropTarget
		{
			public string Description { get; }
			public string Icon { get; }

			public ModAxisDropTarget( JsonBundle dropTargetBundle )
			{
				Icon = dropTargetBundle.GetString( "icon" );
				Description = dropTargetBundle.GetString( "description" );
			}
		}

		public class ReadResult
		{
			private ReadResult( ExecutableModDefinition modDefinition, ModMetadata modMetadata, byte[] modIconSvgBytes, string[] issues )
			{
				SvgIconBytes = modIconSvgBytes;
				// Issues is never null, so callers can test Length directly.
				Issues = issues ?? Array.Empty<string>();
				Metadata = modMetadata;
				ModDefinition = modDefinition;
			}

			public string[] Issues { get; }
			/// <summary>
			/// Valid only with a definition and zero issues; the partial results from TryRead
			/// always fail this test.
			/// </summary>
			public bool IsValid => ModDefinition != null && Issues.Length == 0;
			public ModMetadata Metadata { get; }
			public ExecutableModDefinition ModDefinition { get; }
			public byte[] SvgIconBytes { get; }

			public static ReadResult Create( ExecutableModDefinition modDefinition, ModMetadata metadata )
			{
				// The icon comes from the definition's files, so it is null when the manifest icon
				// path matches no file.
				return new ReadResult( modDefinition, metadata, modDefinition.IconBytes, null );
			}

			public static ReadResult Create( ModMetadata metadata, byte[] modIconSvgBytes, params string[] issues )
			{
				return new ReadResult( null, metadata, modIconSvgBytes, issues );
			}

			public static ReadResult Create( params string[] issues )
			{
				return new ReadResult( null, null, null, issues );
			}
		}
	}
}
