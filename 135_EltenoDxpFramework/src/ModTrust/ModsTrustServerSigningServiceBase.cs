using System;

namespace Elteno.Dxp.Framework.ModTrust
{
	abstract class ModsTrustServerSigningServiceBase
	{
		/// <param name="manifest">The manifest to sign.</param>
		public abstract byte[] Sign(String manifest);
	}
}
