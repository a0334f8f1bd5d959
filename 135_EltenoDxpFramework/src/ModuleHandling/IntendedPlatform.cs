using Elteno.Dxp.Shared;
using System;

namespace Elteno.Dxp.Framework.ModuleHandling
{
	internal class IntendedPlatform
	{
		/// <summary>
		/// The second argument lists the platforms each entry covers besides itself. For example,
		/// WindowsX64 includes Windows and Universal, but Windows does not include WindowsX64.
		/// </summary>
		public static readonly IntendedPlatform Windows = new("WINDOWS",new string[] {"UNIVERSAL"});
		public static readonly IntendedPlatform WindowsX64 = new("WINDOWS_X64",new string[] {"WINDOWS", "UNIVERSAL"});
		public static readonly IntendedPlatform WindowsX86 = new("WINDOWS_X86", new string[] {"WINDOWS", "UNIVERSAL"});
		public static readonly IntendedPlatform WindowsAll = new("WINDOWS_ALL", new string[] { "WINDOWS", "WINDOWS_X86", "WINDOWS_X64", "UNIVERSAL" });
		public static readonly IntendedPlatform Linux = new("LINUX",new string[] {"UNIVERSAL"});
		public static readonly IntendedPlatform OSX = new("OSX",new string[] {"UNIVERSAL"});
		/// <summary>
		/// Universal's list does not contain OSX, so Universal.Includes(OSX) is false, while
		/// OSX.Includes(Universal) is true.
		/// </summary>
		public static readonly IntendedPlatform Universal = new("UNIVERSAL",new string[] {"WINDOWS", "WINDOWS_X64", "WINDOWS_X86", "LINUX"});
		/// <summary>
		/// Private, so ALL_PLATFORMS cannot be parsed from text. It is reachable only through
		/// GetDefaultPlatformForElements, and it includes every named platform except WINDOWS_ALL.
		/// </summary>
		private static readonly IntendedPlatform AllPlatforms = new("ALL_PLATFORMS", new string[] { "UNIVERSAL", "WINDOWS", "WINDOWS_X64", "WINDOWS_X86", "LINUX", "OSX" });

		private readonly string platform;
		private readonly string[] additionalPlatforms;

		private IntendedPlatform(string platform,params string [] additionalPlatforms)
		{
			this.platform = platform;
			this.additionalPlatforms = additionalPlatforms;
		}

		/// <summary>
		/// Gets a platform representing the platform OSSS is running on. Depending
		/// on weisther it is x86 or x64, WindowsX64 or WindowsX86 will be returned.
		/// </summary>
		public static IntendedPlatform MyPlatform
		{
			// A 4-byte pointer means a 32-bit process, which gives WindowsX86; any other size
			// gives WindowsX64. The result is always a Windows entry, whatever operating system
			// the code runs on.
			get => System.Runtime.InteropServices.Marshal.SizeOf(typeof (IntPtr)) == 4 ? IntendedPlatform.WindowsX86 : IntendedPlatform.WindowsX64;
		}

		/// <summary>
		/// Parses a string and returns the corresponding IntendedPlatform. Unknown platforms are parsed as a custom IntenedPlatform.
		/// </summary>
		/// <param name="platform">Platform string to parse</param>
		/// <returns>An IntendedPlatform</returns>
		public static IntendedPlatform Parse(string platform)
		{
			// Known names match regardless of case.
			switch (platform.ToUpperInvariant())
			{
				case "WINDOWS":
					return Windows;
				case "WINDOWS_X64":
					return WindowsX64;
				case "WINDOWS_X86":
					return WindowsX86;
				case "WINDOWS_ALL":
					return WindowsAll;
				case "LINUX":
					return Linux;
				case "OSX":
					return OSX;
				case "UNIVERSAL":
					return Universal;
				default:
					// An unknown name gives a new instance with no additional platforms. It keeps
					// the original spelling and is equal only to a platform with the same name,
					// ignoring case.
					return new IntendedPlatform(platform);
			}
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			return platform;
		}

		/// <summary>
		/// Determines whether the specified platform is equal to the current instance.
		/// </summary>
		/// <param name="other">Instance to compare with.</param>
		/// <returns>True if equal, false otherwise.</returns>
		public bool Equals(IntendedPlatform other)
		{
			// An explicit null argument returns false instead of throwing.
			if (other == null)
			{
				return false;
			}

			return String.Equals(this.platform, other.platform, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="T:System.Object"/> is equal to the current
		///   <see cref="T:System.Object"/>; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object? obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// Only the exact same runtime type counts as equal; a derived type never does.
			if (obj.GetType() != this.GetType())
			{
				return false;
			}
			return Equals((IntendedPlatform)obj);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			return (this.platform != null) ? this.platform.GetHashCodeOrdinal() : 0;
		}

		/// <summary>
		/// Determines whether the specified platform is included in the current instance.
		/// </summary>
		/// <param name="intendedPlatform">Instance to check.</param>
		/// <returns>True if included, false otherwise.</returns>
		public bool Includes(IntendedPlatform intendedPlatform)
		{
			// Passing null returns false from Equals, but then throws NullReferenceException when
			// the loop below reads its name.
			if (this.Equals(intendedPlatform)) return true;
			if (additionalPlatforms != null)
			{
				foreach (string subIp in this.additionalPlatforms)
				{
					// Only this instance's list is searched, so inclusion is not symmetric and
					// does not chain through the other platform's list.
					if (String.Equals(subIp, intendedPlatform.platform, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// To be used for all types of modules (ie tools, filters, other modules, action implementations etc).
		/// </summary>
		/// <returns></returns>
		public static IntendedPlatform GetDefaultPlatformForElements()
		{
			return AllPlatforms;
		}

		/// <summary>
		/// To be used for .pkdesc file.
		/// </summary>
		/// <returns></returns>
		public static IntendedPlatform GetDefaultPlatformForPkdescFile()
		{
			return Windows;
		}

		/// <summary>
		/// Returns true if the given IntendedPlatform is a Windows platform (WINDOWS, WINDOWS_X64 or WINDOWS_X86), and false otherwise.
		/// </summary>
		/// <param name="intendedPlatform"></param>
		/// <returns></returns>
		public static bool IsWindowsPlatform( IntendedPlatform intendedPlatform )
		{
			// WindowsAll is not counted here, even though it includes all three of these
			// platforms.
			return intendedPlatform.Equals( Windows ) || intendedPlatform.Equals( WindowsX64 ) || intendedPlatform.Equals( WindowsX86 );
		}

		/// <summary>
		/// Compares against the module's raw platform string, so an unparsed or custom name can
		/// still match an entry in this list.
		/// </summary>
		internal bool Includes(ServerModule module)
		{
			if (string.Equals(platform, module.IntendedPlatform, StringComparison.OrdinalIgnoreCase)) return true;
			if (additionalPlatforms != null)
			{
				foreach (string subIP in additionalPlatforms)
				{
					if (string.Equals(subIP, module.IntendedPlatform, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
