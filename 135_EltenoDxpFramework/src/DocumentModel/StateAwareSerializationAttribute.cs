using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// The StateAwareSerialization attribute is used to mark DocumentNodes that export state data.
	/// 
	/// All properties in the node are considered undoable content when they are part of
	/// the snapshot output (through SnapshotStreaming).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class StateAwareSerializationAttribute : Attribute
	{
		/// <summary>
		/// Inherited attributes count, so a subclass of a marked node is treated as state-aware
		/// too. Results are cached per type.
		/// </summary>
		private static CachedTypeProperty<bool> cache = new CachedTypeProperty<bool>(type => type.GetCustomAttributes(typeof(StateAwareSerializationAttribute), true).Length > 0
			);

		internal static bool SetForType(System.Type t)
		{
			return cache.Get(t);
		}
	}
}
