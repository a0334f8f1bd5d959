/*
 * Adds a PowerPoint export entry to the export menu, available only under the ExportToPowerPoint
 * licensed feature. Running it builds a PowerPointExport for the document and passes false as the
 * second Export argument. PptExportToolCompatibility passes true for that argument.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Application.Export.PowerPoint;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Application.Export
{
	internal sealed class PptExportTool : ExportTool
	{
		private readonly Func<string> getLocalizedMenuText;
		private readonly Func<string> getLocalizedMenuToolTipText;
		private readonly SfImage menuImage;

		/// <summary>
		/// The text delegates are stored rather than invoked, so MenuText and MenuTooltipText call
		/// them again on every read and pick up whatever string they return at that moment.
		/// </summary>
		public PptExportTool(Func<string> getLocalizedMenuText, Func<string> getLocalizedMenuToolTipText, SfImage image)
			: base(LicensedFeatures.ExportToPowerPoint)
		{
			this.getLocalizedMenuText = getLocalizedMenuText;
			this.getLocalizedMenuToolTipText = getLocalizedMenuToolTipText;
			this.menuImage = image;
		}

		internal override SfImage MenuImage
		{
			get { return menuImage; }
		}

		internal override ushort MenuPriority
		{
			// The compatibility variant of this tool uses priority 4.
			get { return 3; }
		}

		internal override string MenuText
		{
			get
			{
				return getLocalizedMenuText.Invoke();
			}
		}

		internal override string MenuTooltipText
		{
			get { return getLocalizedMenuToolTipText.Invoke(); }
		}

		internal override string ProgressTitle
		{
			get
			{
				return Resources.ExportToMicrosoftPowerPoint;
			}
		}

		internal override bool UseLightTheme
		{
			get
			{
				return false;
			}
		}

		public override string GetToolbarIdCore()
		{
			return "Elteno.ExportToPowerPoint";
		}

		protected override IEnumerable<object> ExecuteCore(Document document, ExportResult result)
		{
			var pptExport = new PowerPointExport(document);
			return pptExport.Export(result, false);
		}

		protected override bool IsEnabledCore(Document document)
		{
			// A document with zero pages has nothing to export, so the tool is disabled before the
			// base check runs.
			if (document.Pages.Count == 0)
			{
				return false;
			}

			return base.IsEnabledCore(document);
		}
	}
}
