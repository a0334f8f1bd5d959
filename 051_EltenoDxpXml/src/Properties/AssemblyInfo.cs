using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Elteno.Dxp.Data")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application")]
