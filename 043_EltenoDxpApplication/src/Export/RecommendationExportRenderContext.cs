/*
 * Export render context fixed to PNG output, with one identifier created once per process and
 * shared by every instance.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using System;

namespace Elteno.Dxp.Application.Export
{
	internal class RecommendationExportRenderContext : ExportRenderContext
	{
		private static readonly Guid id = Guid.NewGuid();

		public RecommendationExportRenderContext(ApplicationThread applicationThread, ProgressService progressService) :
			base(applicationThread, progressService, OutputFormat.Png, id)
		{
		}
	}
}
