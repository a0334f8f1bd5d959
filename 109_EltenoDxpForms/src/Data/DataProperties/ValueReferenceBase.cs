using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Framework.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Framework;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
}
