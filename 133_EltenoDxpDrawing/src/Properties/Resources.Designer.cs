using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Elteno.Dxp.Drawing.Properties
{
	/// <summary>
	/// Strongly typed access to the resources of this assembly (Resources.resx).
	/// </summary>
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[DebuggerNonUserCode]
	[CompilerGenerated]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (ReferenceEquals(resourceMan, null))
				{
					resourceMan = new ResourceManager("Elteno.Dxp.Drawing.Properties.Resources", typeof(Resources).Assembly);
				}

				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		/// <summary>
		/// A PNG shown in place of an image whose format can't be read.
		/// </summary>
		internal static byte[] ImageFormatNotSupported => (byte[])ResourceManager.GetObject("ImageFormatNotSupported", resourceCulture);

		internal static byte[] Roboto_Italic => (byte[])ResourceManager.GetObject("Roboto_Italic", resourceCulture);

		internal static byte[] Roboto_Light => (byte[])ResourceManager.GetObject("Roboto_Light", resourceCulture);

		internal static byte[] Roboto_LightItalic => (byte[])ResourceManager.GetObject("Roboto_LightItalic", resourceCulture);

		internal static byte[] Roboto_Medium => (byte[])ResourceManager.GetObject("Roboto_Medium", resourceCulture);

		internal static byte[] Roboto_MediumItalic => (byte[])ResourceManager.GetObject("Roboto_MediumItalic", resourceCulture);

		internal static byte[] Roboto_Regular => (byte[])ResourceManager.GetObject("Roboto_Regular", resourceCulture);

		/// <summary>
		/// Unsupported image format: {0}.
		/// </summary>
		internal static string UnsupportedImageFormatMessage => ResourceManager.GetString("UnsupportedImageFormatMessage", resourceCulture);
	}
}
