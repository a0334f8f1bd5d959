using System.Runtime.CompilerServices;

// The browser control (004), the sub-process program (130), the application's HTML renderer and
// runtime service (043), the data-access web browser control (046) and the forms' browser (109, which
// reads EvalResult) use the internal classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Cef.WinForms")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Cef.SubProcess")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Access")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Cef.Tests")]
