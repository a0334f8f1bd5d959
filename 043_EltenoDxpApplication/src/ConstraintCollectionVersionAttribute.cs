using System;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Marks an API member with the version from which a change through it is governed by a
	/// constraint of the given category, collection and operation.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
	internal sealed class ConstraintCollectionVersionAttribute : Attribute
	{
		/// <summary>
		/// Creates the attribute.
		/// </summary>
		public ConstraintCollectionVersionAttribute(int major, int minor, string category, string collection, string operation)
		{
			Major = major;
			Minor = minor;
			Category = category;
			Collection = collection;
			Operation = operation;
		}

		/// <summary>Gets the major version.</summary>
		public int Major { get; }

		/// <summary>Gets the minor version.</summary>
		public int Minor { get; }

		/// <summary>Gets the constraint category, like "ShellSetting".</summary>
		public string Category { get; }

		/// <summary>Gets the constrained collection, like "Panels".</summary>
		public string Collection { get; }

		/// <summary>Gets the constrained operation, like "Change".</summary>
		public string Operation { get; }
	}
}
