using System.Reflection;

// 
// Information about this assembly is defined by the following attributes.  
// change them to the values specific to your project
//

[assembly: AssemblyTitle("")]
[assembly: AssemblyDescription("TeradataAster Connector")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("TeradataAster Connector Production")]
[assembly: AssemblyCopyright("Copyright 2024")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyFileVersion("1.0.*")]

//
// You can specify the build type by defining one of the following symbols in your build:
//
// Debug      - Sets the build type attribute to debug
// Release    - Sets the build type attribute to release
// Production - Sets the build type attribute to production
//

#if DEBUG

[assembly: AssemblyConfiguration("Debug")]

#elif PRODUCTION

[assembly: AssemblyConfiguration("Production")]
#else

[assembly: AssemblyConfiguration("Release")]

#endif // DEBUG
