using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// The ExcludeSubtreeFromState attribute is used to exclude the subtree from snapshot serialization.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class ExcludeSubtreeFromStateAttribute : Attribute
	{
		/// <summary>
		/// Inherited attributes count too, so a subclass of a marked type is excluded as well. The
		/// reflection result is cached per type.
		/// </summary>
		private static CachedTypeProperty<bool> cache = new CachedTypeProperty<bool>(type => type.GetCustomAttributes(typeof(ExcludeSubtreeFromStateAttribute), true).Length > 0);

		internal static bool SetForType(System.Type t)
		{
			return cache.Get(t);
		}
	}
}
