using System;
using System.IO;
using System.Linq;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// An image file format, told apart by the same GUIDs as System.Drawing.Imaging.ImageFormat,
	/// so a format converts to and from System.Drawing without a table.
	/// </summary>
	internal sealed class SfImageFormat : IEquatable<SfImageFormat>
	{
		public static readonly SfImageFormat Bmp = new SfImageFormat(new Guid("b96b3cab-0728-11d3-9d7b-0000f81ef32e"), "Bmp");
		public static readonly SfImageFormat Emf = new SfImageFormat(new Guid("b96b3cac-0728-11d3-9d7b-0000f81ef32e"), "Emf");
		public static readonly SfImageFormat Gif = new SfImageFormat(new Guid("b96b3cb0-0728-11d3-9d7b-0000f81ef32e"), "Gif");
		public static readonly SfImageFormat Icon = new SfImageFormat(new Guid("b96b3cb5-0728-11d3-9d7b-0000f81ef32e"), "Icon");
		public static readonly SfImageFormat Jpeg = new SfImageFormat(new Guid("b96b3cae-0728-11d3-9d7b-0000f81ef32e"), "Jpeg");
		public static readonly SfImageFormat Png = new SfImageFormat(new Guid("b96b3caf-0728-11d3-9d7b-0000f81ef32e"), "Png");
		public static readonly SfImageFormat Tiff = new SfImageFormat(new Guid("b96b3cb1-0728-11d3-9d7b-0000f81ef32e"), "Tiff");
		public static readonly SfImageFormat Wmf = new SfImageFormat(new Guid("b96b3cad-0728-11d3-9d7b-0000f81ef32e"), "Wmf");

		/// <summary>
		/// Stands for any format this layer does not know.
		/// </summary>
		public static readonly SfImageFormat NotSupported = new SfImageFormat(Guid.Empty, "NotSupported");

		private static readonly SfImageFormat[] KnownFormats = { Bmp, Emf, Gif, Icon, Jpeg, Png, Tiff, Wmf };

		private SfImageFormat(Guid guid, string name)
		{
			Guid = guid;
			Name = name;
		}

		public Guid Guid { get; }

		public string Name { get; }

		/// <summary>
		/// A System.Drawing format with a GUID this layer does not know gives NotSupported.
		/// </summary>
		public static SfImageFormat FromSystemDrawing(System.Drawing.Imaging.ImageFormat format)
		{
			return KnownFormats.FirstOrDefault(f => f.Guid == format.Guid) ?? NotSupported;
		}

		/// <summary>
		/// Reads the first bytes of the stream to name its format, then puts the position back.
		/// A stream that can't seek or whose header is unknown gives false and NotSupported.
		/// </summary>
		public static bool TryGuessFromStream(Stream stream, out SfImageFormat format)
		{
			format = NotSupported;
			if (stream == null || !stream.CanSeek || !stream.CanRead)
			{
				return false;
			}

			var position = stream.Position;
			var header = new byte[44];
			int read = 0;
			try
			{
				stream.Seek(0, SeekOrigin.Begin);
				int n;
				while (read < header.Length && (n = stream.Read(header, read, header.Length - read)) > 0)
				{
					read += n;
				}
			}
			finally
			{
				stream.Position = position;
			}

			bool StartsWith(params byte[] magic) => read >= magic.Length && magic.Select((b, i) => header[i] == b).All(x => x);

			if (StartsWith(0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A))
				format = Png;
			else if (StartsWith(0xFF, 0xD8, 0xFF))
				format = Jpeg;
			else if (StartsWith(0x47, 0x49, 0x46, 0x38))
				format = Gif;
			else if (StartsWith(0x42, 0x4D))
				format = Bmp;
			else if (StartsWith(0x49, 0x49, 0x2A, 0x00) || StartsWith(0x4D, 0x4D, 0x00, 0x2A))
				format = Tiff;
			else if (StartsWith(0x00, 0x00, 0x01, 0x00))
				format = Icon;
			else if (StartsWith(0xD7, 0xCD, 0xC6, 0x9A))
				format = Wmf;
			else if (StartsWith(0x01, 0x00, 0x00, 0x00) && read >= 44 && header[40] == 0x20 && header[41] == 0x45 && header[42] == 0x4D && header[43] == 0x46)
				format = Emf;

			return !ReferenceEquals(format, NotSupported);
		}

		/// <summary>
		/// A format the current backend can't write becomes Png.
		/// </summary>
		public SfImageFormat FallbackToPngIfNotSupported()
		{
			return GraphicsFactory.Current.SupportedSaveFormats.Contains(this) ? this : Png;
		}

		public System.Drawing.Imaging.ImageFormat ToSystemDrawing() => new System.Drawing.Imaging.ImageFormat(Guid);

		public bool Equals(SfImageFormat other) => other is not null && other.Guid == Guid;

		public override bool Equals(object obj) => Equals(obj as SfImageFormat);

		public override int GetHashCode() => Guid.GetHashCode();

		public override string ToString() => Name;
	}
}
