using System;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals.Scatterplot;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Visuals.Serialization;
using Elteno.Dxp.Forms.Framework.Serialization;
using Elteno.Dxp.Framework.Visuals.Commands.Default;
using Action = Elteno.Dxp.Framework.ApplicationModel.Action;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Application.Visuals.Plots;

namespace Elteno.Dxp.Forms.Visuals.Coordinator
{
}
