/*
 * Holds one file of a mod as its relative path, raw bytes and content type. It carries them
 * through .NET serialization under the keys ContentType, RelativePath and Data, which
 * GetObjectData writes and the private constructor reads back.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Mods
{
	[NotPersisted, Immutable]
	[Serializable]
	internal sealed class ModFileSystemEntry : ISerializable
	{
		private readonly string contentType;
		private readonly byte[] data;
		private readonly string relativePath;

		public ModFileSystemEntry(string relativePath, byte[] data, string contentType = null)
		{
			this.relativePath = relativePath;
			this.data = data;
			// Only a null contentType is resolved from relativePath. An explicit value, even an
			// empty string, is kept as given.
			this.contentType = contentType ?? ContentTypes.Resolve(relativePath);
		}

		private ModFileSystemEntry(SerializationInfo info, StreamingContext context)
		{
			contentType = info.GetString("ContentType");
			relativePath = info.GetString("RelativePath");
			data = (byte[]) info.GetValue("Data", typeof (byte[]));
		}

		public string ContentType
		{
			get { return contentType; }
		}

		public byte[] Data
		{
			get { return data; }
		}

		public string RelativePath
		{
			get { return relativePath; }
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ContentType", contentType);
			info.AddValue("RelativePath", relativePath);
			info.AddValue("Data", data);
		}
	}
}
