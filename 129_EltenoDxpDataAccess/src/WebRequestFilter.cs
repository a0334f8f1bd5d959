/*
 * TryModify hands the request straight to TryModifyCore, which subclasses implement and which
 * returns the error message through the out parameter.
 */
using System.Net;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
	[DataAccessApi]
	public abstract class WebRequestFilter
	{
		protected abstract bool TryModifyCore(WebRequest request, out string errorMessage);

		public bool TryModify(WebRequest request, out string errorMessage)
		{
			return TryModifyCore(request, out errorMessage);
		}
	}
}
