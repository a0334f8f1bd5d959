/*
 * Holds a settable search pattern and count, with no logic of its own.
 */
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web
{
	internal sealed class RemoteSearchHandle
	{
		public string SearchPattern { get; set; }

		public int Count { get; set; }
	}
}
