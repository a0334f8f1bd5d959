using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Represents pruners which are used to prune out parts of objects that will be reconstructed, from the serialized disk content.
	/// </summary>
	internal abstract class PrunerBase
	{
		/// <summary>
		/// Checks if the given object type shall be pruned.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns>True if given object shall be pruned, False otherwise</returns>
		public abstract bool ShallPrune(object obj);

		/// <summary>
		/// Prunes the given object.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <param name="context">The context.</param>
		/// <returns>An ISerializable representing pruned object.</returns>
		public virtual ISerializable Prune(object obj, SerializationContext context)
		{
			// Replaces the object with a reference to a scheduled fragment hole. A hole that was
			// already scheduled keeps the id it first received.
			return context.Schedule(new FragmentHoleInfo(obj));
		}
	}
}
