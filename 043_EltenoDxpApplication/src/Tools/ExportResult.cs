using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mime;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Tools
{
	/// <summary>
	/// The files an export tool produces, held in memory as parts with relative paths. Either
	/// the framework takes the result (a web client offers it as a download; see
	/// <see cref="CanFrameworkHandleResult"/>) or it is saved into a folder with
	/// <see cref="Save"/>. The first part added is the main part.
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class ExportResult : IDisposable, IEnumerable<ExportResultPart>
	{
		private readonly List<ExportResultPart> parts = new List<ExportResultPart>();

		public ExportResult()
		{
			Id = Guid.NewGuid();
		}

		/// <summary>
		/// Identifies the result, for instance in the URL a web client downloads it from.
		/// </summary>
		public Guid Id { get; }

		/// <summary>
		/// Whether the framework can take the result itself; when false the tool saves the files
		/// (or asks where to) on its own.
		/// </summary>
		public bool CanFrameworkHandleResult { get; set; }

		/// <summary>
		/// Whether the framework should take the result rather than leave it to the tool.
		/// </summary>
		public bool ShouldFrameworkHandleResult { get; set; }

		/// <summary>
		/// The first part added, or null while there is none.
		/// </summary>
		public ExportResultPart MainPart => parts.FirstOrDefault();

		/// <summary>
		/// The relative URI of the main part as text, safe to put into a URL path; empty while
		/// there is no part.
		/// </summary>
		public string MainPartSafeUri => MainPart?.Uri.OriginalString ?? string.Empty;

		/// <summary>
		/// Adds a part at the relative path (folders separated by '/'). Returns null when the
		/// path is empty or already taken.
		/// </summary>
		public ExportResultPart AddPart(string relativePath, ContentType contentType)
		{
			if (string.IsNullOrEmpty(relativePath) || parts.Any(p => p.RelativePath.Equals(relativePath, StringComparison.OrdinalIgnoreCase)))
			{
				return null;
			}

			var part = new ExportResultPart(relativePath, contentType ?? new ContentType(MediaTypeNames.Application.Octet));
			parts.Add(part);
			return part;
		}

		/// <summary>
		/// Adds a part made beforehand. Returns false when its path is empty or already taken.
		/// </summary>
		public bool AddPart(ExportResultPart part)
		{
			Robustness.ValidateArgumentNotNull(nameof(part), part);
			if (string.IsNullOrEmpty(part.RelativePath) || parts.Any(p => p.RelativePath.Equals(part.RelativePath, StringComparison.OrdinalIgnoreCase)))
			{
				return false;
			}

			parts.Add(part);
			return true;
		}

		/// <summary>
		/// The relative URI of a part at the relative path (folders separated by '/'), each
		/// folder and file name escaped.
		/// </summary>
		public static Uri CreateUriFromPath(string relativePath)
		{
			return new Uri(string.Join("/", Array.ConvertAll(relativePath.Split('/'), Uri.EscapeDataString)), UriKind.Relative);
		}

		/// <summary>
		/// Adds a part of binary content at the relative path; see <see cref="AddPart(string, ContentType)"/>.
		/// </summary>
		public ExportResultPart AddPart(string relativePath)
		{
			return AddPart(relativePath, new ContentType(MediaTypeNames.Application.Octet));
		}

		/// <summary>
		/// Writes every part as a file below <paramref name="folder"/>, creating the folders of
		/// the relative paths; existing files are replaced.
		/// </summary>
		public void Save(string folder)
		{
			Robustness.ValidateArgumentNotNull(nameof(folder), folder);
			string root = Path.GetFullPath(folder);
			foreach (var part in parts)
			{
				string path = Path.Combine(root, part.RelativePath.Replace('/', Path.DirectorySeparatorChar));
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
				{
					part.WriteTo(file);
				}
			}
		}

		public IEnumerator<ExportResultPart> GetEnumerator()
		{
			return parts.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Releases the content of the parts.
		/// </summary>
		public void Dispose()
		{
			foreach (var part in parts)
			{
				part.Release();
			}
		}
	}
}
