using System;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Marks an enum as a copy of a system enum, member by member, so that the API does not expose
	/// the system enum. Persistence treats the copy as the enum it copies.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
	public sealed class SystemEnumCopy : Attribute
	{
		/// <summary>
		/// Marks the enum as a copy of the given system enum.
		/// </summary>
		/// <param name="copyOf">The system enum that is copied.</param>
		public SystemEnumCopy(Type copyOf)
		{
			CopyOf = copyOf;
		}

		/// <summary>
		/// Gets the system enum that is copied.
		/// </summary>
		public Type CopyOf { get; }
	}
}
