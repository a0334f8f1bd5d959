/*
 * Registers GeoJSON files with the data import machinery. It offers the .geojson extension, scores
 * files by name alone, and builds GeoJsonFileDataSource instances with or without a file handle.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Diagnostics;
using System.IO;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson
{
	internal sealed class GeoJsonFileDataSourceFactory : FileDataSourceFactory<GeoJsonFileDataSource>
	{
		public GeoJsonFileDataSourceFactory() : base(DataSourceTypeIdentifiers.GeoJsonFileDataSource, LicensedFeatures.OpenFileData)
		{
		}

		internal override IList<SupportedFileExtension> SupportedFileExtensions
		{
			get
			{
				// A new list is built on each read of the property.
				return new List<SupportedFileExtension> { new SupportedFileExtension(Resources.FileTypeDescription_GeoJsonFiles, "geojson") };
			}
		}

		internal override DataSource Create()
		{
			return new GeoJsonFileDataSource();
		}

		internal override FileDataSource Create(IFileHandle fileHandle)
		{
			return new GeoJsonFileDataSource(fileHandle);
		}

		/// <summary>
		/// GeoJSON sources may be created from the web client.
		/// </summary>
		internal override bool CanCreateDataSourceInWebClient() { return true; }

		/// <summary>
		///  Match is 50 when matching file name extension.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="read"></param>
		/// <returns></returns>
		internal override int GetFileFormatMatchCore(string fileName, Func<Stream> read)
		{
			// The test ignores case and never calls read, so file content is not inspected. For
			// example, "Map.GeoJSON" scores 50, while "map.json" scores 0 even if it holds
			// GeoJSON.
			if (fileName.EndsWith(".geojson", StringComparison.OrdinalIgnoreCase))
				return 50;

			return 0;
		}

		/// <summary>
		/// This method is not supported. <see cref="GetFileFormatMatchCore(string,Func{Stream})"/>
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		[DebuggerNonUserCode]
		protected override int GetFileFormatMatchCore(string fileName)
		{
			// This single-argument overload always throws, so callers must use the overload that
			// also takes the stream delegate.
			throw ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
		}
	}
}
