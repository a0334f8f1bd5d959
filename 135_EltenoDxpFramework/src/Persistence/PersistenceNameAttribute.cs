using System;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Overrides the default persisted name of a member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=false), Obsolete]
	internal sealed class PersistenceNameAttribute : Attribute
	{
		string name;

		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Constructor for the attribute.
		/// </summary>
		/// <param name="name">The persisted name.</param>
		public PersistenceNameAttribute(string name)
		{
			// Stored as given; a null name is not rejected.
			this.name = name;
		}
	}
}
