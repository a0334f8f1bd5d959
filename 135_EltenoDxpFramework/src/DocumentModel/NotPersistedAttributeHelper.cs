using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Caches, per type, whether the type is marked with the NotPersisted attribute.
	/// </summary>
	internal sealed class NotPersistedAttributeHelper
	{
		/// <summary>
		/// The lookup is cached per type, so NotPersistedAttribute is checked only once for each
		/// type.
		/// </summary>
		private static CachedTypeProperty<bool> cache = new CachedTypeProperty<bool>(type => NotPersistedAttribute.IsMarkedWithNotPersistedAttribute(type));
		internal static bool SetForType(Type t)
		{
			return cache.Get(t);
		}
	}
}
