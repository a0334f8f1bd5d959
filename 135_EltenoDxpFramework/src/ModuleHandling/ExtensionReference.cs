/*
 * Holds a full type name given at construction and exposes it read-only; ToString formats it as
 * ExtensionReference(name) using the invariant culture.
 */
using System.Globalization;

namespace Elteno.Dxp.Framework.ModuleHandling
{
	internal class ExtensionReference
	{
		private string fullTypeName;

		public ExtensionReference( string fullTypeName )
		{
			this.fullTypeName = fullTypeName;
		}

		public string FullTypeName
		{
			get
			{
				return this.fullTypeName;
			}
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "ExtensionReference({0})", this.fullTypeName );
		}
	}
}
