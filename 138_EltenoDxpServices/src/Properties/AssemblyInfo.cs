using System.Runtime.CompilerServices;

// The parts above this one reach the services' internal clients (Servers.GetWebService<T>) and
// the test project tests them.
[assembly: InternalsVisibleTo("Elteno.Dxp.Framework")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Web")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.SharedComponents")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Loader")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Main")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Loader.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Services.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tasks")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.JobBuilder")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Deployment")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Profiler")]
