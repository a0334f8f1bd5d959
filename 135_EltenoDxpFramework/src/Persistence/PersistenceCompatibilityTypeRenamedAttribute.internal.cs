using System;
using System.Linq;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	///  This custom attribute is used to indicate that a type was renamed at a
	///  given version. It retains the <see cref="PreviousQualifiedName"/>,
	///  which forms a referential chain to the previous <c>Foo</c>, like so:
	/// 
	/// 	class Foo1
	/// 	{
	/// 	}
	/// 
	/// 	[TypeVersion(2,0), TypeRenamed(1,0, "Foo1")]
	/// 	class Foo
	/// 	{
	/// 	}
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum,
	AllowMultiple = false, Inherited = false)]
	sealed class PersistenceCompatibilityTypeRenamedAttribute : Attribute
	{
		/// <summary>
		/// Major and minor give the version at which the rename took place.
		/// </summary>
		private readonly int majorVersion;
		private readonly int minorVersion;

		private readonly string previousQualifiedName;

		public PersistenceCompatibilityTypeRenamedAttribute(int majorVersion, int minorVersion,
			string previousQualifiedName)
		{
			this.majorVersion = majorVersion;
			this.minorVersion = minorVersion;
			this.previousQualifiedName = previousQualifiedName;
		}

		public int MajorVersion
		{
			get { return majorVersion; }
		}

		public int MinorVersion
		{
			get { return minorVersion; }
		}

		public string PreviousQualifiedName
		{
			get { return previousQualifiedName; }
		}

		/// <summary>
		/// Returns an instance of <see cref="PersistenceVersionAttribute"/>
		/// defined by this custom attribute.
		/// </summary>
		public PersistenceVersionAttribute Version
		{
			// A new instance is built on every read, so callers never share one object.
			get { return new PersistenceVersionAttribute(majorVersion, minorVersion); }
		}

		/// <summary>
		/// Convenience method for fetching the instance already on a given type.
		/// </summary>
		/// <returns>The attribute or <c>null</c></returns>
		internal static PersistenceCompatibilityTypeRenamedAttribute Get(Type t)
		{
			// Only an attribute declared directly on t is found, matching Inherited = false.
			// AllowMultiple = false means there is at most one, and the result is null when there
			// is none.
			return (t.GetCustomAttributes(typeof(PersistenceCompatibilityTypeRenamedAttribute), false))
				.Cast<PersistenceCompatibilityTypeRenamedAttribute>().FirstOrDefault();
		}
	}

}
