using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Elteno.Dxp.Forms")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Main")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Profiler")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Web.Tests")]
