using System.Runtime.CompilerServices;

// The data-access web browser control (046) and the forms (109) host the browser control.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Access")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Cef.Tests")]
