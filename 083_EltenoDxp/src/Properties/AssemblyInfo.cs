using System.Runtime.CompilerServices;

// Elteno.Dxp.Data's STDF import throws this part's format exceptions (Private.Robustness).
[assembly: InternalsVisibleTo("Elteno.Dxp.Data")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application")]
