using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Elteno.Dxp.Framework")]
[assembly: InternalsVisibleTo("Elteno.Dxp.SubProcess")]
