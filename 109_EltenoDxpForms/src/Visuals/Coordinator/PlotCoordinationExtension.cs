using System;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.Visuals.Coordinator
{
}
