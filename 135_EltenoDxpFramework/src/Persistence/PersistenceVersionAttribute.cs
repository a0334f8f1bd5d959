using System;
using System.ComponentModel;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Marks a class as a persisted class.
	/// </summary>
	[ApiVersion("2.0"), ActionModsApi("2.0", ActionModsApproval.Approved, ActionModCapability.DataAndState, "Attributes serve no function in scripts."), AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
	public sealed class PersistenceVersionAttribute : Attribute
	{
		/// <summary>
		/// Pairs a file format version name with the persistence version written for it, kept in
		/// descending order (67.0 before 62.0), with every entry below Current.
		/// </summary>
		static internal readonly KeyValuePair<string, PersistenceVersionAttribute>[] CompatibilityVersions = new KeyValuePair<string, PersistenceVersionAttribute>[]
		{
			new KeyValuePair<string, PersistenceVersionAttribute>(FileMetadata.FileFormatVersion145, new PersistenceVersionAttribute(67, 0)),
			new KeyValuePair<string, PersistenceVersionAttribute>(FileMetadata.FileFormatVersion140, new PersistenceVersionAttribute(62, 0)),
		};
		/// <summary>
		/// The version written when no older compatibility version is requested; the compatibility
		/// check in SerializedTypeInfo runs only for versions below this.
		/// </summary>
		static internal readonly PersistenceVersionAttribute Current = new PersistenceVersionAttribute(68, 0);
		static internal readonly PersistenceVersionAttribute OldestSupportedForSerialization = new PersistenceVersionAttribute(32, 0);

		/// <summary/>
		[ImmutableObject(true)]
		internal static readonly PersistenceVersionAttribute Default = new PersistenceVersionAttribute(0, 0);

		int majorV, minorV;


		/// <summary>
		/// Gets the major persistence version.
		/// </summary>
		[ApiVersion("2.0")]
		public int MajorVersion
		{
			[ApiVersion("2.0")]
			get { return majorV; }
		}

		/// <summary>
		/// Gets the minor persistence version.
		/// </summary>
		[ApiVersion("2.0")]
		public int MinorVersion
		{
			[ApiVersion("2.0")]
			get { return minorV; }
		}

		/// <summary>
		/// Constructor marking a class as persisted with given persistence version information.
		/// </summary>
		[ApiVersion("2.0")]
		public PersistenceVersionAttribute(int majorVersion, int minorVersion)
		{
			majorV = majorVersion;
			minorV = minorVersion;
		}

		/// <summary>
		/// Constructor marking a class as persisted with the given major version and minor version 0.
		/// </summary>
		public PersistenceVersionAttribute(int majorVersion)
			: this(majorVersion, 0)
		{
		}

		/// <summary>
		/// Returns a hash code computed from the major and minor version numbers.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		[ApiVersion("2.0")]
		public override int GetHashCode()
		{
			// Unchecked so large version numbers wrap instead of throwing. Example: 68.0 gives
			// ((23*37)+68)*37+0 = 34003.
			unchecked
			{
				int result = 23;
				result = (result * 37) + MajorVersion;
				return (result * 37) + MinorVersion;
			}
		}

		/// <summary>
		/// Determines whether the given object is a <see cref="PersistenceVersionAttribute"/> with the same version.
		/// </summary>
		/// <param name="obj">A reference object.</param>
		/// <returns>True if two <see cref="PersistenceVersionAttribute"/> objects have the same major and minor version number, otherwise false.</returns>
		[ApiVersion("2.0")]
		public override bool Equals(object obj)
		{
			PersistenceVersionAttribute att = obj as PersistenceVersionAttribute;

			// Equality is by value and matches GetHashCode; null or any other type gives false.
			return null != att && att.MajorVersion == MajorVersion && att.MinorVersion == MinorVersion;
		}

		/// <summary>
		/// Indicates whether this instance represents a default attribute.
		/// </summary>
		/// <returns>True if this instance is the default attribute for the class, otherwise false.</returns>
		[ApiVersion("2.0")]
		public override bool IsDefaultAttribute()
		{
			// Default is 0.0, so any attribute constructed as 0.0 also counts as default.
			return Default.Equals(this);
		}

		/// <summary>
		/// Indicates whether the value of this instance is equal to a specified object.
		/// </summary>
		/// <param name="obj">When overridden in a derived class, an <see cref="System.Object"/> to compare to this instance of an attribute.</param>
		/// <returns>True if <paramref name="obj"/> equals the type and value this instance; otherwise, false.</returns>
		[Obsolete("Perform explicit tests on MajorVersion and MinorVersion instead of calling this method.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool Match(object obj)
		{
			Robustness.ValidateArgumentNotNull("obj", obj);
			PersistenceVersionAttribute att = obj as PersistenceVersionAttribute;
			// Compares only the major version. For a non-attribute argument it uses the attribute
			// on the argument's runtime type, or Default (0.0) if that type is unmarked. A null
			// argument throws before this line.
			if (att == null && obj != null) att = Get(obj.GetType());
			return null != att && att.MajorVersion == MajorVersion;
		}

		/// <summary>
		/// Gets a string representing the version number.
		/// </summary>
		/// <returns>A string representation of the version.</returns>
		[ApiVersion("2.0")]
		public override string ToString()
		{
			return MajorVersion.ToString() + "." + MinorVersion.ToString();
		}

		static internal PersistenceVersionAttribute Get(Type t)
		{
			// Inherited lookup is off, so a subclass without its own attribute gets Default even
			// if its base is marked.
			object[] a = t.GetCustomAttributes(typeof(PersistenceVersionAttribute), false);
			if (a.Length == 0)
				return Default;
			return (PersistenceVersionAttribute)a[0];
		}

		static internal bool IsMarkedWithPersistenceVersion(Type t)
		{
			return t.GetCustomAttributes(typeof(PersistenceVersionAttribute), false).Length > 0;
		}

		internal bool IsGreaterThanOrEqual(PersistenceVersionAttribute other)
		{
			return IsGreaterThanOrEqual(other.MajorVersion, other.MinorVersion);
		}

		internal bool IsGreaterThanOrEqual(int majorVersion, int minorVersion)
		{
			// Compares major first, then minor: 68.0 >= 67.5 is true, and 67.5 >= 68.0 is false.
			return MajorVersion > majorVersion || (MajorVersion == majorVersion && MinorVersion >= minorVersion);
		}

		internal bool IsGreaterThan(PersistenceVersionAttribute other)
		{
			return IsGreaterThan(other.MajorVersion, other.MinorVersion);
		}

		internal bool IsGreaterThan(int majorVersion, int minorVersion)
		{
			return MajorVersion > majorVersion || (MajorVersion == majorVersion && MinorVersion > minorVersion);
		}

		internal bool IsLessThan(PersistenceVersionAttribute other)
		{
			return IsLessThan(other.MajorVersion, other.MinorVersion);
		}

		internal bool IsLessThan(int majorVersion, int minorVersion)
		{
			return MajorVersion < majorVersion || (MajorVersion == majorVersion && MinorVersion < minorVersion);
		}

		internal bool IsLessThan(int majorVersion)
		{
			return IsLessThan(majorVersion, 0);
		}

		internal bool IsGreaterThanOrEqual(int majorVersion)
		{
			return IsGreaterThanOrEqual(majorVersion, 0);
		}

		internal bool IsLessThanOrEqual(PersistenceVersionAttribute other)
		{
			return IsLessThanOrEqual(other.MajorVersion, other.MinorVersion);
		}

		internal bool IsLessThanOrEqual(int majorVersion, int minorVersion)
		{
			// Same comparison as above, read from the fields instead of the properties.
			return majorV < majorVersion || (majorV == majorVersion && minorV <= minorVersion);
		}

		internal bool GreaterThanOrEqual(int majorVersion, int minorVersion)
		{
			// Gives the same result as IsGreaterThanOrEqual(int, int).
			if (majorV == majorVersion)
				return minorV >= minorVersion;

			return majorV > majorVersion;
		}
	}
}
