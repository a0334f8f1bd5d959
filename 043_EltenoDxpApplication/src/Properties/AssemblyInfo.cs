using System.Runtime.CompilerServices;

// The user-interface parts above the application layer use its internal classes (its resources among them).
[assembly: InternalsVisibleTo("Elteno.Dxp.Web")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.SharedComponents")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Access")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Main")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Web.Tests")]
