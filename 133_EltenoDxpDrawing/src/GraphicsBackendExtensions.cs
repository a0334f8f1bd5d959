/*
 * Checks which backend created an object. It can test whether that backend matches the one current
 * on this thread, or whether several objects share one backend, skipping null entries and throwing
 * InvalidOperationException on the first mismatch.
 */
using System.Linq;

using Elteno.Dxp.Drawing.Interfaces;

namespace Elteno.Dxp.Drawing
{
	using System;

	internal static class GraphicsBackendExtensions
	{
		public static bool CreatedUsingCurrentBackend(this IGraphicsBackendAware obj)
		{
			return GraphicsFactory.IsRunning(obj.ImplBackend);
		}

		public static void ValidateSameBackend(this IGraphicsBackendAware obj, params IGraphicsBackendAware[] others)
		{
			foreach (var other in others.Where(o => o != null))
			{
				if (obj.ImplBackend != other.ImplBackend)
				{
					throw new InvalidOperationException($"{obj} was created using {obj.ImplBackend}, other backend: {other.ImplBackend}");
				}
			}
		}
	}
}
