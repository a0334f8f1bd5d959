/*
 * Opens a connection through the token-based factory method when the URI carries a token, and
 * joins the messages of an exception chain.
 */
using System;
using System.Text;
using DraraNor.LiveView.API;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	internal static class LiveViewConnectionConfigExtensions
	{
		public static ILiveViewConnection CreateConnection(this ConnectionConfig config)
		{
			if (config.URI.TcdsToken != null)
			{
				return LiveViewConnectionFactory.GetConnectionFromTcds(config);
			}

			return LiveViewConnectionFactory.GetConnection(config);
		}
	}

	internal static class LiveViewExceptionExtensions
	{
		public static string GetExternalError(this LiveViewException ex)
		{
			var sb = new StringBuilder();
			string separator = string.Empty;
			for (Exception e = ex; e != null; e = e.InnerException)
			{
				sb.Append(separator);
				// Messages are separated by a blank line and the first has no separator, so an
				// outer and an inner exception give "outer", two newlines, "inner".
				separator = System.Environment.NewLine + System.Environment.NewLine;
				sb.Append(e.Message);
			}

			return sb.ToString();
		}
	}
}
