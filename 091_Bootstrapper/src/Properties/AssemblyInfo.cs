using System.Runtime.CompilerServices;

// The test project drives the internal wizard steps and controller.
[assembly: InternalsVisibleTo("Bootstrapper.Tests")]
