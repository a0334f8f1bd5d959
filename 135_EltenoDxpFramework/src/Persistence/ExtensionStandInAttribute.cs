using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence {
	/// <summary>
	/// The class that stands in for an extension base if the real extension implementation is missing.
	/// </summary>
	/// <remarks>
	/// ExtensionStandInAttribute is stateless and has therefore only one
	/// implementation.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class ExtensionStandInAttribute : Attribute {

		/// <summary>
		/// Caches both positive and negative results per type. Concurrent callers may both compute
		/// a result; TryAdd keeps the first one, and both values are the same.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, bool> standInTypes = new ConcurrentDictionary<Type, bool>();

		/// <summary>
		/// Construct a new non-null ExtensionStandInAttribute object.
		/// </summary>
		public ExtensionStandInAttribute() {
		}
		
		/// <summary>
		/// Determines if the supplied type is an extension stand-in, that is,
		/// if it has the <see cref="ExtensionStandInAttribute"/> free attribute.
		/// </summary>
		/// <param name="type">type for stand-in for an extension base class.</param>
		/// <returns>True if the supplied type is an extension stand-in, false if it is not.</returns>
		[DoNotUseOutsideAssembly]
		internal static bool IsExtensionStandIn(Type type) {
			bool found;
			if (standInTypes.TryGetValue(type, out found)) {
				return found;
			}
			// Inherited attributes are ignored, matching the other extension checks.
			found = type.GetCustomAttributes(typeof(ExtensionStandInAttribute), false).Length > 0;
			standInTypes.TryAdd(type, found);
			return found;
		}
	}
}
