using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Elteno.Dxp.Loader.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Tests")]
