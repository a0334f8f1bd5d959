using System.Windows.Forms;
using System.Drawing.Printing;

using static Elteno.Dxp.Framework.Persistence.FileFormat.Content;
using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Layout;
using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.Application;
            

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
	/// <summary>
	/// Adds filter values to a list.
	/// </summary>
	/// <param name="filterValueInfos">The filter values to add.</param>
	internal delegate void AddElementsToListDelegate(FilterValueCollection filterValueInfos);
}
