using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Elteno.Dxp.Drawing")]
[assembly: AssemblyDescription("Elteno.Dxp.Drawing")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Framework")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Profiler")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tasks")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Web")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Drawing.Tests")]
