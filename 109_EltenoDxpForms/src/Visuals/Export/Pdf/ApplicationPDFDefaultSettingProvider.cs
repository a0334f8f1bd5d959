using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
}
