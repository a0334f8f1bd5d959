using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Elteno.Dxp.Data")]
