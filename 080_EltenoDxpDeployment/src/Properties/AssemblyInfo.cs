using System.Runtime.CompilerServices;

// The setup launcher unpacks cabinets with the deployment part's Cabinet class.
[assembly: InternalsVisibleTo("Elteno.Dxp.SetupLauncher")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Deployment.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Loader.Tests")]
