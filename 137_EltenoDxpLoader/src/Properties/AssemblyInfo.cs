using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Elteno.Dxp.Loader.Tests")]
