/*
 * Holds either a dendrogram hierarchy or the text reason one could not be produced, never both.
 * The hierarchy constructor rejects null and leaves the reason null, while the reason constructor
 * rejects null or empty text and leaves the hierarchy null, so IsValid is a plain null check.
 * Dispose disposes the hierarchy when there is one, so this object owns it.
 */
using System;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	[DoNotUseOutsideAssembly]
	internal sealed class PotentiallyInvalidDendrogramHierarchy : IDisposableRuntimePropertyValue
	{
		private readonly DendrogramDataHierarchy validHierarchy;
		private readonly string invalidReason;

		public PotentiallyInvalidDendrogramHierarchy(DendrogramDataHierarchy hierarchy)
		{
			Robustness.ValidateArgumentNotNull("hierarchy", hierarchy);
			this.validHierarchy = hierarchy;
			invalidReason = null;
		}

		public PotentiallyInvalidDendrogramHierarchy(String invalidReason)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("invalidReason", invalidReason);
			this.validHierarchy = null;
			this.invalidReason = invalidReason;
		}

		public bool IsValid
		{
			get { return validHierarchy != null; }
		}

		public DendrogramDataHierarchy ValidHierarchy
		{
			get { return validHierarchy; }
		}

		public String InvalidCause
		{
			get { return invalidReason; }
		}

		/// <summary>
		/// For an invalid instance there is nothing to release, so nothing happens.
		/// </summary>
		public void Dispose()
		{
			if (validHierarchy != null)
			{
				validHierarchy.Dispose();
			}
		}
	}
}
