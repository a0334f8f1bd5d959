using System.Runtime.CompilerServices;

// The test project drives the internal wizard steps and controller.
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder.Tests")]
