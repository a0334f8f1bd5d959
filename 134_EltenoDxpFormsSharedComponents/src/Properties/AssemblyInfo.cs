using System.Runtime.CompilerServices;

// The loader's splash and server forms (137) and the forms (109) use the shared components.
[assembly: InternalsVisibleTo("Elteno.Dxp.Loader")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Main")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.SharedComponents.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.SetupLauncher")]
