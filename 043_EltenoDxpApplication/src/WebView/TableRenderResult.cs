/*
 * Table render result that only passes the snapshot and token through to its base.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.WebView
{
	[Immutable]
	internal class TableRenderResult<T> : RenderResultBase<T> where T : Visualization
	{
		public TableRenderResult(Snapshot<T> snapshot, long token)
			: base(snapshot, token)
		{
		}
	}
}
