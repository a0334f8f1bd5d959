/*
 * Base for readers that produce a single cell value from a handle through Read.
 */
using System.Diagnostics.CodeAnalysis;
namespace Elteno.Dxp.Data.Access.Odbc
{
	[SuppressMessage("Microsoft.Maintainability", "CA1063:ImplementIDisposableCorrectly", Justification = "Abstract base class")]
	internal abstract class CellConsumer
	{
		public abstract object Read(Handle handle);
	}
}
