using System.Runtime.CompilerServices;

// The parts above Elteno.Dxp.Framework use its internal classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Access")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Cxx")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Web")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.SharedComponents")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Access")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Main")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Loader")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Loader.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.SubProcess")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Framework.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Web.Tests")]
