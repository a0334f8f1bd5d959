using System;
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("SetupLauncher")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Elteno")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("Copyright © Elteno 2018")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible
// to COM components.  If you need to access a type in this assembly from
// COM, set the ComVisible attribute to true on that type.

[assembly: ComVisible(false)]


// The following GUID is for the ID of the typelib if this project is exposed to COM

[assembly: Guid("b987bd73-7528-46f6-95fe-fda456197ed1")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("68.1.21421.4281")]
[assembly: AssemblyFileVersion("68.1.21421.4281")]
