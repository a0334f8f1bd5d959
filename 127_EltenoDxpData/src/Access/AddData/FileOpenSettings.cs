/*
 * Holds the file extensions and the maximum size allowed when opening files, and serializes both
 * into a JSON bundle under the keys "extensions" and "maxFileSize".
 */
using System.Collections.Generic;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal sealed class FileOpenSettings
	{
		public FileOpenSettings(IReadOnlyList<string> supportedFileExtensions, double maxFileSize)
		{
			SupportedFileExtensions = supportedFileExtensions;
			MaxFileSize = maxFileSize;
		}

		public IReadOnlyList<string> SupportedFileExtensions { get; }

		public double MaxFileSize { get; }

		public JsonBundle ToJson() =>
			new JsonBundle ()
			{
				["extensions"] = SupportedFileExtensions,
				["maxFileSize"] = MaxFileSize,
			};
	}
}
