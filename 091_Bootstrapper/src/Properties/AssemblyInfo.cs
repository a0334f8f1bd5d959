using System.Runtime.CompilerServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// The WiX host (Burn's managed host) creates the application this attribute names.
[assembly: BootstrapperApplication(typeof(Bootstrapper.BootstrapperAdapter))]

// The test project drives the internal wizard steps and controller.
[assembly: InternalsVisibleTo("Bootstrapper.Tests")]
